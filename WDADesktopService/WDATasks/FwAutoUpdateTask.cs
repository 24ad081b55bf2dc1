/*
 * Keeps a connected display adapter's firmware current without user action, and tracks each update
 * across the reboot that completes it. StartTask subscribes AutoUpdateOnDeviceStatusChange to the
 * static device status event and starts scanning. Each Connected report runs one AutoUpdate pass,
 * which detaches the handler, waits, and re-attaches it at the end. A pass uploads the locally
 * cached firmware and signature when the adapter is in the app's history, runs an older version
 * and no manual update holds the shared heartbeat. It then polls the adapter until an outcome is
 * reported or a DispatcherTimer cancels the upload. A successful upload is kept as JSON in a
 * pending-reboot list; on a later connection that entry updates the app history and is removed.
 */
using Microsoft.WirelessDisplay.SharedLibrary.Common;
using Microsoft.WirelessDisplay.SharedLibrary.Helper;
using Microsoft.WirelessDisplay.SharedLibrary.Helper.Exceptions;
using Microsoft.WirelessDisplay.SharedLibrary.Helpers;
using Microsoft.WirelessDisplay.SharedLibrary.Logging;
using Microsoft.WirelessDisplay.SharedLibrary.Models;
using Microsoft.WirelessDisplay.SharedLibrary.Models.Base;
using Microsoft.WirelessDisplay.SharedLibrary.Telemetry;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using Windows.Storage;
using System.Timers;
using System;
using System.Windows.Threading;
using WDADesktopService.Helpers;
using WDADesktopService.WdaServiceStates;

namespace WDADesktopService.WDATasks
{
    /// <summary>
    /// One instance drives the whole flow. Its flags describe the current connection and are reset
    /// whenever the status event reports anything other than Connected.
    /// </summary>
    public class FwAutoUpdateTask : WDATask
    {
        /// <summary>
        /// Prefix passed to every ModernLogging call in this class, so auto-update entries can be
        /// filtered.
        /// </summary>
        private const string logFlag = "####AutoUpdate";
        /// <summary>
        /// Shared QuickConnectDevice singleton. Its IsConnected, MacAddress, DeviceType, DeviceName
        /// and DeviceVersion are read afresh at each step of a pass.
        /// </summary>
        private QuickConnectDevice autoUpdateDevice;

        /// <summary>
        /// Set once this connection needs no further firmware attempt: the upload has started, the
        /// device type is excluded, or the adapter already reports an update state. Cleared when a
        /// non-Connected status arrives.
        /// </summary>
        private bool isDeviceAutoUpdated = false;
        /// <summary>
        /// Guards the pending-reboot history check so it runs once per connection; it is reset
        /// together with isDeviceAutoUpdated.
        /// </summary>
        private bool isHistoryUpdated = false;
        /// <summary>
        /// Cached firmware version filled in by IsDeviceVersionLower. It is later stored in the
        /// pending-reboot entry and reported as FwVersionToBeUpdated.
        /// </summary>
        private string newVersion;

        /// <summary>
        /// Set only by OnFirmwareUploadingTimeout. The polling loop in AutoUpdate exits when it
        /// sees this flag, and telemetry reports 3 for it when no upload result arrived.
        /// </summary>
        private bool isFwUploadingTimeout = false;
        /// <summary>
        /// Bounds a single upload. It is started just before the upload and stopped either when
        /// polling sees a final state or when its own tick fires.
        /// </summary>
        private DispatcherTimer fwUploadingTimeoutTimer = new DispatcherTimer();

        /// <summary>
        /// Maps a MAC address to the time firmware-version telemetry was last sent for that
        /// adapter; StartTask clears it.
        /// </summary>
        private Dictionary<string, DateTimeOffset> telemetrySentList = new Dictionary<string, DateTimeOffset>();

        /// <summary>
        /// Wires the timeout timer once. The interval is fixed at FirmwareUploadingTimeoutSeconds
        /// and the handler stays attached for the object's lifetime, so each upload only needs
        /// Start.
        /// </summary>
        public FwAutoUpdateTask()
        {
            LocalSettingName = "IsKeepAdapterUpToDate";
            autoUpdateDevice = QuickConnectDevice.GetInstance();

            this.fwUploadingTimeoutTimer.Interval = TimeSpan.FromSeconds(Helpers.Constants.FirmwareUploadingTimeoutSeconds);
            this.fwUploadingTimeoutTimer.Tick += OnFirmwareUploadingTimeout;
        }

        /// <summary>
        /// Resets the per-connection flags and the telemetry history, so a restarted task
        /// re-evaluates every adapter from scratch.
        /// </summary>
        public override void StartTask()
        {
            ModernLogging.Info(logFlag, "StartTask");

            this.isDeviceAutoUpdated = false;
            this.isHistoryUpdated = false;
            this.telemetrySentList.Clear();

            // Removing before adding keeps the handler attached only once, even if StartTask runs
            // twice or a pass left it attached. The event is static, so a second attachment would
            // run AutoUpdate twice per report.
            QuickConnectDevice.DeviceStatusChangeEvent -= AutoUpdateOnDeviceStatusChange;
            QuickConnectDevice.DeviceStatusChangeEvent += AutoUpdateOnDeviceStatusChange;

            autoUpdateDevice.StartScanning();

            base.StartTask();
        }

        /// <summary>
        /// Detaches the handler before scanning stops. A pass already waiting in AutoUpdate is not
        /// cancelled, but it checks Status after its delay and does nothing further unless the task
        /// is still Running.
        /// </summary>
        public override void StopTask()
        {
            ModernLogging.Info(logFlag, "StopTask");

            QuickConnectDevice.DeviceStatusChangeEvent -= AutoUpdateOnDeviceStatusChange;

            autoUpdateDevice.StopScanning();
            base.StopTask();
        }

        /// <summary>
        /// Connected starts a pass. Any other status clears both flags, so the next connection,
        /// including the same adapter after its reboot, gets a fresh firmware and history check.
        /// </summary>
        private void AutoUpdateOnDeviceStatusChange(DeviceConnectionStatus status)
        {
            if (status == DeviceConnectionStatus.Connected)
            {
                AutoUpdate();
            }
            else
            {
                isDeviceAutoUpdated = false;
                isHistoryUpdated = false;
            }
        }

        /// <summary>
        /// Runs one pass per Connected report in three stages: firmware upload, the pending-reboot
        /// history update, and firmware-version telemetry.
        /// </summary>
        private async void AutoUpdate()
        {
            ModernLogging.Info(logFlag, "AutoUpdate");

            // Status reports are not handled while the pass runs, including ones that would reset
            // the flags. The handler is re-attached at the end of the Running branch.
            QuickConnectDevice.DeviceStatusChangeEvent -= AutoUpdateOnDeviceStatusChange;
            // Waits FwAutoUpdateSleepingSeconds, converted to milliseconds, before the device is
            // examined. A StopTask during this wait is caught by the Status check that follows.
            await Task.Delay(Helpers.Constants.FwAutoUpdateSleepingSeconds * 1000);

            if (this.Status == TaskStatus.Running)
            {
                // Only the approved adapter is updated; a Connected report comes from any adapter
                if (autoUpdateDevice.IsConnected && autoUpdateDevice.WhiteListDeviceId?.Contains(autoUpdateDevice.MacAddress) == true)
                {
                    ModernLogging.Info(logFlag, "Device is connected. Begin.");

                    // Skipped once this connection has been handled, so repeated Connected reports
                    // without a disconnect do not upload again.
                    if (!isDeviceAutoUpdated)
                    {
                        ModernLogging.Info(logFlag, "Try to update fw, device type is " + autoUpdateDevice.DeviceType + ".");

                        // Types Type_S and Gen-1.5 never take an automatic update; the else branch
                        // marks them handled.
                        if ((autoUpdateDevice.DeviceType != "Type_S") && (autoUpdateDevice.DeviceType != "Gen-1.5"))
                        {
                            // IsDeviceInAppHistory runs first and short-circuits, so newVersion is
                            // only refreshed for adapters the app already knows.
                            if (IsDeviceInAppHistory() && IsDeviceVersionLower())
                            {
                                // The configuration for this device type names the firmware and
                                // signature files held in the app's local folder.
                                var config = ConfigurationInfoBase.GetConfigByVersionType(autoUpdateDevice.DeviceType);
                                var firmwareFileName = config.GetConfigurationValue(DeviceConfigData.ConfigurationType.DownloadFirmwareFileName);
                                var signatureFileName = config.GetConfigurationValue(DeviceConfigData.ConfigurationType.DownloadSignatureFileName);

                                var storageFolder = ApplicationData.Current.LocalFolder;
                                var signature = await storageFolder.TryGetItemAsync(signatureFileName);
                                var firmware = await storageFolder.TryGetItemAsync(firmwareFileName);
                                var firmwareTemp = await storageFolder.TryGetItemAsync(firmwareFileName + ".cachedTemp");
                                // Both files must exist and no firmwareFileName.cachedTemp may
                                // exist. Example: firmware and signature present plus the temp
                                // file gives false. The pass then goes on to history and telemetry
                                // with isDeviceAutoUpdated still false, so the next Connected
                                // report tries again.
                                var isFwDownloaded = (signature != null) && (firmware != null) && (firmwareTemp == null);

                                ModernLogging.Info(logFlag, string.Format("IsFwDownloaded is {0}. signature is {1}, firmware is {2}, firmwareTemp is {3}", isFwDownloaded, signature != null, firmware != null, firmwareTemp != null));

                                if (isFwDownloaded)
                                {
                                    // verify that no other process is doing the firmware update:
                                    var deviceStatus = await GetDeviceState();
                                    // Any state other than None means the adapter already reports
                                    // update activity. This connection is marked handled and no
                                    // upload is attempted.
                                    if (deviceStatus == UpdateProgressState.None)
                                    {
                                        // Ownership handshake with the manual updater through
                                        // shared local settings: the manual heartbeat must be
                                        // older than FwManualUpdateHeartbeatTimeoutSeconds.
                                        // Example: with a timeout of T seconds and a heartbeat
                                        // written T+5 seconds ago, the difference T+5 exceeds T
                                        // and the check passes.
                                        var checkHeartbeat1 = DateTimeOffset.Now;
                                        ModernLogging.Info(logFlag, string.Format("EXE heartbeat1 {0}, App heartbeat {1}.", checkHeartbeat1, LocalSettingManager.FwManualUpdateHeartbeat));

                                        if ((checkHeartbeat1 - LocalSettingManager.FwManualUpdateHeartbeat).TotalSeconds > Microsoft.WirelessDisplay.SharedLibrary.Common.Constants.FwManualUpdateHeartbeatTimeoutSeconds)
                                        {
                                            // The check is repeated with a fresh time right before
                                            // the claim, and only then is FwAutoUpdateHeartbeat
                                            // written. This narrows the window in which a manual
                                            // update could start between the read and the claim.
                                            var checkHeartbeat2 = DateTimeOffset.Now;
                                            ModernLogging.Info(logFlag, string.Format("EXE heartbeat2 {0}, App heartbeat {1}.", checkHeartbeat2, LocalSettingManager.FwManualUpdateHeartbeat));

                                            if ((checkHeartbeat2 - LocalSettingManager.FwManualUpdateHeartbeat).TotalSeconds > Microsoft.WirelessDisplay.SharedLibrary.Common.Constants.FwManualUpdateHeartbeatTimeoutSeconds)
                                            {
                                                LocalSettingManager.FwAutoUpdateHeartbeat = checkHeartbeat2;
                                                ModernLogging.Info(logFlag, string.Format("EXE takes the ownership, new heartbeat {0}. - Double check", checkHeartbeat2));

                                                // The files checked above, named by this adapter's own configuration
                                                var firmwareFileContent = await FileHelper.GetFileByteContentFromStorageFile(firmwareFileName);
                                                var signatureFileContent = await FileHelper.GetFileByteContentFromStorageFile(signatureFileName);
                                                // Keyed by file name, which is the form
                                                // UploadFirmware takes.
                                                var files = new Dictionary<string, byte[]>
                                                {
                                                    { firmwareFileName, firmwareFileContent },
                                                    { signatureFileName, signatureFileContent }
                                                };

                                                // A new provider for this device type. With an empty
                                                // IPAddress the upload is skipped and
                                                // isDeviceAutoUpdated stays false, so a later
                                                // Connected report retries.
                                                var provider = DeviceProviderBase.CreateDeviceProviderByDeviceType(this.autoUpdateDevice.DeviceType);

                                                if (!string.IsNullOrEmpty(provider.IPAddress))
                                                {
                                                    // Marked handled before uploading, so a failed or
                                                    // timed-out upload is not retried on the same
                                                    // connection.
                                                    this.isDeviceAutoUpdated = true;
                                                    ModernLogging.Info(logFlag, ">>> Start fw update at " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                                                    // The flag is cleared before the timer starts, so a
                                                    // timeout left over from an earlier upload does not
                                                    // end this loop at once.
                                                    this.isFwUploadingTimeout = false;
                                                    this.fwUploadingTimeoutTimer.Start();

                                                    // Stays InvalidErrorType unless the upload callback
                                                    // reports a result; the lambda assigns it from the
                                                    // thread-pool task.
                                                    var updateResult = DeviceCommunicationErrorType.InvalidErrorType;
                                                    // The upload runs on the thread pool and is not
                                                    // awaited. The outcome is learned by polling the
                                                    // adapter below, with the timer as the upper bound.
                                                    var firmwareUploadingTask = Task.Run(async () =>
                                                    {
                                                        TelemetryDataManager.RecordTime("FwBinaryPostCompleteInMilisecond", false);
                                                        await provider.UploadFirmware(files, (DeviceCommunicationErrorType result) => updateResult = result, true);
                                                        TelemetryDataManager.RecordTime("FwBinaryPostCompleteInMilisecond", true);
                                                    });

                                                    var progressState = UpdateProgressState.None;
                                                    // Each round waits FirmwareUpdateStateQuerySeconds,
                                                    // then queries the adapter. The loop ends on
                                                    // UpdateSucceedHoldReboot or
                                                    // UpdateFailedDelaySecondTimePrepareReboot, or once
                                                    // the timer has set isFwUploadingTimeout, which is
                                                    // only seen at the top of the next round.
                                                    while (!this.isFwUploadingTimeout)
                                                    {
                                                        await Task.Delay(Helpers.Constants.FirmwareUpdateStateQuerySeconds * 1000);
                                                        var updateState = await provider.RetrieveFirmwareUpdateState();
                                                        progressState = (UpdateProgressState)updateState.State;
                                                        if ((progressState == UpdateProgressState.UpdateSucceedHoldReboot) || (progressState == UpdateProgressState.UpdateFailedDelaySecondTimePrepareReboot))
                                                        {
                                                            ModernLogging.Info(logFlag, string.Format("Fw update complete. fwUploadingTimeoutTimer.Stop. progressState is {0}, updateResult is {1}", progressState, updateResult));
                                                            this.fwUploadingTimeoutTimer.Stop();
                                                            break;
                                                        }
                                                    }

                                                    // Only the success state records a pending reboot.
                                                    // The UI state is switched for this device name, the
                                                    // auto-update heartbeat is released, and the adapter
                                                    // is added to the pending list with the version it
                                                    // should report after reboot.
                                                    if (progressState == UpdateProgressState.UpdateSucceedHoldReboot)
                                                    {
                                                        ModernLogging.Info(logFlag, "Device is pending reboot, set PendingRebootState.");

                                                        var manager = QuickConnectStateManager.GetInstance();
                                                        manager.SetState(new PendingRebootState(), this.autoUpdateDevice.DeviceName);
                                                        manager.UpdateUI();

                                                        // MinValue makes this heartbeat as old as possible,
                                                        // which releases ownership for any reader that
                                                        // compares against it.
                                                        LocalSettingManager.FwAutoUpdateHeartbeat = DateTimeOffset.MinValue;

                                                        this.AddPendingRebootDevice(new PendingRebootDeviceInformation()
                                                        {
                                                            Name = this.autoUpdateDevice.DeviceName,
                                                            Type = this.autoUpdateDevice.DeviceType,
                                                            MacAddress = this.autoUpdateDevice.MacAddress,
                                                            NewVersion = this.newVersion
                                                        });
                                                    }

                                                    ModernLogging.Info(logFlag, "<<< Finish fw update at " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ", result " + progressState);
                                                    // These telemetry fields are recorded for every
                                                    // upload attempt, whatever the outcome;
                                                    // FwUpdateResult is set by the first matching branch
                                                    // below.
                                                    TelemetryDataManager.SetRecordData("ActiveAdapterID", ConfigurationInfoBase.CurrentDeviceConfig.TelemetryName);
                                                    TelemetryDataManager.SetRecordData("UpdateMode", (TelemetryInfo.FwUpdateMode.Auto));
                                                    TelemetryDataManager.SetRecordData("FwVersionBeforeUpdate", this.autoUpdateDevice.DeviceVersion);
                                                    TelemetryDataManager.SetRecordData("FwVersionToBeUpdated", this.newVersion);

                                                    // Priority: success gives 0; otherwise a callback
                                                    // error mapped by the switch; otherwise 3 for
                                                    // timeout; otherwise -5 for the delayed-failure
                                                    // state. Example: the timer fires and the callback
                                                    // never ran, so updateResult is InvalidErrorType and
                                                    // isFwUploadingTimeout is true, giving 3.
                                                    if (progressState == UpdateProgressState.UpdateSucceedHoldReboot)
                                                    {
                                                        TelemetryDataManager.SetRecordData("FwUpdateResult", 0);
                                                    }
                                                    else if (updateResult != DeviceCommunicationErrorType.InvalidErrorType)
                                                    {
                                                        // Error types not listed fall to the default case
                                                        // and share -5 with FirmwareUpdateError.
                                                        switch (updateResult)
                                                        {
                                                            case DeviceCommunicationErrorType.FirmwareUpdateAborted:
                                                                TelemetryDataManager.SetRecordData("FwUpdateResult", -9);
                                                                break;
                                                            case DeviceCommunicationErrorType.FirmwareIsProcessingLastFirmwareUpdate:
                                                                TelemetryDataManager.SetRecordData("FwUpdateResult", -13);
                                                                break;
                                                            case DeviceCommunicationErrorType.FirmwareUpdateError:
                                                                TelemetryDataManager.SetRecordData("FwUpdateResult", -5);
                                                                break;
                                                            case DeviceCommunicationErrorType.FirmwareUpdateImageContentError:
                                                                TelemetryDataManager.SetRecordData("FwUpdateResult", -1);
                                                                break;
                                                            case DeviceCommunicationErrorType.WriteToRamError:
                                                                TelemetryDataManager.SetRecordData("FwUpdateResult", -2);
                                                                break;
                                                            case DeviceCommunicationErrorType.HttpServerNotResponse:
                                                                TelemetryDataManager.SetRecordData("FwUpdateResult", 3);
                                                                break;
                                                            default:
                                                                TelemetryDataManager.SetRecordData("FwUpdateResult", -5);
                                                                break;
                                                        }
                                                    }
                                                    else if (this.isFwUploadingTimeout)
                                                    {
                                                        TelemetryDataManager.SetRecordData("FwUpdateResult", 3);
                                                    }
                                                    else if (progressState == UpdateProgressState.UpdateFailedDelaySecondTimePrepareReboot)
                                                    {
                                                        TelemetryDataManager.SetRecordData("FwUpdateResult", -5);
                                                    }

                                                    // One telemetry event per upload attempt, carrying
                                                    // all the fields recorded above.
                                                    TelemetryInfo.SendFwUpdate();
                                                }
                                            }
                                            else
                                            {
                                                // The manual updater renewed its heartbeat between
                                                // the two checks. The upload is skipped and
                                                // isDeviceAutoUpdated stays false, so a later
                                                // Connected report retries.
                                                ModernLogging.Info(logFlag, string.Format("APP takes the ownership. Heartbeat diff is {0}s - Double check", (checkHeartbeat2 - LocalSettingManager.FwManualUpdateHeartbeat).TotalSeconds));
                                            }
                                        }
                                        else
                                        {
                                            // The manual updater still holds ownership. The upload
                                            // is skipped and isDeviceAutoUpdated stays false, so a
                                            // later Connected report retries.
                                            ModernLogging.Info(logFlag, string.Format("APP takes the ownership. Heartbeat diff is {0}s", (checkHeartbeat1 - LocalSettingManager.FwManualUpdateHeartbeat).TotalSeconds));
                                        }
                                    }
                                    else
                                    {
                                        ModernLogging.Info(logFlag, string.Format("Device is {0}, don't check any more.", deviceStatus));
                                        this.isDeviceAutoUpdated = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            ModernLogging.Info(logFlag, "Device doesn't support auto-udpate, don't check any more.");
                            this.isDeviceAutoUpdated = true;
                        }
                    }

                    // This stage runs once per connection, whether or not firmware was uploaded in
                    // this pass. It completes an earlier update after the adapter has rebooted and
                    // reconnected.
                    if (!isHistoryUpdated)
                    {
                        ModernLogging.Info(logFlag, "Try to update device history.");
                        isHistoryUpdated = true;

                        var pendingRebootDeviceList = GetPendingRebootDeviceList();

                        PendingRebootDeviceInformation pendingRebootDevice = null;
                        if (pendingRebootDeviceList.Count > 0)
                        {
                            // Matched by MAC address and device type, while AddPendingRebootDevice
                            // replaces entries by name and type.
                            pendingRebootDevice = pendingRebootDeviceList.FirstOrDefault(c => (c.MacAddress == this.autoUpdateDevice.MacAddress) && (c.Type == this.autoUpdateDevice.DeviceType));
                        }

                        // The entry is used only when the version helper accepts the recorded
                        // NewVersion against the version the adapter now reports, with its third
                        // argument true. Otherwise the entry stays for a later connection.
                        if ((pendingRebootDevice != null) && VersionNumberHelper.IsTargetVersionNewerThanSourceVersion(pendingRebootDevice.NewVersion, this.autoUpdateDevice.DeviceVersion, true))
                        {
                            ModernLogging.Info(logFlag, "Update history of " + pendingRebootDevice.Name + ". The recorded Ver is " + pendingRebootDevice.NewVersion + " and device Ver is " + this.autoUpdateDevice.DeviceVersion);
                            this.UpdateAppHistory(this.autoUpdateDevice.DeviceVersion);
                            pendingRebootDeviceList.Remove(pendingRebootDevice);
                            // The shortened list is serialized back so the entry is not applied
                            // again.
                            LocalSettingManager.PendingRebootDeviceList = Serialize(pendingRebootDeviceList);
                        }
                    }
                }

                // Version telemetry per MAC address: sent on the first pass for an adapter, then
                // again once the year or day-of-year has grown since the last send. Example: last
                // sent on day 40, a pass on day 41 sends, another pass on day 40 does not.
                if (this.telemetrySentList.ContainsKey(this.autoUpdateDevice.MacAddress))
                {
                    var now = DateTimeOffset.Now;
                    var last = this.telemetrySentList[this.autoUpdateDevice.MacAddress];
                    if ((now.Year > last.Year) || (now.DayOfYear > last.DayOfYear))
                    {
                        await this.SendFwVersionInField();
                        this.telemetrySentList[this.autoUpdateDevice.MacAddress] = DateTimeOffset.Now;
                    }
                }
                else
                {
                    await this.SendFwVersionInField();
                    this.telemetrySentList[this.autoUpdateDevice.MacAddress] = DateTimeOffset.Now;
                }

                // Re-attached only on the Running path. When the task is no longer Running, the
                // handler stays detached.
                QuickConnectDevice.DeviceStatusChangeEvent += AutoUpdateOnDeviceStatusChange;
            }
            else
            {
                ModernLogging.Info(logFlag, string.Format("Task status is {0}, task is completed.", this.Status));
            }
        }

        /// <summary>
        /// Queries the adapter through a new provider for the current device type and casts its
        /// numeric State to UpdateProgressState. It is used before an upload and for the
        /// pending-restart telemetry.
        /// </summary>
        private async Task<UpdateProgressState> GetDeviceState()
        {
            var deviceState = await DeviceProviderBase.CreateDeviceProviderByDeviceType(autoUpdateDevice.DeviceType).RetrieveFirmwareUpdateState();
            ModernLogging.Info(logFlag, string.Format("GetDeviceState return {0}", deviceState.State));
            return (UpdateProgressState)deviceState.State;
        }

        /// <summary>
        /// Reads the cached firmware version for this device type and stores it in newVersion as a
        /// side effect. Returns true when the helper judges it newer than the adapter's version,
        /// for example when the adapter runs an older build than the cached one.
        /// </summary>
        private bool IsDeviceVersionLower()
        {
            var localSettingManager = LocalSettingManager.GetInstance(ConfigurationInfoBase.GetConfigByVersionType(autoUpdateDevice.DeviceType));
            this.newVersion = localSettingManager.LocalCachedFirmwareVersion;
            var ret = VersionNumberHelper.IsTargetVersionNewerThanSourceVersion(autoUpdateDevice.DeviceVersion, this.newVersion);
            ModernLogging.Info(logFlag, string.Format("IsDeviceVersionLower returns {0}. (LocalCachedFirmwareVersion {1}, DeviceVersion {2})", ret, localSettingManager.LocalCachedFirmwareVersion, autoUpdateDevice.DeviceVersion));
            return ret;
        }

        /// <summary>
        /// Returns a new empty list when the setting is null or empty; otherwise it returns
        /// whatever Deserialize produces from the stored JSON.
        /// </summary>
        private IList<PendingRebootDeviceInformation> GetPendingRebootDeviceList()
        {
            IList<PendingRebootDeviceInformation> pendingRebootList;
            var json = LocalSettingManager.PendingRebootDeviceList;

            if (!string.IsNullOrEmpty(json))
            {
                pendingRebootList = Deserialize<PendingRebootDeviceInformation>(json);
            }
            else
            {
                pendingRebootList = new List<PendingRebootDeviceInformation>();
            }

            return pendingRebootList;
        }

        /// <summary>
        /// Replaces any entry with the same Name and Type before appending, so each name and type
        /// keeps one entry holding the latest target version. The whole list is then written back.
        /// </summary>
        private void AddPendingRebootDevice(PendingRebootDeviceInformation info)
        {
            var pendingRebootList = this.GetPendingRebootDeviceList();

            if (pendingRebootList.Count > 0)
            {
                var old = pendingRebootList.FirstOrDefault(c => (c.Name == info.Name) && (c.Type == info.Type));
                if (old != null)
                {
                    pendingRebootList.Remove(old);
                }
            }

            pendingRebootList.Add(info);
            LocalSettingManager.PendingRebootDeviceList = Serialize(pendingRebootList);
        }

        /// <summary>
        /// True when an app history entry has the same device type and device name.
        /// UpdateDeviceVersion is called before HistoryDevices is read.
        /// </summary>
        private bool IsDeviceInAppHistory()
        {
            bool ret = false;
            NotificationVersionHelper.UpdateDeviceVersion();
            foreach (DeviceInfoData deviceInfo in NotificationVersionHelper.HistoryDevices)
            {
                if ((deviceInfo.DeviceType == autoUpdateDevice.DeviceType) && (deviceInfo.DeviceName == autoUpdateDevice.DeviceName))
                {
                    ret = true;
                    break;
                }
            }

            ModernLogging.Info(logFlag, string.Format("IsDeviceInHistoryList returns {0}", ret));
            return ret;
        }

        /// <summary>
        /// Writes version into every history entry whose MAC address and type match the connected
        /// adapter and whose stored version differs; entries already at that version are left
        /// alone.
        /// </summary>
        private void UpdateAppHistory(string version)
        {
            NotificationVersionHelper.UpdateDeviceVersion();
            foreach (DeviceInfoData deviceInfo in NotificationVersionHelper.HistoryDevices)
            {
                if ((deviceInfo.MACAddress == autoUpdateDevice.MacAddress) && (deviceInfo.DeviceType == autoUpdateDevice.DeviceType) && (deviceInfo.Version != version))
                {
                    ModernLogging.Info(logFlag, "udpate device version to App history: NotificationVersionHelper.UpdateDeviceToHistoryDevice");
                    NotificationVersionHelper.UpdateDeviceToHistoryDevice(deviceInfo, version);
                }
            }
        }

        /// <summary>
        /// Runs on the timer's dispatcher thread. It asks a new provider to cancel the upload, sets
        /// the flag the polling loop checks, and stops the timer so it fires once per Start.
        /// </summary>
        private void OnFirmwareUploadingTimeout(object sender, EventArgs e)
        {
            ModernLogging.Info(logFlag, "OnFirmwareUploadingTimeout, cancel the fw update and stop timer.");

            var provider = DeviceProviderBase.CreateDeviceProviderByDeviceType(autoUpdateDevice.DeviceType);
            provider.CancelUpgradeFirmware();

            this.isFwUploadingTimeout = true;
            this.fwUploadingTimeoutTimer.Stop();
        }

        /// <summary>
        /// Reads a JSON array of T from the UTF-16 bytes of json, an encoding
        /// DataContractJsonSerializer detects on input. Any failure is logged and yields null, as
        /// does a result that is not an IList&lt;T&gt;.
        /// </summary>
        private static IList<T> Deserialize<T>(string json) where T : class
        {
            try
            {
                using (var stream = new MemoryStream(Encoding.Unicode.GetBytes(json)))
                {
                    var serializer = new DataContractJsonSerializer(typeof(List<T>));
                    return serializer.ReadObject(stream) as IList<T>;
                }
            }
            catch (Exception ex)
            {
                ModernLogging.Error(logFlag, ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Writes the runtime type of instance as JSON and reads it back as a string. The
        /// serializer writes UTF-8, which StreamReader reads by default, and failures are logged
        /// and give null.
        /// </summary>
        private static string Serialize(object instance)
        {
            try
            {
                using (var stream = new MemoryStream())
                {
                    var serializer = new DataContractJsonSerializer(instance.GetType());
                    serializer.WriteObject(stream, instance);
                    // The rewind is needed because WriteObject leaves the position at the end;
                    // without it ReadToEnd would return an empty string.
                    stream.Position = 0;
                    using (var reader = new StreamReader(stream))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                ModernLogging.Error(logFlag, ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Records whether the adapter is waiting for a reboot after a successful update, its
        /// current firmware version and the active adapter name, then sends the field-version
        /// event.
        /// </summary>
        private async Task SendFwVersionInField()
        {
            ModernLogging.Info(logFlag, "SendFwVersionInField");

            var status = await this.GetDeviceState();
            TelemetryDataManager.SetRecordData("PendingRestart", (status == UpdateProgressState.UpdateSucceedHoldReboot));
            TelemetryDataManager.SetRecordData("FwVersion", this.autoUpdateDevice.DeviceVersion);
            TelemetryDataManager.SetRecordData("ActiveAdapterID", ConfigurationInfoBase.CurrentDeviceConfig.TelemetryName);
            TelemetryInfo.SendFwVersionInField();
        }
    }
}
