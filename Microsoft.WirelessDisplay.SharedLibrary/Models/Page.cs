/*
 * Describes one first-run page: its index, the left, right and full view names, and
 * AutoNextPageDelaySecond, all read from XML attributes.
 */
using System;
using System.Xml.Serialization;

namespace Microsoft.WirelessDisplay.SharedLibrary.Models
{
    public class Page
    {
        /// <summary>
        /// Has no XmlAttribute, so XmlSerializer handles it as a child element named
        /// IsAutoPlayFinish.
        /// </summary>
        public bool IsAutoPlayFinish { get; set; }

        [XmlAttribute("Index")]
        public int Index { get; set; }

        [XmlAttribute("LeftPageViewName")]
        public string LeftPageViewName { get; set; }

        [XmlAttribute("RightPageViewName")]
        public string RightPageViewName { get; set; }

        [XmlAttribute("FullPageViewName")]
        public string FullPageViewName { get; set; }

        [XmlAttribute("AutoNextPageDelaySecond")]
        public int AutoNextPageDelaySecond { get; set; }

    }
}
