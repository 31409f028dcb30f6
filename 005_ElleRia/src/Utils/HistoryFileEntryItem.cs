using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Xml.Serialization;

namespace ElleRia.Utils {
    
    /// <summary>
    /// One feature, fixed issue or known issue. The same type serves every item list, and EntryType
    /// is free text that nothing here validates.
    /// </summary>
    public class HistoryFileEntryItem : INotifyPropertyChanging, INotifyPropertyChanged {
        
        private PropertyChangingEventHandler propertyChanging;
        
        private PropertyChangedEventHandler propertyChanged;
        
        private string description;
        
        private List<string> notes;
        
        private string id;
        
        private string entryType;
        
        /// <summary>
        /// This is the same retry loop as the other history types. The combined delegate is stored
        /// only if the field still holds the snapshot, otherwise the loop tries again.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging {
            add {
                PropertyChangingEventHandler handler;
                handler = this.propertyChanging;
                PropertyChangingEventHandler handler2;
                do  {
                    handler2 = handler;
                    PropertyChangingEventHandler handler3 = ((PropertyChangingEventHandler)(Delegate.Combine(handler2, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this.propertyChanging, handler3, handler2);
                }
                    while ((object.ReferenceEquals(handler, handler2) != true));
            }
            remove {
                PropertyChangingEventHandler handler;
                handler = this.propertyChanging;
                PropertyChangingEventHandler handler2;
                do  {
                    handler2 = handler;
                    PropertyChangingEventHandler handler3 = ((PropertyChangingEventHandler)(Delegate.Remove(handler2, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this.propertyChanging, handler3, handler2);
                }
                    while ((object.ReferenceEquals(handler, handler2) != true));
            }
        }
        
        /// <summary>
        /// The local copy guards against an unsubscribe on another thread landing between the null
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
                PropertyChangedEventHandler handler;
                handler = this.propertyChanged;
                PropertyChangedEventHandler handler2;
                do  {
                    handler2 = handler;
                    PropertyChangedEventHandler handler3 = ((PropertyChangedEventHandler)(Delegate.Combine(handler2, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this.propertyChanged, handler3, handler2);
                }
                    while ((object.ReferenceEquals(handler, handler2) != true));
            }
            remove {
                PropertyChangedEventHandler handler;
                handler = this.propertyChanged;
                PropertyChangedEventHandler handler2;
                do  {
                    handler2 = handler;
                    PropertyChangedEventHandler handler3 = ((PropertyChangedEventHandler)(Delegate.Remove(handler2, value)));
                    handler = System.Threading.Interlocked.CompareExchange(ref this.propertyChanged, handler3, handler2);
                }
                    while ((object.ReferenceEquals(handler, handler2) != true));
            }
        }
        
        protected virtual void OnPropertyChanged(string property) {
            PropertyChangedEventHandler handler = this.propertyChanged;
            if ((handler == null)) {
                return;
            }
            handler(this, new PropertyChangedEventArgs(property));
        }
        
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
        /// XmlElement on a list writes each note as a bare Note element directly inside the item,
        /// with no wrapper. A null or empty list writes no Note elements.
        /// </summary>
        [XmlElement("Note")]
        public List<string> Notes {
            get {
                return this.notes;
            }
            set {
                // Comparison is by reference. Assigning a different list always notifies, while
                // adding to the current one never does.
                if ((value != this.notes)) {
                    this.OnPropertyChanging("Notes");
                    this.notes = value;
                    this.OnPropertyChanged("Notes");
                }
            }
        }
        
        /// <summary>
        /// ID and EntryType are attributes, and duplicate IDs are not rejected here.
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
