namespace Microsoft.WirelessDisplay.SharedLibrary.Helper
{
    /// <summary>
    /// Device connection status.
    /// </summary>
    public enum DeviceConnectionStatus
    {
        /// <summary>
        /// Ready to connect enum value with HDMI active.
        /// </summary>
        ReadyToConnectHdmiActive,

        /// <summary>
        /// Ready to connect enum value with HDMI inactive.
        /// </summary>
        ReadyToConnectHdmiInactive,

        /// <summary>
        /// Ready to connect.
        /// </summary>
        ReadyToConnect,

        /// <summary>
        /// Connected enum value.
        /// </summary>
        Connected,

        /// <summary>
        /// OutOfRange enum value.
        /// </summary>
        OutOfRange,

        /// <summary>
        /// Invalid enum value.
        /// </summary>
        Invalid
    }

    /// <summary>
    /// Heartbeat type to define different signals.
    /// </summary>
    public enum DeviceHeartbeatType
    {
        /// <summary>
        /// BT beacon heartbeat type.
        /// </summary>
        BTBeacon,

        /// <summary>
        /// UDP light weight operation heartbeat type.
        /// </summary>
        UDP,
    }
}
