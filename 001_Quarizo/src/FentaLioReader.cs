using log4net;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System;
using Quarizo.Apollo;

namespace Quarizo
{
    /// <summary>
    /// Reads XmlSerializer compatible values from a stream. Can only deserialize objects defined in this assembly.
    /// </summary>
    public class FentaLioReader
    {
        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public XmlDeserializationEvents CurrentXmlDeserializationEvents { get; set; }

        /// <summary>
        /// This property contains an association of the item serializer Types and
        /// and a legacy string that identifies the item set instance. This is
        /// used to infer the runtime type([item type][]) to use to create an 
        /// XmlSerializer. It is also used to infer the legacy container tag name 
        /// for legacy item sets. Read resources are handled separately.
        /// </summary>
        public Dictionary<string, Type[]>  LegacyTypesByContainer { get; set; }

        /// <summary>
        /// A mapping of item list schemas to XmlSerializer compatible Types that
        /// are used to read/write instances of that schema.
        /// </summary>
        public Dictionary<ItemSchema, Type[]> TypesByItemSchema { get; set; }

        public XmlSerializer ResourceSerializer { get; set; }
        
        /// <summary>
        /// Name of current node of item  container
        /// </summary>
        public string ContainerName{
            get;
            set;
        }

        public string Generator{
            get;
            set;
        }
        public string GeneratorVersion{
            get;
            set;
        }

        public string ItemSchemaLocation {
            get;
            set;
        }

        public string LegacyAuditorString{
            get;
            set;
        }
        public string LegacyVersionString
        {
            get;
            set;
        }

        /// <summary>
        /// Set only after InitTypeMaps succeeds, so a failed build is retried by the next
        /// constructor.
        /// </summary>
        protected static bool typeMapsInitialized = false;

        /// <summary>
        /// Creates typemaps combining item and container factories from the xml format schema DataFormat list.
        /// </summary>
        protected static void CreateTypeMaps(IEnumerable<DataFormat> dfs, Dictionary<string, Type[]> byContainer, Dictionary<ItemSchema, Type[]> byItemSchema)
        {
            // Only the schema map is filled here; byContainer is passed through untouched. Formats
            // without a runtime type are skipped rather than failing the whole build.
            foreach (DataFormat df in dfs)
            {
                try
                {
                    if (df.RuntimeType == null)
                    {
                        if (log.IsDebugEnabled)
                            log.DebugFormat("DataFormat {0} has no runtime type and cannot be used to read items.", df);
                        continue;
                    }

                    // Uses indexer assignment, so a later format whose ItemSchema equals an
                    // earlier one replaces it instead of throwing.
                    byItemSchema[new ItemSchema(df)] = new Type[] { df.RuntimeType };


                }
                catch (System.Exception e)
                {
                    // Wrapped so that the message names the format that failed.
                    throw new System.ApplicationException(String.Format("Error creating type map for {0}", df), e);
                }
            }
        }

        static Dictionary<string, Type[]> defaultLegacyTypesByContainer;
        static Dictionary<ItemSchema, Type[]> defaultTypesByItemSchema;

        /// <summary>
        /// Item list serializers by their item types' names, root type first.
        /// </summary>
        static Dictionary<string, XmlSerializer> serializersByItemTypes = new Dictionary<string, XmlSerializer>();

        protected static void InitTypeMaps()
        {
            try
            {
                // Both maps are rebuilt from scratch, and every reader constructed afterwards
                // shares these same dictionary instances.
                defaultLegacyTypesByContainer = new Dictionary<string, Type[]>();
                defaultTypesByItemSchema = new Dictionary<ItemSchema, Type[]>();

                // use DataFormat, these are the new items schemas that we have
                CreateTypeMaps(DataFormat.Known, defaultLegacyTypesByContainer, defaultTypesByItemSchema);
                FentaLioReader.typeMapsInitialized = true;
            }
            catch (System.Exception e)
            {
                throw e;
            }


        }

        public ItemSchema DetectItemSchema(string path)
        {
            try{
                using (Stream fstream = Compression.OpenRead(path))
                {
                    return DetectItemSchema(fstream);
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Detection runs on a new reader, so this instance's detected schema, detected types and
        /// attribute properties stay unchanged.
        /// </summary>
        public ItemSchema DetectItemSchema(Stream input)
        {
            FentaLioReader r = new FentaLioReader();            
            using (XmlReader xr = XmlTextReader.Create(input))
            {
                // DetectSchema reads the node it is on, so the reader is moved to the container first.
                xr.MoveToContent();
                r.DetectSchema(xr);
                return r.DetectedSchema;
            }
        }

        public FentaLioReader(){           
            if (!typeMapsInitialized)
                InitTypeMaps();
            
            // These are references to the shared static maps, not copies, so an entry added
            // through one reader is visible to all readers.
            LegacyTypesByContainer = defaultLegacyTypesByContainer;
            TypesByItemSchema = defaultTypesByItemSchema;
        }

        /// <summary>
        /// The reader must be positioned on the container element, because its name and attributes
        /// are read from the current node and nothing here moves it.
        /// </summary>
        public virtual void DetectSchema(XmlReader reader)
        {

            // The resource check is recorded now, while the reader is still on the container
            // element; IsResource reports this stored result.
            if (ResourceSerializer != null)
                resourceSerializerCanDeserialize = ResourceSerializer.CanDeserialize(reader);

            LegacyAuditorString = reader.GetAttribute("auditor");
            LegacyVersionString = reader.GetAttribute("version");
            ContainerName = reader.LocalName;
            ItemSchemaLocation = reader.GetAttribute("itemSchemaLocation");
            Generator = reader.GetAttribute("generator");
            GeneratorVersion = reader.GetAttribute("generatorVersion");

            // Without itemSchemaLocation, only an IssueList container gets a schema, and that
            // schema has a null location. Any other container leaves DetectedSchema null, and the
            // legacy and resource checks decide what it is; a registered legacy container gets its
            // item types from the legacy map.
            if (String.IsNullOrEmpty(ItemSchemaLocation))
            {
                if (ContainerName == "IssueList") // IssueList doesn't set itemSchemaLocation
                {
                    DetectedSchema = new ItemSchema((string)null);
                    DetectedSchema.ContainerName = ContainerName;
                    // Its items are issues, as for an IssueList that names its schema below.
                    DetectedItemTypes = new Type[] { typeof(Quarizo.Model.Issue) };
                }
                else
                {
                    DetectedSchema = null;
                    if (LegacyTypesByContainer.ContainsKey(ContainerName))
                        DetectedItemTypes = DetectItemTypes(reader);
                }
            }
            else // itemSchemaLocation is present. We have an item list. See if we have a runtime type to deserialize it into.
            {
                // An itemSchemaLocation with no known DataFormat is treated as an error, not as an
                // unknown list.
                DataFormat schema = DataFormat.FromSchema(ItemSchemaLocation);
                if (schema == null)
                    throw new ApplicationException(String.Format("Can't get DataFormat from {0}", ItemSchemaLocation));

                // IssueLists don't specify their itemSchemaLocation correctly, so they are special-cased.
                if (schema.RuntimeType == typeof(Quarizo.Model.IssueList))
                {
                    // Only the item types are set here; DetectedSchema keeps whatever value it had
                    // before this call.
                    DetectedItemTypes = new Type[] { typeof(Quarizo.Model.Issue) };
                }
                else
                {
                    // DetectedSchema must be assigned before DetectItemTypes runs, because that
                    // method finds the schema through IsItemList.
                    ItemSchema detected = new ItemSchema(ItemSchemaLocation);
                    detected.Generator = Generator;
                    detected.GeneratorVersion = GeneratorVersion;
                    detected.ContainerName = ContainerName;
                    DetectedSchema = detected;
                    DetectedItemTypes = DetectItemTypes(reader);
                }

            }
        }

        /// <summary>
        /// A detected schema always takes precedence. Otherwise a list counts as legacy when its
        /// container name is registered, or when both the auditor and version attributes are
        /// present. DetectSchema must run first to set ContainerName, since a null key makes
        /// ContainsKey throw.
        /// </summary>
        public  bool IsLegacyItemList{
            get{
                if (DetectedSchema != null)
                    return false;
                if (LegacyTypesByContainer.ContainsKey(ContainerName))
                    return true;
                return (!String.IsNullOrEmpty(LegacyAuditorString) && !String.IsNullOrEmpty(LegacyVersionString));
            }
        }

        public bool IsItemList( bool excludeLegacy ){
            if( !excludeLegacy && IsLegacyItemList )
                return true;
            return (DetectedSchema != null);            
        }

        /// <summary>
        /// True only when the node is neither an item list (legacy or not) nor a single resource.
        /// </summary>
        public bool IsResourceContainer
        {
            get
            {
                return !IsItemList(false) && !IsResource;
            }
        }

        bool resourceSerializerCanDeserialize = false;

        /// <summary>
        /// False until DetectSchema has run with a ResourceSerializer set.
        /// </summary>
        public bool IsResource
        {
            get
            {
                if ( ResourceSerializer == null)
                    return false;
                return resourceSerializerCanDeserialize;
            }
        }

        /// <summary>
        /// Item schema (au:ApolloItem) that tells us what version of FentaLio we are going to use
        /// to deserialize an item list. The schemaLocation attribute describes items in an item list
        /// that correspond to each other. An itemSchemaLocation must point to the author schema, in
        /// some version, that these items were built from. This is a Uri that contains the unique combination
        /// of the auditor ID and version. This item schema still has access to the un-localized name of the
        /// item type.
        /// </summary>
       public class ItemSchema
        {
            /// <summary>
            /// Generator and GeneratorVersion stay null, which Equals treats as matching any value.
            /// </summary>
            public ItemSchema(DataFormat df){
                itemSchemaLocation = df.Schema;
                containerName = df.ContainerName;
            }

            public ItemSchema(string schema)
            {
                itemSchemaLocation = schema;
            }

            string containerName;
            public string ContainerName
            {
                get { return containerName; }
                set { containerName = value; }
            }

            string itemSchemaLocation;
            public string ItemSchemaLocation
            {
                get { return itemSchemaLocation; }
                set { itemSchemaLocation = value; }
            }
                
            string generator;
            public string Generator
            {
                get { return generator; }
                set { generator = value; }
            }

            string generatorVersion;
            public string GeneratorVersion
            {
                get { return generatorVersion; }
                set { generatorVersion = value; }
            }

            /// <summary>
            /// Represent object as string
            /// </summary>
            /// <returns>Object description</returns>
            public override string ToString()
            {
                return String.Format("{0} (generator:{1} generatorVersion:{2} container:{3})", 
                    ItemSchemaLocation, Generator, GeneratorVersion, ContainerName);
            }

            /// <summary>
            /// Compares two items together
            /// </summary>
            /// <param name="obj">Object to compare</param>
            /// <returns>true if they are equal</returns>
            public override bool Equals(object obj)
            {

                ItemSchema other = obj as ItemSchema;
                if (other == null)
                    return false;

                // The location is compared case-insensitively. The remaining members are checked
                // only when they are set on this instance, so equality is one-sided: a key with a
                // null generator equals a schema with any generator, but not the reverse.
                if (!string.Equals(ItemSchemaLocation, other.ItemSchemaLocation, StringComparison.InvariantCultureIgnoreCase))
                    return false;

                if (Generator != null && !Object.Equals(Generator, other.Generator))
                    return false;

                if (GeneratorVersion!= null && !Object.Equals(GeneratorVersion, other.GeneratorVersion))
                    return false;

                if (ContainerName != null && !Object.Equals(ContainerName, other.ContainerName))
                    return false;

                return true;
            }

            /// <summary>
            /// Returns a constant hash code, since equality ignores case and unset members
            /// </summary>
            /// <returns>Calculated hash code</returns>
            public override int GetHashCode()
            {
                // Every key lands in the same hash bucket, so each map lookup compares against all
                // entries.
                return 0;
            }
        }

        /// <summary>
        /// Returns null when the list is neither legacy nor a known item list. A missing map entry
        /// throws instead.
        /// </summary>
        protected virtual Type[] DetectItemTypes(XmlReader reader)
        {
            Type[] type = null;
            if (this.IsLegacyItemList)
            {
                if (LegacyTypesByContainer == null)
                    throw new ArgumentNullException("LegacyTypesByContainer");

                if (!LegacyTypesByContainer.ContainsKey(this.ContainerName))
                    throw new ApplicationException(String.Format(
                        "No serializer is registered for legacy conatiner '{0}' (auditor:{1} version:{2})",
                        ContainerName, LegacyAuditorString, LegacyVersionString)
                    );

                type = LegacyTypesByContainer[ContainerName];
            }
            else if (IsItemList(true))
            {
                if (TypesByItemSchema == null)
                    throw new ArgumentNullException("TypesByItemSchema");

                if (!TypesByItemSchema.ContainsKey(DetectedSchema))
                    throw new ApplicationException(String.Format(
                        "No serializer is registered for schema \"{0}\"", DetectedSchema
                    ));

                type = TypesByItemSchema[DetectedSchema];
            }
            return type;
        }

        /// <summary>
        /// Lazy: nothing is read until the result is enumerated, and the reader must stay open and
        /// unmoved until then. Each Deserialize call consumes one element, and the loop ends at the
        /// container's end element or at end of file.
        /// </summary>
        protected virtual IEnumerable Read(XmlReader reader, XmlSerializer xs)
        {
            int itemsRead = 0;
            // Elapsed time is logged only when the loop ends normally, not after a null item or an
            // error.
            DateTime start = DateTime.Now;

            while (!reader.EOF && reader.NodeType != XmlNodeType.EndElement)
            {
                Exception previousException = null;
                object value = null;
                string errMsg = null;
                bool skip = false;

                try
                {
                    value = xs.Deserialize(reader, CurrentXmlDeserializationEvents);

                    // A null value means the serializer hit an element it
                    // cannot handle, so reading stops there.
                    if (value == null)
                        skip = true;

                    if (!skip)
                        itemsRead++;
                }
                catch (System.InvalidOperationException e)
                {
                    // Often this is an Invalid Operation Exception with an inner exception indicating the root problem (XmlException)
                    //  Add the inner exception to the message
                    previousException = e;
                    errMsg = String.Format("{0}: {1} (Error occurred before {2} {3} '{4}')", e.Message, e.InnerException.Message, reader.NodeType, reader.Name, reader.ReadOuterXml());
                }
                catch (System.Exception e)
                {
                    previousException = e;
                    errMsg = String.Format("{0}: Item {1}", Convert.ToString(DetectedSchema) ?? ContainerName, itemsRead);
                }

                // A null item ends enumeration quietly, without the summary log.
                if (skip)
                    yield break;

                // Errors are logged and then rethrown wrapped, which ends the enumeration. Items
                // already yielded stay with the caller.
                if (previousException != null)
                {
                    log.Error(errMsg, previousException);
                    throw new System.ApplicationException(errMsg, previousException);
                }

                yield return value;
            }
            if (log.IsInfoEnabled)
                log.InfoFormat("Read processed {0} {1} elements (Took {2})", itemsRead, Convert.ToString(DetectedSchema) ?? ContainerName, DateTime.Now - start);
        }

        Type[] detectedItemTypes;

        public Type[] DetectedItemTypes {
            get{ return detectedItemTypes; }
            // The event is raised on every assignment, even when the value is unchanged;
            // DetectedSchema behaves the same way.
            set{ detectedItemTypes = value; OnDetectedItemTypesChanged(); }
        }

        public event EventHandler DetectedItemTypesChanged;

        protected virtual void OnDetectedItemTypesChanged()
        {
            if (DetectedItemTypesChanged != null)
                DetectedItemTypesChanged(this, EventArgs.Empty);
        }

        ItemSchema detectedSchema;

        public ItemSchema DetectedSchema {
            get{ return detectedSchema; }
            set{ detectedSchema = value; OnDetectedSchemaChanged(); }
        }

        public event EventHandler DetectedSchemaChanged;

        protected virtual void OnDetectedSchemaChanged()
        {
            if (DetectedSchemaChanged != null)
                DetectedSchemaChanged(this, EventArgs.Empty);
        }
                
        /// <summary>
        /// Uses the LegacyTypesByContainer type map, or TypesByItemSchema type map to
        /// convert the reader position identified by the current node into the stream of 
        /// objects. Use the attribute "auditor" to determine the legacy auditor ID.
        /// </summary>
        public IEnumerable ReadItemList(XmlReader reader)
        {
            // Detection runs only when no item types are set, so types assigned beforehand are
            // used as they are. The reader must be on the container start element.
            if(DetectedItemTypes == null )
                DetectSchema(reader);

            if (DetectedItemTypes == null)
                throw new ApplicationException(String.Format("Could not determine a serializer for {0} in:\n{1}", ContainerName, reader.ReadOuterXml()));

            // The first type is the root type. All types are also passed as extra types, so any of
            // them can appear.
            // This constructor is not cached by the framework and each one loads a new assembly,
            // so one serializer is kept per set of item types.
            string key = String.Join(";", Array.ConvertAll(DetectedItemTypes, t => t.AssemblyQualifiedName));
            XmlSerializer xs;
            lock (serializersByItemTypes)
            {
                if (!serializersByItemTypes.TryGetValue(key, out xs))
                {
                    xs = new XmlSerializer(DetectedItemTypes[0], DetectedItemTypes);
                    serializersByItemTypes[key] = xs;
                }
            }
            // Steps into the container so that Read starts at the first item rather than at the
            // container itself.
            reader.Read();
            return Read(reader, xs);
        }

        public IEnumerable ReadResources(XmlReader reader)
        {
            // There is no step into the container here, so the reader must already be on the first
            // resource, and ResourceSerializer must be set.
            return Read(reader, ResourceSerializer);
        }
    } 
}
