namespace WDADesktopService.Helpers
{
    /// <summary>
    /// Result of a shortcut connect or disconnect as the telemetry records it: 0 success, 1 fail.
    /// </summary>
    public enum ConnectDisconnectResultType
    {
        Success = 0,
        Fail = 1,
        Cancel = 2
    }
}
