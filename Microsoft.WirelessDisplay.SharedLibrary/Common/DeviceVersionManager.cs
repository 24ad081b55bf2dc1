/*
 * Names the adapter hardware types and maps each one to the type string used for it.
 */
using Microsoft.WirelessDisplay.SharedLibrary.Common;
using System.Collections.Generic;

namespace Microsoft.WirelessDisplay.SharedLibrary.Common
{
    public class DeviceVersionManager
    {
        /// <summary>
        /// The enum values run Null 0, WDA2 1, WDA3 2, WDA1 3, so the numbers do not follow the
        /// digits in the names.
        /// </summary>
        public enum DeviceTypeEnum
        {
            Null,
            WDA2, //Gen-1.5
            WDA3, //Gen-3
            WDA1  //type-s
        }
        
        public const string TypeDefaultValue = "Type_S";
        public const string TypeValueWDA1 = "Type_S";
        public const string TypeValueWDA2 = "Gen-1.5";
        public const string TypeValueWDA3 = "Gen-3";

        /// <summary>
        /// Null maps to TypeDefaultValue, which is the same string as WDA1, so looking up a type by
        /// its string cannot tell them apart.
        /// </summary>
        public static Dictionary<DeviceTypeEnum, string> AllDeviceVersion =
            new Dictionary<DeviceTypeEnum, string>
            {
                { DeviceTypeEnum.Null, TypeDefaultValue},
                { DeviceTypeEnum.WDA2, TypeValueWDA2},
                { DeviceTypeEnum.WDA3, TypeValueWDA3},
                { DeviceTypeEnum.WDA1, TypeValueWDA1},
            };
    }
}
