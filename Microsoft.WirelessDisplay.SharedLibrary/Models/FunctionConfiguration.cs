/*
 * Collects repeated Configuration elements, which DeviceConfigData searches by exact key.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Microsoft.WirelessDisplay.SharedLibrary.Models
{
    public class FunctionConfiguration
    {
        [XmlElement("Configuration")]
        public List<Configuration> Infos = new List<Configuration>();
    }
}
