/*
 * Sends control actions to the firmware at IPAddress and reads its JSON replies, adding Wi-Fi,
 * HDMI-CEC, MAC address, HDCP and connection-type operations to WallpaperProviderBase. Each method
 * builds a list of form pairs whose Action entry names the command. It posts that list through the
 * FirmwareCommunication singleton, then pulls the needed keys out of the response with JsonHelper.
 * Set methods read ErrorCode and pass it to CheckErrorCode after the parse attempt. Get methods
 * fall back to a default value. Parse failures go through LogAndThrowExceptionInDebug instead of
 * escaping the catch block directly.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.WirelessDisplay.SharedLibrary.Common;
using Microsoft.WirelessDisplay.SharedLibrary.Helper;
using Microsoft.WirelessDisplay.SharedLibrary.Models.Base;
using Microsoft.WirelessDisplay.SharedLibrary.Telemetry;

namespace Microsoft.WirelessDisplay.SharedLibrary.Models
{
    public class DeviceProviderV3 : WallpaperProviderBase, IWiFiConnectionSupport, IHdmiCecSupport, ISupportRetrieveMacAddress, IHDCPSupport
    {
        /// <summary>
        /// Unlike DeviceProviderV1 and DeviceProviderV2, this provider reports that timestamps are
        /// not supported.
        /// </summary>
        protected override bool IsTimeStampSupported => false;

        public override int MinFirmwareUpdateProgress => 80;

        /// <summary>
        /// Booleans are sent as lowercase "true" or "false" text, the same form the other set
        /// commands here use.
        /// </summary>
        public virtual async Task SetConfigureWiFiAP(string wifiName, string wifiAPPassword, string authorizedPassword, bool isHiddenWiFi, string bssid, string wiFiAuthType)
        {
            var data = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Action", "ConfigureWiFiAP"),
                new KeyValuePair<string, string>("WiFiSsid", wifiName),
                new KeyValuePair<string, string>("WiFiPwd", wifiAPPassword),
                new KeyValuePair<string, string>("WiFiHidden", isHiddenWiFi.ToString().ToLower()),
                new KeyValuePair<string, string>("AuthorizedPassword", authorizedPassword),
                new KeyValuePair<string, string>("WiFiAuthType", wiFiAuthType)
            };

            // WiFiBssid is added only for a non-blank BSSID, so a null or whitespace value leaves
            // the key out of the request entirely.
            if (!string.IsNullOrWhiteSpace(bssid))
            {
                data.Add(new KeyValuePair<string, string>("WiFiBssid", bssid));
            }

            // The set commands and GetWiFiSetting pass HttpTimeOut. The status reads
            // GetHdmiCecStatus, GetRetrieveMACAddress, GetGetHdcpStatus and
            // GetConnectionPreference call Post without it.
            var response = await FirmwareCommunication.Instance.Post(IPAddress, data, HttpTimeOut);
            // Starts at 0, so if parsing fails and LogAndThrowExceptionInDebug returns without
            // throwing, CheckErrorCode receives 0.
            var errorCode = 0;

            try
            {
                var keyList = new List<string>() { "ErrorCode" };
                var infoData = JsonHelper.GetDataFromJsonString(response, keyList);

                errorCode = JsonHelper.GetJsonValueByKey<int>(infoData, "ErrorCode");
                // Telemetry is sent once ErrorCode has parsed but before CheckErrorCode runs, so
                // it fires whatever code the device returned.
                TelemetryInfo.SendUserAction(TelemetryInfo.FeatureName.WiFi, true);
            }
            catch (Exception e)
            {
                // The set methods and GetWiFiSetting pass true as the second argument, while the
                // status getters omit it.
                LogAndThrowExceptionInDebug("Get response json error: SetConfigureWiFiAP, response:" + response + e.Message, true);
            }

            // Runs outside the try block, so anything CheckErrorCode throws for the returned code
            // is not caught by the handler above.
            this.CheckErrorCode(errorCode);
        }

        /// <summary>
        /// Reads the CEC state. The result stays false when the value is not valid bool text, or
        /// when parsing fails and the logging call returns.
        /// </summary>
        public virtual async Task<bool> GetHdmiCecStatus()
        {
            var data = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Action", "GetHdmiCecStatus"),
            };

            var response = await FirmwareCommunication.Instance.Post(IPAddress, data);
            var keyList = new List<string>() { "HdmiCecStatus" };

            var state = false;

            try
            {
                var infoData = JsonHelper.GetDataFromJsonString(response, keyList);

                // bool.TryParse accepts "true" and "false" in any letter case, and any other text
                // leaves state false. Example: "True" gives true, while "1" gives false.
                bool.TryParse(infoData["HdmiCecStatus"], out state);
            }
            catch (Exception e)
            {
                LogAndThrowExceptionInDebug("Get response json error: GetHdmiCecStatus, response:" + response + e.Message);
            }

            return state;
        }

        /// <summary>
        /// Returns string.Empty if the reply cannot be parsed and the logging call returns without
        /// throwing.
        /// </summary>
        public virtual async Task<string> GetRetrieveMACAddress()
        {
            var data = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Action", "RetrieveMacAddress"),
            };

            var response = await FirmwareCommunication.Instance.Post(IPAddress, data);
            var keyList = new List<string>() { "P2pMacAddress" };
            var macAddress = string.Empty;

            try
            {
                var infoData = JsonHelper.GetDataFromJsonString(response, keyList);
                // The P2pMacAddress value is returned exactly as the device sent it, with no
                // format check.
                macAddress = infoData["P2pMacAddress"];
            }
            catch (Exception e)
            {
                LogAndThrowExceptionInDebug("Get response json error: RetrieveMacAddress, response:" + response + e.Message);
            }

            return macAddress;
        }

        /// <summary>
        /// Sends the requested CEC state as lowercase text together with the authorization
        /// password, then checks the returned ErrorCode.
        /// </summary>
        public virtual async Task SetHdmiCecStatus(bool enable, string authorizedPassword)
        {
            var data = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Action", "SetHdmiCecStatus"),
                new KeyValuePair<string, string>("HdmiCecStatus", enable.ToString().ToLower()),
                new KeyValuePair<string, string>("AuthorizedPassword", authorizedPassword)
            };

            var response = await FirmwareCommunication.Instance.Post(IPAddress, data, HttpTimeOut);
            var errorCode = 0;

            try
            {
                var keyList = new List<string>() { "ErrorCode" };
                var infoData = JsonHelper.GetDataFromJsonString(response, keyList);

                errorCode = JsonHelper.GetJsonValueByKey<int>(infoData, "ErrorCode");
            }
            catch (Exception e)
            {
                LogAndThrowExceptionInDebug("Get response json error: SetHdmiCecStatus, response:" + response + e.Message, true);
            }

            this.CheckErrorCode(errorCode);
        }

        /// <summary>
        /// Returns null, not an empty list, when the reply cannot be parsed and the logging call
        /// returns.
        /// </summary>
        public virtual async Task<List<DeviceWiFiInfo>> GetWiFiSetting()
        {
            List<DeviceWiFiInfo> returnData = null;
            var data = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Action", "GetWiFiSetting"),
            };

            var response = await FirmwareCommunication.Instance.Post(IPAddress, data, HttpTimeOut);

            try
            {
                var keyList = new List<string>() { "ConfiguredWifiList" };
                // ConfiguredWifiList is read as a JSON array, and DeviceWiFiInfo.ConvertData turns
                // it into DeviceWiFiInfo objects.
                returnData = DeviceWiFiInfo.ConvertData(JsonHelper.GetArrayDataFromJsonString(response, keyList));
            }
            catch (Exception e)
            {
                LogAndThrowExceptionInDebug("Get response json error: GetWiFiSetting, response:" + response + e.Message, true);
            }

            return returnData;
        }

        public virtual async Task ForgetWiFi(string wifiName, string authorizedPassword)
        {
            var data = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Action", "ForgetWiFi"),
                new KeyValuePair<string, string>("WiFiSsid", wifiName),
                new KeyValuePair<string, string>("AuthorizedPassword", authorizedPassword),
            };

            var response = await FirmwareCommunication.Instance.Post(IPAddress, data, HttpTimeOut);
            var errorCode = 0;

            try
            {
                var keyList = new List<string>() { "ErrorCode" };
                var infoData = JsonHelper.GetDataFromJsonString(response, keyList);

                errorCode = JsonHelper.GetJsonValueByKey<int>(infoData, "ErrorCode");
                // The Wi-Fi feature is reported with false here and with true in
                // SetConfigureWiFiAP.
                TelemetryInfo.SendUserAction(TelemetryInfo.FeatureName.WiFi, false);
            }
            catch (Exception e)
            {
                LogAndThrowExceptionInDebug("Get response json error: ForgetWiFi, response:" + response + e.Message, true);
            }

            this.CheckErrorCode(errorCode);
        }

        public virtual async Task SetHdcpStatus(bool enable, string authorizedPassword)
        {
            var data = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Action", "SetHdcpStatus"),
                new KeyValuePair<string, string>("HdcpStatus", enable.ToString().ToLower()),
                new KeyValuePair<string, string>("AuthorizedPassword", authorizedPassword)
            };

            var response = await FirmwareCommunication.Instance.Post(IPAddress, data, HttpTimeOut);
            var errorCode = 0;

            try
            {
                var keyList = new List<string>() { "ErrorCode" };
                var infoData = JsonHelper.GetDataFromJsonString(response, keyList);

                errorCode = JsonHelper.GetJsonValueByKey<int>(infoData, "ErrorCode");
                // The HDCP telemetry flag repeats the requested state instead of a fixed value.
                TelemetryInfo.SendUserAction(TelemetryInfo.FeatureName.HDCP, enable);
            }
            catch (Exception e)
            {
                LogAndThrowExceptionInDebug("Get response json error: SetHdcpStatus, response:" + response + e.Message, true);
            }

            this.CheckErrorCode(errorCode);
        }

        /// <summary>
        /// Follows the GetHdmiCecStatus pattern but reads HdcpStatus, returning false when the text
        /// is not valid bool text.
        /// </summary>
        public virtual async Task<bool> GetGetHdcpStatus()
        {
            var data = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Action", "GetHdcpStatus"),
            };

            var response = await FirmwareCommunication.Instance.Post(IPAddress, data);
            var keyList = new List<string>() { "HdcpStatus" };

            var state = false;

            try
            {
                var infoData = JsonHelper.GetDataFromJsonString(response, keyList);

                bool.TryParse(infoData["HdcpStatus"], out state);
            }
            catch (Exception e)
            {
                LogAndThrowExceptionInDebug("Get response json error: GetGetHdcpStatus, response:" + response + e.Message);
            }

            return state;
        }

        /// <summary>
        /// Returns if Infracast Connection is used or not
        /// </summary>
        /// <returns>True if an infracast connection, false otherwise</returns>
        public virtual async Task<bool> IsInfracastConnection()
        {
            // Example: a current connection type of 0 gives true, and 1 gives false. A failed
            // parse also leaves 0, so it yields true.
            var preference = await GetConnectionPreference();
            if (preference == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the current connection type from firmware.
        /// </summary>
        /// <returns>0 - Infracast</returns>
        public virtual async Task<int> GetConnectionPreference()
        {
            var data = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Action", "GetConnectionPreference"),
            };

            var response = await FirmwareCommunication.Instance.Post(IPAddress, data);
            // The result of this method is the CurrentConnectionType value from the reply.
            var keyList = new List<string>() { "ConnectionPreference", "CurrentConnectionType" };
            var apInfraCastConnectionPreference = 0;
            var currentConnectionType = 0;

            try
            {
                var infoData = JsonHelper.GetDataFromJsonString(response, keyList);

                int.TryParse(infoData["ConnectionPreference"], out apInfraCastConnectionPreference);
                // int.TryParse leaves 0 for non-numeric text such as "" or "abc", so such replies
                // count as Infracast in IsInfracastConnection.
                int.TryParse(infoData["CurrentConnectionType"], out currentConnectionType);
            }
            catch (Exception e)
            {
                LogAndThrowExceptionInDebug("Get response json error: GetConnectionPreference, response:" + response + e.Message);
            }

            return currentConnectionType;
        }
    }
}
