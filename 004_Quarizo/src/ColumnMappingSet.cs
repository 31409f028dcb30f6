/*
 * Holds a named, bindable set of column mappings together with select and where clause text and a
 * last-modified time. Each property setter stores the value and then raises PropertyChanged with
 * that property's name, so bound views refresh after every assignment, even one that repeats the
 * current value. Equality looks only at the title and the mapping list, and hashing only at the
 * title; LastModified and both clauses play no part in either.
 */
namespace Quarizo {
    
    
    public class ColumnMappingSet : System.ComponentModel.INotifyPropertyChanged {
        
        public virtual string Title {
            get {
                return this._Title;
            }
            set {
                this._Title = value;
                this.RaisePropertyChanged("Title");
            }
        }
        
        public virtual System.Nullable<System.DateTime> LastModified {
            get {
                return this._LastModified;
            }
            set {
                this._LastModified = value;
                this.RaisePropertyChanged("LastModified");
            }
        }

        /// <summary>
        /// New sets are stamped with the current UTC time through the setter, but no handler can be
        /// attached yet, so no one sees that change event.
        /// </summary>
        public ColumnMappingSet()
        {
            LastModified = System.DateTime.UtcNow;
        }
        
        public virtual System.Collections.Generic.List<ColumnMapping> Mappings {
            get {
                return this._Mappings;
            }
            set {
                this._Mappings = value;
                this.RaisePropertyChanged("Mappings");
            }
        }
        
        public virtual string SelectClause {
            get {
                return this._SelectClause;
            }
            set {
                this._SelectClause = value;
                this.RaisePropertyChanged("SelectClause");
            }
        }
        
        public virtual string WhereClause {
            get {
                return this._WhereClause;
            }
            set {
                this._WhereClause = value;
                this.RaisePropertyChanged("WhereClause");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local first so that a subscriber removed on another thread
        /// between the null check and the call cannot turn it into a null invocation.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Uses only the title, with 0 for a null title; this agrees with Equals, because equal
        /// sets always have equal titles.
        /// </summary>
        public override int GetHashCode()
        {
            if (Title == null) { return 0; }
            return Title.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            ColumnMappingSet other = obj as ColumnMappingSet;
            if (other == null) { return false; }

            return
                Title == other.Title &&
                CollectionUtils.CollectionsEqual(Mappings, other.Mappings);
        }

        private string _Title;
        
        private System.Nullable<System.DateTime> _LastModified;
        
        private System.Collections.Generic.List<ColumnMapping> _Mappings;
        
        private string _SelectClause;
        
        private string _WhereClause;
        
    }
}
