/*
 * Tracks, for each device type, the newest firmware version published on a version server, decides
 * whether a firmware package must be downloaded or installed to the dongle, and drives that
 * download through a FileHelper. GetInstance hands out one shared instance per device type.
 * StartVersionCheck first loads the locally cached version XML, then fetches and caches the server
 * XML; each result is parsed by GetVersionInfoFromXmlDoc and stored under updateVerLock.
 * InitializeAndGetVersionInfo waits until that local load is done, then compares the dongle,
 * locally cached and cloud versions to set flags and possibly start a download. FileHelper
 * download state changes are forwarded through FirmwareFileDownloadFinishEvent, and a finished
 * download records the latest version as the locally cached one.
 */
namespace Microsoft.WirelessDisplay.SharedLibrary.Helpers
{
    using Microsoft.WirelessDisplay.SharedLibrary.Common;
    using Microsoft.WirelessDisplay.SharedLibrary.Helper;
    using Microsoft.WirelessDisplay.SharedLibrary.Logging;
    using Microsoft.WirelessDisplay.SharedLibrary.Models;
    using Microsoft.WirelessDisplay.SharedLibrary.Models.Base;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using Windows.Data.Xml.Dom;
    using Windows.Storage;

    /// <summary>
    /// Helper for get firmware version information and download firmware file for advance user.
    /// </summary>
    public class FirmwareVersionHelper
    {
        /// <summary>
        /// Absolute XPath of the version node; GetVersionInfoFromXmlDoc accepts a document only
        /// when this node, the release date node and the package size node are all present and
        /// parse.
        /// </summary>
        private const string XmlFirmwareVersionPath = "/vers/firmwareVersion";

        /// <summary>
        /// Release date node, which must match DateFormat exactly.
        /// </summary>
        private const string XmlFirmwareReleaseDatePath = "/vers/firmwareReleaseDate";

        /// <summary>
        /// Package size node, which must parse as an int.
        /// </summary>
        private const string XmlFirmwarePackageSizePath = "/vers/firmwarePackageSize";
        /// <summary>
        /// Stands in for any blank version so comparisons always get a parseable string, and
        /// doubles as the "unknown" marker that InitializeAndGetVersionInfo checks by equality.
        /// </summary>
        private const string EmptyVersion = "0.0.0";

        /// <summary>
        /// Per-configuration settings store that persists LocalCachedFirmwareVersion and is also
        /// handed to the FileHelper.
        /// </summary>
        private readonly LocalSettingManager localSetting;

        /// <summary>
        /// Serializes the server fetch together with the rewrite of the cached version file, so two
        /// fetches never write that file at the same time.
        /// </summary>
        private readonly System.Threading.SemaphoreSlim readFileLock = new System.Threading.SemaphoreSlim(1);

        /// <summary>
        /// Guards the three Latest* properties so they are written and read as one consistent set.
        /// </summary>
        private readonly System.Threading.SemaphoreSlim updateVerLock = new System.Threading.SemaphoreSlim(1);
        /// <summary>
        /// Starts at zero, so GetFirmwareVersionInfo blocks until StartVersionCheck releases it
        /// after the cached-file load. Each release lets one waiter through, and the waiter does
        /// not release it again.
        /// </summary>
        private readonly System.Threading.SemaphoreSlim getVerFromLocalLock = new System.Threading.SemaphoreSlim(0);

        // Version text check format.
        public const string DateFormat = "MM'/'dd'/'yyyy";

        /// <summary>
        /// Filled once by the first InitializeAndGetVersionInfo call and reused afterwards; later
        /// calls only reset and recompute its flags.
        /// </summary>
        private VersionHelperInfo versionHelperInfo;

        /// <summary>
        /// Key for every configuration, settings and URL lookup made by this instance.
        /// </summary>
        private string currentDeviceType;

        /// <summary>
        /// Carries the device type, so a subscriber to several instances can tell which one raised
        /// the event.
        /// </summary>
        public delegate void FirmwareFileDownloadFinishHandler(string deviceType, SharedLibrary.Helper.DownloadState downloadState);

        /// <summary>
        /// Raised for every download state FileHelper reports, not only for the finished state.
        /// </summary>
        public event FirmwareFileDownloadFinishHandler FirmwareFileDownloadFinishEvent;

        /// <summary>
        /// Gets version server URL.
        /// </summary>
        public string VerServerURL
        {
            get
            {
                string url = LocalSettingManager.GetVersionUrl(currentDeviceType);
                DeviceConfigData deviceConfig = ConfigurationInfoBase.GetConfigByVersionType(currentDeviceType);
                // A URL stored in local settings for this device type overrides the configured
                // default; a null, empty or whitespace setting falls back to the configuration
                // value.
                url = string.IsNullOrWhiteSpace(url)
                    ? deviceConfig.GetConfigurationValue(DeviceConfigData.ConfigurationType.ProductVerServerURL)
                    : url;
                return url;
            }
        }

        /// <summary>
        /// Gets download firmware server URL.
        /// </summary>
        public string DownloadFirmwareServerURL
        {
            get
            {
                string url = LocalSettingManager.GetFwPackageDownloadUrl(currentDeviceType);
                DeviceConfigData deviceConfig = ConfigurationInfoBase.GetConfigByVersionType(currentDeviceType);
                // Same override rule as VerServerURL, applied to the firmware package URL.
                url = string.IsNullOrWhiteSpace(url) ?
                    deviceConfig.GetConfigurationValue(DeviceConfigData.ConfigurationType.ProductDownloadFirmwareServerURL) : url;
                return url;
            }
        }

        /// <summary>
        /// Gets download signature file server URL.
        /// </summary>
        public string DownloadSignatureServerURL
        {
            get
            {
                string url = LocalSettingManager.GetFwSignatureDownloadUrl(currentDeviceType);
                DeviceConfigData deviceConfig = ConfigurationInfoBase.GetConfigByVersionType(currentDeviceType);
                // Same override rule, applied to the signature file URL; DownloadFirmware uses it
                // only when the configuration supports signatures.
                url = string.IsNullOrWhiteSpace(url) ?
                    deviceConfig.GetConfigurationValue(DeviceConfigData.ConfigurationType.ProductDownloadSignatureServerURL) : url;
                return url;
            }
        }
        /// <summary>
        /// Returns the single instance for a device type and creates it on the first request. The
        /// lock on the static dictionary keeps two threads from both creating one, and a null
        /// device type fails in the dictionary lookup.
        /// </summary>
        public static FirmwareVersionHelper GetInstance(string deviceType)
        {
            FirmwareVersionHelper instance = null;
            lock (versionHelperList)
            {
                if (!versionHelperList.ContainsKey(deviceType))
                {
                    versionHelperList.Add(deviceType, new FirmwareVersionHelper(deviceType));
                }

                instance = versionHelperList[deviceType];
            }

            return instance;
        }

        /// <summary>
        /// Gets download firmware file name.
        /// </summary>
        public string DownloadFirmwareFileName
        {
            get
            {
                // Unlike the URLs, the file name comes only from the device configuration and has
                // no local-settings override.
                return ConfigurationInfoBase.GetConfigByVersionType(currentDeviceType).GetConfigurationValue(DeviceConfigData.ConfigurationType.DownloadFirmwareFileName);
            }
        }

        /// <summary>
        /// Gets download signature file name.
        /// </summary>
        public string DownloadSignatureFileName
        {
            get
            {
                return ConfigurationInfoBase.GetConfigByVersionType(currentDeviceType).GetConfigurationValue(DeviceConfigData.ConfigurationType.DownloadSignatureFileName);
            }
        }

        /// <summary>
        /// Gets cached verion file.
        /// </summary>
        public string CachedVersionFile
        {
            get
            {
                DeviceConfigData deviceConfig = ConfigurationInfoBase.GetConfigByVersionType(currentDeviceType);
                // Name of the file in the app's local folder that receives the server's version
                // XML and is read back by GetCachedVersionInfo.
                return deviceConfig.GetConfigurationValue(DeviceConfigData.ConfigurationType.CachedVersionFile);
            }
        }

        /// <summary>
        /// Set by DownloadFirmware and ResumeDownload, cleared on finish, cancel and suspend;
        /// DeleteDownloadedFirmwareImage does nothing while it is true.
        /// </summary>
        private bool isDownloading = false;

        /// <summary>
        /// Refreshed on each InitializeAndGetVersionInfo call; a fresh download is flagged only
        /// while it is true.
        /// </summary>
        private bool isCloudServerConnected = false;

        private FileHelper fileHelper;

        /// <summary>
        /// Private, so instances come only from GetInstance, one per device type.
        /// </summary>
        private FirmwareVersionHelper(string type)
        {
            this.currentDeviceType = type;
            this.localSetting = LocalSettingManager.GetInstance(ConfigurationInfoBase.GetConfigByVersionType(type));
            // The callback FileHelper passes is subscribed to the system network-status-changed
            // event.
            this.fileHelper = new FileHelper(this.localSetting, (networkChanged) => { Windows.Networking.Connectivity.NetworkInformation.NetworkStatusChanged += networkChanged; });
            this.fileHelper.DownloadContentChangeEvent += this.Instance_DownloadContentChangeEvent;
        }

        /// <summary>
        /// Forwards every state to subscribers. On Finished it records the latest server version as
        /// the locally cached one, so the next check treats the finished file as that version.
        /// </summary>
        private void Instance_DownloadContentChangeEvent(int? downloadedFileSize, int? fileSize, SharedLibrary.Helper.DownloadState state, int? speedPerSecond, int? finishTime)
        {
            if (state == SharedLibrary.Helper.DownloadState.Finished)
            {
                this.LocalCachedFirmwareVersion = this.LatestFirmwareVersion;
                this.isDownloading = false;
            }

            this.FirmwareFileDownloadFinishEvent?.Invoke(this.currentDeviceType, state);
        }

        /// <summary>
        /// Written only by UpdateVersionInfo, from either the cached XML or the server XML.
        /// </summary>
        private string LatestFirmwareVersion { get; set; }

        private DateTime LatestFirmwareUpdateDate { get; set; }

        private int LatestFirmwarePackageSize { get; set; }

        /// <summary>
        /// Persisted through localSetting so it survives restarts. It is set to the latest version
        /// when a download starts and cleared whenever the file is deleted, cancelled or found
        /// absent.
        /// </summary>
        public string LocalCachedFirmwareVersion
        {
            get
            {
                return this.localSetting.LocalCachedFirmwareVersion;
            }

            set
            {
                this.localSetting.LocalCachedFirmwareVersion = value;
            }
        }

        /// <summary>
        /// Start version check background task, that request XML file from server and write to local.
        /// </summary>
        /// <returns>Asynchronous task.</returns>
        public async Task StartVersionCheck()
        {
            // Two phases: the cached version file first, then the server. The first phase is
            // wrapped so that its failure still unblocks waiting readers.
            try
            {
                var localVerInfo = await this.GetCachedVersionInfo();
                await this.UpdateVersionInfo(localVerInfo);
            }
            // Suppress check error.
            catch (Exception ex)
            {
                ModernLogging.Error("StartVersionCheck:", ex);
            }
            finally
            {
                // Released in finally so a waiting GetFirmwareVersionInfo is unblocked even when
                // the cached file is missing or unreadable.
                getVerFromLocalLock.Release();
            }

            // Runs after the release, so InitializeAndGetVersionInfo may go ahead with cached data
            // before the server answer arrives.
            var latestVerInfo = await this.GetAndCacheLastVersionFromServer();

            if (latestVerInfo != null)
            {
                if (!string.IsNullOrWhiteSpace(this.LatestFirmwareVersion))
                {
                    VersionNumberHelper.IsTargetVersionNewerThanSourceVersion(this.LatestFirmwareVersion, latestVerInfo.LatestFirmwareVersion, false);
                }

                // A null result, from being offline or from invalid XML, leaves the cached values
                // in place.
                await this.UpdateVersionInfo(latestVerInfo);
            }
        }

        /// <summary>
        /// A null argument changes nothing, so a failed read never clears values that are already
        /// known.
        /// </summary>
        private async Task UpdateVersionInfo(VersionHelperInfo verInfo)
        {
            await updateVerLock.WaitAsync();
            try
            {
                if (verInfo is not null)
                {
                    this.LatestFirmwareVersion = verInfo.LatestFirmwareVersion;
                    this.LatestFirmwareUpdateDate = verInfo.LatestFirmwareUpdateDate;
                    this.LatestFirmwarePackageSize = verInfo.LatestFirmwarePackageSize;
                }
            }
            finally
            {
                updateVerLock.Release();
            }
        }

        /// <summary>
        /// Return latest version info.
        /// </summary>
        /// <returns>Asynchronous task.</returns>
        private async Task<VersionHelperInfo> GetFirmwareVersionInfo()
        {
            // Wait local version update OK.
            await this.getVerFromLocalLock.WaitAsync();
            // The copy is taken under updateVerLock so version, date and size all come from the
            // same update.
            VersionHelperInfo data = new VersionHelperInfo();
            await this.updateVerLock.WaitAsync();
            data.LatestFirmwareVersion = this.LatestFirmwareVersion;
            data.LatestFirmwareUpdateDate = this.LatestFirmwareUpdateDate;
            data.LatestFirmwarePackageSize = this.LatestFirmwarePackageSize;
            this.updateVerLock.Release();
            return data;
        }

        /// <summary>
        /// Initialize local cached version info.
        /// </summary>
        /// <param name="deviceVersion">Dongle firmware original version.</param>
        /// <param name="isRunInBackgroundTask">Check it is triggered by background task.</param>
        /// <returns>Asynchronous task.</returns>
        public async Task<VersionHelperInfo> InitializeAndGetVersionInfo(string deviceVersion, bool isRunInBackgroundTask)
        {
            // Only the first call waits on getVerFromLocalLock; later calls reuse the same object.
            if (this.versionHelperInfo is null)
            {
                this.versionHelperInfo = await this.GetFirmwareVersionInfo();
            }

            this.isCloudServerConnected = FileHelper.IsInternetConnected();

            // Initialize versionHelperInfo.
            this.versionHelperInfo.NeedDownloadFirmwareFile = false;
            this.versionHelperInfo.NeedUpdateFirmwareToDevice = false;
            this.versionHelperInfo.IsDongleVersionBiggerAndEqualCloudVersion = false;

            // Check firmware file status.
            bool isDownloadFinish = await this.fileHelper.IsDownloadFinished(this.DownloadFirmwareFileName);
            // Per the next assignment, a cached download file counts as an unfinished previous
            // download.
            bool doesCachedDownloadFileExist = this.fileHelper.DoesCachedDownloadFileExist(this.DownloadFirmwareFileName);

            this.versionHelperInfo.IsPreviousDownloadNotFinish = doesCachedDownloadFileExist;

            // With neither a finished file nor a partial one, the stored version no longer
            // describes any file, so it is cleared and treated as 0.0.0 below.
            if (!isDownloadFinish && !doesCachedDownloadFileExist && this.LocalCachedFirmwareVersion is not null)
            {
                this.LocalCachedFirmwareVersion = null;
            }

            string localFirmwareCachedVersion = this.LocalCachedFirmwareVersion;
            localFirmwareCachedVersion = string.IsNullOrWhiteSpace(localFirmwareCachedVersion) ?
                                         EmptyVersion :
                                         localFirmwareCachedVersion;

            // Example: an empty device version becomes 0.0.0, so any real cloud version compares
            // as newer.
            string dongleVersion = string.IsNullOrWhiteSpace(deviceVersion) ? EmptyVersion : deviceVersion;
            string cloudVersion = string.IsNullOrWhiteSpace(this.versionHelperInfo.LatestFirmwareVersion) ?
                                  EmptyVersion :
                                  this.versionHelperInfo.LatestFirmwareVersion;

            // Discard an unfinished download when a newer version is in the cloud; the download then starts anew.
            bool isUnfinishedDownloadDiscarded = false;
            // The discard flag later becomes the force argument of BeginDownloadFirmware.
            // doesCachedDownloadFileExist stays true after the deletion, so the next block is
            // skipped and the restart comes through IsPreviousDownloadNotFinish instead.
            if (doesCachedDownloadFileExist &&
                this.IsNewVersionInCloud(cloudVersion, localFirmwareCachedVersion, dongleVersion))
            {
                await this.DeleteDownloadedFirmwareImage();
                this.LocalCachedFirmwareVersion = null;
                isUnfinishedDownloadDiscarded = true;
            }

            // If new version exists, need download new firmware image.
            if (!doesCachedDownloadFileExist && this.isCloudServerConnected &&
                this.IsNewVersionInCloud(cloudVersion, localFirmwareCachedVersion, dongleVersion))
            {
                // Clears any older finished file and signature before flagging the new download.
                await this.DeleteDownloadedFirmwareImage();
                this.versionHelperInfo.NeedDownloadFirmwareFile = true;
            }

            // dongleVersion >= cloudVersion, no update.
            if (cloudVersion != EmptyVersion &&
                !VersionNumberHelper.IsTargetVersionNewerThanSourceVersion(dongleVersion, cloudVersion, false))
            {
                // Branch order matters. Dongle 2.0.0 with cloud 2.0.0 lands here. Dongle 1.0.0,
                // cached 1.2.0, cloud 1.2.0 with a finished download takes the next branch and
                // needs an install. A cloud version of 0.0.0 always skips this branch.
                this.versionHelperInfo.IsDongleVersionBiggerAndEqualCloudVersion = true;
            }
            else if (dongleVersion != EmptyVersion &&
                     VersionNumberHelper.IsTargetVersionNewerThanSourceVersion(dongleVersion, localFirmwareCachedVersion, false) &&
                     !VersionNumberHelper.IsTargetVersionNewerThanSourceVersion(localFirmwareCachedVersion, cloudVersion, false) &&
                     isDownloadFinish)
            {
                // Check need install new firmware package or not.
                this.versionHelperInfo.NeedUpdateFirmwareToDevice = true;
            }
            else if (dongleVersion == EmptyVersion)
            {
                // No update if the dongle version is not available.
                this.versionHelperInfo.NeedUpdateFirmwareToDevice = false;
            }

            // If the app needs download new firmware file, start download.
            // If the previous firmware file is not downloaded completely, download it firstly.
            if (this.versionHelperInfo.NeedDownloadFirmwareFile || this.versionHelperInfo.IsPreviousDownloadNotFinish)
            {
                // Allow background task download firmware file.
                if (!isRunInBackgroundTask &&
                    (DateTime.Now - LocalSettingManager.FWUpdateBackgroundTaskHeartbeat.Date).TotalHours > Constants.FWUpdateBackgroundTaskOfflineHours)
                {
                    // Called from the background task, this method never starts the download. The
                    // foreground starts it only when the background task's last heartbeat is older
                    // than the offline-hours limit. The call is not awaited, so the method returns
                    // at once.
                    this.BeginDownloadFirmware(isUnfinishedDownloadDiscarded);
                }
            }

            // Returns the shared field, so later calls change the flags that earlier callers hold.
            return this.versionHelperInfo;
        }

        /// <summary>
        /// True only when the cloud version is newer than both the dongle version and the locally
        /// cached one. Example: cloud 2.0.0, cached 2.0.0 and dongle 1.0.0 give false, because the
        /// cached file already matches the cloud.
        /// </summary>
        public bool IsNewVersionInCloud(string cloudFirmwareVersion, string appFirmwareVersion, string dongleFirmwareVersion)
        {
            if (VersionNumberHelper.IsTargetVersionNewerThanSourceVersion(dongleFirmwareVersion, cloudFirmwareVersion, false) &&
                VersionNumberHelper.IsTargetVersionNewerThanSourceVersion(appFirmwareVersion, cloudFirmwareVersion, false))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Request server version file and cache it locally.
        /// </summary>
        /// <returns>Asynchronous task.</returns>
        private async Task<VersionHelperInfo> GetAndCacheLastVersionFromServer()
        {
            VersionHelperInfo versionHelperInfo = null;

            // Check internet connection.
            if (!FileHelper.IsInternetConnected())
            {
                // Returns before taking readFileLock, so an offline check never blocks another
                // fetch.
                return null;
            }

            await this.readFileLock.WaitAsync();
            try
            {
                // Read file from website.
                XmlDocument xmlDoc = await XmlDocument.LoadFromUriAsync(new Uri(this.VerServerURL));

                if (xmlDoc is not null)
                {
                    // Save xml to local cache file.
                    var verFile = await ApplicationData.Current.LocalFolder.CreateFileAsync(
                        this.CachedVersionFile,
                        CreationCollisionOption.ReplaceExisting);
                    // Saved before validation, so the cached file holds exactly what the server
                    // returned, and GetCachedVersionInfo parses it by the same rules.
                    await xmlDoc.SaveToFileAsync(verFile);

                    // Null when any required node is missing or fails to parse.
                    versionHelperInfo = GetVersionInfoFromXmlDoc(xmlDoc);
                }
            }
            catch (Exception ex)
            {
                ModernLogging.Error("GetAndCacheLastVersionFromServer:", ex);
            }
            finally
            {
                this.readFileLock.Release();
            }

            return versionHelperInfo;
        }

        /// <summary>
        /// Get version file XmlDocument data from local cache file.
        /// </summary>
        /// <returns>Asynchronous task.</returns>
        private async Task<VersionHelperInfo> GetCachedVersionInfo()
        {
            VersionHelperInfo versionHelperInfo = null;

            try
            {
                // GetFileAsync throws when the file is absent; the catch turns that into a null
                // result.
                var verFile = await ApplicationData.Current.LocalFolder.GetFileAsync(this.CachedVersionFile);
                var xmlDoc = await XmlDocument.LoadFromFileAsync(verFile);

                versionHelperInfo = GetVersionInfoFromXmlDoc(xmlDoc);
            }
            catch (Exception ex)
            {
                // Version file might not exists or be deleted.
                ModernLogging.Error("GetCachedVersionInfo:", ex);
            }

            return versionHelperInfo;
        }

        /// <summary>
        /// Reads the release description XML for a device type and returns its description lines
        /// ordered by their lineIndex attribute. Any failure is logged and the items built so far
        /// are returned. Because items are filled only after parsing, that list is empty.
        /// </summary>
        public static async Task<List<Data.ReleaseDescriptionItem>> GetReleaseDescriptionItem(string deviceType)
        {
            List<Data.ReleaseDescriptionItem> items = new List<Data.ReleaseDescriptionItem>();

            var deviceConfig = ConfigurationInfoBase.GetConfigByVersionType(deviceType);

            try
            {
                var releaseDescXmlFile = await ApplicationData.Current.LocalFolder.GetFileAsync(
                    deviceConfig.GetConfigurationValue(DeviceConfigData.ConfigurationType.ReleaseDescriptionFile));
                var xmlDoc = await XmlDocument.LoadFromFileAsync(releaseDescXmlFile);

                if (xmlDoc is not null)
                {
                    Dictionary<int, string> xmlItems = new Dictionary<int, string>();

                    foreach (XmlElement item in xmlDoc.SelectSingleNode("firmwareReleaseDescription").SelectNodes("description"))
                    {
                        // int.Parse throws on a missing or non-numeric attribute, which ends the
                        // whole parse.
                        var lineIndex = int.Parse(item.GetAttribute("lineIndex"));

                        if (xmlItems.ContainsKey(lineIndex))
                        {
                            // A repeated index moves to one past the current highest. Example:
                            // indexes 1, 3, 1 become 1, 3, 4, so the duplicate line comes last.
                            lineIndex = xmlItems.Keys.Max() + 1;
                        }

                        xmlItems.Add(lineIndex, item.InnerText);
                    }

                    foreach (var item in xmlItems.OrderBy(a => a.Key))
                    {
                        items.Add(new Data.ReleaseDescriptionItem()
                        {
                            DisplayText = item.Value
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                ModernLogging.Error("GetReleaseDescriptionItem:", ex);
            }

            return items;
        }
        /// <summary>
        /// All or nothing: returns null unless every node is present and valid. A one-digit month
        /// without a leading zero fails the two-digit MM pattern. Version.TryParse rejects a single
        /// number such as "1" but accepts "1.2.3". The version is kept as its original text, not as
        /// the parsed Version.
        /// </summary>
        private static VersionHelperInfo GetVersionInfoFromXmlDoc(XmlDocument xmlDoc)
        {
            VersionHelperInfo versionHelperInfo = null;

            var latestVersion = xmlDoc.SelectSingleNode(XmlFirmwareVersionPath);
            var latestReleaseDate = xmlDoc.SelectSingleNode(XmlFirmwareReleaseDatePath);
            var packageSize = xmlDoc.SelectSingleNode(XmlFirmwarePackageSizePath);

            DateTime dateResult = DateTime.MinValue;

            // Check version and changes.
            if (latestVersion is not null &&
                latestReleaseDate is not null &&
                packageSize is not null &&
                DateTime.TryParseExact(latestReleaseDate.InnerText, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateResult) &&
                Version.TryParse(latestVersion.InnerText, out _) &&
                int.TryParse(packageSize.InnerText, out int convertedPackageSize))
            {
                versionHelperInfo = new VersionHelperInfo();
                versionHelperInfo.LatestFirmwareUpdateDate = dateResult;
                versionHelperInfo.LatestFirmwareVersion = latestVersion.InnerText;
                versionHelperInfo.LatestFirmwarePackageSize = convertedPackageSize;
            }

            return versionHelperInfo;
        }

        /// <summary>
        /// Does nothing at all while a download runs. The signature is deleted only when a name is
        /// configured. FileHelper's partial download copy is removed as well, and the cached
        /// version is cleared.
        /// </summary>
        public async Task DeleteDownloadedFirmwareImage()
        {
            // Avoid to delete firmware image when downloading.
            if (!this.isDownloading)
            {
                if (!string.IsNullOrWhiteSpace(this.DownloadSignatureFileName))
                {
                    await FileHelper.DeleteFile(this.DownloadSignatureFileName);
                }

                await FileHelper.DeleteFile(this.DownloadFirmwareFileName);
                await this.fileHelper.DeleteCachedDownloadedFile(this.DownloadFirmwareFileName);

                this.LocalCachedFirmwareVersion = null;
            }
        }

        /// <summary>
        /// Clears the stored version first, so no stale version describes the abandoned file.
        /// </summary>
        public void CancelDownloadFirmware()
        {
            this.LocalCachedFirmwareVersion = null;
            this.fileHelper.CancelDownload();
            this.isDownloading = false;
        }

        /// <summary>
        /// forceDownloadNewFirmware passes straight to FileHelper.DownloadFile. Without waiting,
        /// the work runs on the thread pool and the returned task completes at once; progress then
        /// comes only through FirmwareFileDownloadFinishEvent.
        /// </summary>
        public async Task BeginDownloadFirmware(bool forceDownloadNewFirmware, bool isWaitDownloadFinish = false)
        {
            if (isWaitDownloadFinish)
            {
                await this.DownloadFirmware(forceDownloadNewFirmware);
            }
            else
            {
                // The inner task is discarded, so Task.Run completes as soon as DownloadFirmware
                // reaches its first await.
                _ = Task.Run(() =>
                {
                    _ = this.DownloadFirmware(forceDownloadNewFirmware);
                });
            }
        }

        private async Task DownloadFirmware(bool forceDownloadNewFirmware)
        {
            // The version is stored before the download begins; the Finished handler sets it again
            // and cancelling clears it.
            this.LocalCachedFirmwareVersion = this.LatestFirmwareVersion;
            this.isDownloading = true;
            // The signature file is fetched first, and the firmware fetch starts only after that
            // download call returns.
            if (ConfigurationInfoBase.GetConfigByVersionType(this.currentDeviceType).IsSupportSignature())
            {
                await this.fileHelper.DownloadFile(this.DownloadSignatureFileName, this.DownloadSignatureServerURL);
            }

            // Reads the package size from versionHelperInfo, so InitializeAndGetVersionInfo must
            // have run before any download.
            await this.fileHelper.DownloadFile(this.DownloadFirmwareFileName, this.DownloadFirmwareServerURL, this.versionHelperInfo.LatestFirmwarePackageSize, forceDownloadNewFirmware);
        }

        /// <summary>
        /// Suspend firmware file download.
        /// </summary>
        public void SuspendDownload()
        {
            // Returns at once; the flag is cleared and FileHelper is suspended on the thread pool.
            _ = Task.Run(() =>
            {
                this.isDownloading = false;
                this.fileHelper.SuspendDownload();
            });
        }

        /// <summary>
        /// Resume firmware file download.
        /// </summary>
        public void ResumeDownload()
        {
            _ = Task.Run(async () =>
            {
                this.isDownloading = true;
                // Resumes only the firmware file, not the signature, and passes false for the
                // force flag.
                await this.fileHelper.DownloadFile(this.DownloadFirmwareFileName, this.DownloadFirmwareServerURL, this.versionHelperInfo.LatestFirmwarePackageSize, false);
            });
        }

        /// <summary>
        /// One helper per device type, read and written only inside GetInstance's lock.
        /// </summary>
        private static Dictionary<string, FirmwareVersionHelper> versionHelperList = new Dictionary<string, FirmwareVersionHelper>();
    }
}
