using System;

namespace Microsoft.WirelessDisplay.SharedLibrary.Models
{
    /// <summary>
    /// Version Helper Info
    /// </summary>
    public class VersionHelperInfo
    {
        /// <summary>
        /// Gets or sets a value indicating whether it is equal to latest
        /// </summary>
        public bool IsDongleVersionBiggerAndEqualCloudVersion { get; set; }

        /// <summary>
        /// Gets or sets latest firmware version
        /// </summary>
        public string LatestFirmwareVersion { get; set; }

        /// <summary>
        /// Gets or sets latest firmware update date
        /// </summary>
        public DateTime LatestFirmwareUpdateDate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether need download firmware file
        /// </summary>
        public bool NeedDownloadFirmwareFile { get; set; }

        /// <summary>
        /// Gets or sets latest firmware package size
        /// </summary>
        public int LatestFirmwarePackageSize { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether need update firmware
        /// </summary>
        public bool NeedUpdateFirmwareToDevice { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether download is not finish
        /// </summary>
        public bool IsPreviousDownloadNotFinish { get; set; }
    }
}
