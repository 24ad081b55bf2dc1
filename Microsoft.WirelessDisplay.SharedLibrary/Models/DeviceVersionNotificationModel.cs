/*
 * Describes a version notice for one named device, whether it has a newer version, and an index.
 */
using System;

namespace Microsoft.WirelessDisplay.SharedLibrary.Models
{
    public class DeviceVersionNotificationModel
    {
        public string DeviceType { get; set; }

        public string Version { get; set; }

        public bool IsHaveNewVersion { get; set; }

        public string DeviceName { get; set; }

        public int Index { get; set; }

        /// <summary>
        /// Two notices are equal when DeviceName, DeviceType and Version match by ordinal string
        /// comparison. IsHaveNewVersion and Index are ignored, so notices that differ only in those
        /// fields collapse in sets.
        /// </summary>
        public override bool Equals(object obj)
        {
            var deviceNotification = obj as DeviceVersionNotificationModel;
            if (deviceNotification == null)
            {
                return false;
            }

            return deviceNotification.DeviceName == this.DeviceName && deviceNotification.DeviceType == this.DeviceType
                && deviceNotification.Version == this.Version;
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply-and-xor wrap on overflow instead of throwing. Null
            // fields contribute 0, so the hash agrees with Equals on the same three fields.
            unchecked
            {
                var hash = DeviceName?.GetHashCode() ?? 0;
                hash = (hash * 397) ^ (DeviceType?.GetHashCode() ?? 0);
                hash = (hash * 397) ^ (Version?.GetHashCode() ?? 0);
                return hash;
            }
        }
    }
}
