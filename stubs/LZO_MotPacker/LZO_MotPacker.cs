// Stand-in for LZO_MotPacker.exe, the outside program MelleRen runs for a "Proemion" IoT update
// (the real one cannot be had). It takes the arguments MainScreen.button1_Click_1 builds:
//   <output file> :<confirm text>: <block size> <file> <file> ...
// with every space inside a path or the text written as '|', and writes the packed update file:
//   "LZOMOT" 1 0 | u32 block size | 64 bytes confirm text (UTF-8, zero padded) | u32 file count
//   per file: u32 name length, name (UTF-8) | u32 kind (1: S-record data, 0: file as it is)
//             | u32 payload length | u32 block count | blocks
//   a .mot's payload is its data as runs of u32 address, u32 length, bytes (adjacent records joined);
//   each block is u32 raw length, u32 stored length, bytes: LZO1X-1 (Debian's liblzo2), or the raw
//   bytes when packing does not make them smaller (stored length = raw length).
// Numbers are little-endian. It prints what it did; on bad input it exits with 1 and writes nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

static class LZO_MotPacker
{
    [DllImport("liblzo2.so.2")]
    static extern int lzo1x_1_compress(byte[] src, UIntPtr srcLen, byte[] dst, ref UIntPtr dstLen, byte[] work);

    static int Main(string[] args)
    {
        try
        {
            // The confirm text runs from the argument starting with ':' to the one ending with ':'.
            var end = 1;
            while (end < args.Length && !(args[end].EndsWith(":") && (end > 1 || args[1].Length > 1)))
                end++;
            if (args.Length < end + 3 || !args[1].StartsWith(":"))
                throw new ArgumentException("usage: LZO_MotPacker <output> :<confirm text>: <block size> <files...>");
            var text = string.Join(" ", args, 1, end).Trim(':').Replace('|', ' ');
            var blockSize = int.Parse(args[end + 1]);
            var output = args[0].Replace('|', ' ');
            var files = args.Skip(end + 2).Select(a => a.Replace('|', ' ')).ToArray();
            Console.WriteLine("LZO_MotPacker (stand-in): {0}\nConfirm text: \"{1}\", block size {2}", output, text, blockSize);
            var buffer = new MemoryStream();
            var w = new BinaryWriter(buffer);
            w.Write(Encoding.ASCII.GetBytes("LZOMOT\x01\0"));
            w.Write(blockSize);
            w.Write(Encoding.UTF8.GetBytes(text).Concat(new byte[64]).Take(64).ToArray());
            w.Write(files.Length);
            var work = new byte[16384 * 8 * IntPtr.Size];
            for (var n = 0; n < files.Length; n++)
            {
                var mot = Path.GetExtension(files[n]).ToLowerInvariant() == ".mot";
                var payload = mot ? SRecords(files[n]) : File.ReadAllBytes(files[n]);
                var name = Encoding.UTF8.GetBytes(Path.GetFileName(files[n]));
                w.Write(name.Length);
                w.Write(name);
                w.Write(mot ? 1 : 0);
                w.Write(payload.Length);
                var blocks = (payload.Length + blockSize - 1) / blockSize;
                w.Write(blocks);
                var stored = 0L;
                for (var at = 0; at < payload.Length; at += blockSize)
                {
                    var raw = new byte[Math.Min(blockSize, payload.Length - at)];
                    Array.Copy(payload, at, raw, 0, raw.Length);
                    var packed = new byte[raw.Length + raw.Length / 16 + 67];
                    var size = (UIntPtr)packed.Length;
                    if (lzo1x_1_compress(raw, (UIntPtr)raw.Length, packed, ref size, work) != 0)
                        throw new InvalidOperationException("LZO error in " + files[n]);
                    var use = (int)size < raw.Length ? packed.Take((int)size).ToArray() : raw;
                    w.Write(raw.Length);
                    w.Write(use.Length);
                    w.Write(use);
                    stored += use.Length;
                }

                Console.WriteLine("File {0}: {1}, {2}{3} bytes in {4} blocks, {5} bytes stored", n, Path.GetFileName(files[n]),
                    mot ? "S-record data, " : "", payload.Length, blocks, stored);
            }

            w.Flush();
            File.WriteAllBytes(output, buffer.ToArray());
            Console.WriteLine("Wrote {0}: {1} bytes", Path.GetFileName(output), buffer.Length);
            return 0;
        }
        catch (Exception e)
        {
            Console.WriteLine("LZO_MotPacker: " + e.Message);
            return 1;
        }
    }

    // The data of the S1/S2/S3 records as runs of address, length, bytes.
    static byte[] SRecords(string file)
    {
        var result = new MemoryStream();
        var w = new BinaryWriter(result);
        var run = new List<byte>();
        uint start = 0;
        foreach (var line in File.ReadLines(file).Select(l => l.Trim()))
        {
            if (line.Length < 4 || line[0] != 'S' || line[1] < '1' || line[1] > '3')
                continue;
            var bytes = Enumerable.Range(0, line.Length / 2 - 1).Select(i => Convert.ToByte(line.Substring(2 + 2 * i, 2), 16)).ToArray();
            var addressSize = line[1] - '0' + 1;
            var address = bytes.Skip(1).Take(addressSize).Aggregate(0u, (a, b) => a << 8 | b);
            if (run.Count > 0 && address != start + run.Count)
                Flush(w, start, run);
            if (run.Count == 0)
                start = address;
            run.AddRange(bytes.Skip(1 + addressSize).Take(bytes[0] - addressSize - 1));
        }

        Flush(w, start, run);
        return result.ToArray();
    }

    static void Flush(BinaryWriter w, uint start, List<byte> run)
    {
        if (run.Count == 0)
            return;
        w.Write(start);
        w.Write(run.Count);
        w.Write(run.ToArray());
        run.Clear();
    }
}
