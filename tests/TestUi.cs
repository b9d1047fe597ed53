using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MelleRen;
using MelleRen.Properties;

namespace MelleRen.Tests
{
    /// <summary>
    /// Runs a MainScreen on a UI thread of its own, reaches its private members, and answers the
    /// modal dialogs it opens.
    /// </summary>
    internal static class TestUi
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        /// <summary>Modal forms seen by Answer, in the order they opened.</summary>
        public static readonly List<string> Dialogs = new List<string>();
        static readonly Queue<Func<Form, bool>> answers = new Queue<Func<Form, bool>>();

        public static string TempDir(string name)
        {
            var dir = Path.Combine(Path.GetTempPath(), "melleren-tests", name + "-" + Guid.NewGuid().ToString("N").Substring(0, 6));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static T Get<T>(object o, string name)
        {
            var type = o as Type ?? o.GetType();
            var target = o is Type ? null : o;
            var f = type.GetField(name, Any);
            return (T)(f != null ? f.GetValue(target) : type.GetProperty(name, Any).GetValue(target));
        }

        public static void Set(object o, string name, object value)
        {
            var type = o as Type ?? o.GetType();
            type.GetField(name, Any).SetValue(o is Type ? null : o, value);
        }

        public static object Call(object o, string name, params object[] args)
        {
            var method = o.GetType().GetMethods(Any).First(m => m.Name == name && m.GetParameters().Length == args.Length &&
                m.GetParameters().Select(p => p.ParameterType).Zip(args, (p, a) => a == null || p.IsInstanceOfType(a)).All(x => x));
            try
            {
                return method.Invoke(o, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        /// <summary>
        /// The one UI thread of all tests: Mono's WinForms delivers a BackgroundWorker's reports
        /// to the first thread that used WinForms, so every MainScreen lives on that thread.
        /// </summary>
        static readonly BlockingCollection<Action> uiWork = StartUiThread();

        static BlockingCollection<Action> StartUiThread()
        {
            var work = new BlockingCollection<Action>();
            var thread = new Thread(() =>
            {
                foreach (var action in work.GetConsumingEnumerable())
                    action();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return work;
        }

        /// <summary>
        /// Starts with fresh settings, builds the MainScreen as Program.Main does (with args when
        /// given), shows it and runs body on the UI thread.
        /// </summary>
        public static void Run(Action<MainScreen> body, string[] args = null)
        {
            Exception failure = null;
            var done = new ManualResetEvent(false);
            uiWork.Add(() =>
            {
                MainScreen screen = null;
                try
                {
                    // Settings.Reset does not reset them under Mono.
                    var load = Settings.Default.Retry;
                    foreach (SettingsPropertyValue value in Settings.Default.PropertyValues)
                    {
                        value.SerializedValue = value.Property.DefaultValue;
                        value.Deserialized = false;
                    }
                    Set(typeof(MainScreen), "frmChildFormStart", new frmInfoscreen());
                    foreach (var flag in new[] { "autoProgram", "autoClose", "autoProgramDelete" })
                        Set(typeof(MainScreen), flag, false);
                    Dialogs.Clear();
                    answers.Clear();
                    screen = args == null ? new MainScreen() : new MainScreen(args);
                    screen.Show();
                    Pump(100);
                    body(screen);
                }
                catch (Exception e)
                {
                    failure = e;
                }
                finally
                {
                    if (screen != null && !screen.IsDisposed)
                    {
                        Get<System.Windows.Forms.Timer>(typeof(MainScreen), "_timer100m").Stop();
                        screen.Dispose();
                    }
                    done.Set();
                }
            });
            done.WaitOne();
            if (failure != null)
                throw new Exception(failure.Message, failure);
        }

        /// <summary>Lets the UI thread work for ms milliseconds.</summary>
        public static void Pump(int ms)
        {
            WaitFor(() => false, ms);
        }

        public static bool WaitFor(Func<bool> done, int ms)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                if (done())
                    return true;
                Thread.Sleep(10);
            }
            return done();
        }

        /// <summary>
        /// Queues an answer for the next modal form: the handler gets the form and closes it.
        /// Answers run from a timer on the UI thread, so they also reach forms opened inside a
        /// handler that is running now.
        /// </summary>
        public static void Answer(Func<Form, bool> handler)
        {
            answers.Enqueue(handler);
            if (answers.Count > 1)
                return;
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (form == null || answers.Count == 0)
                {
                    if (answers.Count == 0)
                        timer.Dispose();
                    return;
                }
                Dialogs.Add(form.GetType().Name + ": " + Texts(form));
                if (answers.Peek()(form))
                    answers.Dequeue();
            };
            timer.Start();
        }

        /// <summary>
        /// Starts a job of the screen, answers the confirmation before it and the message after a
        /// failed one, and tells whether the job ended within ms milliseconds.
        /// </summary>
        public static bool RunJob(MainScreen screen, Action<MainScreen> job, int ms)
        {
            for (var i = 0; i < 2; i++)
                Answer(form => Press("Yes")(form) || Press("OK")(form));
            job(screen);
            return WaitFor(() => Get<ToolStripProgressBar>(screen, "prgBar").Value == 0 &&
                Get<System.Windows.Forms.Timer>(typeof(MainScreen), "_timer100m").Enabled, ms);
        }

        /// <summary>Closes the dialog with the button whose text is given.</summary>
        public static Func<Form, bool> Press(string button)
        {
            return form =>
            {
                var target = All(form).OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == button);
                if (target == null)
                    return false;
                target.PerformClick();
                return true;
            };
        }

        /// <summary>Types text into the dialog's text box and presses OK.</summary>
        public static Func<Form, bool> Type(string text)
        {
            return form =>
            {
                All(form).OfType<TextBox>().First().Text = text;
                return Press("OK")(form);
            };
        }

        public static string Texts(Control c)
        {
            return string.Join(" | ", All(c).Select(x => x.Text).Where(t => !string.IsNullOrEmpty(t)));
        }

        public static IEnumerable<Control> All(Control c)
        {
            yield return c;
            foreach (Control child in c.Controls)
                foreach (var x in All(child))
                    yield return x;
        }
    }
}
