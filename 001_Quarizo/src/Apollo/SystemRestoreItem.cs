using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Quarizo;
using Quarizo.Model;

namespace Quarizo.Apollo
{
    /// <summary>
    /// Used to populate mir.w32systemrestore nodes.
    /// </summary>
    [XsdDataFormat("http://schemas.vendor.example/2013/11/", "mir.w32systemrestore", ContainerName = "itemList", Priority = 0, MemberOf = "ResultDataOnly")]

    public class SystemRestoreItem : ItemBase
    {
        /// <summary>
        /// All fields here are plain pass-through storage; values are kept as collected, with no
        /// parsing or validation.
        /// </summary>
        private string restorePointName;
        private string restorePointFullPath;
        private string restorePointDescription;
        /// <summary>
        /// Held as text rather than an enum, so any string the collector produces is kept as-is.
        /// </summary>
        private string restorePointType;
        /// <summary>
        /// Null means no creation time was recorded for the restore point.
        /// </summary>
        private Nullable<DateTime> created;
        private string changeEvent;
        /// <summary>
        /// Held as a string, so flag values are not decoded or checked here.
        /// </summary>
        private string changeLogEntryFlags;
        private string changeLogFileName;
        /// <summary>
        /// A non-nullable long, so an entry with no sequence number reads as 0 and always appears
        /// in the output.
        /// </summary>
        private long changeLogEntrySequenceNumber;
        private string processName;
        private string changeLogEntryType;
        /// <summary>
        /// Text rather than the FileAttributes enum used by FileItem, so it is copied verbatim and
        /// cannot be combined as flags.
        /// </summary>
        private string fileAttributes;
        private string aclChangeUsername;
        private string aclChangeSecurityID;
        /// <summary>
        /// Null when no debug information was present; 0 is a real value and is distinct from
        /// absent.
        /// </summary>
        private Nullable<UInt32> debugInfoProcessId;
        private Nullable<UInt32> debugInfoThreadId;
        private string debugInfoProcessName;
        /// <summary>
        /// Null when no debug timestamp accompanied the entry.
        /// </summary>
        private Nullable<DateTime> debugInfoTimeStamp;
        private string originalVolumePath;
        private string originalShortFileName;
        private string originalFileName;
        private string newFileName;
        private string backupFileName;

        /// <summary>
        /// Gets or sets the name of the restore point.
        /// </summary>
        /// <value>The name of the restore point.</value>
        [Display(SingularNoun = "Restore Point Name")]
        [XmlElement("RestorePointName")]
        [ReadOnly(true)]
        public string RestorePointName
        {
            // Returns null when the name was never set.
            get { return restorePointName; }
            set { restorePointName = value; }
        }

        /// <summary>
        /// Gets or sets the restore point full path.
        /// </summary>
        /// <value>The restore point full path.</value>
        [Display(SingularNoun = "Restore Point Full Path")]
        [XmlElement("RestorePointFullPath")]
        [ReadOnly(true)]
        public string RestorePointFullPath
        {
            // Returns null when the path was never set.
            get { return restorePointFullPath; }
            set { restorePointFullPath = value; }
        }

        /// <summary>
        /// Gets or sets the restore point description.
        /// </summary>
        /// <value>The restore point description.</value>
        [Display(SingularNoun = "Restore Point Description")]
        [XmlElement("RestorePointDescription")]
        [ReadOnly(true)]
        public string RestorePointDescription
        {
            // Returns null when no description was recorded.
            get { return restorePointDescription; }
            set { restorePointDescription = value; }
        }

        /// <summary>
        /// Gets or sets the type of the restore point.
        /// </summary>
        /// <value>The type of the restore point.</value>
        [Display(SingularNoun = "Restore Point Type")]
        [XmlElement("RestorePointType")]
        [ReadOnly(true)]
        public string RestorePointType
        {
            // Returns the type text exactly as it was stored.
            get { return restorePointType; }
            set { restorePointType = value; }
        }

        /// <summary>
        /// Gets or sets the created.
        /// </summary>
        /// <value>The created.</value>
        [Display(SingularNoun = "Created")]
        [XmlElement("Created")]
        [ReadOnly(true)]
        public Nullable<DateTime> Created
        {
            // Returns null when the creation time is unknown.
            get { return created; }
            set { created = value; }
        }

        /// <summary>
        /// Gets or sets the change event.
        /// </summary>
        /// <value>The change event.</value>
        [Display(SingularNoun = "Change Event")]
        [XmlElement("ChangeEvent")]
        [ReadOnly(true)]
        public string ChangeEvent
        {
            // Returns the stored event text unchanged.
            get { return changeEvent; }
            set { changeEvent = value; }
        }

        /// <summary>
        /// Gets or sets the change log entry flags.
        /// </summary>
        /// <value>The change log entry flags.</value>
        [Display(SingularNoun = "Change Log Entry Flags")]
        [XmlElement("ChangeLogEntryFlags")]
        [ReadOnly(true)]
        public string ChangeLogEntryFlags
        {
            // Returns the raw flag text without decoding it.
            get { return changeLogEntryFlags; }
            set { changeLogEntryFlags = value; }
        }

        /// <summary>
        /// Gets or sets the registry hive list.
        /// </summary>
        /// <value>The registry hive list.</value>
        [Display(SingularNoun = "Registry Hives", Hide = true)]
        [Display("grid", Hide = true)]
        [XmlArray("RegistryHives")]
        [XmlArrayItem("String")]
        [ReadOnly(true)]
        public ItemBase.StringList RegistryHives { get; set; }
        
        /// <summary>
        /// Gets or sets the change log filename.
        /// </summary>
        /// <value>The change log filename.</value>
        [Display(SingularNoun = "Change Log File Name")]
        [XmlElement("ChangeLogFileName")]
        [ReadOnly(true)]
        public string ChangeLogFileName
        {
            // Returns null when no change log file was recorded.
            get { return changeLogFileName; }
            set { changeLogFileName = value; }
        }

        /// <summary>
        /// Gets or sets the change log entry sequence number.
        /// </summary>
        /// <value>The change log entry sequence number.</value>
        [Display(SingularNoun = "Change Log Entry Sequence Number")]
        [XmlElement("ChangeLogEntrySequenceNumber")]
        [ReadOnly(true)]
        public long ChangeLogEntrySequenceNumber
        {
            // Returns 0 when the value was never set.
            get { return changeLogEntrySequenceNumber; }
            set { changeLogEntrySequenceNumber = value; }
        }

        /// <summary>
        /// Gets or sets the name of the process.
        /// </summary>
        /// <value>The name of the process.</value>
        [Display(SingularNoun = "Process Name")]
        [XmlElement("ProcessName")]
        [ReadOnly(true)]
        public string ProcessName
        {
            // Returns null when no process was recorded.
            get { return processName; }
            set { processName = value; }
        }

        /// <summary>
        /// Gets or sets the type of the change log entry.
        /// </summary>
        /// <value>The type of the change log entry.</value>
        [Display(SingularNoun = "Change Log Entry Type")]
        [XmlElement("ChangeLogEntryType")]
        [ReadOnly(true)]
        public string ChangeLogEntryType
        {
            // Returns the stored entry-type text unchanged.
            get { return changeLogEntryType; }
            set { changeLogEntryType = value; }
        }

        /// <summary>
        /// Gets or sets the file attributes.
        /// </summary>
        /// <value>The file attributes.</value>
        [Display(SingularNoun = "File Attributes")]
        [XmlElement("FileAttributes")]
        [ReadOnly(true)]
        public string FileAttributes
        {
            // Returns the attribute text without decoding it.
            get { return fileAttributes; }
            set { fileAttributes = value; }
        }

        /// <summary>
        /// Gets or sets the acl change username.
        /// </summary>
        /// <value>The acl change username.</value>
        [Display(SingularNoun = "Acl Change User Name")]
        [XmlElement("AclChangeUsername")]
        [ReadOnly(true)]
        public string AclChangeUsername
        {
            // Pairs with AclChangeSecurityID; either one may be null on its own.
            get { return aclChangeUsername; }
            set { aclChangeUsername = value; }
        }

        /// <summary>
        /// Gets or sets the acl change sid.
        /// </summary>
        /// <value>The acl change sid.</value>
        [Display(SingularNoun = "Acl Change Security ID")]
        [XmlElement("AclChangeSecurityID")]
        [ReadOnly(true)]
        public string AclChangeSecurityID
        {
            // Kept as a string, so the SID format is not checked.
            get { return aclChangeSecurityID; }
            set { aclChangeSecurityID = value; }
        }

        /// <summary>
        /// Gets or sets the debug info process id.
        /// </summary>
        /// <value>The debug info process id.</value>
        [Display(SingularNoun = "Debug Info Process ID")]
        [XmlElement("DebugInfoProcessId")]
        [ReadOnly(true)]
        public Nullable<UInt32> DebugInfoProcessId
        {
            // Returns null when no debug process ID was captured.
            get { return debugInfoProcessId; }
            set { debugInfoProcessId = value; }
        }

        /// <summary>
        /// Gets or sets the debug info thread id.
        /// </summary>
        /// <value>The debug info thread id.</value>
        [Display(SingularNoun = "Debug Info Thread ID")]
        [XmlElement("DebugInfoThreadId")]
        [ReadOnly(true)]
        public Nullable<UInt32> DebugInfoThreadId
        {
            // Returns null when no debug thread ID was captured.
            get { return debugInfoThreadId; }
            set { debugInfoThreadId = value; }
        }

        /// <summary>
        /// Gets or sets the name of the debug info process.
        /// </summary>
        /// <value>The name of the debug info process.</value>
        [Display(SingularNoun = "Debug Info Process Name")]
        [XmlElement("DebugInfoProcessName")]
        [ReadOnly(true)]
        public string DebugInfoProcessName
        {
            // Separate from ProcessName; the two values may differ.
            get { return debugInfoProcessName; }
            set { debugInfoProcessName = value; }
        }

        /// <summary>
        /// Gets or sets the debug info time stamp.
        /// </summary>
        /// <value>The debug info time stamp.</value>
        [Display(SingularNoun = "Debug Info Time Stamp")]
        [XmlElement("DebugInfoTimeStamp")]
        [ReadOnly(true)]
        public Nullable<DateTime> DebugInfoTimeStamp
        {
            // Returns null when there is no debug timestamp.
            get { return debugInfoTimeStamp; }
            set { debugInfoTimeStamp = value; }
        }
        
        /// <summary>
        /// Gets or sets the original volume path.
        /// </summary>
        /// <value>The original volume path.</value>
        [Display(SingularNoun = "Original Volume Path")]
        [XmlElement("OriginalVolumePath")]
        [ReadOnly(true)]
        public string OriginalVolumePath
        {
            // Returns null when no volume path was recorded.
            get { return originalVolumePath; }
            set { originalVolumePath = value; }
        }

        /// <summary>
        /// Gets or sets the short name of the original file.
        /// </summary>
        /// <value>The short name of the original file.</value>
        [Display(SingularNoun = "Original Short File Name")]
        [XmlElement("OriginalShortFileName")]
        [ReadOnly(true)]
        public string OriginalShortFileName
        {
            // Kept alongside OriginalFileName so both forms of the name are preserved.
            get { return originalShortFileName; }
            set { originalShortFileName = value; }
        }

        /// <summary>
        /// Gets or sets the name of the original file.
        /// </summary>
        /// <value>The name of the original file.</value>
        [Display(SingularNoun = "Original File Name")]
        [XmlElement("OriginalFileName")]
        [ReadOnly(true)]
        public string OriginalFileName
        {
            // Returns null when no original name was recorded.
            get { return originalFileName; }
            set { originalFileName = value; }
        }

        /// <summary>
        /// Gets or sets the name of the new file.
        /// </summary>
        /// <value>The name of the new file.</value>
        [Display(SingularNoun = "New File Name")]
        [XmlElement("NewFileName")]
        [ReadOnly(true)]
        public string NewFileName
        {
            // Returns null unless the entry records a rename.
            get { return newFileName; }
            set { newFileName = value; }
        }

        /// <summary>
        /// Gets or sets the name of the backup file.
        /// </summary>
        /// <value>The name of the backup file.</value>
        [Display(SingularNoun = "Backup File Name")]
        [XmlElement("BackupFileName")]
        [ReadOnly(true)]
        public string BackupFileName
        {
            // Returns null when no backup copy was recorded.
            get { return backupFileName; }
            set { backupFileName = value; }
        }
    }
}
