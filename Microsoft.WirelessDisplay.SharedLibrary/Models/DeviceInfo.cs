using Microsoft.WirelessDisplay.SharedLibrary.ViewModels;

namespace Microsoft.WirelessDisplay.SharedLibrary.Models
{
    /// <summary>
    /// Device info
    /// </summary>
    public class DeviceInfo:ViewModelBase
    {
        /// <summary>
        /// device name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// device version
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// device type
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// is device connected or not
        /// </summary>
        public bool IsConnected { get; set; }

        /// <summary>
        /// is need update device
        /// </summary>
        public bool IsNeedUpdateDevice { get; set; }

        private bool isHidden;

        /// <summary>
        /// Device hidden status
        /// </summary>
        public bool IsHidden
        {
            get { return isHidden; }
            set
            {
                SetProperty(ref isHidden, value);
            }
        }
    }
}
