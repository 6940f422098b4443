/*
 * Wraps the pass-thru vehicle-interface functions exported by a native DLL at a fixed install
 * path, giving managed callers static methods that return the native status code unchanged. Each
 * wrapper allocates unmanaged buffers with AllocHGlobal, copies inputs into them, passes their
 * addresses as UInt32 values, reads outputs back and frees the buffers before returning. The
 * structs mirror the native layouts byte for byte. Calls chain through IDs: OpenDevice yields the
 * device ID that ConnectDevice needs, ConnectDevice yields the channel ID that reading, writing,
 * filters and most ioctl wrappers take, and DisconnectDevice and CloseDevice take those IDs back.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace CanMonitor
{
    /// <summary>
    /// Every method is static and the class keeps no state, so callers hold the device, channel,
    /// filter and periodic message IDs themselves.
    /// </summary>
    public sealed class WrapperGodiagJ2534
    {
        /// <summary>
        /// The DllImport attributes below all bind to this absolute path; IsDriverInstalled checks
        /// a separate path taken from StringTable, not this constant.
        /// </summary>
        private const string DllPath = @"C:\Program Files (x86)\GODIAG\GODIAG J2534 Driver\GODIAG_PT32.dll";

        /// <summary>
        /// Parameter ID and value pair, 8 bytes; SetConfig and GetConfig place one of these in
        /// unmanaged memory and point a SCONFIG_LIST at it.
        /// </summary>
        [Serializable, StructLayout(LayoutKind.Sequential, Size = 8)]
        public struct SCONFIG
        {
            public UInt32 Parameter;
            public UInt32 Value;

            public SCONFIG(UInt32 parameter, UInt32 value)
            {
                Parameter = parameter;
                Value = value;
            }
        }

        /// <summary>
        /// Count plus the address of an SCONFIG array; the constructor truncates the IntPtr to 32
        /// bits, so the layout stays the 8 bytes the Size attribute declares.
        /// </summary>
        [Serializable, StructLayout(LayoutKind.Sequential, Size = 8)]
        public struct SCONFIG_LIST
        {
            public UInt32 NumOfParams;
            public UInt32 ConfigPtr;

            public SCONFIG_LIST(UInt32 NumOfParams, IntPtr ConfigPtr)
            {
                this.NumOfParams = NumOfParams;
                this.ConfigPtr = (UInt32)ConfigPtr;
            }
        }

        /// <summary>
        /// Byte count plus a 32-bit address of the bytes, used as the input and output descriptors
        /// of the byte ioctls in FiveBaudInit and SetParameterByte2.
        /// </summary>
        [Serializable, StructLayout(LayoutKind.Sequential, Size = 8)]
        public struct SBYTE_ARRAY
        {
            public UInt32 NumOfBytes;
            public UInt32 BytePtr;

            public SBYTE_ARRAY(UInt32 NumOfBytes, IntPtr BytePtr)
            {
                this.NumOfBytes = NumOfBytes;
                this.BytePtr = (UInt32)BytePtr;
            }
        }

        /// <summary>
        /// Six UInt32 header fields take 24 bytes and Data takes 4096 + 32 = 4128, giving the
        /// declared 4152; ReadMessages and WriteMessages step through native arrays by this size.
        /// </summary>
        [Serializable, StructLayout(LayoutKind.Sequential, Size = 4152)]
        public struct PASSTHRU_MSG
        {
            public UInt32 ProtocolID;
            public UInt32 RxStatus;
            public UInt32 TxFlags;
            public UInt32 Timestamp;
            public UInt32 DataSize;
            public UInt32 ExtraDataIndex;
            /// <summary>
            /// StructureToPtr throws when Data holds fewer than SizeConst elements, so any message
            /// marshaled out needs a Data array of length 4128, as the wrappers here build it.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4096 + 32,
             ArraySubType = UnmanagedType.I1)]
            #region Data
            public byte[] Data;
            #endregion

            /// <summary>
            /// Value sets only the Data length and every header field starts at zero; the wrappers
            /// in this class always pass 4128 to match SizeConst.
            /// </summary>
            public PASSTHRU_MSG(int Value)
            {
                ProtocolID = 0x00;
                RxStatus = 0x00;
                TxFlags = 0x00;
                Timestamp = 0x00;
                DataSize = 0x00;
                ExtraDataIndex = 0x00;
                Data = new byte[Value];
            }
        }

        /// <summary>
        /// OpenDevice passes Name as null, and DeviceID points at 4 bytes that the DLL fills; the
        /// other imports take addresses as plain UInt32 values rather than typed pointers.
        /// </summary>
        [DllImport(DllPath)]
        unsafe private static extern UInt32 PassThruOpen(void* Name, UInt32* DeviceID);

        [DllImport(DllPath)]
        private static extern UInt32 PassThruClose(UInt32 DeviceID);

        [DllImport(DllPath)]
        private static extern UInt32 PassThruConnect(UInt32 DeviceID, UInt32 ProtocolID, UInt32 Flags, UInt32 BaudRate, UInt32 pChannelID);

        [DllImport(DllPath)]
        private static extern UInt32 PassThruDisconnect(UInt32 ChannelID);

        [DllImport(DllPath)]
        private static extern UInt32 PassThruReadMsgs(UInt32 ChannelID, UInt32 pMsg, UInt32 pNumMsgs, UInt32 pTimeout);

        [DllImport(DllPath)]
        private static extern UInt32 PassThruWriteMsgs(UInt32 ChannelID, UInt32 pMsg, UInt32 pNumMsgs, UInt32 pTimeout);

        [DllImport(DllPath)]
        private static extern UInt32 PassThruStartPeriodicMsg(UInt32 ChannelID, UInt32 pMsg, UInt32 pMsgID, UInt32 pTimeInterval);

        [DllImport(DllPath)]
        private static extern UInt32 PassThruStopPeriodicMsg(UInt32 ChannelID, UInt32 MsgID);

        [DllImport(DllPath)]
        private static extern UInt32 PassThruStartMsgFilter(UInt32 ChannelID, UInt32 FilterType, UInt32 MaskMsg, UInt32 PatternMsg, UInt32 FlowControlMsg, UInt32 pMsgID);

        [DllImport(DllPath)]
        private static extern UInt32 PassThruStopMsgFilter(UInt32 ChannelID, UInt32 MsgID);

        [DllImport(DllPath)]
        private static extern UInt32 PassThruReadVersion(UInt32 DeviceID, UInt32 pFirmwareVersion, UInt32 pDLLVersion, UInt32 pApiVersion);

        [DllImport(DllPath)]
        private static extern UInt32 PassThruGetLastError(UInt32 pErrorDescription);

        [DllImport(DllPath)]
        private static extern UInt32 PassThruIoctl(UInt32 ChannelID, UInt32 IoctlID, UInt32 pInput, UInt32 pOutput);

        /// <summary>
        /// Only tests that the StringTable path exists; it neither loads the DLL nor looks at
        /// DllPath.
        /// </summary>
        public static bool IsDriverInstalled()
        {
            return System.IO.File.Exists(StringTable.ge(617570487));
        }

        unsafe public static UInt32 OpenDevice(out UInt32 DeviceID)
        {
            UInt32 ret;

            // AllocHGlobal does not zero its memory, so if PassThruOpen writes nothing, DeviceID
            // carries leftover bytes; the ID is meaningful only when ret reports success.
            IntPtr DeviceID_local = Marshal.AllocHGlobal(4);
            ret = PassThruOpen(null, (UInt32*)DeviceID_local);
            DeviceID = (UInt32)Marshal.PtrToStructure(DeviceID_local, typeof(UInt32));
            Marshal.FreeHGlobal(DeviceID_local);
            return ret;
        }

        public static UInt32 ConnectDevice(UInt32 DeviceID, UInt32 ProtocolID, UInt32 Flags, UInt32 BaudRate, out UInt32 ChannelID)
        {
            UInt32 ret;

            // Same out-buffer pattern as OpenDevice; the channel ID read back is what
            // ReadMessages, WriteMessages, the filter and periodic wrappers and DisconnectDevice
            // take.
            IntPtr ChannelID_local = Marshal.AllocHGlobal(4);
            ret = PassThruConnect(DeviceID, ProtocolID, Flags, BaudRate, (UInt32)ChannelID_local);
            ChannelID = (UInt32)Marshal.PtrToStructure(ChannelID_local, typeof(UInt32));
            Marshal.FreeHGlobal(ChannelID_local);
            return ret;
        }

        public static UInt32 CloseDevice(UInt32 DeviceID)
        {
            return PassThruClose(DeviceID);
        }

        public static UInt32 DisconnectDevice(UInt32 ChannelID)
        {
            return PassThruDisconnect(ChannelID);
        }

        unsafe public static UInt32 ReadMessages(UInt32 ChannelID, out PASSTHRU_MSG[] Message, ref UInt32 NumMessages, UInt32 Timeout)
        {
            PASSTHRU_MSG passthrumsg = new PASSTHRU_MSG(4128);

            // NumMessages is the capacity going in: with 10 the buffer is 10 × 4152 = 41520 bytes.
            // The Int16 cast limits the usable range to 32767.
            IntPtr Message_external_i = Marshal.AllocHGlobal((Int16)NumMessages * Marshal.SizeOf(passthrumsg));

            IntPtr NumMessages_local = Marshal.AllocHGlobal(4);
            // The count travels through its own 4-byte buffer because the DLL writes back how many
            // messages it actually placed in the block.
            Marshal.StructureToPtr((UInt32)NumMessages, NumMessages_local, false);

            UInt32 ret = PassThruReadMsgs(ChannelID, (UInt32)Message_external_i, (UInt32)NumMessages_local, Timeout);
            // After the call NumMessages holds the number read, so if 3 of 10 arrive the returned
            // array has 3 elements and the other 7 slots of the buffer are never read.
            NumMessages = (UInt32)Marshal.PtrToStructure(NumMessages_local, typeof(UInt32));

            Marshal.FreeHGlobal(NumMessages_local);

            Message = new PASSTHRU_MSG[NumMessages];
            for (UInt32 i = 0; i < NumMessages; i++)
            {
                Message[i] = new PASSTHRU_MSG(4128);

                // Message i starts i × 4152 bytes after the buffer base, computed on the 32-bit
                // address.
                IntPtr Message_local = new IntPtr((UInt32)Message_external_i + i * Marshal.SizeOf(passthrumsg));
                Message[i] = (PASSTHRU_MSG)Marshal.PtrToStructure(Message_local, typeof(PASSTHRU_MSG));
            }
            Marshal.FreeHGlobal(Message_external_i);

            return ret;
        }

        unsafe public static UInt32 WriteMessages(UInt32 ChannelID, PASSTHRU_MSG[] Message, ref UInt32 NumMessages, UInt32 Timeout)
        {
            PASSTHRU_MSG passthrumsg = new PASSTHRU_MSG(4128);

            // Message must hold at least NumMessages entries, each with a 4128-byte Data array,
            // because all of them are marshaled into one contiguous block before the call.
            IntPtr Message_external_i = Marshal.AllocHGlobal((Int16)NumMessages * Marshal.SizeOf(passthrumsg));

            IntPtr NumMessages_local = Marshal.AllocHGlobal(4);
            Marshal.StructureToPtr((UInt32)NumMessages, NumMessages_local, false);

            for (UInt32 i = 0; i < NumMessages; i++)
            {
                IntPtr Message_local = new IntPtr((UInt32)Message_external_i + i * Marshal.SizeOf(passthrumsg));
                Marshal.StructureToPtr(Message[i], Message_local, false);
            }

            UInt32 ret = PassThruWriteMsgs(ChannelID, (UInt32)Message_external_i, (UInt32)NumMessages_local, Timeout);
            // On return NumMessages holds the count the DLL reports, which can be lower than the
            // number passed in.
            NumMessages = (UInt32)Marshal.PtrToStructure(NumMessages_local, typeof(UInt32));

            Marshal.FreeHGlobal(NumMessages_local);
            Marshal.FreeHGlobal(Message_external_i);

            return ret;
        }

        unsafe public static UInt32 StartPeriodicMessage(UInt32 ChannelID, PASSTHRU_MSG Message, out UInt32 MessageID, UInt32 TimeInterval)
        {
            // The message lives in unmanaged memory only for the call and is freed afterwards; the
            // ID read into MessageID is the handle StopPeriodicMessage takes.
            IntPtr Message_local = Marshal.AllocHGlobal(Marshal.SizeOf(Message));
            IntPtr MessageID_local = Marshal.AllocHGlobal(4);

            Marshal.StructureToPtr(Message, Message_local, false);

            UInt32 ret = PassThruStartPeriodicMsg(ChannelID, (UInt32)Message_local, (UInt32)MessageID_local, TimeInterval);
            MessageID = (UInt32)Marshal.PtrToStructure(MessageID_local, typeof(UInt32));

            Marshal.FreeHGlobal(MessageID_local);
            Marshal.FreeHGlobal(Message_local);

            return ret;
        }

        public static UInt32 StopPeriodicMessage(UInt32 ChannelID, UInt32 MessageID)
        {
            return PassThruStopPeriodicMsg(ChannelID, MessageID);
        }

        unsafe public static UInt32 StartMessageFilter(UInt32 ChannelID, UInt32 FilterType, PASSTHRU_MSG MaskMsg, PASSTHRU_MSG PatternMsg, PASSTHRU_MSG FlowControlMsg, out UInt32 MessageID)
        {
            IntPtr MaskMsg_local = Marshal.AllocHGlobal(Marshal.SizeOf(MaskMsg));
            Marshal.StructureToPtr(MaskMsg, MaskMsg_local, false);

            IntPtr PatternMsg_local = Marshal.AllocHGlobal(Marshal.SizeOf(PatternMsg));
            Marshal.StructureToPtr(PatternMsg, PatternMsg_local, false);

            IntPtr FlowControlMsg_local;
            // Filter types 1 and 2 send a null flow-control pointer; any other type gets a
            // marshaled FlowControlMsg, so callers using such a type supply a complete message.
            if ((FilterType == 0x02) || (FilterType == 0x01)) // Pass-Through, Block Filter
            {
                FlowControlMsg_local = new IntPtr(null);
            }
            else
            {
                FlowControlMsg_local = Marshal.AllocHGlobal(Marshal.SizeOf(FlowControlMsg));
                Marshal.StructureToPtr(FlowControlMsg, FlowControlMsg_local, false);
            }

            IntPtr MessageID_local = Marshal.AllocHGlobal(4);

            UInt32 ret = PassThruStartMsgFilter(ChannelID, FilterType, (UInt32)MaskMsg_local, (UInt32)PatternMsg_local, (UInt32)FlowControlMsg_local, (UInt32)MessageID_local);
            // MessageID is the handle StopMessageFilter takes to remove this filter.
            MessageID = (UInt32)Marshal.PtrToStructure(MessageID_local, typeof(UInt32));

            Marshal.FreeHGlobal(MessageID_local);
            Marshal.FreeHGlobal(MaskMsg_local);
            Marshal.FreeHGlobal(PatternMsg_local);
            // When no flow-control buffer was allocated this receives IntPtr.Zero, which
            // FreeHGlobal ignores.
            Marshal.FreeHGlobal(FlowControlMsg_local);

            return ret;
        }

        public static UInt32 StopMessageFilter(UInt32 ChannelID, UInt32 MessageID)
        {
            return PassThruStopMsgFilter(ChannelID, MessageID);
        }

        public static UInt32 StartMessageFilter(UInt32 ChannelID, UInt32 Type, UInt32 MaskMsg)
        {
            return PassThruStartMsgFilter(ChannelID, Type, MaskMsg, 0, 0, 0);
        }

        public static UInt32 ReadVersion(UInt32 DeviceID, out String FirmwareVersion, out String DLLVersion, out String ApiVersion)
        {
            // Each version string gets a 255-byte buffer read back as null-terminated ANSI, so the
            // DLL has to end each string within 255 bytes; if the call writes nothing, the strings
            // come from uninitialised memory.
            IntPtr FirmwareVersion_local = Marshal.AllocHGlobal(255);
            IntPtr DLLVersion_local = Marshal.AllocHGlobal(255);
            IntPtr ApiVersion_local = Marshal.AllocHGlobal(255);

            UInt32 ret = PassThruReadVersion(DeviceID, (UInt32)FirmwareVersion_local, (UInt32)DLLVersion_local, (UInt32)ApiVersion_local);

            FirmwareVersion = Marshal.PtrToStringAnsi(FirmwareVersion_local);
            DLLVersion = Marshal.PtrToStringAnsi(DLLVersion_local);
            ApiVersion = Marshal.PtrToStringAnsi(ApiVersion_local);

            Marshal.FreeHGlobal(FirmwareVersion_local);
            Marshal.FreeHGlobal(DLLVersion_local);
            Marshal.FreeHGlobal(ApiVersion_local);

            return ret;
        }

        public static UInt32 GetLastError(out String ErrorDescription)
        {
            // Same 255-byte ANSI buffer scheme as ReadVersion; the text is read back whatever ret
            // is.
            IntPtr ErrorDescription_local = Marshal.AllocHGlobal(255);

            UInt32 ret = PassThruGetLastError((UInt32)ErrorDescription_local);
            ErrorDescription = Marshal.PtrToStringAnsi(ErrorDescription_local);

            Marshal.FreeHGlobal(ErrorDescription_local);

            return ret;
        }

        public static UInt32 FiveBaudInit(UInt32 DeviceID, out byte KeyWord1, out byte KeyWord2)
        {
            // Two levels of indirection: raw buffers hold one fixed input byte and two output
            // bytes, and SBYTE_ARRAY structs describing them are copied to separate buffers whose
            // addresses go to the ioctl.
            IntPtr inPointer_local = Marshal.AllocHGlobal(1);
            SBYTE_ARRAY inPointer = new SBYTE_ARRAY(1, inPointer_local);
            Marshal.WriteByte(inPointer_local, (byte)0x33);
            IntPtr outPointer_local = Marshal.AllocHGlobal(2);
            SBYTE_ARRAY outPointer = new SBYTE_ARRAY(2, outPointer_local);

            // DeviceId_local receives the input SBYTE_ARRAY and outPointer_Local the output one;
            // the ioctl itself gets DeviceID as its first argument.
            IntPtr DeviceId_local = Marshal.AllocHGlobal(Marshal.SizeOf(inPointer));
            IntPtr outPointer_Local = Marshal.AllocHGlobal(Marshal.SizeOf(outPointer));
            Marshal.StructureToPtr(inPointer, DeviceId_local, false);
            Marshal.StructureToPtr(outPointer, outPointer_Local, false);

            UInt32 ret = PassThruIoctl(DeviceID, 0x04, (UInt32)DeviceId_local, (UInt32)outPointer_Local);
            // The two key bytes are read from the raw output buffer, not from the struct, so both
            // have to be read before the four buffers are freed below.
            KeyWord1 = Marshal.ReadByte(outPointer_local);
            KeyWord2 = Marshal.ReadByte(new IntPtr((UInt32)outPointer_local + 1));

            Marshal.FreeHGlobal(DeviceId_local);
            Marshal.FreeHGlobal(outPointer_Local);
            Marshal.FreeHGlobal(inPointer_local);
            Marshal.FreeHGlobal(outPointer_local);

            return ret; 
        }

        unsafe public static UInt32 FiveBaudInit(UInt32 ChannelID, PASSTHRU_MSG MessageIn, out PASSTHRU_MSG MessageOut)
        {
            // MessageOut is assigned first because Marshal.SizeOf reads it a few lines down and an
            // out parameter must be assigned before use; the driver-filled buffer later replaces
            // it.
            MessageOut = new PASSTHRU_MSG(4128);

            IntPtr MsgIn_local = Marshal.AllocHGlobal(Marshal.SizeOf(MessageIn));
            IntPtr MsgOut_local = Marshal.AllocHGlobal(Marshal.SizeOf(MessageOut));

            Marshal.StructureToPtr(MessageIn, MsgIn_local, false);

            UInt32 ret = PassThruIoctl(ChannelID, 0x0004, (UInt32)MsgIn_local, (UInt32)MsgOut_local);
            // Only MsgOut_local is read back; any change the DLL makes to the MessageIn buffer is
            // dropped.
            MessageOut = (PASSTHRU_MSG)Marshal.PtrToStructure(MsgOut_local, typeof(PASSTHRU_MSG));

            Marshal.FreeHGlobal(MsgIn_local);
            Marshal.FreeHGlobal(MsgOut_local);

            return ret;
        }

        /// <summary>
        /// Same in/out PASSTHRU_MSG pattern as the second FiveBaudInit, differing only in ioctl
        /// 0x0005.
        /// </summary>
        unsafe public static UInt32 FastInit(UInt32 ChannelID, PASSTHRU_MSG MessageIn, out PASSTHRU_MSG MessageOut)
        {
            MessageOut = new PASSTHRU_MSG(4128);

            IntPtr MsgIn_local = Marshal.AllocHGlobal(Marshal.SizeOf(MessageIn));
            IntPtr MsgOut_local = Marshal.AllocHGlobal(Marshal.SizeOf(MessageOut));

            Marshal.StructureToPtr(MessageIn, MsgIn_local, false);

            UInt32 ret = PassThruIoctl(ChannelID, 0x0005, (UInt32)MsgIn_local, (UInt32)MsgOut_local);
            MessageOut = (PASSTHRU_MSG)Marshal.PtrToStructure(MsgOut_local, typeof(PASSTHRU_MSG));

            Marshal.FreeHGlobal(MsgIn_local);
            Marshal.FreeHGlobal(MsgOut_local);

            return ret;
        }

        unsafe public static UInt32 SetConfig(UInt32 ChannelID, SCONFIG ScConfig)
        {
            IntPtr SConfig_local = Marshal.AllocHGlobal(Marshal.SizeOf(ScConfig));
            Marshal.StructureToPtr(ScConfig, SConfig_local, false);
            // A list of exactly one SCONFIG: the list holds the address of the single entry, and
            // the list's own address is what the ioctl receives, with a null output.
            SCONFIG_LIST SConfig = new SCONFIG_LIST(0x01, SConfig_local);
            IntPtr SConfigList_local = Marshal.AllocHGlobal(Marshal.SizeOf(SConfig));
            Marshal.StructureToPtr(SConfig, SConfigList_local, false);

            IntPtr nulpointer_local = new IntPtr(null);

            UInt32 ret = PassThruIoctl(ChannelID, 0x02, (UInt32)SConfigList_local, (UInt32)nulpointer_local);

            Marshal.FreeHGlobal(SConfig_local);
            Marshal.FreeHGlobal(SConfigList_local);

            return ret;
        }

        unsafe public static UInt32 SetParameterByte(UInt32 ChannelID, byte Parameter)
        {
            // Passes the address of one raw byte; SetParameterByte2 sends the same ioctl 0x0C but
            // with the byte wrapped in an SBYTE_ARRAY.
            IntPtr inPointer_local = Marshal.AllocHGlobal(1);
            Marshal.WriteByte(inPointer_local, Parameter);

            IntPtr nulpointer_local = new IntPtr(null);

            UInt32 ret = PassThruIoctl(ChannelID, 0x0C, (UInt32)inPointer_local, (UInt32)nulpointer_local);

            Marshal.FreeHGlobal(inPointer_local);
            // nulpointer_local is IntPtr.Zero, so this FreeHGlobal does nothing.
            Marshal.FreeHGlobal(nulpointer_local);

            return ret;
        }

        unsafe public static UInt32 SetParameterByte2(UInt32 ChannelID, byte OnBuss)
        {
            IntPtr inPointer_local = Marshal.AllocHGlobal(1);
            // inPointer_local holds the byte and inPointer_value holds the struct pointing at it;
            // both stay allocated until the ioctl returns.
            SBYTE_ARRAY inPointer = new SBYTE_ARRAY(1, inPointer_local);
            Marshal.WriteByte(inPointer_local, OnBuss);

            IntPtr inPointer_value = Marshal.AllocHGlobal(Marshal.SizeOf(inPointer));
            Marshal.StructureToPtr(inPointer, inPointer_value, false);

            IntPtr nulpointer_local = new IntPtr(null);

            UInt32 ret = PassThruIoctl(ChannelID, 0x0C, (UInt32)inPointer_value, (UInt32)nulpointer_local);

            Marshal.FreeHGlobal(inPointer_local);
            Marshal.FreeHGlobal(inPointer_value);

            return ret;
        }

        unsafe public static UInt32 GetConfig(UInt32 ChannelID, ref SCONFIG ScConfig)
        {
            IntPtr SConfig_local = Marshal.AllocHGlobal(Marshal.SizeOf(ScConfig));
            Marshal.StructureToPtr(ScConfig, SConfig_local, false);
            SCONFIG_LIST SConfig = new SCONFIG_LIST(0x01, SConfig_local);
            IntPtr SConfigList_local = Marshal.AllocHGlobal(Marshal.SizeOf(SConfig));
            Marshal.StructureToPtr(SConfig, SConfigList_local, false);

            IntPtr nulpointer_local = new IntPtr(null);

            // The DLL writes into the SCONFIG entry the list points at, so the result is read back
            // from SConfig_local rather than the list buffer, replacing ScConfig with whatever the
            // DLL left there.
            UInt32 ret = PassThruIoctl(ChannelID, 0x01, (UInt32)SConfigList_local, (UInt32)nulpointer_local);
            ScConfig = (SCONFIG)Marshal.PtrToStructure(SConfig_local, typeof(SCONFIG));

            Marshal.FreeHGlobal(SConfig_local);
            Marshal.FreeHGlobal(SConfigList_local);

            return ret;
        }

        /// <summary>
        /// Like the other Clear wrappers, sends a bare ioctl code with zero input and output
        /// pointers; only the code differs, running 0x07 to 0x0B.
        /// </summary>
        unsafe public static UInt32 ClearTxBuffer(UInt32 ChannelID)
        {
            IntPtr nulpointer_local = new IntPtr(null);

            UInt32 ret = PassThruIoctl(ChannelID, 0x0007, (UInt32)nulpointer_local, (UInt32)nulpointer_local);

            return ret;
        }

        unsafe public static UInt32 ClearRxBuffer(UInt32 ChannelID)
        {
            IntPtr nulpointer_local = new IntPtr(null);

            UInt32 ret = PassThruIoctl(ChannelID, 0x0008, (UInt32)nulpointer_local, (UInt32)nulpointer_local);

            return ret;
        }

        unsafe public static UInt32 ClearPeriodicMessages(UInt32 ChannelID)
        {
            IntPtr nulpointer_local = new IntPtr(null);

            UInt32 ret = PassThruIoctl(ChannelID, 0x0009, (UInt32)nulpointer_local, (UInt32)nulpointer_local);

            return ret;
        }

        unsafe public static UInt32 ClearMessageFilters(UInt32 ChannelID)
        {
            IntPtr nulpointer_local = new IntPtr(null);

            UInt32 ret = PassThruIoctl(ChannelID, 0x000A, (UInt32)nulpointer_local, (UInt32)nulpointer_local);

            return ret;
        }

        unsafe public static UInt32 ClearFunctionalMessageLookup(UInt32 ChannelID)
        {
            IntPtr nulpointer_local = new IntPtr(null);

            UInt32 ret = PassThruIoctl(ChannelID, 0x000B, (UInt32)nulpointer_local, (UInt32)nulpointer_local);

            return ret;
        }

        unsafe public static UInt32 ReadBatteryVoltage(UInt32 DeviceID, out UInt32 Voltage)
        {
            IntPtr nulpointer_local = new IntPtr(null);
            IntPtr Voltage_local = Marshal.AllocHGlobal(4);

            // DeviceID goes in the ioctl's channel slot, and the 4-byte result is read as a UInt32
            // whatever ret is, so Voltage is meaningful only on success.
            UInt32 ret = PassThruIoctl(DeviceID, 0x0003, (UInt32)nulpointer_local, (UInt32)Voltage_local);
            Voltage = (UInt32)Marshal.PtrToStructure(Voltage_local, typeof(UInt32));

            Marshal.FreeHGlobal(Voltage_local);
            Marshal.FreeHGlobal(nulpointer_local);

            return ret;
        }
    }
}
