using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;

namespace MelleRen
{
  /// <summary>
  /// Programs a .mot file into a node on the CAN bus ("CAN WTNetwork") the way DownLoader does it
  /// over the serial line, and reads the memory regions of a .mot for the IoT update.
  /// Frames are extended. The PC sends to RequestId + (node ID &lt;&lt; 8) and the node answers from
  /// ReplyId + node ID. The first data byte is the command: 'P' and the WTProg ID start the
  /// download and are answered with 'P'; 'D' carries up to 7 characters of a line; 'U' ends the
  /// line and is acknowledged with 'U'; 'X' ends the download and is answered with 'X', the number
  /// of lines taken (4 bytes) and the check (2 bytes), both least significant first; 'R' resets.
  /// </summary>
  internal class WTNetLoader
  {
    public const uint RequestId = 0x18DA00F1;
    public const uint ReplyId = 0x18DAF100;

    /// <summary>
    /// Start and size of the internal flash (for XT1, X71 and X65 the bootloader windows of
    /// DownLoader.FlashFile, X65's with its option memory; for RX1 the top 16 MB), then of the
    /// external flash (the S3 prefixes 01..08 DownLoader filters as external), by the first three
    /// characters of the file name.
    /// </summary>
    private static readonly Dictionary<string, ulong[]> memoryWindows = new Dictionary<string, ulong[]>
    {
      { "XT1", new ulong[] { 0xFFFC0000, 0x40000 } },
      { "X71", new ulong[] { 0xFFC00000, 0x400000 } },
      { "X65", new ulong[] { 0xFE7F5D00, 0x180A300 } },
      { "RX1", new ulong[] { 0xFF000000, 0x1000000, 0x01000000, 0x08000000 } }
    };

    private CAN can;
    private uint request;
    private uint reply;

    public WTNetLoader(string canSpeed)
    {
      can = new CAN(canSpeed);
    }

    public void DownloadFile_viaCAN(ref BackgroundWorker bgw, string file, double lineNumberTOTAL, string canID,
      string wtProgID, DownloadFileInfoClass downloadMode)
    {
      string result;
      try
      {
        result = DownloadFile(bgw, file, lineNumberTOTAL, canID, wtProgID, downloadMode);
      }
      finally
      {
        can.UInitCan();
      }

      bgw.ReportProgress(100, result);
    }

    private string DownloadFile(BackgroundWorker bgw, string file, double lineNumberTOTAL, string canID,
      string wtProgID, DownloadFileInfoClass downloadMode)
    {
      uint node;
      byte progID;
      try
      {
        node = Convert.ToByte(canID, 16);
        progID = wtProgID == "" ? (byte)0 : Convert.ToByte(wtProgID, 16);
      }
      catch
      {
        return strings.SELECTION_MISSING + ": CAN ID";
      }

      request = RequestId | (node << 8);
      reply = ReplyId | node;
      bgw.ReportProgress(0, strings.CONNECT_WITH_CPU);
      Send('P', new byte[] { progID });
      if (!Answered('P', 1000))
        return strings.NO_CPU_IN_APPLICATION_MODE_FOUND;

      double sent = 0;
      var lines = 0;
      bgw.ReportProgress(0, strings.MEMORY_PROGRAMMING);
      foreach (var line in File.ReadLines(file))
      {
        // The same filters as DownLoader.DownloadFile.
        if (line.Length <= 3 || line.StartsWith("S5") || line.StartsWith("S6"))
          continue;
        if (line.StartsWith("S3") && !downloadMode.externalFlash &&
            DownLoader.FindExactlyThisString(line.Substring(4, 2), DownLoader.validExternalPrefix))
          continue;
        if (line.StartsWith("S3") && line.Substring(4, 2) == "FF" && !downloadMode.internalFlash)
          continue;
        var bytes = Encoding.ASCII.GetBytes(line);
        for (var i = 0; i < bytes.Length; i += 7)
        {
          var part = new byte[Math.Min(7, bytes.Length - i)];
          Array.Copy(bytes, i, part, 0, part.Length);
          Send('D', part);
        }

        Send('U', new byte[0]);
        if (line[0] == 'S')
          ++sent;
        ++lines;
        var percent = Math.Min(99, Convert.ToInt32(sent / lineNumberTOTAL * 100.0));
        if (!Answered('U', 1000))
        {
          // As on the serial line: a missing acknowledgement uses up one of the retries and the
          // download goes on with the next line.
          if (downloadMode.retryCounter <= 0)
            return strings.BOOTLOADER_FLASH_ERROR7;
          --downloadMode.retryCounter;
          bgw.ReportProgress(percent, strings.MEMORY_PROGRAMMING + " - R" + Convert.ToString(downloadMode.retryCounter));
          Thread.Sleep(1500);
        }

        bgw.ReportProgress(percent, strings.MEMORY_PROGRAMMING);
      }

      Send('X', new byte[0]);
      ulong end;
      string count = "-1";
      string check = "-1";
      if (can.read(3000, out end, (int)reply, 63, 0) && (end & 0xFF) == 'X')
      {
        count = Convert.ToString((end >> 8) & 0xFFFFFFFF);
        check = Convert.ToString((end >> 40) & 0xFFFF);
      }

      if (downloadMode.ResetCPU)
      {
        Send('R', new byte[0]);
        bgw.ReportProgress(99, strings.RESET_CPU);
        Thread.Sleep(1000);
      }

      if (count != Convert.ToString(lines))
        return strings.ONLY + " " + count + strings.LINES_OF + Convert.ToString(lines) + " " + strings.PROGRAMMED;
      var expected = downloadMode.validateFlash ? DownLoader.ExpectedCheck(file) : 0;
      if (downloadMode.validateFlash && Convert.ToInt32(check) != expected)
        return strings.APPLICATION_FLASH_ERROR1 + check + " - " + Convert.ToString(expected);
      return strings.FILE_SUCCESSFULLY_PROGRAMMED;
    }

    private void Send(char command, byte[] data)
    {
      var frame = new byte[data.Length + 1];
      frame[0] = (byte)command;
      data.CopyTo(frame, 1);
      can.write(request, (byte)frame.Length, frame);
    }

    private bool Answered(char command, int timeout)
    {
      ulong answer;
      return can.read(timeout, out answer, (int)reply, 7, 0) && answer == command;
    }

    /// <summary>
    /// One FlashInfo per memory region of the CPU the file name names, each with its own reader.
    /// srec is set to a reader that found data, so its dataFound stays false when the CPU is
    /// unknown or the file holds nothing for it. A .bin file is one ESP32 entry.
    /// </summary>
    public static FlashInfo[] GetFlashFileInfo(string file, DownloadFileInfoClass mode, ref readSRecFile srec)
    {
      srec = new readSRecFile(file);
      if (Path.GetExtension(file) == ".bin")
      {
        srec.dataFound = new FileInfo(file).Length > 0;
        return new[] { new FlashInfo(FlashInfoType.ESP32, srec, true) };
      }

      var name = Path.GetFileNameWithoutExtension(file);
      ulong[] window;
      if (name.Length < 3 || !memoryWindows.TryGetValue(name.Substring(0, 3), out window))
        return new FlashInfo[0];
      var infos = new List<FlashInfo>();
      for (var i = 0; i < window.Length; i += 2)
      {
        // Only the span the region's records cover is read, not the whole window (up to 128 MB),
        // so the region's data and its header start at memory[0].
        ulong low = ulong.MaxValue, end = 0;
        foreach (var line in File.ReadLines(file))
        {
          var size = line.Length > 3 && line[0] == 'S' && line[1] > '0' && line[1] < '4' ? line[1] - '0' + 1 : 0;
          var address = size > 0 ? Convert.ToUInt64(line.Substring(4, 2 * size), 16) : 0;
          if (size == 0 || address < window[i] || address - window[i] >= window[i + 1])
            continue;
          low = Math.Min(low, address);
          end = Math.Max(end, address + Convert.ToUInt64(line.Substring(2, 2), 16) - (ulong)size - 1);
        }

        var reader = new readSRecFile(file);
        if (low < end)
          reader.readfile(low, end - low);
        infos.Add(new FlashInfo(FlashInfoType.MOT, reader, i == 0 ? mode.internalFlash : mode.externalFlash));
        if (reader.dataFound)
          srec = reader;
      }

      return infos.ToArray();
    }
  }
}
