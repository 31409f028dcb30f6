/*
 * Loads a list of DNS record type descriptions from an XML file and lets callers look up one entry
 * by its type name. GetDnsRecordTypes resolves the file path from application settings,
 * deserializes the file into DnsRecordTypes and caches the result in a static field. The string
 * indexer on DnsRecordTypeDescriptions then searches the loaded list. Every property setter raises
 * PropertyChanging before storing a new value and PropertyChanged after it, and raises neither
 * when the value is unchanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using ElleRia.Utils;
using BelbeVia.Properties;

namespace BelbeVia
{
    /// <summary>
    /// Looks up information about a DNS record type
    /// Data source is exposed via the DnsRecordTypeDescriptions property
    /// </summary>
    [XmlRoot]
    public class DnsRecordTypes : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared cache filled by GetDnsRecordTypes. It stays null until a load produces a non-null
        /// result.
        /// </summary>
        private static DnsRecordTypes dnsRecordTypes;

        /// <summary>
        /// Initialised so that a new instance, including the empty fallback from GetDnsRecordTypes,
        /// has a usable empty list rather than null.
        /// </summary>
        private DnsRecordTypeDescriptions dnsRecordTypeDescriptions = new DnsRecordTypeDescriptions();

        /// <summary>
        /// These two attributes serialize the list as a DnsRecordTypeDescriptions element that
        /// holds one DnsRecordTypeDescription element per entry.
        /// </summary>
        [XmlArrayItem("DnsRecordTypeDescription")]
        [XmlArray("DnsRecordTypeDescriptions")]
        public DnsRecordTypeDescriptions DnsRecordTypeDescriptions
        {
            get { return dnsRecordTypeDescriptions; }
            set
            {
                // The list type does not overload !=, so this is a reference comparison: assigning
                // the same list instance raises no events, even if its contents have changed.
                if (value != dnsRecordTypeDescriptions)
                {
                    OnPropertyChanging("DnsRecordTypeDescriptions");
                    dnsRecordTypeDescriptions = value;
                    OnPropertyChanged("DnsRecordTypeDescriptions");
                }
            }
        }

        /// <summary>
        /// Loads the DNS record type descriptions from the configured file
        /// </summary>
        /// <returns>the loaded record types, or an empty set if none could be loaded</returns>
        public static DnsRecordTypes GetDnsRecordTypes()
        {
            // The file is read only while nothing is cached. Once a load succeeds, later calls
            // return the same instance.
            if (dnsRecordTypes == null)
            {
                var path = AssemblyUtils.GetPathRelativeToApplication(Settings.Default.DnsRecordTypeDescriptionsLocation);
                if (File.Exists(path))
                {
                    dnsRecordTypes = XmlUtils.Deserialize<DnsRecordTypes>(path);
                }
                // A missing file, or deserialization that yields null, returns a fresh empty
                // instance that is not cached. A later call therefore tries the file again.
                if (dnsRecordTypes == null)
                {
                    return new DnsRecordTypes();
                }
            }
            return dnsRecordTypes;
        }

        #region INotifyPropertyChanging Members

        public event PropertyChangingEventHandler PropertyChanging;

        protected virtual void OnPropertyChanging(string property)
        {
            // Copying the delegate to a local first means a subscriber removed after the null
            // check cannot make the invocation throw.
            var handler = PropertyChanging;
            if (handler != null)
            {
                handler(this, new PropertyChangingEventArgs(property));
            }
        }

        #endregion


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string property)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion
    }

    public class DnsRecordTypeDescriptions : List<DnsRecordTypeDescription>
    {
        public DnsRecordTypeDescription this[string recordType]
        {
            // Find returns the first match, or null when there is none. String == is
            // case-sensitive. For example, with entries "MX" then "A", this["A"] returns the
            // second entry, while this["a"] returns null.
            get { return Find(item => item.DnsRecordType == recordType); }
        }
    }

    public class DnsRecordTypeDescription : INotifyPropertyChanging, INotifyPropertyChanged
    {
        private string dnsRecordType;
        private string recordTypeDescription;
        private string sourceName;
        private string sourceURL;
        private string licenseURL;

        /// <summary>
        /// DnsRecordType is read from and written to a Name attribute, not a child element. This is
        /// the key that the indexer matches on.
        /// </summary>
        [XmlAttribute("Name")]
        public string DnsRecordType
        {
            get { return dnsRecordType; }
            set
            {
                // Strings compare by value here, so assigning an equal string raises no
                // notifications.
                if (value != dnsRecordType)
                {
                    // Changing fires before the field is updated, so its handlers still read the
                    // old value. Changed fires after the update.
                    OnPropertyChanging("DnsRecordType");
                    dnsRecordType = value;
                    OnPropertyChanged("DnsRecordType");
                }
            }
        }

        [XmlElement("Description")]
        public string RecordTypeDescription
        {
            get { return recordTypeDescription; }
            set
            {
                if (value != recordTypeDescription)
                {
                    OnPropertyChanging("RecordTypeDescription");
                    recordTypeDescription = value;
                    OnPropertyChanged("RecordTypeDescription");
                }
            }
        }

        [XmlElement("SourceName")]
        public string SourceName
        {
            get { return sourceName; }
            set
            {
                if (value != sourceName)
                {
                    OnPropertyChanging("SourceName");
                    sourceName = value;
                    OnPropertyChanged("SourceName");
                }
            }
        }

        [XmlElement("SourceURL")]
        public string SourceURL
        {
            get { return sourceURL; }
            set
            {
                if (value != sourceURL)
                {
                    OnPropertyChanging("SourceURL");
                    sourceURL = value;
                    OnPropertyChanged("SourceURL");
                }
            }
        }
        /// <summary>
        /// Like SourceName and SourceURL, this is kept as raw text, with no validation.
        /// </summary>
        [XmlElement("LicenseURL")]
        public string LicenseURL
        {
            get { return licenseURL; }
            set
            {
                if (value != licenseURL)
                {
                    OnPropertyChanging("LicenseURL");
                    licenseURL = value;
                    OnPropertyChanged("LicenseURL");
                }
            }
        }
        #region INotifyPropertyChanging Members

        public event PropertyChangingEventHandler PropertyChanging;

        protected virtual void OnPropertyChanging(string property)
        {
            var handler = PropertyChanging;
            // Same copy-then-invoke pattern as the DnsRecordTypes handlers, applied to this
            // entry's own events.
            if (handler != null)
            {
                handler(this, new PropertyChangingEventArgs(property));
            }
        }

        #endregion


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string property)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion
    }
}
