using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.WirelessDisplay.SharedLibrary.Helper;
using Xunit;

namespace Microsoft.WirelessDisplay.SharedLibrary.Tests
{
    /// <summary>
    /// The UDP heartbeat listener on port 7238.
    /// </summary>
    public class HeartbeatTests
    {
        [Fact]
        public async Task ContinuousListeningEndsWhenThePortIsHeldAndNothingIsCached()
        {
            UdpClient holder = null;
            try
            {
                holder = new UdpClient(7238);
            }
            catch (SocketException)
            {
                // Held by another program already, which is the case under test too.
            }

            try
            {
                var listening = DeviceUDPHeartbeatManager.StartUDPListener(null, false, DeviceUDPHeartbeatManager.SourceType.AppService);
                await listening.WaitAsync(TimeSpan.FromSeconds(30));
            }
            finally
            {
                holder?.Dispose();
            }
        }
    }
}
