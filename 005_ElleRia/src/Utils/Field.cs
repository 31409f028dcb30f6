/*
 * Named custom field: Name is an XML element and Value a nested element that carries its data as
 * attributes.
 */
using System;
using System.Xml.Serialization;

namespace ElleRia.Utils
{
    public class Field
    {
        [XmlElement]
        public String Name { get; set; }

        [XmlElement]
        public CustomFieldValue Value { get; set; }
    }
}
