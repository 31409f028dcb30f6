using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;
using System.ComponentModel.Design;
using Quarizo;
namespace Quarizo.Apollo
{
    /// <summary>
    /// Schema binding for this item type; Priority and MemberOf are passed to XsdDataFormat as
    /// given.
    /// </summary>
    [Quarizo.XsdDataFormat("http://schemas.vendor.example/2013/11/", "mir.w32processes",
                   ContainerName = "itemList", Priority = 0,
        MemberOf = "ResultDataOnly")]
    public class ProcessItem : ItemBase
    {
        private uint? pid;

        /// <summary>
        /// Get or sets the process id for this process (required).
        /// </summary>
        [ReadOnly(true)]
        [XmlElement("pid")]
        [Display(SingularNoun = "PID")]
        public uint? Pid
        {
            get { return pid; }
            set { pid = value; }
        }

        private uint? parentPid;
        /// <summary>
        /// Gets or sets the parent's process id for this process
        /// (required if exsits).
        /// </summary>
        [XmlElement("parentpid")]
        [ReadOnly(true)]
        [Display(SingularNoun = "Parent PID")]
        public uint? ParentPid
        {
            get { return parentPid; }
            set { parentPid = value; }
        }

        /// <summary>
        /// Gets or sets the user owner string (username) of this process
        /// (required).
        /// </summary>
        [XmlElement("Username")]
        [Display(SingularNoun="Username")]
        public string UserOwner { get; set; }

        /// <summary>
        /// Gets or sets the security id (string) of the process user owner,
        /// (required)
        /// if known.
        /// </summary>
        [XmlElement("SecurityID")]
        [Display(SingularNoun="Security ID (SID)")]
        public string SID { get; set; }

        /// <summary>
        /// Gets or sets the type of SID in this item.
        /// </summary>
        [XmlElement("SecurityType")]
        [Display(SingularNoun="SID Type")]
        public UserItem.SIDTypes? SecurityType { get; set; }
        
        private string path;
        /// <summary>
        /// Gets or sets the full path to the process executed, (optional).
        /// </summary>
        [XmlElement("path")]
        [ReadOnly(true)]
        [Display(SingularNoun="Path")]
        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        private string name;
        /// <summary>
        /// Gets or sets the name of the process executed (required if the
        /// path is not given).
        /// </summary>
        [XmlElement("name")]
        [ReadOnly(true)]
        [Display(SingularNoun="Name")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private string arguments;
        /// <summary>
        /// Gets or sets the arguments the process was started with, (optional).
        /// </summary>
        [ReadOnly(true)]
        [Display(SingularNoun="Arguments")]
        [XmlElement("arguments")]
        public string Arguments
        {
            get { return arguments; }
            set { arguments = value; }
        }

        private DateTime? startTime;
        /// <summary>
        /// Gets or sets the start time for this process, (optional).
        /// </summary>
        [XmlElement("startTime")]
        [ReadOnly(true)]
        [Display(SingularNoun="Start Time")]
        public DateTime? StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }

        /// <summary>
        /// This is a non-nullable TimeSpan, so an absent value reads as zero instead of null.
        /// </summary>
        private TimeSpan kernelTimeElapsed;
        /// <summary>
        /// Get or sets the time in kernel mode that has elapsed for this
        /// process, (optional).
        /// </summary>
        [XmlElement("kernelTime", Type=typeof(Duration))]
        [ReadOnly(true)]
        [Display(SingularNoun="Kernel Time Elapsed")]
        public TimeSpan KernelTimeElapsed
        {
            get { return kernelTimeElapsed; }
            set { kernelTimeElapsed = value; }
        }

        private TimeSpan userTimeElapsed;
        /// <summary>
        /// Gets or sets the elapsed time in user mode for this process
        /// (optional).
        /// </summary>
        [XmlElement("userTime", Type=typeof(Duration))]
        [ReadOnly(true)]
        [Display(SingularNoun="User Time Elapsed")]
        public TimeSpan UserTimeElapsed
        {
            get { return userTimeElapsed; }
            set { userTimeElapsed = value; }
        }

        /// <summary>
        /// Gets or sets the string table for this object (optional).
        /// </summary>
        [XmlArray("StringList")]
        [XmlArrayItem("string")]
        [Display(SingularNoun="Strings", Hide=true)]
        [ReadOnly(true)]
        public StringList Strings { get; set; } // optional choice

        
        private string hidden;
        /// <summary>
        /// Gets or sets whether the process is hidden at the
        /// time of collection or not (optional).
        /// </summary>
        [XmlElement("hidden")]
        [Display(SingularNoun="Hidden")]
        public string Hidden
        {
            get { return hidden; }
            set { hidden = value; }
        }

        /// <summary>
        /// Represents an item for an open handle on a process.
        /// </summary>
        public class Handle : ItemBase
        {
            private ulong? index;

            /// <summary>
            /// Gets or sets the index of the handle <i>(required)</i>.
            /// </summary>
            [TypeConverter(typeof(HexConverter))]
            [Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
            [Display(SingularNoun="Index")]
            [ReadOnly(true)]
            public ulong? Index
            {
                get { return index; }
                set { index = value; }
            }

            private ulong? accessMask;
            
            /// <summary>
            /// Gets or sets the Access Mask of this handle <i>(optional)</i>.
            /// </summary>
            [Display(SingularNoun="Access Mask")]
            [TypeConverter(typeof(HexConverter))]
            [Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
            [ReadOnly(true)]
            public ulong? AccessMask
            {
                get { return accessMask; }
                set { accessMask = value; }
            }

            private ulong? objectAddress;
            
            /// <summary>
            /// Gets or sets the kernel address of the object that the handle
            /// is open on <i>(optional)</i>.
            /// </summary>
            [Display(SingularNoun="Object Address")]
            [TypeConverter(typeof(HexConverter))]
            [Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
            [ReadOnly(true)]
            public ulong? ObjectAddress
            {
                get { return objectAddress; }
                set { objectAddress = value; }
            }

            private ulong? handleCount;
            
            /// <summary>
            /// Gets or sets the non-zero number of handles for this object
            /// <i>(required)</i>.
            /// </summary>
            [Display(SingularNoun="Handle Count")]
            [ReadOnly(true)]
            public ulong? HandleCount
            {
                get { return handleCount; }
                set { handleCount = value; }
            }

            private ulong? pointerCount;
            
            /// <summary>
            /// Gets or sets the number of pointers open on this object
            /// <i>(required)</i>.
            /// </summary>
            [Display(SingularNoun="Pointer Count")]
            [ReadOnly(true)]
            public ulong? PointerCount
            {
                get { return pointerCount; }
                set { pointerCount = value; }
            }

            private string type;
            
            /// <summary>
            /// Gets or sets the type of object <i>(required)</i>.
            /// </summary>
            [Display(SingularNoun="Type")]
            [ReadOnly(true)]
            public string Type
            {
                get { return type; }
                set { type = value; }
            }

            private string name;
            
            /// <summary>
            /// Gets or sets the name of the object <i>(option)</i>.
            /// </summary>
            [Display(SingularNoun="Name")]
            [ReadOnly(true)]
            public string Name
            {
                get { return name; }
                set { name = value; }
            }
        }

        /// <summary>
        /// Gets or sets a list of handles on this object <i>(optional)</i>,
        /// may be zero length.
        /// </summary>
        [XmlArray("HandleList")]
        [Display("grid", Hide=true)]
        [Display(SingularNoun="Handle List", Hide=true)]
        [ReadOnly(true)]
        public List<Handle> HandleList
        {
            get { return handleList; }
            set { handleList = value; }
        }
        /// <summary>
        /// Null until assigned, so callers must tell null apart from an empty list.
        /// </summary>
        private List<Handle> handleList = null;

        /// <summary>
        /// Derives from HashItem, so each section also carries the file MD5, SHA1 and SHA-256 slots
        /// beside MemD5.
        /// </summary>
        public class MemorySection : HashItem
        {
            private string protection;
            
            /// <summary>
            /// Gets or sets the protection flags on a memory section
            /// <i>(required)</i>.
            /// </summary>
            [Display(SingularNoun="Protection")]
            [ReadOnly(true)]
            public string Protection
            {
                get { return protection; }
                set { protection = value; }
            }

            private ulong? regionStart;
            
            /// <summary>
            /// Gets or sets the start address of the region <i>(required)</i>.
            /// </summary>
            [Display(SingularNoun="Region Start")]
            [ReadOnly(true)]
            [Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
            [TypeConverter(typeof(HexConverter))]
            public ulong? RegionStart
            {
                get { return regionStart; }
                set { regionStart = value; }
            }

            private ulong? regionSize;

            /// <summary>
            /// Gets or sets the size of the memory section <i>(required)</i>.
            /// </summary>
            [Display(SingularNoun="Region Size")]
            [ReadOnly(true)]
            [Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
            [TypeConverter(typeof(HexConverter))]
            public ulong? RegionSize
            {
                get { return regionSize; }
                set { regionSize = value; }
            }

            private bool? mapped;
            
            /// <summary>
            /// Gets or sets whether the memory section is mapped <i>(required)</i>.
            /// </summary>
            [Display(SingularNoun="Mapped")]
            [ReadOnly(true)]
            public bool? Mapped
            {
                get { return mapped; }
                set { mapped = value; }
            }

            private ulong? rawFlags;

            /// <summary>
            /// Gets or sets the raw flags on the memory section <i>(required)</i>.
            /// </summary>
            [Editor("Quarizo.UI.HexNumberEditor,Quarizo.Model.UI", "System.Drawing.Design.UITypeEditor,System.Drawing")]
            [ReadOnly(true)]
            [Display(SingularNoun = "Raw Flags")]
            [TypeConverter(typeof(HexConverter))]
            public ulong? RawFlags
            {
                get { return rawFlags; }
                set { rawFlags = value; }
            }

            private string name;
            /// <summary>
            /// Gets or sets the name of the memory section <i>(required)</i>.
            /// </summary>
            [Display(SingularNoun="Flags")]
            [ReadOnly(true)]
            public string Name
            {
                get { return name; }
                set { name = value; }
            }

            /// <summary>
            /// Gets or sets whether the memory section has indications that the
            /// section is injected <i>(optional)</i>.
            /// </summary>
            [XmlElement("Injected")]
            public bool? Injected { get; set; }

            /// <summary>
            /// Gets or sets whether the file backing the memory section is signed
            /// with a valid digital signature.
            /// </summary>
            [XmlElement("DigitalSignature")]
            [Display("grid", Hide=true)]
            [Display(SingularNoun="Digital Signature", Hide=true)]
            [ReadOnly(true)]
            public PEInfo.DigitalSignatureInfo DigitalSignature { get; set; }

            /// <summary>
            /// Gets or sets a subset of properties from the on-disk file that
            /// was mapped to this memory region.
            /// </summary>
            [XmlElement("PEInfo")]
            [Display(Context = "grid", Hide=true)]
            [Display(SingularNoun="PEInfo", Hide=true)]
            public PEInfo PEInfo { get; set; }

            /// <summary>
            /// Gets or sets the collected MD5 sum for the in-memory contents of
            /// the memory section.
            /// </summary>
            [XmlElement("MemD5")]
            [ReadOnly(true)]
            public ItemBase.Md5HashSum MemD5 { get; set; }
        }

        private List<MemorySection> sectionList = null;
        
        /// <summary>
        /// Gets or sets a list of MemorySection descriptions <i>(not required)</i>,
        /// may be zero length.
        /// </summary>
        [XmlArray("SectionList")]
        [Display("grid", Hide=true)]
        [Display(SingularNoun="Section List", Hide=true)]
        [ReadOnly(true)]
        public List<MemorySection> SectionList
        {
            get { return sectionList; }
            set { sectionList = value; }
        }

        private List<PortItem> portList;

        /// <summary>
        /// Gets or sets a list of ports opened by the process
        /// (may be zero length).
        /// </summary>
        [Display("grid", Hide=true)]
        [Display(SingularNoun="Port List", Hide=true)]
        [XmlArray("PortList")]
        [ReadOnly(true)]
        public List<PortItem> PortList
        {
            get { return portList; }
            set { portList = value; }
        }
    }
}
