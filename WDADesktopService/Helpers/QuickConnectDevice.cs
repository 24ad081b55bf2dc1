/*
 * Tracks one quick-connect wireless display adapter as a process-wide singleton and starts
 * projecting to it. StartScanning and StopScanning keep a reference count, so the heartbeat
 * handler is attached on the first start and detached when the count returns to zero. Each
 * heartbeat that carries a Bluetooth MAC refreshes the cached adapter fields and raises
 * DeviceStatusChangeEvent. StartProjecting looks up the adapter by WhiteListDeviceId and asks the
 * projection API to project. If that throws a COMException, it polls the device's Connected
 * property until the device connects, the check fails, or the confirmation timer ends the wait.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Microsoft.WirelessDisplay.SharedLibrary.Logging;
using Microsoft.WirelessDisplay.SharedLibrary.Common;
using Windows.UI.ViewManagement;
using System.Runtime.InteropServices;
using Microsoft.WirelessDisplay.SharedLibrary.Telemetry;
using Microsoft.WirelessDisplay.SharedLibrary.Models.Base;
using Microsoft.WirelessDisplay.SharedLibrary.Helper;
using System.Windows.Threading;
using Windows.Devices.Enumeration;

namespace WDADesktopService.Helpers
{
    /// <summary>
    /// Outcome reported by StartProjecting.
    /// </summary>
    public enum ProjectingResult
    {
        Success,
        Fail,
        Invalid,
    }

    public class QuickConnectDevice
    {
        const string logFlag = "****QC_Device";
        static QuickConnectDevice instance = null;
        static object singletonObj = new object();
        static object inUseCountObj = new object();

        /// <summary>
        /// Number of StartScanning calls not yet matched by StopScanning, guarded by inUseCountObj.
        /// </summary>
        private int inUseCount;
        /// <summary>
        /// Device property key requested with every lookup and read back to decide whether
        /// projection is live.
        /// </summary>
        private string connectedProperty = "System.Devices.Connected";
        private object statusChangeEventObj = new object();
        public static event DeviceStatusChangeHandler DeviceStatusChangeEvent;
        private DeviceConnectionStatus deviceStatus = DeviceConnectionStatus.Invalid;
        /// <summary>
        /// Caps the confirmation polling in StartProjecting, and its Tick clears isCheckingStatus.
        /// A DispatcherTimer ticks on the dispatcher of the thread that created the singleton.
        /// </summary>
        private DispatcherTimer statusCheckTimer = new DispatcherTimer();
        /// <summary>
        /// Loop flag for the confirmation polling, set before the timer starts and cleared by the
        /// tick.
        /// </summary>
        private bool isCheckingStatus;

        private QuickConnectDevice()
        {
            statusCheckTimer.Interval = TimeSpan.FromSeconds(Constants.ProjectFailConfirmTimeoutSeconds);
            statusCheckTimer.Tick += OnStatusCheckTimer;
        }

        /// <summary>
        /// Double-checked lock: the outer test skips locking once the instance exists, and the
        /// inner test stops two racing threads from both constructing one.
        /// </summary>
        public static QuickConnectDevice GetInstance()
        {
            if (instance == null)
            {
                lock (singletonObj)
                {
                    if (instance == null)
                    {
                        instance = new QuickConnectDevice();
                    }
                }
            }

            return instance;
        }

        public string DeviceName
        {
            // Backed by local settings, so the name persists across runs and assigning it writes
            // through.
            get => LocalSettingManager.QuickConnectDeviceName;
            private set => LocalSettingManager.QuickConnectDeviceName = value;
        }

        public string DeviceIp { get; private set; }

        public string MacAddress { get; private set; }

        public bool IsConnected { get; set; }

        public string DeviceVersion { get; private set; }

        public string DeviceType { get; private set; }

        public string WhiteListDeviceId { get; private set; }

        public DeviceHeartbeatType HeartbeatType { get; private set; }

        public void UpdateDeviceId(string id)
        {
            WhiteListDeviceId = id;
        }

        /// <summary>
        /// Extra calls at a count of zero are ignored, so the count never goes negative and an
        /// unsubscribe happens only on the 1-to-0 step.
        /// </summary>
        public void StopScanning()
        {
            lock (inUseCountObj)
            {
                if (inUseCount > 0)
                {
                    inUseCount--;
                    if (inUseCount == 0)
                    {
                        DeviceHeartbeatManager.HeartbeatChangingEvent -= OnDeviceHeartbeatChange;
                    }
                }
            }
        }

        /// <summary>
        /// Only the call that raises the count from 0 to 1 subscribes. The remove before the add
        /// keeps the handler from being attached twice.
        /// </summary>
        public void StartScanning()
        {
            lock (inUseCountObj)
            {
                inUseCount++;
                if (inUseCount > 1)
                {
                    return;
                }

                DeviceHeartbeatManager.HeartbeatChangingEvent -= OnDeviceHeartbeatChange;
                DeviceHeartbeatManager.HeartbeatChangingEvent += OnDeviceHeartbeatChange;
            }
        }

        public async Task<ProjectingResult> StartProjecting()
        {
            // Starts as Fail, so any path that does not set Success reports failure.
            ProjectingResult projectFixedState = ProjectingResult.Fail;

            DeviceInformation device = null;
            try
            {
                device = await DeviceInformation.CreateFromIdAsync(WhiteListDeviceId, new List<string>() { connectedProperty });
            }
            catch (Exception ex)
            {
                // An adapter id that can't be read is a failed projection, not an error for the caller
                ModernLogging.Info(logFlag, "Projecting fails as the device can't be read: " + ex.ToString());
            }

            if (device != null)
            {
                try
                {
                    ModernLogging.Info(logFlag, "StartProjecting");

                    await ProjectionManager.StartProjectingAsync(0, 0, device);
                    projectFixedState = ProjectingResult.Success;
                    
                    ModernLogging.Info(logFlag, "StartProjecting end");
                }
                catch (COMException ex)
                {
                    ModernLogging.Info(logFlag, "Projecting fails as COMException: " + ex.ToString());
                    projectFixedState = ProjectingResult.Fail;

                    ModernLogging.Info(logFlag, "To be confirmed - projecting fail");
                    // A COMException is not taken as final. The device is re-read once per
                    // interval until it reports connected (Success), until it reports no property,
                    // throws, or is null (Fail), or until the timer fires. For example, with a 10
                    // s timer and a 1000 ms step, about ten checks run before the loop gives up
                    // with Fail.
                    isCheckingStatus = true;
                    statusCheckTimer.Start();

                    // Ends either through a break or through the timer tick clearing the flag. In
                    // the tick case the result stays Fail.
                    while (isCheckingStatus)
                    {
                        await Task.Delay(Constants.ProjectFailCheckIntervalMilliseconds);
                        ModernLogging.Info(logFlag, "To be confirmed - in loop");
                        // Read fresh on each pass, so the Connected value reflects the current
                        // state rather than the state at the first lookup.
                        var deviceForCheck = await DeviceInformation.CreateFromIdAsync(WhiteListDeviceId, new List<string>() { connectedProperty });
                        if (deviceForCheck != null)
                        {
                            try
                            {
                                var isConnected = deviceForCheck.Properties[connectedProperty];
                                if (isConnected != null)
                                {
                                    // A true value stops the timer so it cannot tick later, and
                                    // ends polling with Success. A false value waits another
                                    // interval.
                                    if (Convert.ToBoolean(isConnected))
                                    {
                                        ModernLogging.Info(logFlag, "To be confirmed - projecting success, stop.");
                                        projectFixedState = ProjectingResult.Success;
                                        statusCheckTimer.Stop();

                                        break;
                                    }
                                    else
                                    {
                                        ModernLogging.Info(logFlag, "To be confirmed - device is not connected, continue.");
                                    }
                                }
                                else
                                {
                                    ModernLogging.Info(logFlag, "To be confirmed - project is failed as property=null, stop.");
                                    statusCheckTimer.Stop();

                                    break;
                                }

                                continue;
                            }
                            catch (Exception)
                            {
                                ModernLogging.Info(logFlag, "To be confirmed - project is failed as exception, stop.");
                                statusCheckTimer.Stop();

                                break;
                            }
                        }
                        else
                        {
                            ModernLogging.Info(logFlag, "To be confirmed - project is failed as device=null, stop.");
                            statusCheckTimer.Stop();

                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception other than a COMException from the projection call is logged,
                    // and the result is set to Success.
                    ModernLogging.Info(logFlag, "Projecting success with Exception: " + ex.ToString());
                    projectFixedState = ProjectingResult.Success;
                }
            }
            else
            {
                projectFixedState = ProjectingResult.Fail;
            }

            return projectFixedState;
        }

        /// <summary>
        /// Clearing the flag ends the polling loop at its next check, and stopping the timer makes
        /// it fire once per projection attempt.
        /// </summary>
        private void OnStatusCheckTimer(object sender, EventArgs e)
        {
            isCheckingStatus = false;
            statusCheckTimer.Stop();
        }

        private void OnDeviceHeartbeatChange(DeviceHeartbeatData data)
        {
            ModernLogging.Info(logFlag, $"Heartbeat ({data.HeartbeatType}), {data.DongleName} , {data.DeviceStatus}, HDMIActive {data.HDMIActiveStatus}, {data.ModelName}, IP {data.IPAddress}, Mac {data.BTMacAddress}");

            // Heartbeats without a Bluetooth MAC change nothing and raise no event.
            if ((data != null) && (!string.IsNullOrEmpty(data.BTMacAddress)))
            {
                DeviceConnectionStatus status = data.DeviceStatus;
                HeartbeatType = data.HeartbeatType;
                MacAddress = data.BTMacAddress;
                // IP, firmware version and model are refreshed only on Connected heartbeats. Other
                // statuses just clear IsConnected and keep the last values, so DeviceType still
                // names the last connected model.
                if (DeviceConnectionStatus.Connected == status)
                {
                    IsConnected = true;
                    DeviceIp = data.IPAddress;
                    DeviceVersion = data.FirmwareVersion;
                    DeviceType = data.ModelName;
                    // The saved name changes only when this MAC appears within the whitelisted
                    // device id, so heartbeats from other adapters do not rename it.
                    if (WhiteListDeviceId.Contains(data.BTMacAddress))
                    {
                        DeviceName = data.DongleName;
                    }
                }
                else
                {
                    IsConnected = false;
                }

                deviceStatus = status;

                // The lock serializes event raises. Handlers run while it is held, so a handler
                // that blocks delays every later raise.
                lock (statusChangeEventObj)
                {
                    ModernLogging.Info(logFlag, $"trigger DeviceStatusChangeEvent for {deviceStatus} of {DeviceName}");
                    DeviceStatusChangeEvent?.Invoke(deviceStatus);
                }
            }
        }

        /// <summary>
        /// Signature for DeviceStatusChangeEvent subscribers, which receive the status from the
        /// latest heartbeat.
        /// </summary>
        public delegate void DeviceStatusChangeHandler(DeviceConnectionStatus status);
    }
}
