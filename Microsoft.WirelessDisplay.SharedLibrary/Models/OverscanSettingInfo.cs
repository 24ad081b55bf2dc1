namespace Microsoft.WirelessDisplay.SharedLibrary.Models
{
    /// <summary>
    /// Overscan setting info
    /// </summary>
    public class OverscanSettingInfo
    {
        /// <summary>
        /// true if auto Adjust
        /// </summary>        
        public bool IsAutoAdjust { get; set; }

        /// <summary>
        /// Value of Overscan
        /// </summary>        
        public int OverscanSettingValue { get; set; }
    }
}
