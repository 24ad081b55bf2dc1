/*
 * Checks the per-type device configuration XML under XMLResources against the lookup code that
 * reads it. Each test first runs LoadShippedConfigs, which installs the deserialized list in the
 * static ConfigurationInfoBase.DeviceConfigDataList, so that load must come before any lookup. The
 * first test ties each non-Null device type to one config, provider class and configuration class.
 * The second checks that every key read is filled and distinct across types, and that each URL is
 * on localhost. The third checks feature, menu, device-name and menu-item lookups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.WirelessDisplay.SharedLibrary.Common;
using Microsoft.WirelessDisplay.SharedLibrary.Data;
using Microsoft.WirelessDisplay.SharedLibrary.Models;
using Microsoft.WirelessDisplay.SharedLibrary.Models.Base;
using Xunit;

namespace Microsoft.WirelessDisplay.SharedLibrary.Tests
{
    /// <summary>
    /// The tests share static state (the config list, CurrentDevice and MenuItemsDataSource), so
    /// each one reloads the list instead of relying on the order tests run in.
    /// </summary>
    public class DeviceConfigDataTests
    {
        // Reads XMLResources/<F>/<F>.xml from the output folder, as ConfigurationInfoBase.Initialize
        // does from the install location, and makes the result the list the lookups search.
        private static List<DeviceConfigData> LoadShippedConfigs()
        {
            // AppContext.BaseDirectory is the test output folder; if XMLResources was not copied
            // there, Directory.GetDirectories throws and every test fails at load.
            var root = Path.Combine(AppContext.BaseDirectory, "XMLResources");
            var serializer = new XmlSerializer(typeof(DeviceConfigData));
            var configs = new List<DeviceConfigData>();
            // GetDirectories returns folders in no promised order, so the tests below search
            // configs by value or count them, and never pick one by position.
            foreach (var folder in Directory.GetDirectories(root))
            {
                // Only the file named after its folder is read, e.g. XMLResources/X/X.xml. A
                // folder such as App, whose file is AppConfig.xml, adds nothing unless it also
                // holds App.xml.
                var file = Path.Combine(folder, Path.GetFileName(folder) + ".xml");
                if (!File.Exists(file))
                {
                    continue;
                }

                // A malformed file makes Deserialize throw InvalidOperationException, which fails
                // the test instead of quietly dropping that type.
                using (var reader = XmlReader.Create(file))
                {
                    configs.Add((DeviceConfigData)serializer.Deserialize(reader));
                }
            }

            ConfigurationInfoBase.DeviceConfigDataList = configs;
            return configs;
        }

        [Fact]
        public void EachTypeHasAConfigThatNamesItsProvider()
        {
            var configs = LoadShippedConfigs();
            // The ordered key comparison below makes this map cover exactly the non-Null device
            // types, so adding a type without a row here fails the test.
            var classes = new Dictionary<string, (Type Provider, Type Configuration)>
            {
                { DeviceVersionManager.TypeValueWDA1, (typeof(DeviceProviderV1), typeof(ConfigurationInfoV1)) },
                { DeviceVersionManager.TypeValueWDA2, (typeof(DeviceProviderV2), typeof(ConfigurationInfoV2)) },
                { DeviceVersionManager.TypeValueWDA3, (typeof(DeviceProviderV3), typeof(ConfigurationInfoV3)) },
            };
            // The Null enum entry is left out, so the count check compares real types with config
            // files one to one.
            var types = DeviceVersionManager.AllDeviceVersion
                .Where(a => a.Key != DeviceVersionManager.DeviceTypeEnum.Null)
                .Select(a => a.Value)
                .ToList();

            Assert.Equal(types.OrderBy(a => a), classes.Keys.OrderBy(a => a));
            Assert.Equal(types.Count, configs.Count);
            foreach (var type in types)
            {
                // Initialize takes the first config whose FirmwareID contains the type string.
                Assert.NotNull(configs.FirstOrDefault(a => a.FirmwareID.Contains(type)));

                // Both lookups must return the one config whose FirmwareID equals the type. A
                // config whose FirmwareID merely contains the type string passes the check above
                // but fails here.
                var config = ConfigurationInfoBase.GetConfigByVersionType(type);
                Assert.Equal(type, config.FirmwareID);
                Assert.Same(config, ConfigurationInfoBase.GetConfigByModelName(type));

                // The factory must build the provider class mapped to this type and stamp it with
                // the same type string.
                var provider = DeviceProviderBase.CreateDeviceProviderByDeviceType(type);
                Assert.IsType(classes[type].Provider, provider);
                Assert.Equal(type, provider.DeviceType);

                // GetInstance prefixes the short class names with the Models namespace.
                Assert.Equal(classes[type].Provider.Name, config.DeviceProvider);
                // config.Configuration holds a short class name; adding the namespace of
                // DeviceProviderV1 rebuilds the full name, which only works while provider and
                // configuration classes share that namespace.
                Assert.Equal(classes[type].Configuration.FullName, typeof(DeviceProviderV1).Namespace + "." + config.Configuration);
            }
        }

        [Fact]
        public void EveryKeyReadIsPresentAndFileNamesAndSettingKeysDifferForEachType()
        {
            var configs = LoadShippedConfigs();

            // LocalCachedFirmwareSize is the one key that nothing reads.
            foreach (var key in Enum.GetValues<DeviceConfigData.ConfigurationType>().Where(k => k != DeviceConfigData.ConfigurationType.LocalCachedFirmwareSize))
            {
                var values = configs.Select(a => a.GetConfigurationValue(key)).ToList();
                Assert.All(values, v => Assert.False(string.IsNullOrWhiteSpace(v), key.ToString()));
                if (key.ToString().EndsWith("URL"))
                {
                    Assert.All(values, v => Assert.StartsWith("http://localhost/", v));
                }

                Assert.Equal(configs.Count, values.Distinct().Count());
            }

            // Whatever the names are, the firmware download must end in .sbin and its signature in
            // .sign for every type.
            Assert.All(configs, a => Assert.EndsWith(".sbin", a.GetConfigurationValue(DeviceConfigData.ConfigurationType.DownloadFirmwareFileName)));
            Assert.All(configs, a => Assert.EndsWith(".sign", a.GetConfigurationValue(DeviceConfigData.ConfigurationType.DownloadSignatureFileName)));
        }
    

        [Fact]
        public void FeatureMenuAndDeviceNameLookupsFollowTheTypesConfiguration()
        {
            LoadShippedConfigs();

            // GetInstance sets DeviceType on the new configuration, which reads that type's lists.
            var typeS = new ConfigurationInfoV1 { DeviceType = DeviceVersionManager.TypeValueWDA1 };
            // These answers come from each type's own XML lists: V1 shows name changing and the
            // Firmware menu but not wallpaper or Wi-Fi, while V3 below does show Wi-Fi. Editing a
            // file can flip these asserts.
            Assert.True(typeS.CheckDisplayFunction(FunctionName.ChangeDeviceName));
            Assert.False(typeS.CheckDisplayFunction(FunctionName.SetDisplayWallpaper));
            Assert.True(typeS.CheckDisplayMenu(MenuItemType.Firmware));
            Assert.False(typeS.CheckDisplayMenu(MenuItemType.WifiConnection));

            var gen3 = new ConfigurationInfoV3 { DeviceType = DeviceVersionManager.TypeValueWDA3 };
            Assert.True(gen3.CheckDisplayFunction(FunctionName.KeepAdapterUpToDate));
            Assert.False(gen3.CheckDisplayFunction(FunctionName.Advertisement));
            Assert.True(gen3.CheckDisplayMenu(MenuItemType.WifiConnection));

            var gen3Config = ConfigurationInfoBase.GetConfigByVersionType(DeviceVersionManager.TypeValueWDA3);
            // The string-based checks agree with the enum-based ones; V1 lacks WifiConnection both
            // ways.
            Assert.True(gen3Config.IsExistFuncionByName("hdcpsetting"));
            Assert.False(ConfigurationInfoBase.GetConfigByVersionType(DeviceVersionManager.TypeValueWDA1).IsExistMenuByName("WifiConnection"));

            // The name rule is read from the current device's configuration.
            ConfigurationInfoBase.InitializeCurrentDeviceConfig();
            ConfigurationInfoBase.CurrentDevice = gen3;
            // Setting CurrentDevice switches CurrentDeviceConfig to the very V3 object held in the
            // list, not a copy.
            Assert.Same(gen3Config, ConfigurationInfoBase.CurrentDeviceConfig);
            // The V3 rule accepts letters, a space and digits, rejects an empty name, and comes
            // with a non-empty error message to show.
            Assert.Matches(gen3.DeviceNameValidDeviceRegex, "Meeting Room 2");
            Assert.DoesNotMatch(gen3.DeviceNameValidDeviceRegex, string.Empty);
            Assert.False(string.IsNullOrEmpty(gen3.InputDeviceNameErrorMsg));
            ConfigurationInfoBase.InitializeCurrentDeviceConfig();

            // Initialize hands AppConfig.xml, found in a folder of XMLResources, to MenuItemsDataSource.
            using (var reader = XmlReader.Create(Path.Combine(AppContext.BaseDirectory, "XMLResources", "App", "AppConfig.xml")))
            {
                // MenuItemsDataSource is static and is filled here directly from AppConfig.xml,
                // bypassing LoadShippedConfigs.
                MenuItemsDataSource.InitializeData((AppConfigData)new XmlSerializer(typeof(AppConfigData)).Deserialize(reader));
            }

            // The menu item found by enum id carries the enum's own name as its Name.
            Assert.Equal("WifiConnection", MenuItemsDataSource.GetItemById(MenuItemType.WifiConnection).Name);
        }
    }
}
