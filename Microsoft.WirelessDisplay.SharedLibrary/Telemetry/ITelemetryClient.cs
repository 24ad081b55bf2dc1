/*
 * Declares a telemetry client contract: initialize with session ID, instrumentation key and
 * disable flag, then track exceptions or events with properties and metrics, and flush.
 */
using System;
using System.Collections.Generic;

namespace Microsoft.WirelessDisplay.SharedLibrary.Telemetry
{
    public interface ITelemetryClient
    {
        void InitializeClient(string sessionID, string instrumentationKey, bool disableTelemetry);
        bool DisableTelemetry { get; set; }
        void TrackException(Exception ex, Dictionary<string, string> properties);
        void TrackEvent(string eventKey, Dictionary<string, string> properties, Dictionary<string, double> metrics);
        void Flush();
        /// <summary>
        /// Returns the underlying client as object, so callers must cast it.
        /// </summary>
        object GetTelemetryClient();
    }
}
