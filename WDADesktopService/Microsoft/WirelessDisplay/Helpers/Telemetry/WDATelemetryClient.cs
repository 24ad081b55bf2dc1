/*
 * Wraps an Application Insights TelemetryClient behind the shared ITelemetryClient interface.
 * Initialize registers a new instance with TelemetryHelper and enables telemetry only when the
 * telemetry-popup setting is true. It then hands the underlying client to an optional callback.
 * The client and configuration are static and stay null until InitializeClient runs. Until then,
 * tracking and flushing do nothing, and DisableTelemetry reads as true.
 */
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.WirelessDisplay.SharedLibrary.Common;
using Microsoft.WirelessDisplay.SharedLibrary.Telemetry;
using System;
using System.Collections.Generic;

namespace Microsoft.WirelessDisplay.Helpers.Telemetry
{
    public class WDATelemetryClient : ITelemetryClient
    {
        private static TelemetryClient telemetryClient = null;
        private static TelemetryConfiguration telemetryConfiguration = null;

        /// <summary>
        /// Reads true while no configuration exists. A value assigned before InitializeClient is
        /// dropped.
        /// </summary>
        public bool DisableTelemetry
        {
            get
            {
                if (telemetryConfiguration != null)
                {
                    return telemetryConfiguration.DisableTelemetry;
                }

                return true;
            }

            set
            {
                if (telemetryConfiguration != null)
                {
                    telemetryConfiguration.DisableTelemetry = value;
                }
            }
        }

        public void Flush()
        {
            if (telemetryClient != null)
            {
                telemetryClient.Flush();
            }
        }

        public static void Initialize(Action<object> customInitialize = null)
        {
            TelemetryHelper.Initialize(new WDATelemetryClient());
            var isPopup = LocalSettingManager.IsTelemetryPopup;
            // Telemetry is switched on only when the setting compares equal to true.
            TelemetryHelper.Instance.SetTelemetryEnable(isPopup == true);
            customInitialize?.Invoke(TelemetryHelper.Instance.GetTelemetryClient());
        }

        /// <summary>
        /// Each call replaces the shared static client and configuration, so every instance uses
        /// the latest one. The session id doubles as the user id, and the key is set on the
        /// configuration, the client and its context.
        /// </summary>
        public void InitializeClient(string sessionID, string instrumentationKey, bool disableTelemetry)
        {
            telemetryConfiguration = TelemetryConfiguration.CreateDefault();
            telemetryConfiguration.DisableTelemetry = disableTelemetry;
            telemetryClient = new TelemetryClient(telemetryConfiguration);
            telemetryClient.Context.Session.Id = sessionID;
            telemetryClient.Context.User.Id = sessionID;
            telemetryConfiguration.InstrumentationKey = instrumentationKey;
            telemetryClient.InstrumentationKey = instrumentationKey;
            telemetryClient.Context.InstrumentationKey = instrumentationKey;
        }

        public void TrackEvent(string eventKey, Dictionary<string, string> properties, Dictionary<string, double> metrics)
        {
            if (telemetryClient != null)
            {
                telemetryClient.TrackEvent(eventKey, properties, metrics);
            }
        }

        public void TrackException(Exception ex, Dictionary<string, string> properties)
        {
            if (telemetryClient != null)
            {
                // Sends the exception with its properties and no metrics.
                telemetryClient.TrackException(ex, properties, null);
            }
        }

        public object GetTelemetryClient()
        {
            return telemetryClient;
        }
    }
}
