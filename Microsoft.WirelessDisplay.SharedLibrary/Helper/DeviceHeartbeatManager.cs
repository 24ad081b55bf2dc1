/*
 * Tracks whether a wireless display device is reachable by merging two heartbeat sources: UDP
 * heartbeat data fetched through an app service connection, and Bluetooth beacon readings kept in
 * local settings. DesktopBridgeBeginWatch starts endless background loops: one polls the UDP
 * service, one checks for UDP timeout, and, if asked, one refreshes beacon state and checks for
 * beacon timeout. All state is static and shared by these loops, and one DeviceHeartbeatData
 * instance is changed in place and handed to HeartbeatChangingEvent subscribers on each reported
 * change. Fresh UDP heartbeats and strong beacons reset the timeout timers under lockData, and a
 * timer left unreset past its limit moves the device to OutOfRange. DesktopBridgeBeginWatch must
 * run before the other methods, because they dereference deviceHeartbeatData.
 */
using Microsoft.WirelessDisplay.SharedLibrary.Common;
using Microsoft.WirelessDisplay.SharedLibrary.Logging;
using Microsoft.WirelessDisplay.SharedLibrary.Models.Base;
using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;
using Windows.UI.ViewManagement;

namespace Microsoft.WirelessDisplay.SharedLibrary.Helper
{
    public class DeviceHeartbeatManager
    {
        // refresh device status frequency
        public static int MinUDPIntervalSecond = 2;    //default is every 2 second
        /// <summary>
        /// Delay between passes of the UDP timeout loop and of the beacon loop.
        /// </summary>
        public static int TaskTimerIntervalSecond = 1; //auto fresh device status interval second
        /// <summary>
        /// Guards the resets and checks of the UDP and beacon timeout timers, which run on
        /// different loops.
        /// </summary>
        private static object lockData = new object();
        /// <summary>
        /// Time of the last UDP refresh of device details; UDPHeartbeatReady skips the refresh
        /// until MinUDPIntervalSecond has passed since it.
        /// </summary>
        private static DateTime udpTimer;
        /// <summary>
        /// Reset by each accepted UDP heartbeat or strong beacon; CheckTimeout reports OutOfRange
        /// once it is older than UDPTimeoutSecond.
        /// </summary>
        private static DateTime timeoutUDPTimer;
        private static DateTime timeoutBeaconTimer;
        /// <summary>
        /// The same object is mutated and passed to every HeartbeatChangingEvent call, so
        /// subscribers that keep it will see later changes.
        /// </summary>
        private static DeviceHeartbeatData deviceHeartbeatData;
        /// <summary>
        /// Timestamp of the last reported beacon; a beacon with the same timestamp is not treated
        /// as new.
        /// </summary>
        private static DateTime previousBeaconDataDate;
        /// <summary>
        /// Throttle mark for IsSendHeartbeat, shared by the beacon and UDP paths.
        /// </summary>
        private static DateTime lastestBeaconWatchDate;
        private static int beaconWatchIntervalSeconds;
        private static int udpWatchIntervalSeconds;

        /// <summary>
        /// Opened lazily on the next poll whenever it is null; it is set back to null on a failed
        /// open, a close or the periodic clear.
        /// </summary>
        private static AppServiceConnection inventoryService;
        public delegate void HeartbeatChangingHandler(DeviceHeartbeatData data);
        public static event HeartbeatChangingHandler HeartbeatChangingEvent;
        public delegate void UDPConnectionCreateHandler(AppServiceConnection conn);
        /// <summary>
        /// Raised with each new connection before OpenAsync is called on it.
        /// </summary>
        public static event UDPConnectionCreateHandler UDPConnectionCreateEvent;
        /// <summary>
        /// HeartbeatTime of the last accepted UDP payload; while it is still 0, a response without
        /// a parseable HeartbeatTime also reads as 0 and is skipped.
        /// </summary>
        private static long previousUdpDate;
        /// <summary>
        /// Accumulated seconds since the last forced close; with a 5-second UDP interval it reaches
        /// 125 on the 25th pass, which exceeds 120, so the connection is closed and reopened on the
        /// next poll.
        /// </summary>
        private static int appServiceAutoClearCount = 0;

        /// <summary>
        /// Initialize binder device connection status
        /// </summary>
        /// <param name="watchBTBeacon">Whether the Bluetooth beacon data is watched as well</param>
        /// <param name="beaconIntervalSeconds">Minimum seconds between repeated heartbeat notifications</param>
        /// <param name="udpIntervalSeconds">Seconds between UDP heartbeat requests</param>
        public static async void DesktopBridgeBeginWatch(bool watchBTBeacon, int beaconIntervalSeconds = 5, int udpIntervalSeconds = 5)
        {
            // Each call resets the throttles and replaces the shared data object before any loop
            // starts.
            lastestBeaconWatchDate = DateTime.Now;
            beaconWatchIntervalSeconds = beaconIntervalSeconds;
            udpWatchIntervalSeconds = udpIntervalSeconds;

            udpTimer = DateTime.Now;
            deviceHeartbeatData = new DeviceHeartbeatData();

            // Configuration is awaited before any loop starts.
            await ConfigurationInfoBase.Initialize();

            // The Task wraps an async lambda, so it counts as finished at the first await while
            // the loop keeps running; nothing observes its exceptions.
            Task t = new Task(async () =>
            {
                while (true)
                {
                    // Polling is skipped when no projection display is available, but the clear
                    // counter below still advances.
                    if(ProjectionManager.ProjectionDisplayAvailable)
                    {
                        await CallUDPAppService();
                    }

                    appServiceAutoClearCount += udpWatchIntervalSeconds;
                    if(appServiceAutoClearCount > 120)
                    {
                        // Passes nulls because the close handler ignores both arguments.
                        CloseUDPAppServiceConnection(null,null);
                        appServiceAutoClearCount = 0;
                    }

                    await Task.Delay(udpWatchIntervalSeconds * 1000);
                }
            });
            t.Start();
            // Starting the timer now means a UDP timeout can be reported only after
            // UDPTimeoutSecond without a heartbeat.
            timeoutUDPTimer = DateTime.Now;
            Task t1 = new Task(async () =>
            {
                while (true)
                {
                    CheckTimeout(ref timeoutUDPTimer, DeviceUDPHeartbeatManager.UDPTimeoutSecond, DeviceHeartbeatType.UDP);
                    await Task.Delay(TaskTimerIntervalSecond * 1000);
                }
            });
            t1.Start();

            if (watchBTBeacon)
            {
                Task taskBluetoothBeacon = new Task(async () =>
                {
                    while (true)
                    {
                        // The return value is seconds since the last beacon, or 0 while a UDP
                        // connection is fresh; turning it back into a past time lets CheckTimeout
                        // compare it to BeaconOutOfRangeTimeoutSecond. Because lastestDate is a
                        // new local on each pass, the reset inside CheckTimeout does not carry
                        // over.
                        var timeSecond = UpdateBTBeaconData();
                        DateTime lastestDate = DateTime.Now.AddSeconds(-1 * timeSecond);
                        CheckTimeout(ref lastestDate, Constants.BeaconOutOfRangeTimeoutSecond, DeviceHeartbeatType.BTBeacon);
                        await Task.Delay(TaskTimerIntervalSecond * 1000);
                    }
                });
                taskBluetoothBeacon.Start();
            }
        }
        private static async Task CallUDPAppService()
        {
            // The connection is created only when none exists, so one connection is reused across
            // polls.
            if (inventoryService == null)
            {
                inventoryService = new AppServiceConnection();
                inventoryService.AppServiceName = "WirelessDisplay.UDPService";
                inventoryService.PackageFamilyName = Package.Current.Id.FamilyName;
                UDPConnectionCreateEvent?.Invoke(inventoryService);
                // Send a initialize request 
                var status = await inventoryService.OpenAsync();
                if (status == AppServiceConnectionStatus.Success)
                {
                    ModernLogging.Debug("Connection is open");
                }
                else if (status == AppServiceConnectionStatus.AppNotInstalled)
                {
                    ModernLogging.Debug("The app AppServicesProvider is not installed. Deploy AppServicesProvider to this device and try again.");
                }
                else if (status == AppServiceConnectionStatus.AppUnavailable)
                {
                    ModernLogging.Debug("The app AppServicesProvider is not available. This could be because it is currently being updated or was installed to a removable device that is no longer available.");
                }
                else if (status == AppServiceConnectionStatus.AppServiceUnavailable)
                {
                    ModernLogging.Debug(string.Format("The app AppServicesProvider is installed but it does not provide the app service {0}.", inventoryService.AppServiceName));
                }
                else
                {
                    ModernLogging.Debug("An unkown error occurred while we were trying to open an AppServiceConnection.");
                }

                // A failed open is disposed and cleared, so the next poll tries again from
                // scratch.
                if (status != AppServiceConnectionStatus.Success)
                {
                    inventoryService.Dispose();
                    inventoryService = null;
                }
            }

            // Does nothing when the open failed, because GetUdpData checks for null.
            await GetUdpData();
        }
        private static async Task GetUdpData()
        {
            if (inventoryService != null)
            {
                var message = new ValueSet();
                message.Add("Command", "GetDeviceUDPData");
                AppServiceResponse response;
                // Any send failure drops this poll silently; the timeout loop still demotes the
                // device if no heartbeat comes.
                try
                {
                    response = await inventoryService.SendMessageAsync(message);
                }
                catch (Exception)
                {
                    return;
                }
                
                if (response.Status == AppServiceResponseStatus.Success)
                {
                    if (response.Message["Status"] as string == "CommandSucceed")
                    {
                        string udpData = response.Message["UDPHeartData"] as string;
                        long heartTime = 0;
                        if(response.Message.ContainsKey("HeartbeatTime"))
                        {
                            try
                            {
                                // TryParse leaves heartTime at 0 when the value cannot be parsed.
                                long.TryParse(response.Message["HeartbeatTime"].ToString(), out heartTime);
                            }
                            catch (Exception)
                            {
                            }
                        }

                        // Skips a payload whose timestamp matches the last accepted one, so a
                        // repeated reply does not reset the timeout timers.
                        if(previousUdpDate != heartTime)
                        {
                            DeviceHeartbeatData heartbeatData;
                            if (!string.IsNullOrWhiteSpace(udpData) && DeviceUDPHeartbeatManager.UpdateHeartbeat(udpData, out heartbeatData))
                            {
                                // Recorded only when the payload parses, so a bad payload with a
                                // new time is retried on the next poll.
                                previousUdpDate = heartTime;
                                UDPHeartbeatReady(heartbeatData);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Its signature fits the ServiceClosed event, and it is also called directly with nulls
        /// for the periodic clear.
        /// </summary>
        public static void CloseUDPAppServiceConnection(AppServiceConnection sender, AppServiceClosedEventArgs args)
        {
            ModernLogging.Debug("Connection_ServiceClosed");
            if (inventoryService != null)
            {
                inventoryService.Dispose();
                inventoryService = null;
            }
        }
        /// <summary>
        /// Updates the device status from the latest Bluetooth beacon data
        /// </summary>
        /// <returns>Seconds since the latest beacon heartbeat</returns>
        public static double UpdateBTBeaconData()
        {
            var macAddress = LocalSettingManager.LastestBTMacAddress;
            var timeData = LocalSettingManager.LastestBtBeaconHeartbeatDate.LocalDateTime;
            double timeSeconds = (DateTime.Now - timeData).TotalSeconds;
            var signal = LocalSettingManager.LastestBtBeaconSignalDB;

            // While UDP reports Connected and its last heartbeat is within UDPTimeoutSecond,
            // beacon data is ignored, so a beacon cannot downgrade an active UDP connection.
            if (deviceHeartbeatData.HeartbeatType == DeviceHeartbeatType.UDP && deviceHeartbeatData.DeviceStatus == DeviceConnectionStatus.Connected)
            {
                if ((DateTime.Now - deviceHeartbeatData.HeartbeatTime).TotalSeconds < DeviceUDPHeartbeatManager.UDPTimeoutSecond)
                {
                    return 0;
                }
            }

            // Only a new and recent beacon is processed; any other beacon returns early.
            if (previousBeaconDataDate != timeData && timeSeconds < Constants.BeaconOutOfRangeTimeoutSecond)
            {
                // A strong signal resets both timers. A signal between BeaconOutOfRangeDB and
                // BeaconInRangeDB resets nothing but still goes on to the report below.
                if (signal > Constants.BeaconInRangeDB)
                {
                    lock (lockData)
                    {
                        timeoutUDPTimer = DateTime.Now;
                        timeoutBeaconTimer = DateTime.Now;
                    }
                }
                else if (signal < Constants.BeaconOutOfRangeDB)
                {
                    return 21;
                }
            }
            else
            {
                return 21;
            }

            bool hdmiActiveStatus = LocalSettingManager.LastestHDMIActiveStatus;
            // Reports when the device is not yet ReadyToConnect, when the HDMI flag changed, or
            // when the throttle interval has passed; IsSendHeartbeat is evaluated only if the
            // first two are false.
            if (deviceHeartbeatData.DeviceStatus != DeviceConnectionStatus.ReadyToConnect ||
                deviceHeartbeatData.HDMIActiveStatus != hdmiActiveStatus || IsSendHeartbeat())
            {
                // Moved forward only when reporting, so a processed but unreported beacon is still
                // seen as new next pass.
                previousBeaconDataDate = timeData;
                deviceHeartbeatData.BTMacAddress = macAddress;
                deviceHeartbeatData.HeartbeatTime = DateTime.Now;
                deviceHeartbeatData.DeviceStatus = DeviceConnectionStatus.ReadyToConnect;
                // UDP-only details are cleared because the beacon provides none of them.
                deviceHeartbeatData.DongleName = string.Empty;
                deviceHeartbeatData.FirmwareVersion = string.Empty;
                deviceHeartbeatData.IPAddress = string.Empty;
                deviceHeartbeatData.HeartbeatType = DeviceHeartbeatType.BTBeacon;
                deviceHeartbeatData.ModelName = string.Empty;
                deviceHeartbeatData.HDMIActiveStatus = hdmiActiveStatus;
                ModernLogging.Debug(string.Format("checkType:BTBeacon DeviceState: {0} HDMIActiveStatus:{1}",
                    deviceHeartbeatData.DeviceStatus, deviceHeartbeatData.HDMIActiveStatus));
                HeartbeatChangingEvent?.Invoke(deviceHeartbeatData);
            }

            return timeSeconds;
        }
        /// <summary>
        /// Returns true at most once per beaconWatchIntervalSeconds and restarts the interval when
        /// it does; with 5 seconds, calls at 3 and 6 seconds after the mark return false and then
        /// true.
        /// </summary>
        private static bool IsSendHeartbeat()
        {
            bool isSend = false;
            if ((DateTime.Now - lastestBeaconWatchDate).TotalSeconds > beaconWatchIntervalSeconds)
            {
                isSend = true;
                lastestBeaconWatchDate = DateTime.Now;
            }
            return isSend;
        }
        /// <summary>
        /// Takes the timer by ref so that a timeout resets it, and the next report comes only after
        /// another full interval.
        /// </summary>
        private static void CheckTimeout(ref DateTime timeoutTimer, double timeoutSecond, DeviceHeartbeatType checkType)
        {
            lock (lockData)
            {
                if ((DateTime.Now - timeoutTimer).TotalSeconds < timeoutSecond)
                {
                    return;
                }
                timeoutTimer = DateTime.Now;
            }

            // A UDP timeout demotes only a Connected device.
            if (checkType == DeviceHeartbeatType.UDP && deviceHeartbeatData.DeviceStatus == DeviceConnectionStatus.Connected)
            {
                deviceHeartbeatData.HeartbeatType = checkType;
                deviceHeartbeatData.HDMIActiveStatus = false;
                deviceHeartbeatData.DeviceStatus = DeviceConnectionStatus.OutOfRange;
                HeartbeatChangingEvent?.Invoke(deviceHeartbeatData);
                ModernLogging.Debug(string.Format("checkType:{0} DeviceState: {1}", checkType, deviceHeartbeatData.DeviceStatus));
            }
            else if (checkType == DeviceHeartbeatType.BTBeacon && deviceHeartbeatData.DeviceStatus == DeviceConnectionStatus.ReadyToConnect)
            {
                if ((DateTime.Now - timeoutBeaconTimer).TotalSeconds > Constants.BeaconOutOfRangeTimeoutSecond)
                {
                    deviceHeartbeatData.HeartbeatType = checkType;
                    deviceHeartbeatData.HDMIActiveStatus = false;
                    deviceHeartbeatData.DeviceStatus = DeviceConnectionStatus.OutOfRange;
                    ModernLogging.Debug(string.Format("checkType:{0} DeviceState: {1}", checkType, deviceHeartbeatData.DeviceStatus));
                    HeartbeatChangingEvent?.Invoke(deviceHeartbeatData);
                }
            }
        }
        /// <summary>
        /// async void, so exceptions that are not caught here do not reach the caller in
        /// GetUdpData.
        /// </summary>
        private static async void UDPHeartbeatReady(DeviceHeartbeatData udpData)
        {
            // Timers are reset on every accepted heartbeat, even when the refresh below is
            // throttled.
            lock (lockData)
            {
                timeoutUDPTimer = DateTime.Now;
                timeoutBeaconTimer = DateTime.Now;
            }

            LocalSettingManager.LastestUDPHeartbeatDate = DateTimeOffset.UtcNow;

            // With MinUDPIntervalSecond at 2, heartbeats less than 2 seconds after the last
            // refresh only reset the timers.
            if (udpTimer.AddSeconds(MinUDPIntervalSecond) < DateTime.Now)
            {
                var deviceData = DeviceUDPHeartbeatManager.GetUDPHeartbeatData(false);
                var modelName = deviceData.ModelName;
                var device = DeviceProviderBase.CreateDeviceProviderByModelName(modelName);
                // The provider's endpoint is built from the IP address in the incoming heartbeat.
                device.IPAddress = "https://" + udpData.IPAddress + "/cgi-bin/msupload.sh";
                string macAddress = deviceHeartbeatData.BTMacAddress;
                // A MAC lookup is tried only when the IP address or dongle name differs from the
                // stored values; otherwise the stored MAC is kept, and a failed lookup also keeps
                // it.
                if (deviceHeartbeatData.IPAddress != deviceData.IPAddress || deviceHeartbeatData.DongleName != deviceData.DongleName)
                {
                    var val = device as ISupportRetrieveMacAddress;
                    if (val != null)
                    {
                        try
                        {
                            // While this awaits, the other loops can read and change
                            // deviceHeartbeatData.
                            macAddress = await val.GetRetrieveMACAddress();
                        }
                        catch (Exception ex)
                        {
                            ModernLogging.Debug("UDPHeartbeatReady error:" + ex.Message);
                        }
                    }
                }

                deviceHeartbeatData.BTMacAddress = macAddress;
                deviceHeartbeatData.HeartbeatTime = DateTime.Now;
                deviceHeartbeatData.DongleName = deviceData.DongleName;
                deviceHeartbeatData.FirmwareVersion = deviceData.FirmwareVersion;
                deviceHeartbeatData.IPAddress = deviceData.IPAddress;
                deviceHeartbeatData.HeartbeatType = DeviceHeartbeatType.UDP;
                deviceHeartbeatData.ModelName = modelName;
                deviceHeartbeatData.HDMIActiveStatus = true;
                udpTimer = DateTime.Now;

                // HeartbeatType was just set to UDP, so this amounts to: if already Connected,
                // notify only when the shared throttle allows.
                if (deviceHeartbeatData.HeartbeatType == DeviceHeartbeatType.UDP && deviceHeartbeatData.DeviceStatus == DeviceConnectionStatus.Connected)
                {
                    if (!IsSendHeartbeat())
                    {
                        return;
                    }
                }

                deviceHeartbeatData.DeviceStatus = DeviceConnectionStatus.Connected;
                ModernLogging.Debug(string.Format("checkType:UDP DeviceState: {0}", deviceHeartbeatData.DeviceStatus));
                HeartbeatChangingEvent?.Invoke(deviceHeartbeatData);
            }
        }
    }
}
