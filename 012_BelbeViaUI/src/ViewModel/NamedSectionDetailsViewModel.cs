/*
 * Loads and exposes the details of one memory section, chosen by SectionId. Setting SectionId
 * reaches the OnPropertyChanged override, which starts a shared BackgroundWorker. worker_DoWork
 * reads the section row with its joined MRIModules data and fills the hash, whitelist and trust
 * properties. It also lists the processes that have a section of the same name and points the
 * imports and exports grids at the section. A change made while a load is running sets one queued
 * flag, and worker_RunWorkerCompleted logs any error and then starts the rerun. All properties are
 * assigned from the worker thread.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Collections.ObjectModel;
using log4net;

using BelbeVia.Data;

namespace BelbeVia.UI.ViewModel
{
    public class NamedSectionDetailsViewModel : UserViewModel
    {
        long sectionId;
        /// <summary>
        /// Set when SectionId changes during a running load; several changes in one run collapse
        /// into a single rerun, which reads the latest SectionId.
        /// </summary>
        bool workerQueued;
        /// <summary>
        /// A single worker is reused for every load; DoWork is attached once here, while
        /// RunWorkerCompleted is attached for each run and removed when that run ends.
        /// </summary>
        BackgroundWorker worker;

        VirtualizedGridViewModel importsViewModel;
        VirtualizedGridViewModel exportsViewModel;

        ObservableCollection<ProcessOccurenceItem> processOccurenceList;

        string md5;
        bool? isMd5InWhitelist;
        string sha1;
        string sha256;
        string memd5;
        bool? isMemD5InWhitelist;
        long? count;
        string trustStatus;
        string sectionName;

        public NamedSectionDetailsViewModel()
         : base()
        {
            worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
        }

        /// <summary>
        /// The setter calls this after the field is written, so the load started here already sees
        /// the new SectionId; base listeners are notified only after the load is started or queued.
        /// </summary>
        protected override void OnPropertyChanged(string property)
        {
            switch (property)
            {
                case "SectionId":
                    OnSectionIDChanged();
                    break;
                default:
                    break;
            }

            base.OnPropertyChanged(property);
        }

        public long SectionId
        {
            get { return sectionId; }
            set
            {
                if (value != sectionId)
                {
                    OnPropertyChanging("SectionId");
                    sectionId = value;
                    OnPropertyChanged("SectionId");
                }
            }
        }

        void OnSectionIDChanged()
        {
            // RunWorkerAsync throws InvalidOperationException while the worker is busy, so a busy
            // worker only sets the queue flag.
            if (worker.IsBusy == false)
            {
                // Attached for each run and detached in worker_RunWorkerCompleted; if it were not
                // removed, every rerun would add another subscription and the handler would run
                // several times.
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                worker.RunWorkerAsync();
            }
            else
            {
                workerQueued = true;
            }
        }

        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // BackgroundWorker catches exceptions thrown in DoWork and passes them as e.Error to
            // worker_RunWorkerCompleted, where they are logged; the properties keep their earlier
            // values.
            if (Manager == null || Manager.CurrentSession == null)
            {
                throw new ApplicationException("Database not available");
            }

            IDatabaseInterface database = Manager.CurrentSession.Database;
            if (database == null || database.IsOpen == false)
            {
                throw new ApplicationException("Database not available or open");
            }

            // The LEFT OUTER JOIN keeps a section that has no MRIModules row; Count and
            // TrustStatus then come back as DBNull, and the as casts below turn them into null.
            string query = "SELECT sections.*, mri.Occurence, mri.Count, mri.TrustStatus " +
                           "FROM MemorySections sections LEFT OUTER JOIN MRIModules mri ON sections.ID = mri.MemorySectionId " +
                           "WHERE  sections.ID = @sectionId;";

            // The join can return one row for each matching MRIModules row; only the row returned
            // by ExecuteQueryFirstRowOnly is read.
            var rowSetRow = database.ExecuteQueryFirstRowOnly(query, new QueryParameter("@sectionId", SectionId));

            // When no row is found, the detail properties keep the previous section's values and
            // only the grids are repointed.
            if (rowSetRow != null)
            {
                this.SectionName = rowSetRow["Name"] as string;
                this.TrustStatus = rowSetRow["TrustStatus"] as string;
                this.Md5 = rowSetRow["Hashes_Md5Sum"] as string;
                this.IsMd5InWhitelist = rowSetRow["IsMD5InWhitelist"] as bool?;
                this.Sha1 = rowSetRow["Hashes_Sha1Sum"] as string;
                this.Sha256 = rowSetRow["Hashes_Sha256Sum"] as string;
                this.MemD5 = rowSetRow["Hashes_Memd5Sum"] as string;
                this.IsMemD5InWhitelist = rowSetRow["IsMemD5InWhitelist"] as bool?;
                this.Count = rowSetRow["Count"] as long?;

                // SectionName was just set from the row; if it is null or empty, the previous
                // process list stays in place.
                if (string.IsNullOrEmpty(this.SectionName) == false)
                {
                    // The collection is filled locally and assigned once, so bound views see one
                    // property change instead of a notification for each Add from the worker
                    // thread.
                    ObservableCollection<ProcessOccurenceItem> processOccurenceList = new ObservableCollection<ProcessOccurenceItem>();

                    // Both sides are lower-cased, so a section named Kernel32.dll matches
                    // kernel32.dll in any process. The section itself is included, and a process
                    // with two such sections appears twice.
                    string processesQuery = "SELECT proc.Name, proc.Pid FROM MemorySections section INNER JOIN Processes proc ON proc.ID = section.ProcessId WHERE LOWER( section.Name ) = @name;";

                    foreach (DataRow row in database.ExecuteQueryEnumerable(processesQuery, new QueryParameter("@name", this.sectionName.ToLower())))
                    {
                        processOccurenceList.Add(new ProcessOccurenceItem()
                        {
                            ProcessName = row["Name"] as string,
                            ProcessPid = row["Pid"] as long?,
                        });
                    }

                    this.ProcessOccurenceList = processOccurenceList;
                }
            }

            // The grid view models are created on the first load and reused afterwards; later
            // loads only change IdFilter.
            if (this.ImportsViewModel == null)
            {
                VirtualizedGridViewModel importsViewModel = VirtualizedGridViewModelFactory.GetVirtualizedGridViewModelFromType(VirtualizedGridViewModelType.SectionImports, NavigationContext.Default);
                importsViewModel.IdFilter = SectionId;
                this.ImportsViewModel = importsViewModel;
            }
            else
            {
                this.ImportsViewModel.IdFilter = SectionId;
            }

            if (this.ExportsViewModel == null)
            {
                VirtualizedGridViewModel exportsViewModel = VirtualizedGridViewModelFactory.GetVirtualizedGridViewModelFromType(VirtualizedGridViewModelType.SectionExports, NavigationContext.Default);
                exportsViewModel.IdFilter = SectionId;
                this.ExportsViewModel = exportsViewModel;
            }
            else
            {
                this.ExportsViewModel.IdFilter = SectionId;
            }
        }

        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Removing the handler here lets the next OnSectionIDChanged attach it again and
            // leaves exactly one subscription.
            worker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            if (e.Error != null)
            {
                log.Error("Failed to load section details for section " + SectionId, e.Error);
            }
            // The rerun reads SectionId at this moment: if SectionId changes 5, 7, 9 while section
            // 5 is loading, a single rerun loads 9.
            if (workerQueued == true)
            {
                workerQueued = false;
                OnSectionIDChanged();
            }
        } // worker_RunWorkerCompleted

        public VirtualizedGridViewModel ImportsViewModel
        {
            get { return importsViewModel; }
            set
            {
                if (value != importsViewModel)
                {
                    OnPropertyChanging("ImportsViewModel");
                    importsViewModel = value;
                    OnPropertyChanged("ImportsViewModel");
                }
            }
        } // ImportsViewModel

        public VirtualizedGridViewModel ExportsViewModel
        {
            get { return exportsViewModel; }
            set
            {
                if (value != exportsViewModel)
                {
                    OnPropertyChanging("ExportsViewModel");
                    exportsViewModel = value;
                    OnPropertyChanged("ExportsViewModel");
                }
            }
        } // ExportsViewModel

        public ObservableCollection<ProcessOccurenceItem> ProcessOccurenceList
        {
            get { return processOccurenceList; }
            set
            {
                if (value != processOccurenceList)
                {
                    OnPropertyChanging("ProcessOccurenceList");
                    processOccurenceList = value;
                    OnPropertyChanged("ProcessOccurenceList");
                }
            }
        } // ProcessOccurenceList

        public string Md5
        {
            get { return md5; }
            set
            {
                if (value != md5)
                {
                    OnPropertyChanging("Md5");
                    md5 = value;
                    OnPropertyChanged("Md5");
                }
            }
        } // Md5


        /// <summary>
        /// Null when the column holds DBNull or a value not boxed as bool.
        /// </summary>
        public bool? IsMd5InWhitelist
        {
            get { return isMd5InWhitelist; }
            set
            {
                if (value != isMd5InWhitelist)
                {
                    OnPropertyChanging("IsMd5InWhitelist");
                    isMd5InWhitelist = value;
                    OnPropertyChanged("IsMd5InWhitelist");
                }
            }
        } // IsMd5InWhitelist

        public string Sha1
        {
            get { return sha1; }
            set
            {
                if (value != sha1)
                {
                    OnPropertyChanging("Sha1");
                    sha1 = value;
                    OnPropertyChanged("Sha1");
                }
            }
        } // Sha1

        public string Sha256
        {
            get { return sha256; }
            set
            {
                if (value != sha256)
                {
                    OnPropertyChanging("Sha256");
                    sha256 = value;
                    OnPropertyChanged("Sha256");
                }
            }
        } // Sha256

        public string MemD5
        {
            get { return memd5; }
            set
            {
                if (value != memd5)
                {
                    OnPropertyChanging("MemD5");
                    memd5 = value;
                    OnPropertyChanged("MemD5");
                }
            }
        } // MemD5

        public bool? IsMemD5InWhitelist
        {
            get { return isMemD5InWhitelist; }
            set
            {
                if (value != isMemD5InWhitelist)
                {
                    OnPropertyChanging("IsMemD5InWhitelist");
                    isMemD5InWhitelist = value;
                    OnPropertyChanged("IsMemD5InWhitelist");
                }
            }
        } // IsMemD5InWhitelist

        /// <summary>
        /// Taken from the joined MRIModules row; null when the section has no such row.
        /// </summary>
        public long? Count
        {
            get { return count; }
            set
            {
                if (value != count)
                {
                    OnPropertyChanging("Count");
                    count = value;
                    OnPropertyChanged("Count");
                }
            }
        } // Count

        public string TrustStatus
        {
            get { return trustStatus; }
            set
            {
                if (value != trustStatus)
                {
                    OnPropertyChanging("TrustStatus");
                    trustStatus = value;
                    OnPropertyChanged("TrustStatus");
                }
            }
        } // TrustStatus

        /// <summary>
        /// worker_DoWork reads this right after assigning it from the row, to decide whether to
        /// query process occurrences.
        /// </summary>
        public string SectionName
        {
            get { return sectionName; }
            set
            {
                if (value != sectionName)
                {
                    OnPropertyChanging("SectionName");
                    sectionName = value;
                    OnPropertyChanged("SectionName");
                }
            }
        } // SectionName
    } // class NamedSectionDetailsViewModel
} // namespace BelbeVia.UI.ViewModel
