/*
 * Names one function with MinOS and MaxOS bounds read as strings from XML attributes. Absent
 * attributes leave these values null.
 */
using System.Xml.Serialization;

namespace Microsoft.WirelessDisplay.SharedLibrary.Models
{
    public class Function
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("MinOS")]
        public string MinOS { get; set; }

        [XmlAttribute("MaxOS")]
        public string MaxOS { get; set; }
    }
}
