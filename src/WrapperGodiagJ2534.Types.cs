namespace ObdDiagScanWpf
{
    public sealed partial class WrapperGodiagJ2534
    {
        /// <summary>
        /// Path of the driver DLL, the one every entry point above binds to.
        /// </summary>
        public static class PassThru
        {
            public const string GodiagJ2534 = @"C:\Program Files (x86)\GODIAG\GODIAG J2534 Driver\GODIAG_PT32.dll";
        }

        /// <summary>
        /// Status codes returned by the PassThru functions (SAE J2534). The callers print a status
        /// through a cast to this type, so every code has its name.
        /// </summary>
        public enum ErrorCode : uint
        {
            STATUS_NOERROR = 0x00,
            ERR_NOT_SUPPORTED = 0x01,
            ERR_INVALID_CHANNEL_ID = 0x02,
            ERR_INVALID_PROTOCOL_ID = 0x03,
            ERR_NULL_PARAMETER = 0x04,
            ERR_INVALID_IOCTL_VALUE = 0x05,
            ERR_INVALID_FLAGS = 0x06,
            ERR_FAILED = 0x07,
            ERR_DEVICE_NOT_CONNECTED = 0x08,
            ERR_TIMEOUT = 0x09,
            ERR_INVALID_MSG = 0x0A,
            ERR_INVALID_TIME_INTERVAL = 0x0B,
            ERR_EXCEEDED_LIMIT = 0x0C,
            ERR_INVALID_MSG_ID = 0x0D,
            ERR_DEVICE_IN_USE = 0x0E,
            ERR_INVALID_IOCTL_ID = 0x0F,
            ERR_BUFFER_EMPTY = 0x10,
            ERR_BUFFER_FULL = 0x11,
            ERR_BUFFER_OVERFLOW = 0x12,
            ERR_PIN_INVALID = 0x13,
            ERR_CHANNEL_IN_USE = 0x14,
            ERR_MSG_PROTOCOL_ID = 0x15,
            ERR_INVALID_FILTER_ID = 0x16,
            ERR_NO_FLOW_CONTROL = 0x17,
            ERR_NOT_UNIQUE = 0x18,
            ERR_INVALID_BAUDRATE = 0x19,
            ERR_INVALID_DEVICE_ID = 0x1A
        }

        /// <summary>
        /// Protocol ids of PassThruConnect and of PASSTHRU_MSG.ProtocolID (SAE J2534).
        /// </summary>
        public enum ProtocolID : uint
        {
            J1850VPW = 1,
            J1850PWM = 2,
            ISO9141 = 3,
            ISO14230 = 4,
            CAN = 5
        }

        /// <summary>
        /// Filter types of PassThruStartMsgFilter (SAE J2534).
        /// </summary>
        public enum Filter : uint
        {
            PASS_FILTER = 1
        }

        public const uint FLOW_CONTROL_FILTER = 3;
    }
}
