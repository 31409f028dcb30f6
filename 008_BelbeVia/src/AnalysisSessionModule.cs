/*
 * Holds the settings of one analysis module in a session and reports each property write through
 * PropertyChanging before the field is stored and PropertyChanged after. Only ModuleGenerator
 * skips unchanged values; the other setters raise both events on every assignment, even when the
 * new value equals the old one. Setting ModuleGenerator also copies it into ModuleName from inside
 * the changed hook. Listeners therefore see ModuleName's Changing and Changed events before
 * ModuleGenerator's Changed event.
 */
using System.ComponentModel;

namespace BelbeVia {
    public class AnalysisSessionModule : INotifyPropertyChanging, INotifyPropertyChanged {
        private string moduleGenerator;
        private string moduleName;
        private AnalysisModuleParams moduleParams;
        private bool hasIssue;
        private AuditIssues issues;
        // ModuleGenerator
        public string ModuleGenerator {
            get { return moduleGenerator; }
            set {
                if (moduleGenerator != value) {
                    OnPropertyChanging("ModuleGenerator");
                    moduleGenerator = value;
                    OnPropertyChanged("ModuleGenerator");
                }
            }
        }

        // ModuleName
        public string ModuleName {
            get { return moduleName; }
            set {
                OnPropertyChanging("ModuleName");
                moduleName = value;
                OnPropertyChanged("ModuleName");
            }
        }

        // ModuleParams
        public AnalysisModuleParams ModuleParams {
            get { return moduleParams; }
            set {
                OnPropertyChanging("ModuleParams");
                moduleParams = value;
                OnPropertyChanged("ModuleParams");
            }
        }

        // HasIssue
        public bool HasIssue {
            get { return hasIssue; }
            set {
                OnPropertyChanging("HasIssue");
                hasIssue = value;
                OnPropertyChanged("HasIssue");
            }
        }

        // Issues
        public AuditIssues Issues {
            get { return issues; }
            set {
                OnPropertyChanging("Issues");
                issues = value;
                OnPropertyChanged("Issues");
            }
        }

        /// <summary>
        /// Runs from OnPropertyChanged only after ModuleGenerator has changed. ModuleName is never
        /// copied back, so assigning ModuleName later leaves the two values different.
        /// </summary>
        private void OnModuleGeneratorChanged() {
            ModuleName = ModuleGenerator;
        }

        // PropertyChanging Event

        public event PropertyChangingEventHandler PropertyChanging;

        protected virtual void OnPropertyChanging(string property) {
            // Copying the delegate to a local means an unsubscribe on another thread between the
            // null check and the call cannot leave a null to invoke.
            PropertyChangingEventHandler ev = PropertyChanging;
            if (ev == null)
                return;
            ev(this, new PropertyChangingEventArgs(property));
        }

        // PropertyChanged Event

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string property) {
            string p = property;
            if (p != null)
                if (p == "ModuleGenerator") {
                    OnModuleGeneratorChanged();
                }
            PropertyChangedEventHandler ev = PropertyChanged;
            if (ev == null)
                return;
            ev(this, new PropertyChangedEventArgs(property));
        }
    }
}
