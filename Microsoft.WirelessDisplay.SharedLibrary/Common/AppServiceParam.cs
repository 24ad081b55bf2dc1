/*
 * Key names and string values for app-service messages. UDPHeartAppServiceName holds the service
 * name; the other strings are message keys and values sent verbatim.
 */
namespace Microsoft.WirelessDisplay.SharedLibrary.Common
{
    public class AppServiceParam
    {
        public const string GetDeviceUDPData = "GetDeviceUDPData";
        public const string Status = "Status";
        public const string Command = "Command";
        public const string UDPHeartData = "UDPHeartData";
        public const string HeartbeatTime = "HeartbeatTime";
        public const string UDPHeartAppServiceName = "WirelessDisplay.UDPService";

        public const string CommandUnknown = "CommandUnknown";
        public const string CommandSucceed = "CommandSucceed";
    }
}
