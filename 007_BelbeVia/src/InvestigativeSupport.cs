/*
 * Loads and holds the investigative-support configuration: a version string and a list of named
 * step descriptions, deserialized from XML. GetInvestigativeSupport keeps one shared instance,
 * read from a per-user copy in the application-data folder. That copy is refreshed from the file
 * shipped beside the assembly when it is missing or its version differs from the configured one.
 * The other types are XML-serializable data classes for step descriptions, steps and filters.
 * Their setters raise PropertyChanging and PropertyChanged only when the value actually changes,
 * and InvestigativeFilter also raises FilterChanged when its filter is replaced.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;
using log4net;
using System.ComponentModel;
using ElleRia.Utils;
using System.IO;

namespace BelbeVia
{
    [XmlRoot]
    public class InvestigativeSupport : INotifyPropertyChanging, INotifyPropertyChanged
    {

        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Cached result of GetInvestigativeSupport; it stays null until a user copy has been
        /// deserialized once.
        /// </summary>
        private static InvestigativeSupport investigativeSupport = null;

        /// <summary>
        /// Returns the cached instance once loaded. Otherwise, in order: creates the user copy if
        /// missing, deserializes it and compares Version with the configured version. It replaces
        /// the copy from the bundled file on mismatch, then deserializes again whether or not it
        /// was replaced.
        /// </summary>
        public static InvestigativeSupport GetInvestigativeSupport()
        {
            if(investigativeSupport==null)
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                String path_to_folder = System.IO.Path.GetDirectoryName(assembly.Location);

                // Bundled copy, located relative to the directory of the executing assembly.
                String path_to_file = System.IO.Path.Combine(path_to_folder, Properties.Settings.Default.DefaultInvestigativeSupportLocation);
                String company = AssemblyUtils.GetAssemblyAttributePropertyValue(typeof(System.Reflection.AssemblyCompanyAttribute), "Company");
                String product = AssemblyUtils.GetAssemblyAttributePropertyValue(typeof(System.Reflection.AssemblyProductAttribute), "Product");
                // Per-user copy under ApplicationData, in a company\product subfolder whose names
                // AssemblyUtils looks up from the AssemblyCompany and AssemblyProduct attribute
                // types.
                String investigative_support_path_to_file = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), String.Format("{0}\\{1}\\{2}", company, product, Properties.Settings.Default.InvestigativeSupportFilename));
                if (!File.Exists(investigative_support_path_to_file))
                {
                    File.Copy(path_to_file, investigative_support_path_to_file, true);
                }
                // If no user copy exists even after the copy attempt, an empty instance is
                // returned without being cached, so the next call tries loading again.
                if (!File.Exists(investigative_support_path_to_file))
                    return new InvestigativeSupport();

                investigativeSupport = XmlUtils.Deserialize<InvestigativeSupport>(investigative_support_path_to_file);

                // if the stored version doesn't match the current investigative support version
                if (investigativeSupport.Version != Properties.Settings.Default.InvestigativeSupportVersion)
                {
                    // The old user copy is deleted before copying because this File.Copy call does
                    // not overwrite; any local edits to that file are lost.
                    File.Delete(investigative_support_path_to_file);
                    File.Copy(path_to_file, investigative_support_path_to_file);
                }

                if (!File.Exists(investigative_support_path_to_file))
                    return new InvestigativeSupport();

                investigativeSupport = XmlUtils.Deserialize<InvestigativeSupport>(investigative_support_path_to_file);
            }
            return investigativeSupport;
        }

        [XmlElement("Version")]
        public String Version
        {
            get
            {
                return version;
            }
            set
            {
                if (value != version)
                {
                    OnPropertyChanging("Version");

                    version = value;

                    OnPropertyChanged("Version");
                }
            }
        }
        private String version;


        /// <summary>
        /// Serialized as an InvestigativeStepDescriptions element with one
        /// InvestigativeStepDescription child per entry.
        /// </summary>
        [XmlArray("InvestigativeStepDescriptions")]
        [XmlArrayItem("InvestigativeStepDescription")]
        public InvestigativeStepDescriptionList InvestigativeSteps
        {
            get
            {
                return investigativeSteps;
            }
            set
            {
                // Reference comparison: assigning the same list instance raises no events, and
                // adding or removing entries inside the list raises none either.
                if (value != investigativeSteps)
                {
                    OnPropertyChanging("InvestigativeSteps");

                    investigativeSteps = value;

                    OnPropertyChanged("InvestigativeSteps");
                }
            }
        }
        private InvestigativeStepDescriptionList investigativeSteps;

        
        #region INotifyPropertyChanging Members

        public event PropertyChangingEventHandler PropertyChanging;

        protected virtual void OnPropertyChanging(string property)
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(property));
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion
    }

    public class InvestigativeStepDescriptionList : List<InvestigativeStepDescription>
    {
        /// <summary>
        /// Returns the first description whose Name equals name by ordinal string comparison, or
        /// null when none matches. With duplicate names, later entries are never returned.
        /// </summary>
        public InvestigativeStepDescription this[String name]
        {
            get
            {
                return this.Find((x) => x.Name == name);
            }
        }
    }

    /// <summary>
    /// One entry of the step catalogue: Name and Title are stored as XML attributes and Description
    /// as a child element.
    /// </summary>
    public class InvestigativeStepDescription : INotifyPropertyChanging, INotifyPropertyChanged
    {

        [XmlAttribute("Name")]
        public String Name
        {
            get
            {
                return name;
            }
            set
            {
                // String comparison is by value, so assigning an equal string raises no events.
                if (value != name)
                {
                    OnPropertyChanging("Name");

                    name = value;

                    OnPropertyChanged("Name");
                }
            }
        }
        private String name;

        [XmlElement("Description")]
        public String Description
        {
            get
            {
                return description;
            }
            set
            {
                if (value != description)
                {
                    OnPropertyChanging("Description");

                    description = value;

                    OnPropertyChanged("Description");
                }
            }
        }
        private String description;

        [XmlAttribute("Title")]
        public String Title
        {
            get
            {
                return title;
            }
            set
            {
                if (value != title)
                {
                    OnPropertyChanging("Title");

                    title = value;

                    OnPropertyChanged("Title");
                }
            }
        }
        private String title;

        #region INotifyPropertyChanging Members

        public event PropertyChangingEventHandler PropertyChanging;

        protected virtual void OnPropertyChanging(string property)
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(property));
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion

    }

    public class InvestigativeStepList : List<InvestigativeStep>
    {
    }

    public class InvestigativeStep : INotifyPropertyChanging, INotifyPropertyChanged
    {

        [XmlAttribute("uid")]
        public String Uid
        {
            get
            {
                return uid;
            }
            set
            {
                if (value != uid)
                {
                    OnPropertyChanging("Uid");

                    uid = value;

                    OnPropertyChanged("Uid");
                }
            }
        }
        /// <summary>
        /// Each new instance gets a fresh GUID string. When deserialized, a uid attribute replaces
        /// it through the setter; without one, the fresh value is kept.
        /// </summary>
        private String uid = Guid.NewGuid().ToString();

        [XmlElement("Name")]
        public String Name
        {
            get
            {
                return name;
            }
            set
            {
                if (value != name)
                {
                    OnPropertyChanging("Name");

                    name = value;

                    OnPropertyChanged("Name");
                }
            }
        }
        private String name;

        [XmlElement("Description")]
        public String Description
        {
            get
            {
                return description;
            }
            set
            {
                if (value != description)
                {
                    OnPropertyChanging("Description");

                    description = value;

                    OnPropertyChanged("Description");
                }
            }
        }
        private String description;

        /// <summary>
        /// Each filter is serialized as an InvestigativeFilter element inside an
        /// InvestigativeFilters element.
        /// </summary>
        [XmlArray("InvestigativeFilters")]
        [XmlArrayItem("InvestigativeFilter")]
        public InvestigativeFilterList InvestigativeFilters
        {
            get
            {
                return investigativeFilters;
            }
            set
            {
                if (value != investigativeFilters)
                {
                    OnPropertyChanging("InvestigativeFilters");

                    investigativeFilters = value;

                    OnPropertyChanged("InvestigativeFilters");
                }
            }
        }
        private InvestigativeFilterList investigativeFilters;

        #region INotifyPropertyChanging Members

        public event PropertyChangingEventHandler PropertyChanging;


        protected virtual void OnPropertyChanging(string property)
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(property));
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion

    }

    /// <summary>
    /// Holds filters through the IInvestigativeFilter interface, not the concrete
    /// InvestigativeFilter type.
    /// </summary>
    public class InvestigativeFilterList : List<IInvestigativeFilter>
    {
    }

    /// <summary>
    /// A named, described filter specification that callers can select; replacing its Filter raises
    /// FilterChanged as well as the property events.
    /// </summary>
    public class InvestigativeFilter : IInvestigativeFilter, IFilterBuilder, INotifyPropertyChanged, INotifyPropertyChanging
    {
        /// <summary>
        /// Selection state for the caller; XmlIgnore keeps it out of the file, so it is false after
        /// loading.
        /// </summary>
        [XmlIgnore]
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                if (value != isSelected)
                {
                    OnPropertyChanging("IsSelected");

                    isSelected = value;

                    OnPropertyChanged("IsSelected");
                }
            }
        }
        private bool isSelected;

        [XmlElement("Name")]
        public String Name
        {
            get
            {
                return name;
            }
            set
            {
                if (value != name)
                {
                    OnPropertyChanging("Name");

                    name = value;

                    OnPropertyChanged("Name");
                }
            }
        }
        private String name;

        [XmlElement("Description")]
        public String Description
        {
            get
            {
                return description;
            }
            set
            {
                if (value != description)
                {
                    OnPropertyChanging("Description");

                    description = value;

                    OnPropertyChanged("Description");
                }
            }
        }
        private String description;

        /// <summary>
        /// Assigning a different spec raises FilterChanged through OnPropertyChanged; changing the
        /// existing spec object in place does not.
        /// </summary>
        [XmlArray("Filter")]
        [XmlArrayItem("FilterSpec")]
        public IFilterSpec Filter
        {
            get
            {
                return filter;
            }
            set
            {
                if (value != filter)
                {
                    OnPropertyChanging("Filter");

                    filter = value;

                    OnPropertyChanged("Filter");
                }
            }
        }
        private IFilterSpec filter;

        #region IFilterBuilder Members

        public event FilterChangeEventHandler FilterChanged;

        /// <summary>
        /// Passes the current Filter; OnPropertyChanged runs after the field is assigned, so
        /// handlers see the new value.
        /// </summary>
        protected virtual void OnFilterChanged()
        {
            if (FilterChanged != null)
            {
                FilterChanged(this, new FilterChangeEventArgs(Filter));
            }
        }

        #endregion

        #region INotifyPropertyChanging Members

        public event PropertyChangingEventHandler PropertyChanging;


        protected virtual void OnPropertyChanging(string property)
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(property));
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// For "Filter", FilterChanged is raised before PropertyChanged; an override that skips the
        /// base call loses both events.
        /// </summary>
        protected virtual void OnPropertyChanged(string property)
        {
            switch (property)
            {
                case "Filter":
                    OnFilterChanged();
                    break;

            }

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion
    }
}
