/*
 * Holds the fields of one event log entry as a plain data item derived from ItemBase, with no
 * behavior beyond auto-properties. The XsdDataFormat attribute registers it under the
 * mir.w32eventlogs format with an itemList container. XmlSerializer maps each property to the
 * element named in its XmlElement or XmlArray attribute. Every property is marked ReadOnly(true),
 * which System.ComponentModel property editors treat as not editable.
 */
#region

using System;
using System.ComponentModel;
using System.Xml.Serialization;

#endregion

namespace Quarizo.Apollo
{
    /// <summary>
    /// The format name and the element names below form the serialized contract, so renaming one
    /// changes the XML this type reads and writes.
    /// </summary>
    [XsdDataFormat("http://schemas.quarizo.com/2013/11/", "mir.w32eventlogs", ContainerName = "itemList", Priority = 0,
            MemberOf = "ResultDataOnly")
        ]
    public class EventLogItem : ItemBase
    {
        #region Public Properties

        /// <summary>
        /// The element name is upper-case EID while most others start lower-case; XML names are
        /// case-sensitive, so the exact casing must be kept.
        /// </summary>
        [DisplayAttribute(SingularNoun = "EID")]
        [XmlElement("EID")]
        [ReadOnly(true)]
        public long EID
        {
            get;
            set;
        }

        [DisplayAttribute(SingularNoun = "Log")]
        [XmlElement("log")]
        [ReadOnly(true)]
        public string Log
        {
            get;
            set;
        }

        /// <summary>
        /// Activity, process and thread identifiers are strings, so their text is carried as-is
        /// with no numeric parsing or range check.
        /// </summary>
        [ReadOnly(true)]
        [XmlElement("CorrelationActivityId")]
        [DisplayAttribute(SingularNoun = "Correlation Activity ID")]
        public string CorrelationActivityID
        {
            get;
            set;
        }

        [DisplayAttribute(SingularNoun = "Correlation Related Activity ID")]
        [XmlElement("CorrelationRelatedActivityId")]
        [ReadOnly(true)]
        public string CorrelationRelatedActivityId
        {
            get;
            set;
        }

        [ReadOnly(true)]
        [XmlElement("ExecutionProcessId")]
        [DisplayAttribute(SingularNoun = "Execution Process ID")]
        public string ExecutionProcessId
        {
            get;
            set;
        }

        [XmlElement("ExecutionThreadId")]
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Execution Thread ID")]
        public string ExecutionThreadId
        {
            get;
            set;
        }

        /// <summary>
        /// Index and the other long properties stay 0 when their element is absent on
        /// deserialization, so 0 cannot be told apart from a missing value.
        /// </summary>
        [DisplayAttribute(SingularNoun = "Index")]
        [XmlElement("index")]
        [ReadOnly(true)]
        public long Index
        {
            get;
            set;
        }

        [DisplayAttribute(SingularNoun = "Type")]
        [XmlElement("type")]
        [ReadOnly(true)]
        public string Type
        {
            get;
            set;
        }

        [DisplayAttribute(SingularNoun = "Category Number")]
        [ReadOnly(true)]
        [XmlElement("categoryNum")]
        public long CategoryNum
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable, so an item can hold no generated time; a plain DateTime would fall back to
        /// DateTime.MinValue instead.
        /// </summary>
        [DisplayAttribute(SingularNoun = "Generated Time")]
        [ReadOnly(true)]
        [XmlElement("genTime")]
        public DateTime? GenTime
        {
            get;
            set;
        }

        [ReadOnly(true)]
        [XmlElement("writeTime")]
        [DisplayAttribute(SingularNoun = "Write Time")]
        public DateTime? WriteTime
        {
            get;
            set;
        }

        [DisplayAttribute(SingularNoun = "Reserved")]
        [XmlElement("reserved")]
        [ReadOnly(true)]
        public long Reserved
        {
            get;
            set;
        }

        [XmlElement("source")]
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Source")]
        public string Source
        {
            get;
            set;
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Machine")]
        [XmlElement("machine")]
        public string Machine
        {
            get;
            set;
        }

        [XmlElement("user")]
        [DisplayAttribute(SingularNoun = "User")]
        [ReadOnly(true)]
        public string User
        {
            get;
            set;
        }

        [ReadOnly(true)]
        [XmlElement("category")]
        [DisplayAttribute(SingularNoun = "Category")]
        public string Category
        {
            get;
            set;
        }

        [XmlElement("message")]
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Message")]
        public string Message
        {
            get;
            set;
        }

        /// <summary>
        /// XmlArray writes a wrapper element named unformattedMessage with one child per entry. The
        /// two DisplayAttribute instances set Hide for both the default and the grid context.
        /// </summary>
        [ReadOnly(true)]
        [XmlArray("unformattedMessage")]
        [DisplayAttribute(SingularNoun = "Unformatted Message", Hide = true)]
        [DisplayAttribute(Context = "grid", Hide = true)]
        public StringList UnformattedMessage
        {
            get;
            set;
        }

        /// <summary>
        /// XmlSerializer encodes a byte array as base64 text inside the blob element, so the XML is
        /// about a third larger than the raw bytes.
        /// </summary>
        [ReadOnly(true)]
        [DisplayAttribute(Context = "grid", Hide = true)]
        [XmlElement("blob")]
        [DisplayAttribute(SingularNoun = "Blob", Hide = true)]
        public byte[] Blob
        {
            get;
            set;
        }


        #endregion
    }
}
