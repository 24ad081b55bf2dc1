namespace Microsoft.WirelessDisplay.SharedLibrary.Models
{
    /// <summary>
    /// Device Version info
    /// </summary>
    public class DeviceVersionInfo
    {
        /// <summary>
        /// Gets or sets version
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets device type
        /// </summary>
        public string Type { get; set; }
    }
}
