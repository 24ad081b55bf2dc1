/*
 * Describes the app's XML configuration of menu entries and feature entries, where each feature
 * may be limited to named device families, and serves lookups from it. System.Xml.Serialization
 * reads the XML into AppConfigData. MenuItemsDataSource.InitializeData must then be called once to
 * copy the lists into static fields; every other lookup reads those fields, and they stay null
 * until then. Only the first MenuItems group, the first FunctionItems group and each feature's
 * first DeviceFamilys list are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.WirelessDisplay.SharedLibrary.Helpers;

namespace Microsoft.WirelessDisplay.SharedLibrary.Data
{
    public class AppConfigData
    {
        /// <summary>
        /// XmlElement on a list makes each repeated element a list entry directly, with no wrapping
        /// element around the list.
        /// </summary>
        [System.Xml.Serialization.XmlElement("MenuItems")]
        public List<MenuItems> MenuConfig = new List<MenuItems>();

        [System.Xml.Serialization.XmlElement("FunctionItems")]
        public List<FunctionItems> FunctionItems = new List<FunctionItems>();
    }

    public class MenuItems
    {
        [System.Xml.Serialization.XmlElement("MenuItem")]
        public List<MenuItem> Items = new List<MenuItem>();
    }

    public class FunctionItems
    {
        [System.Xml.Serialization.XmlElement("Function")]
        public List<FunctionItemData> Items = new List<FunctionItemData>();
    }

    public class DeviceFamilys
    {
        [System.Xml.Serialization.XmlElement("DeviceFamily")]
        public List<DeviceFamilyData> Items = new List<DeviceFamilyData>();
    }

    public class FunctionItemData
    {
        [System.Xml.Serialization.XmlAttribute("Name")]
        public string Name { get; set; }

        [System.Xml.Serialization.XmlElement("DeviceFamilys")]
        public List<DeviceFamilys> DeviceFamilys = new List<DeviceFamilys>();
    }

    public class DeviceFamilyData
    {
        [System.Xml.Serialization.XmlAttribute("Name")]
        public string Name { get; set; }
    }

    public class MenuItem
    {
        [System.Xml.Serialization.XmlAttribute("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Has no XML attribute; InitializeData sets it by parsing Name, replacing any value read
        /// from XML.
        /// </summary>
        public MenuItemType ID;

        [System.Xml.Serialization.XmlAttribute("ViewName")]
        public string ViewName { get; set; }

        [System.Xml.Serialization.XmlAttribute("DisplayOrder")]
        public int DisplayOrder { get; set; }

        [System.Xml.Serialization.XmlAttribute("OnlyEnableDeviceConnected")]
        public bool OnlyEnableDeviceConnected { get; set; }

        [System.Xml.Serialization.XmlAttribute("OnlyVisibleDeviceConnected")]
        public bool OnlyVisibleDeviceConnected { get; set; }

        [System.Xml.Serialization.XmlAttribute("Title")]
        public string Title { get; set; }

        [System.Xml.Serialization.XmlAttribute("DeviceDisconnectTitle")]
        public string DeviceDisconnectTitle { get; set; }

        [System.Xml.Serialization.XmlAttribute("PageTitle")]
        public string PageTitle { get; set; }

        [System.Xml.Serialization.XmlAttribute("IsPositionToBottom")]
        public bool IsPositionToBottom { get; set; }

        [System.Xml.Serialization.XmlAttribute("NotNavigation")]
        public bool NotNavigation { get; set; }

        [System.Xml.Serialization.XmlAttribute("IconType")]
        public string IconType { get; set; }

        [System.Xml.Serialization.XmlAttribute("IconData")]
        public string IconData { get; set; }
    }

    public class MenuItemsDataSource
    {
        private static List<MenuItem> items;
        private static List<FunctionItemData> functionItems;

        public static void InitializeData(
            AppConfigData data)
        {
            // Throws if the XML has no MenuItems group. Enum.Parse throws for any Name that is not
            // exactly a MenuItemType member name, because the parse is case-sensitive.
            items = data.MenuConfig.First().Items;
            foreach (var item in items)
                item.ID = (MenuItemType)Enum.Parse(typeof(MenuItemType), item.Name);
            // With no FunctionItems group, FirstOrDefault gives null and reading Items throws.
            functionItems = data.FunctionItems.FirstOrDefault().Items;
        }

        /// <summary>
        /// True only when the feature is listed and either has no device family list or its first
        /// list names the current device family, compared ignoring case in the current culture. An
        /// unlisted feature gives false.
        /// </summary>
        public static bool CheckDeviceFamilySupport(FunctionName name)
        {
            var deviceFamily = OperationSystemHelper.CurrentDeviceFamily;
            var function =
                functionItems.FirstOrDefault(a => a.Name.Equals(name.ToString(), StringComparison.CurrentCultureIgnoreCase));
            return function != null && (function.DeviceFamilys == null || function.DeviceFamilys.Count <= 0 ||
                                        function.DeviceFamilys.First()
                                            .Items.Count(
                                                (b) => b.Name.Equals(deviceFamily.ToString(),
                                                    StringComparison.CurrentCultureIgnoreCase)) > 0);
        }

        /// <summary>
        /// Returns the shared list itself, so changes made by a caller affect later lookups; null
        /// before InitializeData.
        /// </summary>
        public static IList<MenuItem> GetAllItems()
        {
            return items;
        }

        public static MenuItem GetItemById(MenuItemType id)
        {
            if (items == null)
                throw new Exception("MenuItem xml file can't initialize.");
            // First throws when no item has that ID.
            return items.First(a => a.ID == id);
        }
    }
}
