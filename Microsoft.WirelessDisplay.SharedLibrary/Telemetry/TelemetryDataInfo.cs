/*
 * Holds one queued telemetry entry: its kind, the event it belongs to, and a key and value.
 */
using System;

namespace Microsoft.WirelessDisplay.SharedLibrary.Telemetry
{
    public class TelemetryDataInfo
    {
        public DataType Telemertytype;
        public string EventName;
        public string Key;
        public Object Value;

        /// <summary>
        /// A count-only entry: Key and Value stay null, and the entry only adds its event name to
        /// the batch.
        /// </summary>
        public TelemetryDataInfo(string eventName)
        {
            this.Telemertytype = DataType.OnlyCount;
            this.EventName = eventName;
        }

        public TelemetryDataInfo(DataType telemertytype, string eventName, string key, Object value)
        {
            this.Telemertytype = telemertytype;
            this.EventName = eventName;
            this.Key = key;
            this.Value = value;
        }

        public enum DataType
        {
            OnlyCount = 0,
            Properties = 1,
            Metrics = 2,
        }
    }
}
