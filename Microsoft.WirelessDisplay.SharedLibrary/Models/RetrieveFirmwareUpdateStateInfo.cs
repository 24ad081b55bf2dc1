namespace Microsoft.WirelessDisplay.SharedLibrary.Models
{
    /// <summary>
    /// Retrieve Firmware Update state info
    /// </summary>
    public class RetrieveFirmwareUpdateStateInfo
    {
        /// <summary>
        /// Gets or sets state
        /// </summary>
        public int State;

        /// <summary>
        /// Gets or sets error code
        /// </summary>
        public int ErrorCode;

        /// <summary>
        /// Gets or sets progress
        /// </summary>
        public int Progress;
    }
}
