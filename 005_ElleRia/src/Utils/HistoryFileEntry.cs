/*
 * Represents one release inside the history document: a version and an ID as attributes, wrapped
 * lists of new features, fixed issues and known issues, a free-text notes element, and a wrapped
 * list of links. It raises change notifications in the same way as HistoryFile: setters skip equal
 * values and bracket each store with PropertyChanging and PropertyChanged. Lists are compared by
 * reference, so edits made inside a list are not reported. Nested HistoryFileEntryItem and
 * HistoryFileLink objects raise their own events, which do not propagate to this entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Xml.Serialization;

namespace ElleRia.Utils {
    
    /// <summary>
    /// The element name comes from the owner: HistoryFile.History writes each instance as
    /// &lt;Release&gt;, and this type carries no root name of its own.
    /// </summary>
    public class HistoryFileEntry : INotifyPropertyChanging, INotifyPropertyChanged {
        
        private PropertyChangingEventHandler propertyChanging;
        
        private PropertyChangedEventHandler propertyChanged;
        
        /// <summary>
        /// Version and id are written as XML attributes, and their setters compare string contents.
        /// </summary>
        private string version;
        
        private List<HistoryFileEntryItem> newFeatures;
        
        private List<HistoryFileEntryItem> fixedIssues;
        
        private List<HistoryFileEntryItem> knownIssues;
        
        private string notes;
        
        private List<HistoryFileLink> links;
        
        private string id;
        
        /// <summary>
        /// If CompareExchange returns something other than the value read, another thread changed
        /// the field first; the loop retries from that newer delegate until its own swap succeeds.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging {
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
            // Delegate.Remove drops the last matching occurrence; the field returns to null once
            // the last handler is removed.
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
        /// The local copy keeps a concurrent remove from nulling the delegate between the check and
        /// the call.
        /// </summary>
        protected virtual void OnPropertyChanging(string property) {
            PropertyChangingEventHandler handler = this.propertyChanging;
            if ((handler == null)) {
                return;
            }
            handler(this, new PropertyChangingEventArgs(property));
        }
        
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
        /// Raised only after the new value is stored, and never when the setter found the value
        /// unchanged.
        /// </summary>
        protected virtual void OnPropertyChanged(string property) {
            PropertyChangedEventHandler handler = this.propertyChanged;
            if ((handler == null)) {
                return;
            }
            handler(this, new PropertyChangedEventArgs(property));
        }
        
        /// <summary>
        /// Example: an entry holding Version "1.0" that is assigned "1.0" raises nothing; assigning
        /// "1.1" raises PropertyChanging("Version"), stores, then raises
        /// PropertyChanged("Version").
        /// </summary>
        [XmlAttribute("Version")]
        public string Version {
            get {
                return this.version;
            }
            set {
                if ((value != this.version)) {
                    this.OnPropertyChanging("Version");
                    this.version = value;
                    this.OnPropertyChanged("Version");
                }
            }
        }
        
        /// <summary>
        /// Written as &lt;NewFeatures&gt; wrapping one &lt;NewFeature&gt; per item; FixedIssues and
        /// KnownIssues below use the same wrapped shape with their own element names.
        /// </summary>
        [XmlArray("NewFeatures")]
        [XmlArrayItem("NewFeature")]
        public List<HistoryFileEntryItem> NewFeatures {
            get {
                return this.newFeatures;
            }
            set {
                if ((value != this.newFeatures)) {
                    this.OnPropertyChanging("NewFeatures");
                    this.newFeatures = value;
                    this.OnPropertyChanged("NewFeatures");
                }
            }
        }
        
        [XmlArray("FixedIssues")]
        [XmlArrayItem("FixedIssue")]
        public List<HistoryFileEntryItem> FixedIssues {
            get {
                return this.fixedIssues;
            }
            set {
                if ((value != this.fixedIssues)) {
                    this.OnPropertyChanging("FixedIssues");
                    this.fixedIssues = value;
                    this.OnPropertyChanged("FixedIssues");
                }
            }
        }
        
        [XmlArray("KnownIssues")]
        [XmlArrayItem("KnownIssue")]
        public List<HistoryFileEntryItem> KnownIssues {
            get {
                return this.knownIssues;
            }
            set {
                if ((value != this.knownIssues)) {
                    this.OnPropertyChanging("KnownIssues");
                    this.knownIssues = value;
                    this.OnPropertyChanged("KnownIssues");
                }
            }
        }
        
        /// <summary>
        /// A single &lt;Notes&gt; element of plain text, unlike HistoryFileEntryItem.Notes, which
        /// is a list of repeated &lt;Note&gt; elements.
        /// </summary>
        [XmlElement("Notes")]
        public string Notes {
            get {
                return this.notes;
            }
            set {
                if ((value != this.notes)) {
                    this.OnPropertyChanging("Notes");
                    this.notes = value;
                    this.OnPropertyChanged("Notes");
                }
            }
        }
        
        /// <summary>
        /// Each &lt;Link&gt; is read into a HistoryFileLink; that type's HistoryEntry list is
        /// ignored by the serializer, so links never point back to entries through the XML.
        /// </summary>
        [XmlArray("Links")]
        [XmlArrayItem("Link")]
        public List<HistoryFileLink> Links {
            get {
                return this.links;
            }
            set {
                if ((value != this.links)) {
                    this.OnPropertyChanging("Links");
                    this.links = value;
                    this.OnPropertyChanged("Links");
                }
            }
        }
        
        /// <summary>
        /// Nothing here checks that the ID is unique or non-empty; any string is accepted and
        /// stored as is.
        /// </summary>
        [XmlAttribute("ID")]
        public string ID {
            get {
                return this.id;
            }
            set {
                if ((value != this.id)) {
                    this.OnPropertyChanging("ID");
                    this.id = value;
                    this.OnPropertyChanged("ID");
                }
            }
        }
    }
}
