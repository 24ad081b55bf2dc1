/*
 * Four settable strings describing one device: name, type, MAC address and new version, with no
 * behavior.
 */
namespace WDADesktopService.WDATasks
{
    public class PendingRebootDeviceInformation
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public string MacAddress { get; set; }

        public string NewVersion { get; set; }
    }
}
