using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MelleRen
{
  public enum FlashInfoType
  {
    MOT,
    ESP32,
    ZIP_PROEMION,
    SCP
  }

  /// <summary>
  /// One entry of an IoT update: a memory region of a .mot (srec holds the image; WTNetLoader reads
  /// only the region's data, so offset, where it starts in the image, is 0), an ESP32 .bin, a zip
  /// for the Proemion packer, or a file to copy by SCP.
  /// </summary>
  public class FlashInfo
  {
    public FlashInfoType type;
    public readSRecFile srec;
    public ulong offset;
    public bool doFlash;
    public JSON_SCPUpdateInfo scpFile;
    public JSON_ZipProemion zipFile;

    public FlashInfo(FlashInfoType t, readSRecFile reader, bool flash)
    {
      type = t;
      srec = reader;
      doFlash = flash;
    }

    public FlashInfo(JSON_ZipProemion zip)
    {
      type = FlashInfoType.ZIP_PROEMION;
      zipFile = zip;
    }

    public FlashInfo(JSON_SCPUpdateInfo scp)
    {
      type = FlashInfoType.SCP;
      scpFile = scp;
    }
  }

  public class JSON_ZipProemion
  {
    public string ConfirmText_64byte;
    public string File;
  }

  public class JSON_SCPUpdateInfo
  {
    public string ConfirmText_64byte;
    public string File;
    public string IP;
    public string path;
    public string User;
    public string PWD;
    public string Salt;
    public string copyEndsJobs;
  }

  /// <summary>
  /// The FlashFile.json of an IoT update.
  /// </summary>
  public class JSON_FlashFileInfo
  {
    public string ConfirmDevice;
    public string ConfirmText_64byte;
    public int RetryOnError;
    public List<FlashFile> Files = new List<FlashFile>();
  }

  /// <summary>
  /// One file of the update. MainScreen removes the members a type does not use from the JSON.
  /// </summary>
  public class FlashFile
  {
    public string type;
    public string FileName;
    public int FileNumber4Order;
    public string Address;
    public List<FlashFileBlocks> Blocks = new List<FlashFileBlocks>();
    public int BootloaderStartTimeOut;
    public bool LinkLight;
    public string User;
    public string Salt;
    public string Path;
    public string PWD;
    public string SCPEndControl;

    /// <summary>
    /// Bytes covered by the blocks.
    /// </summary>
    public ulong FSize
    {
      get { return (ulong)Blocks.Sum(b => (decimal)(b.FlashEnd - b.FlashStart)); }
    }

    public FlashFile(int number, string fileType)
    {
      FileNumber4Order = number;
      type = fileType;
    }

    public FlashFile(string user, string salt, string ip, string path, string pwd, int number, string endControl)
      : this(number, FlashInfoType.SCP.ToString())
    {
      User = user;
      Salt = salt;
      Address = ip;
      Path = path;
      PWD = pwd;
      SCPEndControl = endControl;
    }
  }

  public class FlashFileBlocks
  {
    public int Block;
    public ulong FlashStart;
    public ulong FlashEnd;

    public FlashFileBlocks(int number)
    {
      Block = number;
    }
  }

  public static class JSONHelper
  {
    public static string ToJSON(this object obj)
    {
      return JsonConvert.SerializeObject(obj);
    }
  }
}
