/*
 * Holds one scheduled task entry as serializable data derived from ItemBase, together with its
 * triggers and its actions. Some properties use private tsk-prefixed backing fields and others are
 * auto-properties, and both behave the same under XmlSerializer. The nested enums are written to
 * XML by member name. The nested TaskAction and Trigger classes are serialized inside the
 * ActionList and TriggerList wrapper elements. The only logic is Trigger.ToString.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

#endregion

namespace Quarizo.Apollo
{
    /// <summary>
    /// Registers the type under the mir.w32tasks format with an itemList container; the element
    /// names in the XmlElement attributes below belong to that format.
    /// </summary>
    [XsdDataFormat("http://schemas.quarizo.com/2013/11/", "mir.w32tasks", ContainerName = "itemList", Priority = 0,
            MemberOf = "ResultDataOnly")
        ]
    public class TaskItem : ItemBase
    {
        /// <summary>
        /// Power-of-two values let options combine by bitwise OR. XmlSerializer writes a
        /// combination as space-separated member names; for example, 0x5 becomes
        /// TASK_FLAG_INTERACTIVE TASK_FLAG_DISABLED.
        /// </summary>
        [Flags]
        public enum TaskFlags
        {
            /// <summary>
            /// This zero member names the no-flags state, and it is the value of an unset tskFlags
            /// field.
            /// </summary>
            TASK_FLAG_ZERO = 0x00000000,
            TASK_FLAG_INTERACTIVE = 0x00000001,
            TASK_FLAG_DELETE_WHEN_DONE = 0x00000002,
            TASK_FLAG_DISABLED = 0x00000004,
            TASK_FLAG_HIDDEN = 0x00000008,
            TASK_FLAG_RUN_ONLY_IF_LOGGED_ON = 0x00000010,
            TASK_FLAG_START_ONLY_IF_IDLE = 0x00000020,
            TASK_FLAG_SYSTEM_REQUIRED = 0x00000040,
            TASK_FLAG_KILL_ON_IDLE_END = 0x00000080,
            TASK_FLAG_RESTART_ON_IDLE_RESUME = 0x00000100,
            TASK_FLAG_DONT_START_IF_ON_BATTERIES = 0x00000200,
            TASK_FLAG_KILL_IF_GOING_ON_BATTERIES = 0x00000400,
            TASK_FLAG_RUN_IF_CONNECTED_TO_INTERNET = 0x00000800,
        }

        /// <summary>
        /// Members take implicit values 0 to 5 in declaration order, so an unset priority reads as
        /// HIGH_PRIORITY_CLASS. Inserting or reordering members changes the integer behind each
        /// name.
        /// </summary>
        public enum TaskPriority
        {
            HIGH_PRIORITY_CLASS,
            NORMAL_PRIORITY_CLASS,
            IDLE_PRIORITY_CLASS,
            REALTIME_PRIORITY_CLASS,
            ABOVE_NORMAL_PRIORITY_CLASS,
            BELOW_NORMAL_PRIORITY_CLASS,
        }

        /// <summary>
        /// Twenty-four members take implicit values 0 to 23, so an unset status is
        /// SCHED_S_TASK_READY, and inserting a member shifts every later value.
        /// </summary>
        public enum TaskStatus
        {
            SCHED_S_TASK_READY,
            SCHED_S_TASK_RUNNING,
            SCHED_S_TASK_NOT_SCHEDULED,
            SCHED_E_SERVICE_NOT_RUNNING,
            SCHED_E_UNSUPPORTED_ACCOUNT_OPTION,
            SCHED_E_UNKNOWN_OBJECT_VERSION,
            SCHED_E_NO_SECURITY_SERVICES,
            SCHED_E_ACCOUNT_DBASE_CORRUPT,
            SCHED_E_ACCOUNT_NAME_NOT_FOUND,
            SCHED_E_ACCOUNT_INFORMATION_NOT_SET,
            SCHED_E_INVALID_TASK,
            SCHED_E_CANNOT_OPEN_TASK,
            SCHED_E_SERVICE_NOT_INSTALLED,
            SCHED_E_TASK_NOT_RUNNING,
            SCHED_E_TASK_NOT_READY,
            SCHED_E_TRIGGER_NOT_FOUND,
            SCHED_S_EVENT_TRIGGER,
            SCHED_S_TASK_NO_VALID_TRIGGERS,
            SCHED_S_TASK_TERMINATED,
            SCHED_S_TASK_NO_MORE_RUNS,
            SCHED_S_TASK_HAS_NOT_RUN,
            SCHED_S_TASK_DISABLED,
            TASK_STATE_UNKNOWN,
            TASK_STATE_QUEUED,
        }


        #region Fields

        /// <summary>
        /// These fields back the explicit properties below, which read and write them directly with
        /// no checks, so null and any cast enum integer pass through unchanged.
        /// </summary>
        private string tskAccountName;
        private string tskApplicationName;
        private string tskComment;
        private string tskCreator;
        private long tskExitCode;
        private TaskFlags tskFlags;
        private TimeSpan tskMaxRunTime;
        private DateTime? tskMostRecentRunTime;
        private string tskName;
        private DateTime? tskNextRunTime;
        private string tskParameters;
        private TaskPriority tskPriority;
        private TaskStatus tskStatus;
        private byte[] tskWorkItemData;
        private string tskWorkingDirectory;

        #endregion

        #region Public Properties

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Account Name")]
        [XmlElement("AccountName")]
        public string AccountName
        {
            get
            {
                return this.tskAccountName;
            }
            set
            {
                this.tskAccountName = value;
            }
        }

        /// <summary>
        /// Unlike most properties here, VirtualPath, CreationDate, AccountRunLevel and
        /// AccountLogonType carry no ReadOnly or DisplayAttribute, so this class gives them no
        /// display label or read-only marking.
        /// </summary>
        [XmlElement("VirtualPath")]
        public string VirtualPath
        {
            get;
            set;
        }

        /// <summary>
        /// Non-nullable, so a missing creation date deserializes as DateTime.MinValue rather than
        /// null.
        /// </summary>
        [XmlElement("CreationDate")]
        public DateTime CreationDate
        {
            get;
            set;
        }

        [XmlElement("AccountRunLevel")]
        public string AccountRunLevel
        {
            get;
            set;
        }

        [XmlElement("AccountLogonType")]
        public string AccountLogonType
        {
            get;
            set;
        }

        [DisplayAttribute(SingularNoun = "Application Name")]
        [XmlElement("ApplicationName")]
        [ReadOnly(true)]
        public string ApplicationName
        {
            get
            {
                return this.tskApplicationName;
            }
            set
            {
                this.tskApplicationName = value;
            }
        }

        [XmlElement("Comment")]
        [DisplayAttribute(SingularNoun = "Comment")]
        [ReadOnly(true)]
        public string Comment
        {
            get
            {
                return this.tskComment;
            }
            set
            {
                this.tskComment = value;
            }
        }

        [DisplayAttribute(SingularNoun = "Creator")]
        [XmlElement("Creator")]
        [ReadOnly(true)]
        public string Creator
        {
            get
            {
                return this.tskCreator;
            }
            set
            {
                this.tskCreator = value;
            }
        }

        [DisplayAttribute(SingularNoun = "Exit Code")]
        [ReadOnly(true)]
        [XmlElement("ExitCode")]
        public long ExitCode
        {
            get
            {
                return this.tskExitCode;
            }
            set
            {
                this.tskExitCode = value;
            }
        }

        /// <summary>
        /// The element is named Flag, singular, even though the property is Flags; a combined value
        /// still goes into this one element as space-separated names.
        /// </summary>
        [DisplayAttribute(SingularNoun = "Flags")]
        [XmlElement("Flag")]
        [ReadOnly(true)]
        public TaskFlags Flags
        {
            get
            {
                return this.tskFlags;
            }
            set
            {
                this.tskFlags = value;
            }
        }

        /// <summary>
        /// The XML mapping declares this TimeSpan as the Duration type, because XmlSerializer has
        /// no usable TimeSpan representation of its own.
        /// </summary>
        [XmlElement("MaxRunTime", Type = typeof (Duration))]
        [DisplayAttribute(SingularNoun = "Max Run Time")]
        [ReadOnly(true)]
        public TimeSpan MaxRunTime
        {
            get
            {
                return this.tskMaxRunTime;
            }
            set
            {
                this.tskMaxRunTime = value;
            }
        }

        /// <summary>
        /// Nullable, so the time can be absent instead of falling back to DateTime.MinValue.
        /// </summary>
        [DisplayAttribute(SingularNoun = "Most Recent Run Time")]
        [XmlElement("MostRecentRunTime")]
        [ReadOnly(true)]
        public DateTime? MostRecentRunTime
        {
            get
            {
                return this.tskMostRecentRunTime;
            }
            set
            {
                this.tskMostRecentRunTime = value;
            }
        }

        [XmlElement("Name")]
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Name")]
        public string Name
        {
            get
            {
                return this.tskName;
            }
            set
            {
                this.tskName = value;
            }
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Next Run Time")]
        [XmlElement("NextRunTime")]
        public DateTime? NextRunTime
        {
            get
            {
                return this.tskNextRunTime;
            }
            set
            {
                this.tskNextRunTime = value;
            }
        }

        /// <summary>
        /// Without XmlArrayItem, each entry under the TriggerList wrapper is an element named after
        /// its type, Trigger, so renaming the nested class changes the XML.
        /// </summary>
        [XmlArray("TriggerList")]
        [DisplayAttribute(SingularNoun = "Trigger List", Hide = true)]
        [DisplayAttribute(Context = "grid", Hide = true)]
        [ReadOnly(true)]
        public List<Trigger> TriggerList
        {
            get;
            set;
        }

        /// <summary>
        /// Each TaskAction is written as an Action element inside the ActionList wrapper, and both
        /// DisplayAttribute instances set Hide for this list.
        /// </summary>
        [XmlArray("ActionList")]
        [DisplayAttribute(Context = "grid", Hide = true)]
        [DisplayAttribute(SingularNoun = "Action List", Hide = true)]
        [XmlArrayItem("Action")]
        [ReadOnly(true)]
        public List<TaskAction> ActionList
        {
            get;
            set;
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Parameters")]
        [XmlElement("Parameters")]
        public string Parameters
        {
            get
            {
                return this.tskParameters;
            }
            set
            {
                this.tskParameters = value;
            }
        }

        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Priority")]
        [XmlElement("Priority")]
        public TaskPriority Priority
        {
            get
            {
                return this.tskPriority;
            }
            set
            {
                this.tskPriority = value;
            }
        }

        [XmlElement("Status")]
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Status")]
        public TaskStatus Status
        {
            get
            {
                return this.tskStatus;
            }
            set
            {
                this.tskStatus = value;
            }
        }

        /// <summary>
        /// Written as base64 text by XmlSerializer and hidden through DisplayAttribute in both the
        /// default and the grid context.
        /// </summary>
        [XmlElement("WorkItemData")]
        [DisplayAttribute(Context = "grid", Hide = true)]
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Work Item Data", Hide = true)]
        public byte[] WorkItemData
        {
            get
            {
                return this.tskWorkItemData;
            }
            set
            {
                this.tskWorkItemData = value;
            }
        }

        [XmlElement("WorkingDirectory")]
        [ReadOnly(true)]
        [DisplayAttribute(SingularNoun = "Working Directory")]
        public string WorkingDirectory
        {
            get
            {
                return this.tskWorkingDirectory;
            }
            set
            {
                this.tskWorkingDirectory = value;
            }
        }

        /// <summary>
        /// The hash and signature properties have no DisplayAttribute, unlike the task properties
        /// above.
        /// </summary>
        [ReadOnly(true)]
        [XmlElement("md5sum")]
        public Md5HashSum Md5Sum
        {
            get;
            set;
        }

        [XmlElement("sha1sum")]
        [ReadOnly(true)]
        public Sha1HashSum Sha1Sum
        {
            get;
            set;
        }

        [ReadOnly(true)]
        [XmlElement("sha256sum")]
        public Sha256HashSum Sha256Sum
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable booleans keep three states, so null remains distinct from false.
        /// </summary>
        [XmlElement("SignatureExists")]
        [ReadOnly(true)]
        public bool? SignatureExists
        {
            get;
            set;
        }

        [XmlElement("SignatureVerified")]
        [ReadOnly(true)]
        public bool? SignatureVerified
        {
            get;
            set;
        }


        [XmlElement("SignatureDescription")]
        [ReadOnly(true)]
        public string SignatureDescription
        {
            get;
            set;
        }

        [XmlElement("CertificateSubject")]
        [ReadOnly(true)]
        public string CertificateSubject
        {
            get;
            set;
        }

        [ReadOnly(true)]
        [XmlElement("CertificateIssuer")]
        public string CertificateIssuer
        {
            get;
            set;
        }


        #endregion

        #region Nested type: TaskAction

        /// <summary>
        /// Carries COM, e-mail, program and message fields side by side in one flat type. With no
        /// XML attributes except on DigitalSignature, each property serializes as an element named
        /// after itself.
        /// </summary>
        public class TaskAction
        {
            public string ActionType
            {
                get;
                set;
            }

            public string COMClassId
            {
                get;
                set;
            }

            public string COMData
            {
                get;
                set;
            }

            public string EmailBody
            {
                get;
                set;
            }

            public string EmailServer
            {
                get;
                set;
            }

            public string EmailSubject
            {
                get;
                set;
            }

            public string EmailTo
            {
                get;
                set;
            }

            public string EmailCC
            {
                get;
                set;
            }

            public string EmailBCC
            {
                get;
                set;
            }

            public string EmailReplyTo
            {
                get;
                set;
            }

            public string EmailFrom
            {
                get;
                set;
            }

            public string EmailAttachments
            {
                get;
                set;
            }

            public string ExecProgramPath
            {
                get;
                set;
            }

            public string ExecArguments
            {
                get;
                set;
            }

            public string ExecWorkingDirectory
            {
                get;
                set;
            }

            /// <summary>
            /// Program hashes are plain strings here, unlike the typed hash-sum properties on
            /// TaskItem.
            /// </summary>
            public string ExecProgramMd5sum
            {
                get;
                set;
            }

            public string ExecProgramSha1sum
            {
                get;
                set;
            }

            public string ExecProgramSha256sum
            {
                get;
                set;
            }

            /// <summary>
            /// The explicit element name matches the property name, so the XML is the same as with
            /// the default name.
            /// </summary>
            [XmlElement("DigitalSignature")]
            public PEInfo.DigitalSignatureInfo DigitalSignature
            {
                get;
                set;
            }

            public string ShowMessageTitle
            {
                get;
                set;
            }

            public string ShowMessageBody
            {
                get;
                set;
            }
        }

        #endregion

        #region Nested type: Trigger

        /// <summary>
        /// Only Begin and Frequency use backing fields, and only those two appear in ToString.
        /// </summary>
        public class Trigger
        {
            /// <summary>
            /// Fifteen members take implicit values 0 to 14 in declaration order, so an unset
            /// Frequency is TASK_TIME_TRIGGER_ONCE.
            /// </summary>
            public enum TriggerFrequency
            {
                TASK_TIME_TRIGGER_ONCE,
                TASK_EVENT_TRIGGER_ON_IDLE,
                TASK_EVENT_TRIGGER_AT_SYSTEMSTART,
                TASK_EVENT_TRIGGER_AT_LOGON,
                TASK_TIME_TRIGGER_DAILY,
                TASK_TIME_TRIGGER_WEEKLY,
                TASK_TIME_TRIGGER_MONTHLYDATE,
                TASK_TIME_TRIGGER_MONTHLYDOW,
                TASK_TRIGGER_EVENT,
                TASK_TRIGGER_TIME,
                TASK_TRIGGER_IDLE,
                TASK_TRIGGER_REGISTRATION,
                TASK_TRIGGER_BOOT,
                TASK_TRIGGER_LOGON,
                TASK_TRIGGER_SESSION_STATE_CHANGE,
            }

            private DateTime? tgrBegin;
            private TriggerFrequency tgrFrequency;

            [ReadOnly(true)]
            [XmlElement("TriggerBegin")]
            public DateTime? Begin
            {
                get
                {
                    return this.tgrBegin;
                }
                set
                {
                    this.tgrBegin = value;
                }
            }


            /// <summary>
            /// Unlike Begin, this property has no ReadOnly attribute.
            /// </summary>
            [XmlElement("TriggerFrequency")]
            public TriggerFrequency Frequency
            {
                get
                {
                    return this.tgrFrequency;
                }
                set
                {
                    this.tgrFrequency = value;
                }
            }

            [XmlElement("TriggerEnabled")]
            public bool TriggerEnabled
            {
                get;
                set;
            }

            /// <summary>
            /// Non-nullable, unlike Begin, so an unset end time is DateTime.MinValue and is written
            /// to XML as that value.
            /// </summary>
            [XmlElement("TriggerEnd")]
            public DateTime TriggerEnd
            {
                get;
                set;
            }

            /// <summary>
            /// Like MaxRunTime, both TimeSpan properties of Trigger are mapped through the Duration
            /// type.
            /// </summary>
            [XmlElement("TriggerMaxRunTime", Type = typeof (Duration))]
            public TimeSpan TriggerMaxRunTime
            {
                get;
                set;
            }

            [XmlElement("TriggerDelay", Type = typeof (Duration))]
            public TimeSpan TriggerDelay
            {
                get;
                set;
            }

            [XmlElement("TriggerSessionChangeType")]
            public string TriggerSessionChangeType
            {
                get;
                set;
            }

            [XmlElement("TriggerSubscription")]
            public string TriggerSubscription
            {
                get;
                set;
            }

            [XmlElement("TriggerValueQueries")]
            public string TriggerValueQueries
            {
                get;
                set;
            }

            [XmlElement("TriggerUsername")]
            public string TriggerUsername
            {
                get;
                set;
            }

            /// <summary>
            /// Formats Begin with the current culture, or as N/A when null, and then the Frequency
            /// member name. For example, a null Begin with TASK_TRIGGER_BOOT gives Begin: N/A
            /// Frequency: TASK_TRIGGER_BOOT, with three spaces between the parts.
            /// </summary>
            public override string ToString()
            {
                return string.Format("Begin: {0}   Frequency: {1}", (Begin.HasValue ? Begin.Value.ToString() : "N/A"),
                        Frequency.ToString());
            }
        }

        #endregion
    }
}
