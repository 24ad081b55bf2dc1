/*
 * Gathers repeated Function child elements into a single list during XML deserialization.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Microsoft.WirelessDisplay.SharedLibrary.Models
{
    public class EnableFunctions
    {
        [XmlElement("Function")]
        public List<Function> FunctionItems = new List<Function>();
    }
}
