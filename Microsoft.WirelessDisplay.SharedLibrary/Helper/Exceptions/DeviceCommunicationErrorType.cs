namespace Microsoft.WirelessDisplay.SharedLibrary.Helper.Exceptions
{
    /// <summary>
    /// Error type for response error message
    /// </summary>
    public enum DeviceCommunicationErrorType
    {
        /// <summary>
        /// null
        /// </summary>
        None = 0,

        /// <summary>
        /// Unable to install update since the image content (checksum verified) is not verified as a valid firmware image for the device
        /// </summary>
        FirmwareUpdateImageContentError = -1,

        /// <summary>
        /// Unable to receive data since the image chunk is failed to write to RAM.
        /// </summary>
        WriteToRamError = -2,

        /// <summary>
        /// Failed to change device name.
        /// </summary>
        NewDeviceNameError = -3,

        /// <summary>
        /// Input current password error.
        /// </summary>
        InputPasswordError = -4,

        /// <summary>
        /// Firmware update failed, but we don't have a lot of information about why it failed.
        /// </summary>
        FirmwareUpdateError = -5,

        /// <summary>
        /// Input old password error when modify password.
        /// </summary>
        OldPasswordError = -6,

        /// <summary>
        /// Input the wrong password format when modify password.
        /// </summary>
        NewPasswordFormatError = -7,

        /// <summary>
        /// Changing setting failed, but we don't have a lot of information about why it failed.
        /// </summary>
        SettingChangeFailed = -8,

        /// <summary>
        ///  Firmware update aborted by device, could because the update is incorrect, or forced aborted by a third party
        /// </summary>
        FirmwareUpdateAborted = -9,

        /// <summary>
        /// Factory HDCP return error because device is not password protected state
        /// </summary>
        FirmwareIsNotPasswordProtected = -10,

        /// <summary>
        /// Figo firmware error in ending Miracast session
        /// </summary>
        FirmwareErrorInEndingMiracastSession = -11,

        /// <summary>
        /// Firmware got an EnableHDCP when it is not in the Projection mode
        /// </summary>
        FirmwareIsNotInProjectionMode = -12,

        /// <summary>
        /// Last firmware update is still processing.
        /// </summary>
        FirmwareIsProcessingLastFirmwareUpdate = -13,

        /// <summary>
        /// Http communication returns other error message
        /// </summary>
        UpdateFirmwareUpdateTaskCrash = -100,

        /// <summary>
        /// Response datatype is not JSON
        /// </summary>
        GetResponseJsonError = -101,

        /// <summary>
        /// Http server is not reachable or not responding
        /// </summary>
        HttpServerNotResponse = -102,

        /// <summary>
        /// The message could not be written to the adapter
        /// </summary>
        FailToWriteMessageToAdapter = -103,

        /// <summary>
        /// Invalid error enum data from device
        /// </summary>
        InvalidErrorType = -999
    }
}
