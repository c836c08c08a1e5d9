namespace QuanoTia.ControlCommunication
{
    /// <summary>
    /// Control channel type codes. This enum is separate from QuanoTia.PacketType and reuses some of
    /// its names with different numbers, so always qualify it by namespace.
    /// </summary>
    public enum PacketType
    {
        Invalid = 0,
        RequestStatistics = 1,
        Statistics =2,
        RequestGateways = 3,
        GatewayInfo = 4,
        ConfigureGateway = 5,
        RequestBaudrates = 6,
        BaudrateInfo = 7,

        Acknowledge = 8,

        /// <summary>
        /// The value 9 is not used.
        /// </summary>
        SysaTixState = 10,
        RequestBusState = 11,
        BusState = 12,
        ControlCanCoupler =13,

        SetBaudrate = 14,
        ToggleMode = 15,
        ToggleTxEcho = 16,

        SysaTixSidState = 17,
        
        RequestFirmwareUpdate = 18,
        UpdateState = 19,
        /// <summary>
        /// The file transfer group begins at 50, leaving 20..49 free.
        /// </summary>
        FileTransferRequest = 50,
        FileTransferResponse = 51,
        ObjectData = 52,
        FileTransferError = 53,
        ProgressPacket = 54,
        ReadWriteValue = 55
    }
}
