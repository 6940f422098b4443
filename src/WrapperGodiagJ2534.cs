using System;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;

namespace ObdDiagScanWpf
{
    /// <summary>
    /// Managed wrapper around the GODIAG J2534 pass-thru driver.
    /// </summary>
    public sealed partial class WrapperGodiagJ2534
    {
        #region PUBLIC STRUCTS
        /// <summary>
        /// PASSTHRU_MSG is the structer type used in the functions for reading and writing on J2534 data link layer. The 
        /// members are unsigned integers unless otherwise specified
        /// </summary>
        [Serializable()]
        [StructLayout(LayoutKind.Sequential, Pack = 0, Size = 4152)]
        public struct PASSTHRU_MSG
        {
            /// <summary>
            ///  Protocol identifier
            /// </summary>
            public UInt32 ProtocolID;
            /// <summary>
            ///  Receive status flags
            /// </summary>
            public UInt32 RxStatus;
       
            /// <summary>
            /// Transmit flags
            /// </summary>
            public UInt32 TxFlags;
            /// <summary>
            /// Rx or Tx timestamp
            /// </summary>
            public UInt32 Timestamp;
            /// <summary>
            ///  Size of Data in bytes
            /// </summary>
            public UInt32 DataSize;
            /// <summary>
            ///  Index for the start of extra data bytes after CAN-ID in Data Array. Used on ISO 15765 flow control messages.
            /// </summary>
            public UInt32 ExtraDataIndex;
            /// <summary>
            ///  4128 element byte array to hold ID(s) and message data
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4128)]
            public byte[] Data;

            /// <summary>
            /// custom constructor for instantiating from class.
            /// </summary>     
            /// <param name="Value">size of the Data array</param>          
            public PASSTHRU_MSG(int Value)
            {
                // Every caller in this class passes 4128, matching the fixed marshalled Data
                // length. The marshalled struct is 4152 bytes: six 4-byte fields (24) plus the
                // 4128-byte Data block.
                this.ProtocolID = 0;
                this.RxStatus = 0;
                this.TxFlags = 0;
                this.Timestamp = 0;
                this.DataSize = 0;
                this.ExtraDataIndex = 0;
                this.Data = new byte[Value];
            }

        }

        /// <summary>
        /// SBYTE_ARRAY is a structure which is a byte array with a length
        /// </summary>
        [Serializable()]
        [StructLayout(LayoutKind.Sequential, Pack = 0, Size = 8)]
        public struct SBYTE_ARRAY
        {
            /// <summary>
            /// number of bytes in array pointed by BytePtr, used for input
            /// </summary>
            public UInt32 NumOfBytes;
            /// <summary>
            /// pointer to byte array, stored as a 32-bit value
            /// </summary>
            public UInt32 BytePtr;
            /// <summary>
            /// custom constructor for instantiating SBYTE_ARRAY from class
            /// </summary>
            /// <param name="dwNumOfBytes">number of bytes in array pointed by BytePtr</param>
            /// <param name="BytePtrValue">pointer to byte array</param>
            public SBYTE_ARRAY(UInt32 dwNumOfBytes, IntPtr BytePtrValue)
            {
                NumOfBytes = dwNumOfBytes;
                // The pointer is held as 32 bits so the struct keeps its declared 8 bytes: the
                // count at offset 0 and the address at offset 4.
                BytePtr = (UInt32)BytePtrValue;
            }
        }

        /// <summary>
        /// SCONFIG structure holds one configuration parameter and its value
        /// </summary>
        [Serializable()]
        [StructLayout(LayoutKind.Sequential, Pack = 0, Size = 8)]
        public struct SCONFIG
        {
            /// <summary>
            /// Configuration parameter name
            /// </summary>
            public UInt32 Parameter;
            /// <summary>
            /// Value of the configuration parameter
            /// </summary>
            public UInt32 Value;
            public SCONFIG(UInt32 parameter, UInt32 value)
            {
                this.Parameter = parameter;
                this.Value = value;
            }

        }

        [Serializable()]
        /// <summary>
        /// structure for configuration
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 0, Size = 8)]
        public struct SCONFIG_LIST
        {
            /// <summary>
            /// num of params
            /// </summary>
            public UInt32 NumOfParams;
            /// <summary>
            /// config ptr, stored as a 32-bit value
            /// </summary>
            public UInt32 ConfigPtr;
            public SCONFIG_LIST(UInt32 dwNumOfParams, IntPtr dwConfigPtr)
            {
                this.NumOfParams = dwNumOfParams;
                // The driver reads NumOfParams SCONFIG entries starting at ConfigPtr. Every caller
                // in this class passes one entry.
                this.ConfigPtr = (UInt32)dwConfigPtr;
            }

        }
        #endregion PUBLIC STRUCTS

        #region PUBLIC METHODS
        #region STATIC API functions
        /// <summary>
        /// Every entry point binds to the driver at this fixed path. If the file is missing, the
        /// first call throws DllNotFoundException. Pointer arguments are passed as UInt32 addresses
        /// into unmanaged memory owned by the wrapper methods below.
        /// </summary>
        [DllImport(@"C:\Program Files (x86)\GODIAG\GODIAG J2534 Driver\GODIAG_PT32.dll")]
        static extern unsafe UInt32 PassThruOpen(void* pName, UInt32 pDeviceID);
        [DllImport(@"C:\Program Files (x86)\GODIAG\GODIAG J2534 Driver\GODIAG_PT32.dll")]
        static extern UInt32 PassThruClose(UInt32 deviceID);
        [DllImport(@"C:\Program Files (x86)\GODIAG\GODIAG J2534 Driver\GODIAG_PT32.dll")]
        static extern UInt32 PassThruConnect(UInt32 deviceID, UInt32 protocolID, UInt32 flags, UInt32 baud, UInt32 pChannelID);
        [DllImport(@"C:\Program Files (x86)\GODIAG\GODIAG J2534 Driver\GODIAG_PT32.dll")]
        static extern UInt32 PassThruDisconnect(UInt32 channelID);
        [DllImport(@"C:\Program Files (x86)\GODIAG\GODIAG J2534 Driver\GODIAG_PT32.dll")]
        static extern UInt32 PassThruReadMsgs(UInt32 channelID, UInt32 pMsg, UInt32 pNumMsgs, UInt32 Timeout);
        [DllImport(@"C:\Program Files (x86)\GODIAG\GODIAG J2534 Driver\GODIAG_PT32.dll")]
        static extern UInt32 PassThruWriteMsgs(UInt32 channelID, UInt32 pMsg, UInt32 pNumMsgs, UInt32 Timeout);
        [DllImport(@"C:\Program Files (x86)\GODIAG\GODIAG J2534 Driver\GODIAG_PT32.dll")]
        static extern UInt32 PassThruStartPeriodicMsg(UInt32 channelID, UInt32 pMsg, UInt32 pMsgID, UInt32 TimeInterval);
        [DllImport(@"C:\Program Files (x86)\GODIAG\GODIAG J2534 Driver\GODIAG_PT32.dll")]
        static extern UInt32 PassThruStopPeriodicMsg(UInt32 channelID, UInt32 msgID);
        [DllImport(@"C:\Program Files (x86)\GODIAG\GODIAG J2534 Driver\GODIAG_PT32.dll")]
        static extern UInt32 PassThruGetLastError(UInt32 pErrorDescription);
        [DllImport(@"C:\Program Files (x86)\GODIAG\GODIAG J2534 Driver\GODIAG_PT32.dll")]
        static extern UInt32 PassThruStartMsgFilter(UInt32 channelID, UInt32 filterType, UInt32 pMskMsg, UInt32 pPatternMsg, UInt32 pFlowControlMsg, UInt32 pMsgID);
        [DllImport(@"C:\Program Files (x86)\GODIAG\GODIAG J2534 Driver\GODIAG_PT32.dll")]
        static extern UInt32 PassThruStopMsgFilter(UInt32 channelID, UInt32 filterID);
        [DllImport(@"C:\Program Files (x86)\GODIAG\GODIAG J2534 Driver\GODIAG_PT32.dll")]
        static extern UInt32 PassThruReadVersion(UInt32 deviceID, UInt32 pFirmwareVersion, UInt32 pDllVersion, UInt32 pApiVersion);
        [DllImport(@"C:\Program Files (x86)\GODIAG\GODIAG J2534 Driver\GODIAG_PT32.dll")]
        static extern UInt32 PassThruIoctl(UInt32 channelID, UInt32 ioctlID, UInt32 pInput, UInt32 pOutput);
        #endregion

        #region PUBLIC API METHODS

        /// <summary>
        /// will return whether driver is installed or not
        /// </summary>
        /// <returns></returns>
        public static bool DriverInstalled()
        {
            // This only checks that the file exists; it does not load the driver.
            return File.Exists(PassThru.GodiagJ2534);
        }


        /// <summary>
        ///  This function is used to establish a logical connection to the device. When this is
        ///called, the API does not have to look for or claim a VCI. Only the device ID Number is
        ///       returned. This function is called once per application and prepares the device for use by
        ///              the application.
        /// <para name="pDeviceID">This is set by the API and returned to the caller. This number is used to identify
        ///       this VCI in all subsequent function calls</para> 
        /// </summary>
        /// <returns>status</returns>
        public static unsafe UInt32 OpenDevice(out UInt32 pDeviceID)
        {
            // A null name is passed, which in J2534 selects the default device.
            void* Name = null;
            // The driver writes the device ID into this 4-byte block. The ID is read back whatever
            // the status, so pDeviceID means something only when Result is 0.
            IntPtr PDeviceId = Marshal.AllocHGlobal(sizeof(UInt32));

            UInt32 Result = PassThruOpen(Name, (UInt32)PDeviceId);
            pDeviceID = (UInt32)Marshal.PtrToStructure(PDeviceId, typeof(UInt32));

            Marshal.FreeHGlobal(PDeviceId);


            return Result; ;
        }
        /// <summary>
        /// This function closes the communication with the device.
        /// </summary>
        /// <param name="deviceID">Device ID, obtained as an output parameter from a successful call to OpenDevice</param>
        /// <returns>status</returns>
        public static UInt32 CloseDevice(UInt32 deviceID)
        {
            return PassThruClose(deviceID);
        }
        /// <summary>
        /// This function is used to start communications with the device.
        /// </summary>
        /// <param name="deviceID">Device ID, obtained as an output parameter from a successful call to OpenDevice</param>
        /// <param name="ProtocolID">The SAE J2534 Protocol ID</param>
        /// <param name="connFlags">Connection flags</param>
        /// <param name="baud">Baud rate</param>
        /// <param name="pChannelID">Channel ID returned by the driver</param>
        /// <returns>status</returns>
        public static UInt32 ConnectChannel(UInt32 deviceID, UInt32 ProtocolID, UInt32 connFlags, UInt32 baud, out UInt32 pChannelID)
        {
            // The same out-pointer pattern applies: the channel ID is copied out before the block
            // is freed and is valid only when Result is 0.
            IntPtr ChannelIdPtr = Marshal.AllocHGlobal(sizeof(UInt32));
            UInt32 Result = PassThruConnect(deviceID, ProtocolID, connFlags, baud, (UInt32)ChannelIdPtr);
            pChannelID = (UInt32)Marshal.PtrToStructure(ChannelIdPtr, typeof(UInt32));
            Marshal.FreeHGlobal(ChannelIdPtr);
            return Result;
        }
        /// <summary>
        /// This function stops communications with the device.
        /// </summary>
        /// <param name="channelID">Channel ID, obtained as an output parameter from a successful call to ConnectChannel</param>
        /// <returns>status</returns>
        public static UInt32 Disconnect(UInt32 channelID)
        {
            return PassThruDisconnect(channelID);

        }
        /// <summary>
        ///  This function indicates that a previous function has failed. Then the caller can use this
        ///function to get the short text message that describes the error.
        /// </summary>
        /// <param name="pErroDescription"> returned as null terminated message</param>
        /// <returns>status</returns>
        public static UInt32 GetLastErrorText(out string pErroDescription)
        {

            // The driver writes null-terminated ANSI text here. The text is copied into a managed
            // string before the buffer is freed.
            IntPtr ILastError = Marshal.AllocHGlobal(255);
            UInt32 Result = PassThruGetLastError((UInt32)ILastError);
            pErroDescription = Marshal.PtrToStringAnsi(ILastError);
            Marshal.FreeHGlobal(ILastError);
            return Result;
        }
        /// <summary>
        /// indicates the Device firmware version, the J2534 DLL version and the API version.
        /// </summary>
        /// <param name="firmwareVersion">The firmware version</param>
        /// <param name="dllVersion">DLL version</param>
        /// <param name="apiVersion">API version</param>
        /// <returns>status</returns>
        public static unsafe UInt32 GetVersionStrings(UInt32 deviceID, out string firmwareVersion, out string dllVersion, out string apiVersion)
        {

            // Each version string gets its own 255-byte buffer, and each is read as ANSI text
            // before all three are freed.
            IntPtr pFirmwareVersion = Marshal.AllocHGlobal(255);
            IntPtr pDllVersion = Marshal.AllocHGlobal(255);
            IntPtr pApiVersion = Marshal.AllocHGlobal(255);
            UInt32 Result = PassThruReadVersion(deviceID, (UInt32)pFirmwareVersion, (UInt32)pDllVersion, (UInt32)pApiVersion);
            firmwareVersion = Marshal.PtrToStringAnsi(pFirmwareVersion);
            dllVersion = Marshal.PtrToStringAnsi(pDllVersion);
            apiVersion = Marshal.PtrToStringAnsi(pApiVersion);
            Marshal.FreeHGlobal(pFirmwareVersion);
            Marshal.FreeHGlobal(pDllVersion);
            Marshal.FreeHGlobal(pApiVersion);
            return Result;
        }

        /// <summary>
        /// Sends the ioctl request 4 with the single input byte 0x33 and returns the two bytes written back by the driver.
        /// </summary>
        /// <param name="deviceID">ID of device or channel</param>
        /// <param name="voltage">first returned byte</param>
        /// <param name="precision">second returned byte</param>
        /// <returns>J2534 status value</returns>
        public static unsafe UInt32 ReadIoctlBytes(UInt32 deviceID, out byte voltage, out byte precision)
        {
            // dataoutput describes the one-byte input buffer, and datainput describes the two-byte
            // output buffer.
            IntPtr Inputdata = Marshal.AllocHGlobal(1);
            SBYTE_ARRAY dataoutput = new SBYTE_ARRAY(1, Inputdata);

            Marshal.WriteByte(Inputdata, 51);//prepare for output

            IntPtr Outputdata = Marshal.AllocHGlobal(2);
            SBYTE_ARRAY datainput = new SBYTE_ARRAY(2, Outputdata);

            // The driver receives pointers to the two SBYTE_ARRAY descriptors, not to the byte
            // buffers. For that reason both descriptors are copied into unmanaged memory.
            IntPtr pdataoutput = Marshal.AllocHGlobal(Marshal.SizeOf(dataoutput));
            IntPtr pdatainput = Marshal.AllocHGlobal(Marshal.SizeOf(datainput));

            Marshal.StructureToPtr(dataoutput, pdataoutput, false);
            Marshal.StructureToPtr(datainput, pdatainput, false);
            UInt32 Result = PassThruIoctl(deviceID, 4, (UInt32)pdataoutput, (UInt32)pdatainput);
            // Both bytes are always read straight from the output buffer, whatever the status.
            voltage = Marshal.ReadByte(Outputdata);
            precision = Marshal.ReadByte((IntPtr)((uint)Outputdata + 1));
            // The four blocks are freed only after the reads, because the output bytes live in
            // Outputdata.
            Marshal.FreeHGlobal(pdataoutput);
            Marshal.FreeHGlobal(pdatainput);
            Marshal.FreeHGlobal(Inputdata);
            Marshal.FreeHGlobal(Outputdata);
            return Result;
        }

        /// <summary>
        /// Sends a message through the ioctl request 4 and returns the message written back by the driver.
        /// </summary>
        /// <param name="channelID">Channel ID</param>
        /// <param name="InputMsg">message handed to the driver</param>
        /// <param name="OutputMsg">message returned by the driver</param>
        /// <returns>status</returns>
        public static UInt32 ExchangeMessage(UInt32 channelID, PASSTHRU_MSG InputMsg, out PASSTHRU_MSG OutputMsg)
        {
            // The output block is sized for a full 4152-byte message. It is read back whatever the
            // status, so OutputMsg means something only when Result is 0.
            OutputMsg = new PASSTHRU_MSG(4128);
            IntPtr InputPtr = Marshal.AllocHGlobal(Marshal.SizeOf(InputMsg));
            IntPtr OutputPtr = Marshal.AllocHGlobal(Marshal.SizeOf(OutputMsg));
            Marshal.StructureToPtr(InputMsg, InputPtr, false);
            UInt32 Result = PassThruIoctl(channelID, 4, (UInt32)InputPtr, (UInt32)OutputPtr);
            OutputMsg = (PASSTHRU_MSG)Marshal.PtrToStructure(OutputPtr, typeof(PASSTHRU_MSG));
            Marshal.FreeHGlobal(InputPtr);
            Marshal.FreeHGlobal(OutputPtr);
            return Result;
        }

        /// <summary>
        /// Sends a message through the ioctl request 5 and returns the message written back by the driver.
        /// </summary>
        /// <param name="channelID">Channel ID</param>
        /// <param name="InputMsg">message handed to the driver</param>
        /// <param name="OutputMsg">message returned by the driver</param>
        /// <returns>status</returns>
        public static UInt32 ExecuteIoctlMessage(UInt32 channelID, PASSTHRU_MSG InputMsg, out PASSTHRU_MSG OutputMsg)
        {
            // This uses the same marshalling as ExchangeMessage, with ioctl request 5.
            OutputMsg = new PASSTHRU_MSG(4128);
            IntPtr InputPtr = Marshal.AllocHGlobal(Marshal.SizeOf(InputMsg));
            IntPtr OutputPtr = Marshal.AllocHGlobal(Marshal.SizeOf(OutputMsg));
            Marshal.StructureToPtr(InputMsg, InputPtr, false);
            UInt32 Result = PassThruIoctl(channelID, 5, (UInt32)InputPtr, (UInt32)OutputPtr);
            OutputMsg = (PASSTHRU_MSG)Marshal.PtrToStructure(OutputPtr, typeof(PASSTHRU_MSG));
            Marshal.FreeHGlobal(InputPtr);
            Marshal.FreeHGlobal(OutputPtr);
            return Result;
        }


        /// <summary>
        /// This function will send the structure of data of size numMsgs to the pass-thru device. It is not 100% guaranteed that numMsgs will be processed when returning from this function. It depends entirely on the Timeout parameter
        /// </summary>
        /// <param name="channelID">Channel ID</param>
        /// <param name="Msg">is the structure of data(D-PDU message) to be sent to the device</param>
        /// <param name="numMsgs">Number of messages being sent.</param>
        /// <param name="Timeout">Time in milliseconds allowed to complete transmission of all messages. If this time is exceeded, the function will return with an error indicating a timeout</param>
        /// <returns>status</returns>
        public static unsafe UInt32 WriteMessages(UInt32 channelID, PASSTHRU_MSG[] Msg, ref UInt32 numMsgs, UInt32 Timeout)
        {
            //message to be sent
            PASSTHRU_MSG EmptyMsg = new PASSTHRU_MSG(4128);

            //copy message
            IntPtr MsgPtr = Marshal.AllocHGlobal((Int16)numMsgs * Marshal.SizeOf(EmptyMsg));
            IntPtr NumMsgsPtr = Marshal.AllocHGlobal(sizeof(UInt32));
            // The count is passed by pointer. The driver reads how many messages to send and
            // writes back how many it sent, and that value replaces numMsgs.
            Marshal.StructureToPtr(numMsgs, NumMsgsPtr, false);
            // Messages are copied back to back, with message i at offset i × 4152, so three
            // messages fill 12456 bytes. Msg must hold at least numMsgs entries, or the indexing
            // throws.
            for (UInt32 i = 0; i < numMsgs; i++)
            {
                IntPtr pMsg = new IntPtr((uint)MsgPtr + (UInt32)(i * Marshal.SizeOf(EmptyMsg)));
                Marshal.StructureToPtr(Msg[i], pMsg, false);
            }
            UInt32 Result = PassThruWriteMsgs(channelID, (UInt32)MsgPtr, (UInt32)NumMsgsPtr, Timeout);
            numMsgs = (UInt32)Marshal.PtrToStructure(NumMsgsPtr, typeof(UInt32));
            Marshal.FreeHGlobal(NumMsgsPtr);
            Marshal.FreeHGlobal(MsgPtr);
            return Result;


        }




        /// <summary>
        /// This function retrieves a message from the receive queue of the pass-thru device. A message is 
        /// not removed from the device until it is returned as part of a valid request. This function 
        /// will return successfully without populating the return structure if the queue is empty and no error will occur.
        /// </summary>
        /// <param name="Msg">the structure of data (D-PDU message) read from the device</param>
        /// <param name="numMsgs">Specifies the number of messages to receive. Not 100% guaranteed that numMsgs messages will be returned, depends entirely on the Timeout parameter.</param>
        /// <param name="Timeout">Time in milliseconds allowed to complete reception of all messages. 
        ///If this time is exceeded, the function will return with an error indicating a timeout.</param>
        /// <returns>status</returns>
        public static unsafe UInt32 ReadMessages(UInt32 channelID, out PASSTHRU_MSG[] Msg, ref UInt32 numMsgs, UInt32 Timeout)
        {
            PASSTHRU_MSG EmptyMsg = new PASSTHRU_MSG(4128);

            IntPtr MsgPtr = Marshal.AllocHGlobal((Int16)numMsgs * Marshal.SizeOf(EmptyMsg));
            IntPtr NumMsgsPtr = Marshal.AllocHGlobal(sizeof(UInt32));
            // On input, numMsgs is the most messages to read. On return, it holds how many the
            // driver actually filled.
            Marshal.StructureToPtr(numMsgs, NumMsgsPtr, false);
            UInt32 Result = PassThruReadMsgs(channelID, (UInt32)MsgPtr, (UInt32)NumMsgsPtr, Timeout);
            numMsgs = (UInt32)Marshal.PtrToStructure(NumMsgsPtr, typeof(UInt32));
            Marshal.FreeHGlobal(NumMsgsPtr);

            // Only the filled messages are copied out. With an empty queue, Msg is an empty array.
            Msg = new PASSTHRU_MSG[numMsgs];
            for (UInt32 i = 0; i < numMsgs; i++)
            {
                Msg[i] = new PASSTHRU_MSG(4128);
                IntPtr pMsg = new IntPtr((uint)MsgPtr + (UInt32)(i * Marshal.SizeOf(EmptyMsg)));
                Msg[i] = (PASSTHRU_MSG)Marshal.PtrToStructure(pMsg, typeof(PASSTHRU_MSG));
            }

            // The message block is freed only after every message has been copied out of it.
            Marshal.FreeHGlobal(MsgPtr);
            return Result;
        }

        /// <summary>
        /// This function sends a message to be sent at a periodic rate on the pass-thru device. This message will be sent repeatedly after this function is called, 
        /// and will continue to be sent until cancelled. The parameter Timeout specifies the interval between messages. This is useful for keep-alive type 
        /// messages.
        /// </summary>
        /// <remarks>
        /// The parameter OutmsgID is set by the API layer upon returning from this function. 
        /// It is this ID value that the application uses for StopPeriodicMessage() when they wish to stop the repeat message. 
        /// </remarks>
        /// <param name="Msg"> This allocated by the caller but is filled with the message that caller wish to repeat</param>
        public static UInt32 StartPeriodicMessage(uint channelID, PASSTHRU_MSG Msg, out UInt32 OutmsgID, UInt32 Timeout)
        {
            // Timeout is handed to the driver as the repeat interval.
            IntPtr MsgPtr = Marshal.AllocHGlobal(Marshal.SizeOf(Msg));
            IntPtr NumMsgsPtr = Marshal.AllocHGlobal(sizeof(UInt32));
            Marshal.StructureToPtr(Msg, MsgPtr, false);
            UInt32 Result = PassThruStartPeriodicMsg(channelID, (UInt32)MsgPtr, (UInt32)NumMsgsPtr, Timeout);
            // NumMsgsPtr receives the periodic message ID that StopPeriodicMessage needs, not a
            // count.
            OutmsgID  = (UInt32)Marshal.PtrToStructure(NumMsgsPtr, typeof(UInt32));
            Marshal.FreeHGlobal(NumMsgsPtr);
            Marshal.FreeHGlobal(MsgPtr);
            return Result;
        }


        /// <summary>
        ///  This function terminates the periodic cyclic message for the pass-thru device
        /// </summary>
        /// <param name="msgID">Which message to stop, IDs are provided by StartPeriodicMessage()</param>
        /// <returns>status</returns>
        public static UInt32 StopPeriodicMessage(UInt32 channelID, UInt32 msgID)
        {
            return PassThruStopPeriodicMsg(channelID, msgID);

        }


        /// <summary>
        /// This function sets up filtering information for incoming messages to the pass-thru device. The Pattern parameter specifies 
        /// the pattern that should match the first few bytes of the received messages (via the Mask parameter)
        /// </summary>
        ///<param name="channelID">Channel ID</param>
        ///<param name="filterType">filter type; for the pass (1) and block (2) filters no flow control message is handed to the driver</param>
        ///<param name="MskMsg">mask message</param>
        ///<param name="PatternMsg">pattern message</param> 
        ///<param name="FlowControlMsg">flow control message</param>
        ///<param name="MsgID">filter ID returned by the driver</param>   
        public static unsafe UInt32 StartMessageFilter(UInt32 channelID, UInt32 filterType, PASSTHRU_MSG MskMsg, PASSTHRU_MSG PatternMsg, PASSTHRU_MSG FlowControlMsg, out UInt32 MsgID)
        {

            IntPtr MsgPtr = Marshal.AllocHGlobal(Marshal.SizeOf(MskMsg));
            Marshal.StructureToPtr(MskMsg, MsgPtr, false);
            IntPtr PatternPtr = Marshal.AllocHGlobal(Marshal.SizeOf(PatternMsg));
            Marshal.StructureToPtr(PatternMsg, PatternPtr, false);
            IntPtr pFlowControlMsg;

            // Pass (1) and block (2) filters get a null flow-control pointer. Every other type
            // gets its own copy of FlowControlMsg.
            if (filterType == 2 || filterType == 1)
            {
                pFlowControlMsg = new IntPtr();
            }
            else
            {
                pFlowControlMsg = Marshal.AllocHGlobal(Marshal.SizeOf(FlowControlMsg));
                Marshal.StructureToPtr(FlowControlMsg, pFlowControlMsg, false);

            }

            IntPtr pMsgId = Marshal.AllocHGlobal(sizeof(UInt32));

            // MsgID is read back whatever the status, so it identifies a filter only when Result
            // is 0.
            UInt32 Result = PassThruStartMsgFilter(channelID, filterType, (UInt32)MsgPtr, (UInt32)PatternPtr, (UInt32)pFlowControlMsg, (UInt32)pMsgId);
            MsgID = (UInt32)Marshal.PtrToStructure(pMsgId, typeof(UInt32));
            Marshal.FreeHGlobal(pMsgId);
            Marshal.FreeHGlobal(MsgPtr);
            Marshal.FreeHGlobal(PatternPtr);
            // For pass and block filters this pointer is zero, and FreeHGlobal does nothing with
            // zero.
            Marshal.FreeHGlobal(pFlowControlMsg);
            return Result;


        }

        /// <summary>
        /// This function de-activates a filter identified via a given filter ID on a pass-thru device. Once de-activated, 
        /// the filter-id becomes invalid. This function is typically used to disable blocking filters but can be used on any filter type
        /// </summary>
        /// <param name="filterID">Specifies ID of filter to remove.IDs are provided by StartMessageFilter().</param>
        /// <returns>status</returns>
        public static UInt32 StopMessageFilter(UInt32 channelID, UInt32 filterID)
        {
            return PassThruStopMsgFilter(channelID, filterID);
        }

        /// <summary>
        /// Calls the driver's filter start entry point with the mask only; the other pointers are null.
        /// </summary>
        /// <param name="channelID">Channel ID</param>
        /// <param name="filterType">filter type</param>
        /// <param name="maskMsg">third value handed to the driver</param>
        /// <returns>status</returns>
        public static UInt32 StartFilterByIds(UInt32 channelID, UInt32 filterType, UInt32 maskMsg)
        {
            return PassThruStartMsgFilter(channelID, filterType, maskMsg, 0, 0, 0);
        }


        /// <summary>
        /// This function will set one configuration parameter of the channel (ioctl request 2).
        /// </summary>
        /// <param name="deviceID">device id</param>
        /// <param name="config">is the config inputs</param>
        /// <returns>status</returns>
        public static unsafe UInt32 SetConfig(UInt32 deviceID, SCONFIG config)
        {
            // Ioctl 2 takes an SCONFIG_LIST that points at the SCONFIG, so two blocks are built:
            // the parameter itself and the list that refers to it. The output argument is a null
            // pointer.
            IntPtr ptrconfigin = Marshal.AllocHGlobal(Marshal.SizeOf(config));
            Marshal.StructureToPtr(config, ptrconfigin, false);
            SCONFIG_LIST configlistin = new SCONFIG_LIST(1, ptrconfigin);
            //pointer to configlist
            IntPtr configlistinptr = Marshal.AllocHGlobal(Marshal.SizeOf(configlistin));
            Marshal.StructureToPtr(configlistin, configlistinptr, false);
            //create output ptr - not used
            IntPtr pdistr = new IntPtr();
            UInt32 Result = PassThruIoctl(deviceID, 2, (UInt32)configlistinptr, (UInt32)pdistr);
            //release memory
            Marshal.FreeHGlobal(ptrconfigin);
            Marshal.FreeHGlobal(configlistinptr);
            return Result;

        }

        /// <summary>
        /// Sends the ioctl request 12 with a pointer to a single byte.
        /// </summary>
        /// <param name="deviceID">device or channel id</param>
        /// <param name="Key">byte handed to the driver</param>
        /// <returns>status</returns>
        public static unsafe UInt32 WriteIoctlByte(UInt32 deviceID, byte Key)
        {
            // Here the driver receives the address of the byte itself.
            IntPtr ptrconfigin = Marshal.AllocHGlobal(1);
            SBYTE_ARRAY configbuffer = new SBYTE_ARRAY(1, ptrconfigin);
            Marshal.WriteByte(ptrconfigin, Key);



            IntPtr pdistr = new IntPtr();
            UInt32 Result = PassThruIoctl(deviceID, 12, (UInt32)ptrconfigin, (UInt32)pdistr);
            Marshal.FreeHGlobal(ptrconfigin);
            // pdistr is zero, so freeing it does nothing.
            Marshal.FreeHGlobal(pdistr);
            return Result;
        }

        /// <summary>
        /// Sends the ioctl request 12 with a SBYTE_ARRAY holding a single byte.
        /// </summary>
        /// <param name="deviceID">device or channel id</param>
        /// <param name="Key">byte handed to the driver</param>
        /// <returns>status</returns>
        public static unsafe UInt32 WriteIoctlByteBuffered(UInt32 deviceID, byte Key)
        {
            IntPtr ptrconfigin;
            IntPtr pdistr = Marshal.AllocHGlobal(1);
            SBYTE_ARRAY configbuffer = new SBYTE_ARRAY(1, pdistr);
            Marshal.WriteByte(pdistr, Key);
            // Unlike WriteIoctlByte, the driver receives an SBYTE_ARRAY descriptor for the
            // one-byte buffer.
            ptrconfigin = Marshal.AllocHGlobal(Marshal.SizeOf(configbuffer));
            Marshal.StructureToPtr(configbuffer, ptrconfigin, false);


            IntPtr OutData = new IntPtr();
            UInt32 Result = PassThruIoctl(deviceID, 12, (UInt32)ptrconfigin, (UInt32)OutData);
            Marshal.FreeHGlobal(ptrconfigin);
            Marshal.FreeHGlobal(OutData);
            // The byte buffer is freed last, after the call that read it through the descriptor.
            Marshal.FreeHGlobal(pdistr);
            return Result;
        }

        /// <summary>
        ///  This function reads one specified configuration parameter of the channel (ioctl request 1).
        /// </summary>
        /// <param name="deviceID">channel id</param>
        /// <param name="ptrconfigout">parameter to read; its Value is filled by the driver</param>
        /// <returns>status</returns>
        public static unsafe UInt32 GetConfig(UInt32 deviceID, ref SCONFIG ptrconfigout)
        {
            //Config out
            IntPtr configoutPtr = Marshal.AllocHGlobal(Marshal.SizeOf(ptrconfigout));
            // The caller's Parameter is copied in so the driver knows which value to fill. The
            // driver writes Value into this same block.
            Marshal.StructureToPtr(ptrconfigout, configoutPtr, false);

            //config struct in
            SCONFIG_LIST temp = new SCONFIG_LIST(1, configoutPtr);
            IntPtr configinstruct = Marshal.AllocHGlobal(Marshal.SizeOf(temp));
            Marshal.StructureToPtr(temp, configinstruct, false);
            //Prepare for call
            IntPtr InData = new IntPtr();
            UInt32 Result = PassThruIoctl(deviceID, 1, (UInt32)configinstruct, (UInt32)InData);

            // The struct is copied back whatever the status, so Value means something only when
            // Result is 0.
            ptrconfigout = (SCONFIG)Marshal.PtrToStructure(configoutPtr, typeof(SCONFIG));
            Marshal.FreeHGlobal(configoutPtr);
            Marshal.FreeHGlobal(configinstruct);
            return Result;
        }

        /// <summary>
        /// Clears the transmit buffer of the channel (ioctl request 7).
        /// </summary>
        /// <returns>J2534 status</returns>
        public static UInt32 ClearTxBuffer(UInt32 channelID)
        {
            IntPtr NullData = new IntPtr();
            // These clear requests carry no data, so both the input and the output are null
            // pointers.
            return PassThruIoctl(channelID, 7, (UInt32)NullData, (UInt32)NullData);
        }

        /// <summary>
        /// Clears the receive buffer of the channel (ioctl request 8).
        /// </summary>
        /// <returns>J2534 status</returns>
        public static UInt32 ClearRxBuffer(UInt32 channelID)
        {
            IntPtr NullData = new IntPtr();
            return PassThruIoctl(channelID, 8, (UInt32)NullData, (UInt32)NullData);
        }

        /// <summary>
        /// Clears the periodic messages of the channel (ioctl request 9).
        /// </summary>
        /// <returns>J2534 status</returns>
        public static UInt32 ClearPeriodicMessages(UInt32 channelID)
        {
            IntPtr NullData = new IntPtr();
            return PassThruIoctl(channelID, 9, (UInt32)NullData, (UInt32)NullData);
        }

        /// <summary>
        /// Clears the message filters of the channel (ioctl request 10).
        /// </summary>
        /// <returns>J2534 status</returns>
        public static UInt32 ClearMessageFilters(UInt32 channelID)
        {
            IntPtr NullData = new IntPtr();
            return PassThruIoctl(channelID, 10, (UInt32)NullData, (UInt32)NullData);
        }

        /// <summary>
        /// Clears the functional message lookup table of the channel (ioctl request 11).
        /// </summary>
        /// <returns>J2534 status</returns>
        public static UInt32 ClearFunctionalLookup(UInt32 channelID)
        {
            IntPtr NullData = new IntPtr();
            return PassThruIoctl(channelID, 11, (UInt32)NullData, (UInt32)NullData);
        }

        /// <summary>
        /// Reads the battery voltage value reported by the device (ioctl request 3).
        /// </summary>
        /// <param name="channelID">device or channel id</param>
        /// <param name="voltage">value returned by the driver</param>
        /// <returns>J2534 status</returns>
        public static UInt32 ReadBatteryVoltage(UInt32 channelID, out UInt32 voltage)
        {
            IntPtr InData = new IntPtr();
            // The driver writes a 4-byte value here. J2534 reports the battery voltage in
            // millivolts, for example 12600 for 12.6 V.
            IntPtr OutData = Marshal.AllocHGlobal(sizeof(UInt32));
            UInt32 Result = PassThruIoctl(channelID, 3, (UInt32)InData, (UInt32)OutData);
            voltage = (UInt32)Marshal.PtrToStructure(OutData, typeof(UInt32));
            Marshal.FreeHGlobal(OutData);
            // InData is zero, so freeing it does nothing.
            Marshal.FreeHGlobal(InData);
            return Result;
        }
        #endregion



        #endregion
    }
}
