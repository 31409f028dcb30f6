using System.Collections.ObjectModel;
using BelbeVia.Data;
using System.Data;
using System;
using System.Reflection;
using log4net;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// virtualized grid that also supports filtering on processes.
    /// seperated out from the ques view model
    /// </summary>
    public class ProcessFilteredVirtualizedGridViewModel : WhitelistCachedVirtualizedGridViewModel
    {
        private bool showAllUniqueProcesses;
        private ObservableCollection<UniqueFieldFilterViewModel> uniqueProcesses;
        private bool hasUniqueProcesses;
        private static readonly log4net.ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Runs after the base constructor, so the whitelist setup happens first, and this throws
        /// if the database is not open.
        /// </summary>
        public ProcessFilteredVirtualizedGridViewModel()
            : base()
        {
            PopulateUniqueFieldFilters();
        }

        /// <summary>
        /// get our filters. the base implementation gets a simple filter
        /// spec object but doesn't add the unique process exclusion
        /// </summary>
        /// <returns></returns>
        public override IFilterSpec GetFilters()
        {
            // Whitelist exclusion is already part of filterSpec at this point; the process filter
            // is appended after it.
            IFilterSpec filterSpec = base.GetFilters();

            ComplexFilterSpec uniqueProcesses = filterSpec as ComplexFilterSpec;
            if (uniqueProcesses == null || uniqueProcesses.Filters == null)
            {
                // A non-complex spec cannot take extra filters, so the process selection is
                // ignored in that case.
                return filterSpec;
            }

            IFilterSpec processFilter = GetUniqueProcessesFilter();
            if (processFilter != null)
            {
                uniqueProcesses.Filters.Add(processFilter);
            }

            return uniqueProcesses;
        }

        /// <summary>
        /// should we show all unqiue processes or just those selected
        /// </summary>
        public bool ShowAllUniqueProcesses
        {
            get { return showAllUniqueProcesses; }

            set
            {
                if (value != showAllUniqueProcesses)
                {
                    OnPropertyChanging("ShowAllUniqueProcesses");
                    showAllUniqueProcesses = value;
                    OnPropertyChanged("ShowAllUniqueProcesses");
                }
            }
        }

        /// <summary>
        /// the unique processes in the system
        /// </summary>
        public ObservableCollection<UniqueFieldFilterViewModel> UniqueProcesses
        {
            get { return uniqueProcesses; }

            set
            {
                if (value != uniqueProcesses)
                {
                    OnPropertyChanging("UniqueProcesses");
                    uniqueProcesses = value;
                    OnPropertyChanged("UniqueProcesses");
                }
            }
        }

        /// <summary>
        /// whether or not we have any unique processes to show
        /// </summary>
        public bool HasUniqueProcesses
        {
            get { return hasUniqueProcesses; }

            set
            {
                if (value != hasUniqueProcesses)
                {
                    OnPropertyChanging("HasUniqueProcesses");
                    hasUniqueProcesses = value;
                    OnPropertyChanged("HasUniqueProcesses");
                }

            }
        }

        /// <summary>
        /// Returns null, meaning no process restriction, when there are no processes, when
        /// ShowAllUniqueProcesses is set, or when nothing is selected.
        /// </summary>
        private IFilterSpec GetUniqueProcessesFilter()
        {
            if (UniqueProcesses == null || UniqueProcesses.Count <= 0)
            {
                return null;
            }

            if (ShowAllUniqueProcesses == true)
            {
                return null;
            }

            ComplexFilterSpec processFilter = null;
            // The selected Pids are joined with Or, so a row of any selected process matches.
            processFilter = new ComplexFilterSpec
            {
                FilterCondition = FilterCondition.OR
            };
            // The cast in foreach throws InvalidCastException if the collection holds any item
            // that is not a UniqueProcessesFilterViewModel.
            foreach (UniqueProcessesFilterViewModel uniqueProcess in UniqueProcesses)
            {
                if (uniqueProcess.Selected)
                {
                    processFilter.Filters.Add(new SimpleFilterSpec
                    {
                        FilterValue = uniqueProcess.Pid,
                        FilterField = "proc.Pid",
                        FilterOperator = FilterOperator.Equal
                    });
                }
            }

            if (processFilter.Filters == null || processFilter.Filters.Count <= 0)
            {
                return null;
            }

            return processFilter;
        }

        /// <summary>
        /// Builds one filter entry per row of the UniqueProcesses query, wires its selection event,
        /// and preselects the first entry.
        /// </summary>
        private void PopulateUniqueFieldFilters()
        {
            if (Database == null || Database.IsOpen == false)
            {
                throw new ApplicationException("Database is not ready for populating Unique Field Filters");
            }

            ObservableCollection<UniqueFieldFilterViewModel> filters = new ObservableCollection<UniqueFieldFilterViewModel>();

            // pull unique processes out of uniquprocesses table
            string query = "SELECT uni.*, proc.ID as ProcID, mri.Score FROM UniqueProcesses uni LEFT OUTER JOIN Processes proc ON proc.Pid = uni.Pid LEFT OUTER JOIN MRIScores mri on proc.ID = mri.ProcessId ORDER BY Pid COLLATE NOCASE ASC;";

            foreach (DataRow row in this.Database.ExecuteQueryEnumerable(query))
            {
                string processName = row["ProcessName"] as string;
                string processPath = row["Path"] as string;
                string args = row["Arguments"] as string;
                // The "as long?" cast yields null unless the column holds a boxed long, so a Pid
                // stored in any other numeric type is read as null.
                long? pid = row["Pid"] as long?;

                long? score = row["Score"] as long?;

                UniqueProcessesFilterViewModel uniqueFilter;

                uniqueFilter = new UniqueProcessesFilterViewModel(pid, processName, args, processPath, score);

                // The handlers are attached before Selected is set below, so preselecting the
                // first entry also raises OnFiltersChanged.
                uniqueFilter.SelectionUpdated += new EventHandler(uniqueFieldFilter_SelectionUpdated);

                filters.Add(uniqueFilter);
            }

            if (filters.Count > 0)
            {
                // By default only the first process, in Pid order, is shown; with an empty result
                // no filter is applied at all.
                filters[0].Selected = true;
            }

            // Assigning a new collection raises OnFiltersChanged through OnPropertyChanged.
            this.UniqueProcesses = filters;
            this.HasUniqueProcesses = filters.Count > 0;
        }

        /// <summary>
        /// when the filter selection changes, update the filters
        /// so we reload the results
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void uniqueFieldFilter_SelectionUpdated(object sender, EventArgs e)
        {
            OnFiltersChanged();
        }

        /// <summary>
        /// when certain unique processes or the show all processes
        /// state is toggled, we need to update the filters apropos 
        /// to refresh our results
        /// </summary>
        /// <param name="property"></param>
        protected override void OnPropertyChanged(string property)
        {
            switch (property)
            {
                case "ShowAllUniqueProcesses":
                case "UniqueProcesses":
                    {
                        this.OnFiltersChanged();
                        break;
                    }
            }

            base.OnPropertyChanged(property);
        }
    }
}
