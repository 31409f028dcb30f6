using System;
using System.Xml.Serialization;

namespace Quarizo
{
    /// <summary>
    /// An object with a name and type to show; neither is written to XML.
    /// </summary>
    [Serializable]
    public class Displayable
    {
        private string displayName;
        private Type displayType;

        /// <summary>
        /// The name shown; the singular noun of the type until one is set.
        /// </summary>
        [XmlIgnore]
        public virtual string DisplayName
        {
            get { return displayName ?? Describe.SingularNoun(this); }
            set { displayName = value; }
        }

        /// <summary>
        /// The type shown; the object's own type until one is set.
        /// </summary>
        [XmlIgnore]
        public virtual Type DisplayType
        {
            get { return displayType ?? GetType(); }
            set { displayType = value; }
        }
    }
}
