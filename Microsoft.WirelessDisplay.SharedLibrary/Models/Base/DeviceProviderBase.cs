/*
 * Sends action-keyed requests to a display adapter's firmware and turns its JSON replies into
 * results, exceptions or callback codes. An operation builds key/value parameters with an "Action"
 * entry and posts them through FirmwareCommunication.Instance to IPAddress. It then reads named
 * keys with JsonHelper; setting changes hand the reply's ErrorCode to CheckErrorCode, which throws
 * DeviceCommunicationException on a device error. A static factory creates one provider per device
 * type by reflection, caches it with a matching configuration object, and publishes it in
 * CurrentDeviceProvider while the configuration goes into the shared static
 * ConfigurationInfoBase.CurrentDevice. Firmware upload reports its outcome through a callback and
 * is followed by polling RetrieveFirmwareUpdateState, which can smooth early progress using
 * per-instance state that the upload resets.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.WirelessDisplay.SharedLibrary.Common;
using Microsoft.WirelessDisplay.SharedLibrary.Helper;
using Microsoft.WirelessDisplay.SharedLibrary.Helper.Exceptions;
using Microsoft.WirelessDisplay.SharedLibrary.Logging;
using Microsoft.WirelessDisplay.SharedLibrary.Telemetry;

namespace Microsoft.WirelessDisplay.SharedLibrary.Models.Base
{
    /// <summary>
    /// Subclasses must say whether the firmware accepts a Timestamp parameter, and may override any
    /// operation, the request timeout, or the minimum progress that turns on simulated upload
    /// progress.
    /// </summary>
    public abstract class DeviceProviderBase
    {
        /// <summary>
        /// Signature of the localized string lookup: a resource key plus format arguments in,
        /// display text out.
        /// </summary>
        public delegate string GetStringHandler(string key, params object[] languageParas);
        /// <summary>
        /// Shared by all providers; GetLanguangeInfo calls it for codes that LanguageDirectory
        /// cannot describe, so it has to be assigned before a language list containing such a code
        /// is built.
        /// </summary>
        public static GetStringHandler ResReader;

        /// <summary>
        /// Baseline for MinFirmwareUpdateProgress; RetrieveFirmwareUpdateState only replaces the
        /// device's progress when a subclass returns a larger minimum.
        /// </summary>
        public const int DefaultFirmwareUpdateProgress = 5;
        public string DeviceType { get; set; }
        public string Version { get; set; }
        /// <summary>
        /// A subclass that overrides this above DefaultFirmwareUpdateProgress makes
        /// RetrieveFirmwareUpdateState report a slowly rising value while the device, receiving the
        /// image, still reports less than this.
        /// </summary>
        public virtual int MinFirmwareUpdateProgress => DefaultFirmwareUpdateProgress;
        /// <summary>
        /// Passed as the timeout argument to Post by most setting changes, by
        /// VerifyAuthorizedPassword and by RetrieveVersionWithTimeout; Reboot, Reset,
        /// DisconnectAdapter and the plain queries post without it.
        /// </summary>
        public virtual int HttpTimeOut => 5000;

        /// <summary>
        /// Cache of created providers keyed by device type, written only by GetInstance under
        /// instanceLock, so repeated lookups for one type return the same object.
        /// </summary>
        private static Dictionary<string, DeviceProviderBase> instanceTable = new Dictionary<string, DeviceProviderBase>();
        /// <summary>
        /// Configuration objects stored beside instanceTable under the same key; GetInstance
        /// reinstalls one as ConfigurationInfoBase.CurrentDevice when it returns a cached provider
        /// and no current configuration is set.
        /// </summary>
        private static Dictionary<string, ConfigurationInfoBase> instanceConfigTable = new Dictionary<string, ConfigurationInfoBase>();        
        /// <summary>
        /// Initial count of one, so it acts as a mutual-exclusion lock around reads and writes of
        /// the two tables.
        /// </summary>
        private static SemaphoreSlim instanceLock = new SemaphoreSlim(1);
        /// <summary>
        /// Set by GetInstance to the provider it returns, on both the create and the cached path;
        /// not updated when creating the provider fails.
        /// </summary>
        public static DeviceProviderBase CurrentDeviceProvider;
        /// <summary>
        /// Simulated upload progress for this instance; both UploadFirmware overloads set it to
        /// zero and RetrieveFirmwareUpdateState advances it on each qualifying poll.
        /// </summary>
        private int currentFirmwareUploadProgress;
        /// <summary>
        /// When true, SetOverscanSetting, SetPasswordProtect, SetLanguage,
        /// VerifyAuthorizedPassword, SetPBCMode, DisconnectAdapter and CancelUpgradeFirmware add a
        /// Timestamp of current local ticks; RetrieveVersion, Reboot and
        /// RetrieveFirmwareUpdateState add one regardless.
        /// </summary>
        protected abstract bool IsTimeStampSupported { get; }

        protected string ipAddress;
        public string IPAddress
        {
            get => ipAddress;
            set
            {
                // The scheme swap depends on DeviceHttpMode at the moment of assignment, so the
                // mode must be set first; changing the mode later does not rewrite an address
                // already stored. Replace changes every occurrence of the plain HTTP scheme
                // prefix, not just a leading one.
                if (value != null && DeviceHttpMode == HttpHelper.HttpMode.Https)
                {
                    ipAddress = value.Replace("http://", "https://");
                }
                else
                {
                    // Null, and any value while the mode is Http, is stored unchanged.
                    ipAddress = value;
                }
            }
        }

        public void SetConfigurationInfo(ConfigurationInfoBase configuration)
        {
            // Writes the static ConfigurationInfoBase.CurrentDevice, so the configuration is
            // shared by all providers rather than held by this instance; GetCurrentDeviceType and
            // both upload paths read it back.
            ConfigurationInfoBase.CurrentDevice = configuration;
        }

        /// <summary>
        /// GetInstance sets it from the configuration's HTTPS support when it creates the provider;
        /// the IPAddress setter reads it.
        /// </summary>
        public HttpHelper.HttpMode DeviceHttpMode { get; set; }

        public string GetCurrentDeviceType()
        {
            // Reads the shared configuration, so it reports the last configuration installed by
            // any provider and throws NullReferenceException when none has been installed.
            return ConfigurationInfoBase.CurrentDevice.DeviceType;
        }
        
        public virtual async Task<DeviceVersionInfo> RetrieveVersionWithTimeout()
        {
            // Same request as RetrieveVersion, but bounded by HttpTimeOut.
            return await RetrieveVersion(true);
        }
        /// <summary>
        /// A transport failure from Post propagates to the caller, while a reply that cannot be
        /// parsed is only logged and the DeviceVersionInfo is returned with whatever values it was
        /// constructed with.
        /// </summary>
        public virtual async Task<DeviceVersionInfo> RetrieveVersion(bool haveTimeout = false)
        {
            var retData = new DeviceVersionInfo();

            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("Action", "RetrieveVersion"));
            // Ticks of the local clock formatted with the invariant culture, so the text does not
            // depend on the user's locale settings.
            parameters.Add(new KeyValuePair<string, string>("Timestamp", DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture)));
            // Null passes no explicit timeout to Post.
            int? httpTimeout = null;
            if (haveTimeout)
            {
                httpTimeout = HttpTimeOut;
            }
            string retJsonStr;

            try
            {
                // Uses the ipAddress field directly, which holds the same value the IPAddress
                // property returns.
                retJsonStr = await FirmwareCommunication.Instance.Post(ipAddress, parameters, httpTimeout);
            }
            catch(Exception e)
            {
                throw e;
            }
            List<string> keyList = new List<string>() { "Version", "Type" };
            string failedVersionStr = "0.0.0";

            try {
                var retJsonData = JsonHelper.GetDataFromJsonString(retJsonStr, keyList, true);
                string retVersionStr = retJsonData["Version"];
                // incase of invalid format
                if (retVersionStr.Split('.').Length != 3)
                {
                    LogAndThrowExceptionInDebug("Get version format error: " + retVersionStr);
                    retData.Version = failedVersionStr;
                }
                else
                    retData.Version = retVersionStr;
                // A missing or empty Type falls back to "Type_S".
                if(retJsonData.ContainsKey("Type") && !string.IsNullOrEmpty(retJsonData["Type"]))
                    retData.Type = retJsonData["Type"];
                else
                    retData.Type = "Type_S";
            }
            catch (Exception)
            {
                // json parse error
                LogAndThrowExceptionInDebug("Get response json error: RetrieveVersion, response:" + retJsonStr);
            }

            return retData;
        }

        /// <summary>
        /// The password goes into the request only when one is given. Failures while reading
        /// ErrorCode and any device error reported by CheckErrorCode reach the caller; only a
        /// failure reading NeedRebootEffective is logged and turned into false.
        /// </summary>
        public virtual async Task<bool> SetDeviceName(string newDeviceName, string authorizedPassword)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("Action", "SetDeviceName"));
            parameters.Add(new KeyValuePair<string, string>("NewDeviceName", newDeviceName));
            if (authorizedPassword != null)
            {
                parameters.Add(new KeyValuePair<string, string>("AuthorizedPassword", authorizedPassword));
            }
            var retJsonStr = await FirmwareCommunication.Instance.Post(IPAddress, parameters, HttpTimeOut);

            var resultCodeKeyList = new List<string> { "ErrorCode", "NeedRebootEffective" };
            var resultCodeDictionary = JsonHelper.GetDataFromJsonString(retJsonStr, resultCodeKeyList, false);
            var iResultData = JsonHelper.GetJsonValueByKey<int>(resultCodeDictionary, "ErrorCode");
            // Throws before telemetry is sent, so a rejected rename records no user action.
            CheckErrorCode(iResultData);

            var needReboot = false;
            try
            {
                needReboot = JsonHelper.GetJsonValueByKey<bool>(resultCodeDictionary, "NeedRebootEffective");
                // Follows the NeedRebootEffective read, so telemetry is skipped when that value
                // cannot be read.
                TelemetryInfo.SendUserAction(TelemetryInfo.FeatureName.Name);
            }
            catch (Exception)
            {
                LogAndThrowExceptionInDebug("Get response json error: SetDeviceName, response:" + retJsonStr);
                needReboot = false;
            }
            return needReboot;
        }

        /// <summary>
        /// Logs through ModernLogging and throws a plain Exception with the same message only when
        /// forceThrowError is true; otherwise the caller carries on with its default values, which
        /// is how the queries here survive a bad reply.
        /// </summary>
        protected static void LogAndThrowExceptionInDebug(string errorMsg, bool forceThrowError = false)
        {
            ModernLogging.Error(errorMsg);
            if (forceThrowError)
                throw new Exception(errorMsg);
        }
        public virtual async Task<string> GetDeviceName()
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("Action", "GetDeviceName"));
            // Posted without an explicit timeout.
            var retJsonStr = await FirmwareCommunication.Instance.Post(IPAddress, parameters);
            List<string> keyList = new List<string>() { "DeviceName" };
            // for old firmware don't have device name, hard code default name here
            string retDeviceName = "MicrosoftWirelessDisplay";
            try {
                var retJsonData = JsonHelper.GetDataFromJsonString(retJsonStr, keyList, false);
                // If parsing or the key lookup throws, the default name assigned above is what the
                // method returns.
                retDeviceName = retJsonData["DeviceName"];
            } catch ( Exception)
            {
                LogAndThrowExceptionInDebug("Get response json error: GetDeviceName, response:" + retJsonStr);
            }

            return retDeviceName;
        }
        /// <summary>
        /// The password is optional and a transport failure propagates. A device error leaves
        /// through CheckErrorCode unchanged; an unreadable reply is rethrown as a plain Exception
        /// by the handler below.
        /// </summary>
        public virtual async Task<bool> SetOverscanSetting(bool isAutoAdjust, int overscanSettingValue, string authorizedPassword)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("Action", "SetOverscanSetting"));
            if(IsTimeStampSupported)
                parameters.Add(new KeyValuePair<string, string>("Timestamp", DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture)));
            // bool.ToString gives "True" or "False"; lowering it sends "true" or "false".
            parameters.Add(new KeyValuePair<string, string>("IsAutoAdjust", isAutoAdjust.ToString().ToLower()));
            // The integer is formatted with the current culture, unlike the timestamps, which use
            // the invariant culture.
            parameters.Add(new KeyValuePair<string, string>("OverscanSettingValue", overscanSettingValue.ToString(CultureInfo.CurrentCulture)));
            if (authorizedPassword != null)
            {
                parameters.Add(new KeyValuePair<string, string>("AuthorizedPassword", authorizedPassword));
            }
            var retJsonStr = await FirmwareCommunication.Instance.Post(IPAddress, parameters, HttpTimeOut);

            List<string> keyList = new List<string> { "ErrorCode", "NeedRebootEffective" };
            
            bool needReboot = false;
            int iResultData = 0;
            try {
                var resultCodeDictionary = JsonHelper.GetDataFromJsonString(retJsonStr, keyList, false);
                iResultData = JsonHelper.GetJsonValueByKey<int>(resultCodeDictionary, "ErrorCode");
                CheckErrorCode(iResultData);

                needReboot = JsonHelper.GetJsonValueByKey<bool>(resultCodeDictionary, "NeedRebootEffective");
                TelemetryInfo.SendUserAction(TelemetryInfo.FeatureName.Overscan, overscanSettingValue);
            }
            // The device's own error code, thrown by CheckErrorCode, reaches the caller as it is
            catch (Exception) when (iResultData == 0)
            {
                // Runs while iResultData is still 0, that is when the reply could not be parsed or
                // ErrorCode could not be read, and also when ErrorCode was read as zero and a
                // later step failed; in each case forceThrowError turns it into a plain Exception
                // for the caller.
                LogAndThrowExceptionInDebug("Get response json error: SetOverscanSetting, response:" + retJsonStr, true);
                needReboot = false;
                iResultData = 0;

            }

            return needReboot;
        }
        /// <summary>
        /// Starts from IsAutoAdjust false and value 0, which are returned unchanged when the reply
        /// cannot be read.
        /// </summary>
        public virtual async Task<OverscanSettingInfo> GetOverscanSetting()
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("Action", "GetOverscanSetting"));
            var retJsonStr = await FirmwareCommunication.Instance.Post(IPAddress, parameters);
            List<string> keyList = new List<string> { "IsAutoAdjust", "OverscanSettingValue" };
            OverscanSettingInfo retData = new OverscanSettingInfo();
            retData.IsAutoAdjust = false;
            retData.OverscanSettingValue = 0;
            try {
                var retJsonData = JsonHelper.GetDataFromJsonString(retJsonStr, keyList, false);               
                retData.IsAutoAdjust = JsonHelper.GetJsonValueByKey<bool>(retJsonData, "IsAutoAdjust");
                retData.OverscanSettingValue = JsonHelper.GetJsonValueByKey<int>(retJsonData, "OverscanSettingValue");
            } catch (Exception)
            {
                LogAndThrowExceptionInDebug("Get response json error: GetOverscanSetting, response:" + retJsonStr);
            }

            // Values outside 0 to 15 are reported as 0, e.g. 16 or -1 become 0, so callers only
            // ever see that range.
            if (retData.OverscanSettingValue > 15 || retData.OverscanSettingValue < 0)
            {
                retData.OverscanSettingValue = 0;
            }
            return retData;
        }

        /// <summary>
        /// An unreadable reply is forced to throw, so CheckErrorCode runs only with a code actually
        /// read from the device; a transport failure propagates.
        /// </summary>
        public virtual async Task SetPasswordProtect(bool state, string authorizedPassword)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("Action", "SetPasswordProtect"));
            if(IsTimeStampSupported)
                parameters.Add(new KeyValuePair<string, string>("Timestamp", DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture)));
            parameters.Add(new KeyValuePair<string, string>("State", state.ToString().ToLower()));
            if (authorizedPassword != null)
            {
                parameters.Add(new KeyValuePair<string, string>("AuthorizedPassword", authorizedPassword));
            }
            var retJsonStr = await FirmwareCommunication.Instance.Post(IPAddress, parameters, HttpTimeOut);
            int iResultData = 0;
            try {
                List<string> keyCode = new List<string> { "ErrorCode" };
                var resultCodeDictionary = JsonHelper.GetDataFromJsonString(retJsonStr, keyCode, false);
                iResultData = JsonHelper.GetJsonValueByKey<int>(resultCodeDictionary, "ErrorCode");
                // Sent before CheckErrorCode, so the toggle is recorded even when the device then
                // reports an error.
                TelemetryInfo.SendUserAction(TelemetryInfo.FeatureName.PasswordProtection, state ? TelemetryInfo.FeatureName.EnablePassword : TelemetryInfo.FeatureName.DisablePassword);
            }
            catch (Exception)
            {
                LogAndThrowExceptionInDebug("Get response json error: SetPasswordProtect, response:" + retJsonStr, true);
            }

            CheckErrorCode(iResultData);
        }

        /// <summary>
        /// Sends both passwords as given and follows the SetPasswordProtect pattern: an unreadable
        /// reply throws, and telemetry is recorded before the device's error code is checked.
        /// </summary>
        public virtual async Task ChangePassword(string oldPassword, string newPassword)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("Action", "ChangePassword"));
            parameters.Add(new KeyValuePair<string, string>("OldPassword", oldPassword));
            parameters.Add(new KeyValuePair<string, string>("NewPassword", newPassword));
            var retJsonStr = await FirmwareCommunication.Instance.Post(IPAddress, parameters, HttpTimeOut);
            int iResultData = 0;
            try
            {
                List<string> keyCode = new List<string> { "ErrorCode" };
                var resultCodeDictionary = JsonHelper.GetDataFromJsonString(retJsonStr, keyCode, false);
                iResultData = JsonHelper.GetJsonValueByKey<int>(resultCodeDictionary, "ErrorCode");
                TelemetryInfo.SendUserAction(TelemetryInfo.FeatureName.PasswordProtection, TelemetryInfo.FeatureName.ChangePassword);
            }
            catch (Exception)
            {
                LogAndThrowExceptionInDebug("Get response json error: ChangePassword, response:" + retJsonStr, true);
            }

            CheckErrorCode(iResultData);
        }
        /// <summary>
        /// The reply is parsed outside the try, so malformed JSON propagates; only a failure
        /// converting PasswordProtect is logged and read as false.
        /// </summary>
        public virtual async Task<bool> GetPasswordProtectState()
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("Action", "GetPasswordProtectState"));
            var retJsonStr = await FirmwareCommunication.Instance.Post(IPAddress, parameters);

            bool bResult = false;
            List<string> keyList = new List<string> { "PasswordProtect" };
            var retJsonData = JsonHelper.GetDataFromJsonString(retJsonStr, keyList, false);
            try
            {
                bResult = JsonHelper.GetJsonValueByKey<bool>(retJsonData, "PasswordProtect");
            }
            catch (Exception)
            {
                LogAndThrowExceptionInDebug("Get response json error: GetPasswordProtectState, response:" + retJsonStr);
            }

            return bResult;
        }

        /// <summary>
        /// Unlike the setters, an unreadable reply is only logged, leaving iResultData at 0 when it
        /// reaches CheckErrorCode.
        /// </summary>
        public virtual async Task Reboot()
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("Action", "Reboot"));
            parameters.Add(new KeyValuePair<string, string>("Timestamp", DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture)));
            // Posted without HttpTimeOut.
            var retJsonStr = await FirmwareCommunication.Instance.Post(IPAddress, parameters);
            int iResultData = 0;
            try {
                List<string> keyCode = new List<string> { "ErrorCode" };
                var resultCodeDictionary = JsonHelper.GetDataFromJsonString(retJsonStr, keyCode, false);
                iResultData = JsonHelper.GetJsonValueByKey<int>(resultCodeDictionary, "ErrorCode");
            }
            catch (Exception)
            {
                LogAndThrowExceptionInDebug("Get response json error: Reboot, response:" + retJsonStr);
            }

            CheckErrorCode(iResultData);
        }

        /// <summary>
        /// Sends ResetToFactory with an optional password; an unreadable reply is handled leniently
        /// as in Reboot, and telemetry is recorded only after ErrorCode has been read.
        /// </summary>
        public virtual async Task Reset(string authorizedPassword)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("Action", "ResetToFactory"));
            if (authorizedPassword != null)
            {
                parameters.Add(new KeyValuePair<string, string>("AuthorizedPassword", authorizedPassword));
            }
            var retJsonStr = await FirmwareCommunication.Instance.Post(IPAddress, parameters);
            int iResultData = 0;
            try {
                List<string> keyCode = new List<string> { "ErrorCode" };
                var resultCodeDictionary = JsonHelper.GetDataFromJsonString(retJsonStr, keyCode, false);
                iResultData = JsonHelper.GetJsonValueByKey<int>(resultCodeDictionary, "ErrorCode");
                TelemetryInfo.SendUserAction(TelemetryInfo.FeatureName.ResetAdapter);
            }
            catch (Exception)
            {
                LogAndThrowExceptionInDebug("Get response json error: Reset setting, response:" + retJsonStr);
            }

            CheckErrorCode(iResultData);
        }
        /// <summary>
        /// Builds one LanguageInfo per comma-separated code and marks the one matching the current
        /// language; when either key cannot be read, codeList stays null and an empty list is
        /// returned.
        /// </summary>
        public virtual async Task<List<LanguageInfo>> GetLanguangeInfo()
        {
            List<LanguageInfo> languageInfos = new List<LanguageInfo>();
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("Action", "GetLanguangeInfo"));
            var retJsonStr = await FirmwareCommunication.Instance.Post(IPAddress, parameters);
            List<string> keyList = new List<string> { "LanguageCode", "CurrentLanguage" };
            // Parsed outside the try, so malformed JSON propagates to the caller.
            var retJsonData = JsonHelper.GetDataFromJsonString(retJsonStr, keyList, false);
            
            string[] codeList = null;
            string crtLanguage = null;
            try {
                string retLanguageCodes = retJsonData["LanguageCode"];
                crtLanguage = retJsonData["CurrentLanguage"].Trim();
                // Example: LanguageCode "en-US, fr-FR" with CurrentLanguage "fr-FR" gives items
                // "en-US" and " fr-FR"; the second is selected because the comparison trims the
                // item, but the description lookup and Value receive the untrimmed text with its
                // leading space.
                codeList = retLanguageCodes.Split(',');
            } catch (Exception)
            {
                LogAndThrowExceptionInDebug("Get response json error: GetLanguangeInfo, response:" + retJsonStr);
            }
            if (codeList != null)
            {
                foreach (var item in codeList)
                {
                    var description = LanguageDirectory.GetLanguageDescription(item);
                    if (description == null)
                        description = ResReader("UnknownLanguage", item);
                    languageInfos.Add(new LanguageInfo
                    {
                        Display = description,
                        Value = item,
                        IsSelected = (crtLanguage == item.Trim()),
                    });
                }
            }

            return languageInfos;
        }
        /// <summary>
        /// An unreadable reply is forced to throw; the reboot flag is returned only after
        /// CheckErrorCode has accepted the device's code.
        /// </summary>
        public virtual async Task<bool> SetLanguage(string languageCode, string authorizedPassword)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("Action", "SetLanguage"));
            if(IsTimeStampSupported)
                parameters.Add(new KeyValuePair<string, string>("Timestamp", DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture)));
            parameters.Add(new KeyValuePair<string, string>("LanguageCode", languageCode));
            if (authorizedPassword != null)
            {
                parameters.Add(new KeyValuePair<string, string>("AuthorizedPassword", authorizedPassword));
            }
            var retJsonStr = await FirmwareCommunication.Instance.Post(IPAddress, parameters, HttpTimeOut);
            int iResultData = 0;
            bool needReboot = false;
            try {
                var resultCodeKeyList = new List<string> { "ErrorCode", "NeedRebootEffective" };
                var resultCodeDictionary = JsonHelper.GetDataFromJsonString(retJsonStr, resultCodeKeyList, false);
                iResultData = JsonHelper.GetJsonValueByKey<int>(resultCodeDictionary, "ErrorCode");
                needReboot = JsonHelper.GetJsonValueByKey<bool>(resultCodeDictionary, "NeedRebootEffective");
                TelemetryInfo.SendUserAction(TelemetryInfo.FeatureName.Language, languageCode);
            }
            catch (Exception)
            {
                LogAndThrowExceptionInDebug("Get response json error: SetLanguage, response:" + retJsonStr, true);
            }

            CheckErrorCode(iResultData);

            return needReboot;
        }
        
        /// <summary>
        /// The password is always sent. The method returns false both for a rejected password and
        /// for a reply that cannot be read; a transport failure propagates.
        /// </summary>
        public virtual async Task<bool> VerifyAuthorizedPassword(string authorizedPassword)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("Action", "VerifyAuthorizedPassword"));
            if(IsTimeStampSupported)
                parameters.Add(new KeyValuePair<string, string>("Timestamp", DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture)));
            parameters.Add(new KeyValuePair<string, string>("AuthorizedPassword", authorizedPassword));
            bool verifyResult = false;

            var retJsonStr = await FirmwareCommunication.Instance.Post(IPAddress, parameters, HttpTimeOut);

            try {
                var keyCode = new List<string> { "VerifyResult" };
                var resultCodeDictionary = JsonHelper.GetDataFromJsonString(retJsonStr, keyCode, false);
                verifyResult = JsonHelper.GetJsonValueByKey<bool>(resultCodeDictionary, "VerifyResult");
            }
            catch (Exception)
            {
                LogAndThrowExceptionInDebug("Get response json error: VerifyAuthorizedPassword, response:" + retJsonStr);
            }

            return verifyResult;
        }
        
        /// <summary>
        /// Converts the device's integer to DeviceCommunicationErrorType and throws
        /// DeviceCommunicationException carrying it for anything but None. A C# enum cast does not
        /// check for a named member, so an unlisted number becomes a value of the type and is
        /// thrown as it is.
        /// </summary>
        protected void CheckErrorCode(int errorCode)
        {
            var eErrorCode = DeviceCommunicationErrorType.None;
            try
            {
                eErrorCode = (DeviceCommunicationErrorType)(errorCode);
            }
            catch(Exception e)
            {
                throw new DeviceCommunicationException(DeviceCommunicationErrorType.SettingChangeFailed, e);
            }
            
            if (eErrorCode != DeviceCommunicationErrorType.None)
                throw new DeviceCommunicationException(eErrorCode);
        }
        /// <summary>
        /// Chooses the upload protocol by file count. With one entry its key serves as the file
        /// name; with two entries the signature protocol is used. Any other count, including zero,
        /// is only logged, and finishAction is never invoked, so a caller waiting on the callback
        /// gets no result.
        /// </summary>
        public virtual async Task UploadFirmware(Dictionary<string, byte[]> fileList, Action<DeviceCommunicationErrorType> finishAction = null, bool isAutoUpdate = false)
        {
            // Reset so that the progress simulation in RetrieveFirmwareUpdateState starts from
            // zero for this upload.
            currentFirmwareUploadProgress = 0;
            if (fileList.Count == 1)
            {
                var key = fileList.Keys.ElementAt(0);
                // ElementAt(0) on the keys of a one-entry dictionary picks the only file.
                await UploadFirmware(fileList[key], key, finishAction); 
            }
            else if (fileList.Count == 2)
            {
                // Both entries are passed on together; PostFiles receives the whole dictionary.
                await UploadFirmwareWithSignature(fileList, finishAction, isAutoUpdate);
            }
            else
            {
                ModernLogging.Error($"UploadFirmware error, file list count is {fileList.Count}.");
            }
        }

        /// <summary>
        /// Two steps: StartFirmwareUpdate, then, only if that returns None, UploadFirmware with
        /// both files. Failures in either request are mapped rather than thrown:
        /// DeviceCommunicationException becomes HttpServerNotResponse and any other exception, such
        /// as an unreadable reply, becomes FirmwareUpdateError. finishAction then receives the
        /// final code once.
        /// </summary>
        private async Task UploadFirmwareWithSignature(Dictionary<string, byte[]> fileList, Action<DeviceCommunicationErrorType> finishAction = null, bool isAutoUpdate = false)
        {
            var errorCode = DeviceCommunicationErrorType.None;
            var resultStart = string.Empty;
            try
            {
                var parametersStart = new List<KeyValuePair<string, string>>();
                parametersStart.Add(new KeyValuePair<string, string>("Action", "StartFirmwareUpdate"));
                if (isAutoUpdate)
                {
                    parametersStart.Add(new KeyValuePair<string, string>("Mode", "Auto"));
                }
                else
                {
                    parametersStart.Add(new KeyValuePair<string, string>("Mode", "Manual"));
                }
                resultStart = await FirmwareCommunication.Instance.Post(IPAddress, parametersStart);
                var keyCodeStart = new List<string> { "ErrorCode" };
                // A device code other than None skips the upload step and is handed unchanged to
                // finishAction.
                errorCode = (DeviceCommunicationErrorType)(JsonHelper.GetJsonValueByKey<int>(JsonHelper.GetDataFromJsonString(resultStart, keyCodeStart, false), "ErrorCode"));
            }
            catch(DeviceCommunicationException e)
            {
                ModernLogging.Error("DeviceCommunicationException:"+e.Message);
                errorCode = DeviceCommunicationErrorType.HttpServerNotResponse;
            }
            catch(Exception e)
            {
                ModernLogging.Error("Get response json error: StartFirmwareUpdate, response:"+resultStart + e.Message, true);
                errorCode = DeviceCommunicationErrorType.FirmwareUpdateError;
            }

            if (errorCode == DeviceCommunicationErrorType.None)
            {
                // Read outside the try, so the shared configuration must be installed before
                // uploading or the exception escapes to the caller.
                var deviceType = ConfigurationInfoBase.CurrentDevice.DeviceType;
                var resultUpload = String.Empty;
                try
                {
                    var parametersUpload = new List<KeyValuePair<string, string>>();
                    parametersUpload.Add(new KeyValuePair<string, string>("Action", "UploadFirmware"));
                    parametersUpload.Add(new KeyValuePair<string, string>("Type", deviceType));
                    resultUpload = await FirmwareCommunication.Instance.PostFiles(IPAddress, parametersUpload, fileList);
                    var keyCodeUpload = new List<string> { "ErrorCode" };
                    errorCode = (DeviceCommunicationErrorType)(JsonHelper.GetJsonValueByKey<int>(JsonHelper.GetDataFromJsonString(resultUpload, keyCodeUpload, false), "ErrorCode"));
                }
                catch(DeviceCommunicationException e)
                {
                    ModernLogging.Error("DeviceCommunicationException:"+e.Message);
                    errorCode = DeviceCommunicationErrorType.HttpServerNotResponse;
                }
                catch (Exception e)
                {
                    ModernLogging.Error("Get response json error: UploadFirmware, response:" + resultUpload + e.Message, true);
                    errorCode = DeviceCommunicationErrorType.FirmwareUpdateError;
                }
            }
            else
            {
                ModernLogging.Error("StartFirmwareUpdate error, exit UploadFirmware.");
            }

            // finish callback
            finishAction?.Invoke(errorCode);
        }

        /// <summary>
        /// Posts the single file with its name and bytes. The error mapping is the same as in the
        /// two-file path, and here the device-type read sits inside the try, so its failure also
        /// ends as FirmwareUpdateError passed to finishAction.
        /// </summary>
        private async Task UploadFirmware(byte[] fileContent, string fileName, Action<DeviceCommunicationErrorType> finishAction = null)
        {
            currentFirmwareUploadProgress = 0;
            var errorCode = DeviceCommunicationErrorType.None;
            try
            {
                var deviceType = ConfigurationInfoBase.CurrentDevice.DeviceType;
                var parameters = new List<KeyValuePair<string, string>>();
                parameters.Add(new KeyValuePair<string, string>("Action", "UploadFirmware"));
                parameters.Add(new KeyValuePair<string, string>("Type", deviceType));
                var retJsonStr = await FirmwareCommunication.Instance.Post(IPAddress, fileName, fileContent, parameters);
                var keyCode = new List<string> { "ErrorCode" };
                errorCode = (DeviceCommunicationErrorType)(JsonHelper.GetJsonValueByKey<int>(JsonHelper.GetDataFromJsonString(retJsonStr, keyCode, false), "ErrorCode"));
            }
            catch(DeviceCommunicationException e)
            {
                ModernLogging.Error("DeviceCommunicationException:"+e.Message);
                errorCode = DeviceCommunicationErrorType.HttpServerNotResponse;
            }
            catch (Exception e)
            {
                // Logs the exception object itself rather than a message string.
                ModernLogging.Error(e);
                errorCode = DeviceCommunicationErrorType.FirmwareUpdateError;
            }
            // finish callback
            finishAction?.Invoke(errorCode);
        }
        /// <summary>
        /// Polls the upgrade state. Only DeviceCommunicationException is caught, logged at debug
        /// level and left with the fields as constructed; any other exception, such as one from
        /// parsing, propagates.
        /// </summary>
        public virtual async Task<RetrieveFirmwareUpdateStateInfo> RetrieveFirmwareUpdateState()
        {
            var returnData = new RetrieveFirmwareUpdateStateInfo();
            try
            {
                var parameters = new List<KeyValuePair<string, string>>();
                parameters.Add(new KeyValuePair<string, string>("Action", "RetrieveFirmwareUpgradeState"));
                parameters.Add(new KeyValuePair<string, string>("Timestamp", DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture)));
                var retJsonStr = await FirmwareCommunication.Instance.Post(IPAddress, parameters);
                var keyList = new List<string> { "State", "ErrorCode", "Progress" };
                var retJsonData = JsonHelper.GetDataFromJsonString(retJsonStr, keyList, false);

                returnData.State = JsonHelper.GetJsonValueByKey<int>(retJsonData, "State");
                returnData.ErrorCode = JsonHelper.GetJsonValueByKey<int>(retJsonData, "ErrorCode");
                returnData.Progress = JsonHelper.GetJsonValueByKey<int>(retJsonData, "Progress");
            }
            catch(DeviceCommunicationException e)
            {
                ModernLogging.Debug("RetrieveFirmwareUpdateState json error:"+e.Message);
            }

            // Example with MinFirmwareUpdateProgress 40: while the device reports
            // ReceivingUpdateImageFile below 40, each poll adds 40/20 = 2 while the counter is
            // under 20, then 40/40 = 1 until it reaches 40. Reported progress therefore runs 2, 4,
            // up to 20, then 21, 22, up to 40 and holds there; once the device reports 40 or more,
            // its own value is passed through.
            if(MinFirmwareUpdateProgress > DefaultFirmwareUpdateProgress && returnData.State == (int)UpdateProgressState.ReceivingUpdateImageFile && returnData.Progress < MinFirmwareUpdateProgress)
            {
                if(currentFirmwareUploadProgress < MinFirmwareUpdateProgress * 0.5)
                {
                    currentFirmwareUploadProgress += MinFirmwareUpdateProgress / 20;
                }
                else if (currentFirmwareUploadProgress < MinFirmwareUpdateProgress)
                {
                    currentFirmwareUploadProgress += MinFirmwareUpdateProgress / 40;
                }
                returnData.Progress = currentFirmwareUploadProgress;
            }

            return returnData;
        }

        /// <summary>
        /// Returns "Auto", "Disabled" or "Manual" as sent, "Unknown" (logged) for any other value
        /// including a null one, or null when the reply cannot be read.
        /// </summary>
        public virtual async Task<string> GetPBCMode()
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("Action", "GetPBCMode"));
            var retJsonStr = await FirmwareCommunication.Instance.Post(IPAddress, parameters);
            var keyList = new List<string> { "PBCModeStatus" };
            string mode = null;
            try {
                var retJsonData = JsonHelper.GetDataFromJsonString(retJsonStr, keyList, false);
                mode = retJsonData["PBCModeStatus"];
                if (mode != "Auto" && mode != "Disabled" && mode != "Manual")
                {
                    mode = "Unknown";
                }
            } catch(Exception)
            {
                LogAndThrowExceptionInDebug("Get response json error: GetPBCMode, response:" + retJsonStr);
            }

            if (mode == "Unknown")
            {
                LogAndThrowExceptionInDebug("Get response json error: GetPBCMode, response:" + retJsonStr);
            }

            return mode;
        }
        /// <summary>
        /// Unlike the other setters, the password parameter is added even when it is null. An
        /// unreadable reply is forced to throw, and a device error leaves through CheckErrorCode.
        /// </summary>
        public virtual async Task SetPBCMode(string mode, string authorizedPassword)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("Action", "SetPBCMode"));
            if(IsTimeStampSupported)
                parameters.Add(new KeyValuePair<string, string>("Timestamp", DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture)));
            parameters.Add(new KeyValuePair<string, string>("PBCModeStatus", mode));
            parameters.Add(new KeyValuePair<string, string>("AuthorizedPassword", authorizedPassword));
            var retJsonStr = await FirmwareCommunication.Instance.Post(IPAddress, parameters, HttpTimeOut);
            int iResultData = 0;
            try
            {
                var keyCode = new List<string> { "ErrorCode" };
                var resultCodeDictionary = JsonHelper.GetDataFromJsonString(retJsonStr, keyCode, false);
                iResultData = JsonHelper.GetJsonValueByKey<int>(resultCodeDictionary, "ErrorCode");
            }
            catch (Exception)
            {
                LogAndThrowExceptionInDebug("Get response json error: SetPBCMode, response:" + retJsonStr, true);
            }

            CheckErrorCode(iResultData);
        }

        /// <summary>
        /// Reports failure through the returned integer instead of throwing: the device's ErrorCode
        /// as read, HttpServerNotResponse for a DeviceCommunicationException, and
        /// FailToWriteMessageToAdapter for any other failure, including an unreadable reply.
        /// </summary>
        public virtual async Task<int> DisconnectAdapter()
        {
            int iResultData = 0;
            try
            {
                var parameters = new List<KeyValuePair<string, string>>();
                parameters.Add(new KeyValuePair<string, string>("Action", "DisconnectAdapter"));
                if (IsTimeStampSupported)
                    parameters.Add(new KeyValuePair<string, string>("Timestamp", DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture)));
                var retJsonStr = await FirmwareCommunication.Instance.Post(IPAddress, parameters);
                var keyCode = new List<string> { "ErrorCode" };
                var resultCodeDictionary = JsonHelper.GetDataFromJsonString(retJsonStr, keyCode, false);
                iResultData = JsonHelper.GetJsonValueByKey<int>(resultCodeDictionary, "ErrorCode");
            }
            catch (DeviceCommunicationException e)
            {
                ModernLogging.Error("DeviceCommunicationException:" + e.Message);
                iResultData = (int)DeviceCommunicationErrorType.HttpServerNotResponse;
            }
            catch (Exception e)
            {
                ModernLogging.Error("Get response json error: DisconnectAdapter, response:" + e.Message);
                iResultData = (int)DeviceCommunicationErrorType.FailToWriteMessageToAdapter;
            }
            return iResultData;
        }

        /// <summary>
        /// True only when the device answers AllowCancel as true; any exception yields false.
        /// </summary>
        public virtual async Task<bool> CancelUpgradeFirmware()
        {
            bool isAbleToCancel = false;
            try
            {
                var parameters = new List<KeyValuePair<string, string>>();
                parameters.Add(new KeyValuePair<string, string>("Action", "CancelUpgradeFirmware"));
                if (IsTimeStampSupported)
                    parameters.Add(new KeyValuePair<string, string>("Timestamp", DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture)));
                var retJsonStr = await FirmwareCommunication.Instance.Post(IPAddress, parameters);
                var keyCode = new List<string> { "AllowCancel" };
                var resultCodeDictionary = JsonHelper.GetDataFromJsonString(retJsonStr, keyCode, false);
                isAbleToCancel = JsonHelper.GetJsonValueByKey<bool>(resultCodeDictionary, "AllowCancel");
            }
            catch (DeviceCommunicationException e)
            {
                ModernLogging.Error("DeviceCommunicationException:" + e.Message);
                isAbleToCancel = false;
            }
            catch (Exception e)
            {
                ModernLogging.Error("Get response json error: DisconnectAdapter, response:" + e.Message);
                isAbleToCancel = false;
            }
            return isAbleToCancel;
        }

        public static DeviceProviderBase CreateDeviceProviderByDeviceType(string deviceType)
        {
            // A null type returns null without touching the cache or the lock.
            if (deviceType == null) return null;
            else
            {
                return GetInstance(ConfigurationInfoBase.GetConfigByVersionType(deviceType));
            }
        }
        public static DeviceProviderBase CreateDeviceProviderByDeviceID(string deviceID)
        {
            if (deviceID == null)
                return null;
            else
            {
                // The device ID is first mapped to a model ID through DeviceIDModelIDMap, then to
                // a configuration.
                return GetInstance(ConfigurationInfoBase.GetConfigByModelId(ConfigurationInfoBase.DeviceIDModelIDMap[deviceID]));
            }
        }

        public static DeviceProviderBase CreateDeviceProviderByModelName(string modelName)
        {
            if (modelName == null)
                return null;
            else
            {
                var config = ConfigurationInfoBase.GetConfigByModelName(modelName);
                return GetInstance(config);
            }
        }

        /// <summary>
        /// FirmwareID becomes the cache key and the DeviceType of provider and configuration, so
        /// models sharing a firmware ID share one provider.
        /// </summary>
        private static DeviceProviderBase GetInstance(DeviceConfigData deviceConfig)
        {
            return GetInstance(deviceConfig.FirmwareID, deviceConfig.DeviceProvider, deviceConfig.Configuration, deviceConfig.IsHttpsSupported, deviceConfig.CertVerify);
        }

        /// <summary>
        /// Returns the cached provider for deviceType or creates one; on any failure it logs and
        /// returns null rather than throwing.
        /// </summary>
        public static DeviceProviderBase GetInstance(string deviceType, string deviceProviderName, string configurationName, bool supportHttps, string certVerify)
        {
            DeviceProviderBase instance = null;
            bool isLockHeld = true;
            // Wait blocks the calling thread, not just the task, until the semaphore is free.
            instanceLock.Wait();
            try
            {
                if (!instanceTable.TryGetValue(deviceType, out instance))
                {
                    // Only short class names come from the configuration. Type.GetType with a
                    // namespace-qualified name and no assembly searches only the calling assembly
                    // and the core library, so both classes must live in this assembly under the
                    // Models namespace; an unknown name yields null, and Activator.CreateInstance
                    // then throws, which the catch below turns into a null result.
                    string fullNameProvider = "Microsoft.WirelessDisplay.SharedLibrary.Models." + deviceProviderName;
                    string fullNameConfig = "Microsoft.WirelessDisplay.SharedLibrary.Models." + configurationName;
                    Type providerType = Type.GetType(fullNameProvider);
                    Type configType = Type.GetType(fullNameConfig);
                    // The as casts yield null when the created object is not of the expected base
                    // type, which leads to the throw below.
                    instance = Activator.CreateInstance(providerType) as DeviceProviderBase;
                    ConfigurationInfoBase instanceConfig = Activator.CreateInstance(configType) as ConfigurationInfoBase;
                    if (instance != null && instanceConfig != null)
                    {
                        // Both tables are written together, so every cached provider has a stored
                        // configuration under the same key.
                        instanceTable[deviceType] = instance;
                        instanceConfigTable[deviceType] = instanceConfig;
                        instance.DeviceType = deviceType;
                        instanceConfig.DeviceType = deviceType;
                        // Installs the new configuration as the shared current one for all
                        // providers.
                        instance.SetConfigurationInfo(instanceConfig);
                        instance.DeviceHttpMode = supportHttps ? HttpHelper.HttpMode.Https : HttpHelper.HttpMode.Http;
                        
                        // Released as soon as the tables are written; clearing isLockHeld stops
                        // the finally block from releasing a second time, so the remaining steps
                        // on this path run outside the lock.
                        instanceLock.Release();
                        isLockHeld = false;
                    }
                    else
                        throw new Exception(fullNameProvider + " can't find.");
                }
                else if (ConfigurationInfoBase.CurrentDevice == null)
                {
                    // On a cache hit, the stored configuration is installed only when no current
                    // configuration exists; otherwise the shared one is left as it is.
                    instance.SetConfigurationInfo(instanceConfigTable[deviceType]);
                }
                CurrentDeviceProvider = instance;
                // Applied on every call that gets this far, for cached and newly created providers
                // alike.
                HttpHelper.SetCertVerify(certVerify);
            }
            catch(Exception e)
            {
                ModernLogging.Error(e);
                // Callers see null for any failure, including provider or configuration names that
                // do not resolve.
                instance = null;
            }
            finally
            {
                // Releases the semaphore unless the create path already did.
                if (isLockHeld)
                    instanceLock.Release();
            }
            return instance;
        }
    }
}
