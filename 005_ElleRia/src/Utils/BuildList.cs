/*
 * Root for serializing builds to XML: a Builds element with each item as a Build child directly
 * under it, with no wrapper; XmlInclude registers the related types with the serializer.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ElleRia.Utils
{
    [XmlInclude(typeof(Field))]
    [XmlInclude(typeof(Build))]
    [XmlInclude(typeof(CustomFieldValue))]
    [XmlInclude(typeof(Bug))]
    [XmlInclude(typeof(Story))]
    [XmlInclude(typeof(Task))]
    [XmlInclude(typeof(ItemsBase))]
    [XmlInclude(typeof(Comment))]
    [XmlInclude(typeof(EntityState))]
    [XmlRoot("Builds")]
    public class BuildList
    {
        [XmlElement("Build")]
        public List<Build> Builds { get; set; }
    }
}
