/*
 * Holds one device's latest heartbeat snapshot in public fields: identity, addresses, heartbeat
 * time and type, HDMI state, connection status and firmware.
 */
using System;

namespace Microsoft.WirelessDisplay.SharedLibrary.Helper
{
    public class DeviceHeartbeatData
    {
        public string ModelName;
        public string DongleName;
        public string IPAddress;
        public string BTMacAddress;
        public DateTime HeartbeatTime;
        public DeviceHeartbeatType HeartbeatType;
        public string LastestUDPHeartSourceString;
        public bool HDMIActiveStatus;
        /// <summary>
        /// Starts as Invalid until a status is assigned.
        /// </summary>
        public DeviceConnectionStatus DeviceStatus = DeviceConnectionStatus.Invalid;
        public string FirmwareVersion;
    }
}
