using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Windows.Data.Json;
using Microsoft.WirelessDisplay.SharedLibrary.Common;
using Microsoft.WirelessDisplay.SharedLibrary.Logging;
using System.Net.Sockets;
using System.Net;

namespace Microsoft.WirelessDisplay.SharedLibrary.Helper
{
    public class DeviceUDPHeartbeatManager
    {
        private static readonly object dataLock = new object();
        private static UdpClient listener = null;
        private static object udpListenerLock = new object();
        public const int UDPTimeoutSecond = 10;//10s
        public const int UWPAppUIUDPTimeoutSecond = 60;//60s
        public enum SourceType
        {
            UWPApp,
            DesktopBridge,
            AppService
        }
        public delegate void UDPCacheDataTimeoutHandler(DeviceConnectionStatus state);
        public static event UDPCacheDataTimeoutHandler UDPCacheDateTimeoutChanged;
        private static bool isCancelUDPListener;

        public static void CancelUDPListener()
        {
            isCancelUDPListener = true;
            lock (udpListenerLock)
            {
                listener?.Close();
                listener?.Dispose();
                listener = null;
            }
        }

        public static DeviceHeartbeatData LatestUDPHeartData = null;
        public static async Task StartUDPListener(Action<string> finishAction, bool onlyOneTime, SourceType sourceApp)
        {
            DeviceHeartbeatData udpCacheData = null;

            //Just for UWPApp
            if (sourceApp == SourceType.UWPApp)
            {
                udpCacheData = GetUDPCacheData();
                if (udpCacheData != null)
                {
                    finishAction?.Invoke(udpCacheData.IPAddress);
                    return;
                }
            }


            lock (udpListenerLock)
            {
                //cancel udp listener if still exist
                if (listener != null)
                {
                    return;
                }
            }

            IPEndPoint groupEP = null;
            var connectionUDPError = false;
            var listenerCreateFailed = false;
            while (true)
            {
                try
                {
                    lock (udpListenerLock)
                    {

                        listener = new UdpClient(Constants.DeviceDetectUDPPort);
                        isCancelUDPListener = false;
                    }
                    groupEP = new IPEndPoint(IPAddress.Any, Constants.DeviceDetectUDPPort);
                    ModernLogging.Debug($"StartUDPListener create succeed mode sourceApp:{sourceApp.ToString()}");
                    break;
                }
                catch (System.Exception ex)
                {
                    ModernLogging.Debug($"StartUDPListener create failed:{ex.Message}");
                    if (sourceApp != SourceType.DesktopBridge)
                    {
                        listenerCreateFailed = true;
                        break;
                    }
                    await Task.Delay(1000);
                }
            }
            //Port is held by the desktop bridge: wait for its cached data
            if (listenerCreateFailed)
            {
                await Task.Delay(5000);
                udpCacheData = GetUDPCacheData();
                if (udpCacheData != null)
                {
                    finishAction?.Invoke(udpCacheData.IPAddress);
                    connectionUDPError = false;
                }
                else
                {

                    connectionUDPError = true;
                }

            }

            //Start to run udp listener until found one udp data; with no listener of its own there is nothing to run
            if (onlyOneTime || listenerCreateFailed)
            {
                if (connectionUDPError || udpCacheData != null)
                {
                    if (listener != null)
                    {
                        lock (udpListenerLock)
                        {

                            listener?.Close();
                            listener?.Dispose();
                            listener = null;
                            GC.Collect();
                        }
                    }
                    return;
                }
            }



            //Clear cach status
            DeviceHeartbeatData udpData;
            UpdateHeartbeat(null, out udpData);

            IAsyncResult pendingReceive = null;
            try
            {
                while (true && !isCancelUDPListener)
                {
                    byte[] received_byte_array = null;
                    if (sourceApp == SourceType.UWPApp)
                    {
                        try
                        {
                            // A receive that timed out stays pending and is waited on again, so its datagram is not lost
                            var result = pendingReceive = pendingReceive ?? listener.BeginReceive(null, null);
                            result.AsyncWaitHandle.WaitOne(DeviceUDPHeartbeatManager.UDPTimeoutSecond * 1000);
                            if (result.IsCompleted)
                            {
                                pendingReceive = null;
                                received_byte_array = listener.EndReceive(result, ref groupEP);
                            }
                        }
                        catch (Exception ex)
                        {

                            // the exception will be thrown when you close your socket connection (in main thread)
                        }
                    }
                    else
                    {
                        if (!isCancelUDPListener)
                        {
                            try
                            {
                                received_byte_array = listener?.Receive(ref groupEP);

                            }
                            catch (Exception ex)
                            {
                            }
                            if (isCancelUDPListener)
                            {
                                break;
                            }
                        }
                    }
                    if (received_byte_array != null)
                    {
                        DeviceHeartbeatData udpData1;
                        if (UpdateHeartbeat(Encoding.UTF8.GetString(received_byte_array, 0, received_byte_array.Length), out udpData1) && udpData1 != null)
                        {
                            //IP address update after update state
                            LocalSettingManager.LastestUDPIPAddress = udpData1.IPAddress;
                            LocalSettingManager.LastestUDPDongleName = udpData1.DongleName;
                            LocalSettingManager.LastestUDPModelName = udpData1.ModelName;
                            LocalSettingManager.LastestUDPFirmwareVersion = udpData1.FirmwareVersion;
                            LocalSettingManager.LastestUDPHeartbeatDate = DateTimeOffset.UtcNow;

                            finishAction?.Invoke(udpData1.IPAddress);
                            if (!onlyOneTime)
                            {
                                continue;
                            }
                            break;
                        }
                    }
                    else
                    {
                        if (onlyOneTime)
                        {
                            break;
                        }

                    }
                }
            }
            catch (SocketException e)
            {
                Console.WriteLine(e);
            }
            finally
            {

                lock (udpListenerLock)
                {
                    listener?.Close();
                    listener?.Dispose();
                    listener = null;
                    GC.Collect();
                }

            }
        }
        static DeviceConnectionStatus latestUDPCacheStatus = DeviceConnectionStatus.Invalid;
        public static void BeginWatchUDPCacheDataChange(int intervalSecond = 5)
        {
            Task.Run(async () =>
            {

                while (true)
                {
                    var cacheData = GetUDPCacheData();
                    DeviceConnectionStatus currentCacheStatus = DeviceConnectionStatus.Invalid;
                    if (cacheData == null || (DateTime.Now - cacheData.HeartbeatTime).TotalSeconds > DeviceUDPHeartbeatManager.UDPTimeoutSecond)
                    {
                        currentCacheStatus = DeviceConnectionStatus.OutOfRange;
                    }
                    else
                    if ((DateTime.Now - cacheData.HeartbeatTime).TotalSeconds <= DeviceUDPHeartbeatManager.UDPTimeoutSecond)
                    {
                        currentCacheStatus = DeviceConnectionStatus.Connected;
                    }
                    if (latestUDPCacheStatus != currentCacheStatus)
                    {
                        UDPCacheDateTimeoutChanged?.Invoke(currentCacheStatus);
                        latestUDPCacheStatus = currentCacheStatus;
                    }
                    await Task.Delay(intervalSecond * 1000);
                }
            });
        }
        public static DeviceHeartbeatData GetUDPCacheData()
        {
            try
            {
                var ip = LocalSettingManager.LastestUDPIPAddress;
                if ((DateTime.Now - LocalSettingManager.LastestUDPHeartbeatDate.LocalDateTime).TotalSeconds < UWPAppUIUDPTimeoutSecond && !string.IsNullOrWhiteSpace(ip))
                {
                    lock (dataLock)
                    {
                        LatestUDPHeartData = new DeviceHeartbeatData();
                        LatestUDPHeartData.IPAddress = ip;
                        LatestUDPHeartData.DongleName = LocalSettingManager.LastestUDPDongleName;
                        LatestUDPHeartData.ModelName = LocalSettingManager.LastestUDPModelName;
                        LatestUDPHeartData.HeartbeatTime = LocalSettingManager.LastestUDPHeartbeatDate.LocalDateTime;
                        LatestUDPHeartData.FirmwareVersion = LocalSettingManager.LastestUDPFirmwareVersion;

                        ModernLogging.Debug($"StartUDPListener get udp data from desktop bridge cathe, ip address:" + LatestUDPHeartData.IPAddress);
                        return LatestUDPHeartData;
                    }
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
        public static DeviceHeartbeatData GetUDPHeartbeatData(bool isCheckTimeout = false)
        {
            lock (dataLock)
            {
                var udpData = LatestUDPHeartData;
                if (isCheckTimeout)
                {
                    if (udpData != null && (DateTime.Now - udpData.HeartbeatTime).TotalSeconds > UWPAppUIUDPTimeoutSecond)
                    {
                        return null;
                    }
                    else
                    {
                        return udpData;
                    }

                }
                else
                {
                    return udpData;
                }
            }
        }
        public static bool UpdateHeartbeat(string udpJsonData, out DeviceHeartbeatData udpData)
        {
            udpData = null;
            // Clear heartbeart data
            if (string.IsNullOrWhiteSpace(udpJsonData))
            {
                lock (dataLock)
                {
                    LatestUDPHeartData = null;
                }
                return true;
            }
            lock (dataLock)
            {
                if (LatestUDPHeartData == null)
                {
                    LatestUDPHeartData = new DeviceHeartbeatData();
                }
                udpData = LatestUDPHeartData;
                {
                    udpJsonData = udpJsonData.Replace("\0", "");
                    try
                    {
                        foreach (var pair in JsonValue.Parse(udpJsonData).GetObject().GetObject())
                        {
                            switch (pair.Key)
                            {
                                case "DongleName":
                                    LatestUDPHeartData.DongleName = pair.Value.GetString();
                                    break;
                                case "ModelName":
                                    LatestUDPHeartData.ModelName = pair.Value.GetString();
                                    break;
                                case "FirmwareVersion":
                                    LatestUDPHeartData.FirmwareVersion = pair.Value.GetString();
                                    break;
                                case "IPAddress":
                                    LatestUDPHeartData.IPAddress = pair.Value.GetString();
                                    break;
                            }
                        }
                        // Only a datagram that parses marks the device as alive
                        LatestUDPHeartData.LastestUDPHeartSourceString = udpJsonData;
                        LatestUDPHeartData.HeartbeatTime = DateTime.Now;
                        return true;
                    }
                    catch (Exception ex)
                    {
                        //Not in valid UDP Json
                        ModernLogging.Debug(ex.Message);
                        return false;
                    }
                }

            }
        }
    }
}
