using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MelleRen.Properties;
using Xunit;

namespace MelleRen.Tests
{
    /// <summary>
    /// Application download, bootloader and Interconnect files over a serial line to the board
    /// stand-in (out/BoardStandIn.exe on a pseudo-terminal; build.sh preloads out/modemlines.so so
    /// that Mono opens it).
    /// </summary>
    public class SerialJobTests
    {
        static int port;

        /// <summary>The stand-in playing one board; Dispose stops it, and it then writes what it holds.</summary>
        sealed class Board : IDisposable
        {
            public readonly string Dir = TestUi.TempDir("board");
            /// <summary>The port setting the program derives from the list entry /dev/ttyUSB&lt;n&gt;.</summary>
            public readonly string Port;
            readonly Process process;

            public Board(string board, string options = "")
            {
                // For the fourth board, port++ yields 3 and n = 30 + 3 = 33, giving Port
                // "v/ttyUSB33".
                var n = 30 + port++ % 10;
                Port = "v/ttyUSB" + n;
                var exe = Path.Combine(Path.GetDirectoryName(typeof(Board).Assembly.Location), "BoardStandIn.exe");
                process = new Process
                {
                    StartInfo = new ProcessStartInfo("mono", $"\"{exe}\" --board {board} --port {n} --dir \"{Dir}\" {options}")
                    {
                        UseShellExecute = false,
                        RedirectStandardInput = true,
                        RedirectStandardOutput = true,
                        WorkingDirectory = Directory.GetCurrentDirectory()
                    }
                };
                var ready = new ManualResetEvent(false);
                process.OutputDataReceived += (s, e) =>
                {
                    if (e.Data != null)
                        ready.Set();
                };
                process.Start();
                process.BeginOutputReadLine();
                Assert.True(ready.WaitOne(10000), "the stand-in did not start");
            }

            public void Dispose()
            {
                if (process.HasExited)
                    return;
                process.StandardInput.WriteLine();
                if (!process.WaitForExit(10000))
                    process.Kill();
            }
        }

        /// <summary>Delivers the worker's reports on its own thread, in the order they were made.</summary>
        sealed class InOrder : SynchronizationContext
        {
            /// <summary>
            /// Post runs the callback at once on the calling thread. With this context current when
            /// RunWorkerAsync is called, ProgressChanged and RunWorkerCompleted run on the worker
            /// thread in the order they were raised, with no message loop needed.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) => d(state);
        }

        /// <summary>
        /// Runs a job as MainScreen.ProgFile does: a worker that reports progress and is cancelled
        /// at 100. Returns what the status line then shows: the last text reported with 100.
        /// </summary>
        static string Run(Func<BackgroundWorker, DoWorkEventHandler> job)
        {
            string result = null;
            var done = new ManualResetEvent(false);
            // The worker takes the context that is current when it starts, so this one is swapped
            // in just for RunWorkerAsync and the test thread's own context is restored right
            // after.
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new InOrder());
            using (var worker = new BackgroundWorker())
            {
                worker.WorkerReportsProgress = true;
                worker.WorkerSupportsCancellation = true;
                worker.DoWork += job(worker);
                worker.ProgressChanged += (s, e) =>
                {
                    // Reports below 100 are ignored; each report at 100 asks for cancellation and
                    // overwrites result, so the last such text is returned.
                    if (e.ProgressPercentage < 100)
                        return;
                    worker.CancelAsync();
                    result = e.UserState as string;
                };
                worker.RunWorkerCompleted += (s, e) => done.Set();
                worker.RunWorkerAsync();
                SynchronizationContext.SetSynchronizationContext(context);
                // The job gets up to 90 s to finish before the assertion fails.
                Assert.True(done.WaitOne(90000), "the job did not end");
            }

            return result;
        }

        /// <summary>
        /// The settings as the program keeps them after the port and file were picked; earlier
        /// downloaders and Interconnects are finalized first, as their finalizers close the shared port.
        /// </summary>
        static void Pick(Board board, string file, string baudrate = "115200:b4")
        {
            Settings.Default.ComPort = board.Port;
            Settings.Default.LastFile = file;
            Settings.Default.Baudrate = baudrate;
            // Collecting and then waiting for pending finalizers makes the earlier objects'
            // finalizers run before the new job opens the port.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        static string Download(Board board, string file, DownloadFileInfoClass mode)
        {
            // showFile sets 57600 for XT1 and X6 files, the ones used here.
            Pick(board, file, "57600:b3");
            // The loader takes the port from the settings and must accept the file before the job
            // starts; the handler given to the worker is its FlashFile method.
            var loader = new DownLoader();
            loader.SetComPort(Settings.Default.ComPort);
            Assert.True(loader.CheckFile(Settings.Default.LastFile));
            return Run(worker =>
            {
                loader.SetBackgroundWorker(worker, mode, "", "");
                return loader.FlashFile;
            });
        }

        static string Interconnect(Board board, string file)
        {
            Pick(board, file);
            // The Interconnect job runs at Pick's default 115200:b4, the speed showFile sets for
            // an Interconnect file.
            var ic = new Interconnect();
            return Run(worker =>
            {
                ic.SetBackgroundWorker(worker);
                return ic.FlashFile;
            });
        }

        static DownloadFileInfoClass Mode(bool bootloader, bool check)
        {
            // Mode(false, true) gives an application download with a check afterwards, and
            // Mode(true, false) a bootloader download without one.
            var mode = new DownloadFileInfoClass();
            mode.SetMode(bootloader);
            mode.SetFlashToStore(true, false);
            mode.ValidateFlashing(check);
            return mode;
        }

        /// <summary>A .mot with the internal flash at 0xFFFC0000 and external flash at 0x01000000.</summary>
        static string AppFile(string name)
        {
            // Six records are written per region, external first, so the file has 14 lines: S0,
            // six at 0x01000000, six at 0xFFFC0000, and S7.
            return TestFiles.Mot(Path.Combine(TestUi.TempDir("app"), name), 0x21, 6, 0x01000000, 0xFFFC0000);
        }

        static byte[] Image(string mot, uint start, uint size)
        {
            return new readSRecFile(mot).readfile(start, size);
        }

        [Fact]
        public void ApplicationDownloadSendsTheLinesOfTheChosenMemoryAndPassesTheCheck()
        {
            var file = AppFile("XT1-cK~app.mot");
            string result;
            using (var board = new Board("app", "--crc 0FFFF800-FFFFFFFF"))
            {
                result = Download(board, file, Mode(false, true));
                board.Dispose();
                // The external lines (address 01xxxxxx) stay out; S0 and S7 go with the internal ones.
                Assert.Equal(File.ReadAllLines(file).Where(l => !l.StartsWith("S31501")),
                    File.ReadAllLines(Path.Combine(board.Dir, "download.mot")));
            }

            Assert.Equal(strings.FILE_SUCCESSFULLY_PROGRAMMED, result);
        }

        [Fact]
        public void ApplicationDownloadFailsOnLineCountOrCheck()
        {
            var file = AppFile("XT1-cK~app.mot");
            // The 14 lines minus the 6 external ones leave 8 sent lines. The bad cell 0xFFFC0025
            // lies in the third internal record, so the text expected first reads 7 of 8.
            var lines = File.ReadAllLines(file).Length - 6;
            // A line the board could not program is left out of its count.
            using (var board = new Board("app", "--crc 0FFFF800-FFFFFFFF --bad FFFC0025"))
                Assert.Equal($"{strings.ONLY} {lines - 1}{strings.LINES_OF}{lines} {strings.PROGRAMMED}",
                    Download(board, file, Mode(false, true)));
            // A board that computes no check reports 0.
            using (var board = new Board("app"))
                Assert.Equal(strings.APPLICATION_FLASH_ERROR1 + "0 - " + DownLoader.ExpectedCheck(file),
                    Download(board, file, Mode(false, true)));
        }

        [Fact]
        public void BootloaderProtocol1WritesTheFileAndReadsItBack()
        {
            var file = TestFiles.Mot(Path.Combine(TestUi.TempDir("boot1"), "XT1-b-c~boot.mot"), 0x22, 20, 0xFFFC0000, 0xFFFFFF80);
            using (var board = new Board("boot1"))
            {
                // Going through the MainScreen collects every status text of the bootloader job,
                // including the read-back step.
                var texts = OnScreen(board, file, Program);
                Assert.Contains(strings.VERIFY_MEMORY, texts);
                Assert.DoesNotContain("error", string.Join("\n", texts), StringComparison.OrdinalIgnoreCase);
                Assert.Equal(strings.FILE_SUCCESSFULLY_PROGRAMMED, texts.Last());
                board.Dispose();
                // 0xFFFC0000 + 0x40000 = 0x100000000, so the range compared is the whole top 256
                // KiB of the address space.
                Assert.Equal(Image(file, 0xFFFC0000, 0x40000), Image(Path.Combine(board.Dir, "memory.mot"), 0xFFFC0000, 0x40000));
            }
        }

        [Fact]
        public void BootloaderProtocol2WritesOptionMemoryAndCodeFlash()
        {
            var file = TestFiles.Mot(Path.Combine(TestUi.TempDir("boot2"), "X65-b~boot.mot"), 0x23, 3, 0xFE7F5D00, 0xFFE00000, 0xFFF00000, 0xFFFFFF80);
            using (var board = new Board("boot2"))
            {
                // A bootloader download without a check, which is the only mode this protocol is
                // run with here.
                Assert.Equal(strings.FILE_SUCCESSFULLY_PROGRAMMED, Download(board, file, Mode(true, false)));
                board.Dispose();
                // 0xFE7F5D00 + 0x180A300 = 0x100000000, so the range compared reaches from the
                // first region to the end of the 32-bit address space.
                Assert.True(Image(file, 0xFE7F5D00, 0x180A300).SequenceEqual(
                    Image(Path.Combine(board.Dir, "memory.mot"), 0xFE7F5D00, 0x180A300)), "the flash differs from the file");
            }
        }

        [Fact]
        public void InterconnectWritesTheFileIntoTheBoardsFileSystem()
        {
            var file = Path.Combine(TestUi.TempDir("ic"), "cfg.ldr");
            File.WriteAllText(file, string.Concat(Enumerable.Range(0, 45).Select(i => $"line {i:D3}\n")));
            using (var board = new Board("app"))
            {
                Assert.Equal(strings.FILE_SUCCESSFULLY_PROGRAMMED, Interconnect(board, file));
                Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(board.Dir, "cfg.ldr")));
            }
        }

        [Fact]
        public void BootloaderReadBackFindsACellThatDidNotProgram()
        {
            var file = TestFiles.Mot(Path.Combine(TestUi.TempDir("boot1"), "XT1-b-c~boot.mot"), 0x22, 20, 0xFFFC0000);
            // 0xFFFC0105 lies in the seventeenth record, 0xFFFC0100 to 0xFFFC010F, so with the
            // check on, the job's last text is VERIFY_MEMORY.
            using (var board = new Board("boot1", "--bad FFFC0105"))
                Assert.Equal(strings.VERIFY_MEMORY, Download(board, file, Mode(true, true)));
        }

        [Fact]
        public void CommandLineProgramsTheFileAndCloses()
        {
            var file = AppFile("XT1~app.mot");
            using (var board = new Board("app"))
            {
                // As in Pick, earlier job objects are finalized before the screen opens the port.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                TestUi.Run(screen =>
                {
                    // The wait ends when the screen closes itself or a dialog appears, and a
                    // timeout shows the status text; a run that closes on its own records no
                    // dialog.
                    TestUi.Answer(TestUi.Press("OK"));
                    Assert.True(TestUi.WaitFor(() => screen.IsDisposed || TestUi.Dialogs.Count > 0, 30000), TestUi.Get<ToolStripStatusLabel>(screen, "StatusText").Text);
                    Assert.True(TestUi.Dialogs.Count == 0, string.Join("; ", TestUi.Dialogs));
                }, new[] { "MelleRen.exe", file, "COM" + board.Port.Substring(8) });
                board.Dispose();
                // The command line sends the same lines as the menu-free download: all but the
                // external records.
                Assert.Equal(File.ReadAllLines(file).Where(l => !l.StartsWith("S31501")),
                    File.ReadAllLines(Path.Combine(board.Dir, "download.mot")));
            }
        }

        /// <summary>
        /// Picks the board's port and the file in a MainScreen, runs the jobs one after the other,
        /// each to its end, and returns the status texts.
        /// </summary>
        static List<string> OnScreen(Board board, string file, params Action<MainScreen>[] jobs)
        {
            var texts = new List<string>();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            TestUi.Run(screen =>
            {
                var status = TestUi.Get<ToolStripStatusLabel>(screen, "StatusText");
                TestUi.Call(screen, "AddFile", file);
                TestUi.Call(screen, "showFile", file, true);
                // "/de" + Port rebuilds the list entry, for example "/dev/ttyUSB33", from which
                // the program derives Port.
                TestUi.Get<ComboBox>(screen, "ComPortBox").SelectedItem = "/de" + board.Port;
                // Texts are collected only after AddFile and showFile, so the list holds just the
                // jobs' texts.
                status.TextChanged += (s, e) => texts.Add(status.Text);
                // RunJob queues two Yes-or-OK answers, then waits up to 30 s for the progress bar
                // to reach 0 and the 100 ms timer to run again.
                foreach (var job in jobs)
                    Assert.True(TestUi.RunJob(screen, job, 30000));
            });
            return texts;
        }

        static void Program(MainScreen screen)
        {
            TestUi.Call(screen, "ProgFile", false);
        }

        [Fact]
        public void RetryFieldGivesEachDownloadItsRetries()
        {
            var file = AppFile("XT1~app.mot");
            using (var board = new Board("app", "--skip-ack 3"))
            {
                var texts = OnScreen(board, file, screen =>
                {
                    TestUi.Get<TextBox>(screen, "tBx_retry").Text = "1";
                    Program(screen);
                }, Program);
                Assert.Equal(2, texts.Count(t => t == strings.MEMORY_PROGRAMMING + " - R0"));
                Assert.Equal(2, texts.Count(t => t == strings.FILE_SUCCESSFULLY_PROGRAMMED));
            }
        }

        [Fact]
        public void FileMenuDeletesTheInterconnectFileOnTheBoard()
        {
            var file = Path.Combine(TestUi.TempDir("ic"), "old.id");
            File.WriteAllText(file, "x");
            using (var board = new Board("app"))
            {
                // The board's old.id has its own content; after the delete it is gone, and a
                // second delete reports FILE_NOT_FOUND.
                File.WriteAllText(Path.Combine(board.Dir, "old.id"), "kept on the board");
                Action<MainScreen> delete = screen => TestUi.Get<ToolStripMenuItem>(screen, "toolStripMenuItem1").PerformClick();
                var texts = OnScreen(board, file, delete);
                Assert.Equal(strings.FILE_SUCCESSFULLY_PROGRAMMED, texts.Last());
                Assert.False(File.Exists(Path.Combine(board.Dir, "old.id")));
                // A file the board does not hold.
                Assert.Equal(strings.FILE_NOT_FOUND, OnScreen(board, file, delete).Last());
            }
        }

        /// <summary>A board that is not in the mode a job needs does not answer it.</summary>
        [Fact]
        public void NoBoardAnsweringEndsInNoCpuFound()
        {
            var boot = TestFiles.Mot(Path.Combine(TestUi.TempDir("boot1"), "XT1-b~boot.mot"), 0x22, 4, 0xFFFC0000);
            var ldr = Path.Combine(TestUi.TempDir("ic"), "cfg.ldr");
            File.WriteAllText(ldr, "data");
            using (var board = new Board("app"))
                Assert.Equal(strings.NO_CPU_IN_BOOTLOADER_MODE_FOUND, Download(board, boot, Mode(true, false)));
            using (var board = new Board("boot1"))
            {
                Assert.Equal(strings.NO_CPU_IN_APPLICATION_MODE_FOUND, Download(board, AppFile("XT1~app.mot"), Mode(false, false)));
                Assert.Equal(strings.NO_CPU_IN_APPLICATION_MODE_FOUND, Interconnect(board, ldr));
            }
        }
    }
}
