/*
 * Entity state whose Id and Name are both serialized as XML attributes.
 */
using System;
using System.Xml.Serialization;

namespace ElleRia.Utils
{
    public class EntityState
    {
        [XmlAttribute]
        public String Id { get; set; }

        [XmlAttribute]
        public String Name { get; set; }
    }
}
