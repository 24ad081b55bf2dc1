using Microsoft.WirelessDisplay.SharedLibrary.Models.Base;

namespace Microsoft.WirelessDisplay.SharedLibrary.Models
{
    /// <summary>
    /// Configuration info base V3
    /// </summary>
    public class ConfigurationInfoV3 : ConfigurationInfoBase
    {
    }
}
