using System.Threading.Tasks;

namespace Microsoft.WirelessDisplay.SharedLibrary.Models.Base
{
    /// <summary>
    /// Provide the ability to Support getting Retrieve Mac Address.
    /// </summary>
    public interface ISupportRetrieveMacAddress
    {
        /// <summary>
        /// Get retrieve MAC address.
        /// </summary>
        /// <returns>MAC address.</returns>
        Task<string> GetRetrieveMACAddress();
    }
}
