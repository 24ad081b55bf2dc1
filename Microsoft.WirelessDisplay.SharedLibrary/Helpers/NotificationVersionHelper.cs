/*
 * Keeps a persisted history of connected devices and the newest firmware version known for each
 * device type, and flags devices whose recorded firmware is older. Both lists live in static
 * fields that UpdateDeviceVersion loads from local settings as JSON, and each change is written
 * back. IsHaveNewFirmware runs the full cycle: it loads state, downloads each type's version XML
 * (and, when a release note in the UI language is listed, that note's file) into the app's local
 * folder, then compares versions and saves the flags. The add and update methods reload state
 * first, then edit and re-save the history list.
 */
using Microsoft.WirelessDisplay.SharedLibrary.Common;
using Microsoft.WirelessDisplay.SharedLibrary.Logging;
using Microsoft.WirelessDisplay.SharedLibrary.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.Data.Xml.Dom;
using Windows.Networking.Connectivity;
using Windows.Storage;

namespace Microsoft.WirelessDisplay.SharedLibrary.Helpers
{
    public class NotificationVersionHelper
    {
        /// <summary>
        /// Shared by every method here and null until UpdateDeviceVersion first runs, so callers
        /// must load state before methods that read these lists.
        /// </summary>
        public static IList<DeviceInfoData> HistoryDevices = null;
        /// <summary>
        /// Holds one entry per device type whose version file downloaded on the last run; a type
        /// whose download failed has no entry.
        /// </summary>
        public static IList<DeviceVersionModel> DeviceNewestVersion = null;
        /// <summary>
        /// Count of one, so only one DownloadVersionFile run at a time can fetch and write the
        /// cached files.
        /// </summary>
        private static SemaphoreSlim writeFileLock = new SemaphoreSlim(1);

        /// <summary>
        /// Limit on history entries per device type, not on the list as a whole.
        /// </summary>
        private const int MaxCacheDeviceNumber = 3;
        private const string XmlFirmwareVersionPath = "/vers/firmwareVersion";
        private const string XmlFirmwareReleaseDatePath = "/vers/firmwareReleaseDate";
        private const string XmlFirmwarePackageSizePath = "/vers/firmwarePackageSize";
        private const string FirmwareReleasePath = "/vers/firmwareReleaseDescription";
        private const string FirmwareReleaseLanguageKey = "Languagekey";
        private const string EmptyVersion = "0.0.0";

        private const string productVerServerURL = "http://downloads.example/fwlink/?LinkID=389554";

        /// <summary>
        /// Set by DownloadVersionFile before any download, because DownloadVersionByType and
        /// DownloadVersionDetailByType resolve cached file names against it.
        /// </summary>
        private static StorageFolder SystemDefaultStoragePath;

        /// <summary>
        /// Rebuilds both lists from local settings on every call, so flags changed in memory but
        /// not yet serialized are lost; callers save right after each change.
        /// </summary>
        public static void UpdateDeviceVersion()
        {
            try
            {
                //Init History devices
                var strHistoryDevices = LocalSettingManager.ConnectedDeviceHistory;
                // A fresh list is used only when nothing is loaded yet and the setting is empty.
                // If a list is already loaded and the setting is empty, the else branch
                // deserializes the empty text, gets null and resets to an empty list.
                if (HistoryDevices == null && (strHistoryDevices == String.Empty || strHistoryDevices == null))
                { HistoryDevices = new List<DeviceInfoData>(); }
                else
                {
                    HistoryDevices = Deserialize<DeviceInfoData>(strHistoryDevices);
                    // A null result means the stored JSON could not be read, so the setting is
                    // cleared to keep the next load from failing the same way.
                    if (HistoryDevices == null)
                    {
                        LocalSettingManager.ConnectedDeviceHistory = null;
                        HistoryDevices = new List<DeviceInfoData>();
                    }
                }
                //Init DeviceNewestVertion
                var strDeviceNewestVersion = LocalSettingManager.DeviceNewestVersion;
                if (DeviceNewestVersion == null && (strDeviceNewestVersion == String.Empty || strDeviceNewestVersion == null))
                { DeviceNewestVersion = new List<DeviceVersionModel>(); }
                else
                {
                    DeviceNewestVersion = Deserialize<DeviceVersionModel>(strDeviceNewestVersion);
                    if (DeviceNewestVersion == null)
                    {
                        LocalSettingManager.DeviceNewestVersion = null;
                        DeviceNewestVersion = new List<DeviceVersionModel>();
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure leaves both lists empty rather than null, so later callers can still
                // iterate them.
                HistoryDevices = new List<DeviceInfoData>();
                DeviceNewestVersion = new List<DeviceVersionModel>();
                ModernLogging.Error(e);
            }
        }

        public static bool IsInternetConnected()
        {
            var isConnected = false;
            try
            {
                var profile = NetworkInformation.GetInternetConnectionProfile();

                // Only full internet access counts; local-only or limited connectivity, or a
                // missing profile, is reported as offline.
                if (profile != null && profile.GetNetworkConnectivityLevel() == NetworkConnectivityLevel.InternetAccess)
                {
                    isConnected = true;
                }
            }
            catch (Exception e)
            {
                ModernLogging.Error("IsInternetConnected:", e);
            }
            return isConnected;
        }


        /// <summary>
        /// Download the latest version information of each device type.
        /// Save the version files locally and the versions to local setting.
        /// </summary>
        public static async Task DownloadVersionFile()
        {
            // Returns before taking the lock, so offline runs leave the cached files and
            // DeviceNewestVersion unchanged.
            if (!IsInternetConnected())
            {
                return;
            }
            await writeFileLock.WaitAsync();
            // Must be set before the loop, since each download reads and writes files in this
            // folder.
            SystemDefaultStoragePath = ApplicationData.Current.LocalFolder;
            var deviceVersions = new List<DeviceVersionModel>();
            foreach (var version in DeviceVersionManager.AllDeviceVersion)
            {
                if (version.Key != DeviceVersionManager.DeviceTypeEnum.Null)
                {
                    try
                    {
                        var versionUrl = LocalSettingManager.GetVersionUrl(version.Value);
                        // Depends on DeviceNewestVersion still holding the previous run's data,
                        // which the cache check in DownloadVersionByType compares against; it is
                        // only replaced after the loop.
                        deviceVersions.Add(await DownloadVersionByType(version.Value, versionUrl, LocalSettingManager.GetCachedVersionFile(version.Value), LocalSettingManager.GetReleaseDescriptionFile(version.Value)));
                        ModernLogging.Debug("Download version xml url:", versionUrl);
                    }
                    catch (Exception e)
                    {
                        // One type failing, for example through a missing XML node or an HTTP
                        // error, is logged and skipped, so the other types still download.
                        ModernLogging.Info(string.Format("DownloadVersionFile for {0} failed, continue to download other version. Error: ", version.Key), e.Message);
                    }
                }
            }
            // The stored setting and the in-memory list are replaced together, so a type that
            // failed this run drops out of both.
            LocalSettingManager.DeviceNewestVersion = Serialize(deviceVersions);
            DeviceNewestVersion = deviceVersions;
            writeFileLock.Release();
        }

        /// <summary>
        /// Reads the version, size and release date from the downloaded XML. A missing node makes
        /// InnerText throw, which the caller catches. It then refreshes the cached version file
        /// and, when a release note matches the UI culture, downloads that note as well.
        /// </summary>
        private static async Task<DeviceVersionModel> DownloadVersionByType(string deviceType, string versionUrl, string saveVersionFileName, string saveReleaseFileName)
        {
            var version = new DeviceVersionModel();
            version.DeviceType = deviceType;
            var httpClient = new HttpClient();
            var response = (await httpClient.GetAsync(versionUrl));
            var fileContent = await response.Content.ReadAsStringAsync();

            var doc = new XmlDocument();
            doc.LoadXml(fileContent);

            string releaseDescription = null;
            if (doc != null)
            {
                version.NewestVersion = doc.SelectSingleNode(XmlFirmwareVersionPath).InnerText;
                version.Size = doc.SelectSingleNode(XmlFirmwarePackageSizePath).InnerText;
                version.ReleaseDate = doc.SelectSingleNode(XmlFirmwareReleaseDatePath).InnerText;
                // The text of each description node is used later as a download URL for the
                // localized release note.
                var releaseNodes = doc.SelectNodes(FirmwareReleasePath);
                var uiCulture = System.Globalization.CultureInfo.CurrentUICulture;
                try
                {
                    foreach (XmlElement r in releaseNodes)
                    {
                        var releaseLanguage = new System.Globalization.CultureInfo(r.GetAttributeNode(FirmwareReleaseLanguageKey).Value);
                        // Matches an exact culture, a specific note for a neutral UI culture (note
                        // "en-US", UI "en"), or a neutral note for a specific UI culture (note
                        // "en", UI "en-GB"). The first match in document order wins.
                        if (releaseLanguage.Equals(uiCulture) || releaseLanguage.Parent.Equals(uiCulture) || releaseLanguage.Equals(uiCulture.Parent))
                        {
                            releaseDescription = r.InnerText;
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A missing language attribute or an unknown culture name ends the search with
                    // no note, so no detail file is fetched.
                    ModernLogging.Debug(ex);
                    releaseDescription = null;
                }

                StorageFile htmlFile = null;
                try
                {
                    // The cache counts only if it exists and parses as XML; otherwise htmlFile
                    // stays null and the file is recreated below.
                    htmlFile = await SystemDefaultStoragePath.GetFileAsync(saveVersionFileName);
                    var htmlFileDoc = new XmlDocument();
                    htmlFileDoc.LoadXml(await FileIO.ReadTextAsync(htmlFile));
                }
                catch
                {
                    htmlFile = null;
                }

                // Writes when the cache is missing or unreadable, or when the previous list has no
                // entry with this type (ignoring case) and this exact version. A cached "1.2.3"
                // with a download of "1.2.3" is left alone, while "1.2.4" overwrites it. When
                // htmlFile is not null, DeviceNewestVersion must already be loaded.
                if (htmlFile == null || DeviceNewestVersion.FirstOrDefault(a => a.DeviceType.Equals(deviceType, StringComparison.CurrentCultureIgnoreCase) && a.NewestVersion == version.NewestVersion) == null)
                {
                    if (htmlFile != null)
                    {
                        await FileIO.WriteTextAsync(htmlFile, fileContent);
                    }
                    else
                    {
                        var htmlCreateFile = await SystemDefaultStoragePath.CreateFileAsync(saveVersionFileName, CreationCollisionOption.ReplaceExisting);
                        await FileIO.WriteTextAsync(htmlCreateFile, fileContent);
                    }
                }

                if (releaseDescription != null)
                {
                    try
                    {
                        // A failed note download is only logged, so the version entry is still
                        // returned.
                        await DownloadVersionDetailByType(version, releaseDescription, saveReleaseFileName);
                    }
                    catch (Exception ex)
                    {
                        ModernLogging.Debug("DownloadVersionByType error:", ex);
                    }
                }

                htmlFile = null;
            }

            return version;
        }

        private static async Task DownloadVersionDetailByType(DeviceVersionModel deviceVersion, string url, string saveFileName)
        {
            // The note is always downloaded, even when the cache check below decides not to write
            // it.
            var httpClient = new HttpClient();
            var response = (await httpClient.GetAsync(url));
            // Throws on a non-success status; DownloadVersionByType catches and logs it.
            response.EnsureSuccessStatusCode();
            var fileContent = await response.Content.ReadAsStringAsync();

            StorageFile htmlFile = null;
            try
            {
                // The cached note is also parsed as XML; content that does not parse counts as no
                // cache, so the file is recreated on every run.
                htmlFile = await SystemDefaultStoragePath.GetFileAsync(saveFileName);
                var htmlFileDoc = new XmlDocument();
                htmlFileDoc.LoadXml(await FileIO.ReadTextAsync(htmlFile));
            }
            catch
            {
                htmlFile = null;
            }

            if (htmlFile == null || DeviceNewestVersion.FirstOrDefault(a => a.DeviceType.Equals(deviceVersion.DeviceType, StringComparison.CurrentCultureIgnoreCase) && a.NewestVersion == deviceVersion.NewestVersion) == null)
            {
                if (htmlFile != null)
                {
                    await FileIO.WriteTextAsync(htmlFile, fileContent);
                }
                else
                {
                    var htmlCreateFile = await SystemDefaultStoragePath.CreateFileAsync(saveFileName, CreationCollisionOption.ReplaceExisting);
                    await FileIO.WriteTextAsync(htmlCreateFile, fileContent);
                }
            }
        }

        /// <summary>
        /// The order matters: load saved state, refresh newest versions, compare, then save the
        /// flags that the comparison set. Offline, the comparison uses the last stored newest
        /// versions.
        /// </summary>
        public static async Task<bool> IsHaveNewFirmware()
        {
            UpdateDeviceVersion();
            await DownloadVersionFile();
            var result = CheckHistoryDeviceVersion();
            LocalSettingManager.ConnectedDeviceHistory = Serialize(HistoryDevices);
            return result;
        }

        /// <summary>
        /// Flags are set only for devices whose type has a newest-version entry; other devices keep
        /// their previous flag. It returns true if any device was flagged and saves nothing itself,
        /// so the lists must already be loaded.
        /// </summary>
        public static bool CheckHistoryDeviceVersion()
        {
            var result = false;
            if (HistoryDevices.Count > 0)
            {
                foreach (var newVersion in DeviceNewestVersion)
                {
                    foreach (var s in HistoryDevices.Where(b => b.DeviceType.Equals(newVersion.DeviceType, StringComparison.CurrentCultureIgnoreCase)))
                    {
                        // VersionNumberHelper decides the result by comparing the device's
                        // recorded version with the newest one.
                        if (VersionNumberHelper.IsTargetVersionNewerThanSourceVersion(s.Version, newVersion.NewestVersion))
                        {
                            result = true;
                            s.IsHaveNewVersion = true;
                        }
                        else
                        {
                            s.IsHaveNewVersion = false;
                        }
                    }
                }
            }
            return result;
        }


        public static void ClearHistoryDevice()
        {
            HistoryDevices.Clear();
            // Saves an empty string rather than null, which UpdateDeviceVersion still reads as no
            // history.
            LocalSettingManager.ConnectedDeviceHistory = String.Empty;
        }

        public static void UpdateDeviceToHistoryDevice(DeviceInfoData newData, string targetVersion)
        {
            UpdateDeviceVersion();
            // Matching uses DeviceInfoData.Equals; if nothing matches, the list is just saved
            // again unchanged.
            var selectedDevice = HistoryDevices.FirstOrDefault(a => a.Equals(newData));
            if (selectedDevice != null)
            {
                selectedDevice.Version = targetVersion;
                // The device now runs the target version, so its update flag is cleared without
                // running a new comparison.
                selectedDevice.IsHaveNewVersion = false;
            }
            LocalSettingManager.ConnectedDeviceHistory = Serialize(HistoryDevices);
        }


        public static void AddHistoryDevice(DeviceInfoData newData)
        {
            UpdateDeviceVersion();
            var deviceExsit = HistoryDevices.FirstOrDefault(a => a.Equals(newData));
            if (deviceExsit != null)
            {
                // A device seen again gets an index above the highest in the whole history, across
                // all types, which marks it most recent.
                deviceExsit.Index = HistoryDevices.Max(a => a.Index) + 1;
                // Copies the stored flag onto the caller's object, and the new name onto the
                // stored entry.
                newData.IsHaveNewVersion = deviceExsit.IsHaveNewVersion;
                deviceExsit.DeviceName = newData.DeviceName;
                LocalSettingManager.ConnectedDeviceHistory = Serialize(HistoryDevices);
                ModernLogging.Debug("device info update:", newData.DeviceName);
            }
            else
            {
                var sameDevices = HistoryDevices.Where(a => a.DeviceType.Equals(newData.DeviceType, StringComparison.CurrentCultureIgnoreCase)).ToList();
                // Example: the same type already holds indexes 1, 2, 3. Since 3 + 1 > 3, index 1
                // is removed, and the loop lowers all three copies in sameDevices to 0, 1, 2. The
                // removed entry is no longer in HistoryDevices, so the new device gets 2 + 1 = 3.
                if (sameDevices.Count + 1 > MaxCacheDeviceNumber)
                {
                    // The lowest index is the least recently added or reconnected device of this
                    // type.
                    var needRemoveDevice = sameDevices.OrderBy(b => b.Index).First();
                    HistoryDevices.Remove(needRemoveDevice);
                    ModernLogging.Debug("Remove device from history list:", needRemoveDevice.DeviceName);
                    foreach (var d in sameDevices)
                    {
                        d.Index--;
                    }
                }

                if (sameDevices.Count > 0)
                {
                    newData.Index = sameDevices.Max(a => a.Index) + 1;
                }
                else
                {
                    newData.Index = 1;
                }

                ModernLogging.Debug("Add device to history list:", newData.DeviceName);
                HistoryDevices.Add(newData);
                // Sets the new entry's update flag before saving.
                CheckHistoryDeviceVersion();
                LocalSettingManager.ConnectedDeviceHistory = Serialize(HistoryDevices);
                ModernLogging.Debug("device history list count:", HistoryDevices.Count);
            }
        }

        public static void UpdateDeviceUpgradeStatus()
        {
            // Does not reload state, so the lists must already have been loaded by an earlier
            // call.
            CheckHistoryDeviceVersion();
            LocalSettingManager.ConnectedDeviceHistory = Serialize(HistoryDevices);
        }

        /// <summary>
        /// The text is turned into UTF-16 bytes, whose encoding the JSON serializer detects when
        /// reading. Any failure, including null or empty input, returns null, which
        /// UpdateDeviceVersion treats as unreadable settings.
        /// </summary>
        private static IList<T> Deserialize<T>(string json) where T : class
        {
            try
            {
                using (var ms = new MemoryStream(Encoding.Unicode.GetBytes(json)))
                {
                    // Reads a List<T> and returns it through the IList<T> type of the static
                    // fields.
                    return (IList<T>)new DataContractJsonSerializer(typeof(List<T>)).ReadObject(ms);
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        private static string Serialize(object instance)
        {
            try
            {
                using (var ms = new MemoryStream())
                {
                    // The JSON is written as UTF-8, and the StreamReader below reads it back as
                    // UTF-8 by default.
                    new DataContractJsonSerializer(instance.GetType()).WriteObject(ms, instance);
                    ms.Position = 0;
                    using (var sr = new StreamReader(ms))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
            catch (Exception)
            {
            }
            // Returned on any failure, so the setting being assigned becomes null.
            return null;
        }
    }
}
