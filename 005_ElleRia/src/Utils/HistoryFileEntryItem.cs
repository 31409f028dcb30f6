/*
 * Describes a single item of a release or feature list: a description element, repeated note
 * elements, and ID and EntryType attributes. The same type serves the Features and PlannedFeatures
 * lists of HistoryFile and the NewFeatures, FixedIssues and KnownIssues lists of HistoryFileEntry,
 * and each owning list chooses the element name. Setters follow the shared pattern of an equality
 * check, then PropertyChanging, the store and PropertyChanged, with handlers kept in delegate
 * fields that are updated by compare-and-swap loops.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Xml.Serialization;

namespace ElleRia.Utils {
    
    /// <summary>
    /// Depending on the owning list, one instance appears in the XML as &lt;Feature&gt;,
    /// &lt;PlannedFeature&gt;, &lt;NewFeature&gt;, &lt;FixedIssue&gt; or &lt;KnownIssue&gt;.
    /// </summary>
    public class HistoryFileEntryItem : INotifyPropertyChanging, INotifyPropertyChanged {
        
        private PropertyChangingEventHandler propertyChanging;
        
        private PropertyChangedEventHandler propertyChanged;
        
        private string description;
        
        private List<string> notes;
        
        private string id;
        
        private string entryType;
        
        /// <summary>
        /// The lock-free loop keeps retrying until CompareExchange finds the field still equal to
        /// the delegate it combined from, so two threads adding at once both end up attached.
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
            // Delegate.Remove leaves the list unchanged when the handler is absent; once the last
            // handler is removed the field is null again.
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
        /// Reading the field once into a local keeps a concurrent remove from causing a null call.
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
        /// Runs after the store, so handlers observe the new value; an unchanged value raises
        /// neither event.
        /// </summary>
        protected virtual void OnPropertyChanged(string property) {
            PropertyChangedEventHandler handler = this.propertyChanged;
            if ((handler == null)) {
                return;
            }
            handler(this, new PropertyChangedEventArgs(property));
        }
        
        /// <summary>
        /// Compared by string content, so assigning an equal description from another string
        /// instance raises no events.
        /// </summary>
        [XmlElement("Description")]
        public string Description {
            get {
                return this.description;
            }
            set {
                if ((value != this.description)) {
                    this.OnPropertyChanging("Description");
                    this.description = value;
                    this.OnPropertyChanged("Description");
                }
            }
        }
        
        /// <summary>
        /// XmlElement on a List&lt;string&gt; writes each note as its own &lt;Note&gt; element
        /// directly inside the item, without a wrapper. Adding to the existing list raises no
        /// event, because only a different list reference passes the != check.
        /// </summary>
        [XmlElement("Note")]
        public List<string> Notes {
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
        /// ID is written as an attribute; the code accepts any string, including null, without
        /// validation.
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
        
        /// <summary>
        /// EntryType is stored as free text; no value is checked against a fixed set here.
        /// </summary>
        [XmlAttribute("EntryType")]
        public string EntryType {
            get {
                return this.entryType;
            }
            set {
                if ((value != this.entryType)) {
                    this.OnPropertyChanging("EntryType");
                    this.entryType = value;
                    this.OnPropertyChanged("EntryType");
                }
            }
        }
    }
}
