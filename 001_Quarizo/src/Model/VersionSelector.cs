using System;
using System.Xml.Serialization;

namespace Quarizo.Model
{
    /// <summary>
    /// Selects a module by name and, optionally, version; written as the "module" element of a
    /// script command.
    /// </summary>
    [Serializable]
    public class VersionSelector
    {
        #region Constructors

        /// <summary>
        /// An empty selector.
        /// </summary>
        public VersionSelector()
        {
        }

        /// <summary>
        /// Selects any version of the module.
        /// </summary>
        public VersionSelector(string name)
            : this(name, null)
        {
        }

        /// <summary>
        /// Selects the version of the module.
        /// </summary>
        public VersionSelector(string name, string version)
        {
            Name = name;
            Version = version;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The module name.
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// The module version; null selects any.
        /// </summary>
        [XmlAttribute("version")]
        public string Version { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Equal when name and version are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            VersionSelector other = obj as VersionSelector;
            return other != null && Name == other.Name && Version == other.Version;
        }

        /// <summary>
        /// Hashes the name.
        /// </summary>
        public override int GetHashCode()
        {
            return Name == null ? 0 : Name.GetHashCode();
        }

        /// <summary>
        /// "name (version)", or the name alone.
        /// </summary>
        public override string ToString()
        {
            return Version == null ? Name : string.Format("{0} ({1})", Name, Version);
        }

        #endregion
    }
}
