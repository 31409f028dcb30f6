/*
 * Describes one link attached to a release: link type, name, location and version, all written as
 * XML attributes on a <Link> element. It also holds a HistoryEntry list that the serializer skips,
 * so that list exists only in memory and stays null after a document is read until code assigns
 * it. Setters and events follow the same pattern as the other history types: an equality check,
 * then PropertyChanging, the store and PropertyChanged, with handler delegates updated by
 * compare-and-swap loops.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Xml.Serialization;

namespace ElleRia.Utils {
    
    /// <summary>
    /// The element name &lt;Link&gt; comes from the XmlArrayItem on HistoryFileEntry.Links, not
    /// from this type.
    /// </summary>
    public class HistoryFileLink : INotifyPropertyChanging, INotifyPropertyChanged {
        
        private PropertyChangingEventHandler propertyChanging;
        
        private PropertyChangedEventHandler propertyChanged;
        
        /// <summary>
        /// The four string attributes are compared by content in their setters; an equal value
        /// raises no events.
        /// </summary>
        private string linkType;
        
        private string name;
        
        private string location;
        
        private string version;
        
        /// <summary>
        /// Not serialized, so it is never filled from XML and is lost when a document is written
        /// and read back.
        /// </summary>
        private List<HistoryFileEntry> historyEntry;
        
        /// <summary>
        /// CompareExchange stores the combined delegate only if the field still holds the one read;
        /// otherwise the loop retries with the value another thread stored, so concurrent adds are
        /// not lost.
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
            // Same loop with Delegate.Remove; removing a handler that is not attached changes
            // nothing, and removing the last one resets the field to null.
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
        /// The handler is read once into a local, so a concurrent remove cannot null it between the
        /// check and the call.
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
        /// Raised after the store, so handlers that read the property see the new value.
        /// </summary>
        protected virtual void OnPropertyChanged(string property) {
            PropertyChangedEventHandler handler = this.propertyChanged;
            if ((handler == null)) {
                return;
            }
            handler(this, new PropertyChangedEventArgs(property));
        }
        
        /// <summary>
        /// Example: changing LinkType from "wiki" to "repo" raises PropertyChanging("LinkType")
        /// while the old value is still readable, then PropertyChanged after the store; setting
        /// "repo" again raises nothing.
        /// </summary>
        [XmlAttribute("LinkType")]
        public string LinkType {
            get {
                return this.linkType;
            }
            set {
                if ((value != this.linkType)) {
                    this.OnPropertyChanging("LinkType");
                    this.linkType = value;
                    this.OnPropertyChanged("LinkType");
                }
            }
        }
        
        [XmlAttribute("Name")]
        public string Name {
            get {
                return this.name;
            }
            set {
                if ((value != this.name)) {
                    this.OnPropertyChanging("Name");
                    this.name = value;
                    this.OnPropertyChanged("Name");
                }
            }
        }
        
        /// <summary>
        /// Location is stored as a plain string; the code does not check or resolve it as an
        /// address.
        /// </summary>
        [XmlAttribute("Location")]
        public string Location {
            get {
                return this.location;
            }
            set {
                if ((value != this.location)) {
                    this.OnPropertyChanging("Location");
                    this.location = value;
                    this.OnPropertyChanged("Location");
                }
            }
        }
        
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
        /// Compared by reference, so items added to the current list raise no event, while
        /// assigning a different list raises both events even when its contents match.
        /// </summary>
        [XmlIgnore()]
        public List<HistoryFileEntry> HistoryEntry {
            get {
                return this.historyEntry;
            }
            set {
                if ((value != this.historyEntry)) {
                    this.OnPropertyChanging("HistoryEntry");
                    this.historyEntry = value;
                    this.OnPropertyChanged("HistoryEntry");
                }
            }
        }
    }
}
