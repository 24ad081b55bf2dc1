/*
 * Pins shared-library rules: version comparison, typed reads of JSON text values, telemetry timing
 * and the ModernLogging event source. CollectingListener, also used by FirmwareCommunicationTests,
 * records each event it is enabled for. The collection attribute keeps tests that flip the static
 * EnableLog switch from running in parallel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Linq;
using System.Threading;
using Microsoft.WirelessDisplay.SharedLibrary.Helper;
using Microsoft.WirelessDisplay.SharedLibrary.Helpers;
using Microsoft.WirelessDisplay.SharedLibrary.Logging;
using Microsoft.WirelessDisplay.SharedLibrary.Telemetry;
using Xunit;

namespace Microsoft.WirelessDisplay.SharedLibrary.Tests
{
    [Collection("ModernLogging.EnableLog")]
    public class SharedRulesTests
    {
        /// <summary>
        /// The rule firmware auto-update rests on: is the target version newer than the source?
        /// </summary>
        [Theory]
        [InlineData("1.2.3", "2.0.0", false, true)]
        [InlineData("2.0.0", "1.9.9", false, false)]
        [InlineData("1.2.3", "1.3.0", false, true)]
        [InlineData("1.3.0", "1.2.9", false, false)]
        [InlineData("1.2.3", "1.2.4", false, true)]
        [InlineData("1.2.4", "1.2.3", false, false)]
        [InlineData("1.2.3", "1.2.3", false, false)]
        [InlineData("1.2.3", "1.2.3", true, true)]
        [InlineData("not a version", "0.0.1", false, true)]
        [InlineData("1.2.3", "not a version", true, false)]
        [InlineData("1.2.3", "", true, false)]
        public void TargetVersionIsNewerThanSource(string source, string target, bool isIncludeEqual, bool expected)
        {
            // Major, then minor, then patch decide: 1.2.9 is not newer than 1.3.0 despite its
            // larger last part. Equal versions count only when isIncludeEqual is true. An
            // unparsable source loses to any target, while an unparsable or empty target is never
            // newer.
            Assert.Equal(expected, VersionNumberHelper.IsTargetVersionNewerThanSourceVersion(source, target, isIncludeEqual));
        }

        /// <summary>
        /// Adapter answers are read as text, then converted by the type the command asks for.
        /// </summary>
        [Fact]
        public void JsonValueByKeyReadsLongsBeyondTheIntRangeAndRefusesThemAsInts()
        {
            // 5000000000 is past int.MaxValue, 2147483647, so reading it as long returns it and
            // reading it as int yields 0 instead of throwing; -103 shows a negative number parses.
            var data = new Dictionary<string, string> { { "Size", "5000000000" }, { "ErrorCode", "-103" } };

            Assert.Equal(5000000000L, JsonHelper.GetJsonValueByKey<long>(data, "Size"));
            Assert.Equal(0, JsonHelper.GetJsonValueByKey<int>(data, "Size"));
            Assert.Equal(-103, JsonHelper.GetJsonValueByKey<int>(data, "ErrorCode"));
        }

        [Fact]
        public void RecordTimeStartThenStopGivesTheElapsedMilliseconds()
        {
            const string key = "TestRecordTimeInMiliSeconds";
            // Timing is only recorded while telemetry is enabled, so this guards the asserts
            // below.
            Assert.True(TelemetryHelper.Instance.IsEnable);

            TelemetryDataManager.RecordTime(key, isStop: false);
            // After a start alone, the time reads -1 until a stop is recorded.
            Assert.Equal(-1, TelemetryDataManager.GetRecordTime(key));

            // Sleeping 50 ms sets the lower bound; the 10000 upper bound leaves room for slow
            // machines.
            Thread.Sleep(50);
            TelemetryDataManager.RecordTime(key, isStop: true);
            int elapsed = TelemetryDataManager.GetRecordTime(key);
            Assert.InRange(elapsed, 50, 10000);
        }
    
        internal sealed class CollectingListener : EventListener
        {
            public List<EventWrittenEventArgs> Events { get; } = new List<EventWrittenEventArgs>();

            /// <summary>
            /// Events can arrive on whichever thread writes them, so the list is locked both here
            /// and where the tests read it.
            /// </summary>
            protected override void OnEventWritten(EventWrittenEventArgs eventData)
            {
                lock (this.Events)
                {
                    this.Events.Add(eventData);
                }
            }
        }

        [Fact]
        public void LoggingWritesJoinedMessagesAtTheirLevelOnlyWhileEnabled()
        {
            // A fresh marker separates this test's events from any others the listener catches.
            string marker = Guid.NewGuid().ToString("N");
            bool wasEnabled = ModernLogging.EnableLog;
            using (var listener = new CollectingListener())
            {
                // At Informational level, the Debug call below is not delivered to the listener.
                listener.EnableEvents(ModernLogging.Log, EventLevel.Informational);
                try
                {
                    ModernLogging.EnableLog = true;
                    ModernLogging.Debug("below the listener's level", marker);
                    // Arguments are joined with spaces, null adds nothing, an array is expanded,
                    // and a trailing space ends the text: Send 3 a b, then the marker and a space.
                    ModernLogging.Info("Send", 3, null, new[] { "a", "b" }, marker);
                    ModernLogging.Error(new InvalidOperationException("failed"), marker);

                    // Once disabled, even Critical writes nothing, so only the two enabled calls
                    // reach the list.
                    ModernLogging.EnableLog = false;
                    ModernLogging.Critical("while disabled", marker);
                }
                finally
                {
                    ModernLogging.EnableLog = wasEnabled;
                }

                List<EventWrittenEventArgs> mine;
                lock (listener.Events)
                {
                    mine = listener.Events.Where(e => e.Payload.Count > 0 && ((string)e.Payload[0]).Contains(marker)).ToList();
                }

                // Info arrives as event 2 at Informational level and Error as event 4 at Error
                // level, with the exception message leading the text.
                Assert.Equal(2, mine.Count);
                Assert.Equal(2, mine[0].EventId);
                Assert.Equal(EventLevel.Informational, mine[0].Level);
                Assert.Equal("Send 3 a b " + marker + " ", mine[0].Payload[0]);
                Assert.Equal(4, mine[1].EventId);
                Assert.Equal(EventLevel.Error, mine[1].Level);
                Assert.StartsWith("failed " + marker, (string)mine[1].Payload[0]);
            }
        }
    }
}
