/*
 * Computes a reflected, table-driven CRC-16 that starts from zero, either over given bytes or over
 * the data of S3 records read from a file. The constructor fills a 256-entry table from the
 * polynomial in Crc16Mode, and ComputeChecksum then folds in each byte with one table lookup. The
 * file method collects in-range record data into one byte list, fills address gaps with 0xFF and
 * passes the list to ComputeChecksum.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace MelleRen
{
    /// <summary>
    /// Reflected generator polynomials for the table build in Crc16.
    /// </summary>
    public enum Crc16Mode : ushort
    {
        CcittKermit = 0x8408
    }

    public class Crc16
    {
        /// <summary>
        /// One entry per byte value, filled by the constructor and only read after that.
        /// </summary>
        ushort[] table = new ushort[256];

        /// <summary>
        /// Computes a Kermit CRC-16 over S3 record data whose record address lies in [start, end).
        /// Gaps between records are filled with 0xFF, and other record types are ignored.
        /// </summary>
        public ushort ComputeChecksumFromFile_16Kermit(string FileName, ulong start, ulong end)
        {

            ushort crc = 0;
            List<byte> data = new List<byte>();

            int ByteCount=0;
            int i;
            ulong Address = 0;
            ulong NextAddress = 0;

            using (StreamReader sr = File.OpenText(FileName))
            {
                string input;

                while ((input = sr.ReadLine()) != null)

                {

                    if (input.Length > 3 && input.Substring(0, 2) == "S3")
                    {
                        // The count field also covers the 4 address bytes and the 1 checksum byte,
                        // so a count of 0x15 gives 16 data bytes.
                        ByteCount = (byte)(uint.Parse(input.Substring(2, 2), System.Globalization.NumberStyles.AllowHexSpecifier))-5;
                        Address = ulong.Parse(input.Substring(4, 8), System.Globalization.NumberStyles.AllowHexSpecifier);

                        if(Address >= start)
                        {
                            if(Address >= end)
                            {
                                break;
                            }
                            // NextAddress of 0 means no in-range record has been taken yet, so the
                            // first record gets no padding before it; a record at 0x1020 after one
                            // ending at 0x1010 adds 16 bytes of 0xFF.
                            if((NextAddress != Address) && NextAddress != 0)
                            {
                                while(NextAddress++ < Address)
                                {
                                    data.Add(0xFF);
                                }
                                
                            }

                            for (i = 0; i < ByteCount; i++)
                            {
                                // Data hex pairs start at character 12, after "S3", two count
                                // digits and eight address digits.
                                data.Add((byte)uint.Parse(input.Substring(12 + (i * 2), 2), System.Globalization.NumberStyles.AllowHexSpecifier));
                            }
                            // Bytes in a record that runs past end are still included; the
                            // range is only checked at record starts.
                            NextAddress = Address + (ulong)ByteCount;
                        }
                    }
                }
                // After a break on a record at or past end, this pads from the last record's end
                // up to end; for example, NextAddress 0x1FF0 and end 0x2000 add 16 bytes of 0xFF.
                if ((NextAddress != Address) && NextAddress != 0)
                {
                    while (NextAddress++ < Address)
                    {
                        data.Add(0xFF);
                        if (NextAddress >= end)
                        {
                            break;
                        }
                    }

                }
                crc = ComputeChecksum(data.ToArray());
            }

            return crc;
        }

        public ushort ComputeChecksum(params byte[] bytes)
        {
            ushort crc = 0x0000;
            for (int i = 0; i < bytes.Length; ++i)
            {
                // The running CRC's low byte XOR the input byte picks the table entry, as a
                // right-shifting reflected CRC needs.
                byte index = (byte)(crc ^ bytes[i]);
                crc = (ushort)((crc >> 8) ^ table[index]);
            }

            return crc;
        }

        public byte[] ComputeChecksumBytes(params byte[] bytes)
        {
            ushort crc = ComputeChecksum(bytes);
            // The two bytes come out in the machine's byte order, as BitConverter gives them.
            return BitConverter.GetBytes(crc);
        }

        /// <summary>
        /// Builds this instance's table for the mode's polynomial.
        /// </summary>
        public Crc16(Crc16Mode mode)
        {
            ushort poly = (ushort)mode;
            ushort temp, a;
            for (ushort i = 0; i < table.Length; ++i)
            {
                temp = 0;
                a = i;
                // Each byte value gets eight right shifts, and the polynomial is XORed in whenever
                // the low bit of temp XOR a is set.
                for (byte j = 0; j < 8; ++j)
                {
                    if (((temp ^ a) & 0x0001) != 0)
                    {
                        temp = (ushort)((temp >> 1) ^ poly);
                    }
                    else
                    {
                        temp >>= 1;
                    }
                    a >>= 1;
                }
                table[i] = temp;
            }
        }

        
    }
}
