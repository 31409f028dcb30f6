using System;

namespace Quarizo
{
    /// <summary>
    /// Declares that a class is the runtime type of a data format. DataFormat.Sets.AddFromAssembly
    /// turns each of these into a DataFormat; the MIME type is built from VendorScopedSubType.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class DataFormatAttribute : Attribute
    {
        #region Public Properties

        /// <summary>
        /// The vendor scoped MIME subtype, e.g. "script.audit" gives
        /// "application/vnd.quarizo.script.audit+xml".
        /// </summary>
        public string VendorScopedSubType { get; set; }

        /// <summary>
        /// The file name ending written for documents of this format, e.g. "Batch.xml".
        /// </summary>
        public string DefaultFileExtension { get; set; }

        /// <summary>
        /// Added to the base priority of the assembly load; of several formats with the same
        /// schema, the one with the highest priority is found first.
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// The name of a further format set (beside "Known") the format is added to.
        /// </summary>
        public string MemberOf { get; set; }

        /// <summary>
        /// The schema language of the format; null when it has no schema.
        /// </summary>
        public virtual string SchemaType
        {
            get { return null; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates the format this attribute declares for the type given.
        /// </summary>
        public virtual void Apply(DataFormat df, Type runtimeType)
        {
            df.RuntimeType = runtimeType;
            df.SchemaType = SchemaType;
            df.Priority = Priority;
            df.VendorScopedSubType = VendorScopedSubType;
            df.DefaultFileExtension = DefaultFileExtension;
            df.MimeType = DataFormat.MimeTypeFromSubType(VendorScopedSubType);
        }

        #endregion
    }

    /// <summary>
    /// Declares the XML schema of an item or document type: its schema location is the schema
    /// base followed by the name, e.g. "http://schemas.quarizo.com/2013/11/" + "mir.w32processes".
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class XsdDataFormatAttribute : DataFormatAttribute
    {
        #region Constructors

        /// <summary>
        /// Creates the attribute for the schema base and the name of the schema.
        /// </summary>
        public XsdDataFormatAttribute(string schemaBase, string name)
        {
            SchemaBase = schemaBase;
            Name = name;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The versioned schema folder, ending with a slash.
        /// </summary>
        public string SchemaBase { get; private set; }

        /// <summary>
        /// The name of the schema within its base; also the default MIME subtype.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The name of the element that holds the items, e.g. "itemList".
        /// </summary>
        public string ContainerName { get; set; }

        /// <summary>
        /// True when a document holds a single record of this type.
        /// </summary>
        public bool IsSingleRecord { get; set; }

        /// <summary>
        /// Always "xsd".
        /// </summary>
        public override string SchemaType
        {
            get { return "xsd"; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Fills the schema location and container as well as the base values.
        /// </summary>
        public override void Apply(DataFormat df, Type runtimeType)
        {
            base.Apply(df, runtimeType);
            df.Schema = SchemaBase + Name;
            df.ContainerName = ContainerName;
            df.IsSingleRecord = IsSingleRecord;
            df.MimeType = DataFormat.MimeTypeFromSubType(VendorScopedSubType ?? Name);
        }

        #endregion
    }
}
