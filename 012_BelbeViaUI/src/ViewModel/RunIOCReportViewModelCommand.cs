using System;
using System.Collections.Generic;
using System.IO;
using BelbeVia.Data;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// Runs an IOC report over the open session's audit with the IOC finder and keeps it in the
    /// session (IOCReportManager). The indicators come as the parameter (a list of IOC locations,
    /// as after a new session with IOCs) or are asked for through the load-configuration wizard
    /// in its FollowUpIOC mode.
    /// </summary>
    public class RunIOCReportViewModelCommand : UserViewModelCommand
    {
        #region Constructors

        /// <summary>
        /// Runs managed, in the background, and may be cancelled.
        /// </summary>
        public RunIOCReportViewModelCommand(UserViewModel viewModel)
            : base(viewModel)
        {
            IsManaged = true;
            RunAsynchronously = true;
            AllowsCancel = true;
        }

        #endregion

        #region Command Methods

        protected override void InitializeProgressData()
        {
            base.InitializeProgressData();
            ProgressData.Title = "IOC Report";
            ProgressData.Description = "Running the IOC Report over the session's audit";
        }

        /// <summary>
        /// Needs an open session and its report manager.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            if (ViewModel == null || ViewModel.Manager == null || ViewModel.Manager.IOCReportManager == null || ViewModel.Manager.CurrentSession == null)
            {
                return false;
            }
            return base.CanExecute(parameter);
        }

        protected override void ExecuteCommand(object parameter)
        {
            ApplicationManager manager = ViewModel.Manager;
            List<string> iocs = parameter as List<string>;
            if (iocs == null || iocs.Count == 0)
            {
                LoadConfigurationRequestEventArgs e = new LoadConfigurationRequestEventArgs(LoadConfigurationMode.FollowUpIOC, manager.DataFactory.GetDataUtility());
                Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => ViewModel.OnLoadConfigurationRequest(e)));
                if (e.Cancel || e.IOCLocations == null || e.IOCLocations.Count == 0)
                {
                    Cancel();
                    return;
                }
                iocs = e.IOCLocations;
            }

            string title = string.Format("IOC Report {0:yyyy-MM-dd HH.mm.ss}", DateTime.Now);
            string sessionFolder = Path.GetDirectoryName(Path.GetFullPath(manager.CurrentSession.SessionLocation));
            string reportFolder = Path.Combine(sessionFolder, "IOCReports", title);

            manager.IOCReportManager.Progress += OnProgress;
            try
            {
                if (manager.IOCReportManager.RunReport(iocs, reportFolder, title) == null)
                {
                    Cancel();
                }
            }
            finally
            {
                manager.IOCReportManager.Progress -= OnProgress;
            }
        }

        protected override void ExecuteCommandCompleted()
        {
        }

        #endregion
    }
}
