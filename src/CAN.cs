using System;
using System.Threading;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;

using Peak.Can.Basic;
using TPCANHandle = System.UInt16;

namespace MelleRen

{
    /// <summary>
    /// Wraps one PCAN-Basic channel: opens it at a chosen bit rate, sends extended frames and polls
    /// the receive queue.
    /// </summary>
    internal class CAN
    {
        public string speed;
        public string canPortName;
        private TPCANHandle m_PcanHandle;
        private TPCANBaudrate m_Baudrate;
        private System.Collections.ArrayList m_LastMsgsList;
        private ReadDelegateHandler m_ReadDelegate;
        private AutoResetEvent m_ReceiveEvent;
        private Thread m_ReadThread;
        public bool dllFound;
        public TPCANStatus connectionResult;

        public CAN(string _speed)
        {
            canPortName = "";
            // InitCan runs before speed is stored, so speed stays null until the first
            // initialisation has finished.
            InitCan(_speed);
            speed = _speed;

        }

        TPCANHandle getCanHandle()

        {

            // The channel handle comes from the last character of the CANPort setting: a digit d
            // gives handle d + 80, so "PCAN_USB1" maps to PCAN_USBBUS1 (0x51). A non-digit last
            // character gives a handle outside that range.
            return (TPCANHandle)(Properties.Settings.Default.CANPort[Properties.Settings.Default.CANPort.Length - 1] - '0' + 80);


        }

        public void InitCan(string speed)
        {
            StringBuilder hardwareName;

            hardwareName = new StringBuilder(256);

            // The handle is read again from the setting on every call, so a changed CANPort
            // setting takes effect on the next re-initialisation.
            m_PcanHandle = getCanHandle();

            // Only "125K" and "500K" are recognised; any other string, including null, falls back
            // to 250 kbit/s.
            if (speed == "125K")

            {

                m_Baudrate = TPCANBaudrate.PCAN_BAUD_125K;

            }

            else if (speed == "500K")

            {

                m_Baudrate = TPCANBaudrate.PCAN_BAUD_500K;

            }

            else

            {

                m_Baudrate = TPCANBaudrate.PCAN_BAUD_250K;

            }

            dllFound = true;
            // Stays at this text unless the hardware name can be read; a channel number is
            // appended only when it can also be read. Without the PCAN-Basic native library only
            // dllFound is cleared.
            canPortName = "Invalid CAN port";
            try
            {
                connectionResult = PCANBasic.Initialize(m_PcanHandle, m_Baudrate);
            }
            catch (DllNotFoundException)

            {
                dllFound = false;
                return;
            }
           TPCANStatus result = PCANBasic.GetValue(m_PcanHandle, TPCANParameter.PCAN_HARDWARE_NAME, hardwareName, 256);

            if (result == TPCANStatus.PCAN_ERROR_OK)
            {

                canPortName = hardwareName.ToString();

            }

            uint iChannelnumber;

            if (PCANBasic.GetValue(m_PcanHandle, TPCANParameter.PCAN_CONTROLLER_NUMBER, out iChannelnumber, 4) == TPCANStatus.PCAN_ERROR_OK)

            {

                // The controller number is zero-based, so controller 0 is shown as "Port1".
                canPortName = canPortName + "- Port" + (iChannelnumber + 1).ToString();

            }

        }

        public void ResetCan()
        {
            PCANBasic.Reset(m_PcanHandle);
        }

        public void UInitCan()
        {

            connectionResult = PCANBasic.Uninitialize(m_PcanHandle);

        }

        ~CAN()

        {

            // Exceptions are swallowed because a finalizer that throws would end the process.
            try
            {

                PCANBasic.Uninitialize(m_PcanHandle);

            }

            catch

            {



            }

        }

        /// <summary>
        /// Always sends an extended (29-bit) frame. dlc must be at most 8 and at most data.Length,
        /// or the copy throws.
        /// </summary>
        public bool write(uint id, byte dlc, byte[] data)
        {
            TPCANMsg msg;
            msg = new TPCANMsg();
            msg.DATA = new byte[8];
         
            msg.ID = id;

            msg.LEN = dlc;
            msg.MSGTYPE = TPCANMessageType.PCAN_MESSAGE_EXTENDED;
            int i;
            for (i = 0; i < dlc; i++)
            {
                msg.DATA[i] = data[i];
            }
            // When the channel is reported as not initialised it is closed and reopened, but the
            // frame is not sent again. True only when the frame was sent.
            TPCANStatus result = PCANBasic.Write(m_PcanHandle, ref msg);
            if(result == TPCANStatus.PCAN_ERROR_INITIALIZE)
            {
                UInitCan();

                Thread.Sleep(100);

                InitCan(speed);

            }
            return (result == TPCANStatus.PCAN_ERROR_OK);
        }

        public TPCANStatus readAll(out TPCANMsg CANMsg)
        {
            TPCANStatus result;
            TPCANTimestamp canTimeStamp;

            result = PCANBasic.Read(m_PcanHandle, out CANMsg, out canTimeStamp);

            // Every status is returned as read, so a bus error is not taken for a received frame.
            if(result == TPCANStatus.PCAN_ERROR_INITIALIZE)
            {
                UInitCan();
                
                Thread.Sleep(100);

                InitCan(speed);

            }
            return (result);
        }
        
        /// <summary>
        /// Drains the receive queue and collects the low 8 bits of each frame ID, each value once.
        /// It stops at the first status that is not OK, including an empty queue.
        /// </summary>
        public List<byte> readAllIds()
        {
            TPCANStatus result = TPCANStatus.PCAN_ERROR_OK;

            List<byte> ids = new List<byte>();

            while (result == TPCANStatus.PCAN_ERROR_OK)
            {
                TPCANMsg CANMsg;
                TPCANTimestamp canTimeStamp;
                result = PCANBasic.Read(m_PcanHandle, out CANMsg, out canTimeStamp);
                // The ID is truncated to a byte, so IDs that differ only above bit 7 count as one
                // entry.
                if (!ids.Contains((byte)CANMsg.ID) && result == TPCANStatus.PCAN_ERROR_OK)
                {
                    ids.Add((byte)CANMsg.ID);
                }
            }

            if (result == TPCANStatus.PCAN_ERROR_INITIALIZE)
            {
                UInitCan();

                Thread.Sleep(100);

                InitCan(speed);

            }

            return (ids);
        }

        /// <summary>
        /// Polls up to timeout times, about 1 ms apart, for a frame whose ID equals id, and returns
        /// bits start..stop of its 8 data bytes read as a little-endian ulong.
        /// </summary>
        public bool read(int timeout, out ulong result, int id, int stop, int start)
        {
            int i;
            TPCANStatus msg_state;
            TPCANMsg msg;
            // Convert.ToUInt32 throws OverflowException for a negative id.
            uint Id = Convert.ToUInt32(id);
            result = 0;
            for (i = 0; i < timeout; i++)
            {
                TPCANTimestamp canTimeStamp;

                msg_state = PCANBasic.Read(m_PcanHandle, out msg, out canTimeStamp);

                // Frames with other IDs are read and discarded while waiting.
                if ((msg.ID == Id) && msg_state == TPCANStatus.PCAN_ERROR_OK)
                {
                    result = BitConverter.ToUInt64(msg.DATA, 0);

                    // Shifting left by 63 - stop drops bits above stop, and shifting right by 63 -
                    // stop + start moves bit start down to bit 0. Example: stop = 15, start = 8
                    // shifts left 48 and then right 56, which gives data byte 1.
                    result = result << (63 - stop);

                    result = result >> (63 - stop + start);

                    return (true);

                }
                Thread.Sleep(1);

            }



            return (false);

        }
        #region Message-Status Private ClASS


        /// <summary>
        /// A CAN message status class
        /// </summary>
        private class MessageStatus
        {
            #region Members

            private TPCANMsgFD m_Msg;
            private ulong m_TimeStamp;
            private ulong m_oldTimeStamp;
            private int m_iIndex;
            private int m_Count;
            private bool m_bShowPeriod;
            private bool m_bWasChanged;

            #endregion

            #region Constructors

            /// <summary>
            /// Creates a new status message with the given
            /// TPCANMsg
            /// </summary>
            /// <param name="canMsg">First stored TPCANMsg</param>
            /// <param name="canTimestamp">First CAN Message Timestamp</param>
            /// <param name="listIndex">Position of the new TPCANMsg into Main-Window List</param>
            public MessageStatus(TPCANMsgFD canMsg, ulong canTimestamp, int listIndex)
            {
                m_Msg = canMsg;
                m_TimeStamp = canTimestamp;
                m_oldTimeStamp = canTimestamp;
                m_iIndex = listIndex;
                m_Count = 1;
                m_bShowPeriod = true;
                m_bWasChanged = false;
            }

            #endregion

            #region Public Members

            /// <summary>
            /// Updates the message(data and timestamp)
            /// </summary>
            /// <param name="canMsg">New data for the CAN message</param>
            /// <param name="canTimestamp">New CAN Message timestamp</param>
            public void Update(TPCANMsgFD canMsg, ulong canTimestamp)
            {
                // We calculate the new cycle time
                //
                m_Msg = canMsg;

                // The previous timestamp is kept so that GetTimeString can show the time between
                // the last two frames.
                m_oldTimeStamp = m_TimeStamp;
                m_TimeStamp = canTimestamp;

                m_bWasChanged = true;

                m_Count += 1;
            }

            #endregion

            #region Public Properties
            /// <summary>
            /// Gets the CAN message
            /// </summary>
            public TPCANMsgFD CANMsg { get { return m_Msg; } }
            /// <summary>
            /// Gets the CAN Message timestamp
            /// </summary>
            public ulong Timestamp { get { return m_TimeStamp; } }
            /// <summary>
            /// Gets the position of the messages into the Main-Window List
            /// </summary>
            public int Position { get { return m_iIndex; } }
            /// <summary>
            /// Gets the type of the CAN messages as a string
            /// </summary>
            public string TypeString { get { return GetMsgTypeString(); } }
            /// <summary>
            /// Gets the CAN id of the CAN messages as a string
            /// </summary>
            public string IdString { get { return GetIdString(); } }
            /// <summary>
            /// Gets the data of the CAN messages as a string
            /// </summary>
            public string DataString { get { return GetDataString(); } }
            /// <summary>
            /// Gets the count of the CAN messages as a string
            /// </summary>
            public int Count { get { return m_Count; } }
            /// <summary>
            /// Show or hide the cycle time of the message. If it is not shown, it will show the timestamp
            /// </summary>
            public bool ShowingPeriod
            {
                get { return m_bShowPeriod; }
                set
                {
                    if (m_bShowPeriod != value)
                    {
                        m_bShowPeriod = value;
                        m_bWasChanged = true;
                    }
                }
            }
            /// <summary>
            /// Defines the status of the Message.
            /// Returns True when the message has changed, but it has not been read yet.
            /// Returns False when a message is arrived but its data is not changed.
            /// </summary>
            /// <remarks>You can also define a value to this property.</remarks>
            public bool MarkedAsUpdated
            {
                get { return m_bWasChanged; }
                set { m_bWasChanged = value; }
            }
            /// <summary>
            /// Gets the timestamp or cycle time of the CAN messages as a string
            /// </summary>
            public string TimeString
            {
                get
                {
                    return GetTimeString();
                }
            }

            /// <summary>
            /// Gets the Message-Status' time information as a string
            /// Using ShowingPeriod as switch for Timestamp and Period
            /// </summary>
            /// <returns>Time information string representation</returns>
            private string GetTimeString()
            {
                double fTime;

                // Timestamps are divided by 1000 before display, and the cycle time is the
                // difference of the last two values.
                fTime = (m_TimeStamp / 1000.0);
                // If we must show the cycle time, we calculate it
                //
                if (m_bShowPeriod)
                    fTime -= (m_oldTimeStamp / 1000.0);

                return fTime.ToString("F1");
            }

            /// <summary>
            /// Gets the Message-Status' info as a string
            /// </summary>
            /// <returns>Data information as a string representation</returns>
            private string GetDataString()
            {
                return ("");
            }

            /// <summary>
            /// Gets the Message-Status' CAN id as a string
            /// </summary>
            /// <returns>Message Id information as a string representation</returns>
            private string GetIdString()
            {
                // We format the ID of the message and show it
                //
                if ((m_Msg.MSGTYPE & TPCANMessageType.PCAN_MESSAGE_EXTENDED) == TPCANMessageType.PCAN_MESSAGE_EXTENDED)
                    return string.Format("{0:X8}h", m_Msg.ID);
                else
                    return string.Format("{0:X3}h", m_Msg.ID);
            }

            /// <summary>
            /// Gets the Message-Status' type as a string
            /// </summary>
            /// <returns>Message Id information as a string representation</returns>
            private string GetMsgTypeString()
            {
                string strTemp;

                // Message is Status Information
                //
                if ((m_Msg.MSGTYPE & TPCANMessageType.PCAN_MESSAGE_STATUS) == TPCANMessageType.PCAN_MESSAGE_STATUS)
                    return "STATUS";

                // Message Type can be Standard (11-bit identifier) or Extended (29-bit identifier)
                //
                if ((m_Msg.MSGTYPE & TPCANMessageType.PCAN_MESSAGE_EXTENDED) == TPCANMessageType.PCAN_MESSAGE_EXTENDED)
                    strTemp = "EXT";
                else
                    strTemp = "STD";

                // Message Frame Type can be Data Frame or Remote Frame
                //
                if ((m_Msg.MSGTYPE & TPCANMessageType.PCAN_MESSAGE_RTR) == TPCANMessageType.PCAN_MESSAGE_RTR)
                    strTemp += "/RTR";
                else
                    if (m_Msg.MSGTYPE > TPCANMessageType.PCAN_MESSAGE_EXTENDED)
                    {
                        strTemp += " [ ";
                        if ((m_Msg.MSGTYPE & TPCANMessageType.PCAN_MESSAGE_FD) == TPCANMessageType.PCAN_MESSAGE_FD)
                            strTemp += " FD";
                        if ((m_Msg.MSGTYPE & TPCANMessageType.PCAN_MESSAGE_BRS) == TPCANMessageType.PCAN_MESSAGE_BRS)
                            strTemp += " BRS";
                        if ((m_Msg.MSGTYPE & TPCANMessageType.PCAN_MESSAGE_ESI) == TPCANMessageType.PCAN_MESSAGE_ESI)
                            strTemp += " ESI";
                        strTemp += " ]";
                    }

                return strTemp;
            }

            #endregion

        }
        #endregion

        private delegate void ReadDelegateHandler();
    }
}
