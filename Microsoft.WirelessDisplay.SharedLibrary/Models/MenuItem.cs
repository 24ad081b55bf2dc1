/*
 * Holds a menu item's Name, read from its XML attribute.
 */
using System.Xml.Serialization;

namespace Microsoft.WirelessDisplay.SharedLibrary.Models
{
    public class MenuItem
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }
    }
}
