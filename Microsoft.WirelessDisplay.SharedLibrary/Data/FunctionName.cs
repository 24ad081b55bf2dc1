using Microsoft.WirelessDisplay.SharedLibrary.Logging;

namespace Microsoft.WirelessDisplay.SharedLibrary.Data
{
    /// <summary>
    /// Setting items function name
    /// </summary>
    public enum FunctionName
    {
        /// <summary>
        /// Null
        /// </summary>
        Null = 0,

        /// <summary>
        /// Change device name
        /// </summary>
        ChangeDeviceName = 1,

        /// <summary>
        /// Change language
        /// </summary>
        ChangeLanguage = 2,

        /// <summary>
        /// Set PIN Code
        /// </summary>
        SetPinCode = 3,

        /// <summary>
        /// Set display wallpaper
        /// </summary>
        SetDisplayWallpaper = 4,

        /// <summary>
        /// Quick Connect notification
        /// </summary>
        QuickConnectNotification = 5,

        /// <summary>
        /// Quick Connect Shortcut
        /// </summary>
        QuickConnectShortcut = 6,

        /// <summary>
        /// Quick Connect
        /// </summary>
        QuickConnect = 7,

        /// <summary>
        /// Set connection settings
        /// </summary>
        SetConnectionSettings = 8,

        /// <summary>
        /// Set advertisement
        /// </summary>
        Advertisement = 9,

        /// <summary>
        /// Firmware update
        /// </summary>
        FirmwareUpdate = 10,

        /// <summary>
        /// Set overscan
        /// </summary>
        SetOverscan = 11,

        /// <summary>
        /// Change device varification password
        /// </summary>
        ChangePassword = 12,

        /// <summary>
        /// Keep adapter update-to-date
        /// </summary>
        KeepAdapterUpToDate = 13,
        /// <summary>
        /// WiFi Connection
        /// </summary>
        WifiConnection = 14,

        /// <summary>
        /// My adapter basic setting
        /// </summary>
        MyAdapterBasicSetting = 15,

        /// <summary>
        /// HDCP setting
        /// </summary>
        HdcpSetting = 16,

    }

    /// <summary>
    /// Setting items
    /// </summary>
    public enum MenuItemType
    {
        /// <summary>
        /// Null.
        /// </summary>
        Null = 0,

        /// <summary>
        /// My Adapter.
        /// </summary>
        MyAdapter = 1,

        /// <summary>
        /// WiFi Connection.
        /// </summary>
        WifiConnection = 2,

        /// <summary>
        /// Firware Update.
        /// </summary>
        Firmware = 3,

        /// <summary>
        /// About Page.
        /// </summary>
        About = 4,
    }
}
