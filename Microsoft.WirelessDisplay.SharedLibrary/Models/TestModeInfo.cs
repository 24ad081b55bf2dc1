namespace Microsoft.WirelessDisplay.SharedLibrary.Models
{
    public class TestModeInfo
    {
        /// <summary>
        /// Gets or sets a value indicating whether it is test fwlink
        /// </summary>
        public static bool IsTestFwlink { get; set; }
    }
}
