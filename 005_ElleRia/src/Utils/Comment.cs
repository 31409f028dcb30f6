/*
 * XML shape of a comment: Id is serialized as an attribute and Description as a child element.
 */
using System;
using System.Xml.Serialization;

namespace ElleRia.Utils
{
    public class Comment
    {
        [XmlAttribute]
        public String Id { get; set; }

        [XmlElement]
        public String Description { get; set; }
    }
}
