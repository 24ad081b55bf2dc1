/*
 * Holds a single settable string meant for display.
 */
namespace Microsoft.WirelessDisplay.SharedLibrary.Data
{
    public class ReleaseDescriptionItem
    {
        public string DisplayText { get; set; }
    }
}
