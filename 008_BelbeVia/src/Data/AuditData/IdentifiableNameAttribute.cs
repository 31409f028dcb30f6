using System;

namespace ElleRia
{
    /// <summary>
    /// The name under which a property is shown to a reader.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class IdentifiableNameAttribute : Attribute
    {
        /// <summary>
        /// Names the property.
        /// </summary>
        public IdentifiableNameAttribute(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// The shown name.
        /// </summary>
        public string Name { get; private set; }
    }
}
