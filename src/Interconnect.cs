/*
 * Drives a device over a serial port to delete or write a file in its file system, with DeleteFile
 * and FlashFile written as BackgroundWorker DoWork handlers. Each handler enters file-system mode
 * and then performs its operation. It leaves the mode only after the operation succeeds, and
 * reports an outcome string at 100 percent through the worker. Every step switches the shared port
 * to 115200 baud, opens it, sends one Interconnect_Steuerprotokoll request and closes it again.
 * SetBackgroundWorker must run before either handler, because it stores the worker they report to
 * and loads the port number and file path from saved settings.
 */
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;

namespace MelleRen
{
    class Interconnect
    {

        public string file;

        /// <summary>
        /// Static, so every instance shares one port, and each constructor call replaces it for all
        /// of them.
        /// </summary>
        static SerialPort _serialPort;
        /// <summary>
        /// Also static; set by SetBackgroundWorker and used by DeleteFile and FlashFile for
        /// ReportProgress.
        /// </summary>
        static BackgroundWorker _bgW_Flashing;

        private string ComPort;
        static bool deleteFile;

        /// <summary>
        /// Any exception thrown by Close is swallowed here.
        /// </summary>
        ~Interconnect()
        {
            try
            {
                _serialPort.Close();
            }
            catch
            {

            }
        }

        public Interconnect()
        {
            _serialPort = new SerialPort();
            // 9600 baud is only the idle setting: every exchange switches to 115200 before
            // opening, and ClosePort restores 9600.
            _serialPort.BaudRate = 9600;
            _serialPort.StopBits = StopBits.One;
            _serialPort.Handshake = Handshake.None;
            _serialPort.ReadTimeout = 1000;
        }

        /// <summary>
        /// Takes the number only, so "3" becomes port name COM3. If the assignment throws, the
        /// stored and returned number becomes "1" instead.
        /// </summary>
        public string SetComPort(string UserComPort)
        {
            try
            {
                _serialPort.PortName = "COM" + UserComPort;
            }
            catch
            {

                UserComPort = "1";
            }

            ComPort = UserComPort;
            return UserComPort;
        }

        public void SetBackgroundWorker(BackgroundWorker bgw)
        {
            _bgW_Flashing = bgw;
            SetComPort(Properties.Settings.Default.ComPort);
            file = Properties.Settings.Default.LastFile;
        }



        public void ClosePort()
        {
            try
            {
                _serialPort.BaudRate = 9600;
                _serialPort.Close();
            }
            catch
            {

            }

        }

        /// <summary>
        /// Each Malve method follows the same pattern: set 115200 baud, pause 100 ms before and
        /// after opening, send one request, close the port and return the request's reply check.
        /// </summary>
        private bool MalveEnterFS()
        {
            _serialPort.BaudRate = 115200;
            Thread.Sleep(100);
            _serialPort.Open();
            Thread.Sleep(100);

            Interconnect_Steuerprotokoll ReqEnterFSMode = new Interconnect_Steuerprotokoll(Interconnect_Steuerprotokoll_REQUEST_TYPE.ENTER_FS_MODE, "");
            bool ret = ReqEnterFSMode.DownloadCommand(_serialPort);
            _serialPort.Close();
            return ret;
        }

        private bool MalveLeaveFS()
        {
            _serialPort.BaudRate = 115200;
            Thread.Sleep(100);
            _serialPort.Open();
            Thread.Sleep(100);

            Interconnect_Steuerprotokoll ReqLeaveFSMode = new Interconnect_Steuerprotokoll(Interconnect_Steuerprotokoll_REQUEST_TYPE.RELEASE_FS_MODE, "");
            bool ret = ReqLeaveFSMode.DownloadCommand(_serialPort);
            _serialPort.Close();
            return ret;
        }

        private bool MalveDeleteFile()
        {
            _serialPort.BaudRate = 115200;
            System.Threading.Thread.Sleep(100);
            _serialPort.Open();
            Thread.Sleep(100);

            // Only the file name is sent, so dir\a.txt is deleted on the device as a.txt.
            Interconnect_Steuerprotokoll ReqDelFile = new Interconnect_Steuerprotokoll(Interconnect_Steuerprotokoll_REQUEST_TYPE.DELETE_FILE, Path.GetFileName(file));
            bool ret = ReqDelFile.DownloadCommand(_serialPort);
            _serialPort.Close();
            return ret;
        }

        private bool MalveFlashFile()
        {
            _serialPort.BaudRate = 115200;
            Thread.Sleep(100);
            _serialPort.Open();
            Thread.Sleep(100);
            bool ret = false;

            // The result of the start request is not kept, so ret comes from the WRITE_FILE
            // transfer alone.
            Interconnect_Steuerprotokoll ReqInitFileTx = new Interconnect_Steuerprotokoll
                (Interconnect_Steuerprotokoll_REQUEST_TYPE.WRITE_FILE_START, file);
            ReqInitFileTx.DownloadCommand(_serialPort);

            Interconnect_Steuerprotokoll ReqFlashFile = new Interconnect_Steuerprotokoll
                (Interconnect_Steuerprotokoll_REQUEST_TYPE.WRITE_FILE, file);
            ret = ReqFlashFile.DownloadCommand(_serialPort);

            _serialPort.Close();
            return ret;
        }

        /// <summary>
        /// The progress message shows which step failed, and file-system mode is left only after a
        /// successful delete.
        /// </summary>
        public void DeleteFile(object sender, DoWorkEventArgs e)
        {
            bool ok = MalveEnterFS();

            if (ok)
            {
                ok = MalveDeleteFile();
                if (ok)
                {
                    _bgW_Flashing.ReportProgress(100, strings.FILE_SUCCESSFULLY_PROGRAMMED);
                    ok = MalveLeaveFS();
                }
                else
                {
                    _bgW_Flashing.ReportProgress(100, strings.FILE_NOT_FOUND);
                }
            }
            else
            {
                _bgW_Flashing.ReportProgress(100, strings.NO_CPU_IN_APPLICATION_MODE_FOUND);
            }

            e.Cancel = ok;
        }


        /// <summary>
        /// Same sequence as DeleteFile but with the write request; leaving file-system mode runs
        /// only after a successful write, and its result is not used.
        /// </summary>
        public void FlashFile(object sender, DoWorkEventArgs e)
        {
            if (MalveEnterFS())
            {
                if (MalveFlashFile())
                {
                    _bgW_Flashing.ReportProgress(100, strings.FILE_SUCCESSFULLY_PROGRAMMED);
                    MalveLeaveFS();
                }
                else
                    _bgW_Flashing.ReportProgress(100, strings.BOOTLOADER_FLASH_ERROR7);
            }
            else
            {
                _bgW_Flashing.ReportProgress(100, strings.NO_CPU_IN_APPLICATION_MODE_FOUND);
            }
        }
    }
}
