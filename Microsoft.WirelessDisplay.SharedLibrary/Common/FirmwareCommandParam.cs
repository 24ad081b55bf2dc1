/*
 * Holds the field names and command values of the adapter's request protocol. Each request carries
 * Action set to one of the command values, plus parameter fields named by the other constants. The
 * same names serve as keys when reading the JSON reply, as WallpaperProviderBase does with
 * ErrorCode and WallpaperID. The strings are sent verbatim, so each must keep exactly the spelling
 * the firmware expects, even where a constant's name differs from its value.
 */
namespace Microsoft.WirelessDisplay.SharedLibrary.Common
{
    public class FirmwareCommandParam
    {
        public const string RetrieveVersion = "RetrieveVersion";
        public const string Version = "Version";

        public const string StartFirmwareUpdate = "StartFirmwareUpdate";
        public const string Mode = "Mode";
        public const string Auto = "Auto";
        public const string Manual = "Manual";
        public const string UploadFirmware = "UploadFirmware";
        /// <summary>
        /// Reply key whose integer value is cast to DeviceCommunicationErrorType, where None means
        /// success.
        /// </summary>
        public const string ErrorCode = "ErrorCode";
        public const string RetrieveFirmwareUpgradeState = "RetrieveFirmwareUpgradeState";
        public const string State = "State";
        public const string Progress = "Progress";

        //Set Device Custom Name
        public const string SetDeviceName = "SetDeviceName";
        public const string NewDeviceName = "NewDeviceName";
        /// <summary>
        /// WallpaperProviderBase adds this field only when the caller supplies a non-null password.
        /// </summary>
        public const string AuthorizedPassword = "AuthorizedPassword";
        public const string GetDeviceName = "GetDeviceName";
        public const string DeviceName = "DeviceName";

        //Set Overscan Setting
        public const string SetOverscanSetting = "SetOverscanSetting";
        public const string IsAutoAdjust = "IsAutoAdjust";
        public const string OverscanSettingValue = "OverscanSettingValue";

        public const string GetOverscanSetting = "GetOverscanSetting";

        //Set password protect
        public const string SetPasswordProtect = "SetPasswordProtect";

        public const string ChangePassword = "ChangePassword";
        public const string OldPassword = "OldPassword";
        public const string NewPassword = "NewPassword";

        public const string GetPasswordProtectState = "GetPasswordProtectState";
        public const string PasswordProtect = "PasswordProtect";

        public const string VerifyAuthorizedPassword = "VerifyAuthorizedPassword";
        public const string VerifyResult = "VerifyResult";

        public const string Reboot = "Reboot";
        /// <summary>
        /// The constant is named Reset, but the command sent is ResetToFactory.
        /// </summary>
        public const string Reset = "ResetToFactory";

        public const string GetLanguangeInfo = "GetLanguangeInfo";
        public const string SetLanguage = "SetLanguage";
        public const string LanguageCode = "LanguageCode";
        public const string CurrentLanguage = "CurrentLanguage";

        /// <summary>
        /// Key of the field that names the command in every request.
        /// </summary>
        public const string Action = "Action";
        public const string NeedRebootEffective = "NeedRebootEffective";
        public const string AllowCancel = "AllowCancel";

        public const string PBCModeStatus = "PBCModeStatus";
        public const string GetPBCMode = "GetPBCMode";
        public const string SetPBCMode = "SetPBCMode";
        public const string DisconnectAdapter = "DisconnectAdapter";

        public const string Type = "Type";
        public const string Timestamp = "Timestamp";

        //wallpaper
        public const string UploadWallpaper = "UploadWallpaper";
        public const string GetCustomizedWallpaperImage = "GetCustomizedWallpaperImage";
        /// <summary>
        /// Field that selects which stored image GetCustomizedWallpaperImage returns; BlackTint and
        /// Blur below are its values.
        /// </summary>
        public const string WallpaperType = "WallpaperType";

        public const string WallpaperTypeBlackTint = "BlackTint";
        public const string WallpaperTypeBlur = "Blur";
        /// <summary>
        /// These name the two file parts of an UploadWallpaper request, unlike the WallpaperType
        /// values above.
        /// </summary>
        public const string WallpaperBlackTint = "WallpaperBlackTint";
        public const string WallpaperBlur = "WallpaperBlur";

        // set up wifi
        public const string WiFiSsid = "WiFiSsid";
        public const string WiFiPwd = "WiFiPwd";
        public const string WiFiBssid = "WiFiBssid";
        public const string WiFiAuthType = "WiFiAuthType";
        /// <summary>
        /// Values for the WiFiAuthType field.
        /// </summary>
        public const string WiFiAuthTypeWpaPsk = "WpaPsk";
        public const string WiFiAuthTypeRsnaPsk = "RsnaPsk";
        public const string WiFiAuthTypeWpa3Sae = "Wpa3Sae";
        public const string ConfigureWiFiAP = "ConfigureWiFiAP";
        public const string ForgetWiFi = "ForgetWiFi";
        public const string SetHdmiCecStatus = "SetHdmiCecStatus";
        public const string GetHdmiCecStatus = "GetHdmiCecStatus";
        public const string HdmiCecStatus = "HdmiCecStatus";
        public const string GetWiFiSetting = "GetWiFiSetting";
        public const string ConfiguredWifiList = "ConfiguredWifiList";
        public const string ConnectionStatus = "ConnectionStatus";
        public const string P2pMacAddress = "P2pMacAddress";
        public const string RetrieveMacAddress = "RetrieveMacAddress";
        public const string WiFiHidden = "WiFiHidden";

        public const string GetWallpaperID = "GetWallpaperID";
        public const string SetPredefinedWallpaper = "SetPredefinedWallpaper";
        /// <summary>
        /// Serves both as the request field of SetPredefinedWallpaper and as the reply key read
        /// after GetWallpaperID.
        /// </summary>
        public const string WallpaperID = "WallpaperID";

        //HDCP
        public const string SetHdcpStatus = "SetHdcpStatus";
        public const string GetHdcpStatus = "GetHdcpStatus";
        public const string HdcpStatus = "HdcpStatus";

        //connection
        public const string GetConnectionPreference = "GetConnectionPreference";
        public const string ConnectionPreference = "ConnectionPreference";
        public const string CurrentConnectionType = "CurrentConnectionType";
        public const string CancelUpgradeFirmware = "CancelUpgradeFirmware";
    }
}
