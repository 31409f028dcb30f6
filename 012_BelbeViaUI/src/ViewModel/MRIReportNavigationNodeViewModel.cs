/*
 * Navigation node that shows a malware rating index report for one process. When its content
 * initializes, it asks the manager's MalwareRatingIndexEngine for the report of Pid. It then wraps
 * that report in a MalwareRatingIndexReportViewModel and publishes it through ReportViewModel.
 * Pid, ProcessID and ReportViewModel raise changing and changed notifications only when the new
 * value differs.
 */
using System;
using System.Reflection;

namespace BelbeVia.UI.ViewModel
{
    public class MRIReportNavigationNodeViewModel : NavigationNodeViewModel
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private long? pid;
        private long? processId;
        private MalwareRatingIndexReportViewModel reportViewModel;

        public MRIReportNavigationNodeViewModel()
        {
        }

        public long? Pid
        {
            get
            {
                return pid;
            }
            set
            {
                if (value != pid)
                {
                    OnPropertyChanging("Pid");
                    pid = value;
                    OnPropertyChanged("Pid");
                }
            }
        }

        public long? ProcessID
        {
            get
            {
                return processId;
            }
            set
            {
                if (value != processId)
                {
                    OnPropertyChanging("ProcessID");
                    processId = value;
                    OnPropertyChanged("ProcessID");
                }
            }
        }

        /// <summary>
        /// The base content is set up first. With no Pid the method returns early and
        /// ReportViewModel keeps whatever it held. A missing manager or session, or an engine that
        /// is absent or not ready to calculate, throws ApplicationException rather than leaving the
        /// report empty.
        /// </summary>
        protected override void InitializeContent()
        {
            base.InitializeContent();

            if (Pid == null)
            {
                return;
            }

            if (Manager == null || Manager.CurrentSession == null)
            {
                throw new ApplicationException("MRIEngine not available");
            }

            MalwareRatingIndexEngine mriEngine = Manager.MriEngine;
            if (mriEngine == null || !mriEngine.IsMRIReadyToCalculate)
            {
                throw new ApplicationException("MRIEngine not available or ready");
            }

            MalwareRatingIndexReportViewModel report = new MalwareRatingIndexReportViewModel();
            // Pid was checked for null above, so Value cannot throw here.
            report.Report = mriEngine.GetReportForPid(Pid.Value);
            this.ReportViewModel = report;
        }

        public MalwareRatingIndexReportViewModel ReportViewModel
        {
            get
            {
                return reportViewModel;
            }
            set
            {
                if (value != reportViewModel)
                {
                    OnPropertyChanging("ReportViewModel");
                    reportViewModel = value;
                    OnPropertyChanged("ReportViewModel");
                }
            }
        }
    }
}
