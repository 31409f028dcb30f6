using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Quarizo
{
    /// <summary>
    /// Represents a single property on an object and maintains references to
    /// cached information about the property, such as attributes that extend its
    /// behavior or presentation.
    /// </summary>
    public class PropertyField
    {
        /// <summary>
        /// Backing field for DefaultDisplayAttribute; each assignment through the property also
        /// pushes its Type into DisplayType via the change handler.
        /// </summary>
        private DisplayAttribute defaultDisplayAttribute;
        public bool XmlIgnore { get; set; }

        /// <summary>
        /// Gets or sets a globally consistent prefix that distinguishes XmlAttributes
        /// from XmlElement.
        /// </summary>
        /// <remarks>
        /// If the NodeName property has a prefix configured via this member, that
        /// indicates that the property is an XmlAttribute.  Otherwise the
        /// NodeName is the name of an XmlElement.
        /// </remarks>
        public static char AttributePrefix = '%';
        /// <summary>
        /// Global switch shared by every PropertyField; nothing in this class reads it.
        /// </summary>
        public static bool ShowOnlyDisplayableProperties = false;
        public static PropertyField GetPropertyField(Type t, string propName)
        {
            // Builds a new PropertyField for every property of the type on each call, so the
            // lookup redoes reflection and attribute parsing every time.
            List<PropertyField> pfs = new List<PropertyField>(PropertyField.FromType(t));
            // Matches on the CLR property name, not NodeName or DisplayName, and returns null when
            // no property has that name.
            return pfs.Find(pf => pf.property.Name == propName);
        }
        
        /// <summary>
        /// Returns a Iterable that represents the properties of the type given.
        /// </summary>
        /// <param name="t">The object type that should be examined.</param>
        /// <returns>An enumeration of PropertyFields that are generated from
        /// the properties reported by the type.</returns>
        public static IEnumerable<PropertyField> FromType(Type t)
        {
            // Only public instance properties are returned, including inherited ones; their order
            // is not guaranteed.
            foreach(PropertyInfo pi in t.GetProperties())
            {
                // Constructing with the PropertyInfo runs the whole chain of change handlers, so
                // each yielded field already has its name, attributes and search term filled in.
                yield return new PropertyField(pi);   
            }
        }
        
        /// <summary>
        /// Gets or sets a rich representation of how the property value
        /// should be displayed in the user interface.
        /// </summary>
        public DisplayAttribute DefaultDisplayAttribute
        {
            get
            {
                return defaultDisplayAttribute;
            }
            set
            {
                // Raising the event after the store lets handlers read the new value through the
                // getter.
                defaultDisplayAttribute = value; OnDefaultDisplayAttributeChanged();
            }
        }

        public event System.EventHandler DefaultDisplayAttributeChanged;

        /// <summary>
        /// Raised when the DefaultDisplayAttribute value changes on this
        /// PropertyField.
        /// </summary>
        protected virtual void OnDefaultDisplayAttributeChanged()
        {
            // Copying the delegate first keeps a handler that unsubscribes on another thread from
            // nulling it between the check and the call.
            EventHandler defaultDisplayAttributeChanged = DefaultDisplayAttributeChanged;
            if (defaultDisplayAttributeChanged == null) return;
            defaultDisplayAttributeChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets or sets the display attributes for the property, keyed by
        /// user interface context.
        /// </summary>
        public Dictionary<string, DisplayAttribute> DisplayAttributesByContext
        {
            get
            {
                return displayAttributesByContext;
            }
            set
            {
                displayAttributesByContext = value;
            }
        }
        
        private Dictionary<string, DisplayAttribute> displayAttributesByContext;
        private TypeConverter defaultTypeConverter;
        public TypeConverter DefaultTypeConverter
        {
            get
            {
                return defaultTypeConverter;
            }
            set
            {
                defaultTypeConverter = value;
            }
        }

        private string nodeName;
        /// <summary>
        /// Handlers are wired here so that setting Property in the other constructor cascades
        /// through CustomAttributes, NodeName and Term; an object built this way and then assigned
        /// a Property runs the same chain.
        /// </summary>
        public PropertyField()
        {
            this.PropertyChanged += new EventHandler(PropertyField_PropertyChanged);
            this.CustomAttributesChanged += new EventHandler(PropertyField_CustomAttributesChanged);
            this.NodeNameChanged += new EventHandler(PropertyField_NodeNameChanged);
            DefaultDisplayAttributeChanged += new EventHandler(PropertyField_DefaultDisplayAttributeChanged);
        }

        void PropertyField_DefaultDisplayAttributeChanged(object sender, EventArgs e)
        {
            // A null default leaves DisplayType unchanged instead of clearing it.
            if (DefaultDisplayAttribute == null) return;
            DisplayType = DefaultDisplayAttribute.Type;
        }

        private bool show = true;

        /// <summary>
        /// Chaining to the parameterless constructor must stay, or no handlers are attached and
        /// setting Property fills nothing in.
        /// </summary>
        public PropertyField(PropertyInfo pi) : this()
        {            
            this.Property = pi;
        }

        public event System.EventHandler NodeNameChanged;

        /// <summary>
        /// Raised when the NodeName value changes on this PropertyField.
        /// </summary>
        protected virtual void OnNodeNameChanged()
        {
            EventHandler nodeNameChanged = NodeNameChanged;
            if (nodeNameChanged == null) return;
            nodeNameChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Generates the XmlRoot of the path to this property.
        /// </summary>
        /// <remarks>
        /// Note that this only works for the very direct case where properties of T
        /// are marked by XmlRoot(http://xyz.fake.foo/, TestFirstRoot).
        /// Also this doesn't make sense because there's another step to possibly
        /// override the root name after this via the XmlRootAttribute on the type itself.
        /// </remarks>
        /// <param name="t">The type to search for custom root names.</param>
        /// <returns>The root name to prepend to this property.</returns>
        public static string GetXmlRoot(Type t)
        {
            // Inherited XmlRoot attributes count too; when several are found only the first is
            // used.
            object[] attrs = t.GetCustomAttributes(
                typeof(XmlRootAttribute), true);
            if (attrs.Length > 0)
            {
                XmlRootAttribute xra = (XmlRootAttribute)attrs[0];
                return xra.ElementName;
            }

            // With no XmlRoot attribute the plain type name serves as the root, without namespace
            // or generic arguments.
            return t.Name;
        }

        void PropertyField_NodeNameChanged(object sender, EventArgs e)
        {
            // The attribute prefix is trimmed so attributes and elements yield the same path
            // shape; for example a property named "pid" on ProcessItem gives "ProcessItem/pid".
            // This throws if Property is null, which happens when NodeName is set before Property.
            string term = string.Format("{0}/{1}", GetXmlRoot(this.Property.ReflectedType), NodeName.Trim(AttributePrefix));
            SearchTerm st = Term;
            if (st == null) st = new SearchTerm();
            // Values that are already set, such as those from a SearchTermAttribute, are kept;
            // only missing parts are filled from the node path.
            if (st.Keyword == null) st.Keyword = term;
            if (st.XsType == null) st.XsType = DataFormat.GetXsType(Property.PropertyType);
            Term = st;
        }

        /// <summary>
        /// Retrieves the DisplayAttribute appropriate for the context provided.
        /// </summary>
        /// <param name="context">The user interface context to lookup.</param>
        /// <returns>The value for the context provided, or DisplayAttribute.DefaultDisplayAttribute
        /// if there is no entry for the context provided.</returns>
        public DisplayAttribute GetDisplay(string context)
        {
            // A null or unknown context falls back to the default display, which may itself be
            // null.
            if (this.DisplayAttributesByContext == null || context == null || 
                !this.DisplayAttributesByContext.ContainsKey(context))
            {
                return DefaultDisplayAttribute;
            }

            return this.DisplayAttributesByContext[context];
        }

        /// <summary>
        /// Returns true if this PropertyField should be shown in the UI
        /// for the context given, false if it should not be displayed.
        /// </summary>
        /// <param name="context">Context to check for visibility.</param>
        /// <returns>True if the PropertyField should be visible in the UI.</returns>
        public bool GetVisible(string context)
        {
            DisplayAttribute da = GetDisplay(context);
            // A property with no display information at all is visible.
            if (da == null) return true;
            return !da.Hide;
        }

        public string NodeName
        {
            get
            {
                return nodeName;
            }
            set
            {
                // Each assignment rebuilds the search term, even when the value is the same.
                nodeName = value; OnNodeNameChanged();
            }
        }

        public event EventHandler CustomAttributesChanged;

        /// <summary>
        /// Raised when the CustomAttributes value changes on this PropertyField.
        /// </summary>
        protected virtual void OnCustomAttributesChanged()
        {
            EventHandler customAttributesChanged = CustomAttributesChanged;
            if (customAttributesChanged == null) return;
            customAttributesChanged(this, EventArgs.Empty);
        }

        private SearchTerm term = null;
        public SearchTerm Term
        {
            get
            {
                return term;
            }
            set
            {
                term = value;
            }
        }

        /// <summary>
        /// Assigned only through CustomAttributes so that the change handler reparses the list.
        /// </summary>
        private List<object> customAttributes;

        /// <summary>
        /// Examines the collection given and creates flags in the PropertyField
        /// that correspond to presentation and serialization hints.
        /// </summary>
        /// <param name="pf">The propertyfield to update.</param>
        /// <param name="attrs">The list of custom attributes.</param>
        public static void UpdateFromCustomAttributes(PropertyField pf, IEnumerable<object> attrs)
        {
            // A null list is ignored, so flags and names from an earlier parse stay in place.
            if (attrs == null) return;
            foreach (object custAttr in attrs)
            {
                System.Xml.Serialization.XmlIgnoreAttribute xia = custAttr as XmlIgnoreAttribute;
                if (xia != null)
                {
                    // This is only ever set to true, never reset, even when a later list has no
                    // XmlIgnore.
                    pf.XmlIgnore = true;
                }

                System.Xml.Serialization.XmlElementAttribute xea = custAttr as XmlElementAttribute;
                if (xea != null)
                {
                    // With several XML attributes the last one processed decides NodeName, and an
                    // XmlAttribute overrides an XmlElement in the same pass. A null ElementName
                    // sets NodeName to null, and the node-name handler then throws on Trim.
                    pf.NodeName = xea.ElementName;
                }

                System.Xml.Serialization.XmlAttributeAttribute xaa = custAttr as XmlAttributeAttribute;
                if (xaa != null)
                {
                    // The prefix marks the name as an XML attribute; for example AttributeName
                    // "id" gives "%id".
                    pf.NodeName = string.Format("{0}{1}", AttributePrefix, xaa.AttributeName);
                }

                // Look for a "display name" custom attribute.

                DisplayAttribute displayAttr = custAttr as DisplayAttribute;
                if (displayAttr != null)
                {
                    if (pf.DisplayAttributesByContext == null)
                    {
                        // The dictionary is created even when only a context-free display
                        // attribute is present.
                        pf.DisplayAttributesByContext = new Dictionary<string, DisplayAttribute>();
                    }
                    if (displayAttr.Context == null)
                    {
                        pf.DefaultDisplayAttribute = displayAttr;
                    }
                    else
                    {
                        // Add throws ArgumentException when two display attributes give the same
                        // context.
                        pf.DisplayAttributesByContext.Add(displayAttr.Context, displayAttr);
                    }
                }

                TypeConverterAttribute tyConv = custAttr as TypeConverterAttribute;
                if (tyConv != null)
                {
                    // ConverterTypeName is an assembly-qualified string; a type that cannot be
                    // resolved fails the whole parse, not just this property.
                    Type t = Type.GetType(tyConv.ConverterTypeName);
                    if (t == null)
                    {
                        throw new ApplicationException(string.Format(
                            "{0}: Cannot create TypeConverter from {1}",
                            pf.DisplayName, tyConv.ConverterTypeName));
                    }

                    // Construct the converter for known types, typically container
                    // converters that need to understand what their target types are.
                    if (t == typeof(ReferenceConverter))
                    {
                        // ReferenceConverter has no parameterless constructor and needs the
                        // property's type.
                        pf.defaultTypeConverter = Activator.CreateInstance(t,
                            new object[] { pf.Property.PropertyType }) as TypeConverter;
                    }
                    else
                    {
                        pf.defaultTypeConverter = Activator.CreateInstance(t)
                            as TypeConverter;
                    }
                }

                SearchTermAttribute term = custAttr as SearchTermAttribute;
                if (term != null)
                {
                    // Writes to the field directly, so the Term setter is bypassed; this runs
                    // before or after the node-name handler depending on attribute order, and each
                    // side fills only what is missing.
                    if (pf.term == null) pf.term = new SearchTerm();
                    if (term.Keyword != null)
                    {
                        pf.term.Keyword = term.Keyword;
                    }
                    if (term.Type != null)
                    {
                        pf.term.XsType = DataFormat.GetXsType(term.Type);
                    }
                }
            }
        }

        private void PropertyField_CustomAttributesChanged(object sender, EventArgs e)
        {
            UpdateFromCustomAttributes(this, CustomAttributes);
        }

        /// <summary>
        /// Gets or sets the set of generic object attributes that are attached to this
        /// property.
        /// </summary>
        public List<object> CustomAttributes
        {
            get
            {
                return customAttributes;
            }
            set 
            {
                customAttributes = value; OnCustomAttributesChanged();
            }
        }
        

        /// <summary>
        /// Order matters: CustomAttributes must be set before NodeName so that names from XML
        /// attributes win over the CLR name.
        /// </summary>
        private void PropertyField_PropertyChanged(object sender, EventArgs e)
        {
            if (this.Property == null)
            {
                // Clearing does not reset NodeName, XmlIgnore or the display attributes, so those
                // values remain from the earlier property.
                this.DisplayName = null;
                this.DisplayType = null;
                CustomAttributes = null;
                Term = null;
                return;
            }
            
            this.DisplayName = this.Property.Name;
            // Passing true includes inherited attributes.
            CustomAttributes = new List<object>(Property.GetCustomAttributes(true));
            // Only applies the default name when no attribute has set one; the NodeName assignment
            // also triggers building the search term.
            if (NodeName == null) NodeName = Property.Name;
        }

        private PropertyInfo property;

        public PropertyInfo Property
        {
            get
            {
                return property;
            }
            set 
            { 
                property = value; OnPropertyChanged(); 
            }
        }
        
        /// <summary>
        /// Raised when the Property value changes on this PropertyField.
        /// </summary>
        public event System.EventHandler PropertyChanged;

        /// <summary>
        /// Raised when the Property value changes on this PropertyField.
        /// </summary>
        protected virtual void OnPropertyChanged()
        {
            EventHandler propertyChanged = PropertyChanged;
            if (propertyChanged == null) return;
            propertyChanged(this, EventArgs.Empty);
        }
        
        private string displayName;

        public string DisplayName
        {
            get
            {
                return displayName;
            }
            set
            {
                displayName = value;
            }
        }

        private Type displayType;
        public Type DisplayType
        {
            get
            {
                return displayType;
            }
            set
            {
                displayType = value;
            }
        }

        public bool Show
        {
            get
            {
                return show;
            }
            set
            {
                show = value;
            }
        }

        public override bool Equals(object obj)
        {
            // Ignore the display value in judging equality.
            PropertyField pf = obj as PropertyField;
            // The this == null test can never be true in a normal instance call.
            if (pf == null || this == null) return false;
            // Any field missing a display name, node name or property equals nothing, not even
            // itself.
            if (DisplayName == null || 
                NodeName == null || 
                Property == null) return false;

            return this.DisplayType == pf.DisplayType &&
                DisplayName.Equals(pf.DisplayName) &&
                NodeName.Equals(pf.NodeName) &&
                Property.Equals(pf.Property);
        }
        
        /// <summary>
        /// The hash uses only the property, which matches Equals because equal fields share the
        /// same Property.
        /// </summary>
        public override int GetHashCode()
        {
            if (this.property == null)
            {
                return 0;
            }

            return this.property.GetHashCode();
        }

        public override string ToString()
        {
            // Gives the display name first, then the type name in parentheses.
            return string.Format("{1} ({0})", base.ToString(), this.DisplayName);
        }
    }
}
