/*
 * Describes one device as read through XmlSerializer. Identity and flag values come from
 * attributes, and each nested section (functions, menu items, configuration, function
 * configuration, first-run pages) maps to its own list. The lookup methods search only the first
 * element of the list they use, so First throws InvalidOperationException when that section is
 * absent. Function and menu names are compared case-insensitively with the current culture.
 * Configuration keys are compared with ==, which is exact and case-sensitive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Microsoft.WirelessDisplay.SharedLibrary.Models
{
    public class DeviceConfigData
    {
        [XmlAttribute("DeviceID")]
        public string DeviceID { get; set; }

        [XmlAttribute("FirmwareID")]
        public string FirmwareID { get; set; }

        [XmlAttribute("ModelId")]
        public string ModelId { get; set; }

        [XmlAttribute("DeviceProvider")]
        public string DeviceProvider { get; set; }

        [XmlAttribute("Configuration")]
        public string Configuration { get; set; }

        [XmlAttribute("CertVerify")]
        public string CertVerify { get; set; }

        [XmlAttribute("IsHttpsSupported")]
        public bool IsHttpsSupported { get; set; }

        [XmlAttribute("TelemetryName")]
        public string TelemetryName { get; set; }

        [XmlAttribute("TestModeDevice")]
        public bool TestModeDevice { get; set; }

        [XmlElement("EnableFunctions")]
        public List<EnableFunctions> Functions = new List<EnableFunctions>();

        [XmlElement("EnableMenuItems")]
        public List<EnableMenuItems> MenuItems = new List<EnableMenuItems>();

        [XmlElement("ConfigurationInfos")]
        public List<ConfigurationInfos> ConfigurationInfoData = new List<ConfigurationInfos>();

        [XmlElement("FunctionConfiguration")]
        public List<FunctionConfiguration> FunctionConfigurationData = new List<FunctionConfiguration>();

        [XmlElement("FirstRunExperience")]
        public List<FirstRunExperience> FirstRunExperienceData = new List<FirstRunExperience>();

        public bool IsExistFuncionByName(string functionName)
        {
            // A Function whose Name is null throws NullReferenceException here, because Equals is
            // called on the element's name.
            return Functions.First().FunctionItems.Count(a => a.Name.Equals(functionName, StringComparison.CurrentCultureIgnoreCase)) > 0;
        }

        public Function GetFuncionByName(string functionName)
        {
            // Returns null when no function matches, where IsExistFuncionByName returns false for
            // the same case.
            return Functions.First().FunctionItems.FirstOrDefault(a => a.Name.Equals(functionName, StringComparison.CurrentCultureIgnoreCase));
        }

        public bool IsExistMenuByName(string menuName)
        {
            return MenuItems.First().MenuItems.Count(a => a.Name.Equals(menuName, StringComparison.CurrentCultureIgnoreCase)) > 0;
        }

        public bool IsSupportSignature()
        {
            // A missing DownloadSignatureFileName key yields string.Empty from
            // GetConfigurationValue, so absence and an empty value both give false.
            return !string.IsNullOrEmpty(GetConfigurationValue(ConfigurationType.DownloadSignatureFileName));
        }

        /// <summary>
        /// GetConfigurationValue matches these members by their ToString text, so renaming a member
        /// changes which XML key it reads.
        /// </summary>
        public enum ConfigurationType
        {
            SelfHostVerServerURL,
            SelfHostDownloadFirmwareServerURL,
            SelfHostDownloadSignatureServerURL,
            LocalTestVerServerURL,
            LocalTestDownloadFirmwareServerURL,
            LocalTestDownloadSignatureServerURL,
            ProductVerServerURL,
            ProductDownloadFirmwareServerURL,
            ProductDownloadSignatureServerURL,
            CachedVersionFile,
            ReleaseDescriptionFile,
            IsFirmwareDownloadingSettingKey,
            TotalFirmwareFileSizeSettingKey,
            LocalCachedFirmwareVersion,
            DownloadFirmwareFileName,
            DownloadSignatureFileName,
            LocalCachedFirmwareSize
        }

        public Configuration FindConfigurationByKey(string key)
        {
            return ConfigurationInfoData.First().Infos.FirstOrDefault(a => a.Key == key);
        }

        public string GetConfigurationValue(ConfigurationType key)
        {
            // Example: ConfigurationType.CachedVersionFile looks for an entry with Key
            // "CachedVersionFile". When none exists, the method returns string.Empty rather than
            // null.
            var d = ConfigurationInfoData.First().Infos.FirstOrDefault(a => a.Key == key.ToString());
            if (d != null)
            {
                return d.Value;
            }
            return string.Empty;
        }

        public string GetFunctionConfigurationValue(string key)
        {
            var data = FunctionConfigurationData.First().Infos.FirstOrDefault(a => a.Key == key);
            if (data != null)
            {
                return data.Value;
            }
            else
            {
                // A missing key throws ArgumentNullException with the key as its parameter name.
                // Callers that can accept absence should use FindFunctionConfigurationByKey, which
                // returns null.
                throw new ArgumentNullException(key);
            }
        }

        public Configuration FindFunctionConfigurationByKey(string key)
        {
            return FunctionConfigurationData.First().Infos.FirstOrDefault(a => a.Key == key);
        }

    }
}
