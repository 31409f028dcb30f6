using System;
using System.ComponentModel;

namespace BelbeVia
{
    /// <summary>
    /// This object represents an Acquisition Entry and contains properties specific to the acquisition.
    /// </summary>
    public class AcquisitionEntry : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// Null until the entry is first saved; CreateAcquisitionEntry then assigns it.
        /// </summary>
        private long? id;
        /// <summary>
        /// Unique entry identifier in the database.
        /// This may be null if the entry has not been saved to the database yet.
        /// </summary>
        public long? ID
        {
            get
            {
                return id;
            }
            set
            {
                if (value != id)
                {
                    OnPropertyChanging("ID");
                    id = value;
                    OnPropertyChanged("ID");
                }
            }
        }

        /// <summary>
        /// The message is the part stored in the history database; ActualException is kept only in
        /// memory.
        /// </summary>
        private string exception;
        /// <summary>
        /// When an exception is caught during acquisition, this represents the readable portion of the exception.
        /// </summary>
        public string Exception
        {
            get
            {
                return exception;
            }
            set
            {
                if (value != exception)
                {
                    OnPropertyChanging("Exception");
                    exception = value;
                    OnPropertyChanged("Exception");
                }
            }
        }

        private Exception actualException;
        /// <summary>
        /// When an exception is caught during acquisition, this represents the actual exception object.
        /// This may be null if there was no exception.
        /// </summary>
        public Exception ActualException
        {
            get
            {
                return actualException;
            }
            set
            {
                if (value != actualException)
                {
                    OnPropertyChanging("ActualException");
                    actualException = value;
                    OnPropertyChanged("ActualException");
                }
            }
        }

        private DateTime? acquireDate;
        /// <summary>
        /// When the acquisition was made (local time).
        /// This will be null until the acquisition time has been filled in.
        /// </summary>
        public DateTime? AcquireDate
        {
            get
            {
                return acquireDate;
            }
            set
            {
                if (value != acquireDate)
                {
                    OnPropertyChanging("AcquireDate");
                    acquireDate = value;
                    OnPropertyChanged("AcquireDate");
                }
            }
        }

        private string name;
        /// <summary>
        /// The name of the entry; this is the same as the AcquireValue in most cases.  In some cases, it may be different.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (value != name)
                {
                    OnPropertyChanging("Name");
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }
        /// <summary>
        /// For a driver this is the driver name. For a process it is the PID as text and must parse
        /// as a 64-bit integer.
        /// </summary>
        private string acuireValue;
        /// <summary>
        /// The value used to create the acquisition request; for example, pid 9876.
        /// </summary>
        public string AcquireValue
        {
            get
            {
                return acuireValue;
            }
            set
            {
                if (value != acuireValue)
                {
                    OnPropertyChanging("AcquireValue");
                    acuireValue = value;
                    OnPropertyChanged("AcquireValue");
                }
            }
        }

        private AcquisitionType type;
        /// <summary>
        /// Acquisition Type, e.g. Process or Driver
        /// </summary>
        public AcquisitionType Type
        {
            get
            {
                return type;
            }
            set
            {
                if (value != type)
                {
                    OnPropertyChanging("Type");
                    type = value;
                    OnPropertyChanged("Type");
                }
            }
        }

        /// <summary>
        /// A change re-runs the validity check, because a missing output counts as invalid only
        /// once the state is Completed.
        /// </summary>
        private ProgressState state;
        /// <summary>
        /// Current progress state of the acquisition; for example Running, Cancelled, Completed, Failed
        /// </summary>
        public ProgressState State
        {
            get
            {
                return state;
            }
            set
            {
                if (value != state)
                {
                    OnPropertyChanging("State");
                    state = value;
                    OnPropertyChanged("State");
                }
            }
        }

        /// <summary>
        /// This method is called when the State has changed to handle any extrapolation logic.
        /// </summary>
        protected virtual void OnStateChanged()
        {
            this.CheckIfOutputDirectoryIsValid();
        }

        private string outputDirectory;
        /// <summary>
        /// The directory containing results; for example, the directory with memdump and the memory.img
        /// </summary>
        public string OutputDirectory
        {
            get
            {
                // Every read re-checks the file system and may raise PropertyChanged for
                // IsOutputDirectoryValid.
                this.CheckIfOutputDirectoryIsValid();
                return outputDirectory;
            }
            set
            {
                if (value != outputDirectory)
                {
                    OnPropertyChanging("OutputDirectory");
                    outputDirectory = value;

                    OnPropertyChanged("OutputDirectory");
                }
            }
        }

        /// <summary>
        /// Valid when the path is an existing directory, an existing file whose extension is
        /// exactly ".zip", or the state is not Completed. Example: Completed with a null path →
        /// false. File.Exists returns false for null or empty input, so no exception is raised.
        /// </summary>
        public void CheckIfOutputDirectoryIsValid()
        {
            // if there is no output directory and the acquisition was not completed, then it's expected not to exist.
            if (String.IsNullOrEmpty(outputDirectory) || (!System.IO.Directory.Exists(outputDirectory)))
            {
                // The comparison is case-sensitive, so a ".ZIP" file does not count.
                if (System.IO.File.Exists(outputDirectory) && new System.IO.FileInfo(outputDirectory).Extension == ".zip")
                {
                    this.IsOutputDirectoryValid = true;
                }
                else if (this.State != ProgressState.Completed)
                {
                    this.IsOutputDirectoryValid = true;
                }
                else
                {
                    // if the directory isn't valid, tag a flag for the UI to show an error dialog with this info and try to find it again
                    this.IsOutputDirectoryValid = false;
                }
            }
            else
            {
                this.IsOutputDirectoryValid = true;
            }
        }

        /// <summary>
        /// This method is called when the output directory has changed to handle rebinding to the target.
        /// </summary>
        protected virtual void OnOutputDirectoryChanged()
        {
            this.CheckIfOutputDirectoryIsValid();
        }

        /// <summary>
        /// Starts true so a new entry is not flagged before any check has run.
        /// </summary>
        private bool isOutputDirectoryValid = true;
        /// <summary>
        /// Flag that indicates if the OutputDirectory exists and is valid.
        /// </summary>
        public bool IsOutputDirectoryValid
        {
            get
            {
                return isOutputDirectoryValid;
            }
            set
            {
                if (value != isOutputDirectoryValid)
                {
                    OnPropertyChanging("IsOutputDirectoryValid");
                    isOutputDirectoryValid = value;
                    OnPropertyChanged("IsOutputDirectoryValid");
                }
            }
        }

        /// <summary>
        /// This event is raised when any property on this object is about to change.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;
        /// <summary>
        /// This method handles raising the PropertyChanging event.
        /// </summary>
        /// <param name="property">The name of the property</param>
        protected virtual void OnPropertyChanging(string property)
        {
            if (PropertyChanging != null)
                PropertyChanging(this, new PropertyChangingEventArgs(property));
        }

        /// <summary>
        /// This event is raised when any property on this object has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// This method handles raising the property changed event.
        /// </summary>
        /// <param name="property">The name of the property</param>
        protected virtual void OnPropertyChanged(string property)
        {
            // Validity is re-checked before PropertyChanged handlers run, so they see an
            // up-to-date IsOutputDirectoryValid.
            switch (property)
            {
                case "State":
                    this.OnStateChanged();
                    break;
                case "OutputDirectory":
                    this.OnOutputDirectoryChanged();
                    break;
            }

            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
    }
}
