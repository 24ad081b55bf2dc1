/*
 * Finds the address of a display device on the local 192.168.x.x subnet by sending HTTP or HTTPS
 * "GetDeviceName" requests and reporting the outcome through SearchDeviceChangeEvent.
 * SearchDeviceIP first tries cached addresses one by one. If none answers, it sweeps hosts .2 to
 * .254 of the computer's own subnet in parallel chunks, with CheckConnect running each probe. The
 * static fields DeviceIpAddress, isStopSearch and httpCount are shared by all of these threads.
 * The first answering host is stored, cached and raised, or null is raised when nothing is found.
 */
using Microsoft.WirelessDisplay.SharedLibrary.Common;
using Microsoft.WirelessDisplay.SharedLibrary.Helper;
using Microsoft.WirelessDisplay.SharedLibrary.Logging;
using Microsoft.WirelessDisplay.SharedLibrary.Telemetry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Networking.Connectivity;

namespace Microsoft.WirelessDisplay.SharedLibrary.Helpers
{
    public class CheckDeviceIP
    {

        /// <summary>
        /// Returns the canonical name of the first IPv4 host name that begins with "192.168.", or
        /// an empty string when there is no match or the lookup throws.
        /// </summary>
        private static string GetIP()
        {
            string ip = string.Empty;
            try
            {
                var hostnames = NetworkInformation.GetHostNames();

                var toReturn = hostnames.FirstOrDefault(
                    hn => hn.RawName.StartsWith(LocalHostIp, StringComparison.CurrentCultureIgnoreCase) && hn.Type == Windows.Networking.HostNameType.Ipv4);

                if (toReturn != null)
                {
                    ip = toReturn.CanonicalName;
                }
            }
            catch (Exception ex)
            {
                ModernLogging.Debug("GetIP error:", ex);
            }
            return ip;
        }

        /// <summary>
        /// Null while a sweep is running means no device has answered yet. The first successful
        /// probe sets it, and every worker reads it to skip or stop further probes.
        /// </summary>
        public static string DeviceIpAddress;
        public const string LocalHostIp = "192.168.";
        /// <summary>
        /// Checked before each cached or swept probe. A probe that is already in flight still
        /// finishes.
        /// </summary>
        private static bool isStopSearch = false;
        /// <summary>
        /// Counts finished sweep probes across parallel threads. It is updated only through
        /// Interlocked.Increment.
        /// </summary>
        private static volatile int httpCount = 0;

        public static event SearchDeviceChangeHandler SearchDeviceChangeEvent;

        public delegate void SearchDeviceChangeHandler(string ip);

        public static void StopSearchDeviceIP()
        {
            isStopSearch = true;
        }

        public static async void SearchDeviceIP()
        {
            // Cleared at the start so that a stop from an earlier search does not cancel this one.
            isStopSearch = false;
            try
            {
                var localIp = GetIP();
                if (string.IsNullOrEmpty(localIp))
                {
                    SearchDeviceChangeEvent.Invoke(null);
                    return;
                }
                var lastestCheckConfig = Models.Base.ConfigurationInfoBase.GetConfigByLastestCheckModelId();

                HttpHelper.HttpMode mode = HttpHelper.HttpMode.Http;
                if (lastestCheckConfig != null)
                {
                    // The scheme comes from the last checked configuration and defaults to plain
                    // HTTP when there is none.
                    mode = lastestCheckConfig.IsHttpsSupported ? HttpHelper.HttpMode.Https : HttpHelper.HttpMode.Http;
                }

                //第一步，先使用上次連線成功的config快速嘗試
                var cacheDeviceList = await LocalSettingManager.GetCatchDeviceIpAddress();

                bool isSuccess = false;
                foreach (string ip in cacheDeviceList)
                {
                    if (isStopSearch)
                        break;
                    var url = $@"{mode.ToString()}://{ ip}/cgi-bin/msupload.sh?Action=GetDeviceName";
                    if (!HttpHelper.Ping(url, mode == HttpHelper.HttpMode.Https))
                    {
                        continue;//測試失敗試下一個cache ip
                    }

                    DeviceIpAddress = ip;
                    LocalSettingManager.AddCatchDeviceIpAddress(ip);
                    SearchDeviceChangeEvent?.Invoke(ip);
                    isSuccess = true;
                    break;
                }

                if (isSuccess || isStopSearch)
                {
                    return;
                }

                //第二步，使用cache失敗，進行全部ip嘗試連線(編號是根據電腦網段)
                httpCount = 0;
                var checkIp = localIp.Substring(0, localIp.LastIndexOf('.')) + ".";
                List<int[]> junks = new List<int[]>();
                // Cleared before the sweep because the workers treat a non-null value as "already
                // found".
                DeviceIpAddress = null;

                // Upper bounds are exclusive. Higher ranges are probed first, and together the
                // chunks cover 35+20+25+25+25+25+25+25+23+25 = 253 hosts, .2 through .254.
                junks.Add(new int[] { 200, 235 });
                junks.Add(new int[] { 235, 255 });
                junks.Add(new int[] { 150, 175 });
                junks.Add(new int[] { 175, 200 });
                junks.Add(new int[] { 100, 125 });
                junks.Add(new int[] { 125, 150 });
                junks.Add(new int[] { 50, 75 });
                junks.Add(new int[] { 75, 100 });
                junks.Add(new int[] { 2, 25 });
                junks.Add(new int[] { 25, 50 });
                ParallelOptions po = new ParallelOptions();
                for (int i = 0; i < junks.Count; i++)
                {
                    // Parallel.For blocks until its chunk finishes. Chunks therefore run one after
                    // another, while the hosts inside a chunk are probed concurrently.
                    Parallel.For(junks[i][0], junks[i][1], po, (j, loopState) =>
                    {
                        if (!isStopSearch && DeviceIpAddress == null)
                        {
                            var url = $@"{mode.ToString()}://{checkIp}{j.ToString(CultureInfo.InvariantCulture)}/cgi-bin/msupload.sh?Action=GetDeviceName";
                            CheckConnect(url, checkIp + j.ToString(CultureInfo.InvariantCulture), mode, loopState);
                        }
                    });
                }

            }
            catch (Exception ex)
            {
                ModernLogging.Debug("SearchDeviceIP error:", ex);
            }
        }

        /// <summary>
        /// Probes one swept address. On success it publishes the address, records telemetry, caches
        /// it, raises the event and stops the current chunk.
        /// </summary>
        private static void CheckConnect(string url, string ip, HttpHelper.HttpMode httpMode, ParallelLoopState parallelLoopState = null)
        {
            int checkedCount = 0;
            ModernLogging.Debug("SearchDeviceIP :" + url);
            if (isStopSearch || DeviceIpAddress != null)
            {
                parallelLoopState?.Stop();
                return;
            }
            try
            {
                if (HttpHelper.Ping(url, httpMode == HttpHelper.HttpMode.Https))
                {
                    DeviceIpAddress = ip;
                    TelemetryDataManager.SetRecordData("DeviceFoundMethod", "HttpSearch");
                    LocalSettingManager.AddCatchDeviceIpAddress(ip);
                    SearchDeviceChangeEvent?.Invoke(ip);

                    parallelLoopState?.Stop();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs in finally so that failed probes also count toward the total of 253.
                checkedCount = Interlocked.Increment(ref httpCount);
            }

            // We must add httpCount so it will send an error to close the device; only the check that reaches 253 sends it
            if (checkedCount == 253 && string.IsNullOrEmpty(DeviceIpAddress))
            {
                // 253 matches the number of hosts in all chunks, so this branch runs after the
                // final probe when no device answered.
                SearchDeviceChangeEvent.Invoke(null);
                parallelLoopState?.Stop();
            }
        }
    }
}
