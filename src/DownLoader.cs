/*
 * Downloads an S-record file to a board over a serial port, through DownLoaderBootloader, or over
 * CAN through WTNetLoader. The UI sets up an instance with SetComPort, CheckFile and
 * SetBackgroundWorker, then runs FlashFile as a BackgroundWorker DoWork handler. FlashFile picks
 * the path, counts the lines to send, can reset the CPU, agrees a baud rate and hands off to
 * DownloadFile. The serial port, the worker and the CAN loader are static, so every instance
 * shares them. Results reach the UI only through ReportProgress messages.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace MelleRen
{
  internal class DownLoader
  {
    /// <summary>
    /// Each entry is a baud rate and, after the colon, a hex code for it. The code is the single
    /// byte written to the board and matched against its reply; for example "115200:b4" uses the
    /// byte 0xB4.
    /// </summary>
    public static string[] strBaudrates = new string[]
    {
      "9600:b0",
      "19200:b1",
      "38400:b2",
      "57600:b3",
      "115200:b4",
      "230400:b5",
      "384000:b6",
      "576000:b7",
      "750000:b8",
      "1000000:b9",
      "1500000:ba"
    };

    /// <summary>
    /// CAN bus speeds in the same text form as canSpeed, whose default is "250K".
    /// </summary>
    public static string[] strBaudratesCAN = new string[3]
    {
      "125K",
      "250K",
      "500K"
    };

    public string File;
    /// <summary>
    /// Static, so every constructor call replaces the one port shared by all instances with a new
    /// one at 9600 baud.
    /// </summary>
    private static SerialPort _serialPort;
    private static BackgroundWorker _bgW_Flashing;
    private static WTNetLoader wtNetLoader;
    /// <summary>
    /// In milliseconds; FlashFile and DownloadFile later lower the read timeout to 10000 and 3000.
    /// </summary>
    private static int serialPortTimeout = 100000;

    public string canSpeed;
    public DownloadFileInfoClass downloadMode;
    /// <summary>
    /// True while FlashFile runs; SendP refuses to touch the port while it is set.
    /// </summary>
    private bool FlashingNow;
    /// <summary>
    /// Values of the first address byte of an S3 line (characters 4 and 5) that mark external-flash
    /// records. Such lines are skipped unless downloadMode.externalFlash is set.
    /// </summary>
    internal static string[] validExternalPrefix = new string[8]
    {
      "01",
      "02",
      "03",
      "04",
      "05",
      "06",
      "07",
      "08"
    };

    /// <summary>
    /// Either the number that follows "COM", or a name containing "WTNetwork", which selects the
    /// CAN path.
    /// </summary>
    public string ComPort;

    public string canID;

    public string wtProgID;

    /// <summary>
    /// Closes the shared static port when this instance is finalized; any exception is swallowed.
    /// </summary>
    ~DownLoader()
    {
      try
      {
        _serialPort.Close();
      }
      catch
      {
      }
    }

    public DownLoader()
    {
      _serialPort = new SerialPort();
      _serialPort.BaudRate = 9600;
      _serialPort.StopBits = StopBits.One;
      _serialPort.Handshake = Handshake.None;
      _serialPort.ReadTimeout = serialPortTimeout;
      canSpeed = "250K";
    }

    /// <summary>
    /// Returns the value actually stored in ComPort. If setting the port name throws, ComPort falls
    /// back to "1".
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

    /// <summary>
    /// Opens the port briefly and sends one 'p'; with SendPChar false it only checks that the port
    /// opens. Returns false while a download runs or if any port call throws.
    /// </summary>
    public bool SendP(bool SendPChar = true)
    {
      try
      {
        if (FlashingNow)
          return false;
        _serialPort.PortName = "COM" + ComPort;
        _serialPort.Open();
        if (SendPChar)
          _serialPort.Write("p");
        _serialPort.Close();
      }
      catch
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// File is set only when the check passes, so a rejected file leaves the earlier choice in
    /// place.
    /// </summary>
    public bool CheckFile(string FileName)
    {
      if (System.IO.File.Exists(FileName))
      {
        using (var streamReader = System.IO.File.OpenText(FileName))
        {
          try
          {
            // A file counts as an S-record file when its first line starts with 'S'. An empty file
            // makes ReadLine return null, and the catch turns that into false.
            if (streamReader.ReadLine()[0] == 'S')
            {
              File = FileName;
              return true;
            }

            return false;
          }
          catch
          {
          }
        }

        return false;
      }

      return false;
    }

    /// <summary>
    /// Must be called before FlashFile, which reads all four values; canid and canidWTprog are
    /// passed on to the CAN loader.
    /// </summary>
    public void SetBackgroundWorker(BackgroundWorker bgw, DownloadFileInfoClass mode, string canid,
      string canidWTprog)
    {
      _bgW_Flashing = bgw;
      downloadMode = mode;
      canID = canid;
      wtProgID = canidWTprog;
    }

    /// <summary>
    /// Sets the rate back to 9600 before closing, so the next Open starts at the rate used for the
    /// handshake.
    /// </summary>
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
    /// Runs on the worker thread and loops until cancellation is requested. Each path clears
    /// downloadFile after one attempt, so afterwards the loop just spins until the UI cancels.
    /// Buffer[0] holds the hex part of the saved Baudrate setting; "115200:b4", for example, gives
    /// 0xB4.
    /// </summary>
    public void FlashFile(object sender, DoWorkEventArgs e)
    {
      var downloadFile = true;
      double lineCount = -1.0;
      var baudCode = Properties.Settings.Default.Baudrate.Split(':')[1];
      var Buffer = new byte[1];
      Buffer[0] = Convert.ToByte(long.Parse(baudCode, System.Globalization.NumberStyles.HexNumber));
      FlashingNow = true;
      // Bootloader mode: the first three letters of the file name choose the memory window and the
      // device code. The work then goes to DownLoaderBootloader at the rate whose code matches
      // Buffer[0].
      if (downloadMode.RenesasMode)
      {
        ulong windowStart = 0;
        ulong windowEnd = 0;
        ulong deviceCode = 0;
        var baudRate = 0;
        // Maps the code back to its rate; a code missing from the table leaves baudRate at 0.
        foreach (var strBaudrate in strBaudrates)
        {
          if (long.Parse(strBaudrate.Split(':')[1], System.Globalization.NumberStyles.HexNumber) ==
              Buffer[0])
            baudRate = Convert.ToInt32(strBaudrate.Split(':')[0]);
        }

        if (Path.GetFileNameWithoutExtension(File).Substring(0, 3) == "XT1")
        {
          windowStart = 0xFFFC0000;
          windowEnd = 0xFFFFFFFF;
          deviceCode = 858796087u;
        }

        if (Path.GetFileNameWithoutExtension(File).Substring(0, 3) == "X71")
        {
          windowStart = 0xFFC00000;
          windowEnd = 0xFFFFFFFF;
          deviceCode = 858796087u;
        }

        if (Path.GetFileNameWithoutExtension(File).Substring(0, 3) == "X65")
        {
          windowStart = 0xFE7F5D00;
          windowEnd = 0xFFFFFFFF;
          deviceCode = 2u;
        }

        // windowEnd stays 0 only when no prefix matched.
        if (windowEnd == 0UL)
        {
          _bgW_Flashing.ReportProgress(100, strings.CPU_NOT_SUPPORTED_IN_BOOTLADER_MODE);
          downloadFile = false;
        }
        else
        {
          // The window size is inclusive: windowEnd - windowStart + 1 is 0x40000 bytes for the XT1
          // range.
          var downLoaderBootloader = new DownLoaderBootloader(File, windowStart, windowEnd - windowStart + 1UL, deviceCode,
            baudRate, _serialPort, _bgW_Flashing, downloadMode);
          _bgW_Flashing.ReportProgress(100, downLoaderBootloader.FlashFile());
          downloadFile = false;
        }
      }

      // Serial and CAN downloads first count the lines that will be sent, to use as the progress
      // total.
      if (downloadFile)
      {
        using (var streamReader = System.IO.File.OpenText(File))
        {
          string str;
          // Counts the lines that will really be sent, for the progress percentage. lineCount starts
          // at -1, so a file needs at least three counted lines to pass the check below.
          while ((str = streamReader.ReadLine()) != null)
          {
            ++lineCount;
            if (str.StartsWith("S3") &&
                FindExactlyThisString(str.Substring(4, 2), validExternalPrefix) && !downloadMode.externalFlash)
              --lineCount;
            if (str.StartsWith("S3") && str.Substring(4, 2) == "FF" && !downloadMode.internalFlash)
              --lineCount;
            _bgW_Flashing.ReportProgress(0, strings.READING_MOT_FILE);
          }
        }

        if (lineCount < 2.0)
        {
          _bgW_Flashing.ReportProgress(100, strings.NOTHING_TO_PROGRAM);
          downloadFile = false;
        }
      }

      if (downloadFile)
      {
        // Over CAN the node is reset by WTNetLoader; the serial port is not used there.
        if (downloadMode.ResetCPU && !ComPort.Contains("WTNetwork"))
        {
          ClosePort();
          _bgW_Flashing.ReportProgress(0, strings.RESET_CPU);
          Thread.Sleep(500);
          _serialPort.BaudRate = 9600;
          Thread.Sleep(100);
          _serialPort.Open();
          Thread.Sleep(100);
          // Resets the CPU by pulsing RTS for 10 ms with DTR low, then sends 50 'p' characters at
          // 9600 baud, 10 ms apart.
          _serialPort.RtsEnable = true;
          _serialPort.DtrEnable = false;
          Thread.Sleep(10);
          _serialPort.RtsEnable = false;
          var pulses = 50;
          while (pulses-- > 0)
          {
            _serialPort.Write("p");
            Thread.Sleep(10);
          }

          _serialPort.Close();
        }

        _bgW_Flashing.ReportProgress(0, strings.CONNECT_WITH_CPU);
      }

      // The CAN loader is created before the loop and released after its single download.
      if (ComPort.Contains("WTNetwork"))
      {
        Thread.Sleep(50);
        wtNetLoader = new WTNetLoader(canSpeed);
      }

      while (!_bgW_Flashing.CancellationPending)
      {
        if (downloadFile)
        {
          if (ComPort.Contains("WTNetwork"))
          {
            wtNetLoader.DownloadFile_viaCAN(ref _bgW_Flashing, File, lineCount, canID, wtProgID, downloadMode);
            wtNetLoader = null;
            downloadFile = false;
          }
          else
          {
            // Handshake: at 9600 baud, send the code byte and read one reply byte within 10 s. The
            // reply is looked up in the table and the port switches to its rate. For example, a
            // reply of 0xB4 moves the port to 115200.
            ClosePort();
            Thread.Sleep(100);
            _serialPort.Open();
            Thread.Sleep(100);
            _serialPort.ReadTimeout = 10000;
            try
            {
              _serialPort.BaudRate = 9600;
              Thread.Sleep(100);
              _serialPort.DiscardOutBuffer();
              Thread.Sleep(300);
              _serialPort.DiscardInBuffer();
              Thread.Sleep(300);
              _serialPort.Write(Buffer, 0, 1);
              Buffer[0] = Convert.ToByte(_serialPort.ReadByte());
            }
            catch
            {
              // Reached when no byte arrives before the timeout or a port call fails.
              _bgW_Flashing.ReportProgress(100, strings.NO_CPU_IN_APPLICATION_MODE_FOUND);
              downloadFile = false;
            }

            if (downloadFile)
            {
              downloadFile = false;
              foreach (var strBaudrate in strBaudrates)
              {
                if (long.Parse(strBaudrate.Split(':')[1], System.Globalization.NumberStyles.HexNumber) ==
                    Buffer[0])
                {
                  _serialPort.BaudRate = Convert.ToInt32(strBaudrate.Split(':')[0]);
                  downloadFile = true;
                  break;
                }
              }

              if (downloadFile)
              {
                downloadFile = false;
                try
                {
                  Buffer[0] = Convert.ToByte(_serialPort.ReadByte());
                  // The board sends 'P' at the new rate to confirm it is ready.
                  if (Buffer[0] == 'P')
                    downloadFile = true;
                }
                catch
                {
                }
              }

              if (downloadFile)
                DownloadFile(lineCount);
              else
                _bgW_Flashing.ReportProgress(100, strings.BOOTLOADER_FLASH_ERROR5);
            }

            // Cleared whether or not DownloadFile succeeded, so each FlashFile call makes one
            // serial attempt.
            downloadFile = false;
          }
        }
      }

      FlashingNow = false;
      // The loop ends only on cancellation, so a successful run is also marked as cancelled.
      e.Cancel = true;
    }

    /// <summary>
    /// Sends each selected line and waits for the board to acknowledge it. It then writes "XXXX"
    /// and reads two reply lines: the number of lines the board programmed and its check value.
    /// Returns true only when that number equals linesSent and, if validateFlash is set, the check
    /// equals ExpectedCheck.
    /// </summary>
    private bool DownloadFile(double lineNumberTOTAL)
    {
      double percent;
      double records = 0;
      var answer = 0;
      var linesSent = 0;
      _serialPort.DiscardOutBuffer();
      _serialPort.DiscardInBuffer();
      Thread.Sleep(300);
      using (var streamReader = System.IO.File.OpenText(File))
      {
        _bgW_Flashing.ReportProgress(0, strings.MEMORY_PROGRAMMING);
        var line = "";
        _serialPort.ReadTimeout = 10000;
        while ((line = streamReader.ReadLine()) != null)
        {
          // Uses the same filters as the counting pass in FlashFile: S3 lines with an external
          // prefix need externalFlash, and S3 lines with "FF" need internalFlash.
          if (!line.StartsWith("S3") ||
              !FindExactlyThisString(line.Substring(4, 2), validExternalPrefix) || downloadMode.externalFlash)
          {
            if (!line.StartsWith("S3") || line.Substring(4, 2) != "FF" || downloadMode.internalFlash)
            {
              // Lines of three or fewer characters, and S5 or S6 record-count lines, are not sent.
              if (line.Length <= 3 || line.Substring(0, 2) == "S5" || line.Substring(0, 2) == "S6")
                continue;
              _serialPort.DiscardInBuffer();
              _serialPort.Write(line);
              if (line[0] == 'S')
                ++records;
              ++linesSent;
              // records counts the S lines sent; 50 of 200, for example, gives 25 percent. The cap
              // at 99 leaves 100 for the final result message.
              percent = records / lineNumberTOTAL * 100.0;
              if (percent >= 100.0)
                percent = 99.0;
              // 19 and 17 are XOFF and XON; 'U' also acknowledges a line. After XOFF, reading waits
              // for XON.
              do
              {
                try
                {
                  answer = _serialPort.ReadByte();
                }
                catch
                {
                  // A timeout uses up one retry from downloadMode.retryCounter, which counts
                  // across the whole file. After 1.5 s it goes on to the next line without sending
                  // this one again.
                  if (downloadMode.retryCounter > 0)
                  {
                    --downloadMode.retryCounter;
                    answer = 0;
                    _bgW_Flashing.ReportProgress(Convert.ToInt32(percent),
                      strings.MEMORY_PROGRAMMING + " - R" +
                      Convert.ToString(downloadMode.retryCounter));
                    Thread.Sleep(1500);
                    break;
                  }

                  _bgW_Flashing.ReportProgress(100, strings.BOOTLOADER_FLASH_ERROR7);
                  answer = 0;
                  return false;
                }

                if (answer == 19)
                {
                  do
                  {
                    try
                    {
                      answer = _serialPort.ReadByte();
                    }
                    catch
                    {
                      _bgW_Flashing.ReportProgress(100, strings.BOOTLOADER_FLASH_ERROR6);
                      answer = 0;
                      return false;
                    }
                  } while (answer != 17);
                }
              } while (answer != 17 && answer != 'U');

              _bgW_Flashing.ReportProgress(Convert.ToInt32(percent), strings.MEMORY_PROGRAMMING);
            }
          }
        }
      }

      // "XXXX" ends the data, and the board answers with two text lines.
      _serialPort.Write("XXXX");
      _serialPort.DiscardInBuffer();
      var linesProgrammed = "";
      _serialPort.ReadTimeout = 3000;
      try
      {
        linesProgrammed = _serialPort.ReadLine();
      }
      catch
      {
        // -1 can never equal linesSent, which is never negative, so the count check below fails.
        linesProgrammed = "-1";
      }

      var checkReply = "";
      try
      {
        checkReply = _serialPort.ReadLine();
      }
      catch
      {
        checkReply = "-1";
      }

      // Pulses RTS again so the board restarts after programming.
      if (downloadMode.ResetCPU)
        try
        {
          _serialPort.RtsEnable = true;
          Thread.Sleep(10);
          _serialPort.RtsEnable = false;
          _bgW_Flashing.ReportProgress(99, strings.RESET_CPU);
          Thread.Sleep(1000);
        }
        catch
        {
        }

      // The board's count comes back as text and is parsed here.
      if (Convert.ToInt32(linesProgrammed) != linesSent)
      {
        _bgW_Flashing.ReportProgress(100,
          strings.ONLY + " " + linesProgrammed + strings.LINES_OF + Convert.ToString(linesSent) + " " +
          strings.PROGRAMMED);
        return false;
      }

      if (downloadMode.validateFlash)
      {
        var reportedCheck = Convert.ToInt32(checkReply);
        var expectedCheck = ExpectedCheck(File);
        if (expectedCheck != reportedCheck)
        {
          _bgW_Flashing.ReportProgress(100,
            strings.APPLICATION_FLASH_ERROR1 + checkReply + " - " + Convert.ToString(expectedCheck));
          return false;
        }
      }

      _bgW_Flashing.ReportProgress(100, strings.FILE_SUCCESSFULLY_PROGRAMMED);
      return true;
    }

    /// <summary>
    /// The check the board must report after the download.
    /// </summary>
    internal static int ExpectedCheck(string File)
    {
      var check = 0;
      // A CRC-16 Kermit of the file is compared only when the name before '~' contains "-cK".
      // Otherwise check stays 0 and the board must report 0.
      if (Path.GetFileNameWithoutExtension(File).Split('~')[0].Contains("-cK"))
      {
        var crc16 = new Crc16(Crc16Mode.CcittKermit);
        ulong start = 0;
        ulong end = 0;
        // For names starting "XT1" and "RX1", start and end set the address range passed to the
        // CRC routine; other names keep 0 and 0.
        if (Path.GetFileNameWithoutExtension(File).Substring(0, 3) == "XT1")
        {
          start = 0x0FFFF800;
          end = 0xFFFFFFFF;
        }

        if (Path.GetFileNameWithoutExtension(File).Substring(0, 3) == "RX1")
        {
          start = 0x0FFF8000;
          end = 0xFFFF8000;
        }

        check = crc16.ComputeChecksumFromFile_16Kermit(File, start, end);
      }

      return check;
    }

    /// <summary>
    /// Compares each entry for exact, case-sensitive equality; an empty array gives false.
    /// </summary>
    internal static bool FindExactlyThisString(string strToFind, string[] searchHere)
    {
      foreach (var entry in searchHere)
      {
        if (entry == strToFind)
          return true;
      }

      return false;
    }
  }
}
