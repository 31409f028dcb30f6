namespace Quarizo.Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Xml.Serialization;

    using Quarizo;

    /// <summary>
    /// A command to execute a module
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(ParameterListModuleConfig))]
    public class ExecuteModuleCommand : ScriptCommand, IValidatable, INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing delegates for the explicit event accessors below. OnPropertyChanging and
        /// OnPropertyChanged read these fields directly.
        /// </summary>
        PropertyChangingEventHandler PropertyChangingEvent;
        PropertyChangedEventHandler PropertyChangedEvent;

        private bool bestMatchWarning;
        private bool isExpanded;

        /// <summary>
        /// Constructor
        /// </summary>
        public ExecuteModuleCommand()
        {
            // XmlSerializer uses this constructor, so deserialized commands start expanded and
            // with IsFirst and IsLast false.
            IsFirst = false;
            IsLast = false;
            isExpanded = true;
        }

        /// <summary>
        /// Chains to the two-argument constructor with a null configuration.
        /// </summary>
        public ExecuteModuleCommand(VersionSelector module)
            : this(module, null)
        {
            IsFirst = false;
            IsLast = false;
            isExpanded = true;
        }

        public ExecuteModuleCommand(VersionSelector module, object config)
        {
            Module = module;
            Configuration = config;
            IsFirst = false;
            IsLast = false;
            isExpanded = true;
        }

        public event PropertyChangingEventHandler PropertyChanging
        {
            add
            {
                // Lock-free subscribe. Delegates are immutable, so Combine builds a new one.
                // CompareExchange stores it only if the field still holds the value read, and
                // otherwise the loop retries with the newer value.
                PropertyChangingEventHandler original;
                PropertyChangingEventHandler assumed;
                original = PropertyChangingEvent;
                do
                {
                    assumed = original;
                    var newVal = (PropertyChangingEventHandler)System.Delegate.Combine(assumed, value);
                    original = System.Threading.Interlocked.CompareExchange(ref PropertyChangingEvent, newVal, assumed);
                }
                while (original != assumed);
            }

            remove
            {
                // Same retry loop as add, using Remove. Removing a handler that was never added
                // leaves the list unchanged.
                PropertyChangingEventHandler original;
                PropertyChangingEventHandler assumed;
                original = PropertyChangingEvent;
                do
                {
                    assumed = original;
                    var newVal = (PropertyChangingEventHandler)System.Delegate.Remove(assumed, value);
                    original = System.Threading.Interlocked.CompareExchange(ref PropertyChangingEvent, newVal, assumed);
                }
                while (original != assumed);
            }
        }

        protected virtual void OnPropertyChanging(string property)
        {
            // Copied to a local so an unsubscribe between the null check and the call cannot null
            // the handler being invoked.
            PropertyChangingEventHandler handler = PropertyChangingEvent;
            if (handler != null)
                handler(this, new PropertyChangingEventArgs(property));
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler original;
                PropertyChangedEventHandler assumed;
                original = PropertyChangedEvent;
                do
                {
                    assumed = original;
                    var newVal = (PropertyChangedEventHandler)System.Delegate.Combine(assumed, value);
                    original = System.Threading.Interlocked.CompareExchange(ref PropertyChangedEvent, newVal, assumed);
                }
                while (original != assumed);
            }

            remove
            {
                PropertyChangedEventHandler original;
                PropertyChangedEventHandler assumed;
                original = PropertyChangedEvent;
                do
                {
                    assumed = original;
                    var newVal = (PropertyChangedEventHandler)System.Delegate.Remove(assumed, value);
                    original = System.Threading.Interlocked.CompareExchange(ref PropertyChangedEvent, newVal, assumed);
                }
                while (original != assumed);
            }
        }

        protected virtual void OnPropertyChanged(string property)
        {
            PropertyChangedEventHandler handler = PropertyChangedEvent;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(property));
        }

        #region Properties
        /// <summary>
        /// Gets the Best Match to Module Warning
        /// </summary>
        [XmlIgnore]
        public bool BestMatchWarning
        {
            get
            {
                return this.bestMatchWarning;
            }

            set
            {
                this.bestMatchWarning = value;
            }
        }

        /// <summary>
        /// Gets or sets the module definition for this command
        /// </summary>
        [XmlIgnore]
        public ModuleDefinition Definition { get; set; }

        /// <summary>
        /// Gets or sets the filtering behavior for result elements
        /// </summary>        
        [XmlIgnore]
        public ParameterValue FilterBehavior { get; set; }

        /// <summary>
        /// Gets or sets the filtering parameter for the results
        /// </summary>
        [XmlIgnore]
        public ParameterValue FilterParameter { get; set; }
        /// <summary>
        /// Static, so the expanded state is shared by every command with the same Id for the life
        /// of the process. A command rebuilt with an Id already stored shows the stored state, not
        /// its own field.
        /// </summary>
        private static Dictionary<string, bool> ExpandedByUri;

        /// <summary>
        /// IsFirst, IsLast and the other XmlIgnore members are not saved and must be set again
        /// after loading.
        /// </summary>
        [XmlIgnore]
        public bool IsFirst { get; set; }

        [XmlIgnore]
        public bool IsLast { get; set; }
        
        [XmlIgnore]
        public bool IsExpanded
        {
            get
            {
                // Created on first use by either accessor.
                if (ExpandedByUri == null)
                    ExpandedByUri = new Dictionary<string, bool>();

                // With no Id the state lives only in this instance's field.
                if (this.Id != null)
                {
                    if (ExpandedByUri.ContainsKey(this.Id))
                    {
                        return ExpandedByUri[this.Id];
                    }
                    else
                    {
                        // The first read for an Id records this instance's field value. Later
                        // instances with that Id then get this value, whatever their own field
                        // holds.
                        ExpandedByUri.Add(this.Id, isExpanded);
                        return ExpandedByUri[this.Id];
                    }
                }

                return isExpanded;
            }
            set
            {
                // Changing is raised before either store is written and Changed after both, so
                // handlers see the old value and then the new one.
                this.OnPropertyChanging("IsExpanded");

                if (ExpandedByUri == null)
                    ExpandedByUri = new Dictionary<string, bool>();

                // Both the shared entry and the field are written, so a later read with or without
                // an Id returns the new value.
                if (this.Id != null)
                {
                    if (ExpandedByUri.ContainsKey(this.Id))
                    {
                        ExpandedByUri[this.Id] = value;
                    }
                    else
                    {
                        ExpandedByUri.Add(this.Id, value);
                    }
                }
                    
                isExpanded = value;

                this.OnPropertyChanged("IsExpanded");

            }
        }

        
        /// <summary>
        /// Gets or sets the module for this command
        /// </summary>
        [XmlElement("module")]
        public VersionSelector Module { get; set; }

        /// <summary>
        /// Gets or sets the configuration for this module command
        /// </summary>
        [XmlElement("config")]
        public object Configuration { get; set; }

        /// <summary>
        /// Gets or sets the list of filter modules
        /// </summary>
        [XmlArray("filters")]
        [XmlArrayItem("filter")]
        public FilterModuleList Filters { get; set; }

        #endregion //Properties

        #region Member Overrides
        /// <summary>
        /// Returns a value that represents equality of the object
        /// </summary>
        /// <param name="obj">The object to compare against</param>
        /// <returns>Value indicating equality of the object</returns>
        public override bool Equals(object obj)
        {
            var execObj = obj as ExecuteModuleCommand;

            if (execObj == null)
            {
                return false;
            }

            // Equality uses only Configuration and Module. Filters, Id, expanded state and the
            // ignored properties do not affect it.
            bool retVal = object.Equals(this.Configuration, execObj.Configuration) &&
                object.Equals(this.Module, execObj.Module);

            return retVal;
        }

        /// <summary>
        /// Generates a unique identifier for this object
        /// </summary>
        /// <returns>An integer suitable for hashing</returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // Configuration is left out: a ParameterListModuleConfig hashes by reference, so
                // equal configurations would give different hashes.
                int hash = 17;
                hash = (hash * 31) + (this.Module == null ? 0 : this.Module.GetHashCode());
                return hash;
            }
        }
        #endregion

        #region IValidatable Members
        /// <summary>
        /// Contains information about the FilterModuleList class
        /// </summary>
        public class FilterModuleList : List<FilterModule>
        {
            /// <summary>
            /// Initializes a new instance of the FilterModuleList class.
            /// </summary>
            public FilterModuleList()
            {
            }
        }

        /// <summary>
        /// Provides extended information for a single filter module
        /// </summary>
        public class FilterModule
        {
            /// <summary>
            /// Default parameterless constructor.
            /// </summary>
            public FilterModule()
            {
                // Gives a new filter an empty parameter list and the "xpath" module, so it can be
                // edited and saved without further setup. XmlSerializer also needs this
                // parameterless constructor.
                var config = new ParameterListModuleConfig();
                config.Parameters = new ParameterList();

                this.Configuration = config;
                this.Module = new VersionSelector("xpath");
            }

            public FilterModule(VersionSelector module, object config)
            {
                // Stores the arguments as given, including null.
                this.module = module;
                this.configuration = config;
            }

            /// <summary>
            /// Gets or sets the module for this command
            /// </summary>
            [XmlElement("module")]
            public VersionSelector Module
            {
                get { return this.module; }
                set { this.module = value; }
            }

            /// <summary>
            /// Gets or sets the configuration for this module command
            /// </summary>
            [XmlElement("config")]
            public object Configuration
            {
                get { return this.configuration; }
                set { this.configuration = value; }
            }

            private VersionSelector module;
            private object configuration;
        }

        /// <summary>
        /// Gets fired when the object is being validated
        /// </summary>
        /// <remarks>
        /// This event can be cancelled preventing the object from reporting itself
        /// as invalid
        /// </remarks>
        public event EventHandler<ValidateEventArgs> ValidationError;

        /// <summary>
        /// Gets fired to signal an error in validation
        /// </summary>
        /// <remarks>
        /// This event is cancelable preventing the object from reporting itself as invalid
        /// </remarks>
        /// <param name="format">The string format for the validation</param>
        /// <returns>
        /// Value indicating that the object should not report an error for this
        /// validation attempt
        /// </returns>
        protected virtual bool OnValidationError(string format)
        {
            // With no subscriber nothing can cancel, so the error stands.
            if (this.ValidationError == null)
            {
                return true;
            }

            var e = new ValidateEventArgs(format);
            this.ValidationError(this, e);

            // True means the error is still reported; a handler cancels by setting Cancel.
            return !e.Cancel;
        }

        /// <summary>
        /// Gets fired when the object is being validated
        /// </summary>
        /// <remarks>
        /// This event can be cancelled preventing the object from reporting itself
        /// as invalid
        /// </remarks>
        public event EventHandler<ValidateEventArgs> ValidationWarning;

        /// <summary>
        /// Gets fired to signal a warning in validation
        /// </summary>
        /// <remarks>
        /// This event is cancelable preventing the object from reporting itself as invalid
        /// </remarks>
        /// <param name="format">The string format for the validation</param>
        /// <returns>
        /// Value indicating that the object should not report a warning for this
        /// validation attempt
        /// </returns>
        protected virtual bool OnValidationWarning(string format)
        {
            if (this.ValidationWarning == null)
            {
                return true;
            }

            var e = new ValidateEventArgs(format);
            this.ValidationWarning(this, e);

            return !e.Cancel;
        }

        /// <summary>
        /// Validates the object to determine if its state is known invalid
        /// </summary>
        public void Validate()
        {
            // Only a ParameterListModuleConfig has parameters to check. Any other configuration,
            // or a missing definition, gives one warning and no required-field checks.
            var config = this.Configuration as ParameterListModuleConfig;

            if (config == null || this.Definition == null || this.Definition.ParameterDefinitions == null)
            {
                this.OnValidationWarning("No parameter definitions to validate.");
                return;
            }

            bool paramFilled;
            foreach (var def in this.Definition.ParameterDefinitions)
            {
                if (def.IsRequired)
                {
                    paramFilled = false;
                    foreach (var param in config.Parameters)
                    {
                        // A null Value converts to an empty string, so it counts as unfilled. If
                        // several parameters share the name, one filled entry is enough.
                        var test = def.ParameterName.Equals(param.ParamDefName) && !string.IsNullOrEmpty(Convert.ToString(param.Value));
                        if (test)
                        {
                            paramFilled = true;
                        }
                    }

                    if (!paramFilled)
                    {
                        // One error per unfilled required parameter, for example "{DisplayName}:
                        // {ParameterName} is a required field.". The module name is used when
                        // DisplayName is null.
                        this.OnValidationError(string.Format("{0}: {1} is a required field.", this.Definition.DisplayName ?? this.Module.Name, def.ParameterName));
                    }
                }
            }
        }
        #endregion
    }
}
