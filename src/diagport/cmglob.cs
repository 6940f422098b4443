namespace ObdDiagScanWpf.diagport.cmglob
{
    /// <summary>
    /// Flags of PASSTHRU_MSG.RxStatus (SAE J2534).
    /// </summary>
    public enum RxStatusFlags : uint
    {
        START_OF_MESSAGE = 0x02,
        TX_INDICATION = 0x08
    }

    /// <summary>
    /// Flags of PASSTHRU_MSG.TxFlags (SAE J2534).
    /// </summary>
    public enum PassthroughTxMsgFlags : uint
    {
        NONE = 0x000,
        CAN_29BIT_ID = 0x100
    }

    public enum PassthroughIoctlIdFormFlags : uint
    {
        NONE = 0
    }

    /// <summary>
    /// Configuration parameter ids of the SET_CONFIG ioctl (SAE J2534).
    /// </summary>
    public enum IoctlConfigId : uint
    {
        NODE_ADDRESS = 0x04
    }
}
