/*
 * Carries a device type with its newest version, release date and size, all kept as strings.
 */
namespace Microsoft.WirelessDisplay.SharedLibrary.Models
{
    public class DeviceVersionModel
    {
        public string DeviceType { get; set; }

        public string NewestVersion { get; set; }

        public string ReleaseDate { get; set; }

        public string Size { get; set; }
    }
}
