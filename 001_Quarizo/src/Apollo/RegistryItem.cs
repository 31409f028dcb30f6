using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.ComponentModel;

namespace Quarizo.Apollo
{
    /// <summary>
    /// Result items of the hive list schema deserialize into this type; the XML names come from the
    /// XmlElement attributes, not from the property names.
    /// </summary>
    [XmlRoot("HiveItem")]
    [XsdDataFormat("http://schemas.quarizo.com/2013/11/", "mir.w32hivelist", ContainerName = "itemList", Priority = 0, MemberOf = "ResultDataOnly")]
    public class RegistryHiveItem : ItemBase
    {
        private string hiveName;
        private string hiveKey;

        /// <summary>
        /// Read from the Name element. Renaming the property alone leaves the XML unchanged, but
        /// renaming the element stops existing results from reading.
        /// </summary>
        [Display(SingularNoun = "Hive Name")]
        [ReadOnly(true)]
        [XmlElement("Name")]
        public string HiveName
        {
            get { return hiveName; }
            set { hiveName = value; }
        }


        /// <summary>
        /// Read from the Path element, the same element name that RegistryItem uses for its own
        /// Path.
        /// </summary>
        [Display(SingularNoun = "Hive Key")]
        [ReadOnly(true)]
        [XmlElement("Path")]
        public string HiveKey
        {
            get { return hiveKey; }
            set { hiveKey = value; }
        }

    }


    /// <summary>
    /// Describes a Windows registry key or value.
    /// </summary>
    [XsdDataFormat("http://schemas.quarizo.com/2013/11/", "mir.w32registry", ContainerName = "itemList", Priority = 0, MemberOf = "ResultDataOnly")]
    [XmlRoot("RegistryItem")]
    public class RegistryItem : ItemBase
    {
        /// <summary>
        /// Type of a registry value data
        /// </summary>
        public enum RegistryTypes
        {
            /// <summary>
            /// Registry type none
            /// </summary>
            REG_NONE = 0x00000000,
            /// <summary>
            /// Registry type sz
            /// </summary>
            REG_SZ = 0x00000001,
            /// <summary>
            /// Registry type expand sz
            /// </summary>
            REG_EXPAND_SZ = 0x00000002,
            /// <summary>
            /// Registry type binary
            /// </summary>
            REG_BINARY = 0x00000003,
            /// <summary>
            /// Registry type dword
            /// </summary>
            REG_DWORD = 0x00000004,
            /// <summary>
            /// Registry type dword big endian
            /// </summary>
            REG_DWORD_BIG_ENDIAN = 0x00000005,
            /// <summary>
            /// Registry type link
            /// </summary>
            REG_LINK = 0x00000006,
            /// <summary>
            /// Registry type multi sz
            /// </summary>
            REG_MULTI_SZ = 0x00000007,
            /// <summary>
            /// Registry type resource list
            /// </summary>
            REG_RESOURCE_LIST = 0x00000008,
            /// <summary>
            /// Registry type full resource descriptor
            /// </summary>
            REG_FULL_RESOURCE_DESCRIPTOR = 0x00000009,
            /// <summary>
            /// Registry type resource requirements list
            /// </summary>
            REG_RESOURCE_REQUIREMENTS_LIST = 0x0000000A,
            /// <summary>
            /// Registry type qword
            /// </summary>
            REG_QWORD = 0x0000000B,
            /// <summary>
            /// Registry type invalid type
            /// </summary>
            REG_INVALID_TYPE = 0x0000000C,
            //  this is our own valuing indicating key data
            /// <summary>
            /// Registry type key
            /// </summary>
            REG_KEY = 0x0000000D
        }

        /// <summary>
        /// Item for describing a Windows registry
        /// </summary>
        public RegistryItem() : base()
        {

        }

        /// <summary>
        /// IsNullable is false, so a null path is left out of the XML instead of being written as a
        /// nil element.
        /// </summary>
        private string path;

        /// <summary>
        /// Item path
        /// </summary>
        [XmlElement("Path", IsNullable = false)]
        [ReadOnly(true)]
        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        /// <summary>
        /// XmlSerializer writes the enum by member name, such as REG_SZ, so renaming a member
        /// changes the XML and stops earlier output from reading.
        /// </summary>
        private RegistryTypes type;
        /// <summary>
        /// Registry type
        /// </summary>
        [ReadOnly(true)]
        [Display(SingularNoun = "Type")]
        [XmlElement("Type")]
        public RegistryTypes Type
        {
            get { return type; }
            set { type = value; }
        }
        
        private DateTime? modified;

        /// <summary>
        /// Last modified time. Null for key values
        /// </summary>
        [XmlElement("Modified")]
        [ReadOnly(true)]
        [Display(SingularNoun = "Modified")]
        public DateTime? Modified
        {
            get { return modified; }
            set { modified = value; }
        }

        /// <summary>
        /// Number of sub keys. POSITION, used in colorization - let's not move
        /// </summary>
        private int? numSubKeys;
        /// <summary>
        /// Number of sub keys. POSITION, used in colorization - let's not move
        /// </summary>
        [Display(SingularNoun = "Number of Sub Keys")]
        [XmlElement("NumSubKeys")]
        [ReadOnly(true)]
        public int? NumSubKey
        {
            get { return numSubKeys; }
            set { numSubKeys = value; }
        }

        private int? numValues;
        /// <summary>
        /// Number of values, null for value elements POSITION, used in colorization - let's not move
        /// </summary>
        [ReadOnly(true)]
        [Display(SingularNoun = "Number of Values")]
        [XmlElement("NumValues")]
        public int? NumValues
        {
            get { return numValues; }
            set { numValues = value; }
        }

        private string hive;

        /// <summary>
        /// Registry hive
        /// </summary>
        [Display(SingularNoun = "Hive")]
        [XmlElement("Hive")]
        [ReadOnly(true)]
        public string Hive
        {
            get { return hive; }
            set { hive = value; }

        }

        private string keypath;

        /// <summary>
        /// The full key path
        /// </summary>
        [ReadOnly(true)]
        [XmlElement("KeyPath")]
        [Display(SingularNoun = "Key Path")]
        public string KeyPath
        {
            get { return keypath; }
            set { keypath = value; }
        }


        private string username;

        /// <summary>
        /// Name of user registry hive belongs to
        /// </summary>
        [Display(SingularNoun = "Username")]
        [XmlElement("Username")]
        [ReadOnly(true)]
        public string Username
        {
            get { return username; }
            set { username = value; }
        }


        private string valuename;

        /// <summary>
        /// Security ID (SID)
        /// </summary>
        [Display(SingularNoun = "Security ID (SID)")]
        [XmlElement("SecurityID")]
        public string SID
        {
            // Unlike its neighbours, SID has no ReadOnly attribute, so a property grid shows it as
            // editable. It maps to the SecurityID element.
            get;
            set;
        }

        /// <summary>
        /// The name of the registry value, null for keys.
        /// </summary>
        [ReadOnly(true)]
        [Display(SingularNoun = "Value Name")]
        [XmlElement("ValueName")]
        public string ValueName
        {
            get { return valuename; }
            set { valuename = value; }
        }
        /// <summary>
        /// Marked XmlElement rather than XmlArray, so each string becomes its own Text element with
        /// no wrapper. An empty list writes nothing.
        /// </summary>
        private TextValueList textValues;


        /// <summary>
        /// The text representation for this registry value
        /// </summary>
        [XmlElement("Text")]
        [Display("Text Value", Type = typeof(string))]
        [ReadOnly(true)]
        [Display(SingularNoun = "Text Values")]
        public TextValueList TextValues
        {
            get { return textValues; }
            set { textValues = value; }
        }

        /// <summary>
        /// Returns null when no list is set and an empty string for an empty list. Lines are joined
        /// with the platform newline, so {"a","b"} gives "a" and "b" on two lines.
        /// </summary>
        public string GetText()
        {
            if (TextValues == null)
                return null;
            return string.Join(Environment.NewLine, TextValues.ToArray());
        }

        /// <summary>
        /// Always replaces the list. SetText() with no arguments gives an empty list, while an
        /// explicit null array makes the list constructor throw.
        /// </summary>
        public void SetText(params string[] text)
        {
            TextValues = new TextValueList(text);
        }

        /// <summary>
        /// TypeDescriptor picks this converter up in ToString, so removing the attribute changes
        /// how the list prints.
        /// </summary>
        [TypeConverter(typeof (JoinCollectionStringConverter))]
        public class TextValueList : List<string>
        {
            public TextValueList()
            {
            }

            public TextValueList(IEnumerable<string> collection)
                : base(collection)
            {
            }

            public override string ToString()
            {

                TypeConverter converter = System.ComponentModel.TypeDescriptor.GetConverter(this);
                return converter.ConvertToString(this);
            }
        }

        public class JoinCollectionStringConverter : StringConverter
        {
            /// <summary>
            /// Static and mutable, so changing it affects every TextValueList conversion in the
            /// process.
            /// </summary>
            public static string Delimeter = System.Environment.NewLine;

            public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
            {
                return base.CanConvertTo(context, destinationType);
            }

            public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
            {
                // Only collections converted to string are joined; every other case falls through
                // to StringConverter.
                if (value is ICollection && destinationType == typeof(string))
                {
                    return CollectionUtils.Join((IEnumerable)value, Delimeter);
                }
                return base.ConvertTo(context, culture, value, destinationType);
            }
        }

                
        /// <summary>
        /// Stored separately from Value, so it is not computed from the length of the byte array.
        /// </summary>
        private long? reportedLength;

        /// <summary>
        /// Reported length of the binary data.
        /// </summary>
        [ReadOnly(true)]
        [Display(SingularNoun = "Reported Length (in Bytes)")]
        [XmlElement("ReportedLengthInBytes")]
        public long? ReportedLength
        {
            get { return reportedLength; }
            set { reportedLength = value; }
        }

        /// <summary>
        /// XmlSerializer writes a byte array as base64 text in the Value element.
        /// </summary>
        private byte[] val;

        /// <summary>
        /// The actual bytes of data. Not rendered on the GUI because it is 
        /// redundant with the textPreview
        /// </summary>
        [XmlElement("Value")]
        [Display(Context = "grid", Hide = true)]
        [Display(SingularNoun = "Value", Hide = true)]
        [ReadOnly(true)]
        public byte[] Value
        {
            get { return val; }
            set { val = value; }
        }
        public class RegistryValueStringConverter : StringConverter
        {
            /// <summary>
            /// Static and shared by all conversions, so changing it alters every later rendering.
            /// </summary>
            public static int MaxLength = 1024;
            public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
            {
                // Null values and values that are not byte arrays fall through to StringConverter.
                if (destinationType == typeof(string) && value != null && value is byte[])
                {
                    byte[] b = (byte[])value;
                    return Hex.Default.GetHex(b, 0, MaxLength);
                }

                return base.ConvertTo(context, culture, value, destinationType);
            }
        }

       }

}
