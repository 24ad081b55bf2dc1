/*
 * String values for the PBC mode; Auto and Manual equal FirmwareCommandParam's constants of the
 * same names.
 */
namespace Microsoft.WirelessDisplay.SharedLibrary.Common
{
    public class PBCMode
    {
        public const string Unknown = "Unknown";
        public const string Auto = "Auto";
        public const string Manual = "Manual";
        public const string Disabled = "Disabled";
    }
}
