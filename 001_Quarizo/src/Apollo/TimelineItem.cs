/*
 * Models one timeline entry as six string or date values that name where an event came from and
 * when it happened. Each property wraps a private field with a plain getter and setter, so it
 * behaves like an auto-property, with no validation and null accepted. The XmlElement and XmlRoot
 * attributes fix the element names XmlSerializer uses.
 */
using System;
using System.Xml.Serialization;

namespace Quarizo.Apollo
{
    /// <summary>
    /// An element in a timeline.
    /// </summary>
    [System.Xml.Serialization.XmlRoot("TimelineItem")]
    [XsdDataFormat("http://schemas.quarizo.com/2013/11/", "mir.timeline", ContainerName = "itemList", Priority = 0, MemberOf = "ResultDataOnly")]
    public class TimelineItem : ItemBase
    {

        private string source;
        private string uid;
        private DateTime time;
        private string sourceItemType;
        private string sourceField;
        private string itemXml;

        /// <summary>
        /// Serialized under the element name resourcehref rather than Source, so XML consumers must
        /// look for that name.
        /// </summary>
        [DisplayAttribute(SingularNoun = "Source")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        [System.Xml.Serialization.XmlElement("resourcehref")]
        public string Source
        {
            get { return this.source; }
            set { this.source = value; }
        }

        [DisplayAttribute(SingularNoun = "UID")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        [System.Xml.Serialization.XmlElement("uid")]
        public string Uid
        {
            get { return this.uid; }
            set { this.uid = value; }
        }

        /// <summary>
        /// Non-nullable DateTime, so an item whose Time was never set serializes DateTime.MinValue
        /// instead of omitting the element.
        /// </summary>
        [DisplayAttribute(SingularNoun = "Time")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        [System.Xml.Serialization.XmlElement("time")]
        public DateTime Time
        {
            get { return this.time; }
            set { this.time = value; }
        }

        [DisplayAttribute(SingularNoun = "Source Item Type")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        [System.Xml.Serialization.XmlElement("type")]
        public string SourceItemType
        {
            get { return this.sourceItemType; }
            set { this.sourceItemType = value; }
        }

        [DisplayAttribute(SingularNoun = "Source Field")]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        [System.Xml.Serialization.XmlElement("field")]
        public string SourceField
        {
            get { return this.sourceField; }
            set { this.sourceField = value; }
        }

        /// <summary>
        /// Stored as a string even though DisplayAttribute is given Type = typeof(ItemBase).
        /// XmlSerializer writes it as text under summary, so any XML markup inside is escaped, not
        /// nested.
        /// </summary>
        [DisplayAttribute(SingularNoun = "Item Summary" , Type = typeof(ItemBase), Hide = true)]
        [System.ComponentModel.ReadOnlyAttribute(true)]
        [System.Xml.Serialization.XmlElement("summary")]
        public string ItemXml
        {
            get { return this.itemXml; }
            set { this.itemXml = value; }
        }

    }
}
