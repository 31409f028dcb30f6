/*
 * Holds the commands the timeline grid view model exposes for its selected row. Two of them add
 * TimeWrinkle and TimeCrunch entries: built from the first selected row when there is one,
 * otherwise as a blank entry opened for editing. The other three switch the timeline to its
 * process or user filter tab and select the entry matching the selected row. In each command,
 * CanExecute gates the action and may cache a value from the selected row. ExecuteCommand only
 * stores its parameter or does nothing. ExecuteCommandCompleted does the real work from that
 * state, so it relies on the earlier calls having run first.
 */
namespace BelbeVia.UI.ViewModel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using BelbeVia.UI.Commands;
    using Data;
    using log4net;
    using System.Reflection;
    using System.Windows;

    #region Support Classes

    /// <summary>
    /// Generic event arguments that carry one typed value, set once through the constructor.
    /// </summary>
    public class EventArgs<T> : EventArgs
    {
        public T Value { get; set; }
        public EventArgs(T val)
        {
            Value = val;
        }
    }

    #endregion

    #region Commands

    /// <summary>
    /// Adds a TimeWrinkle. With a row selected, it builds one for that row's audit type and appends
    /// it to the application's timeline configuration. With nothing selected, it appends an empty
    /// manual wrinkle to the timeline view model in editing mode.
    /// </summary>
    public class AddTimeWrinkleViewModelCommand : SelectedItemsUserViewModelCommand
    {
        #region Public members and properties.
        /// <summary>
        /// Column name that must be set before the command can run; CanExecute returns false and
        /// ExecuteCommand throws while it is null or empty.
        /// </summary>
        public string FieldName { get; set; }
        #endregion

        #region Constructors.        
        public AddTimeWrinkleViewModelCommand(UserViewModel viewModel)
            : base(viewModel)
        {
            IsManaged = false;
            RunAsynchronously = true;
            IsSilent = true;
            SelectedItemsMode = SelectedItemsCommandMode.One;
            Title = String.Format("Add New TimeWrinkle\u2122");
        }
        #endregion

        #region Command Implementations.

        /// <summary>
        /// Requires a timeline view model, unlike the TimeCrunch command. It also refuses while a
        /// timeline filter edit is open, so a second add cannot start until IsTimelineFilterEditing
        /// is cleared.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            if (String.IsNullOrEmpty(FieldName))
                return false;

            var timelineVm = ViewModel as TimelineVirtualizedGridViewModel;
            if (timelineVm == null || timelineVm.IsTimelineFilterEditing)
                return false;

            return base.CanExecute(parameter);
        }

        protected override void ExecuteCommand(object parameter)
        {
            if (String.IsNullOrEmpty(FieldName))
                throw new ApplicationException("Cannot add a wrinkle without a field name");

            // Keeps the selection for ExecuteCommandCompleted; a parameter that is not an IList
            // becomes null, which later takes the empty-wrinkle branch.
            SelectedItems = parameter as IList;
        }

        public IList SelectedItems { get; set; }

        protected override void ExecuteCommandCompleted()
        {
            // The row-to-ID and row-to-audit-type lookups live on the cached grid view model, so
            // anything else is rejected before either branch runs.
            var cachedVm = ViewModel as CachedVirtualizedGridViewModel;
            if (cachedVm == null) throw new ApplicationException("Cannot add an empty wrinkle to a non cached grid view model");

            bool showAll = false;
            var timelineVm = cachedVm as TimelineVirtualizedGridViewModel;
            if (timelineVm != null)
            {
                // ShowAll is passed to the wrinkle factory and also forces the first data point to
                // be enabled for extended and network audits.
                showAll = timelineVm.ShowAll;
            }

            if (SelectedItems != null && SelectedItems.Count > 0)
            {
                // Only the first selected row is used, matching the One selection mode set in the
                // constructor.
                var row = SelectedItems[0] as DataRowView;
                if (row == null || row[FieldName] == null) throw new ApplicationException("Selected column and/or row not found");

                var rowID = cachedVm.GetRowIDFromRow(row);
                var auditType = cachedVm.GetAuditTypeFromRow(row);

                // GetRowIDFromRow must yield a value here, because .Value on an empty nullable
                // throws InvalidOperationException.
                var wrinkle = AuditTypeFramework.AuditTypeFactory.GetTimeWrinkle(auditType, timelineVm.Context, rowID.Value, showAll);

                if (wrinkle == null)
                    throw new ApplicationException("Time Wrinkle not supported for this Audit Type");

                // For these two audit types, the first data point is retargeted at the row's
                // EventType value and is enabled from the timeline configuration's field settings.
                if (auditType == AuditType.AuditExtended || auditType == AuditType.AuditNetwork)
                {
                    var eventType = row["EventType"] as string;
                    wrinkle.WrinkleDataPoints[0].FieldName = eventType;
                    // An event type missing from FieldSettings, or no reachable timeline
                    // configuration, falls back to disabled.
                    var timelineConfig = UserViewModel.ApplicationManager != null ? UserViewModel.ApplicationManager.TimelineConfiguration : null;
                    wrinkle.WrinkleDataPoints[0].Enabled = showAll || (timelineConfig != null && timelineConfig.FieldSettings != null && eventType != null && timelineConfig.FieldSettings.Exists(f => f.FieldName == eventType) && timelineConfig.FieldSettings[eventType].FieldValue);
                }

                // The wrinkle joins the configuration only when the whole ApplicationManager chain
                // is present; otherwise the built wrinkle is dropped without an error.
                if (UserViewModel.ApplicationManager != null && UserViewModel.ApplicationManager.TimelineConfiguration != null && UserViewModel.ApplicationManager.TimelineConfiguration.TimeWrinkles != null)
                {
                    UserViewModel.ApplicationManager.TimelineConfiguration.TimeWrinkles.Wrinkles.Add(wrinkle);
                }
            }
            else
            {
                // Without a selection there is no row to build from, so a blank manual wrinkle is
                // created for the user to fill in.
                var timelineViewModel = ViewModel as TimelineVirtualizedGridViewModel;
                if (timelineViewModel == null || timelineViewModel.TimeWrinkleViewModels == null) throw new ApplicationException("Cannot add an empty wrinkle to a non timeline view model");

                var wrinkleViewModel = new ManualTimeWrinkleViewModel
                {
                    IsEditing = true
                };
                timelineViewModel.TimeWrinkleViewModels.Add(wrinkleViewModel);

                // Setting this flag makes CanExecute of both add commands return false until the
                // edit ends. The Added callback then lets the view model react to the new entry.
                timelineViewModel.IsTimelineFilterEditing = true;
                timelineViewModel.OnTimeWrinkleViewModelAdded(wrinkleViewModel);
            }
        }

        #endregion
    }

    /// <summary>
    /// Adds a TimeCrunch data point taken from the first selected row's time and value columns.
    /// With nothing selected, it appends a blank data point view model in editing mode.
    /// </summary>
    public class AddTimeCrunchViewModelCommand : SelectedItemsUserViewModelCommand
    {
        #region Public members and properties.
        public string TimeFieldName { get; set; }
        public string ValueFieldName { get; set; }
        #endregion

        #region Constructors.
        public AddTimeCrunchViewModelCommand(UserViewModel viewModel)
            : base(viewModel)
        {
            IsManaged = false;
            RunAsynchronously = true;
            IsSilent = true;
            SelectedItemsMode = SelectedItemsCommandMode.One;
            Title = String.Format("Add New TimeCrunch\u2122");
        }

        #endregion

        #region Command Implementations.

        /// <summary>
        /// Only TimeFieldName is checked here. A view model that is not a timeline passes this
        /// check, and only an open filter edit on a timeline blocks it.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            if (String.IsNullOrEmpty(TimeFieldName))
                return false;

            var timelineVm = ViewModel as TimelineVirtualizedGridViewModel;
            if (timelineVm != null && timelineVm.IsTimelineFilterEditing)
                return false;

            return base.CanExecute(parameter);
        }
        protected override void ExecuteCommand(object parameter)
        {
            if (String.IsNullOrEmpty(TimeFieldName))
                throw new ApplicationException("Cannot add a Crunch without a field name");

            // A non-IList parameter leaves SelectedItems null, which sends ExecuteCommandCompleted
            // to the blank data point branch.
            SelectedItems = parameter as IList;
        }

        public IList SelectedItems { get; set; }

        protected override void ExecuteCommandCompleted()
        {
            DateTime time = DateTime.UtcNow;
            if (SelectedItems != null && SelectedItems.Count > 0)
            {
                var row = SelectedItems[0] as DataRowView;
                if (row == null || row[TimeFieldName] == null) throw new ApplicationException("Selected column and/or row not found");

                // The cell text is parsed as UTC when it carries no offset, and converted to UTC
                // when it does; for example 10:00 +02:00 becomes 08:00 UTC. Text that does not
                // parse aborts the command with an exception.
                if (!DateTime.TryParse(row[TimeFieldName].ToString(),
                     null, 
                    System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal,
                    out time))
                    throw new ApplicationException("Selected row did not have a timestamp");

                // The value column's text is stored alongside the time, with both column names, in
                // the new data point.
                var value = row[ValueFieldName].ToString();

                // As with wrinkles, the data point is added only when the configuration and its
                // TimeCrunch are reachable; otherwise it is silently dropped.
                if (UserViewModel.ApplicationManager != null && UserViewModel.ApplicationManager.TimelineConfiguration != null && UserViewModel.ApplicationManager.TimelineConfiguration.TimeCrunch != null)
                {
                    UserViewModel.ApplicationManager.TimelineConfiguration.TimeCrunch.CrunchDataPoints.Add(new TimeCrunchDataPoint(time, TimeFieldName, value, ValueFieldName));
                }
            }
            else
            {
                var timelineViewModel = ViewModel as TimelineVirtualizedGridViewModel;
                if (timelineViewModel == null || timelineViewModel.TimeCrunchDataPointViewModels == null) throw new ApplicationException("Cannot add an empty Crunch to a non timeline view model");

                var dataPointModel = new TimeCrunchDataPointViewModel
                {
                    IsEditing = true
                };
                timelineViewModel.TimeCrunchDataPointViewModels.Add(dataPointModel);

                // Marks the timeline as editing, which disables both add commands, and then
                // notifies the view model of the new data point.
                timelineViewModel.IsTimelineFilterEditing = true;
                timelineViewModel.OnTimeCrunchDataPointViewModelAdded(dataPointModel);
            }
        }

        #endregion
    }

    /// <summary>
    /// Jumps to the processes tab and selects the unique-process filter whose Pid matches the
    /// selected row's process ID. PidType chooses which ID is read from the row.
    /// </summary>
    public class ShowSelectedProcessCommand : SelectedItemsUserViewModelCommand
    {
        static private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        public ShowSelectedProcessCommand(UserViewModel model)
            : base(model)
        {
            RunAsynchronously = true;
            IsSilent = true;
            SelectedItemsMode = SelectedItemsCommandMode.One;
            Title = "Show Items Related to Process from the Selected Item";
            PidType = TimelineVirtualizedGridViewModel.ProcessIdType.pid;
           
        }
        TimelineVirtualizedGridViewModel.ProcessIdType pidType;
        /// <summary>
        /// Raises changing and changed notifications only when the value actually differs.
        /// </summary>
        public TimelineVirtualizedGridViewModel.ProcessIdType PidType
        {
            get { return pidType; }
            set {
                if (value != pidType)
                {
                    OnPropertyChanging("PidType");
                    pidType = value;
                    OnPropertyChanged("PidType");
                }
            }
        }

        long? selectedProcessId;
        public long? SelectedProcessId
        {
            get { return selectedProcessId; }
            set {
                if (value != selectedProcessId)
                {
                    OnPropertyChanging("SelectedProcessId");
                    selectedProcessId = value;
                    OnPropertyChanged("SelectedProcessId");
                }
            }
        }

        /// <summary>
        /// Besides gating, this caches the row's process ID in SelectedProcessId.
        /// ExecuteCommandCompleted matches against that cached value, so it reflects the row
        /// current at the last CanExecute call.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            var vm = ViewModel as TimelineVirtualizedGridViewModel;
            if (vm == null)
                return false;

            if (vm.SelectedItem == null)
                return false;

            // A row without an ID of the requested kind disables the command, and the cached ID is
            // left unchanged.
            var pid = vm.GetProcessIDFromSelectedRow(PidType);
            if (pid == null)
                return false;


            this.SelectedProcessId = pid;



            return base.CanExecute(parameter);
        }

        protected override void ExecuteCommand(object parameter)
        {
          
        }

        protected override void ExecuteCommandCompleted()
        {
            try
            {
                var vm = ViewModel as TimelineVirtualizedGridViewModel;
                if (vm == null) return;

                // An empty or missing process list ends the command without switching tabs.
                if (vm.UniqueProcesses == null || vm.UniqueProcesses.Count == 0)
                    return;

                //set the tab to the unique process tab
                vm.SelectedPageIndex = TimelineVirtualizedGridViewModel.ProcessesTabIndex;

                //get the all checkbox selected
                vm.ShowAllUniqueProcesses = true;
                // Stops at the first entry whose Pid equals the cached ID. If no entry matches,
                // the tab and the show-all flag are still changed but nothing is selected.
                foreach (UniqueProcessesFilterViewModel uniqueProcVM in vm.UniqueProcesses)
                {
                    if (uniqueProcVM.Pid == this.SelectedProcessId)
                    {
                        //deselect the current one if it is selectd
                        UniqueProcessesFilterViewModel currentSelectedProcess = vm.UniqueProcesses[0] as UniqueProcessesFilterViewModel;
                        // Only the list's first entry is examined for deselection. For example, if
                        // the cached ID is 42 and the first entry's Pid is 7, that first entry is
                        // cleared and the entry with Pid 42 is selected.
                        if (currentSelectedProcess != null && currentSelectedProcess.Pid != this.SelectedProcessId)
                            currentSelectedProcess.Selected = false;

                        if (uniqueProcVM.Selected == false)
                            uniqueProcVM.Selected = true;

                        //timelinevirtualizedvm already had this method registered in the registerhandlers method so a refresh of 
                        //the timeline will be called on the set on Selected

                        break;
                    }
                }                
            }
            catch (Exception e)
            {
                // Failures are reported through ProgressData as a failed state instead of
                // propagating. When ProgressData is null, the exception is not reported at all.
                if (this.ProgressData != null)
                {
                    this.ProgressData.Description = e.Message;
                    this.ProgressData.Exception = e;
                    this.ProgressData.State = ProgressState.Failed;
                    this.ProgressData.CompletionTime = DateTime.Now;
                }
            }
        }
    }

    /// <summary>
    /// Uses the same flow as its base, but reads the parent process ID from the selected row.
    /// </summary>
    public class ShowSelectedParentProcessCommand : ShowSelectedProcessCommand
    {
        public ShowSelectedParentProcessCommand(UserViewModel model)
            : base(model)
        {
            Title = "Show Items Related to Parent Process from the Selected Item";
            PidType = TimelineVirtualizedGridViewModel.ProcessIdType.parentPid;
        }
    }
    /// <summary>
    /// Works like the process command but for users. It switches to the users tab and selects the
    /// unique-username filter equal to the selected row's user name.
    /// </summary>
    public class ShowSelectedUserCommand : SelectedItemsUserViewModelCommand
    {
        static private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        public ShowSelectedUserCommand(UserViewModel model)
            : base(model)
        {
            RunAsynchronously = true;
            IsSilent = true;
            SelectedItemsMode = SelectedItemsCommandMode.One;
            Title = "Show Items Related to User from the Selected Item";
        }
        
        string selectedUser;
        /// <summary>
        /// Raises changing and changed notifications only when the value actually differs.
        /// </summary>
        public string SelectedUser
        {
            get { return selectedUser; }
            set
            {
                if (value != selectedUser)
                {
                    OnPropertyChanging("SelectedUser");
                    selectedUser = value;
                    OnPropertyChanged("SelectedUser");
                }
            }
        }

        /// <summary>
        /// Caches the row's user name for ExecuteCommandCompleted. A null or empty name disables
        /// the command and keeps the previous cached value.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            var vm = ViewModel as TimelineVirtualizedGridViewModel;
            if (vm == null)
                return false;

            if (vm.SelectedItem == null)
                return false;

            var user = vm.GetUserNameFromSelectedRow();
            if (string.IsNullOrEmpty(user))
                return false;


            this.SelectedUser = user;



            return base.CanExecute(parameter);
        }

        protected override void ExecuteCommand(object parameter)
        {

        }

        protected override void ExecuteCommandCompleted()
        {
            try
            {
                var vm = ViewModel as TimelineVirtualizedGridViewModel;
                if (vm == null) return;

                // With no unique usernames loaded, the command does nothing, not even the tab
                // switch.
                if (vm.UniqueUsernames == null || vm.UniqueUsernames.Count == 0)
                    return;

                //set the tab to the unique username tab
                vm.SelectedPageIndex = TimelineVirtualizedGridViewModel.UsersTabIndex;

                //get the all checkbox selected
                vm.ShowAllUniqueUsernames = true;
                foreach (UniqueUsernameFilterViewModel uniqueUserVM in vm.UniqueUsernames)
                {
                    // Names are compared with ordinal string equality, so they must match exactly,
                    // including case.
                    if (uniqueUserVM.Username == SelectedUser )
                    {
                        //deselect the current one if it is selected
                        UniqueUsernameFilterViewModel currentSelectedUser = vm.UniqueUsernames[0] as UniqueUsernameFilterViewModel;
                        // As with processes, only the first list entry is cleared when its name
                        // differs from the target. Any other selected entries stay selected.
                        if (currentSelectedUser != null && currentSelectedUser.Username != SelectedUser)
                            currentSelectedUser.Selected = false;

                        if (uniqueUserVM.Selected == false)
                            uniqueUserVM.Selected = true;

                        //timelinevirtualizedvm already had this method registered in the registerhandlers method so a refresh of 
                        //the timeline will be called on the set on Selected

                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are recorded on ProgressData as a failed completion rather than rethrown.
                if (this.ProgressData != null)
                {
                    this.ProgressData.Description = e.Message;
                    this.ProgressData.Exception = e;
                    this.ProgressData.State = ProgressState.Failed;
                    this.ProgressData.CompletionTime = DateTime.Now;
                }
            }
        }
    }
    #endregion
}
