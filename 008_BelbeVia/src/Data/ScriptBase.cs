namespace BelbeVia.Data
{
    using System;
    using System.ComponentModel;
    using System.IO;

    /// <summary>
    /// Base class for scripts to implement a set interface through changing
    /// notifications.
    /// </summary>
    public abstract class ScriptBase : IScriptAdapter, INotifyPropertyChanging, INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// Scripts start out valid. The other flags start false, and ImageLocation starts null.
        /// </summary>
        private bool isValid = true;
        bool redlineOnly;
        bool fromImage;
        string imageLocation;
        #endregion

        #region Properties
        /// <summary>
        /// A flag that denotes whether the script is valid.
        /// </summary>
        public bool IsValid { get { return isValid; } set { if (value != isValid) { OnPropertyChanging("IsValid"); isValid = value; OnPropertyChanged("IsValid"); } } }

        /// <summary>
        /// A property that denotes whether IOC is a Redline IOC or not.
        /// </summary>
        public bool RedlineOnly
        {
            get
            {
                return redlineOnly;
            }
            set
            {
                // Assigning the value already held fires no events, so Modified only reports real
                // changes.
                if (value != redlineOnly)
                {
                    OnPropertyChanging("RedlineOnly");
                    redlineOnly = value;
                    OnPropertyChanged("RedlineOnly");
                }
            }
        }

        /// <summary>
        /// A flag that denotes that this script was pulled from triage image
        /// </summary>
        public bool FromImage
        {
            get
            {
                return fromImage;
            }
            set
            {
                if (value != fromImage)
                {
                    OnPropertyChanging("FromImage");
                    fromImage = value;
                    OnPropertyChanged("FromImage");
                }
            }
        }

        /// <summary>
        /// The location of the triage img on the disk
        /// </summary>
        public string ImageLocation
        {
            get
            {
                return imageLocation;
            }
            set
            {
                // Strings compare by value here, ordinal and case-sensitive, so null and empty
                // count as different values.
                if (value != imageLocation)
                {
                    OnPropertyChanging("ImageLocation");
                    imageLocation = value;
                    OnPropertyChanged("ImageLocation");
                }
            }
        }
        #endregion

        protected ScriptBase()
        {
        }

        /// <summary>
        /// Ensure that ImageLocation has the fullpath if it's a local file
        /// </summary>
        protected virtual void OnImageLocationChanged()
        {
            // If this is empty, or is not a real file,
            // then just leave it as-is
            if (string.IsNullOrEmpty(this.ImageLocation)
                || !System.IO.File.Exists(this.ImageLocation)
                || Path.IsPathRooted(this.ImageLocation))
            {
                // A rooted path stops here. This also ends the re-entry caused by the assignment
                // below, because the second pass sees a rooted path and returns. Paths that are
                // not existing files, directories included, stay as given.
                return;
            }

            // If this path exists (is a file), and
            // is not rooted, then use the fullpath
            this.ImageLocation = Path.GetFullPath(this.ImageLocation);
        }

        /// <summary>
        /// This exports a script to a file, and gives that filepath to the user.
        /// </summary>
        /// <param name="dataUtility">The data utility that writes the script
        /// file.</param>
        /// <param name="scriptFilename">The filepath in which to export the
        /// script to.</param>
        /// <returns>The result of
        /// <see cref="IDataUtility.CreateScriptFile(IScriptAdapter, string)"/>.</returns>
        public string CreateScriptFile(IDataUtility dataUtility, string scriptFilename)
        {
            if (dataUtility == null)
            {
                // The helper is required; scriptFilename is handed on as given.
                throw new NullReferenceException("dataUtility");
            }

            return dataUtility.CreateScriptFile(this, scriptFilename);
        }

        /// <summary>
        /// Merge another script into this one.
        /// </summary>
        /// <param name="that">The other script.</param>
        public virtual void MergeScripts(IScriptAdapter that)
        {
            // Subclasses that support merging must override this because the base version always
            // throws. DriverAcquisitionScript and ProcessAcquisitionScript do not override it, so
            // calling it on them throws.
            throw new NotImplementedException();
        }

        /// <summary>
        /// This will compare and return the difference between two
        /// <see cref="ScriptBase"/>'s.
        /// </summary>
        /// <param name="that">The other script</param>
        /// <returns>A <see cref="ScriptConfigDiffResults"/> class with all
        /// the comparison results in it.</returns>
        public virtual ScriptConfigDiffResults GetDiff(IScriptAdapter that)
        {
            // Throws unless overridden.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Validate all fields in the script.
        /// </summary>
        public virtual void ValidateScript()
        {
            // Throws unless overridden.
            throw new NotImplementedException();
        }

        #region Changed "Event Dispatchers"
        /// <summary>
        /// The modification event handler.
        /// </summary>
        EventHandler modified;

        /// <summary>
        /// This event notifies when the script has been modified.
        /// </summary>
        public event EventHandler Modified
        {
            add
            {
                // Delegate.Combine builds a new delegate, and CompareExchange stores it only if
                // the field still holds what was read. Otherwise the loop retries with the newer
                // value, so concurrent subscribers are never lost. Every event below uses the same
                // pattern.
                EventHandler current = this.modified;
                EventHandler previous;
                do
                {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange(ref this.modified, (EventHandler)Delegate.Combine(previous, value), previous);
                }
                while (current != previous);
            }
            remove
            {
                // Removing a handler that was never added leaves the list unchanged. Removing the
                // last one sets the field to null.
                EventHandler current = this.modified;
                EventHandler previous;
                do
                {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange(ref this.modified, (EventHandler)Delegate.Remove(previous, value), previous);
                }
                while (current != previous);
            }
        }

        /// <summary>
        /// The modification event dispatcher.
        /// </summary>
        public virtual void OnModified()
        {
            // Reading the field once keeps a concurrent unsubscribe from nulling it between the
            // check and the call.
            EventHandler e = this.modified;
            if (e != null)
            {
                e(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The prereqs to an object changing.
        /// </summary>
        PropertyChangingEventHandler propertyChanging;

        /// <summary>
        /// This event in dispatched just before a property change in the
        /// script happens.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging
        {
            add
            {
                PropertyChangingEventHandler current = this.propertyChanging;
                PropertyChangingEventHandler previous;
                do
                {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange(ref this.propertyChanging, (PropertyChangingEventHandler)Delegate.Combine(previous, value), previous);
                }
                while (current != previous);
            }
            remove
            {
                PropertyChangingEventHandler current = this.propertyChanging;
                PropertyChangingEventHandler previous;
                do
                {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange(ref this.propertyChanging, (PropertyChangingEventHandler)Delegate.Remove(previous, value), previous);
                }
                while (current != previous);
            }
        }

        /// <summary>
        /// The event dispatcher for <see cref="PropertyChanging"/>.
        /// </summary>
        /// <param name="property">The property that is being changed.</param>
        protected virtual void OnPropertyChanging(string property)
        {
            // This is raised before the backing field is written, so handlers still read the old
            // value.
            this.propertyChanging?.Invoke(this, new PropertyChangingEventArgs(property));
        }

        /// <summary>
        /// This event is dispatched when the script has had a field changed.
        /// </summary>
        PropertyChangedEventHandler propertyChanged;

        /// <summary>
        /// This event is dispatched when the script has had a field changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler current = this.propertyChanged;
                PropertyChangedEventHandler previous;
                do
                {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange(ref this.propertyChanged, (PropertyChangedEventHandler)Delegate.Combine(previous, value), previous);
                }
                while (current != previous);
            }
            remove
            {
                PropertyChangedEventHandler current = this.propertyChanged;
                PropertyChangedEventHandler previous;
                do
                {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange(ref this.propertyChanged, (PropertyChangedEventHandler)Delegate.Remove(previous, value), previous);
                }
                while (current != previous);
            }
        }

        /// <summary>
        /// The dispatcher for <see cref="PropertyChanged"/>.
        /// </summary>
        /// <param name="property">The property that was changed.</param>
        protected virtual void OnPropertyChanged(string property)
        {
            // For ImageLocation, the path is made absolute before Modified and PropertyChanged
            // fire, so Changed listeners never see the relative form. The nested assignment raises
            // its own full set of events first. An existing relative file "data\img.raw" under
            // current directory "C:\cases" therefore yields two ImageLocation PropertyChanged
            // notifications, both reading "C:\cases\data\img.raw".
            switch (property)
            {
                // When the image is a file on the disk, make sure its path is full
                case "ImageLocation": this.OnImageLocationChanged(); break;
            }

            // Modified fires for every real change, ahead of PropertyChanged.
            this.OnModified();

            this.propertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
        #endregion

        /// <summary>
        /// Fixes script that was created with older version of XSD. This comes
        /// up most often when loading an IOC before custom processing was added.
        /// </summary>
        /// <param name="that">the script that is used to compare</param>
        public virtual void FixScript(IScriptAdapter that)
        {
            // Throws unless overridden.
            throw new NotImplementedException();
        }

        /// <summary>
        /// This will compare and return the difference between two
        /// <see cref="ScriptBase"/>'s.
        /// </summary>
        /// <param name="that">The other script</param>
        /// <returns>A <see cref="FilterDiffResults"/> class with all
        /// the comparison results in it.</returns>
        public virtual FilterDiffResults GetFilterDiff(IScriptAdapter that)
        {
            // Throws unless overridden.
            throw new NotImplementedException();
        }
    }
}
