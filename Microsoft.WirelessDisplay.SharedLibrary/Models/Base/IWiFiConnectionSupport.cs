using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.WirelessDisplay.SharedLibrary.Models.Base
{
    /// <summary>
    /// WiFi ConnectionSupport is suppport for wifi connection
    /// </summary>
    public interface IWiFiConnectionSupport
    {
        /// <summary>
        /// Retrieve the connections show in the connection list.
        /// </summary>
        /// <returns>All the wifi setttings.</returns>
        Task<List<DeviceWiFiInfo>> GetWiFiSetting();

        /// <summary>
        /// Configure WiFi.
        /// </summary>
        /// <param name="wifiName">WiFi AP</param>
        /// <param name="wifiAPPassword">Password</param>
        /// <param name="authorizedPassword">PIN Code</param>
        /// <param name="isHiddenWiFi">Is Hidden WiFi</param>
        /// <param name="bssid">BSSID</param>
        /// <param name="wiFiAuthType">WiFi Auth Type</param>
        /// <returns>Asynchronous task.</returns>
        Task SetConfigureWiFiAP(string wifiName, string wifiAPPassword, string authorizedPassword, bool isHiddenWiFi, string bssid, string wiFiAuthType);

        /// <summary>
        /// Forget WiFi.
        /// </summary>
        /// <param name="wifiName">WiFi to forget</param>
        /// <param name="authorizedPassword">PIN</param>
        /// <returns>Asynchronous task.</returns>
        Task ForgetWiFi(string wifiName, string authorizedPassword);

        /// <summary>
        /// Get WiFi connection method.
        /// </summary>
        /// <returns>WiFi connection method</returns>
        Task<int> GetConnectionPreference();

        /// <summary>
        /// Is Infracast connection.
        /// </summary>
        /// <returns>Is Infracast connection.</returns>
        Task<bool> IsInfracastConnection();
    }
}
