namespace WDADesktopService.Helpers
{
    /// <summary>
    /// Adapter results that the user can recover from, apart from the DeviceCommunicationErrorType
    /// values; a disconnect that ends with one is recorded as cancelled.
    /// </summary>
    public enum RecoverableErrors
    {
        ERROR_NEED_GENCODE = -200
    }
}
