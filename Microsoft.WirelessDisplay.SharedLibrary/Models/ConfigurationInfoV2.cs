using Microsoft.WirelessDisplay.SharedLibrary.Models.Base;

namespace Microsoft.WirelessDisplay.SharedLibrary.Models
{
    /// <summary>
    /// Configuration info v2
    /// </summary>
    public class ConfigurationInfoV2 : ConfigurationInfoBase
    {
    }
}
