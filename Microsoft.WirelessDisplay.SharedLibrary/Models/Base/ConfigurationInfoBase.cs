/*
 * Loads per-device configuration from XML files shipped in the app package and keeps it in static
 * state, so callers can find which configuration, menus and functions apply to the current device.
 * Initialize must run first: it fills DeviceConfigDataList, then writes each known device
 * version's version, firmware and signature URLs into local settings, choosing self-host,
 * local-test or product URLs by the static flags. CurrentDevice, the cached configuration,
 * DeviceIDModelIDMap and LastestCheckModelID are shared by every caller. The virtual instance
 * properties read the static CurrentDeviceConfig, not a configuration of their own.
 */
namespace Microsoft.WirelessDisplay.SharedLibrary.Models.Base
{
    using Microsoft.WirelessDisplay.SharedLibrary.Common;
    using Microsoft.WirelessDisplay.SharedLibrary.Data;
    using Microsoft.WirelessDisplay.SharedLibrary.Helper;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Windows.ApplicationModel;
    using Windows.Storage;
    using Windows.UI.Core;
    using Windows.UI.Xaml;
    using Windows.UI.Xaml.Controls;

    public abstract class ConfigurationInfoBase
    {
        /// <summary>
        /// Initialize checks IsSelfHost before IsLocalTest, so self-host URLs win when both are
        /// true. Both flags must be set before the first Initialize call, because later calls
        /// return early.
        /// </summary>
        public static bool IsSelfHost = false;
        public static bool IsLocalTest = false;

        /// <summary>
        /// RunDispatcher uses this element's Dispatcher, so it must be assigned before
        /// RunDispatcher is called.
        /// </summary>
        public static UIElement CurrentPage;

        public delegate void CurrentDeviceChangedHandler(DeviceConfigData deviceConfigData, string currentDeviceVersion);

        public static event CurrentDeviceChangedHandler CurrentDeviceChangedEvent;

        private static DeviceConfigData currentDeviceConfig;
        /// <summary>
        /// Resolved lazily from CurrentDevice.DeviceType on first read and then cached. It stays
        /// null while CurrentDevice is null or has no match, and it is retried on each read until
        /// found. Once cached, it is not refreshed when CurrentDevice changes until
        /// InitializeCurrentDeviceConfig clears it.
        /// </summary>
        public static DeviceConfigData CurrentDeviceConfig
        {
            get
            {
                if(currentDeviceConfig == null && CurrentDevice != null)
                {
                    currentDeviceConfig = GetConfigByVersionType(CurrentDevice.DeviceType);
                }

                return currentDeviceConfig;
            }
        }

        private DeviceVersionInfo versionInfo;
        public DeviceVersionInfo VersionInfo
        {
            get
            {
                return versionInfo;
            }
            set
            {
                versionInfo = value;
                // Subscribers get the static CurrentDeviceConfig, which follows CurrentDevice
                // rather than this instance. The new value must be non-null because its Version is
                // read here.
                CurrentDeviceChangedEvent?.Invoke(CurrentDeviceConfig, VersionInfo.Version);
            }
        }

        private string deviceType;
        public string DeviceType
        {
            get
            {
                return deviceType;
            }
            set
            {
                deviceType = value;
                // The lookup is a case-insensitive match on FirmwareID, and the value must match a
                // configuration. Only the first Functions and MenuItems groups are used.
                // Enum.Parse throws if an item Name is not a member name. Each set replaces both
                // lists entirely.
                var config = GetConfigByVersionType(value);
                allEnableFunctionList = config.Functions.First().FunctionItems.Select(a => (FunctionName)Enum.Parse(typeof(FunctionName), a.Name)).ToList();
                allEnableMenuItemList = config.MenuItems.First().MenuItems.Select(a => (MenuItemType)Enum.Parse(typeof(MenuItemType), a.Name)).ToList();
            }
        }

        /// <summary>
        /// Like the other virtual configuration properties, this needs a non-null
        /// CurrentDeviceConfig.
        /// </summary>
        public virtual string DownloadFirmwareFileName
        {
            get
            {
                return CurrentDeviceConfig.GetConfigurationValue(DeviceConfigData.ConfigurationType.DownloadFirmwareFileName);
            }
        }

        public virtual string DownloadSignatureFileName
        {
            get
            {
                return CurrentDeviceConfig.GetConfigurationValue(DeviceConfigData.ConfigurationType.DownloadSignatureFileName);
            }
        }

        public static ConfigurationInfoBase CurrentDevice { get; set; }

        public static List<DeviceConfigData> DeviceConfigDataList;

        public static Dictionary<string, string> DeviceIDModelIDMap = new Dictionary<string, string>();

        public static int ReadDeviceInformationCount = 0;

        public static bool IsLoadingDataFromDevice = false;

        /// <summary>
        /// Runs func only when CurrentDevice is a T. Otherwise, or when func is null, nothing
        /// happens.
        /// </summary>
        public static void CallCurrentDeviceMethod<T>(Action<T> func) where T : class
        {
            if (CurrentDevice is T current)
            {
                func?.Invoke(current);
            }
        }

        /// <summary>
        /// Both CurrentDevice and the current device provider must match their types for func to
        /// run.
        /// </summary>
        public static void CallCurrentDeviceMethod<T1, T2>(Action<T1, T2> func)
            where T1:class
            where T2:DeviceProviderBase
        {
            if (CurrentDevice is T1 current)
            {
                if (DeviceProviderBase.CurrentDeviceProvider is T2 currentDeviceProvider)
                {
                    func?.Invoke(current, currentDeviceProvider);
                }
            }
        }

        public virtual string LocalCachedFirmwareVersion
        {
            get
            {
                return CurrentDeviceConfig.GetConfigurationValue(DeviceConfigData.ConfigurationType.LocalCachedFirmwareVersion);
            }
        }

        public virtual string LocalCachedFirmwareSize
        {
            get
            {
                return CurrentDeviceConfig.GetConfigurationValue(DeviceConfigData.ConfigurationType.LocalCachedFirmwareSize);
            }
        }

        public virtual string IsFirmwareDownloadingSettingKey
        {
            get
            {
                return CurrentDeviceConfig.GetConfigurationValue(DeviceConfigData.ConfigurationType.IsFirmwareDownloadingSettingKey);
            }
        }

        public virtual string TotalFirmwareFileSizeSettingKey
        {
            get
            {
                return CurrentDeviceConfig.GetConfigurationValue(DeviceConfigData.ConfigurationType.TotalFirmwareFileSizeSettingKey);
            }
        }

        public virtual string CachedVersionFile
        {
            get
            {
                return CurrentDeviceConfig.GetConfigurationValue(DeviceConfigData.ConfigurationType.CachedVersionFile);
            }
        }

        public static async Task Initialize()
        {
            // Loading happens once. Later calls do not reload the XML or rewrite the URL settings.
            if (DeviceConfigDataList != null)
            {
                return;
            }

            DeviceConfigDataList = await GetDataFromXmlFiles();

            foreach (var version in DeviceVersionManager.AllDeviceVersion)
            {
                // The Null device type has no configuration, so it is skipped.
                if(version.Key == DeviceVersionManager.DeviceTypeEnum.Null)
                {
                    continue;
                }
                // Takes the first configuration whose FirmwareID contains the version value as a
                // substring. It throws if none does. Because of the substring match, the order in
                // which folders were read can decide which configuration is picked.
                DeviceConfigData configData = DeviceConfigDataList.First(a => a.FirmwareID.Contains(version.Value));

                if (IsSelfHost)
                {
                    LocalSettingManager.SetVersionUrl(version.Value, configData.GetConfigurationValue(DeviceConfigData.ConfigurationType.SelfHostVerServerURL));
                    LocalSettingManager.SetFwPackageDownloadUrl(version.Value, configData.GetConfigurationValue(DeviceConfigData.ConfigurationType.SelfHostDownloadFirmwareServerURL));
                    LocalSettingManager.SetFwSignatureDownloadUrl(version.Value, configData.GetConfigurationValue(DeviceConfigData.ConfigurationType.SelfHostDownloadSignatureServerURL));
                }
                else if (IsLocalTest)
                {
                    LocalSettingManager.SetVersionUrl(version.Value, configData.GetConfigurationValue(DeviceConfigData.ConfigurationType.LocalTestVerServerURL));
                    LocalSettingManager.SetFwPackageDownloadUrl(version.Value, configData.GetConfigurationValue(DeviceConfigData.ConfigurationType.LocalTestDownloadFirmwareServerURL));
                    LocalSettingManager.SetFwSignatureDownloadUrl(version.Value, configData.GetConfigurationValue(DeviceConfigData.ConfigurationType.LocalTestDownloadSignatureServerURL));
                }
                else
                {
                    LocalSettingManager.SetVersionUrl(version.Value, configData.GetConfigurationValue(DeviceConfigData.ConfigurationType.ProductVerServerURL));
                    LocalSettingManager.SetFwPackageDownloadUrl(version.Value, configData.GetConfigurationValue(DeviceConfigData.ConfigurationType.ProductDownloadFirmwareServerURL));
                    LocalSettingManager.SetFwSignatureDownloadUrl(version.Value, configData.GetConfigurationValue(DeviceConfigData.ConfigurationType.ProductDownloadSignatureServerURL));

                }

                // The cached-version and release-description file names are stored whatever URL
                // mode is chosen.
                LocalSettingManager.SetCachedVersionFile(version.Value, configData.GetConfigurationValue(DeviceConfigData.ConfigurationType.CachedVersionFile));
                LocalSettingManager.SetReleaseDescriptionFile(version.Value, configData.GetConfigurationValue(DeviceConfigData.ConfigurationType.ReleaseDescriptionFile));
            }
        }

        /// <summary>
        /// Matches FirmwareID without regard to case, exactly like GetConfigByModelName. Returns
        /// null when nothing matches.
        /// </summary>
        public static DeviceConfigData GetConfigByVersionType(string modelName)
        {
            return DeviceConfigDataList.FirstOrDefault(a => a.FirmwareID.Equals(modelName, StringComparison.CurrentCultureIgnoreCase));
        }

        public static DeviceConfigData GetConfigByModelId(string modelId)
        {
            return DeviceConfigDataList.FirstOrDefault(a => a.ModelId.Equals(modelId, StringComparison.CurrentCultureIgnoreCase));
        }

        public static DeviceConfigData GetConfigByModelName(string modelName)
        {
            return DeviceConfigDataList.FirstOrDefault(a => a.FirmwareID.Equals(modelName, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Finds the model ID recorded for the device ID by scanning the keys without regard to
        /// case, then resolves it through GetConfigByModelId. Returns null when the device ID is
        /// unmapped or the model has no configuration.
        /// </summary>
        public static DeviceConfigData GetConfigByDeviceID(string deviceID)
        {
            var infoDataList = DeviceIDModelIDMap.Where(a => a.Key.Equals(deviceID, StringComparison.CurrentCultureIgnoreCase)).ToList();
            if(infoDataList.Count > 0)
            {
                return GetConfigByModelId(infoDataList.First().Value);
            }
            return null;
        }

        /// <summary>
        /// Each subfolder of XMLResources is scanned. A file named after its folder (folder "X"
        /// gives "X.xml") becomes one DeviceConfigData. A file named AppConfig.xml initializes the
        /// menu data source, and other files are ignored. A folder with no matching file adds
        /// nothing.
        /// </summary>
        private static async Task<List<DeviceConfigData>> GetDataFromXmlFiles()
        {
            List<DeviceConfigData> deviceConfigDataList = new List<DeviceConfigData>();
            StorageFolder deviceConfigFolder = await Package.Current.InstalledLocation.GetFolderAsync("XMLResources");
            IReadOnlyList<StorageFolder> folderList = await deviceConfigFolder.GetFoldersAsync();
            foreach (StorageFolder item in folderList)
            {
                IReadOnlyList<StorageFile> itemContents = await item.GetFilesAsync();

                foreach (var itemChildFile in itemContents)
                {
                    if (itemChildFile.Name.Equals(item.Name + ".xml", StringComparison.CurrentCultureIgnoreCase))
                    {
                        var deviceConfigData = await XMLResourceHelper.FromXml<DeviceConfigData>(itemChildFile);
                        deviceConfigDataList.Add(deviceConfigData);
                    }
                    else if (itemChildFile.Name.Equals("AppConfig.xml", StringComparison.CurrentCultureIgnoreCase))
                    {
                        MenuItemsDataSource.InitializeData( await XMLResourceHelper.FromXml<AppConfigData>(itemChildFile));
                    }
                }
            }
            return deviceConfigDataList;
        }

        /// <summary>
        /// Being async void, this returns to the caller before func has necessarily run. func then
        /// runs on CurrentPage's UI dispatcher at Normal priority.
        /// </summary>
        public static async void RunDispatcher(Action func)
        {
            await CurrentPage.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                func();
            });
        }

        /// <summary>
        /// Clearing both makes the next CurrentDeviceConfig read resolve again once a new
        /// CurrentDevice is assigned.
        /// </summary>
        public static void InitializeCurrentDeviceConfig()
        {
            currentDeviceConfig = null;
            CurrentDevice = null;
        }

        /// <summary>
        /// Shared by IsWDADeviceFamily, UpdateModelID, GetLastestCheckDeviceID and
        /// GetConfigByLastestCheckModelId. It holds the most recently recorded model ID.
        /// </summary>
        public static string LastestCheckModelID;

        /// <summary>
        /// The model ID is recorded even when no configuration matches. The match is a
        /// case-sensitive substring test on ModelId.
        /// </summary>
        public static bool IsWDADeviceFamily(string modelID)
        {
            LastestCheckModelID = modelID;
            return DeviceConfigDataList.Count(a => a.ModelId.Contains(modelID)) > 0;
        }

        /// <summary>
        /// An existing mapping for the same device ID is overwritten.
        /// </summary>
        public static void UpdateModelID(string deviceID, string modelID)
        {
            DeviceIDModelIDMap[deviceID] = modelID;
            LastestCheckModelID = modelID;
        }

        /// <summary>
        /// A reverse lookup by exact model ID. If several device IDs map to that model, the first
        /// entry the dictionary enumerates is returned. Returns null when none match.
        /// </summary>
        public static string GetLastestCheckDeviceID()
        {
            var matchingEntries = DeviceIDModelIDMap.Where(a => a.Value == LastestCheckModelID).ToList();
            if (matchingEntries.Count > 0)
            {
                return matchingEntries.First().Key;
            }

            return null;
        }

        /// <summary>
        /// Uses exact, case-sensitive equality, unlike the case-insensitive GetConfigByModelId.
        /// </summary>
        public static DeviceConfigData GetConfigByLastestCheckModelId()
        {
            return DeviceConfigDataList.FirstOrDefault(a => a.ModelId == LastestCheckModelID);
        }

        public virtual string DeviceModelId
        {
            get
            {
                return CurrentDeviceConfig.ModelId;
            }
        }

        /// <summary>
        /// Read from the function-level configuration values rather than the ConfigurationType
        /// entries.
        /// </summary>
        public virtual string DeviceNameValidDeviceRegex
        {
            get
            {
                return CurrentDeviceConfig.GetFunctionConfigurationValue("DeviceNameValidDeviceRegex");
            }
        }

        public virtual string InputDeviceNameErrorMsg
        {
            get
            {
                return CurrentDeviceConfig.GetFunctionConfigurationValue("InputDeviceNameErrorMsg");
            }
        }

        /// <summary>
        /// Empty until DeviceType is set, so CheckDisplayFunction and CheckDisplayMenu return false
        /// before then.
        /// </summary>
        protected List<FunctionName> allEnableFunctionList = new List<FunctionName>();

        protected List<MenuItemType> allEnableMenuItemList = new List<MenuItemType>();

        /// <summary>
        /// Reports whether the menu item type was listed in the first MenuItems group of this
        /// instance's device configuration.
        /// </summary>
        public bool CheckDisplayMenu(MenuItemType itemType)
        {
            return allEnableMenuItemList.Contains(itemType);
        }

        /// <summary>
        /// check current device is suport specific function
        /// </summary>
        /// <param name="functionType"></param>
        /// <returns></returns>
        public bool CheckDisplayFunction(FunctionName functionType)
        {
            return allEnableFunctionList.Contains(functionType);
        }
    }
}
