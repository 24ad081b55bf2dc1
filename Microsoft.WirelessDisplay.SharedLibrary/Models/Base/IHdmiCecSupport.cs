using System.Threading.Tasks;

namespace Microsoft.WirelessDisplay.SharedLibrary.Models.Base
{
    /// <summary>
    /// Support for Get and Set HDMICEC
    /// </summary>
    public interface IHdmiCecSupport
    {
        /// <summary>
        /// Get HDMICEC setting.
        /// </summary>
        /// <returns>HDMICEC is turned On or Off.</returns>
        Task<bool> GetHdmiCecStatus();

        /// <summary>
        /// Set HdmiCec setting.
        /// </summary>
        /// <param name="enable">HdmiCec enable or not.</param>
        /// <param name="authorizedPassword">Authorized password.</param>
        /// <returns>Asynchronous task.</returns>
        Task SetHdmiCecStatus(bool enable, string authorizedPassword);
    }
}
