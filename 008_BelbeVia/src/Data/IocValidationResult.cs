/*
 * Collects the outcome of validating one indicator file: where it came from, the engine,
 * descriptive text, author and creation time, plus a list of issue messages and the indicator
 * terms found. Every setter skips an assignment equal to the current value; otherwise it raises
 * PropertyChanging, stores the value and raises PropertyChanged. Both lists start empty rather
 * than null, so callers can add to them right away.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel;

namespace BelbeVia.Data {
    public class IocValidationResult : INotifyPropertyChanging, INotifyPropertyChanged {
        private string location;

        private string engine;
        private string description;
        private string shortDescription;
        private string author;
        /// <summary>
        /// Nullable so a result can leave the creation time unset; the setter's == treats two nulls
        /// as equal and a null against a date as different.
        /// </summary>
        private DateTime? created;
        /// <summary>
        /// Starts as an empty list; the Issues setter accepts null, after which callers must check
        /// before adding.
        /// </summary>
        private List<string> issues = new List<string>();
        private List<IndicatorTerm> indicatorTerms = new List<IndicatorTerm>();
        // Location
        public string Location {
            get { return location; }
            set {
                if (value == location) return;
                OnPropertyChanging("Location");
                location = value;
                OnPropertyChanged("Location");
            }
        }

        // Engine
        public string Engine {
            get { return engine; }
            set {
                if (value == engine) return;
                OnPropertyChanging("Engine");
                engine = value;
                OnPropertyChanged("Engine");
            }
        }

        // Description
        public string Description {
            get { return description; }
            set {
                if (value == description) return;
                OnPropertyChanging("Description");
                description = value;
                OnPropertyChanged("Description");
            }
        }

        // ShortDescription
        public string ShortDescription {
            get { return shortDescription; }
            set {
                if (value == shortDescription) return;
                OnPropertyChanging("ShortDescription");
                shortDescription = value;
                OnPropertyChanged("ShortDescription");
            }
        }

        // Author
        public string Author {
            get { return author; }
            set {
                if (value == author) return;
                OnPropertyChanging("Author");
                author = value;
                OnPropertyChanged("Author");
            }
        }

        // Created
        public DateTime? Created {
            get { return created; }
            set {
                if (value == created) return;
                OnPropertyChanging("Created");
                created = value;
                OnPropertyChanged("Created");
            }
        }

        public List<string> Issues {
            get { return issues; }
            set {
                // List == compares references, so adding or removing items in the current list
                // raises no event. Only assigning a different list instance does, even one that
                // holds the same items.
                if (value == issues) return;
                OnPropertyChanging("Issues");
                issues = value;
                OnPropertyChanged("Issues");
            }
        }

        public List<IndicatorTerm> IndicatorTerms {
            get { return indicatorTerms; }
            set {
                if (value == indicatorTerms) return;
                OnPropertyChanging("IndicatorTerms");
                indicatorTerms = value;
                OnPropertyChanged("IndicatorTerms");
            }
        }
        #region INotifyPropertyChanging Members

        public event PropertyChangingEventHandler PropertyChanging;

        protected virtual void OnPropertyChanging(string property) {
            // The local copy stops a handler that unsubscribes on another thread between the check
            // and the call from turning into a null invocation.
            PropertyChangingEventHandler ev = PropertyChanging;
            if (ev == null)
                return;
            ev(this, new PropertyChangingEventArgs(property));
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string property) {
            // Raised after the field is stored, so handlers reading the property see the new
            // value.
            PropertyChangedEventHandler ev = PropertyChanged;
            if (ev == null)
                return;
            ev(this, new PropertyChangedEventArgs(property));
        }

        #endregion
    }
}
