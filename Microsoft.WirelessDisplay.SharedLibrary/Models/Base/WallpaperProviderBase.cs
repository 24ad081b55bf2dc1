/*
 * Reads and changes the adapter's wallpaper by posting form fields to the device at IPAddress
 * through the shared FirmwareCommunication instance, then reading the JSON reply. Every request
 * names its firmware command in an Action field. The write methods add the authorization password
 * when one is given and read an ErrorCode from the reply, cast to DeviceCommunicationErrorType;
 * only None counts as success. The write methods log failures and return false instead of
 * throwing, while the read methods let request errors reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Microsoft.WirelessDisplay.SharedLibrary.Common;
using Microsoft.WirelessDisplay.SharedLibrary.Data;
using Microsoft.WirelessDisplay.SharedLibrary.Helper;
using Microsoft.WirelessDisplay.SharedLibrary.Helper.Exceptions;
using Microsoft.WirelessDisplay.SharedLibrary.Logging;
using Microsoft.WirelessDisplay.SharedLibrary.Telemetry;

namespace Microsoft.WirelessDisplay.SharedLibrary.Models.Base
{
    public class WallpaperProviderBase : DeviceProviderBase
    {
        /// <summary>
        /// Set to false for this provider; DeviceProviderBase decides what the flag changes.
        /// </summary>
        protected override bool IsTimeStampSupported => false;

        /// <summary>
        /// Asks the device for its current wallpaper number and reads the WallpaperID key from the
        /// JSON reply.
        /// </summary>
        public async Task<int> GetWallpaperId()
        {
            var postFields = new List<KeyValuePair<string, string>>();
            postFields.Add(new KeyValuePair<string, string>(FirmwareCommandParam.Action,
                FirmwareCommandParam.GetWallpaperID));
            // Unlike the other requests here, this call passes no HttpTimeOut. It also sits
            // outside the try block, so a failed request propagates to the caller.
            var json = await FirmwareCommunication.Instance.Post(IPAddress, postFields);
            var keys = new List<string> { FirmwareCommandParam.WallpaperID };

            // Stays 0 if the reply cannot be read and LogAndThrowExceptionInDebug returns.
            var id = 0;
            try
            {
                var jsonReponse = JsonHelper.GetDataFromJsonString(json, keys);
                id = JsonHelper.GetJsonValueByKey<int>(jsonReponse, FirmwareCommandParam.WallpaperID);
            }
            catch (Exception)
            {
                LogAndThrowExceptionInDebug("Get response json error: GetWallpaperID, response:" + json);
            }

            return id;
        }

        public virtual async Task<bool> SetPredefinedWallpaper(int wallpaperId, string authorizedPassword)
        {
            // Starts as a failure code, so any exception below leaves the method returning false.
            var errorCode = DeviceCommunicationErrorType.SettingChangeFailed;
            try
            {
                var postFields = new List<KeyValuePair<string, string>>();
                postFields.Add(new KeyValuePair<string, string>(FirmwareCommandParam.Action,
                    FirmwareCommandParam.SetPredefinedWallpaper));
                postFields.Add(new KeyValuePair<string, string>(FirmwareCommandParam.WallpaperID,
                    wallpaperId.ToString()));
                // A null password leaves the field out entirely; any other string, empty included,
                // is sent as given.
                if (authorizedPassword != null)
                    postFields.Add(new KeyValuePair<string, string>(FirmwareCommandParam.AuthorizedPassword,
                        authorizedPassword));

                var response = await FirmwareCommunication.Instance.Post(IPAddress, postFields,
                    HttpTimeOut);
                var keys = new List<string> { FirmwareCommandParam.ErrorCode };
                var jsonReponse = JsonHelper.GetDataFromJsonString(response, keys);
                // The reply's integer is cast straight to the enum, so any value other than None
                // yields false, including one the enum does not name.
                errorCode = (DeviceCommunicationErrorType)JsonHelper.GetJsonValueByKey<int>(jsonReponse,
                    FirmwareCommandParam.ErrorCode);

                // Sent once the reply parses, whatever error code the device returned.
                TelemetryInfo.SendUserAction(TelemetryInfo.FeatureName.Wallpaper, wallpaperId);
            }
            catch (Exception ex)
            {
                ModernLogging.Error("SetPredefinedWallpaper error:" + ex.Message);
            }

            return errorCode == DeviceCommunicationErrorType.None;
        }

        /// <summary>
        /// Downloads one stored custom wallpaper image as raw bytes. imageType is sent unchecked as
        /// WallpaperType; FirmwareCommandParam defines BlackTint and Blur for it. Errors from
        /// GetFile are not caught here.
        /// </summary>
        public virtual async Task<byte[]> GetCustomizedWallpaperFile(string imageType)
        {
            var postFields = new List<KeyValuePair<string, string>>();
            postFields.Add(new KeyValuePair<string, string>(FirmwareCommandParam.Action,
                FirmwareCommandParam.GetCustomizedWallpaperImage));
            postFields.Add(new KeyValuePair<string, string>(FirmwareCommandParam.WallpaperType, imageType));

            return await FirmwareCommunication.Instance.GetFile(IPAddress, postFields, HttpTimeOut);
        }

        /**
         * black tint: background image
         * blur: blur background image
         * */
        public virtual async Task<bool> UploadWallpaper(byte[] blackTint, byte[] blur, string authorizedPassword)
        {
            var errorCode = DeviceCommunicationErrorType.SettingChangeFailed;
            try
            {
                var postFields = new List<KeyValuePair<string, string>>();
                postFields.Add(new KeyValuePair<string, string>(FirmwareCommandParam.Action,
                    FirmwareCommandParam.UploadWallpaper));
                if (authorizedPassword != null)
                    postFields.Add(new KeyValuePair<string, string>(FirmwareCommandParam.AuthorizedPassword,
                        authorizedPassword));

                // Both images travel in one request as separate file parts, and the arrays are
                // passed on unchecked.
                var files = new Dictionary<string, byte[]>();
                files[FirmwareCommandParam.WallpaperBlackTint] = blackTint;
                files[FirmwareCommandParam.WallpaperBlur] = blur;

                var response = await FirmwareCommunication.Instance.PostFiles(IPAddress, postFields, files,
                    HttpTimeOut, true);
                var keys = new List<string> { FirmwareCommandParam.ErrorCode };
                var jsonReponse = JsonHelper.GetDataFromJsonString(response, keys);
                errorCode = (DeviceCommunicationErrorType)JsonHelper.GetJsonValueByKey<int>(jsonReponse,
                    FirmwareCommandParam.ErrorCode);
                // Result is recorded as 2 when the device returns SettingChangeFailed, 0 on None,
                // and 1 when the request or parsing throws. Any other error code records nothing
                // and still returns false.
                if (errorCode == DeviceCommunicationErrorType.SettingChangeFailed)
                {
                    TelemetryDataManager.SetRecordData("Result", "2");
                    return false;
                }

                if (errorCode == DeviceCommunicationErrorType.None)
                    TelemetryDataManager.SetRecordData("Result", "0");
            }
            catch (Exception ex)
            {
                ModernLogging.Error("UploadWallpaper error" + ex.Message);
                TelemetryDataManager.SetRecordData("Result", "1");
            }

            return errorCode == DeviceCommunicationErrorType.None;
        }
    }
}
