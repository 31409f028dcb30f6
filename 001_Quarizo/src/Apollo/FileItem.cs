using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Quarizo;
using Quarizo.Model;

namespace Quarizo.Apollo
{
    /// <summary>
    /// Used to populate mir.w32files nodes.
    /// </summary>
    [XsdDataFormat("http://schemas.vendor.example/2013/11/", "mir.w32files", Priority = 0, MemberOf = "ResultDataOnly", ContainerName = "itemList")]
    public class FileItem : HashItem, IFileItem
    {
        /// <summary>
        /// Stored in a backing field rather than an auto-property; DevicePath is a plain
        /// pass-through with no normalisation or validation.
        /// </summary>
        private string devicePath;
        /// <summary>
        /// Null means the size was not collected, which is distinct from a zero-byte file; the
        /// value is exposed as SizeInBytes.
        /// </summary>
        private Nullable<long> fileSize;
        /// <summary>
        /// Null means the timestamp was not gathered. Keep it distinct from DateTime.MinValue so
        /// that a missing value is not shown as a real date.
        /// </summary>
        private Nullable<DateTime> created;
        private Nullable<DateTime> modified;
        private Nullable<DateTime> accessed;
        /// <summary>
        /// Backs the Changed property, which the viewer labels "Entry Modified" rather than
        /// "Changed".
        /// </summary>
        private Nullable<DateTime> changed;
        /// <summary>
        /// Null when the attributes were not read; the value is then distinct from a set of zero
        /// flags.
        /// </summary>
        private Nullable<FileAttributes> fileAttributes;
        /// <summary>
        /// Null unless an inode number was collected; the property carrying it is hidden in the
        /// grid view.
        /// </summary>
        private Nullable<UInt64> inode;
        /// <summary>
        /// Never initialised here, so Streams is null until a caller assigns a list; readers must
        /// check for null before iterating.
        /// </summary>
        private List<StreamItem> streams;
        /// <summary>
        /// Null until assigned; the property is shown as an expandable object in the property
        /// viewer and hidden in the grid.
        /// </summary>
        private PEInfo peInfo;
        /// <summary>
        /// A plain double with no null state, so an item with no entropy computed reports 0 and is
        /// indistinguishable from a measured zero.
        /// </summary>
        private double peakEntropy;
        /// <summary>
        /// Same as peakEntropy: defaults to 0 when never set, with no separate "not collected"
        /// state.
        /// </summary>
        private double peakCodeEntropy;

        /// <summary>
        /// Gets or sets the device path.
        /// </summary>
        /// <value>The device path.</value>
        [Display(SingularNoun = "Device Path")]
        [ReadOnly(true)]
        public string DevicePath { get { return devicePath; } set { devicePath = value; } }

        /// <summary>
        /// Gets or sets the full path.
        /// </summary>
        /// <value>The full path.</value>
        [Display(SingularNoun = "Full Path")]
        [ReadOnly(true)]
        public string FullPath { get; set; }

        /// <summary>
        /// Gets or sets the drive.
        /// </summary>
        /// <value>The drive.</value>
        [Display(SingularNoun = "Drive")]
        [ReadOnly(true)]
        public string Drive { get; set; }

        /// <summary>
        /// Gets or sets the file path.
        /// </summary>
        /// <value>The file path.</value>
        [Display(SingularNoun = "File Path")]
        [ReadOnly(true)]
        public string FilePath { get; set; }

        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>The name of the file.</value>
        [Display(SingularNoun = "File Name")]
        [ReadOnly(true)]
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the file extension.
        /// </summary>
        /// <value>The file extension.</value>
        [Display(SingularNoun = "Extension")]
        [ReadOnly(true)]
        public string FileExtension { get; set; }

        /// <summary>
        /// Gets the Path
        /// </summary>
        /// <value>The full path.</value>
        [Display(SingularNoun = "Path", Hide = true)]
        [XmlElement("FullPath")]
        [XmlIgnore]
        [ReadOnly(true)]
        public string Path { get { return FullPath; } }

        /// <summary>
        /// Gets or sets the size in bytes.
        /// </summary>
        /// <value>The size in bytes.</value>
        [Display(SingularNoun = "Size (in Bytes)")]
        [ReadOnly(true)]
        public Nullable<long> SizeInBytes { get { return fileSize; } set { fileSize = value; } }

        /// <summary>
        /// Gets or sets the created.
        /// </summary>
        /// <value>The created.</value>
        [Display(SingularNoun = "Created")]
        [ReadOnly(true)]
        public Nullable<DateTime> Created { get { return created; } set { created = value; } }

        /// <summary>
        /// Gets or sets the modified.
        /// </summary>
        /// <value>The modified.</value>
        [Display(SingularNoun = "Modified")]
        [ReadOnly(true)]
        public Nullable<DateTime> Modified { get { return modified; } set { modified = value; } }

        /// <summary>
        /// Gets or sets the accessed.
        /// </summary>
        /// <value>The accessed.</value>
        [Display(SingularNoun = "Accessed")]
        [ReadOnly(true)]
        public Nullable<DateTime> Accessed { get { return accessed; } set { accessed = value; } }

        /// <summary>
        /// Gets or sets the changed.
        /// </summary>
        /// <value>The changed.</value>
        [Display(SingularNoun = "Entry Modified")]
        [ReadOnly(true)]
        public Nullable<DateTime> Changed { get { return changed; } set { changed = value; } }

        /// <summary>
        /// Gets or sets the filename created.
        /// </summary>
        /// <value>The filename created.</value>
        [Display(SingularNoun = "Filename Created")]
        [ReadOnly(true)]
        public Nullable<DateTime> FilenameCreated { get; set; }

        /// <summary>
        /// Gets or sets the filename modified.
        /// </summary>
        /// <value>The filename modified.</value>
        [Display(SingularNoun = "Filename Modified")]
        [ReadOnly(true)]
        public Nullable<DateTime> FilenameModified { get; set; }

        /// <summary>
        /// Gets or sets the filename accessed.
        /// </summary>
        /// <value>The filename accessed.</value>
        [Display(SingularNoun = "Filename Accessed")]
        [ReadOnly(true)]
        public Nullable<DateTime> FilenameAccessed { get; set; }

        /// <summary>
        /// Gets or sets the filename changed.
        /// </summary>
        /// <value>The filename changed.</value>
        [Display(SingularNoun = "Filename Changed")]
        [ReadOnly(true)]
        public Nullable<DateTime> FilenameChanged { get; set; }

        /// <summary>
        /// Gets or sets the file attributes.
        /// </summary>
        /// <value>The file attributes.</value>
        [Display(SingularNoun = "Attributes")]
        [ReadOnly(true)]
        public Nullable<FileAttributes> FileAttributes { get { return fileAttributes; } set { fileAttributes = value; } }

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>The username.</value>
        [Display(SingularNoun = "Username")]
        [XmlElement("Username")]
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the SID.
        /// </summary>
        /// <value>The SID.</value>
        [Display(SingularNoun = "Security ID (SID)")]
        [XmlElement("SecurityID")]
        public string SID { get; set; }

        /// <summary>
        /// Gets or sets the type of the SID.
        /// </summary>
        /// <value>The type of the SID.</value>
        [Display(SingularNoun = "SID Type")]
        [XmlElement("SecurityType")]
        public string SIDType { get; set; }

        /// <summary>
        /// Gets or sets the INode attribute(Unix specific).
        /// </summary>
        /// <value>The INode.</value>
        [Display(SingularNoun = "Inode")]
        [Display(Context = "grid", Hide = true)]
        [ReadOnly(true)]
        public Nullable<UInt64> INode { get { return inode; } set { inode = value; } }

        /// <summary>
        /// Gets or sets the alternate data streams.
        /// </summary>
        /// <value>The streams.</value>
        [Display(SingularNoun = "Streams", Hide = true)]
        [Display(Context = "grid", Hide = true)]
        [XmlArray("StreamList")]
        [XmlArrayItem("Stream")]
        [ReadOnly(true)]
        public List<StreamItem> Streams
        {
            // Returns the stored reference itself, so changes made through the returned list
            // change this item.
            get { return streams; }
            // Accepts null; the list is stored as given, not copied.
            set { streams = value; }
        }

        /// <summary>
        /// Gets or sets the PE info.
        /// </summary>
        /// <value>The PE info.</value>
        [Display(SingularNoun = "PE Info", Hide = true)]
        [Display(Context = "grid", Hide = true)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        [ReadOnly(true)]
        public PEInfo PEInfo
        {
            // Returns null when no PE data was attached.
            get { return peInfo; }
            set { peInfo = value; }
        }

        /// <summary>
        /// Gets or sets the peak entropy.
        /// </summary>
        /// <value>The peak entropy.</value>
        [Display(SingularNoun = "Peak Entropy")]
        [Display(Context = "grid")]
        [ReadOnly(true)]
        public double PeakEntropy
        {
            // Yields 0 when never set, since double has no null state.
            get { return peakEntropy; }
            set { peakEntropy = value; }
        }

        /// <summary>
        /// Gets or sets the peak code entropy.
        /// </summary>
        /// <value>The peak code entropy.</value>
        [Display(SingularNoun = "Peak Code Entropy")]
        [Display(Context = "grid")]
        [ReadOnly(true)]
        public double PeakCodeEntropy
        {
            // Yields 0 when never set, since double has no null state.
            get { return peakCodeEntropy; }
            set { peakCodeEntropy = value; }
        }

        /// <summary>
        /// Gets or sets the strings.
        /// </summary>
        /// <value>The strings.</value>
        [Display(SingularNoun = "Strings", Hide = true)]
        [XmlArray("StringList")]
        [XmlArrayItem("string")]
        [ReadOnly(true)]
        public ItemBase.StringList Strings { get; set; }
    }
}
