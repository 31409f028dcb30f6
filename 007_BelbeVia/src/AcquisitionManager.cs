using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BelbeVia.Data;
using Xceed.FileSystem;
using Xceed.Zip;
using BelbeVia.Properties;

namespace BelbeVia
{
    /// <summary>
    /// The acquisition manager provides a single point to exectue acquisition and job management functions.
    /// </summary>
    public class AcquisitionManager : INotifyPropertyChanged, INotifyPropertyChanging
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private MemoryzeDelegator memoryzeDelegator;
        private IDataUtility dataUtility;

        private IDatabaseInterface database;

        private string downloadLocation = BelbeVia.MemoryzeDelegator.GetBaseAcquisitionDirectory();
        /// <summary>
        /// The final destination where acquisition results are stored and saved to the database.
        /// This is generally a network location.
        /// </summary>
        public string DownloadLocation
        {
            get
            {
                return downloadLocation;
            }
            set
            {
                // Events fire only when the value actually differs. A change also raises
                // DownloadLocationChanged through OnPropertyChanged.
                if (value != downloadLocation)
                {
                    OnPropertyChanging("DownloadLocation");
                    downloadLocation = value;
                    OnPropertyChanged("DownloadLocation");
                }
            }
        }
        /// <summary>
        /// This event is raised when the DownloadLocation changes.
        /// </summary>
        public event EventHandler DownloadLocationChanged;
        /// <summary>
        /// This method raises the <seealso cref="DownloadLocationChanged" /> event.
        /// </summary>
        protected virtual void OnDownloadLocationChanged()
        {
            if (DownloadLocationChanged != null)
                DownloadLocationChanged(this, EventArgs.Empty);
        }

        private string stagingLocation = BelbeVia.MemoryzeDelegator.GetBaseAcquisitionStagingDirectory();
        /// <summary>
        /// The temporary location where acquisition results are stored before being copied to the Download location.
        /// This is generally a local directory where there is less chance for IO errors and reduces the overheard of bad writes to the database.
        /// </summary>
        public string StagingLocation
        {
            get
            {
                return stagingLocation;
            }
            set
            {
                if (value != stagingLocation)
                {
                    OnPropertyChanging("StagingLocation");
                    stagingLocation = value;
                    OnPropertyChanged("StagingLocation");
                }
            }
        }

        private string imageLocation;
        /// <summary>
        /// The ImageLocation indicated where the source image used as the acquisition source exists.
        /// For Memory acquisitions, this is a directory containing driver/pmem and the settings.ini.
        /// For Process acquisitions, for some drivers, this may be a directory, for other it may be a file, which will be the only image in the directory.
        /// </summary>
        public string ImageLocation
        {
            get
            {
                return imageLocation;
            }
            set
            {
                if (value != imageLocation)
                {
                    OnPropertyChanging("ImageLocation");
                    imageLocation = value;
                    OnPropertyChanged("ImageLocation");
                }
            }
        }

        private ObservableCollection<AcquisitionEntry> history = new ObservableCollection<AcquisitionEntry>();
        /// <summary>
        /// The history of all acquisition jobs submitted.
        /// </summary>
        public ObservableCollection<AcquisitionEntry> History
        {
            get
            {
                return history;
            }
            set
            {
                if (value != history)
                {
                    OnPropertyChanging("History");
                    history = value;
                    OnPropertyChanged("History");
                }
            }
        }

        /// <summary>
        /// Convert the string value of acquisition type to the appropriate enumerated value.
        /// </summary>
        /// <param name="type">The string acquisition type value to convert.</param>
        /// <returns>The acquisition type</returns>
        private AcquisitionType ConvertStringToAcquisitionType(string type)
        {
            // Exact, case-sensitive match; any other string, including null, gives Unknown.
            if (type == "Driver") return AcquisitionType.Driver;
            if (type == "ProcessMemory") return AcquisitionType.ProcessMemory;
            return AcquisitionType.Unknown;
        }
        /// <summary>
        /// Convert the string value of the progress state to the appropriate enumerated value.
        /// </summary>
        /// <param name="state">The string progress state value to convert.</param>
        /// <returns>The progress state</returns>
        private ProgressState ConvertStringToProgressState(string state)
        {
            // Exact, case-sensitive match on enum names as written by ToString in
            // SaveAcquisitionEntry. Anything else, including null, gives Unknown.
            if (state == "Cancelled") return ProgressState.Cancelled;
            if (state == "Completed") return ProgressState.Completed;
            if (state == "Running") return ProgressState.Running;
            if (state == "Queued") return ProgressState.Queued;
            if (state == "Failed") return ProgressState.Failed;
            if (state == "Initialized") return ProgressState.Initialized;
            if (state == "Paused") return ProgressState.Paused;
            return ProgressState.Unknown;
        }

        public AcquisitionManager(IDataUtility dataUtility)
        {
            DataUtility = dataUtility;
            // Assigned through the property so that OnPropertyChanged subscribes OnProgress to
            // this delegator's Progress event.
            this.MemoryzeDelegator = new MemoryzeDelegator();
        }

        /// <summary>
        /// The delegator that manages the execution of Memoryze.
        /// </summary>
        public MemoryzeDelegator MemoryzeDelegator
        {
            get
            {
                return memoryzeDelegator;
            }
            set
            {
                if (value != memoryzeDelegator)
                {
                    OnPropertyChanging("MemoryzeDelegator");
                    memoryzeDelegator = value;
                    OnPropertyChanged("MemoryzeDelegator");
                }
            }
        }
        /// <summary>
        /// This method triggers setting up the needed events when the MemoryzeDelegator property has changed.
        /// </summary>
        public virtual void OnMemoryzeDelegatorChanged()
        {
            // Runs whenever a different delegator is assigned, so its progress reaches this
            // object's Progress event.
            this.MemoryzeDelegator.Progress += new ProgressEventHandler(this.OnProgress);
        }
        /// <summary>
        /// The data utility object used to create scripts.
        /// </summary>
        public IDataUtility DataUtility
        {
            get
            {
                return dataUtility;
            }
            set
            {
                if (value != dataUtility)
                {
                    OnPropertyChanging("DataUtility");
                    dataUtility = value;
                    OnPropertyChanged("DataUtility");
                }
            }
        }

        /// <summary>
        /// The database interface object used to manage database interaction.
        /// </summary>
        public IDatabaseInterface Database
        {
            get
            {
                return database;
            }
            set
            {
                if (value != database)
                {
                    OnPropertyChanging("Database");
                    database = value;
                    OnPropertyChanged("Database");
                }
            }
        }

        /// <summary>
        /// This method accepts an Acquisition object and processes that request.
        /// The acquisition may be of any type (process, memory, etc).
        /// This method will take care of generating the appropriate script type
        /// as well as configuring the delegator before starting the acquisition.
        /// </summary>
        /// <param name="entry"></param>
        public void Acquire(AcquisitionEntry entry)
        {
            // Acquires one entry: builds the script, runs the delegator, optionally archives the
            // output, and saves a completed entry. Both guards run before State becomes Running
            // and outside the try, so a missing delegator throws to the caller and a missing
            // ImageLocation returns with the entry untouched, never marked Failed.
            if (this.MemoryzeDelegator == null) throw new NullReferenceException("MemoryzeDelegator");
            if (ImageLocation == null) return;

            // Reset at the start of every run, because Cancel sets it and nothing else clears it;
            // a stale true would stop archiving at the first file.
            this.Cancelled = false;
            entry.State = ProgressState.Running;
            // From here every exception, including those re-thrown by CheckErrorCondition, is
            // recorded on the entry instead of reaching the caller. A failed entry is not saved to
            // the database.
            try
            {
                string scriptFile = null;

                // make sure the download directory exists
                if (!Directory.Exists(DownloadLocation))
                {
                    Directory.CreateDirectory(DownloadLocation);
                }

                // The names 012 queues are acquired as the kinds they stand for, and stored under those names,
                // which the history readers know.
                if (entry.Type == AcquisitionType.File)
                {
                    entry.Type = AcquisitionType.Driver;
                }
                else if (entry.Type == AcquisitionType.Process)
                {
                    entry.Type = AcquisitionType.ProcessMemory;
                }

                // depending on the acquisition type, create the appropriate script
                // and set the appropriate settings on the acquisition object
                if (entry.Type == AcquisitionType.Driver)
                {
                    DriverAcquisitionScript script = new DriverAcquisitionScript();
                    script.DriverName = entry.AcquireValue;
                    script.ImageLocation = ImageLocation;
                    script.FromImage = true;

                    // The script is written to Script.xml in the parent of DownloadLocation, for
                    // example D:\Acq → D:\Script.xml. Both types share this path, so each run
                    // overwrites the last script. ".." and the name are combined apart so that Mono's
                    // '/' separator joins them too; on Windows the path is the same "D:\Acq\..\Script.xml".
                    scriptFile = script.CreateScriptFile(this.DataUtility, System.IO.Path.Combine(DownloadLocation, "..", "Script.xml"));
                }
                else if (entry.Type == AcquisitionType.ProcessMemory)
                {
                    ProcessAcquisitionScript script = new ProcessAcquisitionScript();
                    // The PID must parse as a 64-bit integer. Text that is not a number throws
                    // FormatException and an out-of-range value throws OverflowException, both
                    // ending as Failed. A null value converts to 0.
                    script.Pid = Convert.ToInt64(entry.AcquireValue);
                    script.ImageLocation = ImageLocation;
                    script.FromImage = true;

                    scriptFile = script.CreateScriptFile(this.DataUtility, System.IO.Path.Combine(DownloadLocation, "..", "Script.xml"));
                }

                // if the previous switch didn't have a way to create a script,
                // it's going to be a kind of failure case which will throw this exception for us to capture.
                if (String.IsNullOrEmpty(scriptFile))
                {
                    throw new ApplicationException(String.Format("Unable to create a script of type {0}", entry.Type));
                }

                // configure the delegator to execute the script
                this.MemoryzeDelegator.ScriptLocation = scriptFile;

                // if we're using the acquisition safety feature, output to the staging directory first
                if (BelbeVia.Properties.Settings.Default.UseAcquisitionProtection)
                {
                    // The staging path comes from the delegator each run, not from
                    // StagingLocation. The prefix removal below assumes both name the same
                    // directory.
                    this.MemoryzeDelegator.BaseDirectory = MemoryzeDelegator.GetBaseAcquisitionStagingDirectory();
                }
                else
                {
                    this.MemoryzeDelegator.BaseDirectory = DownloadLocation;
                }

                // start the acquisition
                this.MemoryzeDelegator.RunAudit();

                // Cancel sets the delegator's flag too, so a cancel during the audit lands in the
                // else branch with nothing archived or saved.
                if (!this.MemoryzeDelegator.Cancelled)
                {
                    // check the delegator for any error condition
                    // and throw any exception caught by the delegator to
                    // this exeception handler which will report it to the acquisition entry.
                    this.MemoryzeDelegator.CheckErrorCondition();

                    // if we're using the acquisition safety feature, then
                    // password protect the acquisition result and save it to the download directory
                    if (BelbeVia.Properties.Settings.Default.UseAcquisitionProtection)
                    {
                        // extrapolate the end portion of the staging folder path and use that in the download preservation path
                        string endPortion = this.MemoryzeDelegator.OutputDirectory.Replace(StagingLocation, String.Empty);
                        // Off Windows (Mono) the separator is '/', which must go too, or Combine takes the end
                        // portion as a rooted path; on Windows DirectorySeparatorChar is '\\' and nothing changes.
                        string preservationPath = System.IO.Path.Combine(DownloadLocation, endPortion.TrimStart('\\', System.IO.Path.DirectorySeparatorChar));
                        string preservationFilePath = System.IO.Path.Combine(preservationPath, "AcquiredFiles.zip");

                        // create an output directory
                        AbstractFile archive = new DiskFile(preservationFilePath);
                        // An archive from an earlier run at the same path is removed so the new
                        // zip starts empty.
                        if (archive.Exists)
                        {
                            archive.Delete();
                        }
                        var za = new ZipArchive(archive);
                        // Every file added afterwards is encrypted with this setting. The readme
                        // below prints the same setting, so both must read the same value.
                        za.DefaultEncryptionPassword = BelbeVia.Properties.Settings.Default.DefaultAcquisitionSafetyPassword;

                        // for each file in the staging folder, add to a zip file then
                        // delete the source and the staging directory.
                        using (AutoBatchUpdate update = new AutoBatchUpdate(za))
                        {
                            var sourceFolder = new DiskFolder(this.MemoryzeDelegator.OutputDirectory);
                            // Listing is recursive. The outer loop lists again after each pass
                            // because files can still appear while earlier ones are moved. It ends
                            // only when the folder tree has no files left.
                            AbstractFile[] files = sourceFolder.GetFiles(true);
                            while (files.Length > 0)
                            {
                                foreach (AbstractFile file in files)
                                {
                                    // Checked before each file. Files already moved stay in the
                                    // archive, the rest stay in staging, and the cancelled entry
                                    // is not saved.
                                    if (this.Cancelled)
                                    {
                                        entry.OutputDirectory = null;
                                        entry.AcquireDate = DateTime.Now;
                                        entry.State = ProgressState.Cancelled;
                                        return;
                                    }

                                    // Up to 20 waits of 5 seconds: 21 lock checks and about 100
                                    // seconds before giving up on one file.
                                    int tries = 20;
                                    while (IsFileLocked(file.FullName))
                                    {
                                        log.DebugFormat("{0} is locked, retrying in 5 seconds", file.FullName);
                                        if (tries-- <= 0)
                                            throw new ApplicationException(String.Format("Unable to copy {0} after 20 tries", file.FullName));
                                        System.Threading.Thread.Sleep(5000);
                                    }
                                    // Moving removes the source, which is what lets the outer loop
                                    // run out of files. A same-named entry already in the archive
                                    // is replaced.
                                    file.MoveTo(za, true);
                                }
                                files = sourceFolder.GetFiles(true);
                            }
                        }

                        // Written only after the archive batch has finished. StreamWriter replaces
                        // any existing readme at this path.
                        using (StreamWriter sw = new StreamWriter(System.IO.Path.Combine(preservationPath, "ReadMe (ContainsSafeAcquisitionZipPassword).txt")))
                        {
                            sw.WriteLine("Acquisition files are zipped with a password for your protection.");
                            sw.WriteLine("This prevents the accidental execution of potential malware.");
                            sw.WriteLine("As well as keeps antivirus software from deleting your acquisitions provided you correctly configured your");
                            sw.WriteLine("Acquisition Staging directory to be excluded from the antivirus realtime monitoring.");
                            sw.WriteLine();
                            sw.WriteLine(String.Format("The password for this acquisition is: {0}", Settings.Default.DefaultAcquisitionSafetyPassword));
                        }
                        // Here the "directory" is the zip file itself; AcquisitionEntry accepts an
                        // existing .zip file as valid output for this reason.
                        entry.OutputDirectory = preservationFilePath;
                    }
                    else
                    {
                        entry.OutputDirectory = this.MemoryzeDelegator.OutputDirectory;
                    }

                    // mark the acquisition as complete and save it to the database.
                    entry.AcquireDate = DateTime.Now;
                    entry.State = ProgressState.Completed;
                    this.SaveAcquisitionEntry(entry);
                }
                else
                {
                    entry.OutputDirectory = null;
                    entry.AcquireDate = DateTime.Now;
                    entry.State = ProgressState.Cancelled;
                }
            }
            catch (Exception ex)
            {
                entry.State = ProgressState.Failed;
                entry.AcquireDate = DateTime.Now;
                entry.Exception = ex.Message;
                entry.ActualException = ex;
            }
        }

        /// <summary>
        /// Inserts an entry that has no ID yet; otherwise rewrites every column by ID. State and
        /// Type are stored by enum name, the form the string converters above read back.
        /// </summary>
        private void SaveAcquisitionEntry(AcquisitionEntry entry)
        {
            if (this.Database == null)
            {
                throw new ApplicationException("Cannot save this entry: Database is not initialized");
            }

            // A new entry takes its ID from the insert, so the update below always has an ID.
            if (!entry.ID.HasValue)
            {
                this.CreateAcquisitionEntry(entry);
                return;
            }

            string query = "Update AcquisitionHistory SET Name = @name, AcquireValue = @acquirevalue, State = @state, Location = @location, Type = @type, AcquisitionDate = @acquisitiondate, Exception = @exception WHERE ID = @id;";

            this.Database.ExecuteNonQuery(query,
                new QueryParameter("@name", entry.Name),
                new QueryParameter("@acquirevalue", entry.AcquireValue),
                new QueryParameter("@state", entry.State.ToString()),
                new QueryParameter("@location", entry.OutputDirectory),
                new QueryParameter("@type", entry.Type.ToString()),
                new QueryParameter("@acquisitiondate", entry.AcquireDate),
                new QueryParameter("@exception", entry.Exception),
                new QueryParameter("@id", entry.ID.Value));
        }
        /// <summary>
        /// This method creates a new acquisition entry in the database and returns the new ID.
        /// </summary>
        /// <param name="entry">The acquisition entry to be created; this method will set teh ID once saved.</param>
        /// <returns>The new ID of the new record; also set on the input AcquisitionEntry</returns>
        private long? CreateAcquisitionEntry(AcquisitionEntry entry)
        {
            if (this.Database == null)
            {
                throw new ApplicationException("Cannot save this entry: Database is not initialized");
            }

            string query = "SELECT MAX(ID) FROM AcquisitionHistory";
            long? newId = this.Database.ExecuteScalar(query) as long?;
            if (newId == null)
            {
                newId = 0;
            }

            query = "INSERT INTO AcquisitionHistory( ID, Name, AcquireValue, State, Location, Type, AcquisitionDate, Exception ) " +
                "VALUES ( @id, @name, @acquirevalue, @state, @location, @type, @acquisitiondate, @exception );";

            this.Database.ExecuteNonQuery(query,
                new QueryParameter("@id", (newId = (newId.HasValue ? (long?)(newId.Value + 1) : null))),
                new QueryParameter("@name", entry.Name),
                new QueryParameter("@acquirevalue", entry.AcquireValue),
                new QueryParameter("@state", entry.State.ToString()),
                new QueryParameter("@location", entry.OutputDirectory),
                new QueryParameter("@type", entry.Type.ToString()),
                new QueryParameter("@acquisitiondate", entry.AcquireDate),
                new QueryParameter("@exception", entry.Exception));

            // Set only after the insert succeeds. If the insert throws, ID stays null and the next
            // save tries an insert again.
            entry.ID = newId;
            return newId;
        }

        /// <summary>
        /// Opening for ReadWrite with FileShare.None succeeds only when no other handle is open.
        /// The stream is closed at once, so the check does not itself hold the file.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        protected virtual bool IsFileLocked(string filename)
        {
            FileStream stream = null;

            FileInfo file = new FileInfo(filename);
            try
            {
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            finally
            {
                if (stream != null) stream.Close();
            }
            return false;
        }

        private bool cancelled;
        /// <summary>
        /// Set by Cancel and cleared at the start of each Acquire. Acquire reads it only between
        /// files while archiving.
        /// </summary>
        public bool Cancelled
        {
            get
            {
                return cancelled;
            }
            set
            {
                if (value != cancelled)
                {
                    OnPropertyChanging("Cancelled");
                    cancelled = value;
                    OnPropertyChanged("Cancelled");
                }
            }
        }

        /// <summary>
        /// Cancel the <see cref="MemoryzeDelegator"/> if there is one.
        /// </summary>
        public virtual void Cancel()
        {
            // Both flags are needed: the delegator's stops the audit, this one stops archiving.
            this.Cancelled = true;

            if (this.MemoryzeDelegator != null)
            {
                this.MemoryzeDelegator.Cancelled = true;
            }
        }

        /// <summary>
        /// This event is raised when the delegate provides a progress update.
        /// </summary>
        public event ProgressEventHandler Progress;
        /// <summary>
        /// This method processes the Progress event.
        /// </summary>
        /// <param name="sender">Source object of the progress event</param>
        /// <param name="args">Args object containing the progress event args.</param>
        protected virtual void OnProgress(object sender, ProgressEventArgs args)
        {
            // Re-raises delegator progress with this manager as the sender.
            this.OnProgress(args.Progress);
        }
        /// <summary>
        /// This method handles raising the Progress event.
        /// </summary>
        /// <param name="progressData">Progress data to inlcude in the <seealso cref="ProgressEventArgs" /></param>
        protected virtual void OnProgress(ProgressData progressData)
        {
            log.Debug(progressData);
            if (Progress != null)
                Progress(this, new ProgressEventArgs(progressData));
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
            // The typed hooks run before PropertyChanged handlers, so listeners see the new
            // delegator already subscribed.
            switch (property)
            {
                case "MemoryzeDelegator":
                    this.OnMemoryzeDelegatorChanged();
                    break;
                case "DownloadLocation":
                    this.OnDownloadLocationChanged();
                    break;
            }

            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
    }
}
