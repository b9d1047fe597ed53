/*
 * Writes a byte image taken from an S-record file into a target CPU over a serial bootloader and
 * reports progress and errors through a BackgroundWorker. FlashFile reads the image range, reopens
 * the port at 9600 baud, can reset the CPU through DTR/RTS, and then runs one of two protocols:
 * its own sequence for any device code other than 2, or Flash_rxV2 for code 2. SendCommand frames
 * the first protocol and SendCommandV2 the second, and both methods work on the port and worker
 * that the constructor stores in static fields. Each step runs only while errAddr is still false,
 * and the returned string is the success text or the message of the last failure.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.IO.Ports;
using System.Threading;

namespace MelleRen
{
    /// <summary>
    /// Each instance flashes one file range; FlashFile is the entry point and closes the port
    /// before returning.
    /// </summary>
    public class DownLoaderBootloader
    {
        private String File;
        /// <summary>
        /// Target address of the first image byte; every packet address is ulStart plus an offset
        /// into data.
        /// </summary>
        private UInt64 ulStart;
        /// <summary>
        /// Number of image bytes to program, and the upper bound of every write and verify loop.
        /// </summary>
        private UInt64 ulSize;
        /// <summary>
        /// Selects the protocol (2 means Flash_rxV2) and is also sent as four little-endian bytes
        /// in the 0x10 command.
        /// </summary>
        private UInt64 deviceCode;
        private readSRecFile SRecFileHandler;
        /// <summary>
        /// Image bytes for [ulStart, ulStart + ulSize), indexed from 0 by the offset loops.
        /// </summary>
        private Byte[] data;
        /// <summary>
        /// This field and the three below are static, so every instance shares them, and
        /// constructing another instance replaces them for all instances.
        /// </summary>
        private static SerialPort _serialPort;
        private static BackgroundWorker _bgW_Flashing;
        /// <summary>
        /// Rate in bit/s to switch to after the setup handshake; the port always starts at 9600.
        /// </summary>
        private static int baudrate;
        /// <summary>
        /// Its ResetCPU flag controls the DTR/RTS reset pulses and its validateFlash flag controls
        /// the read-back pass.
        /// </summary>
        private static DownloadFileInfoClass downloadMode;

        public DownLoaderBootloader(string strFile, ulong start, ulong Size, ulong dCode, int desiredBaudrate, SerialPort comPort, BackgroundWorker worker, DownloadFileInfoClass flashMode)
        {
            File = strFile;
            ulStart = start;
            ulSize = Size;

            // Only opens the reader here; the bytes are read when FlashFile runs.
            SRecFileHandler = new readSRecFile(File);
            _serialPort = comPort;
            _bgW_Flashing = worker;
            deviceCode = dCode;
            baudrate = desiredBaudrate;
            downloadMode = flashMode;
        }


        public string FlashFile()
        {
            bool errAddr = false;
            string retString = strings.FILE_SUCCESSFULLY_PROGRAMMED;
            // The whole range is read up front, so the loops below index data by offset only.
            data = SRecFileHandler.readfile(ulStart, ulSize, false);

            // Closing first lets the port be reopened with new settings even if it is already
            // open; a close failure is ignored.
            try
            {
                _serialPort.Close();
            }
            catch { }

            // The 100 ms timeout keeps each handshake ReadByte short, so the 9-try connect loop
            // stays quick when no CPU answers.
            _serialPort.ReadTimeout = 100;
            _serialPort.BaudRate = 9600;
            _serialPort.Open();

            _serialPort.DiscardInBuffer();
            _serialPort.DiscardOutBuffer();

            // Reset pulse: DTR is raised, RTS is pulsed for 20 ms, and DTR is dropped 300 ms
            // later, so the CPU restarts while DTR is still held.
            if (downloadMode.ResetCPU)
            {
                _bgW_Flashing.ReportProgress(0, strings.RESET_CPU);
                Thread.Sleep(500);
                _serialPort.DtrEnable = true;
                Thread.Sleep(100);
                _serialPort.RtsEnable = true;
                Thread.Sleep(20);
                _serialPort.RtsEnable = false;
                Thread.Sleep(300);
                _serialPort.DtrEnable = false;
            }

            // Device code 2 uses the framed protocol in Flash_rxV2; every other code uses the
            // sequence below.
            if (deviceCode != 2)
            {
                _bgW_Flashing.ReportProgress(0, strings.CONNECT_WITH_CPU);
                // Because of the pre-decrement, the loop makes at most 9 attempts; a break leaves
                // n at 1 or more, and only running out of attempts leaves n at 0.
                int n = 10;
                Byte[] snd = new Byte[100];
                Byte[] rec = new Byte[100];

                snd[0] = 0x00;
                while (--n > 0)
                {
                    // Each attempt sends 0x00 and expects 0x00 back, then sends 0x55 and expects
                    // 0xE6; a read timeout is swallowed and the next attempt starts.
                    _serialPort.Write(snd, 0, 1);

                    try
                    {
                        if (_serialPort.ReadByte() == 0x00)
                        {
                            snd[0] = 0x55;
                            _serialPort.Write(snd, 0, 1);
                            int retVal = _serialPort.ReadByte();
                            if (retVal == 0xE6)
                                break;
                        }
                    }
                    catch { }
                }

                if (n == 0)
                {
                    errAddr = true;
                    retString = strings.NO_CPU_IN_BOOTLOADER_MODE_FOUND;
                    _bgW_Flashing.ReportProgress(0, retString);
                }

                // Block size of the write and verify loops, taken from the reply to 0x27.
                int SendReceiveMsgLength = 0;

                if (!errAddr)
                {
                    snd[0] = 0x27;
                    rec = SendCommand(snd, 1, 5, 0);
                    // Bytes 2 and 3 of the reply form a big-endian length, e.g. 0x01, 0x00 gives
                    // 256; if the read timed out, rec keeps its 0xFF fill and the check below
                    // fails.
                    SendReceiveMsgLength = (rec[2] << 8) + rec[3];
                    if (rec[0] != 0x37)
                    {
                        errAddr = true;
                        retString = strings.BOOTLOADER_FLASH_ERROR1;
                        _bgW_Flashing.ReportProgress(0, retString);
                    }
                }

                if (!errAddr)
                {
                    // Command 0x10 with length byte 4 and the device code in little-endian order,
                    // e.g. 0x00012345 is sent as 0x45, 0x23, 0x01, 0x00.
                    snd[0] = 0x10;
                    snd[1] = 0x04;
                    snd[2] = (Byte)(deviceCode & 0xFF);
                    snd[3] = (Byte)((deviceCode >> 8) & 0xFF);
                    snd[4] = (Byte)((deviceCode >> 16) & 0xFF);
                    snd[5] = (Byte)((deviceCode >> 24) & 0xFF);
                    // SendCommand overwrites snd[0] with the checksum, so every step sets snd[0]
                    // again before it sends.
                    rec = SendCommand(snd, 6, 1, 0);
                    if (rec[0] != 0x06)
                    {
                        errAddr = true;
                        retString = strings.BOOTLOADER_FLASH_ERROR2;
                        _bgW_Flashing.ReportProgress(0, retString);
                    }
                }

                if (!errAddr)
                {
                    snd[0] = 0x11;
                    snd[1] = 0x01;
                    snd[2] = 0x00;
                    rec = SendCommand(snd, 3, 1, 0);
                    if (rec[0] != 0x06)
                    {
                        errAddr = true;
                        retString = strings.BOOTLOADER_FLASH_ERROR3;
                        _bgW_Flashing.ReportProgress(0, retString);
                    }
                }
                if (!errAddr)
                {
                    // Rate command; the rate is sent in units of 100 bit/s, big-endian, e.g.
                    // 115200 / 100 = 1152 = 0x0480 gives 0x04, 0x80.
                    snd[0] = 0x3F;
                    snd[1] = 0x07;
                    snd[2] = (Byte)(((baudrate / 100) >> 8) & 0xFF);
                    snd[3] = (Byte)((baudrate / 100) & 0xFF);
                    snd[4] = 0x04;
                    snd[5] = 0xB0;
                    snd[6] = 0x02;
                    snd[7] = 0x04;
                    snd[8] = 0x04;
                    rec = SendCommand(snd, 9, 1, 0);
                    if (rec[0] != 0x06)
                    {
                        errAddr = true;
                        retString = strings.BOOTLOADER_FLASH_ERROR4;
                        _bgW_Flashing.ReportProgress(0, retString);
                    }
                    else
                    {
                        // After the rate is acknowledged, the port is reopened at the new rate and
                        // a 0x06 must come back at that rate before the next step.
                        _serialPort.Close();
                        _serialPort.BaudRate = baudrate;
                        Thread.Sleep(50);
                        _serialPort.Open();
                        snd[0] = 0x06;
                        rec = SendCommand(snd, 1, 1, 0);
                        if (rec[0] != 0x06)
                        {
                            errAddr = true;
                            retString = strings.BOOTLOADER_FLASH_ERROR5;
                            _bgW_Flashing.ReportProgress(0, retString);
                        }
                    }
                }
                if (!errAddr)
                {
                    // Starts as failed and is cleared only when all three replies (0x40, 0x4F and
                    // 0x43) match.
                    errAddr = true;
                    // Raised to 3 s and left there for all later reads; the 0x40 reply is also
                    // read only after a 1000 ms wait.
                    _serialPort.ReadTimeout = 3000;
                    snd[0] = 0x40;
                    rec = SendCommand(snd, 1, 1, 1000);
                    // The 0x40 step accepts either 0x26 or 0x06; the 0x4F step is judged by byte 2
                    // of its five-byte reply.
                    if ((rec[0] == 0x26) || (rec[0] == 0x06))
                    {
                        snd[0] = 0x4F;
                        rec = SendCommand(snd, 1, 5, 0);
                        if (rec[2] == 0x3F)
                        {
                            snd[0] = 0x43;
                            rec = SendCommand(snd, 1, 1, 0);
                            if (rec[0] == 0x06)
                            {
                                errAddr = false;
                            }
                        }
                    }
                    if (errAddr)
                    {
                        retString = strings.BOOTLOADER_FLASH_ERROR6;
                        _bgW_Flashing.ReportProgress(0, retString);
                    }
                }
                if (!errAddr)
                {
                    UInt64 ulCurStart = 0;
                    Int16 i;
                    // Write packet: 0x50, a four-byte big-endian address, then one block of data.
                    // For example, ulStart 0x1000 at offset 0x200 gives the address bytes 00 00 12
                    // 00.
                    Byte[] snd80 = new Byte[SendReceiveMsgLength + 5];
                    bool notErased;

                    while (ulCurStart < ulSize)
                    {
                        notErased = false;
                        snd80[0] = 0x50;
                        snd80[1] = (byte)((((ulCurStart + ulStart) >> 24) & 0xFF));
                        snd80[2] = (byte)((((ulCurStart + ulStart) >> 16) & 0xFF));
                        snd80[3] = (byte)((((ulCurStart + ulStart) >> 8) & 0xFF));
                        snd80[4] = (byte)((((ulCurStart + ulStart))) & 0xFF);
                        // Copies one block and advances ulCurStart as it goes, so the offset
                        // already points at the next block when the packet is sent.
                        for (i = 0; i < SendReceiveMsgLength; i++)
                        {
                            if (data[ulCurStart] != 0xFF)
                            {
                                notErased = true;
                            }
                            snd80[i + 5] = data[ulCurStart++];
                        }
                        // A block that is all 0xFF is not sent, because erased memory already
                        // reads that way; only a 1 ms pause and the progress report happen for it.
                        if (notErased)
                        {
                            _serialPort.DiscardInBuffer();
                            rec = SendCommand(snd80, SendReceiveMsgLength + 5, 1, 0);
                            if (rec[0] != 0x06)
                            {
                                errAddr = true;
                                retString = strings.BOOTLOADER_FLASH_ERROR7;
                                _bgW_Flashing.ReportProgress(0, retString);
                                break;
                            }
                        }
                        else
                        {
                            Thread.Sleep(1);
                        }


                        // Progress is the share of offsets done, e.g. 512 of 2048 bytes reports
                        // 25.
                        Double percentage = (((Double)ulCurStart) / ((Double)ulSize));
                        percentage *= 100;

                        _bgW_Flashing.ReportProgress((int)percentage, strings.MEMORY_PROGRAMMING);
                    }

                    // After the blocks, a packet whose address is 0xFFFFFFFF and which carries no
                    // data is sent, even when the loop stopped on an error.
                    snd80[0] = 0x50;
                    snd80[1] = 0xFF;
                    snd80[2] = 0xFF;
                    snd80[3] = 0xFF;
                    snd80[4] = 0xFF;
                    rec = SendCommand(snd80, 5, 1, 0);
                    // The result is checked only if no earlier step failed, so an earlier error
                    // message is kept.
                    if (!errAddr && rec[0] != 0x06)
                    {
                        errAddr = true;
                        retString = strings.BOOTLOADER_FLASH_ERROR8;
                        _bgW_Flashing.ReportProgress(0, retString);
                    }
                }


                // Read-back pass over the same blocks, limited to blocks that were not all 0xFF.
                if(!errAddr && downloadMode.validateFlash)
                {
                    UInt64 ulCurStart = 0;
                    Int16 i;
                    Byte[] snd80 = new Byte[SendReceiveMsgLength + 6];
                    bool notErased;

                    while (ulCurStart < ulSize)
                    {
                        notErased = false;
                        for (i = 0; i < SendReceiveMsgLength; i++)
                        {
                            snd80[0] = 0x00;
                            if (data[(ulCurStart + (UInt64)i)] != 0xFF)
                            {
                                notErased = true;
                            }
                        }

                        if (notErased)
                        {
                            Byte[] dummyData = new Byte[1];
                            int noRetrys = 5;
                            // Each block gets up to 5 attempts; a mismatch uses up one attempt and
                            // clears errAddr so that the next attempt starts clean.
                            while (noRetrys > 0)
                            {
                                dummyData[0] = 0x4F;
                                // Read command 0x52: length 0x09, 0x01, a four-byte big-endian
                                // address, two zero bytes, and the block length as two big-endian
                                // bytes.
                                snd[0] = 0x52;
                                snd[1] = 0x09;
                                snd[2] = 0x01;
                                snd[3] = (byte)((((ulCurStart + ulStart) >> 24) & 0xFF));
                                snd[4] = (byte)((((ulCurStart + ulStart) >> 16) & 0xFF));
                                snd[5] = (byte)((((ulCurStart + ulStart) >> 8) & 0xFF));
                                snd[6] = (byte)((((ulCurStart + ulStart))) & 0xFF);
                                snd[7] = 0x00;
                                snd[8] = 0x00;
                                snd[9] = (byte)((SendReceiveMsgLength >> 8) & 0xFF);
                                snd[10] = (byte)((SendReceiveMsgLength & 0xFF));
                                _serialPort.DiscardInBuffer();
                                // A one-byte 0x4F command is sent first and its five-byte reply is
                                // thrown away before the read request.
                                rec = SendCommand(dummyData, 1, 5, 0);
                                _serialPort.DiscardInBuffer();
                                // The reply has a five-byte header followed by the block, so
                                // returned byte i + 5 is compared with image byte ulCurStart + i.
                                snd80 = SendCommand(snd, 11, SendReceiveMsgLength + 6, 0);
                                for (i = 0; i < SendReceiveMsgLength; i++)
                                {
                                    if (snd80[i + 5] != data[ulCurStart + (UInt64)i])
                                    {
                                        errAddr = true;
                                        retString = strings.VERIFY_MEMORY;
                                        break;
                                    }
                                }
                                if (!errAddr)
                                {
                                    break;
                                }
                                else
                                {
                                    noRetrys--;
                                    errAddr = false;
                                }
                            }
                            // After 5 failed attempts the pass ends with errAddr set and retString
                            // left at VERIFY_MEMORY.
                            if (noRetrys <= 0)
                            {
                                errAddr = true;
                                ulCurStart = ulSize;
                                break;
                            }
                        }
                        else
                        {
                            Thread.Sleep(3);
                        }

                        // Unlike the write loop, this loop leaves ulCurStart unchanged inside, so
                        // it advances by one block here.
                        ulCurStart += (UInt64)SendReceiveMsgLength;
                        Double Percentage = (((Double)ulCurStart) / ((Double)ulSize));
                        Percentage *= 100;

                        _bgW_Flashing.ReportProgress((int)Percentage, strings.VERIFY_MEMORY);
                    }
                }

                // Release sequence: RTS is raised and DTR dropped, and RTS is released 10 ms
                // later.
                if(!errAddr && downloadMode.ResetCPU)
                {
                    _bgW_Flashing.ReportProgress(0, strings.RESET_CPU);
                    Thread.Sleep(500);
                    _serialPort.RtsEnable = true;
                    _serialPort.DtrEnable = false;
                    Thread.Sleep(10);
                    _serialPort.RtsEnable = false;
                }
            }
            else
            {
                retString = Flash_rxV2();
            }
            // The port is closed on every path that returns from here, including both protocols
            // and all failures.
            _serialPort.Close();
            return retString;
        }


        /// <summary>
        /// Second protocol. It requests every step with start byte 0x01 and reads data back with
        /// start byte 0x81, and it judges each reply by byte 3, which must repeat the command code.
        /// It uses a fixed block size of 0x400 bytes.
        /// </summary>
        private string Flash_rxV2()
        {
            bool errAddr = false;
            string retString = strings.FILE_SUCCESSFULLY_PROGRAMMED;
            
            _bgW_Flashing.ReportProgress(0, strings.CONNECT_WITH_CPU);
            int n = 10;
            Byte[] snd = new Byte[100];
            Byte[] rec = new Byte[100];

            // The handshake sends three 0x00 bytes, then 0x55, and expects 0xC2; it uses the same
            // 9-attempt count as FlashFile.
            snd[0] = 0x00;
            snd[1] = 0x00;
            snd[2] = 0x00;
            while (--n > 0)
            {
                _serialPort.Write(snd, 0, 3);

                try
                {
                    if (_serialPort.ReadByte() == 0x00)
                    {
                        snd[0] = 0x55;
                        _serialPort.Write(snd, 0, 1);
                        int retVal = _serialPort.ReadByte();
                        if (retVal == 0xC2)
                            break;
                    }
                }
                catch { }
            }

            if (n == 0)
            {
                errAddr = true;
                retString = strings.NO_CPU_IN_BOOTLOADER_MODE_FOUND;
                _bgW_Flashing.ReportProgress(0, retString);
            }

            UInt64 SendReceiveMsgLength = 0x400;

            if (!errAddr)
            {
                // For each query, the code first sends a one-byte request with start 0x01 and then
                // sends a 0x81 frame with the same code to read the data reply; both replies must
                // repeat the code in byte 3.
                snd[0] = 0x01;
                snd[3] = 0x38;
                rec = SendCommandV2(snd, 1, 6, 0);

                if (rec[3] != 0x38)
                {
                    errAddr = true;
                    retString = strings.BOOTLOADER_FLASH_ERROR1;
                    _bgW_Flashing.ReportProgress(0, retString);
                }

                // SendCommandV2 writes the checksum and 0x03 into the buffer after the payload, so
                // the buffer is cleared before a new frame is built to avoid stale bytes.
                Array.Clear(snd, 0, snd.Length);
                snd[0] = 0x81;
                snd[3] = 0x38;
                rec = SendCommandV2(snd, 1, 25, 0);

                if (rec[3] != 0x38)
                {
                    errAddr = true;
                    retString = strings.BOOTLOADER_FLASH_ERROR1;
                    _bgW_Flashing.ReportProgress(0, retString);
                }
            }
            if(!errAddr)
            {
                // The payload is the code 0x36 and one argument byte, so lengthWrite is 2.
                snd[0] = 0x01;
                snd[3] = 0x36;
                snd[4] = 0x01;
                rec = SendCommandV2(snd, 2, 6, 0);

                if (rec[3] != 0x36)
                {
                    errAddr = true;
                    retString = strings.BOOTLOADER_FLASH_ERROR2;
                    _bgW_Flashing.ReportProgress(0, retString);
                }
            }
            if (!errAddr)
            {
                Array.Clear(snd, 0, snd.Length);
                snd[0] = 0x01;
                snd[3] = 0x32;
                snd[5] = 0xB7;
                snd[6] = 0x1B;
                snd[8] = 0x07;
                snd[9] = 0x27;
                snd[10] = 0x0E;
                rec = SendCommandV2(snd, 9, 6, 0);

                if (rec[3] != 0x32)
                {
                    errAddr = true;
                    retString = strings.BOOTLOADER_FLASH_ERROR3;
                    _bgW_Flashing.ReportProgress(0, retString);
                }

                Array.Clear(snd, 0, snd.Length);
                snd[0] = 0x81;
                snd[3] = 0x32;
                rec = SendCommandV2(snd, 1, 9, 0);
                if (rec[3] != 0x32)
                {
                    errAddr = true;
                    retString = strings.BOOTLOADER_FLASH_ERROR3;
                    _bgW_Flashing.ReportProgress(0, retString);
                }
            }
            if (!errAddr)
            {
                Array.Clear(snd, 0, snd.Length);
                snd[0] = 0x01;
                snd[3] = 0x34;
                // The rate is sent as the full value in four big-endian bytes, e.g. 115200 =
                // 0x0001C200 gives 00 01 C2 00.
                snd[4] = (Byte)(baudrate >> 24);
                snd[5] = (Byte)(baudrate >> 16);
                snd[6] = (Byte)(baudrate >> 8);
                snd[7] = (Byte)(baudrate);
                rec = SendCommandV2(snd, 5, 6, 0);
                if (rec[3] != 0x34)
                {
                    errAddr = true;
                    retString = strings.BOOTLOADER_FLASH_ERROR4;
                    _bgW_Flashing.ReportProgress(0, retString);
                }
                else
                {
                    // After the rate is acknowledged, the port is reopened at the new rate and
                    // command 0x00 must be repeated back.
                    _serialPort.Close();
                    _serialPort.BaudRate = baudrate;
                    Thread.Sleep(50);
                    _serialPort.Open();
                    Array.Clear(snd, 0, snd.Length);
                    snd[0] = 0x01;
                    snd[3] = 0x00;
                    rec = SendCommandV2(snd, 1, 6, 10);
                    if (rec[3] != 0x00)
                    {
                        errAddr = true;
                        retString = strings.BOOTLOADER_FLASH_ERROR5;
                        _bgW_Flashing.ReportProgress(0, retString);
                    }
                }
            }
            // Inside this block a failed step does not stop the later steps; each failure sets
            // errAddr and the ERROR6 message.
            if (!errAddr)
            {
                Array.Clear(snd, 0, snd.Length);
                snd[0] = 0x01;
                snd[3] = 0x2C;
                rec = SendCommandV2(snd, 1, 6, 10);
                if (rec[3] != 0x2C)
                {
                    errAddr = true;
                    retString = strings.BOOTLOADER_FLASH_ERROR6;
                    _bgW_Flashing.ReportProgress(0, retString);
                }

                snd[0] = 0x81;
                snd[3] = 0x2C;
                rec = SendCommandV2(snd, 1, 7, 10);
                if (rec[3] != 0x2C || rec[4] != 0x00)
                {
                    errAddr = true;
                    retString = strings.BOOTLOADER_FLASH_ERROR6;
                    _bgW_Flashing.ReportProgress(0, retString);
                }

                // The payload is the code 0x30 followed by 16 bytes of 0xFF, 17 bytes in total
                // (0x11).
                snd[0] = 0x01;
                snd[3] = 0x30;
                for (int i = 0; i < 0x10; i++)
                {
                    snd[i + 4] = 0xFF;
                }
                rec = SendCommandV2(snd, 0x11, 6, 10);
                if (rec[3] != 0x30)
                {
                    errAddr = true;
                    retString = strings.BOOTLOADER_FLASH_ERROR6;
                    _bgW_Flashing.ReportProgress(0, retString);
                }


                Array.Clear(snd, 0, snd.Length);
                snd[0] = 0x01;
                snd[3] = 0x53;
                rec = SendCommandV2(snd, 1, 6, 0);
                if (rec[3] != 0x53)
                {
                    errAddr = true;
                    retString = strings.BOOTLOADER_FLASH_ERROR6;
                    _bgW_Flashing.ReportProgress(0, retString);
                }

                snd[0] = 0x81;
                snd[3] = 0x53;
                rec = SendCommandV2(snd, 1, 7, 0);
                if (rec[3] != 0x53)
                {
                    errAddr = true;
                    retString = strings.BOOTLOADER_FLASH_ERROR6;
                    _bgW_Flashing.ReportProgress(0, retString);
                }

                // Indexes 0 to 4 are each requested with 0x54 and then read with a 0x81 frame
                // whose length is rec.Length, i.e. up to 100 bytes or until a read times out.
                for(int i = 0; i < 5; i++)
                {
                    snd[0] = 0x01;
                    snd[3] = 0x54;
                    snd[4] = (Byte)i;
                    rec = SendCommandV2(snd, 2, 6, 0);
                    if (rec[3] != 0x54)
                    {
                        errAddr = true;
                        break;
                    }

                    snd[0] = 0x81;
                    snd[3] = 0x54;
                    rec = SendCommandV2(snd, 1, rec.Length, 0);
                    if (rec[3] != 0x54)
                    {
                        errAddr = true;
                        break;
                    }
                }

                if (errAddr)
                {
                    retString = strings.BOOTLOADER_FLASH_ERROR6;
                    _bgW_Flashing.ReportProgress(0, retString);
                }

                // Raised to 3 s and left at that value for the write loop.
                _serialPort.ReadTimeout = 3000;
                snd[0] = 0x01;
                snd[3] = 0x50;
                snd[4] = 0x20;
                rec = SendCommandV2(snd, 2, 6, 10);
                if (rec[3] != 0x50)
                {
                    errAddr = true;
                    retString = strings.BOOTLOADER_FLASH_ERROR6;
                    _bgW_Flashing.ReportProgress(0, retString);
                }

                snd[0] = 0x01;
                snd[3] = 0x50;
                snd[4] = 0x00;
                rec = SendCommandV2(snd, 2, 6, 10);
                if (rec[3] != 0x50)
                {
                    errAddr = true;
                    retString = strings.BOOTLOADER_FLASH_ERROR6;
                    _bgW_Flashing.ReportProgress(0, retString);
                }
            }
            if (!errAddr)
            {
                SendReceiveMsgLength = 0x400;
                UInt64 ulCurStart = 0;
                UInt64 i;
                // Sized 0x400 + 6 so a data frame fits: start, two length bytes, the command code,
                // 1024 data bytes, checksum and the end byte 0x03.
                Byte[] snd80 = new Byte[SendReceiveMsgLength + 6];
                bool notErased;

                while (ulCurStart < ulSize)
                {
                    notErased = false;
                    // Range request 0x13 with the start address and the last address of the block,
                    // both big-endian, e.g. start 0xFFE00000 gives end 0xFFE003FF.
                    snd[0] = 0x01;
                    snd[3] = 0x13;
                    snd[4] = (byte)((((ulCurStart + ulStart) >> 24) & 0xFF));
                    snd[5] = (byte)((((ulCurStart + ulStart) >> 16) & 0xFF));
                    snd[6] = (byte)((((ulCurStart + ulStart) >> 8) & 0xFF));
                    snd[7] = (byte)((((ulCurStart + ulStart))) & 0xFF);
                    snd[8] = (byte)((((ulCurStart + ulStart + SendReceiveMsgLength - 1) >> 24) & 0xFF));
                    snd[9] = (byte)((((ulCurStart + ulStart + SendReceiveMsgLength - 1) >> 16) & 0xFF));
                    snd[10] = (byte)((((ulCurStart + ulStart + SendReceiveMsgLength - 1) >> 8) & 0xFF));
                    snd[11] = (byte)((((ulCurStart + ulStart + SendReceiveMsgLength - 1))) & 0xFF);

                    snd80[0] = 0x81;
                    snd80[3] = 0x13;
                    // As in FlashFile, copying the block advances ulCurStart to the next block.
                    for (i = 0; i < SendReceiveMsgLength; i++)
                    {
                        if (data[ulCurStart] != 0xFF)
                        {
                            notErased = true;
                        }
                        snd80[i + 4] = data[ulCurStart++];
                    }
                    // A block that is all 0xFF is not sent; only a 1 ms pause follows.
                    if (notErased)
                    {
                        _serialPort.DiscardInBuffer();
                        if ((ulCurStart + ulStart) < 0xFE7FFFFF)
                        {
                            snd[3] = 0x51;
                            snd[8] = 0xFE;
                            snd[9] = 0x7F;
                            snd[10] = 0x5D;
                            snd[11] = 0x2F;
                            rec = SendCommandV2(snd, 9, 6, 0);
                            if (rec[3] != 0x51)
                            {
                                errAddr = true;
                                retString = strings.BOOTLOADER_FLASH_ERROR7;
                                _bgW_Flashing.ReportProgress(0, retString);
                                break;
                            }
                            snd80[3] = 0x51;
                            rec = SendCommandV2(snd80, 49, 6, 0);
                            if (rec[3] != 0x51)
                            {
                                errAddr = true;
                                retString = strings.BOOTLOADER_FLASH_ERROR7;
                                _bgW_Flashing.ReportProgress(0, retString);
                                break;
                            }
                            // The code flash (0xFFE00000) starts 23110400 (0x160A300) bytes after the window.
                            ulCurStart = 23110400;
                        }
                        else
                        {
                            // The range frame carries 9 bytes (0x13 plus two addresses), and the
                            // data frame carries 1025 bytes (0x13 plus the block).
                            rec = SendCommandV2(snd, 9, 6, 0);
                            if (rec[3] != 0x13)
                            {
                                errAddr = true;
                                retString = strings.BOOTLOADER_FLASH_ERROR7;
                                _bgW_Flashing.ReportProgress(0, retString);
                                break;
                            }
                            rec = SendCommandV2(snd80, (int)SendReceiveMsgLength+1, 6, 0);
                            if (rec[3] != 0x13)
                            {
                                errAddr = true;
                                retString = strings.BOOTLOADER_FLASH_ERROR7;
                                _bgW_Flashing.ReportProgress(0, retString);
                                break;
                            }
                        }
                    }
                    else
                    {
                        Thread.Sleep(1);
                        // A blank first block jumps to the same offset as the written first block
                        // in the branch above.
                        if (ulCurStart == 0x400)
                        {
                            ulCurStart = 23110400;
                        }
                    }


                    // After the jump, progress can show a large share at once, because the offset
                    // is no longer one block but 23110400.
                    Double percentage = (((Double)ulCurStart) / ((Double)ulSize));
                    percentage *= 100;

                    _bgW_Flashing.ReportProgress((int)percentage, strings.MEMORY_PROGRAMMING);
                }
            }
            if (!errAddr && downloadMode.validateFlash)
            {
                errAddr = true;
                retString = strings.VERIFY_MEMORY;
            }

            if (!errAddr && downloadMode.ResetCPU)
            {
                _bgW_Flashing.ReportProgress(0, strings.RESET_CPU);
                Thread.Sleep(500);
                _serialPort.RtsEnable = true;
                _serialPort.DtrEnable = false;
                Thread.Sleep(10);
                _serialPort.RtsEnable = false;
            }

            return retString;
        }


        /// <summary>
        /// Sends one command for the first protocol and returns a reply of exactly lengthReceive
        /// bytes, whose positions that were not received stay 0xFF.
        /// </summary>
        public Byte[] SendCommand(Byte[] command, int lengthWrite, int lengthReceive, int WaitBeforeRead)
        {
            Byte checkSum = 0x00;
            int index = 0;
            Byte[] rec = new Byte[lengthReceive];
            // Stale input is dropped so that only bytes that arrive after this command are read as
            // its reply.
            _serialPort.DiscardInBuffer();
            for (int i = 0; i < lengthReceive; i++)
            {
                rec[i] = 0xFF;
            }
            _serialPort.Write(command, 0, lengthWrite);

            // The checksum is the 8-bit sum of all sent bytes. For example, 0x11, 0x01, 0x00 sums
            // to 0x12, so the checksum byte is 0xEE, and the bytes plus the checksum add to 0
            // modulo 256.
            while (index < lengthWrite)
            {
                checkSum += command[index];
                index++;
            }
            // One-byte commands are sent without a checksum. For longer commands the checksum is
            // stored in command[0], which is already sent, and then sent as one more byte, so the
            // caller's buffer is changed.
            if (lengthWrite > 1)
            {
                command[0] = (Byte)(((0x100 - checkSum) & 0xFF));
                _serialPort.Write(command, 0, 1);
            }
            index = 0;
            if (WaitBeforeRead != 0)
            {
                Thread.Sleep(WaitBeforeRead);
            }
            // A read timeout ends the reply early without an error and leaves the rest at 0xFF.
            try
            {
                while (index < lengthReceive)
                {
                    rec[index] = Convert.ToByte(_serialPort.ReadByte());
                    index++;
                }
            }
            catch
            {

            }
            return rec;
        }

        /// <summary>
        /// Builds and sends one frame of the second protocol. The caller sets command[0] and the
        /// payload from command[3]; this method fills in the length, checksum and end byte and
        /// sends 5 + lengthWrite bytes. The reply buffer is always 100 bytes, whatever
        /// lengthReceive is.
        /// </summary>
        public Byte[] SendCommandV2(Byte[] command, int lengthWrite, int lengthReceive, int WaitBeforeRead)
        {
            Byte checkSum = 0x00;
            int index = 0x01;
            Byte[] rec = new Byte[100];
            _serialPort.DiscardInBuffer();
            for (int i = 0; i < lengthReceive; i++)
            {
                rec[i] = 0xFF;
            }
            // Big-endian payload length in bytes 1 and 2, e.g. lengthWrite 1025 gives 0x04, 0x01.
            command[1] = (Byte)(lengthWrite >> 8);
            command[2] = (Byte)(lengthWrite);

            // The checksum covers bytes 1 to lengthWrite + 2, which are the length and the
            // payload. For example, length 0x00 0x01 and code 0x38 sum to 0x39, so the checksum is
            // 0xC7, stored at index 4 with 0x03 at index 5, and 6 bytes are written.
            while (index <= lengthWrite+2)
            {
                checkSum += command[index];
                index++;
            }
            // With lengthWrite 0 nothing is sent and only the reply is read.
            if (lengthWrite > 0)
            {
                command[index] = (Byte)(((0x100 - checkSum) & 0xFF));
                command[index + 1] = 0x03;
                _serialPort.Write(command, 0, 5 + lengthWrite);
            }
            index = 0;
            if (WaitBeforeRead != 0)
            {
                Thread.Sleep(WaitBeforeRead);
            }
            // As in SendCommand, a read timeout cuts the reply short and leaves 0xFF in the
            // positions not received.
            try
            {
                while (index < lengthReceive)
                {
                    rec[index] = Convert.ToByte(_serialPort.ReadByte());
                    index++;
                }
            }
            catch
            {

            }
            return rec;
        }
    }
}
