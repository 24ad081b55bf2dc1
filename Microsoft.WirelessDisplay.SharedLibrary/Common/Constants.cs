/*
 * Collects fixed values used across the app. Constants holds device and service names, paths into
 * a firmware version XML document, wallpaper size and file names, background task names, beacon
 * identifiers and signal thresholds, and firmware update timing. AppConfiguration holds web and
 * settings addresses and test-switch keys. None of these values is computed, so each must match
 * whatever reads or receives it.
 */
namespace Microsoft.WirelessDisplay.SharedLibrary.Common
{
    /// <summary>
    /// For UWP
    /// </summary>
    public class Constants
    {
        public const string DefaultDeviceName = "MicrosoftWirelessDisplay";
        public const string NotificationLaunchedKey = "MicrosoftWirelessDisplay";

        public const string XmlFirmwareVersionPath = "/vers/firmwareVersion";
        public const string XmlFirmwareReleaseDatePath = "/vers/firmwareReleaseDate";
        public const string XmlFirmwarePackageSizePath = "/vers/firmwarePackageSize";
        /// <summary>
        /// The slashes are quoted so they stay literal whatever the culture's date separator is,
        /// giving month, day and four-digit year.
        /// </summary>
        public const string DateFormat = "MM'/'dd'/'yyyy";
        public const string Copyright = "2020";

        public const string DeviceIdPrefix = "WiFiDirect#";
        public const string WDADesktopServiceName = "WDADesktopService";
        public const int DeviceDetectUDPPort = 7238;

        public const int WallpaperWidth = 1920;
        public const int WallpaperHeight = 1080;

        /// <summary>
        /// TintedWallpaperName and BluredWallpaperName hold the same strings as
        /// FirmwareCommandParam.WallpaperBlackTint and WallpaperBlur.
        /// </summary>
        public const string CropedWallpaperName = "WallpaperCrope";
        public const string TintedWallpaperName = "WallpaperBlackTint";
        public const string BluredWallpaperName = "WallpaperBlur";

        public const string WallpaperFileExtension = ".png";
        public const string WallpaperFolder = "Wallpaper";

        /// <summary>
        /// Entry points are full namespace-qualified type names, so renaming or moving those task
        /// types means changing these strings.
        /// </summary>
        public const string BtBeaconBackgroundTaskEntryPoint =
            "Microsoft.WirelessDisplay.Tasks.BTAdvertisementWatcherTask";

        public const string BtBeaconTaskName = "BTAdvertisementWatcherTask";

        public const string TimerBackgroundTaskEntryPoint = "Microsoft.WirelessDisplay.Tasks.TimerBackgroundTask";
        public const string TimeTriggeredTaskName = "TimeTriggeredTask";
        public const ushort BeaconDeviceSubtype = 0x0201;
        public const ushort BeaconDeviceVendorID = 0x0600;

        public const ushort BeaconCompanyId = 0x0006;

        public const int BeaconSamplingInterval = 1000;

        /// <summary>
        /// -70 lies above -75, which leaves a 5 dB band between the in-range and out-of-range
        /// values.
        /// </summary>
        public const int BeaconOutOfRangeDB = -75;
        public const int BeaconOutOfRangeTimeoutSecond = 20;

        public const int BeaconInRangeDB = -70;

        public const int BeaconDisconnectRSSI = -127;

        public const int HdmiActiveOn = 3;

        public const int FWUpdateBackgroundTaskOfflineHours = 120;

        public const string CatchedDownloadedFileNameExtension = ".cachedTemp";

        /// <summary>
        /// The manual-update timeout of 180 seconds spans three 60-second heartbeat intervals; the
        /// automatic one allows 300 seconds.
        /// </summary>
        public const int FwAutoUpdateHeartbeatTimeoutSeconds = 300;
        public const int FwManualUpdateHeartbeatTimeoutSeconds = 180;
        public const int FwManualUpdateHeartbeatIntervalSeconds = 60;
    }

    /// <summary>
    /// Web and settings addresses, query keys for test options, scheme prefixes and the firmware
    /// upload path.
    /// </summary>
    public class AppConfiguration
    {
        public const string SupportUri = "http://go.microsoft.com/fwlink/?LinkID=328525";
        public const string PrivacyStatementUri = "http://go.microsoft.com/fwlink/?LinkId=521839";
        public const string ThirdPartyNoticeUri = "http://go.microsoft.com/fwlink/?LinkID=518970";
        public const string TestUrlString = "testurl";
        public const string TestIsLocalTestString = "IsLocalTest";
        public const string TestIsSelfHostString = "IsSelfHost";
        public const string TestUpdateTimeoutString = "testupdatetimeout";
        public const string AppFirmwareVersionString = "appfirmwareversion";
        public const string TestFwlink = "testfwlink";
        /// <summary>
        /// These are scheme prefixes only; a host and path must be appended to form an address.
        /// </summary>
        public const string Http = "http://";
        public const string Https = "https://";
        public const string FirmwareUpdateApi = "/cgi-bin/msupload.sh";
        public const int CheckTime = 1000;
        public const int LoadDeviceDataTimeout = 2;
        public const string MockupUri = "ms-wdafs://test/";
        public const string TroubleshootingUri = "http://go.microsoft.com/fwlink/?LinkID=617744";
        public const string SetupUri = "http://go.microsoft.com/fwlink/?LinkID=619808";
        public const string CEIPUri = "http://go.microsoft.com/fwlink/?LinkID=717822";
        public const string StartupAppsUri = "ms-settings:startupapps";
        public const string DisplaySettingUri = "ms-settings:display";
        public const string APPFeedBackUri = "ms-windows-store://review/?PFN=Microsoft.SurfaceWirelessDisplayAdapter_8wekyb3d8bbwe";
        public const string ConnectPanelUri = "ms-settings-connectabledevices:devicediscovery";
    }
}
