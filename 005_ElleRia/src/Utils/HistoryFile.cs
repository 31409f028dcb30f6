/*
 * Models a release-history XML document as mutable objects that XmlSerializer can read and write.
 * The ReleaseHistory root holds two product attributes, repeated Release entries, wrapped Features
 * and PlannedFeatures lists, and four base strings. Every setter follows one pattern: it returns
 * early if the new value equals the old one, raises PropertyChanging, stores the value, then
 * raises PropertyChanged, so bound listeners see both the old and the new state. Handlers for both
 * events live in private delegate fields that are updated by lock-free compare-and-swap loops.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Xml.Serialization;

namespace ElleRia.Utils {
    
    /// <summary>
    /// Names the root element, so a document read with an XmlSerializer for this type must start
    /// with &lt;ReleaseHistory&gt;; the implicit public parameterless constructor is what the
    /// serializer calls, and every field starts null until a setter assigns it.
    /// </summary>
    [XmlRoot("ReleaseHistory")]
    public class HistoryFile : INotifyPropertyChanging, INotifyPropertyChanged {
        
        /// <summary>
        /// Holds the combined PropertyChanging handlers; it is null while none are attached and is
        /// only ever replaced as a whole by the accessors below.
        /// </summary>
        private PropertyChangingEventHandler propertyChanging;
        
        private PropertyChangedEventHandler propertyChanged;
        
        private string productName;
        
        private string productTitle;
        
        /// <summary>
        /// Backs the repeated Release elements; setters compare list references, so calling Add or
        /// Remove on this list raises no event.
        /// </summary>
        private List<HistoryFileEntry> history;
        
        private List<HistoryFileEntryItem> features;
        
        private List<HistoryFileEntryItem> plannedFeatures;
        
        /// <summary>
        /// The four base strings are plain child elements; string != compares contents, so
        /// assigning an equal string from another source raises no events.
        /// </summary>
        private string repoBase;
        
        private string storageBase;
        
        private string wikiBase;
        
        private string targetProcessBase;
        
        public event PropertyChangingEventHandler PropertyChanging {
            // Adds without a lock: read the field, build the combined delegate, and store it only
            // if the field still holds what was read. If another thread swapped it in between,
            // CompareExchange returns that newer delegate and the loop rebuilds from it, so no
            // concurrent add is lost. Combining with a null field yields just the new handler.
            add {
                PropertyChangingEventHandler current;
                current = this.propertyChanging;
                PropertyChangingEventHandler previous;
                do  {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange(ref this.propertyChanging, ((PropertyChangingEventHandler)(Delegate.Combine(previous, value))), previous);
                }
                    while ((object.ReferenceEquals(current, previous) != true));
            }
            // Same retry loop with Delegate.Remove, which drops the last matching occurrence;
            // removing a handler that was never added leaves the field unchanged, and removing the
            // only one sets it back to null.
            remove {
                PropertyChangingEventHandler current;
                current = this.propertyChanging;
                PropertyChangingEventHandler previous;
                do  {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange(ref this.propertyChanging, ((PropertyChangingEventHandler)(Delegate.Remove(previous, value))), previous);
                }
                    while ((object.ReferenceEquals(current, previous) != true));
            }
        }
        
        /// <summary>
        /// Reads the field into a local once, so a concurrent remove that nulls the field between
        /// the null check and the call cannot cause a NullReferenceException. Handlers run
        /// synchronously on the caller's thread, in the order they were added.
        /// </summary>
        protected virtual void OnPropertyChanging(string property) {
            PropertyChangingEventHandler handler = this.propertyChanging;
            if ((handler == null)) {
                return;
            }
            handler(this, new PropertyChangingEventArgs(property));
        }
        
        /// <summary>
        /// Uses the same compare-and-swap add and remove as PropertyChanging, on its own field.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged {
            add {
                PropertyChangedEventHandler current;
                current = this.propertyChanged;
                PropertyChangedEventHandler previous;
                do  {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange(ref this.propertyChanged, ((PropertyChangedEventHandler)(Delegate.Combine(previous, value))), previous);
                }
                    while ((object.ReferenceEquals(current, previous) != true));
            }
            remove {
                PropertyChangedEventHandler current;
                current = this.propertyChanged;
                PropertyChangedEventHandler previous;
                do  {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange(ref this.propertyChanged, ((PropertyChangedEventHandler)(Delegate.Remove(previous, value))), previous);
                }
                    while ((object.ReferenceEquals(current, previous) != true));
            }
        }
        
        /// <summary>
        /// Called by every setter after the field is stored, so handlers that read the property get
        /// the new value.
        /// </summary>
        protected virtual void OnPropertyChanged(string property) {
            PropertyChangedEventHandler handler = this.propertyChanged;
            if ((handler == null)) {
                return;
            }
            handler(this, new PropertyChangedEventArgs(property));
        }
        
        /// <summary>
        /// Example: with ProductName "A", setting "A" again raises nothing; setting "B" raises
        /// PropertyChanging("ProductName") while the getter still returns "A", then PropertyChanged
        /// once it returns "B".
        /// </summary>
        [XmlAttribute("ProductName")]
        public string ProductName {
            get {
                return this.productName;
            }
            set {
                if ((value != this.productName)) {
                    this.OnPropertyChanging("ProductName");
                    this.productName = value;
                    this.OnPropertyChanged("ProductName");
                }
            }
        }
        
        [XmlAttribute("ProductTitle")]
        public string ProductTitle {
            get {
                return this.productTitle;
            }
            set {
                if ((value != this.productTitle)) {
                    this.OnPropertyChanging("ProductTitle");
                    this.productTitle = value;
                    this.OnPropertyChanged("ProductTitle");
                }
            }
        }
        
        /// <summary>
        /// XmlElement on a list writes each entry as a &lt;Release&gt; sibling directly under the
        /// root, with no wrapper element. The != check compares references, so assigning a new list
        /// with identical items still raises both events.
        /// </summary>
        [XmlElement("Release")]
        public List<HistoryFileEntry> History {
            get {
                return this.history;
            }
            set {
                if ((value != this.history)) {
                    this.OnPropertyChanging("History");
                    this.history = value;
                    this.OnPropertyChanged("History");
                }
            }
        }
        
        /// <summary>
        /// XmlArray with XmlArrayItem adds a wrapper: one &lt;Features&gt; element containing a
        /// &lt;Feature&gt; per item; PlannedFeatures below has the same shape with its own names.
        /// </summary>
        [XmlArray("Features")]
        [XmlArrayItem("Feature")]
        public List<HistoryFileEntryItem> Features {
            get {
                return this.features;
            }
            set {
                if ((value != this.features)) {
                    this.OnPropertyChanging("Features");
                    this.features = value;
                    this.OnPropertyChanged("Features");
                }
            }
        }
        
        [XmlArray("PlannedFeatures")]
        [XmlArrayItem("PlannedFeature")]
        public List<HistoryFileEntryItem> PlannedFeatures {
            get {
                return this.plannedFeatures;
            }
            set {
                if ((value != this.plannedFeatures)) {
                    this.OnPropertyChanging("PlannedFeatures");
                    this.plannedFeatures = value;
                    this.OnPropertyChanged("PlannedFeatures");
                }
            }
        }
        
        /// <summary>
        /// The element name differs from the property name, so the property can be renamed without
        /// changing the XML, while editing this attribute changes the element that files must
        /// contain.
        /// </summary>
        [XmlElement("RepositoryBase")]
        public string RepoBase {
            get {
                return this.repoBase;
            }
            set {
                if ((value != this.repoBase)) {
                    this.OnPropertyChanging("RepoBase");
                    this.repoBase = value;
                    this.OnPropertyChanged("RepoBase");
                }
            }
        }
        
        [XmlElement("StorageBase")]
        public string StorageBase {
            get {
                return this.storageBase;
            }
            set {
                if ((value != this.storageBase)) {
                    this.OnPropertyChanging("StorageBase");
                    this.storageBase = value;
                    this.OnPropertyChanged("StorageBase");
                }
            }
        }
        
        [XmlElement("WikiBase")]
        public string WikiBase {
            get {
                return this.wikiBase;
            }
            set {
                if ((value != this.wikiBase)) {
                    this.OnPropertyChanging("WikiBase");
                    this.wikiBase = value;
                    this.OnPropertyChanged("WikiBase");
                }
            }
        }
        
        [XmlElement("TargetProcessBase")]
        public string TargetProcessBase {
            get {
                return this.targetProcessBase;
            }
            set {
                if ((value != this.targetProcessBase)) {
                    this.OnPropertyChanging("TargetProcessBase");
                    this.targetProcessBase = value;
                    this.OnPropertyChanged("TargetProcessBase");
                }
            }
        }
    }
}
