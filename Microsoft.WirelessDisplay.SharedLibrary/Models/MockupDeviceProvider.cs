/*
 * Answers device-provider calls with fixed results instead of contacting firmware. Every override
 * awaits Task.Delay(1), so it completes asynchronously, then returns a constant or nothing. The
 * constructor also swaps a process-wide static configuration. Creating an instance therefore
 * affects later reads of ConfigurationInfoBase.CurrentDevice.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.WirelessDisplay.SharedLibrary.Helper.Exceptions;
using Microsoft.WirelessDisplay.SharedLibrary.Models;
using Microsoft.WirelessDisplay.SharedLibrary.Models.Base;

namespace Microsoft.WirelessDisplay.SharedLibrary.Models
{
    public class MockupDeviceProvider : DeviceProviderBase
    {
        protected override bool IsTimeStampSupported => true;

        public MockupDeviceProvider()
        {
            // Replaces the static ConfigurationInfoBase.CurrentDevice with a new
            // ConfigurationInfoV3, which changes shared state for the whole process.
            ConfigurationInfoBase.CurrentDevice = new ConfigurationInfoV3();
        }

        public async override Task<DeviceVersionInfo> RetrieveVersion(bool haveTimeout)
        {
            DeviceVersionInfo test = new DeviceVersionInfo();
            // Version is set to an empty string rather than left null, so comparisons see ""
            // instead of a null reference.
            test.Version = string.Empty;
            await Task.Delay(1);
            return test;
        }

        public async override Task<bool> SetDeviceName(string newDeviceName, string authorizedPassword)
        {
            await Task.Delay(1);
            // Every bool setter here (SetDeviceName, SetOverscanSetting, SetLanguage) returns
            // false whatever arguments it receives.
            return false;
        }

        public async override Task<string> GetDeviceName()
        {
            await Task.Delay(1);
            return "MicrosoftWirelessDisplay";
        }

        public async override Task<bool> SetOverscanSetting(bool isAutoAdjust, int OverscanSettingValue, string AuthorizedPassword)
        {
            await Task.Delay(1);
            return false;
        }

        public async override Task<OverscanSettingInfo> GetOverscanSetting()
        {
            await Task.Delay(1);
            // Fixed reply: auto-adjust off with an overscan value of 4.
            return new OverscanSettingInfo() { IsAutoAdjust = false, OverscanSettingValue = 4 };
        }

        public async override Task SetPasswordProtect(bool state, string authorizedPassword)
        {
            await Task.Delay(1);
        }

        public async override Task ChangePassword(string oldPassword, string newPassword)
        {
            await Task.Delay(1);
        }

        public async override Task<bool> GetPasswordProtectState()
        {
            await Task.Delay(1);
            return false;
        }

        public async override Task Reboot()
        {
            await Task.Delay(1);
        }

        public async override Task<List<LanguageInfo>> GetLanguangeInfo()
        {
            await Task.Delay(1);
            // Both language entries have IsSelected set to true, so code that looks for a single
            // selection will find two.
            return new List<LanguageInfo>() { new LanguageInfo() { Display = "English", IsSelected = true, Value = "en-us" }, new LanguageInfo() { Display = "中文", IsSelected = true, Value = "zh-cn" } };
        }

        public async override Task<bool> SetLanguage(string languageCode, string authorizedPassword)
        {
            await Task.Delay(1);
            return false;
        }

        public async override Task<bool> VerifyAuthorizedPassword(string authorizedPassword)
        {
            await Task.Delay(1);
            // Any password, including null or empty, is accepted.
            return true;
        }

        public async override Task<RetrieveFirmwareUpdateStateInfo> RetrieveFirmwareUpdateState()
        {
            await Task.Delay(1);
            // Returns null, so callers must handle an absent update state.
            return null;
        }

        public async override Task<string> GetPBCMode()
        {
            await Task.Delay(1);
            return "Auto";
        }

        public async override Task SetPBCMode(string mode, string authorizedPassword)
        {
            await Task.Delay(1);
        }

        /// <summary>
        /// Ignores fileList and isAuto, and never invokes finishAction, even when one is supplied.
        /// </summary>
        public async override Task UploadFirmware(Dictionary<string, byte[]> fileList, Action<DeviceCommunicationErrorType> finishAction = null, bool isAuto = false)
        {
            await Task.Delay(1);
        }
    }
}
