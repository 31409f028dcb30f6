/*
 * Value of a custom field, with Id, Name and Kind all serialized as XML attributes; Bug.FixedIn
 * reads its Name.
 */
using System;
using System.Xml.Serialization;

namespace ElleRia.Utils
{
    public class CustomFieldValue
    {
        [XmlAttribute]
        public String Id { get; set; }

        [XmlAttribute]
        public String Name { get; set; }

        [XmlAttribute]
        public String Kind { get; set; }
    }
}
