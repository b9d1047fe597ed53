using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static MelleRen.Tests.TestUi;

namespace MelleRen.Tests
{
    /// <summary>
    /// Through the PCAN stand-in adapter: the node IDs on the bus and programming over
    /// "CAN WTNetwork".
    /// </summary>
    public class CanJobTests : IDisposable
    {
        readonly string nodeDir = TempDir("node");

        public CanJobTests()
        {
            // CAN objects of earlier tests close the channel when they are finalized (as with the
            // real driver); let that happen now rather than in the middle of a download.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Environment.SetEnvironmentVariable("MELLEREN_PCAN", "on");
            Environment.SetEnvironmentVariable("MELLEREN_PCAN_NODE", "0x2A");
            Environment.SetEnvironmentVariable("MELLEREN_PCAN_DIR", nodeDir);
            Environment.SetEnvironmentVariable("MELLEREN_PCAN_CRC", null);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("MELLEREN_PCAN", null);
        }

        /// <summary>
        /// Picks "CAN WTNetwork" and the file in a MainScreen (its name and 2nd line set the options
        /// and the CAN ID), sets another CAN ID when one is given, programs and returns the status
        /// texts until the job ended.
        /// </summary>
        static List<string> Program(string file, string canId = null)
        {
            var texts = new List<string>();
            Run(screen =>
            {
                var status = Get<ToolStripStatusLabel>(screen, "StatusText");
                Call(screen, "AddFile", file);
                Call(screen, "showFile", file, true);
                Get<ComboBox>(screen, "ComPortBox").SelectedItem = "CAN WTNetwork";
                if (canId != null)
                    Get<TextBox>(screen, "tbx_CANID").Text = canId;
                status.TextChanged += (s, e) => texts.Add(status.Text);
                Assert.True(RunJob(screen, s => Call(s, "ProgFile", false), 60000));
            });
            return texts;
        }

        [Fact]
        public void ProgramsTheFileIntoTheNode()
        {
            var file = TestFiles.Mot(Path.Combine(TempDir("can"), "XT1-r~app.mot"), 0x2A, 20, 0xFFFC0000);
            var texts = Program(file);
            Assert.Equal(strings.FILE_SUCCESSFULLY_PROGRAMMED, texts.Last());
            Assert.Contains(strings.MEMORY_PROGRAMMING, texts);
            Assert.Contains(strings.RESET_CPU, texts);
            Assert.Equal(File.ReadAllLines(file), File.ReadAllLines(Path.Combine(nodeDir, "node2A.mot")));
        }

        [Fact]
        public void CheckOfNamesWithCKComparesTheNodesCrc()
        {
            var file = TestFiles.Mot(Path.Combine(TempDir("can"), "XT1-cK~app.mot"), 0x2A, 4, 0xFFFC0000);
            Environment.SetEnvironmentVariable("MELLEREN_PCAN_CRC", "0FFFF800-FFFFFFFF");
            Assert.Equal(strings.FILE_SUCCESSFULLY_PROGRAMMED, Program(file).Last());

            // A node that checks another window answers another CRC.
            Environment.SetEnvironmentVariable("MELLEREN_PCAN_CRC", "FFFC0010-FFFFFFFF");
            var expected = new Crc16(Crc16Mode.CcittKermit).ComputeChecksumFromFile_16Kermit(file, 0x0FFFF800, 0xFFFFFFFF);
            var result = Program(file).Last();
            Assert.StartsWith(strings.APPLICATION_FLASH_ERROR1, result);
            Assert.EndsWith(" - " + expected, result);
        }

        [Fact]
        public void NoNodeOrNoCanIdEndsInTheErrorText()
        {
            var file = TestFiles.Mot(Path.Combine(TempDir("can"), "XT1app.mot"), 0x2A, 3, 0xFFFC0000);
            Assert.Equal(strings.NO_CPU_IN_APPLICATION_MODE_FOUND, Program(file, "0x33").Last());
            Assert.Equal(strings.SELECTION_MISSING + ": CAN ID", Program(file, "").Last());
            Assert.False(File.Exists(Path.Combine(nodeDir, "node2A.mot")));
        }

        [Fact]
        public void StatusLineListsTheNodeIdsOnTheBus()
        {
            Run(screen =>
            {
                var ports = Get<ComboBox>(screen, "ComPortBox");
                Assert.Contains("CAN WTNetwork", ports.Items.Cast<string>());
                ports.SelectedItem = "CAN WTNetwork";
                var status = Get<ToolStripStatusLabel>(screen, "StatusText");
                Assert.Equal("PCAN-USB stand-in- Port1", status.Text);
                Get<ComboBox>(screen, "combo_usbCANPort").SelectedItem = "PCAN_USB2";
                Assert.Equal("PCAN-USB stand-in- Port2", status.Text);
                Assert.True(WaitFor(() => status.Text == "CAN ID(s) am Bus: 0x2A", 6000), status.Text);

                // Answering No to the programming question leaves the bus watched.
                var file = TestFiles.Mot(Path.Combine(TempDir("can"), "XT1app.mot"), 0x2A, 3, 0xFFFC0000);
                Call(screen, "AddFile", file);
                Call(screen, "showFile", file, true);
                Answer(Press("No"));
                Call(screen, "ProgFile", false);
                status.Text = "";
                Assert.True(WaitFor(() => status.Text == "CAN ID(s) am Bus: 0x2A", 6000), status.Text);

                // Without an adapter the port list names the driver's answer.
                Environment.SetEnvironmentVariable("MELLEREN_PCAN", null);
                Call(screen, "updateComPorts");
                Assert.Contains("CAN WTNetwork PCAN_ERROR_ILLHW", ports.Items.Cast<string>());
            });
        }
    }
}
