/*
 * Main window of a firmware flashing tool. It keeps a saved history of firmware files and folders,
 * reads flash options from the chosen file, and hands that file to DownLoader (serial port or CAN)
 * or to Interconnect, running on a BackgroundWorker that reports progress and completion back to
 * this form. A timer first shows a start screen, then polls the port list and, on CAN, the IDs on
 * the bus, and in command-line mode starts programming once by itself. A second path builds IoT
 * update packages from the selected list entries: a zip with a JSON description, or a .usr file
 * made by an external packer. Most state lives in Properties.Settings.Default, above all LastFile,
 * which showFile sets and ProgFile, UpdateSettings and the timer read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Ionic.Zip;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace MelleRen
{
	/// <summary>
	/// The loader, mode, CAN and worker fields are static, so every MainScreen instance shares them
	/// and each constructor replaces them.
	/// </summary>
	public class MainScreen : Form
	{
		#region Attribute
		/// <summary>
		/// Handles the .ldr, .param and .id files; ProgFile hands it the worker and runs its
		/// FlashFile or DeleteFile on it.
		/// </summary>
		private static Interconnect interconnect = new Interconnect();
		private static DownLoader _DownLoader;

		/// <summary>
		/// Flash options gathered from the check boxes and the retry field; ProgFile passes it to
		/// DownLoader together with the worker.
		/// </summary>
		private static DownloadFileInfoClass _DownLoadMode;

		/// <summary>
		/// Set to null while a download runs; rebuilt after it ends, in updateComPorts and when the
		/// CAN adapter changes.
		/// </summary>
		private static CAN _can;

		/// <summary>
		/// Start-up step for timer1_Tick: 0 shows the info screen, 1 closes it, 2 and above is
		/// normal polling.
		/// </summary>
		private int showInfoStartup = 0;
		/// <summary>
		/// Ticks to wait before the timer reads CAN IDs; from 5 at 333 ms per tick that is about 2
		/// s. ResetCanIdsOnBus and the port handlers set it back to 5.
		/// </summary>
		private int infoDelay = 5;
		private static System.Windows.Forms.Timer _timer100m;
		private static BackgroundWorker bgW_Flashing;
		private List<byte> canIdsFound = new List<byte>();
		private ImageList HistoryImageList = new ImageList();
		/// <summary>
		/// Serial port count at the last tick; a different count triggers updateComPorts.
		/// </summary>
		private static int portCountOld = 0;
		private static Form frmChildFormStart = new frmInfoscreen();
		/// <summary>
		/// Last path selected in the list; only a newly selected path makes showFile re-read
		/// options from the file.
		/// </summary>
		private static string oldListSelection = "";
		/// <summary>
		/// Set by the command-line constructor; the first polling tick starts ProgFile and clears
		/// it.
		/// </summary>
		private static bool autoProgram = false;
		/// <summary>
		/// Set once auto programming has started; a successful run then closes the form.
		/// </summary>
		private static bool autoClose = false;
		/// <summary>
		/// Set by "-delete" on the command line; the auto run then uses Interconnect.DeleteFile
		/// instead of FlashFile.
		/// </summary>
		private static bool autoProgramDelete = false;
		#endregion

		/// <summary>
		/// Interactive start: CAN at 250K, then the controls, then InitForm restores the saved
		/// state.
		/// </summary>
		public MainScreen()
		{
			_DownLoadMode = new DownloadFileInfoClass();
			_DownLoader = new DownLoader();
			_can = new CAN("250K");
			InitializeComponent();
			InitForm();
		}

		/// <summary>
		/// combo_Speed and combo_canSpeed are filled before showFile runs, because UpdateSettings
		/// and the Interconnect branch select baud rates in combo_Speed.
		/// </summary>
		private void InitForm()
		{
			// The flash button stays hidden until showFile accepts a file.
			ShowToolStripButtons(show: false, "");
			updateComPorts();
			// setup Timer
			_timer100m = new System.Windows.Forms.Timer();
			_timer100m.Interval = 100; // (1sec = 1000) 1/10 Sekunde
			_timer100m.Tick += new EventHandler(timer1_Tick);
			_timer100m.Start();
			tBx_retry.Text = Convert.ToString(Properties.Settings.Default.Retry);
			FormClosing += new FormClosingEventHandler(MainScreen_FormClosing);
			LocationChanged += new EventHandler(MainScreen_LocationChanged);
			Resize += new EventHandler(MainScreen_Resize);
			StartPosition = FormStartPosition.Manual;
			Location = Properties.Settings.Default.Location;
			WindowState = Properties.Settings.Default.State;
			// Size is restored only for a normal window, matching MainScreen_Resize, which saves
			// it only in that state.
			if (WindowState == FormWindowState.Normal)
			{
				Size = Properties.Settings.Default.Size;
			}
			foreach (string baudrate in DownLoader.strBaudrates)
			{
				combo_Speed.Items.Add(baudrate);
			}
			foreach (string canSpeed in DownLoader.strBaudratesCAN)
			{
				combo_canSpeed.Items.Add(canSpeed);
			}
			combo_canSpeed.SelectedItem = "250K";
			combo_Speed.SelectedItem = Properties.Settings.Default.Baudrate;
			showFile(Properties.Settings.Default.LastFile, updateSettings: true);
			combo_usbCANPort.SelectedItem = Properties.Settings.Default.CANPort;
		}

		/// <summary>
		/// Command-line start: args[1] is the file, args[2] the port and an optional args[3]
		/// containing "-delete"; at least three entries are needed and args[0] is not read. File
		/// and port are saved before InitForm so it picks them up, and autoProgram is set last so
		/// the timer programs once the form runs.
		/// </summary>
		public MainScreen(string[] args)
		{
			_DownLoadMode = new DownloadFileInfoClass();
			_DownLoader = new DownLoader();

			InitializeComponent();
			_can = new CAN(combo_canSpeed.Text);
			Properties.Settings.Default.LastFile = args[1];
			showFile(Properties.Settings.Default.LastFile, updateSettings: true);
			if (args[2].Contains("COM"))
			{
				// The port is stored without its prefix because updateComPorts adds "COM" back:
				// "COM5" is stored as "5".
				Properties.Settings.Default.ComPort = args[2].Substring(3, args[2].Length - 3);
			}
			else
			{
				Properties.Settings.Default.ComPort = args[2];
			}
			Properties.Settings.Default.Save();
			if (args.Length >= 4 && args[3].Contains("-delete"))
			{
				autoProgramDelete = true;
			}
			InitForm();
			autoProgram = true;
		}

		/// <summary>
		/// Only a normal window's position is kept, so a maximized or minimized position does not
		/// replace it.
		/// </summary>
		private void MainScreen_LocationChanged(object sender, EventArgs e)
		{
			if (WindowState == FormWindowState.Normal)
			{
				Properties.Settings.Default.Location = Location;
			}
		}

		/// <summary>
		/// Location, Size and State are changed in the settings without Save; they are written
		/// here.
		/// </summary>
		private void MainScreen_FormClosing(object sender, FormClosingEventArgs e)
		{
			Properties.Settings.Default.Save();
		}

		/// <summary>
		/// Tick 0 shows the splash and sets the next interval (1000 ms in auto mode, 2500 ms
		/// otherwise). Tick 1 closes it and switches to 333 ms. Later ticks update the flash
		/// button, read CAN IDs, refresh the ports and start auto programming.
		/// </summary>
		private void timer1_Tick(object sender, EventArgs e)
		{
			switch (showInfoStartup)
			{
				case 0:
					if (autoProgram)
					{
						_timer100m.Interval = 1000;
					}
					else
					{
						_timer100m.Interval = 2500;
					}
					showInfoStartup++;
					frmChildFormStart.FormBorderStyle = FormBorderStyle.None;
					frmChildFormStart.StartPosition = FormStartPosition.CenterScreen;
					frmChildFormStart.Opacity = 0.85;
					frmChildFormStart.Show();
					break;
				case 1:
					showInfoStartup++;
					frmChildFormStart.Close();
					_timer100m.Interval = 333;
					break;
				default:
					// In firmware mode or on CAN the button is enabled without asking DownLoader;
					// only on CAN is the bus read, after infoDelay has counted down to zero.
					if (rBt_firmware.Checked || ComPortBox.Text == "CAN WTNetwork")
					{
						btn_FlashCPU.Enabled = (toolStripMenuItem4.Enabled = true);
						if (ComPortBox.Text == "CAN WTNetwork")
						{
							if (infoDelay == 0)
							{
								// Once infoDelay is zero, every tick reads the bus again; read
								// errors are ignored until the next tick.
								try
								{
									canIdsFound = _can.readAllIds();
									if (canIdsFound.Count > 0)
									{
										StatusText.Text = "CAN ID(s) am Bus: ";
										canIdsFound.Sort();
										foreach (byte item in canIdsFound)
										{
											StatusText.Text += $"0x{item:X}, ";
										}
										// Cuts the trailing ", ": IDs 0x12 and 0x3 sorted give
										// "... 0x3, 0x12".
										StatusText.Text = StatusText.Text.Substring(0, StatusText.Text.Length - 2);
									}
									else
									{
										StatusText.Text = "Keine ID(s) am Bus gefunden";
									}
								}
								catch
								{
								}
							}
							else
							{
								infoDelay--;
							}
						}
					}
					else
					{
						// Otherwise DownLoader.SendP decides, passed true when no Interconnect
						// file is selected.
						btn_FlashCPU.Enabled = (toolStripMenuItem4.Enabled = _DownLoader.SendP(!IsInterconnectFileActiveNow()));
					}
					// Only a change in the number of ports triggers the refresh.
					if (portCountOld != SerialPort.GetPortNames().Count())
					{
						updateComPorts();
						btn_FlashCPU.Enabled = (toolStripMenuItem4.Enabled = _DownLoader.SendP(!IsInterconnectFileActiveNow()));
						if (!btn_FlashCPU.Enabled)
						{
							StatusText.Text = strings.COM_PORT_NOK;
						}
						else
						{
							StatusText.Text = strings.COM_PORT_OK;
						}
					}
					portCountOld = SerialPort.GetPortNames().Count();
					if (autoProgram)
					{
						// autoProgram is still true during this call, so ProgFile skips its
						// confirmation; autoClose lets a successful end close the form.
						ProgFile(autoProgramDelete);
						autoProgram = false;
						autoClose = true;
					}
					break;
			}
		}

		/// <summary>
		/// The menu entry is enabled only when the controls are shown and the button itself is
		/// enabled.
		/// </summary>
		private void ShowToolStripButtons(bool show, string FileName)
		{
			btn_FlashCPU.Visible = show;
			toolStripLabel1.Visible = show;
			toolStripSeparator3.Visible = show;
			toolStripMenuItem4.Enabled = (show & btn_FlashCPU.Enabled);
			toolStripLabel1.Text = strings.CURRENT_FILE + ":\n" + FileName;
		}

		private void exitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			AddFile();
		}

		private void toolStripButton1_Click(object sender, EventArgs e)
		{
			AddFile();
		}

		/// <summary>
		/// Adds every chosen file to the history and shows the last one, which becomes LastFile.
		/// </summary>
		private void AddFile()
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Filter = "WTProg Files(*.mot;*.zip;*.bin;)|*.mot;*.zip;*.bin;|Interconnect Files(*.ldr;*.param;*.id;)|*.ldr;*.param;*.id;|All files (*.*)|*.*";
			openFileDialog.Multiselect = true;
			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				foreach (string fileName in openFileDialog.FileNames)
				{
					AddFile(fileName);
				}
				showFile(openFileDialog.FileNames[openFileDialog.FileNames.Count() - 1], updateSettings: true);
			}
		}

		/// <summary>
		/// Adds a folder as one history entry and remembers it as LastPath for the next dialog.
		/// </summary>
		private void AddFolder()
		{
			using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
			{
				folderBrowserDialog.SelectedPath = Properties.Settings.Default.LastPath;
				if (folderBrowserDialog.ShowDialog() == DialogResult.OK && !string.IsNullOrWhiteSpace(folderBrowserDialog.SelectedPath))
				{
					AddFile(folderBrowserDialog.SelectedPath);
					showFile(folderBrowserDialog.SelectedPath, updateSettings: true);
					Properties.Settings.Default.LastPath = folderBrowserDialog.SelectedPath;
					Properties.Settings.Default.Save();
				}
			}
		}

		/// <summary>
		/// Total size in bytes of all files below sourceDir, with subdirectories summed in
		/// parallel.
		/// </summary>
		public static long CalcDirSize(string sourceDir, bool recurse = true)
		{
			return _CalcDirSize(new DirectoryInfo(sourceDir), recurse);
		}

		/// <summary>
		/// Files directly in di are added first, then each subdirectory's total on Parallel.For
		/// threads. The per-thread subtotals are merged with Interlocked.Add because localFinally
		/// calls can run at the same time. Reparse points are not followed and add nothing.
		/// </summary>
		private static long _CalcDirSize(DirectoryInfo di, bool recurse = true)
		{
			long size = 0L;

			foreach (System.IO.FileInfo fi in di.GetFiles())
			{
				Interlocked.Add(ref size, fi.Length);
			}

			if (recurse)
			{
				DirectoryInfo[] diEntries = di.GetDirectories("*.*", SearchOption.TopDirectoryOnly);

				System.Threading.Tasks.Parallel.For<long>(0, diEntries.Length, () => 0L, (i, loop, subtotal) =>
				{
					if ((diEntries[i].Attributes &
						 FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
					{
						return 0L;
					}

					subtotal += _CalcDirSize(diEntries[i], true);
					return subtotal;
				},
					(x) => Interlocked.Add(ref size, x)
				);
			}

			return size;
		}

		/// <summary>
		/// Accepts .mot, .zip, .bin, .ldr, .param and .id (compared case-sensitively) and folders
		/// up to 100,000,000 bytes. A path that does not exist still passes if its extension
		/// matches, because the failed GetAttributes leaves attr at zero and only the extension
		/// test remains.
		/// </summary>
		public bool IsValidFileType(string file)
		{
			FileAttributes attr = (FileAttributes)0;
			try
			{
				attr = File.GetAttributes(file);
				// Clearing attr for a too-big folder makes the directory test below fail, so the
				// folder counts only if its name ends in one of the extensions.
				if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
				{
					//if Folder
					if (CalcDirSize(file) > 100000000)
					{
						// max 100MB
						attr = (FileAttributes)0;
						StatusText.Text = strings.ADD_FOLDER_TOO_BIG;
					}
				}
			}
			catch
			{
			}
			if (Path.GetExtension(file) == ".mot" || Path.GetExtension(file) == ".zip" || Path.GetExtension(file) == ".bin" || Path.GetExtension(file) == ".ldr" || Path.GetExtension(file) == ".param" || Path.GetExtension(file) == ".id" || (attr & FileAttributes.Directory) == FileAttributes.Directory)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Interconnect mode is chosen from LastFile's extension alone.
		/// </summary>
		public bool IsInterconnectFileActiveNow()
		{
			string lastFile = Properties.Settings.Default.LastFile;
			if (Path.GetExtension(lastFile) == ".ldr" || Path.GetExtension(lastFile) == ".param" || Path.GetExtension(lastFile) == ".id")
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Duplicates are matched as exact strings, so the same path in other letter case is stored
		/// again. The CAN scan restarts even when the path is rejected.
		/// </summary>
		private void AddFile(string file)
		{
			if (IsValidFileType(file))
			{
				System.Collections.Specialized.StringCollection motFileHistory = Properties.Settings.Default.MotFileHistory;
				if (!motFileHistory.Contains(file))
				{
					motFileHistory.Add(file);
					Properties.Settings.Default.MotFileHistory = motFileHistory;
					Properties.Settings.Default.Save();
					UpdateFileHistory();
				}
			}
			ResetCanIdsOnBus();
		}

		/// <summary>
		/// Restarts the bus scan: the old IDs are dropped and the timer waits five ticks again.
		/// </summary>
		private void ResetCanIdsOnBus()
		{
			infoDelay = 5;
			canIdsFound = new List<byte>();
		}

		/// <summary>
		/// Rebuilds the list from the history. Each item takes the image count before its icon is
		/// added as its index, so item and icon stay paired even when entries are skipped or the
		/// list sorts them. The icon shows a folder, an existing file or a missing path.
		/// </summary>
		private void UpdateFileHistory()
		{
			System.Collections.Specialized.StringCollection motFileHistory = Properties.Settings.Default.MotFileHistory;
			HistoryImageList = new ImageList();
			listView1.Clear();
			listView1.HideSelection = false;
			listView1.Columns.Add(strings.FILE, 100, HorizontalAlignment.Left);
			listView1.Columns.Add(strings.PATH, -2, HorizontalAlignment.Left);
			for (int i = 0; i < Properties.Settings.Default.MotFileHistory.Count; i++)
			{
				try
				{
					if (IsValidFileType(Properties.Settings.Default.MotFileHistory[i]))
					{
						string folder = Path.GetDirectoryName(Properties.Settings.Default.MotFileHistory[i]);
						// A root folder such as "C:\" is cut to "C:" because the selection
						// handlers join folder, separator and name: "C:\fw.mot" is listed under
						// "C:" and rebuilt as "C:\fw.mot".
						if (folder.Count() == 3 && folder[2] == '\\')
						{
							folder = folder.Substring(0, 2);
						}
						ListViewItem item = new ListViewItem(new string[2]
						{
						Path.GetFileName(Properties.Settings.Default.MotFileHistory[i]),
						folder
						}, HistoryImageList.Images.Count);
						if (Directory.Exists(Properties.Settings.Default.MotFileHistory[i]))
						{
							HistoryImageList.Images.Add(Properties.Resources.Folder_Open_16);
						}
						else if (File.Exists(Properties.Settings.Default.MotFileHistory[i]))
						{
							HistoryImageList.Images.Add(Properties.Resources.Webcontrol_Loginstatus);
						}
						else
						{
							HistoryImageList.Images.Add(Properties.Resources.Error);
						}
						listView1.Items.Add(item);
					}
				}
				catch
				{
				}
			}
			listView1.SmallImageList = HistoryImageList;
			listView1.Columns[0].Width = -2;
			listView1.Columns[1].Width = -2;
			listView1.SelectedItems.Clear();
			Application.DoEvents();
		}

		private void MainScreen_Load(object sender, EventArgs e)
		{
			UpdateFileHistory();
		}

		/// <summary>
		/// The SplitterDistance setter can throw for sizes that allow no valid position; that is
		/// ignored.
		/// </summary>
		private void MainScreen_Resize(object sender, EventArgs e)
		{
			int height = SeitlicherSplitContainer.Size.Height;
			try
			{
				SeitlicherSplitContainer.SplitterDistance = height / 2;
			}
			catch
			{
			}
			Properties.Settings.Default.State = WindowState;
			if (WindowState == FormWindowState.Normal)
			{
				Properties.Settings.Default.Size = Size;
			}
			EinstellungsPanel.Refresh();
		}

		/// <summary>
		/// Rebuilds the full path from the two columns and checks it. A missing path gets the error
		/// icon and may be dropped from the history; otherwise the icon is refreshed. A newly
		/// selected path re-reads options through showFile with updateSettings true, while the same
		/// path again keeps the current option settings.
		/// </summary>
		private void listView1_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (listView1.SelectedIndices.Count > 0)
			{
				ListViewItem listViewItem = listView1.SelectedItems[0];
				string path = listViewItem.SubItems[1].Text + Path.DirectorySeparatorChar + listViewItem.SubItems[0].Text;
				bool exists = true;
				FileAttributes fileAttributes = (FileAttributes)0;
				try
				{
					fileAttributes = File.GetAttributes(path);
				}
				catch
				{
					exists = false;
				}
				if (!exists)
				{
					int imageIndex = listViewItem.ImageIndex;
					listView1.SmallImageList.Images[imageIndex] = Properties.Resources.Error;
					if (MessageBox.Show(strings.DELETE_FILE_FROM_LIST, strings.FILE_NOT_FOUND, MessageBoxButtons.YesNo) == DialogResult.Yes)
					{
						try
						{
							Properties.Settings.Default.MotFileHistory.Remove(path);
							Properties.Settings.Default.Save();
						}
						catch
						{
						}
						UpdateFileHistory();
					}
					else
					{
						listViewItem.Selected = true;
						listView1.Select();
						if (oldListSelection != path)
						{
							showFile(path, updateSettings: true);
							oldListSelection = path;
						}
						else
						{
							showFile(path, updateSettings: false);
						}
					}
				}
				else
				{
					int imageIndex2 = listViewItem.ImageIndex;
					if ((fileAttributes & FileAttributes.Directory) == FileAttributes.Directory)
					{
						listView1.SmallImageList.Images[imageIndex2] = Properties.Resources.Folder_Open_16;
					}
					else
					{
						listView1.SmallImageList.Images[imageIndex2] = Properties.Resources.Webcontrol_Loginstatus;
					}
					listViewItem.Selected = true;
					listView1.Select();
					if (oldListSelection != path)
					{
						showFile(path, updateSettings: true);
						oldListSelection = path;
					}
					else
					{
						showFile(path, updateSettings: false);
					}
				}
			}
		}

		private void btn_FlashCPU_Click(object sender, EventArgs e)
		{
			ProgFile();
		}

		private void menuItem1_ClickDownload(object sender, EventArgs e)
		{
			ProgFile();
		}

		/// <summary>
		/// Reached from the context menu only with a selection. After removal the first remaining
		/// history entry is shown, or LastFile is cleared when none is left.
		/// </summary>
		private void menuItem1_ClickDelete(object sender, EventArgs e)
		{
			ListViewItem listViewItem = listView1.SelectedItems[0];
			string path = listViewItem.SubItems[1].Text + Path.DirectorySeparatorChar + listViewItem.SubItems[0].Text;
			try
			{
				Properties.Settings.Default.MotFileHistory.Remove(path);
				Properties.Settings.Default.Save();
				if (Properties.Settings.Default.MotFileHistory.Count >= 1)
				{
					showFile(Properties.Settings.Default.MotFileHistory[0], updateSettings: true);
				}
				else
				{
					Properties.Settings.Default.LastFile = "";
					Properties.Settings.Default.Save();
					showFile(Properties.Settings.Default.LastFile, updateSettings: false);
				}
			}
			catch
			{
			}
			UpdateFileHistory();
		}

		private void menuItem1_AddFile(object sender, EventArgs e)
		{
			AddFile();
		}

		private void menuItem2_AddFolder(object sender, EventArgs e)
		{
			AddFolder();
		}

		/// <summary>
		/// A right click builds a fresh menu each time. With a selection it offers Program and
		/// Delete, with Program enabled only while the flash button is visible and enabled; without
		/// one it offers Add file and Add folder.
		/// </summary>
		private void listView1_ClickedOnce(object sender, MouseEventArgs e)
		{
			MouseButtons button = e.Button;
			if (button != MouseButtons.Left)
			{
				if (button == MouseButtons.Right)
				{
					if (listView1.SelectedItems.Count > 0)
					{
						listView1_SelectedIndexChanged();
						ContextMenu contextMenu = new ContextMenu();
						MenuItem menuItem = new MenuItem(strings.PROGRAM);
						MenuItem menuItem2 = new MenuItem(strings.DELETE);
						contextMenu.MenuItems.Clear();
						contextMenu.MenuItems.Add(menuItem);
						menuItem.Enabled = (btn_FlashCPU.Enabled & btn_FlashCPU.Visible);
						contextMenu.MenuItems.Add(menuItem2);
						// Handlers first: under Mono, Show returns only after the chosen item's click.
						menuItem.Click += new EventHandler(menuItem1_ClickDownload);
						menuItem2.Click += new EventHandler(menuItem1_ClickDelete);
						contextMenu.Show(listView1, new Point(e.X, e.Y));
					}
					else
					{
						ContextMenu contextMenu2 = new ContextMenu();
						MenuItem menuItem3 = new MenuItem(strings.ADD_FILE);
						MenuItem menuItem4 = new MenuItem(strings.ADD_FOLDER);
						contextMenu2.MenuItems.Clear();
						contextMenu2.MenuItems.Add(menuItem3);
						contextMenu2.MenuItems.Add(menuItem4);
						menuItem3.Click += new EventHandler(menuItem1_AddFile);
						menuItem4.Click += new EventHandler(menuItem2_AddFolder);
						contextMenu2.Show(listView1, new Point(e.X, e.Y));
					}
				}
			}
			else
			{
				listView1_SelectedIndexChanged();
			}
		}

		private void infoToolStripMenuItem_Click(object sender, EventArgs e)
		{
			new frmInfoscreen().ShowDialog();
		}

		private void SeitlicherSplitContainer_SizeChanged(object sender, EventArgs e)
		{
			EinstellungsPanel.Refresh();
		}

		/// <summary>
		/// Loads the path into the view and makes it LastFile, by extension. .mot shows its text
		/// and, with updateSettings, reads options from it. .zip and folders enable the SCP copy
		/// choice unless cb_GenerateProemion is checked. Interconnect files force "115200:b4", and
		/// .bin gets its own text. Invalid paths change nothing; any exception hides the flash
		/// controls and clears the text.
		/// </summary>
		private void showFile(string motFile, bool updateSettings)
		{
			if (IsValidFileType(motFile))
			{
				ResetCanIdsOnBus();
				try
				{
					// The box is switched off first and on again only for zip or folder; label6
					// follows only at the end, so the EnabledChanged handler can compare against
					// the old state.
					cmbBox_scpCopyControl.Enabled = false;
					FileAttributes attr = File.GetAttributes(motFile);
					if (Path.GetExtension(motFile) == ".mot")
					{
						string content;
						using (StreamReader streamReader = new StreamReader(motFile))
						{
							content = streamReader.ReadToEnd();
						}
						richTextBox1.Text = content;
						ShowToolStripButtons(show: true, Path.GetFileNameWithoutExtension(motFile));
						Properties.Settings.Default.LastFile = motFile;
						Properties.Settings.Default.Save();
						if (updateSettings)
						{
							UpdateSettings();
						}
					}
					else if (Path.GetExtension(motFile) == ".zip" || (attr & FileAttributes.Directory) == FileAttributes.Directory)
					{
						richTextBox1.Text = motFile + "\nOnly for IoT Update";
						ShowToolStripButtons(show: true, Path.GetFileNameWithoutExtension(motFile));
						Properties.Settings.Default.LastFile = motFile;
						Properties.Settings.Default.Save();
						if (!cb_GenerateProemion.Checked)
						{
							cmbBox_scpCopyControl.Enabled = true;
						}
					}
					else if (Path.GetExtension(motFile) == ".ldr" || Path.GetExtension(motFile) == ".id" || Path.GetExtension(motFile) == ".param")
					{
						richTextBox1.Text = "Interconnect file '" + motFile + "'\nOnly for serial update";
						ShowToolStripButtons(show: true, Path.GetFileNameWithoutExtension(motFile));
						Properties.Settings.Default.LastFile = motFile;
						Properties.Settings.Default.Baudrate = "115200:b4";
						Properties.Settings.Default.Save();
						combo_Speed.SelectedItem = Properties.Settings.Default.Baudrate;
						Properties.Settings.Default.Save();
					}
					else if (Path.GetExtension(motFile) == ".bin")
					{
						richTextBox1.Text = "ESP32 " + motFile + "\n\nOnly for IoT Update";
						ShowToolStripButtons(show: true, Path.GetFileNameWithoutExtension(motFile));
						Properties.Settings.Default.LastFile = motFile;
						Properties.Settings.Default.Save();
					}
					else
					{
						ShowToolStripButtons(show: false, "");
						richTextBox1.Text = "";
					}
				}
				catch
				{
					ShowToolStripButtons(show: false, "");
					richTextBox1.Text = "";
				}
				label6.Enabled = cmbBox_scpCopyControl.Enabled;
			}
		}

		/// <summary>
		/// Reads the CAN ID from the second line of LastFile, then flash options from the file
		/// name. The line is scanned two characters at a time for a fixed six-character hex string
		/// starting four characters on. On a match with bit 0 of the byte two characters on set,
		/// the two characters at the scan position become the "0x" CAN ID. A file with fewer than
		/// two lines gives a null line, and the exception reaches showFile's catch.
		/// </summary>
		private void UpdateSettings()
		{
			string lastFile = Properties.Settings.Default.LastFile;
			using (StreamReader streamReader = File.OpenText(lastFile))
			{
				streamReader.ReadLine();
				string secondLine = streamReader.ReadLine();
				for (int i = 0; i < secondLine.Length; i += 2)
				{
					try
					{
						if (secondLine.Substring(i + 4, 6) == "575457")
						{
							if ((Convert.ToInt32(secondLine.Substring(i + 2, 2), 16) & 0x01) == 1)
							{
								tbx_CANID.Text = "0x" + secondLine.Substring(i, 2);
							}
							break;
						}
					}
					catch
					{
						// Windows running past the end of the line throw; each one clears the
						// field and the scan goes on.
						tbx_CANID.Text = "";
					}
				}
			}
			// The options stand in the file name only, as DownLoader reads them; not in the folders.
			string fileName = Path.GetFileNameWithoutExtension(lastFile);
			// The options sit in the part before the first '~'. For "RX1-r-b~App.mot" the prefix
			// "RX1-r-b" checks both memories, CPU reset and firmware mode, and leaves the flash
			// check off. XT1 and X6 also select "57600:b3". A name without '~' gets defaults: both
			// memories, rBt_WTMode, no reset, no check.
			if (fileName.Contains('~'))
			{
				if (fileName.Split('~')[0].Contains("XT1") || fileName.Split('~')[0].Contains("X6"))
				{
					cBx_external.Checked = false;
					cBx_internal.Checked = true;
					Properties.Settings.Default.Baudrate = "57600:b3";
					Properties.Settings.Default.Save();
					combo_Speed.SelectedItem = Properties.Settings.Default.Baudrate;
				}
				else if (fileName.Split('~')[0].Contains("RX1"))
				{
					cBx_external.Checked = true;
					cBx_internal.Checked = true;
				}
				else if (fileName.Split('~')[0].Contains("R65"))
				{
					cBx_external.Checked = false;
					cBx_internal.Checked = true;
				}
				else
				{
					cBx_external.Checked = false;
					cBx_internal.Checked = false;
				}
				if (fileName.Split('~')[0].Contains("-r"))
				{
					cBx_ResetCPU.Checked = true;
				}
				else
				{
					cBx_ResetCPU.Checked = false;
				}
				if (fileName.Split('~')[0].Contains("-b"))
				{
					// Radio buttons in one group clear each other, so setting one is enough.
					rBt_firmware.Checked = true;
				}
				else
				{
					rBt_WTMode.Checked = true;
				}
				if (fileName.Split('~')[0].Contains("-c"))
				{
					cBx_checkFlashProcess.Checked = true;
				}
				else
				{
					cBx_checkFlashProcess.Checked = false;
				}
				StatusText.Text = strings.PARSE_FILENAME_INFO_OK;
			}
			else
			{
				cBx_external.Checked = true;
				cBx_internal.Checked = true;
				rBt_firmware.Checked = false;
				cBx_ResetCPU.Checked = false;
				rBt_WTMode.Checked = true;
				cBx_checkFlashProcess.Checked = false;
				StatusText.Text = strings.PARSE_FILENAME_INFO_NOK;
			}
		}

		/// <summary>
		/// Refills the port list with a blank entry, the serial ports, and a CAN entry when the CAN
		/// library is found; the saved port is reselected with "COM" added. Result 0 adds "CAN
		/// WTNetwork" and selects it when no serial port was chosen. Any other result is added with
		/// its code appended, text the timer's equality test for "CAN WTNetwork" does not match.
		/// The probe is uninitialised afterwards but stays in _can.
		/// </summary>
		private void updateComPorts()
		{
			string comPort = Properties.Settings.Default.ComPort;
			string[] portNames = SerialPort.GetPortNames();
			ComPortBox.Items.Clear();
			ComPortBox.Items.Add("");
			foreach (string portName in portNames)
			{
				ComPortBox.Items.Add(portName);
			}
			if (ComPortBox.Items.Contains("COM" + comPort))
			{
				ComPortBox.Text = "COM" + comPort;
			}
			else
			{
				ComPortBox.Text = "";
			}
			try
			{
				_can = new CAN(combo_canSpeed.Text);
				if (_can.dllFound)
				{
					if (_can.connectionResult == 0)
					{
						ComPortBox.Items.Add("CAN WTNetwork");
						if (ComPortBox.Text == "")
						{
							ComPortBox.Text = "CAN WTNetwork";
						}
						if (!ComPortBox.Text.Contains("COM"))
						{
							infoDelay = 5;
							StatusText.Text = _can.canPortName;
						}
					}
					else
					{
						ComPortBox.Items.Add("CAN WTNetwork " + _can.connectionResult);
					}
				}
				_can.UInitCan();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Takes the text after three characters: "COM5" gives "5", and "CAN WTNetwork" gives "
		/// WTNetwork", which switches the speed boxes to CAN. The blank entry is too short, so
		/// Substring throws and "0" goes to DownLoader without being saved.
		/// </summary>
		private void ComPortBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			string port;
			try
			{
				port = ComPortBox.Text.Substring(3);
				Properties.Settings.Default.ComPort = port;
				Properties.Settings.Default.Save();
				combo_Speed.Enabled = !port.Contains("WTNetwork");
				combo_canSpeed.Enabled = port.Contains("WTNetwork");
				combo_usbCANPort.Enabled = port.Contains("WTNetwork");
			}
			catch
			{
				port = "0";
			}
			_DownLoader.SetComPort(port);
		}

		private void button1_Click(object sender, EventArgs e)
		{
			updateComPorts();
		}

		private void StatusText_Click(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Clamps to 0..9 and writes the value back to the field, the mode and the settings: "12"
		/// gives 9, "-3" gives 0, and text that is no 16-bit number gives 0.
		/// </summary>
		private void tBx_retry_TextChanged(object sender, EventArgs e)
		{
			int retry;
			try
			{
				retry = Convert.ToInt16(tBx_retry.Text);
				if (retry > 9)
				{
					retry = 9;
				}
				if (retry < 0)
				{
					retry = 0;
				}
			}
			catch
			{
				retry = 0;
			}
			tBx_retry.Text = Convert.ToString(retry);
			_DownLoadMode.SetCOMRetry(retry);
			Properties.Settings.Default.Retry = retry;
			Properties.Settings.Default.Save();
		}

		private void ComPortBox_DropDown(object sender, EventArgs e)
		{
			updateComPorts();
		}

		private void toolStripMenuItem4_Click(object sender, EventArgs e)
		{
			ProgFile();
		}

		/// <summary>
		/// false locks the settings, list, tool strip and menu while flashing; true unlocks them.
		/// </summary>
		private void FunctionDuringProgramming(bool state)
		{
			EinstellungsPanel.Enabled = state;
			listView1.Enabled = state;
			toolStrip1.Enabled = state;
			MenuBar.Enabled = state;
		}

		/// <summary>
		/// Refreshes the view from LastFile first, so a file gone invalid hides the button and
		/// stops here. Interconnect files go straight to Interconnect. Other files need
		/// DownLoader.CheckFile, at least one memory and, unless auto programming, a Yes. The timer
		/// is stopped before _can is nulled, so no tick touches the bus during the download;
		/// deleteFile only affects the Interconnect branch.
		/// </summary>
		private void ProgFile(bool deleteFile = false)
		{
			showFile(Properties.Settings.Default.LastFile, updateSettings: false);
			if (!btn_FlashCPU.Visible)
			{
				return;
			}
			string message = "";
			if (IsInterconnectFileActiveNow())
			{
				_can = null;
				_timer100m.Stop();
				FunctionDuringProgramming(state: false);
				using (bgW_Flashing = new BackgroundWorker())
				{
					interconnect.SetBackgroundWorker(bgW_Flashing);
					bgW_Flashing.WorkerReportsProgress = true;
					bgW_Flashing.WorkerSupportsCancellation = true;
					if (deleteFile)
					{
						bgW_Flashing.DoWork += interconnect.DeleteFile;
					}
					else
					{
						bgW_Flashing.DoWork += interconnect.FlashFile;
					}
					bgW_Flashing.ProgressChanged += bgW_Flashing_ProgressChanged;
					bgW_Flashing.RunWorkerCompleted += bgW_Flashing_RunWorkerCompleted;
					// The main flashing procedure happens here /!\
					bgW_Flashing.RunWorkerAsync();
				}
			}
			else if (_DownLoader.CheckFile(Properties.Settings.Default.LastFile))
			{
				if (!cBx_internal.Checked && !cBx_external.Checked)
				{
					message = strings.PROGRAM_FILE_CHOOSE_MEMORY;
					MessageBox.Show(message, strings.SELECTION_MISSING, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					return;
				}
				message = strings.FROM_FILE + " " + Properties.Settings.Default.LastFile + Environment.NewLine;
                if (cBx_internal.Checked && cBx_external.Checked)
                {
                    message += strings.FLASH_INT_EXT_MEMORY;
                }
                else if (cBx_external.Checked)
                {
                    message += strings.FLASH_EXT_MEMORY;
                }
                else
                {
                    message += strings.FLASH_INT_MEMORY;
                }

                DialogResult dialogResult;
                if (!autoProgram)
				{
					dialogResult = MessageBox.Show(message, strings.CONFIRMATION, MessageBoxButtons.YesNo);
				}
				else
				{
					dialogResult = DialogResult.Yes;
				}
				if (dialogResult == DialogResult.Yes)
				{
					_can = null;
					_timer100m.Stop();
					FunctionDuringProgramming(state: false);
					_DownLoader.canSpeed = combo_canSpeed.Text;
					// The port from the settings, as Interconnect takes it: the command line sets it there
					// even when the port list does not hold it.
					_DownLoader.SetComPort(Properties.Settings.Default.ComPort);
					// The retries are shared across one file: each download starts with the field's count.
					_DownLoadMode.SetCOMRetry(Properties.Settings.Default.Retry);
					using (bgW_Flashing = new BackgroundWorker())
					{
						_DownLoader.SetBackgroundWorker(bgW_Flashing, _DownLoadMode, tbx_CANID.Text, tbx_WTProgID.Text);
						bgW_Flashing.WorkerReportsProgress = true;
						bgW_Flashing.WorkerSupportsCancellation = true;
						bgW_Flashing.DoWork += _DownLoader.FlashFile;
						bgW_Flashing.ProgressChanged += bgW_Flashing_ProgressChanged;
						bgW_Flashing.RunWorkerCompleted += bgW_Flashing_RunWorkerCompleted;
						bgW_Flashing.RunWorkerAsync();
					}
				}
			}
			else
			{
				message = strings.FILE_SELECTION_INVALID;
				MessageBox.Show(message, strings.ERROR, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}

		/// <summary>
		/// 100 or more marks the end: the worker is asked to cancel and only its message is shown.
		/// Every report restarts the CAN scan delay.
		/// </summary>
		private void bgW_Flashing_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			if (e.ProgressPercentage >= 100)
			{
				bgW_Flashing.CancelAsync();
				StatusText.Text = (e.UserState as string);
			}
			else
			{
				prgBar.Value = e.ProgressPercentage;
				StatusText.Text = (e.UserState as string);
			}
			ResetCanIdsOnBus();
		}

		/// <summary>
		/// Unlocks the form, restores CAN and the timer, and closes DownLoader's port. Success is
		/// judged only by the last status text: anything else shows an error, and success ends the
		/// program in auto mode.
		/// </summary>
		private void bgW_Flashing_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			FunctionDuringProgramming(state: true);
			prgBar.Value = 0;
			_can = new CAN(combo_canSpeed.Text);
			_DownLoader.ClosePort();
			_timer100m.Start();
			if (StatusText.Text != strings.FILE_SUCCESSFULLY_PROGRAMMED)
			{
				MessageBox.Show(strings.FILE_NOT_SUCCESSFULLY_PROGRAMMED + "!\n" + StatusText.Text, strings.ERROR, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			else if (autoClose)
			{
				Close();
			}
		}

		private void rbn_FlashMode_CheckedChanged(object sender, EventArgs e)
		{
			_DownLoadMode.SetMode(rBt_firmware.Checked);
		}

		private void cBx_flashStore_CheckedChanged(object sender, EventArgs e)
		{
			_DownLoadMode.SetFlashToStore(cBx_internal.Checked, cBx_external.Checked);
		}

		private void cBx_checkFlashProcess_CheckedChanged(object sender, EventArgs e)
		{
			_DownLoadMode.ValidateFlashing(cBx_checkFlashProcess.Checked);
		}

		private void cBx_ResetCPU_CheckedChanged(object sender, EventArgs e)
		{
			_DownLoadMode.SetCPUReset(cBx_ResetCPU.Checked);
		}

		private void combo_Speed_SelectedIndexChanged(object sender, EventArgs e)
		{
			Properties.Settings.Default.Baudrate = (combo_Speed.SelectedItem as string);
			Properties.Settings.Default.Save();
		}

		private void listView1_SelectedIndexChanged()
		{
		}

		private void groupBox3_Enter(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Only when a selected entry is a folder or a zip is every selected entry mapped, from its
		/// folder-plus-name path to a zip. A folder is zipped with its contents at the root into
		/// the temp folder, a zip maps to itself, and any other file is zipped alone under its name
		/// with .zip. Otherwise the map stays empty.
		/// </summary>
		private Dictionary<string, string> DoTempZipIfIoTSCPUpdate()
		{
			Dictionary<string, string> zipFiles = new Dictionary<string, string>();
			bool zipNeeded = false;
			foreach (ListViewItem item in listView1.Items)
			{
				if (item.Selected)
				{
					string name = item.Text;
					if ((File.GetAttributes(item.SubItems[1].Text + "\\" + item.SubItems[0].Text) & FileAttributes.Directory) == FileAttributes.Directory)
					{
						zipNeeded = true;
					}
					else if (name.Contains(".zip"))
					{
						zipNeeded = true;
					}
				}
			}
			if (zipNeeded)
			{
				foreach (ListViewItem item in listView1.Items)
				{
					if (!item.Selected)
					{
						continue;
					}
					string name = item.Text;
					if ((File.GetAttributes(item.SubItems[1].Text + "\\" + item.SubItems[0].Text) & FileAttributes.Directory) == FileAttributes.Directory)
					{
						string zipPath = Path.Combine(Path.GetTempPath(), name + ".zip");
						using (ZipFile zipFile = new ZipFile())
						{
							zipFile.AddDirectory(Path.Combine(item.SubItems[1].Text, name), "");
							zipFile.Save(zipPath);
						}
						zipFiles.Add(Path.Combine(item.SubItems[1].Text, name), zipPath);
					}
					else if (name.Contains(".zip"))
					{
						zipFiles.Add(Path.Combine(item.SubItems[1].Text, name), Path.Combine(item.SubItems[1].Text, name));
					}
					else
					{
						string zipPath = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(name) + ".zip");
						using (ZipFile zipFile = new ZipFile())
						{
							zipFile.AddFile(Path.Combine(item.SubItems[1].Text, name), "");
							zipFile.Save(zipPath);
						}
						zipFiles.Add(Path.Combine(item.SubItems[1].Text, name), zipPath);
					}
				}
			}
			return zipFiles;
		}

		/// <summary>
		/// Builds an IoT update from the selected entries. Mapped entries get prompted SCP details,
		/// zips get zip info with the confirm text, and other files go through readSRecFile and
		/// WTNetLoader.GetFlashFileInfo; a file with no data stops the export. The target is a
		/// chosen zip, or "update01.usr" in a chosen folder with cb_GenerateProemion; a cancelled
		/// dialog leaves it empty and nothing is written.
		/// </summary>
		private void button1_Click_1(object sender, EventArgs e)
		{
			Dictionary<string, string> zipFiles = new Dictionary<string, string>();
			if (listView1.SelectedIndices.Count == 0)
			{
				MessageBox.Show(strings.IOT_NO_FILE, strings.IOT_NO_FILE, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			Dictionary<string, FlashInfo[]> flashInfos = new Dictionary<string, FlashInfo[]>();
			bool unknownCpu = false;
			if (!cb_GenerateProemion.Checked)
			{
				zipFiles = DoTempZipIfIoTSCPUpdate();
			}
			foreach (ListViewItem item in listView1.Items)
			{
				if (item.Selected)
				{
					string name = item.Text;
					string key = Path.Combine(item.SubItems[1].Text, name);
					if (zipFiles.ContainsKey(key) && !cb_GenerateProemion.Checked)
					{
						// Keyed by the zip path, so the zip, not the original entry, goes into the
						// package.
						flashInfos.Add(zipFiles[key], GetJsonSCPUpdateInfo(zipFiles[key]));
					}
					else if (item.SubItems[0].Text.Contains(".zip"))
					{
						JSON_ZipProemion zipInfo = new JSON_ZipProemion();
						zipInfo.ConfirmText_64byte = tb_iot_ctext.Text;
						zipInfo.File = item.SubItems[0].Text;
						flashInfos.Add(item.SubItems[1].Text + "\\" + item.SubItems[0].Text, new FlashInfo[1]
						{
						new FlashInfo(zipInfo)
						});
					}
					else
					{
						readSRecFile readFileForCPU4Serial = new readSRecFile(name);
						flashInfos.Add(item.SubItems[1].Text + "\\" + name, WTNetLoader.GetFlashFileInfo(item.SubItems[1].Text + "\\" + name, _DownLoadMode, ref readFileForCPU4Serial));
						if (!readFileForCPU4Serial.dataFound)
						{
							unknownCpu = true;
						}
					}
				}
			}
			if (unknownCpu)
			{
				MessageBox.Show(strings.IOT_UNKNOW_CPU, strings.IOT_NO_FILE, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			string target = "";
			if (!cb_GenerateProemion.Checked)
			{
				SaveFileDialog saveFileDialog = new SaveFileDialog();
				saveFileDialog.Filter = "zip files (*.zip)|*.zip";
				saveFileDialog.FilterIndex = 2;
				saveFileDialog.RestoreDirectory = true;
				saveFileDialog.FileName = DateTime.Now.ToString("yyyyMMdd_HHmmss");
				saveFileDialog.FileName += "_IoT_FirmwareUpdate_";
				saveFileDialog.InitialDirectory = Properties.Settings.Default.LastPath;
				if (flashInfos.Count == 1)
				{
					// A single entry names the file after it: "C:\fw\app.mot" ends the name in
					// "_IoT_FirmwareUpdate_app.zip" after the time stamp.
					saveFileDialog.FileName += Path.GetFileName(flashInfos.Keys.FirstOrDefault().Replace(".mot", ".zip").Replace(".bin", ".zip"));
				}
				else
				{
					saveFileDialog.FileName += "multipleFiles";
				}
				if (saveFileDialog.ShowDialog() == DialogResult.OK)
				{
					target = saveFileDialog.FileName;
					Properties.Settings.Default.LastPath = Path.GetDirectoryName(saveFileDialog.FileName);
					Properties.Settings.Default.Save();
				}
			}
			else
			{
				FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
				folderBrowserDialog.SelectedPath = Properties.Settings.Default.LastPath;
				folderBrowserDialog.Description = "Choose path to export";
				if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
				{
					target = folderBrowserDialog.SelectedPath;
					target = Path.Combine(target, "update01.usr");
					Properties.Settings.Default.LastPath = folderBrowserDialog.SelectedPath;
					Properties.Settings.Default.Save();
				}
			}
			if (target != "")
			{
				string jsonFile = Path.GetDirectoryName(target) + "\\FlashFile.json";
				string jsonFlashInfo = GetJsonFlashInfo(flashInfos);
				if (jsonFlashInfo == "")
				{
					richTextBox1.Text = strings.IOT_GEN_ERROR;
					return;
				}
				richTextBox1.Text = jsonFlashInfo;
				int blockSize = 10240;
				string fileInformation = "";
				if (cb_GenerateProemion.Checked)
				{
					// Packer arguments are split at spaces, so spaces in the target, the confirm
					// text and file paths are written as '|'.
					string packerArguments = target.Replace(' ', '|');
					dynamic json = JObject.Parse(jsonFlashInfo);
					packerArguments += string.Format(" :{0}: {1}", json.ConfirmText_64byte.Value.Replace(' ', '|'), blockSize);
					int fileNumber = 0;
					// Each pass finds the JSON entry whose FileNumber4Order equals the count
					// placed so far and appends its matching path; orders 1 and 0 put the second
					// entry first. A pass that places nothing ends the loop, so with orders 0 and
					// 2 the second file is left out.
					while (fileNumber != json.Files.Count)
					{
						int lastFileNumber = fileNumber;
						for (int i = 0; i < json.Files.Count; i++)
						{
							if (fileNumber == json.Files[i].FileNumber4Order.Value)
							{
								foreach (string file in flashInfos.Keys)
								{
									if (file.Contains(json.Files[i].FileName.Value))
									{
										packerArguments += string.Format(" {0}", file.Replace('\\', Path.DirectorySeparatorChar).Replace(' ', '|'));
										fileNumber++;
										// i is the entry's position in the JSON, not its order.
										fileInformation += string.Format("File {0}: {1}\n", i, Path.GetFileName(file));
									}
								}
								break;
							}
						}
						if (fileNumber == lastFileNumber)
						{
							break;
						}
					}
					richTextBox1.Text += "\n\nStarting LZO Packer\nPlease wait...\n";
					Application.DoEvents();
					Process process = new Process
					{
						StartInfo = new ProcessStartInfo
						{
							FileName = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "LZO_MotPacker.exe"),
							Arguments = packerArguments,
							UseShellExecute = false,
							RedirectStandardOutput = true,
							CreateNoWindow = false
						}
					};
					process.Start();
					string packerOutput = "";
					// ReadToEnd returns only after the packer closes its output, so one pass
					// normally reads all of it.
					while (!process.StandardOutput.EndOfStream)
					{
						packerOutput = "\n\n" + process.StandardOutput.ReadToEnd();
					}
					process.Dispose();
					System.IO.FileInfo fileInfo = new System.IO.FileInfo(target);
					// The output is renamed to its size in eight hex digits: 20480 bytes gives
					// "00005000.usr". An existing file of that name is deleted first.
					string updateFile = target.Replace("update01", fileInfo.Length.ToString("X8"));
					File.Delete(updateFile);
					File.Move(target, updateFile);
					richTextBox1.Text += packerOutput.Replace("update01", fileInfo.Length.ToString("X8"));
					// Writes a text file beside it with the file list, the confirm text if any,
					// and the size in hex and kB: 20480 bytes shows as 00005000=20.0kB.
					using (StreamWriter streamWriter = new StreamWriter(updateFile.Replace(".usr", "_FileInformation.txt")))
					{
						streamWriter.Write(fileInformation);
						if (json.ConfirmText_64byte.Value != "")
						{
							streamWriter.Write(string.Format("\nConfirmation Text: \"{0}\"\n", json.ConfirmText_64byte.Value));
						}
						streamWriter.Write(string.Format("\nUpdate File Size: {0}={1:0.0#kB}", fileInfo.Length.ToString("X8"), fileInfo.Length / 1024.0));
					}
				}
				else
				{
					// The zip holds FlashFile.json and every file at its root; the JSON also stays
					// next to the target.
					File.WriteAllText(jsonFile, jsonFlashInfo);
					using (ZipFile zipFile = new ZipFile())
					{
						zipFile.AddFile(jsonFile, "");
						foreach (KeyValuePair<string, FlashInfo[]> entry in flashInfos)
						{
							zipFile.AddFile(entry.Key, "");
						}
						zipFile.Save(target);
					}
				}
			}
		}

		/// <summary>
		/// Each random byte picks chars[b % 36]: byte 200 gives 200 % 36 = 20, which is 'U'.
		/// </summary>
		public static string RandomString(int length)
		{
			const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
			byte[] data = new byte[length];
			using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
			{
				rng.GetBytes(data);
			}
			return new string(data.Select((byte b) => chars[b % chars.Length]).ToArray());
		}

		/// <summary>
		/// XORs each character of txt with a key byte (salt char + 2 + pepper char, cut to 8 bits)
		/// and returns two uppercase hex digits per character. salt needs at least txt.Length
		/// characters, and the pepper repeats. Salt 'A' (65) with a pepper char of code 100 gives
		/// key 167 (0xA7), and 'a' (0x61) becomes "C6". Only each character's low 8 bits are kept.
		/// </summary>
		private string GeneratePepperString(char[] salt, char[] txt)
		{
			byte[] encoded = new byte[txt.Length];
			char[] pepper = "PEPPER_KEY_PLACEHOLDER".ToArray();
			int pepperIndex = 0;
			int i = 0;
			while (true)
			{
				if (i < txt.Length)
				{
                    byte key = (byte)(salt[i] + 2 + pepper[pepperIndex]);
                    encoded[i] = (byte)(key ^ txt[i]);
                    pepperIndex++;
					if (pepperIndex >= pepper.Length)
					{
						pepperIndex = 0;
					}
					i++;
					continue;
				}
                string result = string.Concat(Array.ConvertAll(encoded, (byte x) => x.ToString("X2")));
				return result;
			}
		}

		/// <summary>
		/// Turns uppercase hex pairs into bytes: "0AFF" gives 0x0A, 0xFF. Lowercase pairs are not
		/// in the table and throw KeyNotFoundException; an odd length throws on the last Substring.
		/// </summary>
		public static byte[] StrToByteArray(string str)
		{
			Dictionary<string, byte> hexValues = new Dictionary<string, byte>();
			for (int i = 0; i <= 255; i++)
			{
				hexValues.Add(i.ToString("X2"), (byte)i);
			}
			List<byte> bytes = new List<byte>();
			for (int i = 0; i < str.Length; i += 2)
			{
				bytes.Add(hexValues[str.Substring(i, 2)]);
			}
			return bytes.ToArray();
		}

		/// <summary>
		/// Reverses GeneratePepperString, since XOR with the same key bytes undoes itself. The
		/// bytes are read as UTF-8, so only characters below 128 come back unchanged.
		/// </summary>
		private string Decode(char[] salt, string txt)
		{
			byte[] bytes = StrToByteArray(txt);
			byte[] decoded = new byte[bytes.Length];
			char[] pepper = "PEPPER_KEY_PLACEHOLDER".ToArray();
			int pepperIndex = 0;
			int i = 0;
			while (true)
			{
				if (i < bytes.Length)
				{

				    byte key = (byte)(salt[i] + 2 + pepper[pepperIndex]);
				    decoded[i] = (byte)(key ^ bytes[i]);
					pepperIndex++;
					if (pepperIndex >= pepper.Length)
					{
						pepperIndex = 0;
					}
					i++;
					continue;
				}
				return Encoding.UTF8.GetString(decoded);
			}
		}

		/// <summary>
		/// Prompts for SCP user, password, IP and path, with the saved values as defaults. User and
		/// password are stored as GeneratePepperString hex with a random salt as long as the longer
		/// of the two, so both fit. A failed Decode round trip shows an error but the info is still
		/// returned. Only user and password are saved back to the settings.
		/// </summary>
		private FlashInfo[] GetJsonSCPUpdateInfo(string File)
		{
			JSON_SCPUpdateInfo scpInfo = new JSON_SCPUpdateInfo();
			scpInfo.ConfirmText_64byte = tb_iot_ctext.Text;
			scpInfo.File = Path.GetFileName(File);
			// The answer's bytes in the system default encoding are read back as UTF-8; a
			// cancelled box gives "".
			string user = Encoding.UTF8.GetString(Encoding.Default.GetBytes(Interaction.InputBox("SCP user?", "User?", Properties.Settings.Default.SCPUpdateUser)));
			string password = Encoding.UTF8.GetString(Encoding.Default.GetBytes(Interaction.InputBox("SCP user password?", "Password?", Properties.Settings.Default.SCPUpdatePW)));
			string ip = Encoding.UTF8.GetString(Encoding.Default.GetBytes(Interaction.InputBox("IP address?", "IP?", Properties.Settings.Default.SCPUpdateIP)));
			string path = Encoding.UTF8.GetString(Encoding.Default.GetBytes(Interaction.InputBox("Path to copy file?", "IP?", Properties.Settings.Default.SCPUpdatePath)));
			string salt;
			if (password.Length < user.Length)
			{
				salt = RandomString(user.Length);
			}
			else
			{
				salt = RandomString(password.Length);
			}
			scpInfo.IP = ip;
			scpInfo.path = path;
			scpInfo.User = GeneratePepperString(salt.ToArray(), user.ToArray());
			scpInfo.PWD = GeneratePepperString(salt.ToArray(), password.ToArray());
			scpInfo.Salt = salt;
			scpInfo.copyEndsJobs = cmbBox_scpCopyControl.Text;
			string decodedPassword = Decode(salt.ToArray(), scpInfo.PWD);
			if (!password.Contains(decodedPassword))
			{
				MessageBox.Show(strings.IOT_GEN_ERROR, strings.IOT, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			string decodedUser = Decode(salt.ToArray(), scpInfo.User);
			if (!user.Contains(decodedUser))
			{
				MessageBox.Show(strings.IOT_GEN_ERROR, strings.IOT, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			Properties.Settings.Default.SCPUpdateUser = user;
			Properties.Settings.Default.SCPUpdatePW = password;
			Properties.Settings.Default.Save();
			return new FlashInfo[1]
			{
			new FlashInfo(scpInfo)
			};
		}

		/// <summary>
		/// Serialises the files into the update JSON, or returns "" when the retry field or an
		/// order entry is no 16-bit number. MOT and FlashInfoType.ESP32 files get an address:
		/// "ESP32" for the latter, otherwise a prompted "CAN0:" plus the CAN ID from the file, or
		/// empty with cb_GenerateProemion. Fields the chosen format does not use are removed after
		/// serialising.
		/// </summary>
		private string GetJsonFlashInfo(Dictionary<string, FlashInfo[]> dicFiles)
		{
			JSON_FlashFileInfo flashFileInfo = new JSON_FlashFileInfo();
			try
			{
				// A missing confirmation only warns; the export goes on.
				if (tb_iot_cid.Text == "" && tb_iot_ctext.Text == "")
				{
					MessageBox.Show(strings.IOT_NO_CONFIRMATION, strings.IOT, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
				if (tb_iot_cid.Text != "")
				{
					flashFileInfo.ConfirmDevice = "WTHING@" + tb_iot_cid.Text;
				}
				// A typed "\n" becomes a real line break.
				flashFileInfo.ConfirmText_64byte = tb_iot_ctext.Text.Replace("\\n", "\n");
				flashFileInfo.RetryOnError = Convert.ToInt16(tb_iot_aretry.Text);
			}
			catch
			{
				MessageBox.Show(strings.IOT_GEN_ERROR, strings.IOT_GEN_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return "";
			}
			int fileNumber = 0;
			foreach (KeyValuePair<string, FlashInfo[]> dicFile in dicFiles)
			{
				FlashFile flashFile;
				FlashInfo flashInfo = dicFile.Value[0];
				if (flashInfo.type == FlashInfoType.MOT || flashInfo.type == FlashInfoType.ESP32)
				{
					flashFile = new FlashFile(fileNumber, "MOT");
					flashFile.FileName = Path.GetFileName(dicFile.Key);
					string canId = "";
					string marker = "";
					// Looks in each region for the bytes "WTW" at offsets 7 to 9 past
					// region.offset. The first hit takes memory byte 5 as decimal text, so 0x12
					// gives "18". Out-of-range reads are ignored.
					foreach (FlashInfo region in dicFile.Value)
					{
						try
						{
							marker = Encoding.UTF8.GetString(new byte[1]
							{
							 region.srec.memory[7 + region.offset]
							}) + Encoding.UTF8.GetString(new byte[1]
							{
							 region.srec.memory[8 + region.offset]
							}) + Encoding.UTF8.GetString(new byte[1]
							{
							 region.srec.memory[9 + region.offset]
							});
						}
						catch
						{
						}
						if (marker == "WTW")
						{
							canId = region.srec.memory[5].ToString();
							break;
						}
					}
					if (dicFile.Value[0].type == FlashInfoType.ESP32)
					{
						flashFile.Address = "ESP32";
					}
					else if (!cb_GenerateProemion.Checked)
					{
						string verifiedCanId = Interaction.InputBox("Verify CanID " + Path.GetFileName(dicFile.Key), "CanID", "CAN0:" + canId);
						flashFile.Address = "WTHING@" + verifiedCanId;
					}
					else
					{
						flashFile.Address = "";
					}
				}
				else
				{
					if (flashInfo.type == FlashInfoType.ZIP_PROEMION)
					{
						flashFile = new FlashFile(fileNumber, FlashInfoType.ZIP_PROEMION.ToString());
					}
					else
					{
						flashFile = new FlashFile(flashInfo.scpFile.User, flashInfo.scpFile.Salt, flashInfo.scpFile.IP, flashInfo.scpFile.path, flashInfo.scpFile.PWD, fileNumber, flashInfo.scpFile.copyEndsJobs);
					}
					flashFile.FileName = Path.GetFileName(dicFile.Key);
				}
				// The order is asked for only with several files, starting from the list position.
				if (dicFiles.Count > 1)
				{
					string order = Interaction.InputBox("Verify Order\n " + Path.GetFileName(dicFile.Key), "FileOrder", fileNumber.ToString());
					try
					{
						flashFile.FileNumber4Order = Convert.ToInt16(order);
					}
					catch
					{
						MessageBox.Show(strings.IOT_GEN_ERROR, strings.IOT_GEN_ERROR, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						return "";
					}
				}
				// Adds one block per MOT region with data marked for flashing, from its lowest
				// address to its highest plus 257: 0x1000..0x1FFF gives 0x1000..0x2100. Other
				// region types only advance the block number.
				int blockNumber = 0;
				foreach (FlashInfo region in dicFile.Value)
				{
					FlashFileBlocks flashFileBlocks = new FlashFileBlocks(blockNumber);
					if (region.type == FlashInfoType.MOT)
					{
						if (region.srec.dataFound && region.doFlash)
						{
							flashFileBlocks.FlashStart = region.srec.lowest_address;
							flashFileBlocks.FlashEnd = region.srec.highest_address + 257;
							flashFile.Blocks.Add(flashFileBlocks);
							blockNumber++;
						}
					}
					else
					{
						blockNumber++;
					}
				}
				fileNumber++;
				flashFileInfo.Files.Add(flashFile);
			}
			// MOT entries (ESP32 ones included, since they are created with type "MOT") and zip
			// entries lose the SCP fields. cb_IoTLight or cb_GenerateProemion also drops Blocks,
			// BootloaderStartTimeOut and type; cb_GenerateProemion further drops LinkLight,
			// Address, FSize and the top-level RetryOnError and ConfirmDevice. SCP entries lose
			// LinkLight, FSize, BootloaderStartTimeOut and Blocks.
			dynamic json = JObject.Parse(JSONHelper.ToJSON(flashFileInfo));
			foreach (dynamic item in json["Files"])
			{
				if (item["type"].ToString() == FlashInfoType.MOT.ToString() || item["type"].ToString() == FlashInfoType.ZIP_PROEMION.ToString())
				{
					item["Salt"].Parent.Remove();
					item["Path"].Parent.Remove();
					item["PWD"].Parent.Remove();
					item["User"].Parent.Remove();
					item["SCPEndControl"].Parent.Remove();
					if (cb_IoTLight.Checked || cb_GenerateProemion.Checked)
					{
						item["Blocks"].Parent.Remove();
						item["BootloaderStartTimeOut"].Parent.Remove();
						item["type"].Parent.Remove();
						if (cb_GenerateProemion.Checked)
						{
							item["LinkLight"].Parent.Remove();
							item["Address"].Parent.Remove();
							item["FSize"].Parent.Remove();
							// From the second file on these top-level fields are already gone; the
							// null lookup throws and the catch absorbs it.
							try
							{
								json["RetryOnError"].Parent.Remove();
								json["ConfirmDevice"].Parent.Remove();
							}
							catch
							{
							}
						}
					}
				}
				else
				{
					item["LinkLight"].Parent.Remove();
					item["FSize"].Parent.Remove();
					item["BootloaderStartTimeOut"].Parent.Remove();
					item["Blocks"].Parent.Remove();
				}
			}
			return json.ToString();
		}

		/// <summary>
		/// Same clamping as tBx_retry_TextChanged without saving; an empty field is left alone so
		/// it can be cleared while typing.
		/// </summary>
		private void tb_iot_aretry_TextChanged(object sender, EventArgs e)
		{
			if (tb_iot_aretry.Text == "")
			{
				return;
			}
			int retry;
			try
			{
				retry = Convert.ToInt16(tb_iot_aretry.Text);
				if (retry > 9)
				{
					retry = 9;
				}
				if (retry < 0)
				{
					retry = 0;
				}
			}
			catch
			{
				retry = 0;
			}
			tb_iot_aretry.Text = Convert.ToString(retry);
		}

		/// <summary>
		/// Dropped files join the history but are not shown; the current file stays.
		/// </summary>
		private void listView1_DragDrop(object sender, DragEventArgs e)
		{
			string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
			foreach (string file in files)
			{
				AddFile(file);
			}
		}

		private void listView1_DragEnter(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				e.Effect = DragDropEffects.All;
			}
			else
			{
				e.Effect = DragDropEffects.None;
			}
		}

		private void button1_DragEnter(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				e.Effect = DragDropEffects.All;
			}
			else
			{
				e.Effect = DragDropEffects.None;
			}
		}

		private void button1_DragDrop(object sender, DragEventArgs e)
		{
		}

		private void combo_canSpeed_SelectedIndexChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Checking it disables retry, device ID and cb_IoTLight. The device ID is cleared either
		/// way, and showFile recomputes whether the SCP copy box applies.
		/// </summary>
		private void cb_GenerateProemion_CheckedChanged(object sender, EventArgs e)
		{
			tb_iot_aretry.Enabled = !cb_GenerateProemion.Checked;
			tb_iot_cid.Enabled = !cb_GenerateProemion.Checked;
			cb_IoTLight.Enabled = !cb_GenerateProemion.Checked;
			if (cb_GenerateProemion.Checked)
			{
				cb_IoTLight.Checked = false;
			}
			tb_iot_cid.Text = "";
			label11.Visible = !cb_GenerateProemion.Checked;
			showFile(Properties.Settings.Default.LastFile, updateSettings: false);
		}

		/// <summary>
		/// cb_IoTLight and cb_GenerateProemion exclude each other.
		/// </summary>
		private void cb_IoTLight_CheckedChanged(object sender, EventArgs e)
		{
			cb_GenerateProemion.Enabled = !cb_IoTLight.Checked;
			if (cb_IoTLight.Checked)
			{
				cb_GenerateProemion.Checked = false;
			}
		}

		private void cmbBox_scpCopyControl_SelectedIndexChanged(object sender, EventArgs e)
		{
		}

		private void cmbBox_scpCopyControl_EnabledChanged(object sender, EventArgs e)
		{
			// Under Mono a modal dialog switches the whole window off and on, which raises this too;
			// label6 then follows the box, while it still holds the old state when showFile switches the box.
			if (cmbBox_scpCopyControl.Enabled == label6.Enabled)
			{
				return;
			}
			cmbBox_scpCopyControl.Text = "WTNet control";
		}

		private void tbx_CANID_TextChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Saves the CAN adapter choice and reopens CAN. When no COM port is chosen, the status
		/// shows the CAN port name and the bus scan starts over.
		/// </summary>
		private void combo_usbCANPort_SelectedIndexChanged(object sender, EventArgs e)
		{
			Properties.Settings.Default.CANPort = combo_usbCANPort.Text;
			Properties.Settings.Default.Save();
			_can = new CAN(combo_canSpeed.Text);
			if (!ComPortBox.Text.Contains("COM"))
			{
				infoDelay = 5;
				StatusText.Text = _can.canPortName;
			}
		}

		private void combo_usbCANPort_Click(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Runs ProgFile in delete mode, which only the Interconnect branch uses.
		/// </summary>
		private void löschenAmGerätToolStripMenuItem_Click(object sender, EventArgs e)
		{
			ProgFile(deleteFile: true);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates the controls, applies the resource texts and layout, and wires the control
		/// events.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(MainScreen));
			BigSplitContainer = new SplitContainer();
			richTextBox1 = new RichTextBox();
			toolStrip1 = new ToolStrip();
			toolStripButton1 = new ToolStripButton();
			toolStripSeparator2 = new ToolStripSeparator();
			toolStripLabel1 = new ToolStripLabel();
			btn_FlashCPU = new ToolStripButton();
			toolStripSeparator3 = new ToolStripSeparator();
			SeitlicherSplitContainer = new SplitContainer();
			pictureBox1 = new PictureBox();
			listView1 = new ListView();
			EinstellungsPanel = new TabControl();
			tabPage1 = new TabPage();
			combo_usbCANPort = new ComboBox();
			label10 = new Label();
			combo_canSpeed = new ComboBox();
			label5 = new Label();
			combo_Speed = new ComboBox();
			label3 = new Label();
			ComPortBox = new ComboBox();
			label2 = new Label();
			tabPage2 = new TabPage();
			groupBox3 = new GroupBox();
			label7 = new Label();
			tbx_WTProgID = new TextBox();
			label1 = new Label();
			tbx_CANID = new TextBox();
			tBx_retry = new TextBox();
			label4 = new Label();
			groupBox2 = new GroupBox();
			cBx_checkFlashProcess = new CheckBox();
			cBx_ResetCPU = new CheckBox();
			rBt_WTMode = new RadioButton();
			rBt_firmware = new RadioButton();
			groupBox1 = new GroupBox();
			cBx_external = new CheckBox();
			cBx_internal = new CheckBox();
			tabPage3 = new TabPage();
			groupBox6 = new GroupBox();
			cmbBox_scpCopyControl = new ComboBox();
			label6 = new Label();
			cb_GenerateProemion = new CheckBox();
			cb_IoTLight = new CheckBox();
			tb_iot_aretry = new TextBox();
			label13 = new Label();
			button1 = new Button();
			groupBox4 = new GroupBox();
			label11 = new Label();
			tb_iot_ctext = new TextBox();
			tb_iot_cid = new TextBox();
			label8 = new Label();
			label9 = new Label();
			sText = new StatusStrip();
			prgBar = new ToolStripProgressBar();
			StatusText = new ToolStripStatusLabel();
			MenuBar = new MenuStrip();
			fileToolStripMenuItem = new ToolStripMenuItem();
			exitToolStripMenuItem = new ToolStripMenuItem();
			toolStripMenuItem4 = new ToolStripMenuItem();
			toolStripSeparator1 = new ToolStripSeparator();
			toolStripMenuItem1 = new ToolStripMenuItem();
			toolStripMenuItem3 = new ToolStripMenuItem();
			infoToolStripMenuItem = new ToolStripMenuItem();
			serialPort1 = new SerialPort(components);
			backgroundWorker1 = new BackgroundWorker();
			timer1 = new System.Windows.Forms.Timer(components);
			contextMenuStrip1 = new ContextMenuStrip(components);
			toolStripMenuItem2 = new ToolStripMenuItem();
			((ISupportInitialize)BigSplitContainer).BeginInit();
			BigSplitContainer.Panel1.SuspendLayout();
			BigSplitContainer.Panel2.SuspendLayout();
			BigSplitContainer.SuspendLayout();
			toolStrip1.SuspendLayout();
			((ISupportInitialize)SeitlicherSplitContainer).BeginInit();
			SeitlicherSplitContainer.Panel1.SuspendLayout();
			SeitlicherSplitContainer.Panel2.SuspendLayout();
			SeitlicherSplitContainer.SuspendLayout();
			((ISupportInitialize)pictureBox1).BeginInit();
			EinstellungsPanel.SuspendLayout();
			tabPage1.SuspendLayout();
			tabPage2.SuspendLayout();
			groupBox3.SuspendLayout();
			groupBox2.SuspendLayout();
			groupBox1.SuspendLayout();
			tabPage3.SuspendLayout();
			groupBox6.SuspendLayout();
			groupBox4.SuspendLayout();
			sText.SuspendLayout();
			MenuBar.SuspendLayout();
			SuspendLayout();
			// BigSplitContainer
			resources.ApplyResources(BigSplitContainer, "BigSplitContainer");
			BigSplitContainer.Name = "BigSplitContainer";
			BigSplitContainer.Panel1.Controls.Add(richTextBox1);
			BigSplitContainer.Panel1.Controls.Add(toolStrip1);
			BigSplitContainer.Panel2.Controls.Add(SeitlicherSplitContainer);
			// richTextBox1
			resources.ApplyResources(richTextBox1, "richTextBox1");
			richTextBox1.Name = "richTextBox1";
			richTextBox1.ReadOnly = true;
			// toolStrip1
			toolStrip1.ImageScalingSize = new Size(20, 20);
			toolStrip1.Items.AddRange(new ToolStripItem[] { toolStripButton1, toolStripSeparator2, toolStripLabel1, btn_FlashCPU, toolStripSeparator3 });
			resources.ApplyResources(toolStrip1, "toolStrip1");
			toolStrip1.Name = "toolStrip1";
			toolStrip1.RenderMode = ToolStripRenderMode.Professional;
			// toolStripButton1
			resources.ApplyResources(toolStripButton1, "toolStripButton1");
			toolStripButton1.Name = "toolStripButton1";
			toolStripButton1.Click += new EventHandler(toolStripButton1_Click);
			// toolStripSeparator2
			toolStripSeparator2.Name = "toolStripSeparator2";
			resources.ApplyResources(toolStripSeparator2, "toolStripSeparator2");
			// toolStripLabel1
			resources.ApplyResources(toolStripLabel1, "toolStripLabel1");
			toolStripLabel1.Name = "toolStripLabel1";
			// btn_FlashCPU
			btn_FlashCPU.Image = Properties.Resources.ram;
			resources.ApplyResources(btn_FlashCPU, "btn_FlashCPU");
			btn_FlashCPU.Name = "btn_FlashCPU";
			btn_FlashCPU.TextDirection = ToolStripTextDirection.Horizontal;
			btn_FlashCPU.Click += new EventHandler(btn_FlashCPU_Click);
			// toolStripSeparator3
			toolStripSeparator3.Name = "toolStripSeparator3";
			resources.ApplyResources(toolStripSeparator3, "toolStripSeparator3");
			// SeitlicherSplitContainer
			resources.ApplyResources(SeitlicherSplitContainer, "SeitlicherSplitContainer");
			SeitlicherSplitContainer.FixedPanel = FixedPanel.Panel2;
			SeitlicherSplitContainer.Name = "SeitlicherSplitContainer";
			SeitlicherSplitContainer.Panel1.Controls.Add(pictureBox1);
			SeitlicherSplitContainer.Panel1.Controls.Add(listView1);
			SeitlicherSplitContainer.Panel2.Controls.Add(EinstellungsPanel);
			SeitlicherSplitContainer.SizeChanged += new EventHandler(SeitlicherSplitContainer_SizeChanged);
			// pictureBox1
			pictureBox1.BackColor = SystemColors.ControlLightLight;
			resources.ApplyResources(pictureBox1, "pictureBox1");
			pictureBox1.Image = Properties.Resources.QUALAREL_electronic_Logo;
			pictureBox1.Name = "pictureBox1";
			pictureBox1.TabStop = false;
			// listView1
			listView1.Activation = ItemActivation.OneClick;
			listView1.AllowDrop = true;
			resources.ApplyResources(listView1, "listView1");
			listView1.FullRowSelect = true;
			listView1.GridLines = true;
			listView1.HideSelection = false;
			listView1.Name = "listView1";
			listView1.ShowItemToolTips = true;
			listView1.Sorting = SortOrder.Ascending;
			listView1.UseCompatibleStateImageBehavior = false;
			listView1.View = View.Details;
			listView1.SelectedIndexChanged += new EventHandler(listView1_SelectedIndexChanged);
			listView1.DragDrop += new DragEventHandler(listView1_DragDrop);
			listView1.DragEnter += new DragEventHandler(listView1_DragEnter);
			listView1.MouseUp += new MouseEventHandler(listView1_ClickedOnce);
			// EinstellungsPanel
			resources.ApplyResources(EinstellungsPanel, "EinstellungsPanel");
			EinstellungsPanel.Controls.Add(tabPage1);
			EinstellungsPanel.Controls.Add(tabPage2);
			EinstellungsPanel.Controls.Add(tabPage3);
			EinstellungsPanel.Name = "EinstellungsPanel";
			EinstellungsPanel.SelectedIndex = 0;
			EinstellungsPanel.SizeMode = TabSizeMode.FillToRight;
			// tabPage1
			resources.ApplyResources(tabPage1, "tabPage1");
			tabPage1.Controls.Add(combo_usbCANPort);
			tabPage1.Controls.Add(label10);
			tabPage1.Controls.Add(combo_canSpeed);
			tabPage1.Controls.Add(label5);
			tabPage1.Controls.Add(combo_Speed);
			tabPage1.Controls.Add(label3);
			tabPage1.Controls.Add(ComPortBox);
			tabPage1.Controls.Add(label2);
			tabPage1.Name = "tabPage1";
			tabPage1.UseVisualStyleBackColor = true;
			// combo_usbCANPort
			resources.ApplyResources(combo_usbCANPort, "combo_usbCANPort");
			combo_usbCANPort.DropDownStyle = ComboBoxStyle.DropDownList;
			combo_usbCANPort.FormattingEnabled = true;
			combo_usbCANPort.Items.AddRange(new object[] { resources.GetString("combo_usbCANPort.Items"), resources.GetString("combo_usbCANPort.Items1"), resources.GetString("combo_usbCANPort.Items2"), resources.GetString("combo_usbCANPort.Items3"), resources.GetString("combo_usbCANPort.Items4") });
			combo_usbCANPort.Name = "combo_usbCANPort";
			combo_usbCANPort.SelectedIndexChanged += new EventHandler(combo_usbCANPort_SelectedIndexChanged);
			combo_usbCANPort.Click += new EventHandler(combo_usbCANPort_Click);
			// label10
			resources.ApplyResources(label10, "label10");
			label10.Name = "label10";
			// combo_canSpeed
			resources.ApplyResources(combo_canSpeed, "combo_canSpeed");
			combo_canSpeed.DropDownStyle = ComboBoxStyle.DropDownList;
			combo_canSpeed.FormattingEnabled = true;
			combo_canSpeed.Name = "combo_canSpeed";
			combo_canSpeed.SelectedIndexChanged += new EventHandler(combo_canSpeed_SelectedIndexChanged);
			// label5
			resources.ApplyResources(label5, "label5");
			label5.Name = "label5";
			// combo_Speed
			resources.ApplyResources(combo_Speed, "combo_Speed");
			combo_Speed.DropDownStyle = ComboBoxStyle.DropDownList;
			combo_Speed.FormattingEnabled = true;
			combo_Speed.Name = "combo_Speed";
			combo_Speed.SelectedIndexChanged += new EventHandler(combo_Speed_SelectedIndexChanged);
			// label3
			resources.ApplyResources(label3, "label3");
			label3.Name = "label3";
			// ComPortBox
			resources.ApplyResources(ComPortBox, "ComPortBox");
			ComPortBox.DropDownStyle = ComboBoxStyle.DropDownList;
			ComPortBox.FormattingEnabled = true;
			ComPortBox.Name = "ComPortBox";
			ComPortBox.DropDown += new EventHandler(ComPortBox_DropDown);
			ComPortBox.SelectedIndexChanged += new EventHandler(ComPortBox_SelectedIndexChanged);
			// label2
			resources.ApplyResources(label2, "label2");
			label2.Name = "label2";
			// tabPage2
			resources.ApplyResources(tabPage2, "tabPage2");
			tabPage2.Controls.Add(groupBox3);
			tabPage2.Controls.Add(groupBox2);
			tabPage2.Controls.Add(groupBox1);
			tabPage2.Name = "tabPage2";
			tabPage2.UseVisualStyleBackColor = true;
			// groupBox3
			resources.ApplyResources(groupBox3, "groupBox3");
			groupBox3.Controls.Add(label7);
			groupBox3.Controls.Add(tbx_WTProgID);
			groupBox3.Controls.Add(label1);
			groupBox3.Controls.Add(tbx_CANID);
			groupBox3.Controls.Add(tBx_retry);
			groupBox3.Controls.Add(label4);
			groupBox3.Name = "groupBox3";
			groupBox3.TabStop = false;
			groupBox3.Enter += new EventHandler(groupBox3_Enter);
			// label7
			resources.ApplyResources(label7, "label7");
			label7.Name = "label7";
			// tbx_WTProgID
			resources.ApplyResources(tbx_WTProgID, "tbx_WTProgID");
			tbx_WTProgID.Name = "tbx_WTProgID";
			// label1
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
			// tbx_CANID
			resources.ApplyResources(tbx_CANID, "tbx_CANID");
			tbx_CANID.Name = "tbx_CANID";
			tbx_CANID.TextChanged += new EventHandler(tbx_CANID_TextChanged);
			// tBx_retry
			resources.ApplyResources(tBx_retry, "tBx_retry");
			tBx_retry.Name = "tBx_retry";
			tBx_retry.TextChanged += new EventHandler(tBx_retry_TextChanged);
			// label4
			resources.ApplyResources(label4, "label4");
			label4.Name = "label4";
			// groupBox2
			resources.ApplyResources(groupBox2, "groupBox2");
			groupBox2.Controls.Add(cBx_checkFlashProcess);
			groupBox2.Controls.Add(cBx_ResetCPU);
			groupBox2.Controls.Add(rBt_WTMode);
			groupBox2.Controls.Add(rBt_firmware);
			groupBox2.Name = "groupBox2";
			groupBox2.TabStop = false;
			// cBx_checkFlashProcess
			resources.ApplyResources(cBx_checkFlashProcess, "cBx_checkFlashProcess");
			cBx_checkFlashProcess.Name = "cBx_checkFlashProcess";
			cBx_checkFlashProcess.UseVisualStyleBackColor = true;
			cBx_checkFlashProcess.CheckedChanged += new EventHandler(cBx_checkFlashProcess_CheckedChanged);
			// cBx_ResetCPU
			resources.ApplyResources(cBx_ResetCPU, "cBx_ResetCPU");
			cBx_ResetCPU.Name = "cBx_ResetCPU";
			cBx_ResetCPU.UseVisualStyleBackColor = true;
			cBx_ResetCPU.CheckedChanged += new EventHandler(cBx_ResetCPU_CheckedChanged);
			// rBt_WTMode
			resources.ApplyResources(rBt_WTMode, "rBt_WTMode");
			rBt_WTMode.Name = "rBt_WTMode";
			rBt_WTMode.TabStop = true;
			rBt_WTMode.UseVisualStyleBackColor = true;
			rBt_WTMode.CheckedChanged += new EventHandler(rbn_FlashMode_CheckedChanged);
			// rBt_firmware
			resources.ApplyResources(rBt_firmware, "rBt_firmware");
			rBt_firmware.Name = "rBt_firmware";
			rBt_firmware.TabStop = true;
			rBt_firmware.UseVisualStyleBackColor = true;
			rBt_firmware.CheckedChanged += new EventHandler(rbn_FlashMode_CheckedChanged);
			// groupBox1
			resources.ApplyResources(groupBox1, "groupBox1");
			groupBox1.Controls.Add(cBx_external);
			groupBox1.Controls.Add(cBx_internal);
			groupBox1.Name = "groupBox1";
			groupBox1.TabStop = false;
			// cBx_external
			resources.ApplyResources(cBx_external, "cBx_external");
			cBx_external.Name = "cBx_external";
			cBx_external.UseVisualStyleBackColor = true;
			cBx_external.CheckedChanged += new EventHandler(cBx_flashStore_CheckedChanged);
			// cBx_internal
			resources.ApplyResources(cBx_internal, "cBx_internal");
			cBx_internal.Name = "cBx_internal";
			cBx_internal.UseVisualStyleBackColor = true;
			cBx_internal.CheckedChanged += new EventHandler(cBx_flashStore_CheckedChanged);
			// tabPage3
			tabPage3.Controls.Add(groupBox6);
			tabPage3.Controls.Add(button1);
			tabPage3.Controls.Add(groupBox4);
			resources.ApplyResources(tabPage3, "tabPage3");
			tabPage3.Name = "tabPage3";
			tabPage3.UseVisualStyleBackColor = true;
			// groupBox6
			resources.ApplyResources(groupBox6, "groupBox6");
			groupBox6.Controls.Add(cmbBox_scpCopyControl);
			groupBox6.Controls.Add(label6);
			groupBox6.Controls.Add(cb_GenerateProemion);
			groupBox6.Controls.Add(cb_IoTLight);
			groupBox6.Controls.Add(tb_iot_aretry);
			groupBox6.Controls.Add(label13);
			groupBox6.Name = "groupBox6";
			groupBox6.TabStop = false;
			// cmbBox_scpCopyControl
			resources.ApplyResources(cmbBox_scpCopyControl, "cmbBox_scpCopyControl");
			cmbBox_scpCopyControl.DropDownStyle = ComboBoxStyle.DropDownList;
			cmbBox_scpCopyControl.FormattingEnabled = true;
			cmbBox_scpCopyControl.Items.AddRange(new object[] { resources.GetString("cmbBox_scpCopyControl.Items"), resources.GetString("cmbBox_scpCopyControl.Items1") });
			cmbBox_scpCopyControl.Name = "cmbBox_scpCopyControl";
			cmbBox_scpCopyControl.SelectedIndexChanged += new EventHandler(cmbBox_scpCopyControl_SelectedIndexChanged);
			cmbBox_scpCopyControl.EnabledChanged += new EventHandler(cmbBox_scpCopyControl_EnabledChanged);
			// label6
			resources.ApplyResources(label6, "label6");
			label6.Name = "label6";
			// cb_GenerateProemion
			resources.ApplyResources(cb_GenerateProemion, "cb_GenerateProemion");
			cb_GenerateProemion.Name = "cb_GenerateProemion";
			cb_GenerateProemion.UseVisualStyleBackColor = true;
			cb_GenerateProemion.CheckedChanged += new EventHandler(cb_GenerateProemion_CheckedChanged);
			// cb_IoTLight
			resources.ApplyResources(cb_IoTLight, "cb_IoTLight");
			cb_IoTLight.Name = "cb_IoTLight";
			cb_IoTLight.UseVisualStyleBackColor = true;
			cb_IoTLight.CheckedChanged += new EventHandler(cb_IoTLight_CheckedChanged);
			// tb_iot_aretry
			resources.ApplyResources(tb_iot_aretry, "tb_iot_aretry");
			tb_iot_aretry.Name = "tb_iot_aretry";
			tb_iot_aretry.TextChanged += new EventHandler(tb_iot_aretry_TextChanged);
			// label13
			resources.ApplyResources(label13, "label13");
			label13.Name = "label13";
			// button1
			resources.ApplyResources(button1, "button1");
			button1.Image = Properties.Resources.ram;
			button1.Name = "button1";
			button1.UseVisualStyleBackColor = true;
			button1.Click += new EventHandler(button1_Click_1);
			// groupBox4
			resources.ApplyResources(groupBox4, "groupBox4");
			groupBox4.Controls.Add(label11);
			groupBox4.Controls.Add(tb_iot_ctext);
			groupBox4.Controls.Add(tb_iot_cid);
			groupBox4.Controls.Add(label8);
			groupBox4.Controls.Add(label9);
			groupBox4.Name = "groupBox4";
			groupBox4.TabStop = false;
			// label11
			resources.ApplyResources(label11, "label11");
			label11.Name = "label11";
			// tb_iot_ctext
			resources.ApplyResources(tb_iot_ctext, "tb_iot_ctext");
			tb_iot_ctext.Name = "tb_iot_ctext";
			// tb_iot_cid
			resources.ApplyResources(tb_iot_cid, "tb_iot_cid");
			tb_iot_cid.Name = "tb_iot_cid";
			// label8
			resources.ApplyResources(label8, "label8");
			label8.Name = "label8";
			// label9
			resources.ApplyResources(label9, "label9");
			label9.Name = "label9";
			// sText
			sText.ImageScalingSize = new Size(20, 20);
			sText.Items.AddRange(new ToolStripItem[] { prgBar, StatusText });
			resources.ApplyResources(sText, "sText");
			sText.Name = "sText";
			// prgBar
			prgBar.Name = "prgBar";
			resources.ApplyResources(prgBar, "prgBar");
			// StatusText
			StatusText.Name = "StatusText";
			resources.ApplyResources(StatusText, "StatusText");
			StatusText.Click += new EventHandler(StatusText_Click);
			// MenuBar
			MenuBar.AllowDrop = true;
			MenuBar.ImageScalingSize = new Size(20, 20);
			MenuBar.Items.AddRange(new ToolStripItem[] { fileToolStripMenuItem, toolStripMenuItem3 });
			resources.ApplyResources(MenuBar, "MenuBar");
			MenuBar.Name = "MenuBar";
			// fileToolStripMenuItem
			fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { exitToolStripMenuItem, toolStripMenuItem4, toolStripSeparator1, toolStripMenuItem1 });
			fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			resources.ApplyResources(fileToolStripMenuItem, "fileToolStripMenuItem");
			// exitToolStripMenuItem
			exitToolStripMenuItem.Name = "exitToolStripMenuItem";
			resources.ApplyResources(exitToolStripMenuItem, "exitToolStripMenuItem");
			exitToolStripMenuItem.Click += new EventHandler(exitToolStripMenuItem_Click);
			// toolStripMenuItem4
			toolStripMenuItem4.Name = "toolStripMenuItem4";
			resources.ApplyResources(toolStripMenuItem4, "toolStripMenuItem4");
			toolStripMenuItem4.Click += new EventHandler(toolStripMenuItem4_Click);
			// toolStripSeparator1
			toolStripSeparator1.Name = "toolStripSeparator1";
			resources.ApplyResources(toolStripSeparator1, "toolStripSeparator1");
			// toolStripMenuItem1
			toolStripMenuItem1.Name = "toolStripMenuItem1";
			resources.ApplyResources(toolStripMenuItem1, "toolStripMenuItem1");
			toolStripMenuItem1.Click += new EventHandler(löschenAmGerätToolStripMenuItem_Click);
			// toolStripMenuItem3
			toolStripMenuItem3.DropDownItems.AddRange(new ToolStripItem[] { infoToolStripMenuItem });
			toolStripMenuItem3.Name = "toolStripMenuItem3";
			resources.ApplyResources(toolStripMenuItem3, "toolStripMenuItem3");
			// infoToolStripMenuItem
			infoToolStripMenuItem.Name = "infoToolStripMenuItem";
			resources.ApplyResources(infoToolStripMenuItem, "infoToolStripMenuItem");
			infoToolStripMenuItem.Click += new EventHandler(infoToolStripMenuItem_Click);
			// timer1
			timer1.Tick += new EventHandler(timer1_Tick);
			// contextMenuStrip1
			contextMenuStrip1.ImageScalingSize = new Size(20, 20);
			contextMenuStrip1.Name = "contextMenuStrip1";
			resources.ApplyResources(contextMenuStrip1, "contextMenuStrip1");
			// toolStripMenuItem2
			toolStripMenuItem2.Name = "toolStripMenuItem2";
			resources.ApplyResources(toolStripMenuItem2, "toolStripMenuItem2");
			// MainScreen
			AllowDrop = true;
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(BigSplitContainer);
			Controls.Add(sText);
			Controls.Add(MenuBar);
			MainMenuStrip = MenuBar;
			Name = "MainScreen";
			Load += new EventHandler(MainScreen_Load);
			Resize += new EventHandler(MainScreen_Resize);
			BigSplitContainer.Panel1.ResumeLayout(false);
			BigSplitContainer.Panel1.PerformLayout();
			BigSplitContainer.Panel2.ResumeLayout(false);
			((ISupportInitialize)BigSplitContainer).EndInit();
			BigSplitContainer.ResumeLayout(false);
			toolStrip1.ResumeLayout(false);
			toolStrip1.PerformLayout();
			SeitlicherSplitContainer.Panel1.ResumeLayout(false);
			SeitlicherSplitContainer.Panel2.ResumeLayout(false);
			((ISupportInitialize)SeitlicherSplitContainer).EndInit();
			SeitlicherSplitContainer.ResumeLayout(false);
			((ISupportInitialize)pictureBox1).EndInit();
			EinstellungsPanel.ResumeLayout(false);
			tabPage1.ResumeLayout(false);
			tabPage1.PerformLayout();
			tabPage2.ResumeLayout(false);
			groupBox3.ResumeLayout(false);
			groupBox3.PerformLayout();
			groupBox2.ResumeLayout(false);
			groupBox2.PerformLayout();
			groupBox1.ResumeLayout(false);
			groupBox1.PerformLayout();
			tabPage3.ResumeLayout(false);
			groupBox6.ResumeLayout(false);
			groupBox6.PerformLayout();
			groupBox4.ResumeLayout(false);
			groupBox4.PerformLayout();
			sText.ResumeLayout(false);
			sText.PerformLayout();
			MenuBar.ResumeLayout(false);
			MenuBar.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}

		/// <summary>
		/// Controls created in InitializeComponent.
		/// </summary>
		private IContainer components;
		private StatusStrip sText;
		private MenuStrip MenuBar;
		private ToolStripMenuItem fileToolStripMenuItem;
		private ToolStripMenuItem exitToolStripMenuItem;
		private SplitContainer BigSplitContainer;
		private ToolStrip toolStrip1;
		private SplitContainer SeitlicherSplitContainer;
		private TabControl EinstellungsPanel;
		private SerialPort serialPort1;
		private BackgroundWorker backgroundWorker1;
		private System.Windows.Forms.Timer timer1;
		private ToolStripProgressBar prgBar;
		private ToolStripStatusLabel StatusText;
		private ToolStripButton toolStripButton1;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripMenuItem toolStripMenuItem1;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripButton btn_FlashCPU;
		private ListView listView1;
		private ContextMenuStrip contextMenuStrip1;
		private ToolStripMenuItem toolStripMenuItem3;
		private ToolStripMenuItem infoToolStripMenuItem;
		private ToolStripMenuItem toolStripMenuItem2;
		private TabPage tabPage1;
		private TabPage tabPage2;
		private ToolStripLabel toolStripLabel1;
		private ToolStripSeparator toolStripSeparator3;
		private ComboBox ComPortBox;
		private Label label2;
		private ComboBox combo_Speed;
		private Label label3;
		private GroupBox groupBox2;
		private GroupBox groupBox1;
		private CheckBox cBx_ResetCPU;
		private RadioButton rBt_WTMode;
		private RadioButton rBt_firmware;
		private CheckBox cBx_external;
		private CheckBox cBx_internal;
		private GroupBox groupBox3;
		private TextBox tBx_retry;
		private Label label4;
		private RichTextBox richTextBox1;
		private ToolStripMenuItem toolStripMenuItem4;
		private PictureBox pictureBox1;
		private CheckBox cBx_checkFlashProcess;
		private Label label1;
		private TextBox tbx_CANID;
		private ComboBox combo_canSpeed;
		private Label label5;
		private TabPage tabPage3;
		private Button button1;
		private GroupBox groupBox4;
		private TextBox tb_iot_ctext;
		private TextBox tb_iot_cid;
		private Label label8;
		private Label label9;
		private GroupBox groupBox6;
		private TextBox tb_iot_aretry;
		private Label label13;
		private Label label11;
		private CheckBox cb_IoTLight;
		private CheckBox cb_GenerateProemion;
		private ComboBox cmbBox_scpCopyControl;
		private Label label6;
		private Label label7;
		private TextBox tbx_WTProgID;
		private ComboBox combo_usbCANPort;
		private Label label10;
	}
}
