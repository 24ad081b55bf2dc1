/*
 * Gathers repeated Page child elements, in document order, into one list of first-run pages.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Microsoft.WirelessDisplay.SharedLibrary.Models
{
    public class FirstRunExperience
    {
        [XmlElement("Page")]
        public List<Page> Pages = new List<Page>();
    }
}
