/*
 * Loads an S-record file into a byte image covering startAddress up to startAddress plus Size,
 * where any byte no record writes stays 0xFF. readfile parses S1, S2 and S3 data lines and copies
 * the bytes that fall inside the window through convert_line. It records the lowest and highest
 * addresses written and whether any data was found. A line below an earlier highest address raises
 * a message box once.
 */
using System;
using System.IO;

namespace MelleRen
{
  public class readSRecFile
  {
    private const int COLUMN_WIDTH = 8;
    public byte[] memory;
    public ulong highest_address;
    public ulong lowest_address;
    public bool dataFound;
    private string File = "";

    public readSRecFile(string srecordFile)
    {
      File = srecordFile;
    }

    /// <summary>
    /// count is the record's byte count, covering address, data and checksum. Data starts after the
    /// type and count characters plus address_size hex digits. The loop stops at 2*count+2, which
    /// leaves out the checksum byte. Callers subtract the address bytes plus one; an S3 line with
    /// count 0x15 (21), for example, holds 16 data bytes.
    /// </summary>
    private ulong convert_line(uint numberBytes, string inputline, ulong pos, uint address_size)
    {
      var count = Convert.ToInt16(inputline.Substring(2, 2), 16);
      // Bytes past the end of the image are left out.
      for (var index = address_size + 4U; index < 2 * count + 2 && pos < (ulong) memory.Length; index += 2U)
      {
        var value = Convert.ToUInt32(inputline.Substring((int) index, 2), 16);
        memory[pos] = (byte) (value & byte.MaxValue);
        ++pos;
      }

      return (ulong) count;
    }

    /// <summary>
    /// Only the start address of each line is checked against the window, so convert_line cuts off
    /// a line that runs past the image end. stopOnSizeReached ends reading at the first S line
    /// whose address is at or past the window end.
    /// </summary>
    public byte[] readfile(ulong startAddress, ulong Size, bool stopOnSizeReached = false)
    {
      ulong dataLength = 0;
      ulong address = 0;
      var showLowerAddressWarning = true;
      lowest_address = 0UL;
      highest_address = 0UL;
      dataFound = false;
      memory = new byte[Size];
      for (ulong index = 0; index < Size; ++index)
        memory[index] = byte.MaxValue;
      using (var streamReader = System.IO.File.OpenText(File))
      {
        string line;
        while ((line = streamReader.ReadLine()) != null)
        {
          if (line.StartsWith("S"))
          {
            dataLength = 0;
            switch (line.Substring(1, 1))
            {
              case "1":
                address = Convert.ToUInt64(line.Substring(4, 4), 16);
                if (address >= startAddress && address < startAddress + Size)
                  dataLength = convert_line(1U, line, address - startAddress, 4U) - 3UL;
                break;
              case "2":
                address = Convert.ToUInt64(line.Substring(4, 6), 16);
                if (address >= startAddress && address < startAddress + Size)
                  dataLength = convert_line(2U, line, address - startAddress, 6U) - 4UL;
                break;
              case "3":
                address = Convert.ToUInt64(line.Substring(4, 8), 16);
                if (address >= startAddress && address < startAddress + Size)
                  dataLength = convert_line(4U, line, address - startAddress, 8U) - 5UL;
                break;
            }

            if (address > 0UL && lowest_address == 0UL && dataLength > 0UL)
              lowest_address = address;
            if (address + dataLength > highest_address && dataLength > 0UL)
            {
              // This is the last byte written; for example, 16 bytes at 0x1000 give 0x100F.
              highest_address = address + dataLength - 1UL;
              dataFound = true;
            }

            if (address + dataLength < highest_address && dataLength > 0UL)
            {
              if (showLowerAddressWarning)
              {
                System.Windows.Forms.MessageBox.Show("Lower Address Line found", "Error",
                  System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                showLowerAddressWarning = false;
              }
            }

            if (address >= startAddress + Size && stopOnSizeReached)
              break;
          }
        }
      }

      return memory;
    }
  }
}
