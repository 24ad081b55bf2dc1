/*
 * Specializes DeviceProviderBase only by reporting that timestamps are supported.
 */
using Microsoft.WirelessDisplay.SharedLibrary.Models.Base;

namespace Microsoft.WirelessDisplay.SharedLibrary.Models
{
    public class DeviceProviderV1 : DeviceProviderBase
    {
        protected override bool IsTimeStampSupported => true;
    }
}
