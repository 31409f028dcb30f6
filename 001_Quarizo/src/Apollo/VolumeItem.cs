using System;
using System.ComponentModel;
using System.IO;
using System.Security.AccessControl;
using System.Xml.Serialization;
using Quarizo.Model;

namespace Quarizo.Apollo
{
    /// <summary>
    /// Used to populate mir.w32volumes nodes
    /// </summary>
    [XsdDataFormat("http://schemas.vendor.example/2013/11/","mir.w32volumes",Priority=0,MemberOf="ResultDataOnly",ContainerName="itemList")]
    public class VolumeItem : ItemBase
    {
        /// <summary>
        /// Bit flags for file system flags.
        /// </summary>
        [Flags]
        public enum VolumeFileSystemFlags : int
        {
            /// <summary>
            /// Each member is a distinct power of two so values combine with bitwise OR, e.g. 1 | 2
            /// | 4 = 7 means case-sensitive search, preserved names and Unicode on disk together.
            /// </summary>
            FILE_CASE_SENSITIVE_SEARCH = 1,
            FILE_CASE_PRESERVED_NAMES = 2,
            FILE_UNICODE_ON_DISK = 4,
            FILE_PERSISTENT_ACLS = 8,
            FILE_FILE_COMPRESSION = 16,
            FILE_VOLUME_QUOTAS = 32,
            FILE_SUPPORTS_SPARSE_FILES = 64,
            FILE_SUPPORTS_REPARSE_POINTS = 128,
            FILE_SUPPORTS_REMOTE_STORAGE = 256,
            /// <summary>
            /// The values jump from 256 to 32768, so bits between them have no named member; a
            /// stored value with such bits set keeps them, but they have no name when formatted.
            /// </summary>
            FILE_VOLUME_IS_COMPRESSED = 32768,
            FILE_SUPPORTS_OBJECT_IDS = 65536,
            FILE_SUPPORTS_ENCRYPTION = 131072,
            FILE_NAMED_STREAMS = 262144,
            FILE_READ_ONLY_VOLUME = 524288,
        }

        /// <summary>
        /// Enum containing types of Volumes.
        /// </summary>
        public enum VolumeTypeEnum : int
        {
            /// <summary>
            /// The drive type cannot be determined.
            /// </summary>
            DRIVE_UNKNOWN = 0,

            /// <summary>
            /// The root path is invalid; for example, there is no volume is mounted at the specified path.
            /// </summary>
            DRIVE_NO_ROOT_DIR=1,

            /// <summary>
            /// The drive has removable media; for example, a floppy drive or removable hard disk.
            /// </summary>
            DRIVE_REMOVABLE=2,

            /// <summary>
            /// The drive has fixed media; for example, a hard disk drive or flash drive.
            /// </summary>
            DRIVE_FIXED=3,
            
            /// <summary>
            /// The drive is a remote (network) drive.
            /// </summary>
            DRIVE_REMOTE=4,

            /// <summary>
            /// The drive is a CD-ROM drive.
            /// </summary>
            DRIVE_CDROM=5,

            /// <summary>
            /// The drive is a RAM disk.
            /// </summary>
            DRIVE_RAMDISK=6

        }

        /// <summary>
        /// Distinct from name below; both are kept and serialised under separate elements.
        /// </summary>
        private string volumeName;
        private string devicePath;
        /// <summary>
        /// Kept as a string, so it can hold an empty or multi-character value; no format is
        /// enforced.
        /// </summary>
        private string driveLetter;
        /// <summary>
        /// Null means the type was not collected, which is distinct from DRIVE_UNKNOWN (0), where a
        /// type query ran but returned no type.
        /// </summary>
        private Nullable<VolumeTypeEnum> volumeType;
        private string name;
        /// <summary>
        /// Null when no serial number was collected. It is held as long, so any unsigned 32-bit
        /// serial fits without wrapping to a negative value.
        /// </summary>
        private Nullable<long> volumeSerialNumber;
        /// <summary>
        /// Null when the flags were not read; zero means the flags were read and none were set.
        /// </summary>
        private Nullable<VolumeFileSystemFlags> volumeFileSystemFlags;
        private string volumeFileSystemName;
        /// <summary>
        /// Held in allocation units, not bytes. Bytes = units × SectorsPerAllocationUnit ×
        /// BytesPerSector, e.g. 1000 × 8 × 512 = 4,096,000; compute this in 64-bit to avoid
        /// overflow.
        /// </summary>
        private Nullable<System.Int64> volumeActualAvailableAllocationUnits;
        /// <summary>
        /// Same units as the available count, so free space as a fraction is available / total; the
        /// division needs a guard for a null or zero total.
        /// </summary>
        private Nullable<System.Int64> volumeTotalAllocationUnits;
        /// <summary>
        /// Null when geometry was not collected; any byte calculation from the allocation units
        /// needs both this and the sectors-per-unit value present.
        /// </summary>
        private Nullable<System.Int32> volumeBytesPerSector;
        /// <summary>
        /// Multiplied by BytesPerSector to give bytes per allocation unit, e.g. 8 × 512 = 4096.
        /// </summary>
        private Nullable<System.Int32> volumeSectorsPerAllocationUnit;
        private Nullable<DateTime> volumeCreationTime;
        /// <summary>
        /// A three-state value: null means unknown, which is distinct from not mounted.
        /// </summary>
        private Nullable<bool> isVolumeMounted;

        /// <summary>
        /// Gets or sets the name of the volume.
        /// </summary>
        /// <value>The name of the volume.</value>
        [Display(SingularNoun = "Volume Name")]
        [ReadOnly(true)]
        public string VolumeName { get { return volumeName; } set { volumeName = value; } }
        
        /// <summary>
        /// Gets or sets the device path.
        /// </summary>
        /// <value>The device path.</value>
        [Display(SingularNoun = "Device Path")]
        [ReadOnly(true)]
        public string DevicePath { get { return devicePath; } set { devicePath = value; } }
        
        /// <summary>
        /// Gets or sets the drive letter.
        /// </summary>
        /// <value>The drive letter.</value>
        [Display(SingularNoun = "Drive Letter")]
        [ReadOnly(true)]
        public string DriveLetter { get { return driveLetter; } set { driveLetter = value; } }
        
        /// <summary>
        /// Gets or sets the type of the volume.
        /// </summary>
        /// <value>The type of the volume.</value>
        [Display(SingularNoun = "Volume Type")]
        [XmlElement("Type")]
        [ReadOnly(true)]
        public Nullable<VolumeTypeEnum> VolumeType { get { return volumeType; } set { volumeType = value; } }
        
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [Display(SingularNoun = "Name")]
        [XmlElement("Name")]
        [ReadOnly(true)]
        public string Name { get { return name; } set { name = value; } }
        
        /// <summary>
        /// Gets or sets the volume serial number.
        /// </summary>
        /// <value>The volume serial number.</value>
        [Display(SingularNoun = "Serial Number")]
        [XmlElement("SerialNumber")]
        [ReadOnly(true)]
        public Nullable<long> VolumeSerialNumber { get { return volumeSerialNumber;} set { volumeSerialNumber = value;} }
        
        /// <summary>
        /// Gets or sets the file system flags.
        /// </summary>
        /// <value>The file system flags.</value>
        [Display(SingularNoun = "File System Flags")]
        [XmlElement("FileSystemFlags")]
        [ReadOnly(true)]
        public Nullable<VolumeFileSystemFlags> FileSystemFlags { get { return volumeFileSystemFlags; } set { volumeFileSystemFlags = value; } }
        
        /// <summary>
        /// Gets or sets the name of the file system.
        /// </summary>
        /// <value>The name of the file system.</value>
        [Display(SingularNoun = "File System Name")]
        [XmlElement("FileSystemName")]
        [ReadOnly(true)]
        public string FileSystemName { get { return volumeFileSystemName; } set { volumeFileSystemName = value; } }
        
        /// <summary>
        /// Gets or sets the actual available allocation units.
        /// </summary>
        /// <value>The actual available allocation units.</value>
        [Display(SingularNoun = "Actual Available Allocation Units")]
        [XmlElement("ActualAvailableAllocationUnits")]
        [ReadOnly(true)]
        public Nullable<System.Int64> ActualAvailableAllocationUnits { get { return volumeActualAvailableAllocationUnits; } set { volumeActualAvailableAllocationUnits = value; } }
        
        /// <summary>
        /// Gets or sets the total allocation units.
        /// </summary>
        /// <value>The total allocation units.</value>
        [Display(SingularNoun = "Total Allocation Units")]
        [XmlElement("TotalAllocationUnits")]
        [ReadOnly(true)]
        public Nullable<System.Int64> TotalAllocationUnits { get { return volumeTotalAllocationUnits; } set { volumeTotalAllocationUnits = value; } }
        
        /// <summary>
        /// Gets or sets the bytes per sector.
        /// </summary>
        /// <value>The bytes per sector.</value>
        [Display(SingularNoun = "Bytes per Sector")]
        [XmlElement("BytesPerSector")]
        [ReadOnly(true)]
        public Nullable<System.Int32> BytesPerSector { get { return volumeBytesPerSector; } set {volumeBytesPerSector = value;} }
        
        /// <summary>
        /// Gets or sets the sectors per allocation unit.
        /// </summary>
        /// <value>The sectors per allocation unit.</value>
        [Display(SingularNoun = "Sectors per Allocation Unit")]
        [XmlElement("SectorsPerAllocationUnit")]
        [ReadOnly(true)]
        public Nullable<System.Int32> SectorsPerAllocationUnit { get { return volumeSectorsPerAllocationUnit; } set { volumeSectorsPerAllocationUnit = value; } }
        
        /// <summary>
        /// Gets or sets the creation time.
        /// </summary>
        /// <value>The creation time.</value>
        [Display(SingularNoun = "Creation Time")]
        [XmlElement("CreationTime")]
        [ReadOnly(true)]
        public Nullable<DateTime> CreationTime { get { return volumeCreationTime; } set { volumeCreationTime = value; } }

        /// <summary>
        /// Gets or sets the is volume mounted.
        /// </summary>
        /// <value>The is volume mounted.</value>
        [Display(SingularNoun = "Is Mounted")]
        [XmlElement("IsMounted")]
        [ReadOnly(true)]
        public Nullable<bool> IsMounted { get { return isVolumeMounted; } set { isVolumeMounted = value; } }
    }
}
