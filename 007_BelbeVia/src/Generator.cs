/*
 * Holds a generator's name and priority, serialized as XML attributes.
 */
using System;
using System.Xml.Serialization;

namespace BelbeVia
{
    public class Generator
    {
        [XmlAttribute("priority")]
        public Int32 Priority { get; set; }

        [XmlAttribute("name")]
        public String Name { get; set; }
    }
}
