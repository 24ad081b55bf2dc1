using System.Threading.Tasks;

namespace Microsoft.WirelessDisplay.SharedLibrary.Models.Base
{
    /// <summary>
    /// Support for Get and Set HDCP (High-Bandwidth Digital Content Protection)
    /// </summary>
    public interface IHDCPSupport
    {
        /// <summary>
        /// Get HDCP.
        /// </summary>
        /// <returns>True includes turned on and cannot get state.</returns>
        Task<bool> GetGetHdcpStatus();

        /// <summary>
        /// Set HDCP.
        /// </summary>
        /// <param name="enable">If HDCP enabled.</param>
        /// <param name="authorizedPassword">Authorized password.</param>
        /// <returns>Asynchronous task.</returns>
        Task SetHdcpStatus(bool enable, string authorizedPassword);
    }
}
