/*
 * Drives a MainScreen through TestUi.Run, which resets the settings, builds and shows the screen
 * on the shared UI thread and disposes it afterwards. The tests check the splash and info dialog,
 * the file history list, and what showFile puts on the screen for each kind of file. Private
 * handlers are reached by name through Call and Get, and Pump or WaitFor lets queued window
 * messages run before each check. Modal dialogs are answered by handlers queued with Answer before
 * the action that opens them, and Dialogs records each dialog as its form type name followed by
 * its control texts.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MelleRen.Properties;
using Xunit;
using static MelleRen.Tests.TestUi;

namespace MelleRen.Tests
{
    /// <summary>Start, the file list, and showing a file.</summary>
    public class MainScreenTests
    {
        [Fact]
        public void StartShowsSplashThenInfoFromHelpMenu()
        {
            Run(screen =>
            {
                // Run stores a new frmInfoscreen in this static field before it builds the screen,
                // so the splash is that form; it must appear within 1 s and then close itself
                // within 4 s.
                var splash = Get<Form>(typeof(MainScreen), "frmChildFormStart");
                Assert.True(WaitFor(() => splash.Visible, 1000));
                Assert.True(WaitFor(() => splash.IsDisposed, 4000));

                // The answer is queued before the click because the info form opens modally during
                // the click; by the time PerformClick returns, the form has been recorded and
                // closed.
                Answer(form => { form.Close(); return true; });
                Get<ToolStripMenuItem>(screen, "infoToolStripMenuItem").PerformClick();
                Assert.StartsWith("frmInfoscreen: ", Dialogs.Single());
                Assert.Contains("MelleRen 1.0", Dialogs.Single());
            });
        }

        [Fact]
        public void FilesAreAddedKeptDeletedAndMissingOnesDropped()
        {
            var dir = TempDir("list");
            // The .mot holds two 16-byte records at 0xFFFC0000 with CAN ID 0x21; c.txt and the
            // folder show which other kinds of path a drop accepts.
            var mot = TestFiles.Mot(Path.Combine(dir, "a.mot"), 0x21, 2, 0xFFFC0000);
            var ldr = Path.Combine(dir, "b.ldr");
            File.WriteAllText(ldr, "data");
            File.WriteAllText(Path.Combine(dir, "c.txt"), "not a board file");
            Run(screen =>
            {
                var list = Get<ListView>(screen, "listView1");
                Call(screen, "listView1_DragDrop", list, new DragEventArgs(new DataObject(DataFormats.FileDrop,
                    new[] { mot, ldr, Path.Combine(dir, "c.txt"), dir }), 0, 0, 0, DragDropEffects.All, DragDropEffects.All));
                // The history keeps the drop order, leaves out c.txt and keeps the folder; the
                // list is compared sorted, so its own order is not checked.
                Assert.Equal(new[] { mot, ldr, dir }, Settings.Default.MotFileHistory.Cast<string>());
                Assert.Equal(new[] { "a.mot", "b.ldr", Path.GetFileName(dir) }, list.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(t => t));

                list.Items.Cast<ListViewItem>().First(i => i.Text == "a.mot").Selected = true;
                // Pump lets the selection change be handled, which stores the chosen path as
                // LastFile.
                Pump(50);
                Assert.Equal(mot, Settings.Default.LastFile);
                // Deleting the selected entry removes it from the history, and LastFile then
                // points at b.ldr, which is now first in the history.
                Call(screen, "menuItem1_ClickDelete", null, null);
                Assert.Equal(new[] { ldr, dir }, Settings.Default.MotFileHistory.Cast<string>());
                Assert.Equal(ldr, Settings.Default.LastFile);

                File.Delete(ldr);
                // Listed again (as at a start), the missing file keeps its place and the entry after it its image.
                Call(screen, "UpdateFileHistory");
                var folder = list.Items.Cast<ListViewItem>().Last();
                // Selecting the folder and clearing it again leaves nothing selected, so selecting
                // b.ldr below is a change of its own.
                folder.Selected = true;
                Pump(50);
                folder.Selected = false;
                // The FILE_NOT_FOUND box asks Yes or No, and answering Yes removes the missing
                // file from both the history and the list, so only the folder remains.
                Answer(Press("Yes"));
                list.Items.Cast<ListViewItem>().First(i => i.Text == "b.ldr").Selected = true;
                Pump(50);
                Assert.Equal("MessageBoxForm: " + strings.FILE_NOT_FOUND + " | Yes | No", Dialogs.Single());
                Assert.Equal(new[] { dir }, Settings.Default.MotFileHistory.Cast<string>());
                Assert.Single(list.Items);
            });
        }

        [Fact]
        public void MotFileOptionsComeFromItsNameAndSecondLine()
        {
            var dir = TempDir("show");
            // Mot writes the CAN ID at data byte 5 of the first S3 record, which is the file's
            // second line after S0, so 0x2A is read from there; the other settings checked below
            // come from the name part before '~'.
            var options = TestFiles.Mot(Path.Combine(dir, "XT1-r-b-c~app.mot"), 0x2A, 3, 0xFFFC0000);
            var plain = TestFiles.Mot(Path.Combine(dir, "RX1app.mot"), 0x2B, 3, 0xFFF00000);
            var inFolder = TestFiles.Mot(Path.Combine(TempDir("PROGRA~1-r-b-c"), "RX1~plain.mot"), 0x2B, 3, 0xFFF00000);
            Run(screen =>
            {
                Call(screen, "AddFile", options);
                Call(screen, "showFile", options, true);
                Assert.Equal(File.ReadAllText(options), Get<RichTextBox>(screen, "richTextBox1").Text);
                Assert.Equal("0x2A", Get<TextBox>(screen, "tbx_CANID").Text);
                Assert.True(Get<CheckBox>(screen, "cBx_internal").Checked);
                Assert.False(Get<CheckBox>(screen, "cBx_external").Checked);
                Assert.True(Get<CheckBox>(screen, "cBx_ResetCPU").Checked);
                Assert.True(Get<RadioButton>(screen, "rBt_firmware").Checked);
                Assert.True(Get<CheckBox>(screen, "cBx_checkFlashProcess").Checked);
                // For this XT1 file, showFile picks 57600:b3 as the speed.
                Assert.Equal("57600:b3", Get<ComboBox>(screen, "combo_Speed").SelectedItem);
                Assert.Equal(strings.PARSE_FILENAME_INFO_OK, Get<ToolStripStatusLabel>(screen, "StatusText").Text);
                Assert.True(Get<ToolStripButton>(screen, "btn_FlashCPU").Visible);

                // The folder's name holds no options.
                Call(screen, "showFile", inFolder, true);
                Assert.True(Get<CheckBox>(screen, "cBx_external").Checked);
                Assert.False(Get<CheckBox>(screen, "cBx_ResetCPU").Checked);
                Assert.True(Get<RadioButton>(screen, "rBt_WTMode").Checked);
                Assert.False(Get<CheckBox>(screen, "cBx_checkFlashProcess").Checked);

                // Without '~' there are no options: both memories, application mode, no reset, no check.
                Call(screen, "showFile", plain, true);
                // The CAN ID is still read from the record when the name carries no options; only
                // the status text reports that the name gave none.
                Assert.Equal("0x2B", Get<TextBox>(screen, "tbx_CANID").Text);
                Assert.True(Get<CheckBox>(screen, "cBx_external").Checked);
                Assert.True(Get<RadioButton>(screen, "rBt_WTMode").Checked);
                Assert.False(Get<CheckBox>(screen, "cBx_ResetCPU").Checked);
                Assert.Equal(strings.PARSE_FILENAME_INFO_NOK, Get<ToolStripStatusLabel>(screen, "StatusText").Text);
            });
        }

        [Fact]
        public void OtherFileTypesShowWhatTheyAreFor()
        {
            var dir = TempDir("types");
            var ldr = Path.Combine(dir, "cfg.param");
            var bin = Path.Combine(dir, "esp.bin");
            File.WriteAllText(ldr, "x");
            File.WriteAllText(bin, "x");
            Run(screen =>
            {
                var view = Get<RichTextBox>(screen, "richTextBox1");
                // The speed is set to 9600:b0 first, so the check below proves that showing the
                // .param file itself sets 115200:b4.
                Get<ComboBox>(screen, "combo_Speed").SelectedItem = "9600:b0";
                Call(screen, "showFile", ldr, true);
                Assert.Contains("Interconnect file", view.Text);
                Assert.Equal("115200:b4", Settings.Default.Baudrate);
                Assert.True(screen.IsInterconnectFileActiveNow());
                Call(screen, "showFile", bin, true);
                Assert.StartsWith("ESP32 ", view.Text);
                // A folder shows the IoT update text and enables the copy control choice, which is
                // set to WTNet control.
                Call(screen, "showFile", dir, true);
                Assert.Contains("Only for IoT Update", view.Text);
                Assert.True(Get<ComboBox>(screen, "cmbBox_scpCopyControl").Enabled);
                Assert.Equal("WTNet control", Get<ComboBox>(screen, "cmbBox_scpCopyControl").Text);
            });
        }
    }
}
