/*
 * Describes one indicator term as a term string, its context and a validation type, with change
 * notifications on each setter and equality by value. Setters return early when the new value
 * equals the old one, so neither event fires for an assignment that changes nothing. Equals and
 * GetHashCode use the same three fields, so terms with equal fields match both in lists and in
 * hash-based collections.
 */
using System.ComponentModel;
using System.Xml;
using System.Xml.XPath;

namespace BelbeVia.Data {
    public class IndicatorTerm : INotifyPropertyChanging, INotifyPropertyChanged {
        private string term;
        private string context;
        private IndicatorTermValidationType validationType;

        // Term
        public string Term {
            get { return term; }
            set {
                if (value == term) return;
                OnPropertyChanging("Term");
                term = value;
                OnPropertyChanged("Term");
            }
        }

        // Context
        public string Context {
            get { return context; }
            set {
                if (value == context) return;
                OnPropertyChanging("Context");
                context = value;
                OnPropertyChanged("Context");
            }
        }

        // ValidationType
        public IndicatorTermValidationType ValidationType {
            get { return validationType; }
            set {
                if (value == validationType) return;
                OnPropertyChanging("ValidationType");
                validationType = value;
                OnPropertyChanged("ValidationType");
            }
        }

        // Equals override
        public override bool Equals(object obj) {
            IndicatorTerm other = obj as IndicatorTerm;
            if (other == null)
                return false;

            // Strings compare by value, and two null Terms or two null Contexts count as equal.
            // Because the fields are settable, a term edited while it is held in a hash set or
            // used as a dictionary key no longer matches its stored hash.
            return Term == other.Term &&
                   Context == other.Context &&
                   ValidationType == other.ValidationType;
        }

        public override int GetHashCode() {
            // unchecked lets the multiply-and-add wrap on overflow instead of throwing. With Term
            // and Context both null the steps give 17*31=527, then 527*31=16337, then
            // 16337*31=506447, to which the ValidationType hash is added.
            unchecked {
                int hash = 17;
                hash = hash * 31 + (Term == null ? 0 : Term.GetHashCode());
                hash = hash * 31 + (Context == null ? 0 : Context.GetHashCode());
                hash = hash * 31 + ValidationType.GetHashCode();
                return hash;
            }
        }

        public override string ToString() {
            // Term "x" with Context "y" gives "x   (context: y)"; a null Context leaves the text
            // after the colon empty.
            return string.Format("{0}   (context: {1})", Term, Context);
        }

        #region INotifyPropertyChanging Members

        public event PropertyChangingEventHandler PropertyChanging;

        protected virtual void OnPropertyChanging(string property) {
            PropertyChangingEventHandler ev = PropertyChanging;
            if (ev == null)
                return;
            ev(this, new PropertyChangingEventArgs(property));
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string property) {
            PropertyChangedEventHandler ev = PropertyChanged;
            if (ev == null)
                return;
            ev(this, new PropertyChangedEventArgs(property));
        }

        #endregion
    }
}
