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

    private ulong convert_line(uint numberBytes, string inputline, ulong pos, uint address_size)
    {
      // The count byte covers the address, the data and the checksum. The loop stops at 2*count+2,
      // so the checksum pair is left out.
      var num = Convert.ToInt16(inputline.Substring(2, 2), 16);
      // Bytes past the end of the image are left out.
      for (var index = address_size + 4U; index < 2 * num + 2 && pos < (ulong) memory.Length; index += 2U)
      {
        var num2 = Convert.ToUInt32(inputline.Substring((int) index, 2), 16);
        memory[pos] = (byte) (num2 & byte.MaxValue);
        ++pos;
      }

      return (ulong) num;
    }

    /// <summary>
    /// Returns an image of Size bytes, starting at startAddress and filled with 0xFF wherever the
    /// file gives no data. Records whose address falls outside the window are ignored.
    /// </summary>
    public byte[] readfile(ulong startAddress, ulong Size, bool stopOnSizeReached = false)
    {
      var startIndex = startAddress;
      ulong num2 = 0;
      var showLowerAddressWarning = true;
      lowest_address = 0UL;
      highest_address = 0UL;
      dataFound = false;
      memory = new byte[Size];
      for (ulong index = 0; index < Size; ++index)
        memory[index] = byte.MaxValue;
      using (var streamReader = System.IO.File.OpenText(File))
      {
        string str;
        while ((str = streamReader.ReadLine()) != null)
        {
          if (str.StartsWith("S"))
          {
            startIndex = 0;
            switch (str.Substring(1, 1))
            {
              case "1":
                var address_size1 = 4U;
                num2 = Convert.ToUInt64(str.Substring(4, 4), 16);
                if (num2 >= startAddress && num2 < startAddress + Size)
                  startIndex = convert_line(1U, str, num2 - startAddress, address_size1) - 3UL;
                break;
              case "2":
                var address_size2 = 6U;
                num2 = Convert.ToUInt64(str.Substring(4, 6), 16);
                if (num2 >= startAddress && num2 < startAddress + Size)
                  startIndex = convert_line(2U, str, num2 - startAddress, address_size2) - 4UL;
                break;
              case "3":
                var address_size3 = 8U;
                num2 = Convert.ToUInt64(str.Substring(4, 8), 16);
                if (num2 >= startAddress && num2 < startAddress + Size)
                  startIndex = convert_line(4U, str, num2 - startAddress, address_size3) - 5UL;
                break;
            }

            // Set from the first record that lands in the window. An address of 0 is never
            // recorded, so a file starting at 0 leaves lowest_address at 0.
            if (num2 > 0UL && lowest_address == 0UL && startIndex > 0UL)
              lowest_address = num2;
            if (num2 + startIndex > highest_address && startIndex > 0UL)
            {
              highest_address = num2 + startIndex - 1UL;
              dataFound = true;
            }

            // Records are expected in rising address order. The warning is shown once per read.
            if (num2 + startIndex < highest_address && startIndex > 0UL)
            {
              if (showLowerAddressWarning)
              {
                System.Windows.Forms.MessageBox.Show("Lower Address Line found", "Error",
                  System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                showLowerAddressWarning = false;
              }
            }

            if (num2 >= startAddress + Size && stopOnSizeReached)
              break;
          }
        }
      }

      return memory;
    }
  }
}
