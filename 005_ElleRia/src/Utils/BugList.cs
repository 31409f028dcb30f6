/*
 * Root for serializing bugs to XML: a Bugs element with each item as a Bug child directly under
 * it, e.g. <Bugs><Bug/><Bug/></Bugs>; XmlInclude registers the related types with the serializer.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ElleRia.Utils
{
    [XmlInclude(typeof(Task))]
    [XmlInclude(typeof(Build))]
    [XmlInclude(typeof(Comment))]
    [XmlInclude(typeof(EntityState))]
    [XmlInclude(typeof(ItemsBase))]
    [XmlInclude(typeof(Field))]
    [XmlInclude(typeof(CustomFieldValue))]
    [XmlInclude(typeof(Bug))]
    [XmlInclude(typeof(Story))]
    [XmlRoot("Bugs")]
    public class BugList
    {
        [XmlElement("Bug")]
        public List<Bug> Bugs { get; set; }
    }
}
