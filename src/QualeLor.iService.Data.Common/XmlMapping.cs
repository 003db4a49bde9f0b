/*
 * Classes that XmlSerializer fills from a mapping document. A mapping names a root element and
 * holds elements and collections. A collection may nest at most one collection and one row
 * template, and each of these is built from elements that carry a name, a default value and a
 * mapper.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace QualeLor.iService.Data.Common
{
    [Serializable]
    public class XmlMapping
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Root")]
        public string Root { get; set; }

        /// <summary>
        /// Inside this namespace, XmlElement resolves to the class declared below and not to
        /// System.Xml.XmlElement.
        /// </summary>
        [XmlElement("XmlElement")]
        public XmlElement[] Items { get; set; }

        [XmlElement("XmlCollection")]
        public XmlCollection[] Collections { get; set; }
    }

    [Serializable]
    public class XmlElement
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("DefaultValue")]
        public string DefaultValue { get; set; }

        [XmlAttribute("Mapper")]
        public string Mapper { get; set; }
    }

    [Serializable]
    public class XmlRow
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlElement("XmlElement")]
        public XmlElement[] Items { get; set; }
    }

    [Serializable]
    public class XmlCollection
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Where")]
        public string Where { get; set; }

        [XmlAttribute("Groupby")]
        public string Groupby { get; set; }

        [XmlAttribute("CountAs")]
        public string CountAs { get; set; }

        /// <summary>
        /// The initializer keeps Visible true when the attribute is absent from the document.
        /// DefaultValue(true) makes XmlSerializer leave the attribute out when writing a true
        /// value.
        /// </summary>
        [DefaultValue(true)]
        [XmlAttribute("Visible")]
        public bool Visible { get; set; } = true;

        [XmlElement("XmlElement")]
        public XmlElement[] Items { get; set; }

        /// <summary>
        /// A single object rather than an array, matching the schema's limit of one nested
        /// collection and one row per collection.
        /// </summary>
        [XmlElement("XmlCollection")]
        public XmlCollection Collection { get; set; }

        [XmlElement("XmlRow")]
        public XmlRow Row { get; set; }
    }

}
