/*
 * Root for serializing tasks to XML: a Tasks element with each item as a Task child directly under
 * it, with no wrapper; XmlInclude registers the related types.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ElleRia.Utils
{
    [XmlInclude(typeof(Bug))]
    [XmlInclude(typeof(Comment))]
    [XmlInclude(typeof(CustomFieldValue))]
    [XmlInclude(typeof(Story))]
    [XmlInclude(typeof(Task))]
    [XmlInclude(typeof(EntityState))]
    [XmlInclude(typeof(Field))]
    [XmlInclude(typeof(Build))]
    [XmlInclude(typeof(ItemsBase))]
    [XmlRoot("Tasks")]
    public class TaskList
    {
        [XmlElement("Task")]
        public List<Task> Tasks { get; set; }
    }
}
