/*
 * Specializes WallpaperProviderBase only by reporting that timestamps are supported.
 */
using Microsoft.WirelessDisplay.SharedLibrary.Models.Base;

namespace Microsoft.WirelessDisplay.SharedLibrary.Models
{
    public class DeviceProviderV2 : WallpaperProviderBase
    {
        protected override bool IsTimeStampSupported => true;
    }
}
