using System;

namespace Quarizo
{
    /// <summary>
    /// Presentation hints for a class or property. A property may carry one per user interface
    /// context ("grid", "sort", "search"); the one without a context is the default, which
    /// PropertyField reads through DefaultDisplayAttribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
    public class DisplayAttribute : Attribute
    {
        #region Constructors

        /// <summary>
        /// Creates a display attribute with no name; the property or type name is used instead.
        /// </summary>
        public DisplayAttribute()
        {
        }

        /// <summary>
        /// Creates a display attribute with the name shown for a single item.
        /// </summary>
        public DisplayAttribute(string singularNoun)
        {
            SingularNoun = singularNoun;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The name of one item or value, e.g. "Process" or "Access Mask".
        /// </summary>
        public string SingularNoun { get; set; }

        /// <summary>
        /// The user interface context this attribute applies to; null for the default.
        /// </summary>
        public string Context { get; set; }

        /// <summary>
        /// True when the value is not shown in this context.
        /// </summary>
        public bool Hide { get; set; }

        /// <summary>
        /// The type the value is displayed as, when it differs from the property type.
        /// </summary>
        public Type Type { get; set; }

        /// <summary>
        /// The key of the image shown beside the item.
        /// </summary>
        public string ImageKey { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Several instances can sit on one member, so the default attribute identity (all fields
        /// equal) would merge them; each instance is its own attribute.
        /// </summary>
        public override object TypeId
        {
            get { return this; }
        }

        #endregion
    }
}
