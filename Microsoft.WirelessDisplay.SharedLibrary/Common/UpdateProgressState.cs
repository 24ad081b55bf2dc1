namespace Microsoft.WirelessDisplay.SharedLibrary.Common
{
    /// <summary>
    /// FW update progress state.
    /// </summary>
    public enum UpdateProgressState
    {
        /// <summary>
        /// Init state.
        /// </summary>
        None,

        /// <summary>
        /// The adapter is receiving the update image file.
        /// </summary>
        ReceivingUpdateImageFile,

        /// <summary>
        /// The adapter receives the update file completed and ready to begin writing firmware.
        /// </summary>
        BeginWriteFirmware,

        /// <summary>
        /// The adapter writes firmware completed.
        /// </summary>
        WriteFirmwareFinish,

        /// <summary>
        /// Update succeed delay second time to prepare reboot.
        /// </summary>
        UpdateSucceedDelaySecondTimePrepareReboot,

        /// <summary>
        /// Update failed delay second time to prepare reboot.
        /// </summary>
        UpdateFailedDelaySecondTimePrepareReboot,

        /// <summary>
        /// FW must postpone reboot, because OTA site is calling adapter.
        /// </summary>
        UpdateSucceedHoldReboot,

        /// <summary>
        /// This state is to indicate that FW has successfully downloaded the package.
        /// </summary>
        ReceiviedUpdateImageFile = 999
    }
}
