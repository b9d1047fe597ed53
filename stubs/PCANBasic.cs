// STAND-IN for PEAK's PCAN-Basic API and one PCAN-USB adapter (no package serves them here).
// Only the members CAN.cs uses. Without the environment setting MELLEREN_PCAN=on it answers as a
// PC with the driver but no adapter. With it, the adapter serves the USB channels (handles
// 0x51..0x58, controller number = handle - 0x51) on a bus with one simulated node:
//   MELLEREN_PCAN_NODE  node ID (default 0x20); the node sends frame 0x700 + ID every 100 ms
//   MELLEREN_PCAN_DIR   folder the node writes the lines it took to (default ./pcan-node)
//   MELLEREN_PCAN_CRC   "start-end" in hex: window of the CRC-16 Kermit the node answers (else 0)
// The node answers WTNetLoader's exchange (see WTNetLoader.cs) from what it receives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MelleRen;

namespace Peak.Can.Basic
{
    public enum TPCANStatus : uint
    {
        PCAN_ERROR_OK = 0,
        PCAN_ERROR_QRCVEMPTY = 0x20,
        PCAN_ERROR_ILLHW = 0x1400,
        PCAN_ERROR_INITIALIZE = 0x4000000
    }

    public enum TPCANBaudrate : ushort
    {
        PCAN_BAUD_500K = 0x001C,
        PCAN_BAUD_250K = 0x011C,
        PCAN_BAUD_125K = 0x031C
    }

    public enum TPCANParameter : byte
    {
        PCAN_HARDWARE_NAME = 1,
        PCAN_CONTROLLER_NUMBER = 2
    }

    [Flags]
    public enum TPCANMessageType : byte
    {
        PCAN_MESSAGE_STANDARD = 0x00,
        PCAN_MESSAGE_RTR = 0x01,
        PCAN_MESSAGE_EXTENDED = 0x02,
        PCAN_MESSAGE_FD = 0x04,
        PCAN_MESSAGE_BRS = 0x08,
        PCAN_MESSAGE_ESI = 0x10,
        PCAN_MESSAGE_STATUS = 0x80
    }

    public struct TPCANMsg
    {
        public uint ID;
        public TPCANMessageType MSGTYPE;
        public byte LEN;
        public byte[] DATA;
    }

    public struct TPCANMsgFD
    {
        public uint ID;
        public TPCANMessageType MSGTYPE;
    }

    public struct TPCANTimestamp
    {
        public uint millis;
    }

    public static class PCANBasic
    {
        static bool adapter { get { return Environment.GetEnvironmentVariable("MELLEREN_PCAN") == "on"; } }
        static readonly HashSet<ushort> initialized = new HashSet<ushort>();
        static readonly Queue<TPCANMsg> received = new Queue<TPCANMsg>();
        static DateTime lastHeartbeat = DateTime.MinValue;
        static uint node { get { return Convert.ToUInt32(Environment.GetEnvironmentVariable("MELLEREN_PCAN_NODE") ?? "0x20", 16); } }
        static List<string> lines = new List<string>();
        static StringBuilder line = new StringBuilder();

        static bool Present(ushort handle)
        {
            return adapter && handle >= 0x51 && handle <= 0x58;
        }

        public static TPCANStatus Initialize(ushort handle, TPCANBaudrate baudrate)
        {
            if (!Present(handle))
                return TPCANStatus.PCAN_ERROR_ILLHW;
            lock (received)
                initialized.Add(handle);
            return TPCANStatus.PCAN_ERROR_OK;
        }

        public static TPCANStatus Uninitialize(ushort handle)
        {
            lock (received)
                return initialized.Remove(handle) ? TPCANStatus.PCAN_ERROR_OK : TPCANStatus.PCAN_ERROR_INITIALIZE;
        }

        public static TPCANStatus Reset(ushort handle)
        {
            lock (received)
            {
                if (!initialized.Contains(handle))
                    return TPCANStatus.PCAN_ERROR_INITIALIZE;
                received.Clear();
            }
            return TPCANStatus.PCAN_ERROR_OK;
        }

        public static TPCANStatus GetValue(ushort handle, TPCANParameter parameter, StringBuilder buffer, uint bufferLength)
        {
            if (!Present(handle))
                return TPCANStatus.PCAN_ERROR_ILLHW;
            buffer.Clear().Append("PCAN-USB stand-in");
            return TPCANStatus.PCAN_ERROR_OK;
        }

        public static TPCANStatus GetValue(ushort handle, TPCANParameter parameter, out uint value, uint bufferLength)
        {
            value = Present(handle) ? (uint)(handle - 0x51) : 0;
            return Present(handle) ? TPCANStatus.PCAN_ERROR_OK : TPCANStatus.PCAN_ERROR_ILLHW;
        }

        public static TPCANStatus Read(ushort handle, out TPCANMsg msg, out TPCANTimestamp timestamp)
        {
            timestamp = new TPCANTimestamp { millis = (uint)Environment.TickCount };
            msg = new TPCANMsg { DATA = new byte[8] };
            lock (received)
            {
                if (!initialized.Contains(handle))
                    return TPCANStatus.PCAN_ERROR_INITIALIZE;
                if (received.Count > 0)
                {
                    msg = received.Dequeue();
                    return TPCANStatus.PCAN_ERROR_OK;
                }
                // More often than MainScreen looks (every 333 ms), so that each look finds the node.
                if ((DateTime.Now - lastHeartbeat).TotalMilliseconds < 100)
                    return TPCANStatus.PCAN_ERROR_QRCVEMPTY;
                lastHeartbeat = DateTime.Now;
                msg = new TPCANMsg { ID = 0x700 + node, LEN = 1, DATA = new byte[8] { 5, 0, 0, 0, 0, 0, 0, 0 } };
                return TPCANStatus.PCAN_ERROR_OK;
            }
        }

        public static TPCANStatus Write(ushort handle, ref TPCANMsg msg)
        {
            lock (received)
            {
                if (!initialized.Contains(handle))
                    return TPCANStatus.PCAN_ERROR_INITIALIZE;
                if (msg.ID == (WTNetLoader.RequestId | (node << 8)))
                    NodeTakes(msg);
            }
            return TPCANStatus.PCAN_ERROR_OK;
        }

        /// <summary>
        /// The simulated node: 'P' starts a download, 'D' carries up to 7 bytes of a line, 'U'
        /// ends the line, 'X' ends the download and is answered with the line count and the
        /// check. 'R' (reset) is taken without an answer: the simulated node has nothing to restart.
        /// Answers go to WTNetLoader.ReplyId + node.
        /// </summary>
        static void NodeTakes(TPCANMsg msg)
        {
            byte[] reply = null;
            switch ((char)msg.DATA[0])
            {
                case 'P':
                    lines = new List<string>();
                    line.Clear();
                    reply = new byte[] { (byte)'P' };
                    break;
                case 'D':
                    line.Append(Encoding.ASCII.GetString(msg.DATA, 1, msg.LEN - 1));
                    break;
                case 'U':
                    lines.Add(line.ToString());
                    line.Clear();
                    reply = new byte[] { (byte)'U' };
                    break;
                case 'X':
                    string dir = Environment.GetEnvironmentVariable("MELLEREN_PCAN_DIR") ?? "pcan-node";
                    Directory.CreateDirectory(dir);
                    string file = Path.Combine(dir, string.Format("node{0:X2}.mot", node));
                    File.WriteAllLines(file, lines);
                    ushort crc = 0;
                    string window = Environment.GetEnvironmentVariable("MELLEREN_PCAN_CRC");
                    if (window != null)
                        crc = new Crc16(Crc16Mode.CcittKermit).ComputeChecksumFromFile_16Kermit(file,
                            Convert.ToUInt64(window.Split('-')[0], 16), Convert.ToUInt64(window.Split('-')[1], 16));
                    reply = new byte[7];
                    reply[0] = (byte)'X';
                    BitConverter.GetBytes(lines.Count).CopyTo(reply, 1);
                    BitConverter.GetBytes(crc).CopyTo(reply, 5);
                    break;
            }
            if (reply != null)
            {
                var answer = new TPCANMsg { ID = WTNetLoader.ReplyId | node, MSGTYPE = TPCANMessageType.PCAN_MESSAGE_EXTENDED, LEN = (byte)reply.Length, DATA = new byte[8] };
                reply.CopyTo(answer.DATA, 0);
                received.Enqueue(answer);
            }
        }
    }
}
