/*
 * Downloads a file into the app's local folder in resumable passes, keeping partial data in a
 * "<name>.cachedTemp" file and reporting progress through an event; it also offers static helpers
 * to read, write, copy, delete and check local files and to test internet access. The retry
 * overload of DownloadFile marks the URL as Downloading in a static per-URL map, takes
 * downloadFileLock and loops: InitialTempFirmwareFile opens or recreates the temp file, then
 * DownloadFileFromServer appends the missing bytes, checks the size with a HEAD request and
 * renames the temp file to the final name. While bytes arrive, CalcProgressAndNotifyClientAsync
 * runs alongside and samples a chain of received chunks once a second to compute speed and time
 * left. The download flag and total size live in LocalSettingManager, and Cancel, Suspend and the
 * delete and existence helpers read them. The connectivity flag is static and is refreshed by a
 * network-change callback registered in the constructor.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Networking.BackgroundTransfer;
using Windows.Networking.Connectivity;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.Storage.Streams;
using Windows.Web.Http;
using System.IO;
using Windows.Security.Cryptography;
using Microsoft.WirelessDisplay.SharedLibrary.Common;
using Microsoft.WirelessDisplay.SharedLibrary.Logging;
using FileAttributes = Windows.Storage.FileAttributes;

namespace Microsoft.WirelessDisplay.SharedLibrary.Helper
{
    #region DownloadContentChangeEvent
    /// <summary>
    /// Each instance has its own locks, token source and progress chain, but the connectivity flag
    /// and the per-URL state map are static and shared by every instance.
    /// </summary>
    public class FileHelper
    {
        #region Common
        #region DownloadContentChangeEvent
        /// <summary>
        /// Handlers get (downloaded bytes, total bytes, state, speed in KB/s, seconds left); null
        /// sizes mean unknown, and int.MaxValue as the finish time means no estimate.
        /// </summary>
        public event DownloadContentChangeHandler DownloadContentChangeEvent;

        /// <summary>
        /// Reorders the arguments into the delegate's order, with downloaded size and file size
        /// before state, and raises the event only when a handler is attached.
        /// </summary>
        private void OnDownloadContentChangeEvent(DownloadState state, int? downloadedFileSize, int? fileSize,
            int? speedPerSecond, int? finishTime)
        {
            this.DownloadContentChangeEvent?.Invoke(downloadedFileSize, fileSize, state, speedPerSecond, finishTime);
        }
        #endregion
        #region Const
        private const string HttpHead = "HEAD";
        private const string HttpContentLength = "Content-Length";
        public const int DownloadFileRetryTime = 10;
        private const int SpeedGroup = 100;
        #endregion
        #region Private Fields
        /// <summary>
        /// fileAccessLock keeps temp-file creation, existence checks and cached-file deletion in
        /// this instance from overlapping; downloadFileLock lets only one retry loop per instance
        /// run at a time.
        /// </summary>
        private SemaphoreSlim fileAccessLock = new SemaphoreSlim(1);
        private SemaphoreSlim downloadFileLock = new SemaphoreSlim(1);

        /// <summary>
        /// One value shared by all instances; every constructor call and every network-change
        /// callback overwrites it, and the retry loop reads it at the start of each pass.
        /// </summary>
        private static bool networkConnectivity;
        /// <summary>
        /// Last known state per download URL, guarded by downloadFileStateLock; while an entry is
        /// Downloading, later DownloadFile calls for that URL return at once.
        /// </summary>
        private static Dictionary<string, DownloadState> allDownloadFileState = new Dictionary<string, DownloadState>();
        private static object downloadFileStateLock = new object();
        /// <summary>
        /// Head of a newest-first chain of received chunks; the read loop adds to the front and the
        /// progress loop reads the chain and cuts off old entries.
        /// </summary>
        private DownloadPackageInformation latestDownloadPackageData;
        /// <summary>
        /// Bytes held in the temp file so far; it starts at the resumed length and grows with each
        /// chunk written.
        /// </summary>
        private int totalDownloadedFirmwareSize;
        #endregion
        LocalSettingManager localSetting;
        /// <summary>
        /// Sets the static connectivity flag and, if a registration callback is given, passes
        /// OnNetworkStatusChange to it so later network changes update the flag.
        /// </summary>
        public FileHelper(LocalSettingManager setting,Action<NetworkStatusChangedEventHandler> networkChanged)
        {
            this.localSetting = setting;
            networkConnectivity = IsInternetConnected();
            if (networkChanged != null)
            {
                networkChanged(OnNetworkStatusChange);
            }
        }
        #endregion

        #region DownloadFile & Progress
        #region CancelDownload & SuspendDownload
        /// <summary>
        /// Created again by every call to the retry overload of DownloadFile; Cancel and Suspend
        /// act on the latest one, and if none exists yet they only raise the event.
        /// </summary>
        private CancellationTokenSource tokenSource;

        /// <summary>
        /// Clears the download flag first, so the retry loop's check after the current pass stops
        /// it and DeleteCachedDownloadedFile is allowed again. It then cancels the token and
        /// reports Canceled with no time estimate.
        /// </summary>
        public void CancelDownload()
        {
            this.localSetting.IsFirmwareDownloading = false;
            
            this.localSetting.TotalFirmwareFileSize = 0;
            if (this.tokenSource != null)
            {
                this.tokenSource.Cancel();
            }
            this.OnDownloadContentChangeEvent(DownloadState.Canceled, null, null, 0, int.MaxValue);
        }

        /// <summary>
        /// Unlike CancelDownload, leaves IsFirmwareDownloading and the stored total as they are. A
        /// later DownloadFile without forceDownloadNewFile then reopens the temp file with
        /// OpenIfExists and resumes from its length.
        /// </summary>
        public void SuspendDownload()
        {
            if (this.tokenSource != null)
            {
                this.tokenSource.Cancel();
            }
            this.OnDownloadContentChangeEvent(DownloadState.Suspended, null, null, 0, int.MaxValue);
        }
        #endregion
        #region DownloadFile

        /// <summary>
        /// Hands the whole transfer to BackgroundDownloader and overwrites any file with that name;
        /// this overload uses no lock, state map, temp file or progress event, and it only logs
        /// failures.
        /// </summary>
        public async Task DownloadFile(string fileName, string downlaodUrl)
        {
            StorageFile storageFile = null;

            try
            {
                storageFile =
                    await ApplicationData.Current.LocalFolder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);

                Uri source = new Uri(downlaodUrl);
                BackgroundDownloader downloader = new BackgroundDownloader();
                DownloadOperation download = downloader.CreateDownload(source, storageFile);


                await download.StartAsync();
            }
            catch (Exception ex)
            {
                ModernLogging.Error("DownloadFile:", ex);
            }
        }

        /// <summary>
        /// Repeats passes until it is cancelled or the flag is cleared. Each pass downloads when
        /// connectivity is up; otherwise it reports Downloading with unknown sizes and waits.
        /// checkFileSize must equal the server's Content-Length, or a pass writes nothing.
        /// </summary>
        public async Task DownloadFile(string fileName, string downloadUrl, int checkFileSize,bool forceDownloadNewFile, int downloadBufferSize = 1024)
        {
            // The check and the mark happen under one lock, so two concurrent calls for the same
            // URL cannot both get past it.
            lock (downloadFileStateLock)
            {
                if (allDownloadFileState.ContainsKey(downloadUrl) && allDownloadFileState[downloadUrl] == DownloadState.Downloading)
                {
                    return;
                }
                SetDownloadFileState(downloadUrl, DownloadState.Downloading);
            }           
            // Calls for different URLs also wait here, so one instance runs only one download at a
            // time.
            await this.downloadFileLock.WaitAsync();
            try
            {
                this.tokenSource = new CancellationTokenSource();
                var token = this.tokenSource.Token;
                // Set before the temp file is opened, so InitialTempFirmwareFile keeps existing
                // content unless forceDownloadNewFile is true.
                this.localSetting.IsFirmwareDownloading = true;
                bool isFirstLoop = true;
                while (!token.IsCancellationRequested)
                {
                    Exception exception = null;
                    StorageFile storageFile = null;
                    try
                    {
                        storageFile = await InitialTempFirmwareFile(fileName, forceDownloadNewFile);
                        // Only the first pass reports the length already cached, so handlers see
                        // resumed progress before any new bytes arrive.
                        if (isFirstLoop)
                        {
                            isFirstLoop = false;
                            await InitialProgressFromLocalSettingAndFile(storageFile, forceDownloadNewFile);
                        }
                        if (networkConnectivity)
                        {
                            await DownloadFileFromServer(storageFile, fileName,downloadUrl,token,downloadBufferSize,checkFileSize);
                        }
                        else
                        {
                            this.OnDownloadContentChangeEvent(DownloadState.Downloading, null, null, 0, null);
                            await Task.Delay(10000);
                        }
                    }
                    catch (Exception ex)
                    {
                        exception = ex;
                        ModernLogging.Error("DownloadFile:", ex);
                    }
                    // This is also how the loop ends after success, because DownloadFileFromServer
                    // clears IsFirmwareDownloading after the rename; the map entry then reads
                    // Canceled instead of the Finished set there.
                    if (token.IsCancellationRequested || !this.localSetting.IsFirmwareDownloading)
                    {
                        SetDownloadFileState(downloadUrl, DownloadState.Canceled);
                        return;
                    }
                    // A temp file that threw UnauthorizedAccessException and has exactly ReadOnly
                    // and Archive set is deleted, so the next pass creates a new one.
                    if (exception != null && exception is System.UnauthorizedAccessException && storageFile != null &&
                        storageFile.Attributes == (FileAttributes.ReadOnly | FileAttributes.Archive))
                    {
                        await DeleteFile(storageFile.Name);
                    }
                    // A fixed 10-second pause between passes, taken after failures and after size
                    // mismatches alike.
                    await Task.Delay(10000);
                }
                // Reached only when the loop condition sees cancellation between passes.
                SetDownloadFileState(downloadUrl, DownloadState.Canceled);
            }
            catch(Exception ex)
            {
                ModernLogging.Error(ex);
            }
            finally
            {
                this.downloadFileLock.Release();
            }
        }

        /// <summary>
        /// Reports the temp file's current length as downloaded; the total comes from the stored
        /// TotalFirmwareFileSize, or 0 when a fresh start was forced.
        /// </summary>
        private async Task InitialProgressFromLocalSettingAndFile(StorageFile storageFile, bool forceDownloadNewFirmware)
        {   
            BasicProperties prop = await storageFile.GetBasicPropertiesAsync();
            int totalFileSize = this.localSetting.TotalFirmwareFileSize;
            if (forceDownloadNewFirmware)
            {
                totalFileSize = 0;
            }
            this.OnDownloadContentChangeEvent(DownloadState.Downloading, (int)prop.Size, totalFileSize, 0, null);
        }

        /// <summary>
        /// Appends to the temp file from its end: a non-empty file adds a Range header, so the
        /// server sends only the rest. For example, a 4096-byte temp file asks for "bytes=4096-",
        /// and the counter starts at 4096.
        /// </summary>
        private async Task DownloadFileFromServer(StorageFile storageFile, string fileName, string downloadUrl, CancellationToken token,int downloadBufferSize,int checkFileSize)
        {
            using (IRandomAccessStream fileStream = await storageFile.OpenAsync(FileAccessMode.ReadWrite))
            {
                ulong startPosition = fileStream.Size;
                fileStream.Seek(startPosition);

                HttpClient httpClient = new HttpClient();
                        
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, new Uri(downloadUrl));
                        
                if (startPosition > 0)
                {
                    httpClient.DefaultRequestHeaders.Add("Range", "bytes=" +
                                                                   startPosition
                                                                       .ToString(CultureInfo.InvariantCulture) + "-");
                }
                IInputStream inputStream = await httpClient.GetInputStreamAsync(new Uri(downloadUrl));

                if(token.IsCancellationRequested)
                {
                    return;
                }
                // A separate HEAD request, sent without the Range header, gives the full size;
                // storing it lets later resumes and progress reports show a total.
                int fileSize = await GetFileSizeFromUri(downloadUrl);
                this.localSetting.TotalFirmwareFileSize = fileSize;
                this.totalDownloadedFirmwareSize = (int)startPosition;
                this.OnDownloadContentChangeEvent(DownloadState.Downloading, this.totalDownloadedFirmwareSize, fileSize, null, null);

                //Compare server file size & expected file size.
                if (fileSize != checkFileSize)
                {
                    // On a mismatch nothing is written and the flag stays set, so the caller
                    // retries after its 10-second pause.
                    return;
                }
                var outstream = inputStream.AsStreamForRead();
                //download new bytes
                try
                {
                    // Starts the chain with an empty entry stamped now, so the first progress
                    // sample has a time to count from.
                    this.latestDownloadPackageData = new DownloadPackageInformation
                    {
                        DownloadPackageTime = DateTime.Now
                    };
                    // cts stops only the progress loop; the download token passed along only stops
                    // it from sending events after a cancel.
                    CancellationTokenSource cts = new CancellationTokenSource();
                    // Not awaited: it runs alongside the read loop until cts is cancelled below.
                    this.CalcProgressAndNotifyClientAsync(cts.Token, token);
                    Exception exception = null;

                    int downloadBlockSize;
                    // Reads block on the network stream and return at most downloadBufferSize
                    // bytes each; a read of 0 means the stream has ended and ends the loop.
                    byte[] buffer = new byte[downloadBufferSize];
                    do
                    {
                        try
                        {
                            downloadBlockSize = outstream.Read(buffer, 0, buffer.Length);
                            if (downloadBlockSize != 0 && !token.IsCancellationRequested)
                            {
                                await fileStream.WriteAsync(buffer.AsBuffer(0, downloadBlockSize));
                                this.totalDownloadedFirmwareSize += downloadBlockSize;
                                // Each chunk becomes the new head and points to the previous one,
                                // so the chain runs newest first with a timestamp per chunk.
                                this.latestDownloadPackageData = new DownloadPackageInformation()
                                {
                                    DownloadPackageTime = DateTime.Now,
                                    DownloadPackageSize = downloadBlockSize,
                                    PreviousDownload = this.latestDownloadPackageData
                                };
                            }
                        }
                        catch (Exception downloadException)
                        {
                            ModernLogging.Error("downloadException:", downloadException);
                            // The error is kept and thrown only after the progress loop stops and
                            // the file is flushed, so bytes already written stay for a resume.
                            exception = downloadException;
                            break;
                        }
                    } while (downloadBlockSize > 0 && !token.IsCancellationRequested);
                    cts.Cancel();
                    await fileStream.FlushAsync();
                    if (exception != null)
                    {
                        throw exception;
                    }
                }
                finally
                {
                    outstream?.Dispose();
                }
                outstream = null;
            }

            // A cancel during the transfer leaves the temp file as it is, so a later call can
            // resume from it.
            if (token.IsCancellationRequested)
            {
                return;
            }
            this.SetDownloadFileState(downloadUrl, DownloadState.Finished);
            bool renameFailed = false;
            try
            {
                // Any old file with the final name is removed first, because RenameAsync without a
                // collision option fails when the name is taken.
                await DeleteFile(fileName);
                await storageFile.RenameAsync(fileName);
                // The total is read before it is reset to 0, so the Finished event reports it as
                // both the downloaded and the total size.
                int totalSize = this.localSetting.TotalFirmwareFileSize;
                this.localSetting.IsFirmwareDownloading = false;
                this.localSetting.TotalFirmwareFileSize = 0;
                try
                {
                    // Handler exceptions are swallowed here, so they do not reach the outer catch
                    // and count as a rename failure.
                    this.OnDownloadContentChangeEvent(DownloadState.Finished, totalSize, totalSize,0,0);
                }
                catch(Exception)
                {

                }
            }
            catch
            {
                renameFailed = true;
            }
            if (renameFailed)
            {
                // After a failed delete or rename the temp file is removed, and the flag stays
                // set, so the next pass of the caller's loop downloads from scratch.
                await DeleteFile(storageFile.Name);
            }
        }

        /// <summary>
        /// Sends a HEAD request and parses Content-Length as an int; a missing header or a size
        /// above int.MaxValue throws, and the caller's loop logs it and tries again.
        /// </summary>
        private async Task<int> GetFileSizeFromUri(string uri)
        {
            int totalSize = 0;
            var httpWebRequest = WebRequest.CreateHttp(uri);
            httpWebRequest.Method = HttpHead;
            using (var httpWebResponse = await httpWebRequest.GetResponseAsync())
            {
                totalSize = Int32.Parse(httpWebResponse.Headers[HttpContentLength],
                    CultureInfo.CurrentCulture);
            }
            return totalSize;
        }
        
        /// <summary>
        /// Started without await (async void). Once a second it adds up the chunks received since
        /// the last sample, turns them into KB/s and seconds left, and raises Downloading. The
        /// total is read only once, at the start.
        /// </summary>
        private async void CalcProgressAndNotifyClientAsync(CancellationToken progressCancelToken, CancellationToken downloadCancelToken)
        {
            int totalFirmwareSize = this.localSetting.TotalFirmwareFileSize;
            
            try
            {
                DateTime latestCalcTime = DateTime.Now;
                await  Task.Delay(1000, progressCancelToken);
                //When the progress is in ongoing, continue to calc current progress and notify client.
                while(!progressCancelToken.IsCancellationRequested)
                {
                    int totalSize = 0;
                    DownloadPackageInformation pack = this.latestDownloadPackageData;
                    DateTime currentTime = DateTime.Now;
                    // Walks from newest to oldest and cuts the chain at the first older entry, so
                    // the chain only holds chunks from the current interval.
                    while(pack != null)
                    {                        
                        if (pack.DownloadPackageTime >= latestCalcTime)
                        {
                            totalSize += pack.DownloadPackageSize;
                            pack = pack.PreviousDownload;
                        }
                        else
                        {
                            pack.PreviousDownload = null;
                            break;
                        }
                    }
                    // For example, 204800 bytes in 1.0 s gives 200 KB/s; with a 10485760-byte
                    // total and 2097152 bytes done, (8388608 / 1024) / 200 = 40.96, stored as 40
                    // seconds. A rate below 1 KB/s becomes 0, and the estimate stays int.MaxValue.
                    int speedPerSecond =(int)(totalSize / 1024.0 / (currentTime - latestCalcTime).TotalSeconds);
                    int finishTime = int.MaxValue;
                    if (speedPerSecond > 0)
                    {
                        finishTime = (int)((totalFirmwareSize - this.totalDownloadedFirmwareSize) / 1024.0 / speedPerSecond);
                    }
                    // After a cancel the loop keeps sampling until cts is cancelled, but it sends
                    // nothing more.
                    if (!downloadCancelToken.IsCancellationRequested)
                    {
                        this.OnDownloadContentChangeEvent(DownloadState.Downloading, this.totalDownloadedFirmwareSize,totalFirmwareSize,speedPerSecond,finishTime);
                    }
                    latestCalcTime = currentTime;
                    await  Task.Delay(1000, progressCancelToken);
                }
            }
            catch (TaskCanceledException cancelException)
            {
                // Task.Delay throws this when cts is cancelled, which is how the loop normally
                // ends.
                ModernLogging.Error("Calc Progress has been normally canceled: ", cancelException);
            }
        }
        #endregion
        #region TemporaryFile
        /// <summary>
        /// The existing temp file is kept only while a download is marked as running and no fresh
        /// start is asked for; otherwise ReplaceExisting empties it.
        /// </summary>
        private async Task<StorageFile> InitialTempFirmwareFile(string fileName, bool needDeletedOldFile)
        {
            string tempName = fileName + ".cachedTemp";
            StorageFile storageFile = null;
            await this.fileAccessLock.WaitAsync();
            try
            {
                if (this.localSetting.IsFirmwareDownloading && !needDeletedOldFile)
                {
                    storageFile = await ApplicationData.Current.LocalFolder.CreateFileAsync(tempName,
                        CreationCollisionOption.OpenIfExists);
                }
                else
                {
                    storageFile = await ApplicationData.Current.LocalFolder.CreateFileAsync(tempName,
                        CreationCollisionOption.ReplaceExisting);
                }
            }
            finally
            {
                this.fileAccessLock.Release();
            }
            return storageFile;
        }
        #endregion
        #region  NetworkStatus
        /// <summary>
        /// Updates the shared flag, which the retry loop reads on its next pass; while offline
        /// during a download, handlers get Downloading with unknown sizes.
        /// </summary>
        private void OnNetworkStatusChange(object sender)
        {
            try
            {
                networkConnectivity = IsInternetConnected();
            }
            catch (Exception ex)
            {
                ModernLogging.Error("OnNetworkStatusChange:", ex);
            }
            if (!networkConnectivity && this.localSetting.IsFirmwareDownloading)
            {
                this.OnDownloadContentChangeEvent(DownloadState.Downloading, null, null, 0, null);
            }
        }

        #endregion

        #region ConvertIRandomAccessStreamToByte
        /// <summary>
        /// Returns null for a null or empty stream; otherwise reads the whole stream from its
        /// current position into one array of Size bytes.
        /// </summary>
        internal static async Task<byte[]> ConvertIRandomAccessStreamToByte(IRandomAccessStream fileStream)
        {
            byte[] returnBytes;
            if (fileStream == null || fileStream.Size <= 0)
            {
                return null;
            }

            using (var fileReader = new DataReader(fileStream))
            {
                if (fileStream.Size > 0)
                {
                    returnBytes = new byte[fileStream.Size];
                    await fileReader.LoadAsync((uint)fileStream.Size);
                    fileReader.ReadBytes(returnBytes);
                }
                else
                {
                    returnBytes = null;
                }
            }
            return returnBytes;
        }
        #endregion
        #region GetFileByteContentFromStorageFile
        /// <summary>
        /// Opens the file from the local folder or from a named subfolder, creating the subfolder
        /// if it is missing; a missing file is logged and gives null, and so does an empty file.
        /// </summary>
        public static async Task<byte[]> GetFileByteContentFromStorageFile(string fileName, string folderName = null)
        {
            StorageFile file = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(folderName))
                {
                    var folder = await ApplicationData.Current.LocalFolder.CreateFolderAsync(folderName, CreationCollisionOption.OpenIfExists);
                    file = await folder.GetFileAsync(fileName);
                }
                else
                {
                    file = await ApplicationData.Current.LocalFolder.GetFileAsync(fileName);
                }
            }
            catch (Exception e)
            {
                ModernLogging.Error("GetFileByteContentFromStorageFile:", e);
            }
            byte[] returnBytes = null;
            if (file != null)
            {
                using (var fileStream = await file.OpenAsync(FileAccessMode.Read))
                {
                    returnBytes = await ConvertIRandomAccessStreamToByte(fileStream);
                }
            }
            return returnBytes;
        }
        #endregion

        #region DoesFileExist
        /// <summary>
        /// Reports only the stored download flag; the name argument is not used.
        /// </summary>
        public bool DoesCachedDownloadFileExist(string downloadFileName)
        {
            return this.localSetting.IsFirmwareDownloading;
        }

        /// <summary>
        /// False while a download is marked as running; otherwise whether the final file exists in
        /// the local folder.
        /// </summary>
        public async Task<bool> IsDownloadFinished(string downloadFileName)
        {
            if (this.localSetting.IsFirmwareDownloading)
            {
                return false;
            }
            else
            {
                 return await this.DoesFileExist(downloadFileName);
            }
        }

        /// <summary>
        /// Waits on fileAccessLock so the check does not overlap temp-file creation in this
        /// instance; a missing file makes GetFileAsync throw, which is logged and gives false.
        /// </summary>
        public async Task<bool> DoesFileExist(string fileName)
        {
            bool doesFileExist = false;
            await this.fileAccessLock.WaitAsync();
            try
            {
                
                var file = await ApplicationData.Current.LocalFolder.GetFileAsync(fileName);
                if (file != null)
                {
                    doesFileExist = true;
                }
            }
            catch (Exception ex)
            {
                ModernLogging.Error("DoesFileExist:", ex);
            }
            finally
            {
                this.fileAccessLock.Release();
            }

            return doesFileExist;
        }

        /// <summary>
        /// Static and without the instance lock; a missing subfolder or file both throw inside the
        /// try and give false.
        /// </summary>
        public static async Task<bool> DoesFileExist(string fileName, string folderName = null)
        {
            bool doesFileExist = false;
            try
            {
                StorageFolder folder = null;
                if (string.IsNullOrWhiteSpace(folderName))
                {
                    folder = ApplicationData.Current.LocalFolder;
                }
                else
                {
                    folder = await ApplicationData.Current.LocalFolder.GetFolderAsync(folderName);
                }
                var file = await folder.GetFileAsync(fileName);
                doesFileExist = file != null ? true : false;
            }
            catch (Exception ex)
            {
                ModernLogging.Error("DoesFileExist:", ex);
            }
            return doesFileExist;
        }


        #endregion

        #region Delete File
        /// <summary>
        /// Deletes the ".cachedTemp" file only when no download is marked as running; otherwise it
        /// returns false and leaves the file alone.
        /// </summary>
        public async Task<bool> DeleteCachedDownloadedFile(string downloadFileName)
        {
            await this.fileAccessLock.WaitAsync();
            bool deleteResult = false;
            try
            {
                if (!this.localSetting.IsFirmwareDownloading)
                {
                    deleteResult = await DeleteFile(downloadFileName + ".cachedTemp");
                }
                else
                {
                    deleteResult = false;
                }
            }
            catch (Exception ex)
            {
                ModernLogging.Error("DeleteCachedDownloadedFile:", ex);        
            }
            finally
            {
                this.fileAccessLock.Release();
            }
            return deleteResult;
        }
        /// <summary>
        /// Throws for a null or blank name; a missing file or a failed delete is logged and returns
        /// false, and a successful delete skips the recycle bin.
        /// </summary>
        public static async Task<bool> DeleteFile(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentNullException("fileName");
            }
            StorageFile storageFile = null;
            bool result = false;
            try
            {
                storageFile = await ApplicationData.Current.LocalFolder.GetFileAsync(fileName);
                if (storageFile != null)
                {
                    await storageFile.DeleteAsync(StorageDeleteOption.PermanentDelete);
                    result = true;
                }
            }
            catch (Exception ex)
            {
                ModernLogging.Error("DeleteFile:", ex);
            }

            return result;
        }
        #endregion
        #region Save/Copy
        /// <summary>
        /// Replaces any existing file. A failure to create it is logged and returns false, but
        /// errors while writing are not caught, and fileData must not be null.
        /// </summary>
        public static async Task<bool> SaveBytesToFile(string name, byte[] fileData, string folderName = null)
        {
            StorageFile storageFile;
            try
            {
                if (string.IsNullOrWhiteSpace(folderName))
                {
                    storageFile = await ApplicationData.Current.LocalFolder.CreateFileAsync(name, CreationCollisionOption.ReplaceExisting);
                }
                else
                {
                    var folder = await ApplicationData.Current.LocalFolder.CreateFolderAsync(folderName, CreationCollisionOption.OpenIfExists);
                    storageFile = await folder.CreateFileAsync(name, CreationCollisionOption.ReplaceExisting);
                }
            }
            catch(Exception ex)
            {
                ModernLogging.Error("GetFileByteContentFromStorageFile:", ex);
                return false;
            }

            using (IRandomAccessStream stream = await storageFile.OpenAsync(FileAccessMode.ReadWrite))
            {
                await stream.WriteAsync(fileData.AsBuffer(0, fileData.Length));
                await stream.FlushAsync();
            }

            return true;
        }

        /// <summary>
        /// Copies within one folder and replaces an existing destination; blank names give false,
        /// and a missing folder or source is logged and gives false.
        /// </summary>
        public static async Task<bool> CopyFile(string sourceFileName,string destFileName, string folderName = null)
        {
            if (string.IsNullOrWhiteSpace(sourceFileName) || string.IsNullOrWhiteSpace(destFileName))
            {
                return false;
            }
            bool result = false;
            StorageFolder folder = null;
            try
            {
                if (string.IsNullOrWhiteSpace(folderName))
                {
                    folder = ApplicationData.Current.LocalFolder;
                }
                else
                {
                    folder = await ApplicationData.Current.LocalFolder.GetFolderAsync(folderName);
                }

                var sourceFile = await folder.GetFileAsync(sourceFileName);
                await sourceFile.CopyAsync(folder, destFileName, NameCollisionOption.ReplaceExisting);
                result = true;
                folder = null;
            }
            catch (Exception ex)
            {
                ModernLogging.Error("CopyFile:", ex);
            }
            return result;
        }
        #endregion
        #endregion

        #region IsInternetConnected
        /// <summary>
        /// True only when the current internet profile reports full InternetAccess; limited or
        /// local-only access, no profile or an error all give false.
        /// </summary>
        public static bool IsInternetConnected()
        {
            var internetConnected = false;

            try
            {
                var connectionProfile = NetworkInformation.GetInternetConnectionProfile();
                if (connectionProfile != null &&
                    connectionProfile.GetNetworkConnectivityLevel() == NetworkConnectivityLevel.InternetAccess)
                {
                    internetConnected = true;
                }
            }
            catch (Exception ex)
            {
                ModernLogging.Error("GetInternetConnectionProfile:", ex);
            }

            return internetConnected;
        }
        #endregion


        /// <summary>
        /// Writes under the same lock that DownloadFile holds during its check; C# locks are
        /// reentrant, so calling this while that lock is held does not deadlock.
        /// </summary>
        private void SetDownloadFileState(string fileUrl,DownloadState state)
        {
            lock (downloadFileStateLock)
            {
                allDownloadFileState[fileUrl] = state;
            }
        }
    }
    #endregion
}
