/*
 * Holds one download's timestamp and byte size, with a link to the previous download so records
 * can form a backward chain.
 */
using System;

namespace Microsoft.WirelessDisplay.SharedLibrary.Helper
{
    public class DownloadPackageInformation
    {
        public DownloadPackageInformation PreviousDownload { get; set; }
        public DateTime DownloadPackageTime { get; set; }
        public int DownloadPackageSize { get; set; }

    }
}
