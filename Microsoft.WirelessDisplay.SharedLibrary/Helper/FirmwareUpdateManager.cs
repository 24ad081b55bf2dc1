/*
 * Wraps a FirmwareUploadManager for one device provider and turns its raw progress callbacks into
 * UpdateProgressChangedEvent notifications that carry a typed state and error. Start swaps in the
 * given provider and refuses when the static IsUpdatingFirmware flag is already set. Otherwise it
 * runs the upload's Update on a thread-pool task, and on success it sets the flag and announces
 * ReceivingUpdateImageFile at 0. The progress handler clears the flag again when a callback
 * carries an error or progress reaches 100. The static flags are shared by every instance, while
 * the progress fields belong to each instance.
 */
using Microsoft.WirelessDisplay.SharedLibrary.Common;
using Microsoft.WirelessDisplay.SharedLibrary.Helper.Exceptions;
using Microsoft.WirelessDisplay.SharedLibrary.Logging;
using Microsoft.WirelessDisplay.SharedLibrary.Models.Base;
using System;
using System.Threading.Tasks;

namespace Microsoft.WirelessDisplay.SharedLibrary.Helper
{
    public class FirmwareUpdateManager
    {
        /// <summary>
        /// Created in the constructor and subscribed once, so every progress callback from any
        /// later Update run reaches OnFirmwareUpdateProgress.
        /// </summary>
        private FirmwareUploadManager fwUploadManager;

        /// <summary>
        /// Static, so one update in progress blocks Start on every FirmwareUpdateManager instance.
        /// </summary>
        public static bool IsUpdatingFirmware { get; set; }
        public static bool IsFirmwareHoldReboot { get; set; }
        public static bool IsEnableAutoUpdate { get; set; }
        public static bool IsUpdateFileReady { get; set; }
        public static bool IsFirmwareReadyToUpdate { get; set; }
        /// <summary>
        /// Last progress percent, stored after each callback has been forwarded.
        /// </summary>
        public int CurrentUpdateProgressValue { get; set; }
        public UpdateProgressState CurrentUpdateState { get; set; }

        public enum DeviceResult { Allowed, Denied }

        public FirmwareUpdateManager(DeviceProviderBase provider)
        {
            CurrentUpdateState = UpdateProgressState.None;
            CurrentUpdateProgressValue = 0;
            this.fwUploadManager = new FirmwareUploadManager();
            this.fwUploadManager.UpdateDeviceProvider(provider);
            this.fwUploadManager.UpdateProgresEvent += OnFirmwareUpdateProgress;
        }

        public delegate void UpdateProgressChangedHandler(uint updateProgress, UpdateProgressState state, DeviceCommunicationErrorType error);
        public event UpdateProgressChangedHandler UpdateProgressChangedEvent;

        /// <summary>
        /// Runs the upload directly, with none of Start's guard or flag changes; being async void,
        /// callers cannot await it.
        /// </summary>
        public async void RetrieveFirmwareUpdateProgress()
        {
            await Task.Run(() => { this.fwUploadManager.Update(); });
        }

        public async Task<DeviceResult> Start(DeviceProviderBase provider)
        {
            // The provider is replaced before the guard, so even a denied call changes which
            // device later runs use.
            this.fwUploadManager.UpdateDeviceProvider(provider);

            if (IsUpdatingFirmware == true)
            {
                return DeviceResult.Denied;
            }

            var deviceTriggerResult = DeviceResult.Allowed;
            await Task.Run(() =>
            {
                try
                {
                    fwUploadManager.Update();
                }
                catch (Exception e)
                {
                    deviceTriggerResult = DeviceResult.Denied;
                    ModernLogging.Debug("run firmware update task:",e);
                }
            });

            // Cleared first, then set again only on the Allowed path below.
            IsUpdatingFirmware = false;

            switch (deviceTriggerResult)
            {
                case DeviceResult.Allowed:
                    IsUpdatingFirmware = true;
                    // Subscribers are notified before CurrentUpdateProgressValue and
                    // CurrentUpdateState are reset.
                    this.UpdateProgressChangedEvent?.Invoke(0, UpdateProgressState.ReceivingUpdateImageFile, DeviceCommunicationErrorType.None);
                    this.CurrentUpdateProgressValue = 0;
                    this.CurrentUpdateState = UpdateProgressState.ReceivingUpdateImageFile;
                    break;

                case DeviceResult.Denied:
                    break;
                default:
                    ModernLogging.Info("Start update task error: DeviceTriggerResult-", deviceTriggerResult);
                    break;
            }

            return deviceTriggerResult;
        }

        /// <summary>
        /// Casts the upload's integer UpdateError straight to the enum, then lets a "Failed" task
        /// status override it. "Failed" is set only by Update's general catch. Example: UpdateError
        /// 0 with TaskStatus "Working" gives None.
        /// </summary>
        private DeviceCommunicationErrorType GetUpdateState()
            {
             DeviceCommunicationErrorType updateState = DeviceCommunicationErrorType.None;

            updateState = (DeviceCommunicationErrorType)this.fwUploadManager.UpdateError;
            if (this.fwUploadManager.TaskStatus == "Failed")
            {
                updateState = DeviceCommunicationErrorType.UpdateFirmwareUpdateTaskCrash;
            }

            return updateState;
        }

        /// <summary>
        /// The error is computed only when a subscriber exists, so clearing the flag on error
        /// happens only inside that check. Reaching 100 clears it regardless.
        /// </summary>
        private void OnFirmwareUpdateProgress(uint progress, int state)
        {
            if (this.UpdateProgressChangedEvent != null)
            {
                DeviceCommunicationErrorType UpdateState = GetUpdateState();

                this.UpdateProgressChangedEvent.Invoke(progress, (UpdateProgressState)state, UpdateState);
                if (UpdateState != DeviceCommunicationErrorType.None)
                {
                    IsUpdatingFirmware = false;
                }
            }

            if (progress == 100)
            {
                IsUpdatingFirmware = false;
            }

            // Stored after the event, so handlers reading CurrentUpdateProgressValue during the
            // event still see the previous value.
            this.CurrentUpdateProgressValue = (int)progress;
        }
    }
}
