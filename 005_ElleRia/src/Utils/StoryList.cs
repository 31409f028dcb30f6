/*
 * Root for serializing user stories to XML: a UserStories element with each Story written as a
 * UserStory child directly under it; XmlInclude registers the related types.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ElleRia.Utils
{
    [XmlInclude(typeof(ItemsBase))]
    [XmlInclude(typeof(Field))]
    [XmlInclude(typeof(CustomFieldValue))]
    [XmlInclude(typeof(Build))]
    [XmlInclude(typeof(Comment))]
    [XmlInclude(typeof(EntityState))]
    [XmlInclude(typeof(Bug))]
    [XmlInclude(typeof(Story))]
    [XmlInclude(typeof(Task))]
    [XmlRoot("UserStories")]
    public class StoryList
    {
        [XmlElement("UserStory")]
        public List<Story> Stories { get; set; }
    }
}
