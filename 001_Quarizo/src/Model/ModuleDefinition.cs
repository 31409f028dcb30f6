/*
 * Describes a module as an XML-serializable record and provides a list type for finding modules by
 * name. A ModuleDefinition pairs a VersionSelector (name and version) with lists of input and
 * output data formats, parameter definitions, and optional title, context, usage and warning text.
 * ModuleInfoList can find either the first entry with a given name or the entry with the highest
 * parseable version for that name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using Quarizo;

namespace Quarizo.Model
{
    [Serializable]
    [XmlRoot("moduledef")]
    public class ModuleDefinition
    {
        
        private List<DataFormat> inputFormats = new List<DataFormat>();
        private List<DataFormat> outputFormats = new List<DataFormat>();

        private VersionSelector module;
        private string displayName;
        private string context;
        private string usage;
        private string warning;
        private ParameterDefinitionList parameterDefinitions = new ParameterDefinitionList();

        public ModuleDefinition()
        {
        }

        /// <summary>
        /// Builds a definition with one output format, no input formats and no parameter
        /// definitions.
        /// </summary>
        public ModuleDefinition(string name, string version, DataFormat outputFormat)
            : this(name, version, new DataFormatList(new DataFormat[] { outputFormat }), new DataFormatList(), new ParameterDefinitionList())
        {
        }

        /// <summary>
        /// A null argument leaves the empty list from the field initializer in place, so after this
        /// constructor the three list fields are not null.
        /// </summary>
        public ModuleDefinition(string name, string version, DataFormatList outputs, DataFormatList inputs, ParameterDefinitionList paramdefs)
        {
            Module = new VersionSelector(name, version);

            if (inputs != null)
                inputFormats = inputs;
            if (outputs != null)
                outputFormats = outputs;
            if (paramdefs != null)
                parameterDefinitions = paramdefs;
        }

        [XmlArrayItem("format")]
        [XmlArray("input", IsNullable=true)]
        public List<DataFormat> InputFormats
        {
            get { return inputFormats; }
            set { inputFormats = value; }
        }

        [XmlArrayItem("format")]
        [XmlArray("output")]
        public List<DataFormat> OutputFormats
        {
            get { return outputFormats; }
            set { outputFormats = value; }
        }

        [XmlArray("paramdefs")]
        [XmlArrayItem("paramdef")]
        public ParameterDefinitionList ParameterDefinitions
        {
            get { return parameterDefinitions; }
            set { parameterDefinitions = value; }
        }
        [XmlElement("module")]
        public VersionSelector Module
        {
            get { return module; }
            set { module = value; }
        }

        
        [XmlAttribute("title")]
        [DisplayName]
        public string DisplayName
        {
            // Falls back to the module name when no title is set, and returns null only when
            // neither a title nor a module is present.
            get
            {
                if (displayName != null)
                    return displayName;
                if (Module != null)
                    return Module.Name;
                return null;
            }
            set { displayName = value; }
        }

        [XmlAttribute("context")]
        public string Context
        {
            get { return context; }
            set { context = value; }
        }

        [XmlElement("usage")]
        public string Usage
        {
            get { return usage; }
            set { usage = value; }
        }


        [XmlElement("warning")]
        public string Warning
        {
            get { return warning; }
            set { warning = value; }
        }


        /// <summary>
        /// Reads the field rather than DisplayName, so an untitled module named "scan" with version
        /// "1.2" prints as "scan (1.2)" instead of just "scan".
        /// </summary>
        public override string ToString()
        {
            if (displayName != null)
                return displayName;

            return string.Format("{0} ({1})", Module.Name, Module.Version);

        }

        public override bool Equals(object obj)
        {
            ModuleDefinition other = obj as ModuleDefinition;
            if (other == null)
                return false;
            bool result = base.Equals(obj) &&
                Object.Equals(this.outputFormats, other.outputFormats) &&
                Object.Equals(this.inputFormats, other.inputFormats) &&
                Object.Equals(this.parameterDefinitions, other.parameterDefinitions) &&
                Object.Equals(this.Usage, other.usage) &&
                Object.Equals(this.displayName, other.displayName) &&
                Object.Equals(this.context, other.context);
            return result;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }


    [Serializable]
    public class ModuleInfoList : List<ModuleDefinition>
    {
        public ModuleInfoList()
            : base()
        {
        }

        public ModuleInfoList(IEnumerable<ModuleDefinition> collection)
            : base(collection)
        {
        }

        /// <summary>
        /// Matches the name exactly and case-sensitively, sorts only the copy returned by FindAll,
        /// and returns its last entry; returns null when nothing matches. Versions compare
        /// numerically, so 1.10 ranks above 1.9. Versions that fail to parse are placed before those that parse.
        /// </summary>
        public ModuleDefinition FindNewest(string name)
        {
            // Entries whose Module is null are skipped, which also keeps the comparer below from
            // reading Version through a null Module.
            List<ModuleDefinition> found = this.FindAll(delegate(ModuleDefinition m) { return m.Module == null ? false : m.Module.Name == name; });
            
            if(found == null || found.Count <1)
                return null;
            // List.Sort is not stable, so entries that rank equal (the same version, or two
            // unparseable versions) can end in any order, and which of them is returned is not
            // fixed.
            found.Sort(delegate(ModuleDefinition x, ModuleDefinition y)
            {
                try
                {
                    Version vx = ParseVersionOrNull(x.Module.Version);
                    Version vy = ParseVersionOrNull(y.Module.Version);
                    if (vx == null || vy == null)
                        return (vx == null ? 0 : 1) - (vy == null ? 0 : 1);
                    return vx.CompareTo(vy);
                }
                catch (Exception)
                {
                    // A comparison that throws is treated as equal rather than stopping the sort.
                    return 0;
                }
            });

            return found[found.Count - 1];
        }

        /// <summary>
        /// System.Version requires at least major and minor parts, so null, "2" or "beta" all give
        /// null here. A bare "2" therefore ranks below "1.0" in FindNewest.
        /// </summary>
        private static Version ParseVersionOrNull(string version)
        {
            try
            {
                return new Version(version);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public ModuleDefinition this[string name]
        {
            get
            {
                // Returns the first entry with an exactly matching name in list order, not the
                // newest one. It returns null when nothing matches.
                return this.Find(delegate(ModuleDefinition m) { return m.Module == null ? false : m.Module.Name == name; });
            }

        }

    }
}
