/*
 * Gathers OS, package and device details once in the static constructor and exposes them as
 * read-only static properties, plus a probe for desktop-bridge support. The device family comes
 * from the current view's resource qualifiers and stays Unknown if that lookup fails.
 * IsSupportDesktopBridge reports true only on Desktop or Tablet, after
 * InitializeTestFullTrustProcess has been awaited and its startup task lookup succeeded.
 */
using System;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Resources.Core;
using Windows.Security.ExchangeActiveSyncProvisioning;
using Windows.System.Profile;
using static System.String;

namespace Microsoft.WirelessDisplay.SharedLibrary.Helpers
{
    public class OperationSystemHelper
    {
        public enum DeviceFamily
        {
            Unknown = 0,
            Desktop = 1,
            Tablet = 2,
            Mobile = 3,
            SurfaceHub = 4,
            Xbox = 5,
            Iot = 6
        }

        /// <summary>
        /// Public and writable; stays Unknown unless the constructor's qualifier parse succeeds.
        /// </summary>
        public static DeviceFamily CurrentDeviceFamily = DeviceFamily.Unknown;
        /// <summary>
        /// Null means not yet tested; set once by InitializeTestFullTrustProcess and never cleared.
        /// </summary>
        private static bool? isSupportFullTrustProcess;

        public static string SystemFamily { get; }
        public static string SystemVersion { get; }
        public static string SystemArchitecture { get; }
        public static string ApplicationName { get; }
        public static string ApplicationVersion { get; }
        public static string DeviceManufacturer { get; }
        public static string DeviceModel { get; }

        static OperationSystemHelper()
        {
            SystemFamily = AnalyticsInfo.VersionInfo.DeviceFamily;

            // DeviceFamilyVersion is one 64-bit number packing four 16-bit parts, highest first;
            // e.g. 0x000A00004A610000 gives 10, 0, 19041, 0, so "10.0.19041.0".
            var pc = ulong.Parse(AnalyticsInfo.VersionInfo.DeviceFamilyVersion);
            var v1 = (pc & 0xFFFF000000000000L) >> 48;
            var v2 = (pc & 0x0000FFFF00000000L) >> 32;
            var v3 = (pc & 0x00000000FFFF0000L) >> 16;
            var v4 = pc & 0x000000000000FFFFL;
            SystemVersion = $"{v1}.{v2}.{v3}.{v4}";

            var package = Package.Current;
            SystemArchitecture = package.Id.Architecture.ToString();
            ApplicationName = package.DisplayName;
            var version = package.Id.Version;
            ApplicationVersion = $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";

            var deviceInfo = new EasClientDeviceInformation();
            DeviceManufacturer = deviceInfo.SystemManufacturer;
            DeviceModel = deviceInfo.SystemProductName;

            try
            {
                // Any exception here, such as Enum.Parse rejecting a name outside the enum, is
                // swallowed, leaving Unknown.
                var value = ResourceContext.GetForCurrentView().QualifierValues;
                if (value.ContainsKey("DeviceFamily"))
                {
                    CurrentDeviceFamily =
                        (DeviceFamily) Enum.Parse(typeof(DeviceFamily), value["DeviceFamily"]);
                }
            }
            catch (Exception)
            {
            }
        }

        public static async Task InitializeTestFullTrustProcess()
        {
            // Runs the lookup once; later calls return immediately, even after a failure.
            if (isSupportFullTrustProcess.HasValue)
            {
                return;
            }

            try
            {
                // Only whether the lookup throws matters; the returned task is discarded, and any
                // exception marks full trust as unsupported.
                await StartupTask.GetAsync("WDADesktopService");
                isSupportFullTrustProcess = true;
            }
            catch (Exception)
            {
                // 后台打开失败
                isSupportFullTrustProcess = false;
            }
        }

        public static bool IsSupportDesktopBridge
        {
            get
            {
                switch (CurrentDeviceFamily)
                {
                    case DeviceFamily.Tablet:
                    case DeviceFamily.Desktop:
                        // Before the test has run this reports false, and it can later turn true
                        // without any change of family.
                        if (!isSupportFullTrustProcess.HasValue)
                        {
                            return false;
                        }

                        return isSupportFullTrustProcess.Value;
                    default:
                        // 不支持的设备类型就直接返回false
                        return false;
                }
            }
        }
    }
}
