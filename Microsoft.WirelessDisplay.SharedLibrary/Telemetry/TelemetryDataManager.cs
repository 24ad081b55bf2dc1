/*
 * Keeps process-wide caches of recorded values and of start and stop times, keyed by string and
 * exposed as extension methods on the key. TelemetryHelper's ByCacheData methods later read these
 * values when they build a batch.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.WirelessDisplay.SharedLibrary.Logging;

namespace Microsoft.WirelessDisplay.SharedLibrary.Telemetry
{
    public static class TelemetryDataManager
    {
        public static Dictionary<string, DateTime> StartTime = new Dictionary<string, DateTime>();
        public static Dictionary<string, DateTime> EndTime = new Dictionary<string, DateTime>();
        public static Dictionary<string, Object> RecordData = new Dictionary<string, object>();

        /// <summary>
        /// Stores unconditionally and replaces any earlier value, even when telemetry is disabled.
        /// </summary>
        public static void SetRecordData(this string telemetryKey, Object setData)
        {
            TelemetryDataManager.RecordData[telemetryKey] = setData;
        }

        public static async Task SetRecordData(this string telemetryKey, Func<Task<Object>> setDataFunc)
        {
            // Runs the producer only when telemetry is enabled, so no work is done for a disabled
            // batch.
            if (TelemetryHelper.Instance.IsEnable && setDataFunc != null)
            {
                TelemetryDataManager.RecordData[telemetryKey] = await setDataFunc();
            }
        }

        /// <summary>
        /// Any value already under the key must be a boxed int or the cast throws. Adding 2 and
        /// then 3 to a new key leaves 5.
        /// </summary>
        public static void AddRecordData(this string telemetryKey, int addData)
        {
            if (TelemetryDataManager.RecordData.ContainsKey(telemetryKey))
            {
                var setData = (int)TelemetryDataManager.RecordData[telemetryKey];
                setData += addData;
                TelemetryDataManager.RecordData[telemetryKey] = setData;
            }
            else
            {
                TelemetryDataManager.RecordData[telemetryKey] = addData;
            }
        }

        public static T GetRecordData<T>(this string telemetryKey)
        {
            if (!TelemetryHelper.Instance.IsEnable)
            {
                return default(T);
            }

            if (TelemetryDataManager.RecordData.ContainsKey(telemetryKey))
            {
                // The cast needs T to match the stored type, or to be object as TelemetryHelper
                // uses it. A missing key or disabled telemetry gives default(T).
                return (T)TelemetryDataManager.RecordData[telemetryKey];
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>
        /// A later call overwrites the earlier stamp, and both stamps stay cached after they are
        /// read.
        /// </summary>
        public static void RecordTime(this string telemetryKey, bool isStop = false)
        {
            if (!isStop)
            {
                TelemetryDataManager.StartTime[telemetryKey] = DateTime.Now;
            }
            else
            {
                TelemetryDataManager.EndTime[telemetryKey] = DateTime.Now;
            }
        }

        public static int GetRecordTime(this string telemetryKey)
        {
            if (!TelemetryHelper.Instance.IsEnable)
            {
                return -1;
            }

            if (TelemetryDataManager.StartTime.ContainsKey(telemetryKey) && TelemetryDataManager.EndTime.ContainsKey(telemetryKey))
            {
                // Fractional milliseconds are truncated: a start at 10:00:00.000 and a stop at
                // 10:00:01.2504 give 1250. Returns -1 when telemetry is disabled or either stamp
                // is missing.
                return (int)(TelemetryDataManager.EndTime[telemetryKey] - TelemetryDataManager.StartTime[telemetryKey]).TotalMilliseconds;
            }
            return -1;
        }
    }
}
