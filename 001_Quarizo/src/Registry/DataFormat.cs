using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using log4net;
using Quarizo.Apollo;

namespace Quarizo
{
    /// <summary>
    /// A document or item format: its schema location, MIME type, container element and the
    /// runtime type XmlSerializer reads it into. The static members hold the registry of known
    /// formats, filled from the [XsdDataFormat] attributes of this assembly and, optionally, from
    /// a data formats file (see InitializeKnownMimeTypesFromDataFormatsDatabase).
    /// </summary>
    [Serializable]
    [XmlType("format")]
    public class DataFormat : ICloneable
    {
        #region Private Attributes

        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The vendor tree every MIME type of this assembly lives in.
        /// </summary>
        public const string MimeTypePrefix = "application/vnd.quarizo.";

        private static readonly DataFormatSets sets = new DataFormatSets();
        private static bool knownInitialized = false;
        private static readonly object initializeLock = new object();

        private Type runtimeType;
        private string runtimeTypeName;
        private UserDataCollection userData = new UserDataCollection();

        #endregion

        #region Public Properties

        /// <summary>
        /// The schema location, e.g. "http://schemas.quarizo.com/2013/11/mir.w32processes"; an
        /// item list names it in its itemSchemaLocation attribute.
        /// </summary>
        [XmlAttribute("schema")]
        public string Schema { get; set; }

        /// <summary>
        /// The schema language, "xsd" for the item formats.
        /// </summary>
        [XmlAttribute("schemaType")]
        public string SchemaType { get; set; }

        /// <summary>
        /// The element that holds the items; null matches any container.
        /// </summary>
        [XmlAttribute("container")]
        public string ContainerName { get; set; }

        /// <summary>
        /// The MIME type, e.g. "application/vnd.quarizo.mir.w32processes+xml".
        /// </summary>
        [XmlAttribute("mimeType")]
        public string MimeType { get; set; }

        /// <summary>
        /// Of several formats with the same schema location, FromSchema returns the one with the
        /// highest priority.
        /// </summary>
        [XmlAttribute("priority")]
        public int Priority { get; set; }

        /// <summary>
        /// True when a document holds a single record.
        /// </summary>
        [XmlAttribute("singleRecord")]
        public bool IsSingleRecord { get; set; }

        /// <summary>
        /// The MIME subtype within the vendor tree.
        /// </summary>
        [XmlAttribute("subType")]
        public string VendorScopedSubType { get; set; }

        /// <summary>
        /// The file name ending written for documents of this format.
        /// </summary>
        [XmlAttribute("extension")]
        public string DefaultFileExtension { get; set; }

        /// <summary>
        /// The full name of the runtime type; a name that does not resolve leaves RuntimeType null.
        /// </summary>
        [XmlAttribute("runtimeType")]
        public string RuntimeTypeName
        {
            get { return runtimeType != null ? runtimeType.FullName : runtimeTypeName; }
            set
            {
                runtimeTypeName = value;
                runtimeType = ResolveType(value);
            }
        }

        /// <summary>
        /// The type XmlSerializer reads one item of this format into.
        /// </summary>
        [XmlIgnore]
        public Type RuntimeType
        {
            get { return runtimeType; }
            set
            {
                runtimeType = value;
                runtimeTypeName = value == null ? null : value.FullName;
            }
        }

        /// <summary>
        /// Free values attached to the format, e.g. "noNamespaceSchemaLocation".
        /// </summary>
        [XmlIgnore]
        public UserDataCollection UserData
        {
            get { return userData; }
            set { userData = value; }
        }

        #endregion

        #region Registry

        /// <summary>
        /// The named format sets: "Known" and those the attributes name in MemberOf.
        /// </summary>
        public static DataFormatSets Sets
        {
            get { return sets; }
        }

        /// <summary>
        /// Every format the readers know. The formats of this assembly are registered on first use.
        /// </summary>
        public static DataFormatList Known
        {
            get
            {
                if (!knownInitialized)
                {
                    lock (initializeLock)
                    {
                        if (!knownInitialized)
                        {
                            InitializeKnownMimeTypesFromDataFormatsDatabase();
                        }
                    }
                }

                return Sets["Known"];
            }
        }

        /// <summary>
        /// Registers the formats declared by the attributes of this assembly into Known.
        /// </summary>
        public static void InitializeKnownMimeTypesFromDataFormatsDatabase()
        {
            // Readers on other threads wait until the set is complete.
            lock (initializeLock)
            {
                FentaLioFormat.InitializeKnownMimeTypesFromDataFormatsDatabase();
                knownInitialized = true;
            }
        }

        /// <summary>
        /// Registers the formats of this assembly, then those of the data formats file: an XML
        /// "dataFormats" list of "format" elements (the attributes of DataFormat). An entry without
        /// a runtimeType takes the runtime type of the known format with the same mimeType, so the
        /// file can add schema locations for the known item types.
        /// </summary>
        public static void InitializeKnownMimeTypesFromDataFormatsDatabase(string file)
        {
            InitializeKnownMimeTypesFromDataFormatsDatabase();

            DataFormatList entries = Xml.Deserialize<DataFormatList>(file);
            lock (initializeLock)
            {
                AddFromDatabase(file, entries);
            }
        }

        private static void AddFromDatabase(string file, DataFormatList entries)
        {
            DataFormatList known = Sets["Known"];
            foreach (DataFormat entry in entries)
            {
                if (entry.RuntimeType == null && entry.MimeType != null)
                {
                    DataFormat same = known.Find(k => k.RuntimeType != null &&
                        string.Equals(k.MimeType, entry.MimeType, StringComparison.OrdinalIgnoreCase));
                    if (same != null)
                    {
                        entry.RuntimeType = same.RuntimeType;
                        entry.SchemaType = entry.SchemaType ?? same.SchemaType;
                    }
                }

                if (entry.RuntimeType == null)
                {
                    log.WarnFormat("{0}: data format {1} has no runtime type and is skipped", file, entry);
                    continue;
                }

                if (!known.Contains(entry))
                {
                    known.Add(entry);
                }
            }
        }

        /// <summary>
        /// Returns the known format with this schema location (case is ignored), or null.
        /// </summary>
        public static DataFormat FromSchema(string schema)
        {
            if (schema == null)
            {
                return null;
            }

            DataFormat found = null;
            foreach (DataFormat df in Known)
            {
                if (string.Equals(df.Schema, schema, StringComparison.OrdinalIgnoreCase) &&
                    (found == null || df.Priority > found.Priority))
                {
                    found = df;
                }
            }

            return found;
        }

        /// <summary>
        /// Returns the MIME type of the format whose runtime type is t, or null.
        /// </summary>
        public static string GetMimeType(Type t)
        {
            DataFormat found = null;
            foreach (DataFormat df in Known)
            {
                if (df.RuntimeType == t && (found == null || df.Priority > found.Priority))
                {
                    found = df;
                }
            }

            if (found != null)
            {
                return found.MimeType;
            }

            // Formats without a schema are not in Known; their attribute still names the type.
            foreach (DataFormatAttribute attr in t.GetCustomAttributes(typeof(DataFormatAttribute), false))
            {
                DataFormat df = new DataFormat();
                attr.Apply(df, t);
                return df.MimeType;
            }

            return null;
        }

        /// <summary>
        /// Returns the MIME type of a vendor scoped subtype, or null for none.
        /// </summary>
        public static string MimeTypeFromSubType(string subType)
        {
            if (string.IsNullOrEmpty(subType))
            {
                return null;
            }

            return string.Format("{0}{1}+xml", MimeTypePrefix, subType);
        }

        /// <summary>
        /// Returns the XML Schema type name ("xs:...") for a property type; null for complex types.
        /// Nullable values and enums are seen through.
        /// </summary>
        public static string GetXsType(Type t)
        {
            if (t == null)
            {
                return null;
            }

            Type underlying = Nullable.GetUnderlyingType(t);
            if (underlying != null)
            {
                t = underlying;
            }

            if (t.IsEnum || t == typeof(string) || t == typeof(char))
            {
                return "xs:string";
            }

            if (t == typeof(byte[]))
            {
                return "xs:base64Binary";
            }

            if (t == typeof(Duration) || t == typeof(TimeSpan))
            {
                return "xs:duration";
            }

            switch (Type.GetTypeCode(t))
            {
                case TypeCode.Boolean: return "xs:boolean";
                case TypeCode.SByte: return "xs:byte";
                case TypeCode.Byte: return "xs:unsignedByte";
                case TypeCode.Int16: return "xs:short";
                case TypeCode.UInt16: return "xs:unsignedShort";
                case TypeCode.Int32: return "xs:int";
                case TypeCode.UInt32: return "xs:unsignedInt";
                case TypeCode.Int64: return "xs:long";
                case TypeCode.UInt64: return "xs:unsignedLong";
                case TypeCode.Single: return "xs:float";
                case TypeCode.Double: return "xs:double";
                case TypeCode.Decimal: return "xs:decimal";
                case TypeCode.DateTime: return "xs:dateTime";
                default: return null;
            }
        }

        /// <summary>
        /// Makes an alias of each format through the callback (null means no alias), gives it the
        /// priority and registers it in Known. Returns the aliases registered.
        /// </summary>
        public static IEnumerable<DataFormat> Alias(IEnumerable<DataFormat> dataFormats, int priority, Func<DataFormat, DataFormat> alias)
        {
            // Copied first, because the aliases are added to the list that may be enumerated.
            List<DataFormat> sources = new List<DataFormat>(dataFormats);
            DataFormatList known = Sets["Known"];
            List<DataFormat> added = new List<DataFormat>();
            foreach (DataFormat df in sources)
            {
                DataFormat a = alias(df);
                if (a == null)
                {
                    continue;
                }

                a.Priority = priority;
                if (!known.Contains(a))
                {
                    known.Add(a);
                    added.Add(a);
                }
            }

            return added;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// A copy with its own UserData.
        /// </summary>
        public virtual object Clone()
        {
            DataFormat df = (DataFormat)MemberwiseClone();
            df.userData = new UserDataCollection(userData);
            return df;
        }

        /// <summary>
        /// Formats are equal when schema location (ignoring case), container, MIME type and
        /// runtime type are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            DataFormat other = obj as DataFormat;
            if (other == null)
            {
                return false;
            }

            return string.Equals(Schema, other.Schema, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(ContainerName, other.ContainerName) &&
                string.Equals(MimeType, other.MimeType) &&
                RuntimeType == other.RuntimeType;
        }

        /// <summary>
        /// Uses the schema location, as Equals does, without case.
        /// </summary>
        public override int GetHashCode()
        {
            return Schema == null ? 0 : Schema.ToLowerInvariant().GetHashCode();
        }

        /// <summary>
        /// The schema location, else the MIME type.
        /// </summary>
        public override string ToString()
        {
            return Schema ?? MimeType ?? RuntimeTypeName;
        }

        #endregion

        #region Private Methods

        private static Type ResolveType(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            return typeof(DataFormat).Assembly.GetType(name) ?? Type.GetType(name);
        }

        #endregion

        #region Nested type: UserDataCollection

        /// <summary>
        /// Named values of a format; a missing name reads as null.
        /// </summary>
        [Serializable]
        public class UserDataCollection : Dictionary<string, object>
        {
            /// <summary>
            /// An empty collection.
            /// </summary>
            public UserDataCollection()
            {
            }

            /// <summary>
            /// A copy of the values given.
            /// </summary>
            public UserDataCollection(IDictionary<string, object> values)
                : base(values)
            {
            }

            /// <summary>
            /// Protected serialization constructor of the base dictionary.
            /// </summary>
            protected UserDataCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
            }

            /// <summary>
            /// The value stored under the name, or null.
            /// </summary>
            public new object this[string name]
            {
                get
                {
                    object value;
                    return TryGetValue(name, out value) ? value : null;
                }
                set { base[name] = value; }
            }

            /// <summary>
            /// Adds or replaces the value under the name.
            /// </summary>
            public void Update(string name, object value)
            {
                base[name] = value;
            }
        }

        #endregion
    }
}
