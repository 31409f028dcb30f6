/*
 * Holds one name-resolution entry as serializable data. The header values (host, record name,
 * record type, time to live, flags and data length) sit directly on the item. The type-specific
 * payload is kept in a nested RecordData object, which XmlSerializer writes as a child element.
 * Every property reads and writes its own backing field with no checks, so any mix of values is
 * accepted, including all nulls.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Quarizo.Apollo
{
    /// <summary>
    /// Registration metadata read by other code. ContainerName is itemList, the same element name
    /// that TIPResult uses for its item collection.
    /// </summary>
    [XsdDataFormatAttribute("http://schemas.quarizo.com/2013/11/", "mir.w32network-dns", ContainerName = "itemList", Priority = 0, MemberOf = "ResultDataOnly")]
    public class DnsEntryItem : ItemBase
    {
        private string hostField;

        private string recordNameField;

        private string recordTypeField;

        /// <summary>
        /// Nullable, so an unknown time to live stays distinct from TimeSpan.Zero.
        /// </summary>
        private System.Nullable<System.TimeSpan> timeToLiveField;

        private string flagsField;

        private System.Nullable<long> dataLengthField;

        private RecordData recordDataField;

        /// <summary>
        /// ReadOnly(true) only tells component-model consumers such as property grids not to edit
        /// the value. The public setter stays because XmlSerializer fills only public read/write
        /// properties.
        /// </summary>
        [ReadOnly(true)]
        [XmlElement("Host")]
        [DisplayAttribute(SingularNoun = "Host")]
        public string Host
        {
            get
            {
                return this.hostField;
            }
            set
            {
                this.hostField = value;
            }
        }

        [ReadOnly(true)]
        [XmlElement("RecordName")]
        [DisplayAttribute(SingularNoun = "Record Name")]
        public string RecordName
        {
            get
            {
                return this.recordNameField;
            }
            set
            {
                this.recordNameField = value;
            }
        }

        [ReadOnly(true)]
        [XmlElement("RecordType")]
        [DisplayAttribute(SingularNoun = "Record Type")]
        public string RecordType
        {
            get
            {
                return this.recordTypeField;
            }
            set
            {
                this.recordTypeField = value;
            }
        }

        /// <summary>
        /// The element is declared with Duration as its serialized type instead of TimeSpan, so the
        /// XML text comes from Duration. Changing this Type changes the wire format.
        /// </summary>
        [ReadOnly(true)]
        [XmlElement("TimeToLive", Type = typeof(Duration))]
        [DisplayAttribute(SingularNoun = "Time To Live")]
        public System.Nullable<System.TimeSpan> TimeToLive
        {
            get
            {
                return this.timeToLiveField;
            }
            set
            {
                this.timeToLiveField = value;
            }
        }

        [ReadOnly(true)]
        [XmlElement("Flags")]
        [DisplayAttribute(SingularNoun = "Flags")]
        public string Flags
        {
            get
            {
                return this.flagsField;
            }
            set
            {
                this.flagsField = value;
            }
        }

        [ReadOnly(true)]
        [XmlElement("DataLength")]
        [DisplayAttribute(SingularNoun = "Data Length")]
        public System.Nullable<long> DataLength
        {
            get
            {
                return this.dataLengthField;
            }
            set
            {
                this.dataLengthField = value;
            }
        }

        /// <summary>
        /// Hide = true is set for display, but the XmlElement still serializes the whole nested
        /// object. A null RecordData is simply left out of the XML.
        /// </summary>
        [ReadOnly(true)]
        [XmlElement("RecordData")]
        [DisplayAttribute(SingularNoun = "Record Data", Hide = true)]
        public RecordData RecordData
        {
            get
            {
                return this.recordDataField;
            }
            set
            {
                this.recordDataField = value;
            }
        }
    }
}
