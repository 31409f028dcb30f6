/*
 * Abstract base for rule records with an identifier, publish marker, modified and deleted flags,
 * description and OS version, each raising changing and changed events when its value really
 * changes. The identifier starts as a fresh hyphenated GUID string and, with the publish marker
 * and both flags, serializes as an XML attribute, while description and OS version serialize as
 * child elements. Equality compares all six values, while hashing uses the identifier alone.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using log4net;
using System.Reflection;

namespace BelbeVia
{
    /// <summary>
    /// The constructor is protected and the class abstract, so only derived rule types are created.
    /// </summary>
    public abstract class MriRule : INotifyPropertyChanged, INotifyPropertyChanging
    {
        private static readonly ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected MriRule() { }

        /// <summary>
        /// Each new instance gets a distinct GUID in "D" form, 32 hex digits in hyphenated groups;
        /// deserialization then overwrites it through the Uid setter.
        /// </summary>
        private string uid = Guid.NewGuid().ToString("D");
        private string published;
        private bool modified;
        private bool deleted;
        private string description;
        private string osVersion;

        public override string ToString()
        {
            return String.Format("{0} [{1}] ({2}) {3}", GetType(), Uid, OsVersion, Description);
        }

        /// <summary>
        /// Objects of different derived types still compare equal when all six base values match.
        /// </summary>
        public override bool Equals(object obj)
        {
            MriRule cmp = obj as MriRule;
            if (cmp == null)
                return false;

            return Uid == cmp.Uid &&
                Published == cmp.Published &&
                Modified == cmp.Modified &&
                Deleted == cmp.Deleted &&
                Description == cmp.Description &&
                OsVersion == cmp.OsVersion
                ;
        }

        public override int GetHashCode()
        {
            // Equal rules share a Uid, so this stays consistent with Equals; changing Uid changes
            // the hash, so a rule held in a hashed collection must be removed before its Uid is
            // reassigned.
            return Uid == null ? 0 : Uid.GetHashCode();
        }
        [XmlAttribute("uid")]
        public string Uid {
            get { return uid; }
            // Assigning the same value raises no events, the same rule every setter below follows.
            set { if (uid != value)
            {
                    OnPropertyChanging("Uid");
                    uid = value;
                    OnPropertyChanged("Uid");
            }
            }
        }
        [XmlAttribute("published")]
        public string Published {
            get { return published; }
            set { if (published != value)
            {
                    OnPropertyChanging("Published");
                    published = value;
                    OnPropertyChanged("Published");
            }
            }
        }
        /// <summary>
        /// The serializer writes the flag as "true" or "false".
        /// </summary>
        [XmlAttribute("modified")]
        public bool Modified {
            get { return modified; }
            set {
                if (modified != value)
                {
                    OnPropertyChanging("Modified");
                    modified = value;
                    OnPropertyChanged("Modified");
                }
            }
        }
        [XmlAttribute("deleted")]
        public bool Deleted {
            get
            {
                return deleted;
            }

            set
            {
                if (value != deleted)
                {
                    OnPropertyChanging("Deleted");
                    deleted = value;
                    OnPropertyChanged("Deleted");
                }
            }
        }

        [XmlElement("Description")]
        public string Description {
            get { return description; }
            set { if (value != description)
            {
                    OnPropertyChanging("Description");
                    description = value;
                    OnPropertyChanged("Description");
            }
            }
        }

        [XmlElement("OsVersion")]
        public string OsVersion {
            get { return osVersion; }
            set { if (value != osVersion)
            {
                    OnPropertyChanging("OsVersion");
                    osVersion = value;
                    OnPropertyChanged("OsVersion");
            }
            }
        }
        public event PropertyChangingEventHandler PropertyChanging;
        protected virtual void OnPropertyChanging(string property)
        {
            // Reading the event into a local first avoids a null invocation if the last handler
            // unsubscribes after the check.
            var ed = PropertyChanging;
            if (ed == null)
                return;
            ed(this, new PropertyChangingEventArgs(property));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual, so derived rules can react to base property changes before or instead of
        /// raising the event.
        /// </summary>
        protected virtual void OnPropertyChanged(string property)
        {
            var ed = PropertyChanged;
            if (ed == null)
                return;
            ed(this, new PropertyChangedEventArgs(property));
        }
    }
}
