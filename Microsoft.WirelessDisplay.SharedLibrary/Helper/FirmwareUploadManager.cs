/*
 * Drives one firmware update on the device. Unless the device already reports an update state, it
 * reads the downloaded firmware and the optional signature from storage and posts them through the
 * provider in the background. It then polls the device state every two seconds, forwarding
 * progress through UpdateProgresEvent until a reboot-prepare state or an error. Outcomes are
 * published in the public TaskStatus ("Working", "Completed", "Failed") and UpdateError fields,
 * which FirmwareUpdateManager reads. The upload callback and the polling loop share the stop and
 * exception flags. Telemetry for the outcome is sent, and a fresh upload then waits up to ten
 * minutes for the upload callback.
 */
using Microsoft.WirelessDisplay.SharedLibrary.Common;
using Microsoft.WirelessDisplay.SharedLibrary.Helper.Exceptions;
using Microsoft.WirelessDisplay.SharedLibrary.Logging;
using Microsoft.WirelessDisplay.SharedLibrary.Models;
using Microsoft.WirelessDisplay.SharedLibrary.Models.Base;
using Microsoft.WirelessDisplay.SharedLibrary.Telemetry;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.WirelessDisplay.SharedLibrary.Helper
{
    public class FirmwareUploadManager
    {
        public delegate void UpdateProgressHandler(uint updateProgress, int state);
        /// <summary>
        /// Guards the upload callback's paired writes of stopRetrieve and haveException.
        /// </summary>
        private readonly Object flagLock = new Object();

        public event UpdateProgressHandler UpdateProgresEvent;

        public string TaskStatus;
        public int UpdateError;

        /// <summary>
        /// Poll interval in milliseconds between device state queries.
        /// </summary>
        private const int RetrieveTime = 2000;
        private DeviceProviderBase deviceProvider;

        public void UpdateDeviceProvider(DeviceProviderBase provider)
        {
            this.deviceProvider = provider;
        }

        public void SetTaskStatus(string state)
        {
            this.TaskStatus = state;
        }

        public void SetUpdateError(int state)
        {
            this.UpdateError = state;
        }

        /// <summary>
        /// Async void, so callers cannot await it or observe its completion. It returns to the
        /// caller at its first await.
        /// </summary>
        public async void Update()
        {
            bool stopRetrieve = false;
            bool haveException = false;
            bool isGetUploadFileResponse = false;
            // InvalidErrorType marks that the upload callback never ran; the telemetry branches
            // below rely on this.
            DeviceCommunicationErrorType updateResult = DeviceCommunicationErrorType.InvalidErrorType;
            bool isResume = false;

            // Reset at the start of every run, so a previous run's error or status is not reported
            // for this one.
            SetUpdateError(0);
            SetTaskStatus("Working");
            try
            {
                // The provider invokes this once the upload finishes. A non-None result stops
                // polling, flags the failure, publishes the error with Completed, and deletes the
                // downloaded files for content or abort errors. Any result is recorded for
                // telemetry and marks the response received, which ends the final wait.
                var imageUploadResultCallback = new Action<DeviceCommunicationErrorType>(result =>
                {
                    if (result != DeviceCommunicationErrorType.None)
                    {
                        lock (flagLock)
                        {
                            stopRetrieve = true;
                            haveException = true;
                        }

                        if ((result == DeviceCommunicationErrorType.FirmwareUpdateImageContentError ||
                            result == DeviceCommunicationErrorType.FirmwareUpdateAborted))
                        {
                            this.DeleteDownloadFile();
                        }

                        this.SetUpdateError((int)result);
                        this.SetTaskStatus("Completed");
                    }
                    updateResult = result;
                    isGetUploadFileResponse = true;
                });

                // A nonzero state means the device is already processing an update, so the run
                // only resumes polling and uploads nothing.
                if ((await this.deviceProvider.RetrieveFirmwareUpdateState()).State != 0)
                {
                    //firmware is running, no need to start update process.
                    isResume = true;
                }

                if (!isResume)
                {
                    var fileContent = await this.GetFirmwareContent();
                    var signatureContent = await this.GetSignatureContent();

                    DeviceConfigData config = ConfigurationInfoBase.GetConfigByVersionType(ConfigurationInfoBase.CurrentDevice.DeviceType);
                    // Null content means the read failed, since the readers swallow exceptions.
                    // The signature is required only when the device configuration supports
                    // signatures.
                    if (fileContent == null || (config.IsSupportSignature() && signatureContent == null))
                    {
                        haveException = true;
                        this.SetUpdateError((int)DeviceCommunicationErrorType.FirmwareUpdateError);
                        this.SetTaskStatus("Completed");
                        this.DeleteDownloadFile();
                    }
                    else
                    {
                        // Files are keyed by the configured download names.
                        var files = new Dictionary<string, byte[]>();
                        var fwFileName = config.GetConfigurationValue(DeviceConfigData.ConfigurationType.DownloadFirmwareFileName);
                        var signFileName = config.GetConfigurationValue(DeviceConfigData.ConfigurationType.DownloadSignatureFileName);
                        files[fwFileName] = fileContent;
                        if (config.IsSupportSignature())
                        {
                            files[signFileName] = signatureContent;
                        }

                        // Not awaited: the upload runs alongside the polling below, and its
                        // outcome arrives only through imageUploadResultCallback. The telemetry
                        // timer brackets just the upload.
                        Task.Run(async () =>
                        {
                            TelemetryDataManager.RecordTime("FwBinaryPostCompleteInMilisecond", isStop: false);
                            await this.deviceProvider.UploadFirmware(files, imageUploadResultCallback, false);
                            TelemetryDataManager.RecordTime("FwBinaryPostCompleteInMilisecond", isStop: true);
                        });
                    }
                }

                UpdateProgressState state = UpdateProgressState.None;
                DeviceCommunicationErrorType updateError = DeviceCommunicationErrorType.InvalidErrorType;
                // Skipped when the files could not be read, so no polling happens in that case.
                if (!haveException)
                {
                    UpdateProgresEvent?.Invoke(0, (int)UpdateProgressState.ReceiviedUpdateImageFile);
                    while (!stopRetrieve)
                    {
                        var updateInfo = await this.deviceProvider.RetrieveFirmwareUpdateState();

                        if (!haveException)
                        {
                            // While no failure is flagged, the device error code is published.
                            // This keeps an error already set by the upload callback from being
                            // overwritten.
                            SetUpdateError(updateInfo.ErrorCode);
                        }

                        // Forwarded before the error check, so subscribers also see the progress
                        // and state of a failing poll.
                        UpdateProgresEvent?.Invoke((uint)updateInfo.Progress, updateInfo.State);

                        // Either an upload-callback failure or a nonzero device error ends
                        // polling. The device error is kept for telemetry; for example, an
                        // HttpServerNotResponse code yields FwUpdateResult 3 when the callback
                        // never ran.
                        if (haveException || updateInfo.ErrorCode != 0)
                        {
                            haveException = true;
                            updateError = (DeviceCommunicationErrorType)updateInfo.ErrorCode;
                            if (updateInfo.ErrorCode == (int)DeviceCommunicationErrorType.FirmwareUpdateImageContentError)
                            {
                                this.DeleteDownloadFile();
                            }
                            this.SetTaskStatus("Completed");
                            break;
                        }

                        // Only polls without an error update the state that telemetry inspects.
                        state = (UpdateProgressState)updateInfo.State;

                        // Both reboot-prepare states end polling immediately. Any other state
                        // sleeps 2000 ms before the next query, and a stopRetrieve set by the
                        // callback ends the loop after that iteration.
                        switch (updateInfo.State)
                        {
                            case (int)UpdateProgressState.UpdateSucceedDelaySecondTimePrepareReboot:
                                stopRetrieve = true;
                                break;
                            case (int)UpdateProgressState.UpdateFailedDelaySecondTimePrepareReboot:
                                stopRetrieve = true;
                                break;
                            default:
                                await Task.Delay(RetrieveTime);
                                break;
                        }
                    }
                }

                TelemetryDataManager.SetRecordData("UpdateMode", TelemetryInfo.FwUpdateMode.Manual);
                TelemetryDataManager.SetRecordData("FwVersionBeforeUpdate", ConfigurationInfoBase.CurrentDevice.VersionInfo.Version);
                TelemetryDataManager.SetRecordData("FwVersionToBeUpdated",
                                                    LocalSettingManager.GetInstance(ConfigurationInfoBase.CurrentDeviceConfig).LocalCachedFirmwareVersion);
                // Precedence: success state, then the upload callback's result, then a polled HTTP
                // error, then the failed state. Example: the callback reported None and polling
                // ended in UpdateFailedDelaySecondTimePrepareReboot, so updateResult is not
                // InvalidErrorType and the switch default records -5. If no branch matches,
                // FwUpdateResult is not set by this run.
                if (state == UpdateProgressState.UpdateSucceedDelaySecondTimePrepareReboot)
                {
                    TelemetryDataManager.SetRecordData("FwUpdateResult", 0);
                }
                else if (updateResult != DeviceCommunicationErrorType.InvalidErrorType)
                {
                    switch (updateResult)
                    {
                        case DeviceCommunicationErrorType.HttpServerNotResponse:
                            TelemetryDataManager.SetRecordData("FwUpdateResult", 3);
                            break;
                        case DeviceCommunicationErrorType.FirmwareIsProcessingLastFirmwareUpdate:
                            TelemetryDataManager.SetRecordData("FwUpdateResult", -13);
                            break;
                        case DeviceCommunicationErrorType.FirmwareUpdateAborted:
                            TelemetryDataManager.SetRecordData("FwUpdateResult", -9);
                            break;
                        case DeviceCommunicationErrorType.FirmwareUpdateImageContentError:
                            TelemetryDataManager.SetRecordData("FwUpdateResult", -1);
                            break;
                        case DeviceCommunicationErrorType.WriteToRamError:
                            TelemetryDataManager.SetRecordData("FwUpdateResult", -2);
                            break;
                        case DeviceCommunicationErrorType.FirmwareUpdateError:
                            TelemetryDataManager.SetRecordData("FwUpdateResult", -5);
                            break;
                        default:
                            TelemetryDataManager.SetRecordData("FwUpdateResult", -5);
                            break;
                    }
                }
                else if (updateError == DeviceCommunicationErrorType.HttpServerNotResponse)
                {
                    TelemetryDataManager.SetRecordData("FwUpdateResult", 3);
                }
                else if (state == UpdateProgressState.UpdateFailedDelaySecondTimePrepareReboot)
                {
                    TelemetryDataManager.SetRecordData("FwUpdateResult", -5);
                }

                TelemetryInfo.SendFwUpdate();
            }
            catch (DeviceCommunicationException)
            {
                this.SetTaskStatus("Completed");
                this.SetUpdateError((int)DeviceCommunicationErrorType.HttpServerNotResponse);
                haveException = true;
            }
            catch (Exception e)
            {
                this.SetTaskStatus("Failed");
                ModernLogging.Error(e);
                haveException = true;
            }


            // Only a fresh upload waits, polling once a second for up to 600 seconds until the
            // callback responds or a failure is flagged. Missing files set haveException, so the
            // wait ends at once.
            if (!isResume)
            {
                for (var timeoutStart = 0; timeoutStart < 600; timeoutStart++)
                {
                    if (haveException || isGetUploadFileResponse)
                    {
                        break;
                    }
                    await Task.Delay(1000);
                }
            }

            // On any failure, one last 0-progress notification is sent. FirmwareUpdateManager
            // pairs it with the current UpdateError and clears its updating flag.
            if (haveException && this.UpdateProgresEvent != null)
            {
                this.UpdateProgresEvent.Invoke(0, (int)UpdateProgressState.ReceiviedUpdateImageFile);
            }

            // Reached when polling ended on either reboot-prepare state, including the failed one,
            // with no flagged failure. The error stays as the last polled code.
            if (stopRetrieve && !haveException)
            {
                this.SetTaskStatus("Completed");
            }
        }

        /// <summary>
        /// Fire-and-forget, so callers continue before deletion finishes. The cached firmware
        /// version is cleared only when the firmware file deletion returns true, and errors are
        /// only logged.
        /// </summary>
        private async void DeleteDownloadFile()
        {
            try
            {
                await FileHelper.DeleteFile(ConfigurationInfoBase.CurrentDevice.DownloadSignatureFileName);
                if (await FileHelper.DeleteFile(ConfigurationInfoBase.CurrentDevice.DownloadFirmwareFileName))
                {
                    LocalSettingManager.GetInstance(ConfigurationInfoBase.CurrentDeviceConfig).LocalCachedFirmwareVersion = null;
                }
            }
            catch (Exception e)
            {
                ModernLogging.Debug(e);
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the stored firmware file cannot be read.
        /// </summary>
        private async Task<byte[]> GetFirmwareContent()
        {
            byte[] content = null;
            try
            {
                content = await FileHelper.GetFileByteContentFromStorageFile(ConfigurationInfoBase.CurrentDevice.DownloadFirmwareFileName);
            }
            catch (Exception ex)
            {
                ModernLogging.Debug(ex);
            }
            return content;
        }

        /// <summary>
        /// Returns null on any read failure; Update treats null as fatal only when signatures are
        /// supported.
        /// </summary>
        private async Task<byte[]> GetSignatureContent()
        {
            byte[] content = null;
            try
            {
                content = await FileHelper.GetFileByteContentFromStorageFile(ConfigurationInfoBase.CurrentDevice.DownloadSignatureFileName);
            }
            catch (Exception ex)
            {
                ModernLogging.Debug(ex);
            }

            return content;
        }

    }
}
