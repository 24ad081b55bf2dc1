/*
 * Gathers repeated MenuItem child elements into a single list during XML deserialization.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Microsoft.WirelessDisplay.SharedLibrary.Models
{
    public class EnableMenuItems
    {
        [XmlElement("MenuItem")]
        public List<MenuItem> MenuItems = new List<MenuItem>();
    }
}
