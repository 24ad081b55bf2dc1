namespace Microsoft.WirelessDisplay.SharedLibrary.Helper
{
    /// <summary>
    /// 下载状态。
    /// </summary>
    public enum DownloadState
    {
        /// <summary>
        /// 没有开始下载。
        /// </summary>
        NotBegin,

        /// <summary>
        /// 正在下载中。
        /// </summary>
        Downloading,

        /// <summary>
        /// 下载取消，出现错误。
        /// </summary>
        Canceled,

        /// <summary>
        /// 下载完成。
        /// </summary>
        Finished,

        /// <summary>
        /// 挂起, 比如足网络断开。
        /// </summary>
        Suspended
    }

    /// <summary>
    /// 下载文件内容变更操作。
    /// </summary>
    /// <param name="downloadedFileSize">已经下载的文件大小。</param>
    /// <param name="fileSize">文件大小。</param>
    /// <param name="state">文件下载状态。</param>
    /// <param name="speedPerSecond">每秒下载的数据量。</param>
    /// <param name="finishTime">秒为单位的完成时间。</param>
    public delegate void DownloadContentChangeHandler(int? downloadedFileSize, int? fileSize, DownloadState state, int? speedPerSecond, int? finishTime);
}
