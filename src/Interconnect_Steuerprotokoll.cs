/*
 * Builds binary request frames for a device's file system, writes them to a SerialPort and checks
 * the seven-byte replies. Most frames open with start byte 0x8F, the frame type, a length, target
 * port 0x10, command group 0x02 and the command. The constructor fixes these values and the
 * payload for one request type. DownloadCommand then writes the frame, waits, reads the reply into
 * daten and calls CheckRcvData, which compares the reply's header fields with the request. A file
 * write streams 200-character blocks and then a closing byte-sum frame, all within one WRITE_FILE
 * call.
 */
using System;
using System.Linq;
using System.IO.Ports;
using System.IO;
using System.Text;
using System.Threading;

namespace MelleRen
{
    /// <summary>
    /// Command bytes of the file-system requests. The device answers each with the command plus
    /// one, so the values lie two apart.
    /// </summary>
    public enum Interconnect_Steuerprotokoll_REQUEST_TYPE : byte
    {
        ENTER_FS_MODE = 0x10,
        RELEASE_FS_MODE = 0x12,
        DELETE_FILE = 0x20,
        WRITE_FILE_START = 0x30,
        WRITE_FILE = 0x32,
        WRITE_FILE_END = 0x34
    }

    /// <summary>
    /// Second byte of a frame. Replies carry NONE (0x40), which CheckRcvData expects.
    /// </summary>
    public enum Interconnect_Steuerprotokoll_CRC_TYPE : byte
    {
        NONE = 0x40,
        BYTESUM8 = 0x41
    }

    public class Interconnect_Steuerprotokoll
    {
        /// <summary>
        /// First byte of every outgoing frame, and CheckRcvData expects 0x8F as the first reply
        /// byte.
        /// </summary>
        const byte start = 0x8F;
        Interconnect_Steuerprotokoll_CRC_TYPE type;
        /// <summary>
        /// Sent as the third header byte; WRITE_FILE frames compute their own length instead.
        /// </summary>
        int len;
        byte[] crc;
        /// <summary>
        /// Fourth header byte, and CheckRcvData expects the same value, 16, in the reply.
        /// </summary>
        const byte zielport = 0x10;
        byte befehlsgruppe;
        byte befehl;
        /// <summary>
        /// Holds the outgoing payload for DELETE_FILE and WRITE_FILE_START, and is then replaced by
        /// the buffer the reply is read into.
        /// </summary>
        byte[] daten;

        /// <summary>
        /// Selects both the frame layout in DownloadCommand and the reply check; a WRITE_FILE
        /// transfer switches it to WRITE_FILE_END.
        /// </summary>
        Interconnect_Steuerprotokoll_REQUEST_TYPE mode;
        string file;
        char[] allLinesFromFileAsASCII;
        #region crc_ccitt
        /// <summary>
        /// Table-driven CRC-16 with polynomial 0x1021, start value 0xFFFF and no final XOR,
        /// computed over the string's ASCII bytes. The 256-entry table is rebuilt on every call.
        /// </summary>
        private ushort Crc16Ccitt(string strInput)
        {
            

            byte[] bytes = Encoding.ASCII.GetBytes(strInput);
            ushort[] table = new ushort[256];

            ushort temp, a;
            ushort crc = 0xFFFF;
            for (int i = 0; i < table.Length; ++i)
            {
                temp = 0;
                // Each table entry is the CRC of one byte value placed in the high byte and
                // shifted through eight steps.
                a = (ushort)(i << 8);
                for (int j = 0; j < 8; ++j)
                {
                    if (((temp ^ a) & 0x8000) != 0)
                        temp = (ushort)((temp << 1) ^ 0x1021);
                    else
                        temp <<= 1;
                    a <<= 1;
                }
                table[i] = temp;
            }
            for (int i = 0; i < bytes.Length; ++i)
            {
                // Shifts the register left by one byte and XORs in the table entry for the old
                // high byte XOR the input byte; the cast keeps 16 bits.
                crc = (ushort)((crc << 8) ^ table[(crc >> 8) ^ (0xff & bytes[i])]);
            }
            return crc;
        }
        #endregion

        /// <summary>
        /// Plain sum of byte values, so {0x41, 0x42} gives 0x83. Enumerable.Sum over int uses
        /// checked arithmetic, so a total past int.MaxValue throws.
        /// </summary>
        static uint CalculateCrcByteSum(byte[] data)
        {
            return (UInt32)data.Select(x => (int)x).Sum();
        }


        /// <summary>
        /// WRITE_FILE_END has no case here; that mode is reached only from within a WRITE_FILE
        /// transfer.
        /// </summary>
        public Interconnect_Steuerprotokoll(Interconnect_Steuerprotokoll_REQUEST_TYPE m, string f = "")
        {
            #region parser
            this.file = f;
            this.mode = m;
            switch (mode)
            {
                case Interconnect_Steuerprotokoll_REQUEST_TYPE.ENTER_FS_MODE:
                case Interconnect_Steuerprotokoll_REQUEST_TYPE.RELEASE_FS_MODE:
                    befehlsgruppe = 0x02;
                    befehl = (byte)mode;
                    type = Interconnect_Steuerprotokoll_CRC_TYPE.NONE;

                    // ENTER and RELEASE carry no payload, so daten here is only the 100-byte
                    // buffer the reply is read into.
                    len = 2;
                    daten = new byte[100];
                    break;
                case Interconnect_Steuerprotokoll_REQUEST_TYPE.DELETE_FILE:
                    befehlsgruppe = 0x02;
                    befehl = (byte)mode;
                    type = Interconnect_Steuerprotokoll_CRC_TYPE.NONE;
                    daten = System.Text.Encoding.ASCII.GetBytes(f);
                    // For example, "a.txt" gives 5 payload bytes and len 9.
                    len = daten.Length + 4;
                    break;
                case Interconnect_Steuerprotokoll_REQUEST_TYPE.WRITE_FILE:
                    befehlsgruppe = 0x02;
                    befehl = (byte)mode;
                    type = Interconnect_Steuerprotokoll_CRC_TYPE.NONE;
                    // WRITE_FILE leaves len and daten unset, because DownloadCommand sets each
                    // block's length and payload itself.
                    break;
                case Interconnect_Steuerprotokoll_REQUEST_TYPE.WRITE_FILE_START:
                    befehlsgruppe = 0x02;
                    befehl = (byte)mode;
                    type = Interconnect_Steuerprotokoll_CRC_TYPE.NONE;
                    // Only the bare file name goes into the payload, while file keeps the full
                    // path so DownloadCommand can read the contents.
                    daten = System.Text.Encoding.ASCII.GetBytes(Path.GetFileName(f));
                    // For example, "a.txt" gives len 14.
                    len = daten.Length + 4 + 5;
                    break;
            }
            #endregion parser
        }

        /// <summary>
        /// Writes the frame for the current mode and returns whether the device's reply matched.
        /// </summary>
        public Boolean DownloadCommand(SerialPort port)
        {
            bool ret = false;
            #region send_command

            try
            {


                switch (mode)
                {
                    case Interconnect_Steuerprotokoll_REQUEST_TYPE.ENTER_FS_MODE:
                    case Interconnect_Steuerprotokoll_REQUEST_TYPE.RELEASE_FS_MODE:

                        // Stale input is dropped first so the reply read afterwards belongs to
                        // this request.
                        port.DiscardInBuffer();


                        byte[] sendbytes = new byte[] {
                            Interconnect_Steuerprotokoll.start,
                            (byte)this.type,
                            (byte)this.len,
                            Interconnect_Steuerprotokoll.zielport,
                            befehlsgruppe,
                            befehl
                        };
                        port.Write(sendbytes, 0, sendbytes.Length);


                        //Receive data
                        Thread.Sleep(100);
                        // Read returns the bytes that have arrived, up to 7, and throws
                        // TimeoutException once the port's ReadTimeout passes with nothing
                        // received; the catch then leaves ret false.
                        port.Read(daten, 0, 7);
                        ret = CheckRcvData();
                        break;


                    case Interconnect_Steuerprotokoll_REQUEST_TYPE.DELETE_FILE:

                        port.DiscardInBuffer();


                        sendbytes = new byte[] {
                            Interconnect_Steuerprotokoll.start,
                            (byte)this.type,
                            (byte)this.len,
                            Interconnect_Steuerprotokoll.zielport,
                            befehlsgruppe,
                            befehl
                        };
                        port.Write(sendbytes, 0, sendbytes.Length);

                        // The count covers the name plus the trailing zero byte, so "a.txt" gives
                        // 6 and 13 bytes are sent in total.
                        byte cnt = (byte)(daten.Length + 1);
                        port.Write(new byte[] { (byte)( cnt) }, 0, 1);
                        port.Write(this.daten, 0, daten.Length);

                        port.Write(new byte[] { 0 }, 0, 1); // Null byte for transmit
                        

                        //Receive data
                        Thread.Sleep(100);
                        // A fresh buffer is needed because daten still holds the outgoing name.
                        daten = new byte[100];
                        port.Read(daten, 0, 7);
                        
                        ret = CheckRcvData();
                        break;


                    case Interconnect_Steuerprotokoll_REQUEST_TYPE.WRITE_FILE_START:
                        // The text is read only so its characters can be counted for the size
                        // field.
                        allLinesFromFileAsASCII = System.IO.File.ReadAllText(file, Encoding.ASCII).ToCharArray();

                        port.DiscardInBuffer();


                        sendbytes = new byte[] {
                            Interconnect_Steuerprotokoll.start,
                            (byte)this.type,
                            (byte)this.len,
                            Interconnect_Steuerprotokoll.zielport,
                            befehlsgruppe,
                            befehl
                        };
                        port.Write(sendbytes, 0, sendbytes.Length);


                        int filesize = allLinesFromFileAsASCII.Count();
                        // The size goes out as four bytes, least significant first, so 1000
                        // (0x3E8) is sent as E8 03 00 00.
                        port.Write(new byte[] { Convert.ToByte(filesize & 0xFF) }, 0, 1);
                        filesize >>= 8;
                        port.Write(new byte[] { Convert.ToByte(filesize & 0xFF) }, 0, 1);
                        filesize >>= 8;
                        port.Write(new byte[] { Convert.ToByte(filesize & 0xFF) }, 0, 1);
                        filesize >>= 8;
                        port.Write(new byte[] { Convert.ToByte(filesize & 0xFF) }, 0, 1);

                        // BYTESUM8 is sent here as a payload byte, followed by the name length
                        // plus one for the trailing zero.
                        sendbytes = new byte[] { (byte)Interconnect_Steuerprotokoll_CRC_TYPE.BYTESUM8, (byte)(daten.Length + 1) };
                        port.Write(sendbytes, 0, sendbytes.Length);

                        port.Write(this.daten, 0, daten.Length);

                        port.Write(new byte[] { 0 }, 0, 1); // Null byte for transmit


                        //Receive data
                        Thread.Sleep(100);
                        daten = new byte[100];
                        port.Read(daten, 0, 7);
                        
                        ret = CheckRcvData();
                        break;


                    case Interconnect_Steuerprotokoll_REQUEST_TYPE.WRITE_FILE:
                        allLinesFromFileAsASCII = System.IO.File.ReadAllText(file, Encoding.ASCII).ToCharArray();
                        // The sum over the whole text is computed up front and sent later in the
                        // closing frame.
                        UInt32 crc_sum = Interconnect_Steuerprotokoll.CalculateCrcByteSum(Encoding.ASCII.GetBytes(allLinesFromFileAsASCII));

                        
                        
                        
                        port.DiscardInBuffer();

                        
                        int bytecount = allLinesFromFileAsASCII.Count();
                        ret = true;
                        const int BLOCKSIZE = 200;
                        int zaehler=0;
                        int data_len=0;
                        int arraypos=0;
                        // Blocks hold at most 200 characters, so a 450-character file goes out as
                        // 200, 200 and 50 with counters 0, 1 and 2. The loop stops at the first
                        // reply that CheckRcvData rejects.
                        while (bytecount > 0 && ret)
                        {
                            if (bytecount >= BLOCKSIZE)
                                data_len = BLOCKSIZE;
                            else
                                data_len = bytecount;


                            // In the block header the length is the data length plus 7, and the
                            // seventh byte is the block counter, cast to byte so it wraps after
                            // 255.
                            sendbytes = new byte[] {
                            Interconnect_Steuerprotokoll.start,
                            (byte)this.type,
                            (byte)(data_len+7),
                            Interconnect_Steuerprotokoll.zielport,
                            befehlsgruppe,
                            befehl,
                            (byte)zaehler
                                };
                            port.Write(sendbytes, 0, sendbytes.Length);

                            daten = Encoding.ASCII.GetBytes(allLinesFromFileAsASCII, arraypos, data_len);
                            // Position and remaining count are updated before data_len is shifted
                            // below, since the shifting leaves it zero.
                            arraypos += data_len;
                            bytecount -= data_len;


                            // The block length follows as four little-endian bytes, so 200 is sent
                            // as C8 00 00 00.
                            port.Write(new byte[] { Convert.ToByte(data_len & 0xFF) }, 0, 1);
                            data_len >>= 8;
                            port.Write(new byte[] { Convert.ToByte(data_len & 0xFF) }, 0, 1);
                            data_len >>= 8;
                            port.Write(new byte[] { Convert.ToByte(data_len & 0xFF) }, 0, 1);
                            data_len >>= 8;
                            port.Write(new byte[] { Convert.ToByte(data_len & 0xFF) }, 0, 1);

                            zaehler += 1;
                            port.Write(daten, 0, daten.Length);

                            //Receive data
                            Thread.Sleep(100);
                            daten = new byte[100];
                            port.Read(daten, 0, 7);
                            ret = CheckRcvData();
                        }
                        


                        // Mode and command switch to WRITE_FILE_END so that CheckRcvData expects
                        // 0x35 in the reply. The object stays in this mode, and DownloadCommand
                        // has no case for it.
                        mode = Interconnect_Steuerprotokoll_REQUEST_TYPE.WRITE_FILE_END;
                        befehl = (byte)mode;
                        
                        

                        // After the 450-character example this frame carries counter 3. For an
                        // empty file the loop is skipped, ret stays true, and the frame carries
                        // counter 0 and sum 0.
                        sendbytes = new byte[] {
                            Interconnect_Steuerprotokoll.start,
                            (byte)this.type,
                            (byte)(7),//LEN
                            Interconnect_Steuerprotokoll.zielport,
                            befehlsgruppe,
                            (byte)mode,
                            (byte)zaehler
                                };
                        port.Write(sendbytes, 0, sendbytes.Length);

                        // The byte sum goes out least significant byte first, so 0x83 is sent as
                        // 83 00 00 00.
                        port.Write(new byte[] { Convert.ToByte(crc_sum & 0xFF) }, 0, 1);
                        crc_sum >>= 8;
                        port.Write(new byte[] { Convert.ToByte(crc_sum & 0xFF) }, 0, 1);
                        crc_sum >>= 8;
                        port.Write(new byte[] { Convert.ToByte(crc_sum & 0xFF) }, 0, 1);
                        crc_sum >>= 8;
                        port.Write(new byte[] { Convert.ToByte(crc_sum & 0xFF) }, 0, 1);

                       
                        

                        //Receive data
                        Thread.Sleep(1000);
                        // This reply is read after one second instead of the 100 ms used for the
                        // other requests.
                        daten = new byte[100];
                        port.Read(daten, 0, 7);
                        // A block the device refused keeps the whole write failed.
                        ret &= CheckRcvData();
                        break;

                }
            }
            catch
            {

            }
            #endregion send_command
            // Exceptions from the file or the port are swallowed above, so callers see only this
            // flag.
            return ret;
        }


        /// <summary>
        /// Every mode is checked the same way: start byte 0x8F, frame type NONE, target port 16,
        /// the request's command group, command plus one and a zero seventh byte. The length byte
        /// daten[2] is not compared. A null daten throws inside the try and yields false, and so
        /// does any mode outside the listed cases.
        /// </summary>
        public Boolean CheckRcvData()
        {
            #region receive_command
            bool ret = false;
            try
            {
                switch (mode)
                {
                    case Interconnect_Steuerprotokoll_REQUEST_TYPE.ENTER_FS_MODE:
                    case Interconnect_Steuerprotokoll_REQUEST_TYPE.RELEASE_FS_MODE:
                    case Interconnect_Steuerprotokoll_REQUEST_TYPE.DELETE_FILE:
                    case Interconnect_Steuerprotokoll_REQUEST_TYPE.WRITE_FILE_START:
                    case Interconnect_Steuerprotokoll_REQUEST_TYPE.WRITE_FILE:
                    case Interconnect_Steuerprotokoll_REQUEST_TYPE.WRITE_FILE_END:

                        if (daten[0] == 0x8F && daten[1] == 0x40 && daten[3] == 16 &&
                            daten[4] == befehlsgruppe && daten[5] == (befehl + 0x01) && daten[6] == 0x00)
                        {
                            ret = true;
                        }

                        break;

                }
            }
            catch
            {

            }
            #endregion receive_command
            return ret;

        }
    }



}
