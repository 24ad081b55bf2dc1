/*
 * Collects telemetry entries in memory and sends them through an ITelemetryClient as one event per
 * event name, and sends crash reports separately. Initialize must supply the client before
 * Instance is first read, because the singleton's constructor initializes that client with a new
 * session id. After that, the Add methods queue TelemetryDataInfo entries, some of them reading
 * cached values from TelemetryDataManager. Send drains the queue into TrackEvent calls followed by
 * Flush, and SetTelemetryEnable keeps the client's DisableTelemetry opposite to IsEnable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.WirelessDisplay.SharedLibrary.Logging;
using Windows.Security.ExchangeActiveSyncProvisioning;
using Windows.ApplicationModel;

namespace Microsoft.WirelessDisplay.SharedLibrary.Telemetry
{
    public class TelemetryHelper
    {
        // Singleton
        private static TelemetryHelper instance;

        // Constants
        public const string InstrumentationKey = "YOUR_INSTRUMENTATION_KEY";

        // App Variables
        private static ITelemetryClient telemetryClient = null;
        /// <summary>
        /// Entries pending since the last send or clear; the Add methods append to it without
        /// checking IsEnable.
        /// </summary>
        private List<TelemetryDataInfo> telemetryDatas;
        /// <summary>
        /// A static lock that lets only one send build and track events at a time.
        /// </summary>
        private static Object lockData = new object();

        /// <summary>
        /// IsEnable is set before the client is initialized, so it stays true even if
        /// InitializeClient throws, and that failure is only logged at Debug level.
        /// </summary>
        private TelemetryHelper()
        {
            try
            {
                telemetryDatas = new List<TelemetryDataInfo>();
                IsEnable = true;
                string sessionId = Guid.NewGuid().ToString();
                telemetryClient.InitializeClient(sessionId, InstrumentationKey, false);
            }
            catch (Exception ex)
            {
                ModernLogging.Debug(ex);
            }
        }

        public static void Initialize(ITelemetryClient telemetry)
        {
            telemetryClient = telemetry;
        }
        /// <summary>
        /// Creates the instance on first access, so later calls to Initialize do not run client
        /// initialization again.
        /// </summary>
        public static TelemetryHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TelemetryHelper();
                }
                return instance;
            }
        }

        public bool IsEnable;

        /// <summary>
        /// Sets both the local flag and the client's DisableTelemetry, so the two agree after this
        /// call.
        /// </summary>
        public void SetTelemetryEnable(bool isEnable)
        {
            this.IsEnable = isEnable;
            telemetryClient.DisableTelemetry = !isEnable;
        }

        public object GetTelemetryClient()
        {
            return telemetryClient.GetTelemetryClient();
        }

        public void ClearSendData()
        {
            telemetryDatas.Clear();
        }

        public string ApplicationVersion;

        public void AddCountData(string eventName)
        {
            ModernLogging.Debug("AddCountData: EventName[" + eventName + "]");
            telemetryDatas.Add(new TelemetryDataInfo(eventName));
        }

        public void AddProperties(string eventName, string key, string value)
        {
            ModernLogging.Debug("AddProperties: EventName[" + eventName + "] Key [" + key + "] Value [" + value + "]");
            telemetryDatas.Add(new TelemetryDataInfo(TelemetryDataInfo.DataType.Properties, eventName, key, value));
        }

        /// <summary>
        /// When telemetry is disabled or the key is absent, the cached value is null and the
        /// property is sent as "N/A".
        /// </summary>
        public void AddPropertiesByCacheData(string eventName, string key)
        {
            ModernLogging.Debug("AddPropertiesByCacheData: EventName[" + eventName + "] Key [" + key + "]");
            var value = TelemetryDataManager.GetRecordData<Object>(key);
            telemetryDatas.Add(new TelemetryDataInfo(TelemetryDataInfo.DataType.Properties, eventName, key, value));
        }

        /// <summary>
        /// A cached value that is neither int nor double, including null, is dropped when the batch
        /// is sent.
        /// </summary>
        public void AddMetricsByCacheData(string eventName, string key)
        {
            ModernLogging.Debug("AddMetricsByCacheData: EventName[" + eventName + "] Key [" + key + "]");
            var value = TelemetryDataManager.GetRecordData<Object>(key);
            telemetryDatas.Add(new TelemetryDataInfo(TelemetryDataInfo.DataType.Metrics, eventName, key, value));
        }

        /// <summary>
        /// Queues the measured milliseconds as an int, or -1 when a stamp is missing or telemetry
        /// is disabled, and that -1 is still sent as a metric.
        /// </summary>
        public void AddMetricsTimeByCacheData(string eventName, string key)
        {
            var value = TelemetryDataManager.GetRecordTime(key);
            ModernLogging.Debug(String.Format("AddMetricsTimeByCacheData: EventName[{0}] Key [{1}] Value[{2}]", eventName, key, value));
            telemetryDatas.Add(new TelemetryDataInfo(TelemetryDataInfo.DataType.Metrics, eventName, key, value));
        }

        public void AddProperties(string eventName, string key, int value)
        {
            ModernLogging.Debug(String.Format("AddProperties: EventName[{0}] Key [{1}] Value[{2}]", eventName, key, value));
            telemetryDatas.Add(new TelemetryDataInfo(TelemetryDataInfo.DataType.Properties, eventName, key, value));
        }

        public void AddMetrics(string eventName, string key, double value)
        {
            ModernLogging.Debug(String.Format("AddMetrics: EventName[{0}] Key [{1}] Value[{2}]", eventName, key, value));
            telemetryDatas.Add(new TelemetryDataInfo(TelemetryDataInfo.DataType.Metrics, eventName, key, value));
        }

        /// <summary>
        /// With isAsync the send runs on the thread pool and this method returns at once; otherwise
        /// it blocks until the batch is flushed. Until a client is supplied, nothing is sent and
        /// the queue is kept.
        /// </summary>
        public void Send(bool isAsync = true)
        {
            if (telemetryClient == null)
            {
                return;
            }

            if (isAsync)
            {
                Task.Run(() => this.SendTelemetryData());
            }
            else
            {
                this.SendTelemetryData();
            }
        }

        private void SendTelemetryData()
        {
            // The queue is copied and cleared before the enabled check, so entries queued while
            // telemetry is disabled are discarded rather than kept.
            var sourceData = this.telemetryDatas.ToList();
            this.telemetryDatas.Clear();

            try
            {
                lock (lockData)
                {
                    if (!IsEnable)
                    {
                        return;
                    }
                    // Each distinct event name becomes one TrackEvent, and properties or metrics
                    // stay null when the name has none. For Count "Launch", Properties "Launch"
                    // mode=wifi and Metrics "Launch" durationMs=1250, the call is
                    // TrackEvent("Launch", {mode: wifi}, {durationMs: 1250}). A repeated key keeps
                    // its last value.
                    foreach (var eventName in sourceData.Select(a => a.EventName).Distinct())
                    {
                        Dictionary<string, string> properties = null;
                        Dictionary<string, double> metrics = null;
                        if (sourceData.Where(b => b.EventName == eventName && b.Telemertytype == TelemetryDataInfo.DataType.Properties).Count() > 0)
                        {
                            properties = new Dictionary<string, string>();
                            foreach (var eventData in sourceData.Where(b => b.EventName == eventName && b.Telemertytype == TelemetryDataInfo.DataType.Properties))
                            {
                                properties[eventData.Key] = eventData.Value == null ? "N/A" : eventData.Value.ToString();
                            }
                        }
                        if (sourceData.Where(b => b.EventName == eventName && b.Telemertytype == TelemetryDataInfo.DataType.Metrics).Count() > 0)
                        {
                            metrics = new Dictionary<string, double>();
                            foreach (var eventData in sourceData.Where(b => b.EventName == eventName && b.Telemertytype == TelemetryDataInfo.DataType.Metrics))
                            {
                                // Only boxed int or double values become metrics, and an int is
                                // widened to double.
                                if (eventData.Value is int)
                                {
                                    metrics[eventData.Key] = (int)eventData.Value;
                                }
                                else if (eventData.Value is double)
                                {
                                    metrics[eventData.Key] = (double)eventData.Value;
                                }
                            }
                        }

                        telemetryClient.TrackEvent(eventName, properties, metrics);
                    }

                    telemetryClient.Flush();
                }
            }
            catch (Exception ex)
            {
                ModernLogging.Debug(
                    "Telemetry Send error:", ex);
            }

        }

        /// <summary>
        /// Attaches the app version and the OperatingSystem value from EasClientDeviceInformation
        /// to the exception and flushes at once. Any failure while reporting is swallowed, so the
        /// crash path does not throw again.
        /// </summary>
        public void TelemetryTrackEventCrash(Exception ex)
        {
            if (telemetryClient != null)
            {
                try
                {
                    var deviceInfo = new EasClientDeviceInformation();
                    var telemetryInfo = new Dictionary<string, string>();
                    telemetryInfo.Add("AppVersion", this.GetApplicationVersion());
                    telemetryInfo.Add("OSVersion", deviceInfo.OperatingSystem);
                    telemetryClient.TrackException(ex, telemetryInfo);
                    telemetryClient.Flush();
                }
                catch
                {
                    // ignored
                }
            }
        }

        public string GetApplicationVersion()
        {
            // Built once from the package version and then cached, in the form
            // Major.Minor.Build.Revision, for example 1.2.30.0.
            if (this.ApplicationVersion == null)
            {
                PackageVersion version = Package.Current.Id.Version;
                this.ApplicationVersion = version.Major.ToString() + "." + version.Minor.ToString() + "." + version.Build.ToString() + "." + version.Revision.ToString();
            }

            return ApplicationVersion;
        }
    }
}
