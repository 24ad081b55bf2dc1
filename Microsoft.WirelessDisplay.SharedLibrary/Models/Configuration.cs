/*
 * Holds one key and its value, read from the Key and Value attributes of an XML element.
 */
using System.Xml.Serialization;

namespace Microsoft.WirelessDisplay.SharedLibrary.Models
{
    public class Configuration
    {
        [XmlAttribute("Key")]
        public string Key { get; set; }

        [XmlAttribute("Value")]
        public string Value { get; set; }
    }
}
