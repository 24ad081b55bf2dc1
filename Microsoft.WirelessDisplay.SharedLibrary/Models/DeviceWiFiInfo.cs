/*
 * Describes one Wi-Fi network reported by a device, and converts array-of-objects JSON output, in
 * the shape that GetArrayDataFromJsonString returns, into a list of these. Each inner list of
 * key-value pairs becomes one DeviceWiFiInfo. Unknown keys are ignored, and values that don't
 * parse leave the defaults in place.
 */
using Microsoft.WirelessDisplay.SharedLibrary.Logging;
using System;
using System.Collections.Generic;

namespace Microsoft.WirelessDisplay.SharedLibrary.Models
{
    /// <summary>
    /// Device WiFi info
    /// </summary>
    public class DeviceWiFiInfo
    {
        /// <summary>
        /// Connection status
        /// </summary>
        public enum ConnectStatus
        {
            /// <summary>
            /// None is the starting status until a "ConnectionStatus" entry parses.
            /// </summary>
            None,
            Connected,
            NotConnected,
            PendingConnection,
            PendingDisconnect
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceWiFiInfo()
        {
            ConnectionStatus = ConnectStatus.None;
        }

        /// <summary>
        /// Gets or sets WiFi SSID
        /// </summary>
        public string WiFiSsid { get; set; }

        /// <summary>
        /// Gets or sets WiFi Hidden status
        /// </summary>
        public bool WiFiHidden { get; set; }

        /// <summary>
        /// Gets or sets WiFi BSSID
        /// </summary>
        public string WiFiBssid { get; set; }

        /// <summary>
        /// Connection status
        /// </summary>
        public ConnectStatus ConnectionStatus { get; set; }

        /// <summary>
        /// Covert data 
        /// </summary>
        /// <param name="jsonData">json data to be convert</param>
        /// <returns>list of  device Wi-Fi info</returns>
        public static List<DeviceWiFiInfo> ConvertData(List<List<KeyValuePair<string, string>>> jsonData)
        {
            var list = new List<DeviceWiFiInfo>();
            try
            {
                // A null jsonData throws here; the catch below turns that into an empty list.
                foreach (var jsonItem in jsonData)
                {
                    var info = new DeviceWiFiInfo();
                    foreach (var kv in jsonItem)
                    {
                        // Key names must match exactly, including case, so "wifissid" is ignored.
                        switch (kv.Key)
                        {
                            case "WiFiSsid":
                                info.WiFiSsid = kv.Value;
                                break;

                            case "WiFiBssid":
                                info.WiFiBssid = kv.Value;
                                break;

                            case "ConnectionStatus":
                                ConnectStatus state;
                                // Enum.TryParse is case-sensitive here and also accepts numbers:
                                // "Connected" or "1" both give Connected, while "connected" fails,
                                // which is logged and leaves the status at None.
                                if (Enum.TryParse(kv.Value, out state))
                                {
                                    info.ConnectionStatus = state;
                                }
                                else
                                {
                                    ModernLogging.Debug("DeviceWiFiInfo ConvertData error:" + kv.Value);
                                }
                                break;

                            case "WiFiHidden":
                                bool hidden;
                                // A failed parse sets hidden to false, so "true" or "True" gives
                                // true while "yes" gives false.
                                bool.TryParse(kv.Value, out hidden);
                                info.WiFiHidden = hidden;
                                break;
                        }
                    }
                    list.Add(info);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged at debug level, and the items converted so far are still
                // returned.
                ModernLogging.Debug(ex.Message);
            }
            return list;
        }
    }
}
