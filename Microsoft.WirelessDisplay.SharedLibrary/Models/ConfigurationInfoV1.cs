using Microsoft.WirelessDisplay.SharedLibrary.Models.Base;

namespace Microsoft.WirelessDisplay.SharedLibrary.Models
{
    /// <summary>
    /// Configuration V1 info
    /// </summary>
    public class ConfigurationInfoV1 : ConfigurationInfoBase
    {
    }
}
