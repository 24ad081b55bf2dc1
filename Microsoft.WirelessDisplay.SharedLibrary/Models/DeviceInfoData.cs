/*
 * Holds one device's identity, version and status flags. Equality identifies a device by MAC
 * address, or by name and type when the compared object's MAC is blank.
 */
namespace Microsoft.WirelessDisplay.SharedLibrary.Models
{
    /// <summary>
    /// Device information
    /// </summary>
    public class DeviceInfoData
    {
        public string DeviceType { get; set; }
        public string Version { get; set; }
        public string MACAddress { get; set; }
        public bool IsHaveNewVersion { get; set; }
        public string DeviceName { get; set; }
        public bool IsConnected { get; set; }
        public bool IsNeedUpdateDevice { get; set; }

        public int Index { get; set; }

        /// <summary>
        /// Overrided function
        /// </summary>
        /// <param name="obj">object to compare to</param>
        /// <returns>true if yes</returns>
        public override bool Equals(object obj)
        {
            var otherObj = obj as DeviceInfoData;
            if (null == otherObj)
            {
                return false;
            }
            // Only the argument's MAC is tested for being null, empty or whitespace. In that case,
            // two entries with the same name and type are equal whatever this object's MAC is.
            if (string.IsNullOrWhiteSpace(otherObj.MACAddress))
            {
                return otherObj.DeviceName == DeviceName && otherObj.DeviceType == DeviceType;
            }

            return otherObj.MACAddress == MACAddress;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
