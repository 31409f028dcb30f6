/*
 * Tracks the progress of one long-running task: its title and description, a state, counts of
 * completed and total items, start and completion times, a verbosity flag and any exception
 * raised. Each setter returns early on an unchanged value; otherwise it raises PropertyChanging,
 * stores the field and raises PropertyChanged. Assigning a non-null Exception also writes it to
 * the class logger at Debug level, from inside OnPropertyChanged before subscribers are told. The
 * setters do not tie CompletedCount to TotalCount or the times to State, so callers keep those
 * consistent.
 */
using System;
using System.ComponentModel;
using log4net.Core;
using System.Reflection;

namespace BelbeVia {
    public class ProgressData : INotifyPropertyChanged, INotifyPropertyChanging {
        private string title;
        private string description;
        private ProgressState state;
        private Exception exception;
        private long totalCount;
        private long completedCount;
        private DateTime? startTime;
        private DateTime? completionTime;
        private bool requiresVerbosity;

        /// <summary>
        /// One logger shared by all instances, named after the declaring type found through
        /// reflection.
        /// </summary>
        private static log4net.ILog log =
            log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // Title
        public string Title {
            get { return title; }
            set {
                if (value == title) return;
                OnPropertyChanging("Title");
                title = value;
                OnPropertyChanged("Title");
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

        // State
        public ProgressState State {
            get { return state; }
            set {
                if (value == state) return;
                OnPropertyChanging("State");
                state = value;
                OnPropertyChanged("State");
            }
        }

        // Exception
        public Exception Exception {
            get { return exception; }
            set {
                // Comparison is by reference, so assigning the same exception object again neither
                // logs nor notifies, while a different object with the same message does both.
                if (value == exception) return;
                OnPropertyChanging("Exception");
                exception = value;
                OnPropertyChanged("Exception");
            }
        }

        // Total Count
        public long TotalCount {
            get { return totalCount; }
            set {
                // Counts are long and accept any value, including negatives or a completed count
                // above the total.
                if (value == totalCount) return;
                OnPropertyChanging("TotalCount");
                totalCount = value;
                OnPropertyChanged("TotalCount");
            }
        }

        // Completed Count
        public long CompletedCount {
            get { return completedCount; }
            set {
                if (value == completedCount) return;
                OnPropertyChanging("CompletedCount");
                completedCount = value;
                OnPropertyChanged("CompletedCount");
            }
        }

        // Start time
        public DateTime? StartTime {
            get { return startTime; }
            set {
                if (value == startTime) return;
                OnPropertyChanging("StartTime");
                startTime = value;
                OnPropertyChanged("StartTime");
            }
        }

        // Completion Time
        public DateTime? CompletionTime {
            get { return completionTime; }
            set {
                if (value == completionTime) return;
                OnPropertyChanging("CompletionTime");
                completionTime = value;
                OnPropertyChanged("CompletionTime");
            }
        }

        // Requires Verbosity
        public bool RequiresVerbosity {
            get { return requiresVerbosity; }
            set {
                if (value == requiresVerbosity) return;
                OnPropertyChanging("RequiresVerbosity");
                requiresVerbosity = value;
                OnPropertyChanged("RequiresVerbosity");
            }
        }

        public override string ToString() {
            // CompletedCount and TotalCount fill the bracket ahead of the title: 3 completed of 10
            // with Title "Scan" and Description "files" gives "[3/10] Scan (files)".
            return String.Format("[{2}/{3}] {0} ({1})", Title, Description, CompletedCount, TotalCount);
        }

        // PropertyChanging Event
        public event PropertyChangingEventHandler PropertyChanging;

        protected virtual void OnPropertyChanging(string property) {
            PropertyChangingEventHandler ev = PropertyChanging;
            if (ev == null)
                return;
            ev(this, new PropertyChangingEventArgs(property));
        }

        // PropertyChanged Event

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string property) {
            string p = property;
            // The logging hook runs before PropertyChanged is raised, so the entry is written even
            // when nobody is subscribed.
            if (p != null)
                if (p == "Exception") {
                    OnExceptionChanged();
                }
            PropertyChangedEventHandler ev = PropertyChanged;
            if (ev == null)
                return;
            ev(this, new PropertyChangedEventArgs(property));
        }

        private void OnExceptionChanged() {
            // Clearing Exception to null still changes the property and notifies listeners, but
            // writes nothing to the log.
            if (Exception != null) {
                log.Debug(Exception);
            }
        }
    }
}
