using System.Threading;
using Microsoft.WirelessDisplay.SharedLibrary.Helpers;
using Microsoft.WirelessDisplay.SharedLibrary.Telemetry;
using Xunit;

namespace Microsoft.WirelessDisplay.SharedLibrary.Tests
{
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
            Assert.Equal(expected, VersionNumberHelper.IsTargetVersionNewerThanSourceVersion(source, target, isIncludeEqual));
        }

        [Fact]
        public void RecordTimeStartThenStopGivesTheElapsedMilliseconds()
        {
            const string key = "TestRecordTimeInMiliSeconds";
            Assert.True(TelemetryHelper.Instance.IsEnable);

            TelemetryDataManager.RecordTime(key, isStop: false);
            Assert.Equal(-1, TelemetryDataManager.GetRecordTime(key));

            Thread.Sleep(50);
            TelemetryDataManager.RecordTime(key, isStop: true);
            int elapsed = TelemetryDataManager.GetRecordTime(key);
            Assert.InRange(elapsed, 50, 10000);
        }
    }
}
