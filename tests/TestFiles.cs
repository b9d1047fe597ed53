using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MelleRen.Tests
{
    /// <summary>
    /// Writes S-record files. The first S3 record of each region carries the header the program
    /// reads: CAN ID at data byte 5, flags at 6, "WTW" at 7..9.
    /// </summary>
    internal static class TestFiles
    {
        public static string Record(string type, uint address, byte[] data)
        {
            var addressBytes = type == "S3" ? 4 : 2;
            var bytes = new List<byte> { (byte)(addressBytes + data.Length + 1) };
            for (var i = addressBytes - 1; i >= 0; i--)
                bytes.Add((byte)(address >> (8 * i)));
            bytes.AddRange(data);
            bytes.Add((byte)~bytes.Sum(b => b));
            return type + string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// A .mot with lines records of 16 bytes per region start, the header in the first one.
        /// </summary>
        public static string Mot(string path, byte canId, int lines, params uint[] regions)
        {
            var text = new List<string> { Record("S0", 0, new byte[] { 0x4D, 0x52 }) };
            foreach (var start in regions)
            {
                for (var i = 0; i < lines; i++)
                {
                    var data = Enumerable.Range(0, 16).Select(b => (byte)(b + i * 16 + start)).ToArray();
                    if (i == 0)
                        new byte[] { 0, 0, 0, 0, 0, canId, 1, 0x57, 0x54, 0x57 }.CopyTo(data, 0);
                    text.Add(Record("S3", start + (uint)(16 * i), data));
                }
            }
            text.Add("S70500000000FA");
            File.WriteAllLines(path, text);
            return path;
        }
    }
}
