/*
 * Holds a process name and PID for a section's process occurrence list. It raises changing and
 * changed notifications around each real change of either value.
 */
using System.ComponentModel;
namespace BelbeVia.UI.ViewModel
{
    public class ProcessOccurenceItem : INotifyPropertyChanging, INotifyPropertyChanged
    {
        string processName;
        long? processPid;

        public string ProcessName
        {
            get { return processName; }
            set
            {
                // Assigning an equal value raises no events. Otherwise PropertyChanging fires
                // before the field is written and PropertyChanged after, so listeners can see both
                // the old and the new value.
                if (value != processName)
                {
                    OnPropertyChanging("ProcessName");
                    processName = value;
                    OnPropertyChanged("ProcessName");
                }
            }
        }

        /// <summary>
        /// Null when the Pid column held no value boxed as long.
        /// </summary>
        public long? ProcessPid
        {
            get { return processPid; }
            set
            {
                if (value != processPid)
                {
                    OnPropertyChanging("ProcessPid");
                    processPid = value;
                    OnPropertyChanged("ProcessPid");
                }
            }
        }

        #region INotifyPropertyChanging members
        public event PropertyChangingEventHandler PropertyChanging;
        protected virtual void OnPropertyChanging(string property)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the check and the call cannot cause a NullReferenceException.
            var handler = PropertyChanging;
            if (handler != null)
            {
                handler(this, new PropertyChangingEventArgs(property));
            }
        }
        #endregion

        #region INotifyPropertyChanged members
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string property)
        {
            // Same local copy as in OnPropertyChanging, for the changed event.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(property));
            }
        }
        #endregion
    } // class ProcessOccurenceItem
} // namespace
