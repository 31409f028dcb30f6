using System;
using System.Collections.Generic;

using System.Xml.Serialization;

namespace Quarizo.Model
{
    [Serializable]
    public class ParameterDefinition
    {
        public ParameterDefinition() { }

        /// <summary>
        /// Only type.Name is kept, so the namespace is dropped. A null type throws a
        /// NullReferenceException after ParameterName has already been set.
        /// </summary>
        public ParameterDefinition(string name, Type type, bool isRequired, bool isRepeatable, string usage)
        {
            this.ParameterName = name;
			this.ParameterTypeString = type.Name;
            this.IsRequired = isRequired;
            this.IsRepeatable = isRepeatable;
            this.Usage = usage;
        }

        /// <summary>
        /// Gets or sets the name of this parameter.  
        /// </summary>
        [XmlAttribute("name")]
        public string ParameterName { get; set; }

        /// <summary>
        /// Gets or sets the name to appear on the UI
        /// </summary>
        [XmlAttribute("title")]
        public string Title { get; set; }

        /// <summary>
        /// The name to appear on the UI. If the title is not supplied, use the parameter name instead.
        /// </summary>
        [XmlIgnore]
        public string DisplayName { get { return this.Title ?? this.ParameterName; } }

        /// <summary>
        /// Gets or sets the context target for this parameter
        /// </summary>
        [XmlAttribute("context")]
        public string Context { get; set; }

        /// <summary>
        /// Gets or sets the data type for this parameter, as listed in the model
        /// </summary>
        [XmlAttribute("type")]
        public string ParameterTypeString { get; set; }

        /// <summary>
        /// Gets a value indicating whether this parameter is required
        /// </summary>
        [XmlAttribute("required")]
        public bool IsRequired { get; set; }

        /// <summary>
        /// Gets a value indicating whether this parameter may be repeated.
        /// </summary>
        [XmlAttribute("repeatable")]
        public bool IsRepeatable { get; set; }

        /// <summary>
        /// Gets a value indicating how this parameter should be used.
        /// </summary>
        [XmlAttribute("usage")]
        public string Usage { get; set; }

        /// <summary>
        /// Allowed values are written as param items under restrictedToValues, while the suggested
        /// values below use value items. The two item names are not interchangeable when reading
        /// XML.
        /// </summary>
        [XmlArray("restrictedToValues"), XmlArrayItem("param")]
        public ValueList DefinedValues { get; set; }

        [XmlArray("suggestedValues"), XmlArrayItem("value")]
        public ValueList SuggestedValues { get; set; }

        /// <summary>
        /// Gets or sets the default value for this parameter
        /// </summary>
        [XmlElement("defaultValue")]
        public object DefaultValue { get; set; }

        /// <summary>
        /// Status is stored but plays no part in equality, the hash code or ToString.
        /// </summary>
        [XmlElement("status")]
        public string Status { get; set; }

        /// <summary>
        /// A null default means none, so a parameter whose default has been set to null reports
        /// false here.
        /// </summary>
        [XmlIgnore]
        public bool HasDefaultValue
        {
            get
            {
                if (this.DefaultValue == null)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Create a new value object for this parameter
        /// </summary>
        public ParameterValue CreateValue(object value)
        {
            var result = new ParameterValue(this.ParameterName, value);
            return result;
        }

        public string FormatUsage()
        {
            if (this.Usage == null) { return string.Empty; }

            // Turns the literal encoded newline kept in the attribute text into the platform
            // newline. A null Usage gives an empty string.
            return this.Usage.Replace("&#xA;", System.Environment.NewLine);
        }

        public override bool Equals(object obj)
        {
            var pd = obj as ParameterDefinition;
            if (pd == null) { return false; }

            // Title, Context, Usage, the value lists, the default and Status are all left out, so
            // definitions count as equal when only those differ.
            return object.Equals(ParameterName, pd.ParameterName) &&
                object.Equals(ParameterTypeString, pd.ParameterTypeString) &&
                object.Equals(IsRequired, pd.IsRequired) &&
                object.Equals(IsRepeatable, pd.IsRepeatable);
        }

        public override int GetHashCode()
        {
            // The hash uses only ParameterName, which matches Equals because equal definitions
            // always share that name.
            if (ParameterName == null) { return 0; }

            return ParameterName.GetHashCode();
        }

        public static Type StringList { get { return typeof(string[]); } }

        public override string ToString()
        {
            return string.Format("{0} ({1}{2}{3})", ParameterName, ParameterTypeString,
                IsRequired ? " required" : string.Empty,
                IsRepeatable ? " repeatable" : string.Empty);
        }

        public class ValueList : List<ParameterValue> { }
    }
}
