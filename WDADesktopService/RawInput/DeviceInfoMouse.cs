/*
 * A plain value holding a mouse's reported properties, with a multi-line text form.
 */
namespace WDADesktopService.RawInput
{
    /// <summary>
    /// Information about a raw input device
    /// </summary>
    public struct DeviceInfoMouse
    {
        #region Public Properties
        public uint Id;

        public uint NumberOfButtons;

        public uint SampleRate;

        public bool HasHorizontalWheel;

        #endregion // Public Properties

        #region Overrides
        /// <summary>
        /// Display fields
        /// </summary>
        public override string ToString()
        {
            // Writes one labelled line per field, each ending in a newline. For example, Id 3
            // gives the line "Id: 3".
            return string.Format("MouseInfo\n Id: {0}\n NumberOfButtons: {1}\n SampleRate: {2}\n HorizontalWheel: {3}\n",
                    Id,
                    NumberOfButtons,
                    SampleRate,
                    HasHorizontalWheel);
        }
        #endregion // Overrides
    }
}
