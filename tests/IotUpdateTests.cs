/*
 * Tests of the IoT update tab run a real MainScreen. For each test, the answers to the dialogs it
 * expects are queued first, and then Click fills tab 3 and presses the button. The zip that
 * results is opened with Ionic.Zip, and its FlashFile.json is checked key by key. Names sorts the
 * keys, so any missing or extra key fails the test. The Proemion case runs the packer instead of
 * writing a zip, and it checks the .usr file that the packer writes and the text file that
 * describes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Ionic.Zip;
using MelleRen.Properties;
using Newtonsoft.Json.Linq;
using Xunit;
using static MelleRen.Tests.TestUi;

namespace MelleRen.Tests
{
    /// <summary>The IoT update of tab 3 (button1_Click_1).</summary>
    public class IotUpdateTests
    {
        /// <summary>
        /// Adds the files and selects them one after the other (the first is shown, so a .mot sets
        /// the memory options), fills tab 3 and clicks "Create IoT update".
        /// </summary>
        static void Click(MainScreen screen, string retry, string text, string id, string[] files, string scpCopyControl = null)
        {
            var list = Get<ListView>(screen, "listView1");
            foreach (var file in files)
                Call(screen, "AddFile", file);
            // Clearing the selection first means that only the given files are selected, in the
            // given order. For new[] { mot, bin }, the .mot is selected first, so it is the file
            // that is shown.
            list.SelectedItems.Clear();
            foreach (var file in files)
                list.Items.Cast<ListViewItem>().Single(i => Path.Combine(i.SubItems[1].Text, i.Text) == file).Selected = true;
            // Index 2 is the third tab, which is the IoT update tab.
            Get<TabControl>(screen, "EinstellungsPanel").SelectedIndex = 2;
            Get<TextBox>(screen, "tb_iot_aretry").Text = retry;
            Get<TextBox>(screen, "tb_iot_ctext").Text = text;
            Get<TextBox>(screen, "tb_iot_cid").Text = id;
            if (scpCopyControl != null)
                Get<ComboBox>(screen, "cmbBox_scpCopyControl").Text = scpCopyControl;
            Pump(50);
            Get<Button>(screen, "button1").PerformClick();
        }

        /// <summary>Answers the save dialog: the proposed name is replaced by path.</summary>
        static Func<Form, bool> SaveAs(string path)
        {
            return form =>
            {
                // The file name box is found by the name the dialog proposes. First throws if no
                // box holds "_IoT_FirmwareUpdate_", so a wrong proposal fails the test here.
                All(form).OfType<ComboBox>().First(c => c.Text.Contains("_IoT_FirmwareUpdate_")).Text = path;
                return Press("Save")(form);
            };
        }

        /// <summary>Answers the next n input boxes, each with the reply to the first question part it shows.</summary>
        static void Reply(int n, params string[] questionThenReply)
        {
            // Each of the n handlers scans the pairs in order, and the first question found in the
            // form's texts gets its reply. If none matches, the handler returns false and leaves
            // the form unanswered.
            for (var i = 0; i < n; i++)
                Answer(form =>
                {
                    for (var q = 0; q < questionThenReply.Length; q += 2)
                        if (Texts(form).Contains(questionThenReply[q]))
                            return Type(questionThenReply[q + 1])(form);
                    return false;
                });
        }

        static JObject Json(string zip, params string[] entries)
        {
            using (var file = ZipFile.Read(zip))
            {
                // Ordinal order puts capitals before lower case, so the expected list is
                // "FlashFile.json", "RX1app.mot", "esp.bin".
                Assert.Equal(entries, file.EntryFileNames.OrderBy(n => n, StringComparer.Ordinal));
                using (var json = new StreamReader(file["FlashFile.json"].OpenReader()))
                    return JObject.Parse(json.ReadToEnd());
            }
        }

        static string Names(JToken o)
        {
            // The names are sorted and joined with spaces, so one string comparison checks the
            // whole set of keys of an object.
            return string.Join(" ", ((JObject)o).Properties().Select(p => p.Name).OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public void MotAndBinGoIntoTheZipWithBlocksAndAddresses()
        {
            var dir = TempDir("iot-mot");
            var mot = TestFiles.Mot(Path.Combine(dir, "RX1app.mot"), 0x33, 3, 0xFFF00000, 0x01000000);
            var bin = Path.Combine(dir, "esp.bin");
            File.WriteAllBytes(bin, new byte[100]);
            var zip = Path.Combine(dir, "update.zip");
            Run(screen =>
            {
                Answer(SaveAs(zip));
                // The CAN ID question is answered with CAN0:33. The order questions give esp.bin 0
                // and RX1app.mot 1, and these are the FileNumber4Order values checked below.
                Reply(3, "CanID", "CAN0:33", "esp.bin", "0", "RX1app.mot", "1");
                Click(screen, "2", "Update now", "77", new[] { mot, bin });
                Assert.Contains(Dialogs, d => d.Contains("_IoT_FirmwareUpdate_multipleFiles"));
                // The node ID 0x33 that is passed to TestFiles.Mot is 51 in decimal, which is why
                // the verify dialog shows CAN0:51.
                Assert.Contains(Dialogs, d => d.Contains("Verify CanID RX1app.mot") && d.Contains("| CAN0:51"));
            });
            var json = Json(zip, "FlashFile.json", "RX1app.mot", "esp.bin");
            Assert.Equal("ConfirmDevice ConfirmText_64byte Files RetryOnError", Names(json));
            Assert.Equal("WTHING@77", (string)json["ConfirmDevice"]);
            Assert.Equal("Update now", (string)json["ConfirmText_64byte"]);
            Assert.Equal(2, (int)json["RetryOnError"]);
            var rx = json["Files"].Single(f => (string)f["FileName"] == "RX1app.mot");
            Assert.Equal("Address Blocks BootloaderStartTimeOut FSize FileName FileNumber4Order LinkLight type", Names(rx));
            Assert.Equal("MOT", (string)rx["type"]);
            Assert.Equal("WTHING@CAN0:33", (string)rx["Address"]);
            Assert.Equal(1, (int)rx["FileNumber4Order"]);
            // Internal (FF......) and external (01......) flash, each 48 bytes; the end is the last address + 257.
            Assert.Equal(new ulong[] { 0xFFF00000, 0xFFF0002F + 257, 0x01000000, 0x0100002F + 257 },
                rx["Blocks"].SelectMany(b => new[] { (ulong)b["FlashStart"], (ulong)b["FlashEnd"] }));
            // Block numbers count from 0, in the same order as the pairs of flash addresses above.
            Assert.Equal(new[] { 0, 1 }, rx["Blocks"].Select(b => (int)b["Block"]));
            // Each block spans 0x2F + 257 = 304, so two blocks give an FSize of 608.
            Assert.Equal(2 * (0x2FUL + 257), (ulong)rx["FSize"]);
            var esp = json["Files"].Single(f => (string)f["FileName"] == "esp.bin");
            Assert.Equal("ESP32", (string)esp["Address"]);
            Assert.Equal(0, (int)esp["FileNumber4Order"]);
        }

        [Fact]
        public void ZipAndFolderAreCopiedBySCP()
        {
            var dir = TempDir("iot-scp");
            var web = Directory.CreateDirectory(Path.Combine(dir, "web")).FullName;
            File.WriteAllText(Path.Combine(web, "index.html"), "<p>hi</p>");
            var pkg = Path.Combine(dir, "pkg.zip");
            using (var z = new ZipFile())
            {
                z.AddEntry("a.txt", "a");
                z.Save(pkg);
            }

            var zip = Path.Combine(dir, "update.zip");
            Run(screen =>
            {
                // Eight boxes are answered from four question and reply pairs, one reply for each
                // question that is shown.
                Reply(8, "SCP user?", "admin", "password?", "secret pw", "IP address?", "192.0.2.10", "Path to copy", "/opt/up");
                Answer(SaveAs(zip));
                Reply(2, "pkg.zip", "0", "web.zip", "1");
                Click(screen, "3", "Copy", "", new[] { web, pkg }, "Copy only");
                // The SCP user that was typed is kept in the application settings.
                Assert.Equal("admin", Settings.Default.SCPUpdateUser);
            });
            var json = Json(zip, "FlashFile.json", "pkg.zip", "web.zip");
            Assert.Equal("ConfirmDevice ConfirmText_64byte Files RetryOnError", Names(json));
            Assert.Equal(new[] { "pkg.zip", "web.zip" }, json["Files"].OrderBy(f => (int)f["FileNumber4Order"]).Select(f => (string)f["FileName"]));
            foreach (var file in json["Files"])
            {
                Assert.Equal("Address FileName FileNumber4Order PWD Path SCPEndControl Salt User type", Names(file));
                Assert.Equal("SCP", (string)file["type"]);
                Assert.Equal("192.0.2.10", (string)file["Address"]);
                Assert.Equal("/opt/up", (string)file["Path"]);
                Assert.Equal("Copy only", (string)file["SCPEndControl"]);
                // User and password are encoded with a salt as long as the longer of them.
                Assert.Equal(9, ((string)file["Salt"]).Length);
                // Each character becomes two hex digits. "admin" has 5 characters, which gives 10
                // digits; "secret pw" has 9 characters, which gives 18 digits and also sets the
                // salt length of 9.
                Assert.Matches("^[0-9A-F]{10}$", (string)file["User"]);
                Assert.Matches("^[0-9A-F]{18}$", (string)file["PWD"]);
            }

            using (var file = ZipFile.Read(zip))
            using (var inner = new MemoryStream())
            {
                // The folder "web" was packed into web.zip inside the update zip, so that entry is
                // extracted into memory and read as a zip in its own right.
                file["web.zip"].Extract(inner);
                inner.Position = 0;
                Assert.Equal(new[] { "index.html" }, ZipFile.Read(inner).EntryFileNames);
            }
        }

        [Fact]
        public void NothingSelectedUnknownCpuAndEmptyRetryAreReported()
        {
            var dir = TempDir("iot-err");
            var unknown = TestFiles.Mot(Path.Combine(dir, "ABCapp.mot"), 0x33, 2, 0xFFF00000);
            var mot = TestFiles.Mot(Path.Combine(dir, "RX1app.mot"), 0x33, 2, 0xFFF00000);
            var zip = Path.Combine(dir, "update.zip");
            var messages = new List<string>();
            Func<Form, bool> ok = form =>
            {
                messages.Add(Get<string>(form, "msgbox_text"));
                return Press("OK")(form);
            };
            Run(screen =>
            {
                Answer(ok);
                // Three clicks hit three checks in turn. The first has no file selected, the
                // second has an unknown CPU prefix ("ABC"), and the third has an empty retry
                // count. The last error comes only after the save dialog has been answered.
                Click(screen, "3", "x", "", new string[0]);
                Answer(ok);
                Click(screen, "3", "x", "", new[] { unknown });
                Answer(SaveAs(zip));
                Answer(ok);
                Click(screen, "", "x", "", new[] { mot });
                // Each OK handler records the message box text before it presses OK, so the list
                // keeps the order in which the errors appeared.
                Assert.Equal(new[] { strings.IOT_NO_FILE, strings.IOT_UNKNOW_CPU, strings.IOT_GEN_ERROR }, messages);
                Assert.Equal(strings.IOT_GEN_ERROR, Get<RichTextBox>(screen, "richTextBox1").Text);
            });
            // After the retry error, nothing is written to the path chosen in the save dialog.
            Assert.False(File.Exists(zip));
        }

        [Fact]
        public void ProemionRunsThePackerAndDescribesItsFile()
        {
            var dir = TempDir("iot-proemion");
            var mot = TestFiles.Mot(Path.Combine(dir, "RX1app.mot"), 0x33, 3, 0xFFF00000, 0x01000000);
            var pkg = Path.Combine(dir, "pkg.zip");
            File.WriteAllBytes(pkg, new byte[3000]);
            // The folder name holds a space, so the output path given to the packer contains a
            // space.
            var output = Directory.CreateDirectory(Path.Combine(dir, "out dir")).FullName;
            Run(screen =>
            {
                // With Proemion checked, the files are handed to the packer, so the view shows the
                // packer start and no FlashFile.json blocks.
                Get<CheckBox>(screen, "cb_GenerateProemion").Checked = true;
                Settings.Default.LastPath = output;
                Answer(Press("OK"));
                Reply(2, "pkg.zip", "0", "RX1app.mot", "1");
                Click(screen, "3", "New firmware", "", new[] { mot, pkg });
                var view = Get<RichTextBox>(screen, "richTextBox1").Text;
                Assert.DoesNotContain("Blocks", view);
                Assert.Contains("Starting LZO Packer", view);
                Assert.DoesNotContain("update01", view);
            });
            var usr = Directory.GetFiles(output, "*.usr").Single();
            var size = new FileInfo(usr).Length;
            // The file name is the file's own size as eight hex digits. For example, 4660 bytes
            // give "00001234.usr".
            Assert.Equal(size.ToString("X8") + ".usr", Path.GetFileName(usr));
            // The size in kB keeps one or two decimals. For example, 4660 / 1024 = 4.5508 is
            // written as "4.55".
            Assert.Equal("File 0: pkg.zip\nFile 1: RX1app.mot\n\nConfirmation Text: \"New firmware\"\n\nUpdate File Size: " +
                size.ToString("X8") + "=" + (size / 1024.0).ToString("0.0#") + "kB", File.ReadAllText(usr.Replace(".usr", "_FileInformation.txt")));
        }
    }
}
