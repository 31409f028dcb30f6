using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using log4net;
using BelbeVia.Data;
using BelbeVia.UI.ViewModel.AuditTypeFramework;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// Builds the navigation tree of the open session once it is loaded: a grid node for every
    /// audit type the session holds rows of and a factory can show (the Timeline, the processes
    /// and the System Information among them), the IOC reports and the acquisition history, the IOC reports of the
    /// session, and hands the NavigationViewModel to ApplicationManager.OnNavigationViewModelLoaded, which
    /// shows the session.
    /// </summary>
    public class BuildNavigationViewModelCommand : UserViewModelCommand
    {
        #region Logging

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Private Data Members

        private List<AuditType> auditTypes;

        #endregion

        #region Constructors

        /// <summary>
        /// Runs managed and modally, after the session load.
        /// </summary>
        public BuildNavigationViewModelCommand(UserViewModel viewModel)
            : base(viewModel)
        {
            IsManaged = true;
            RunAsynchronously = false;
        }

        #endregion

        #region Command Methods

        protected override void InitializeProgressData()
        {
            base.InitializeProgressData();
            ProgressData.Title = "Preparing the Analysis Session";
            ProgressData.Description = "Building the navigation of the Analysis Session";
        }

        /// <summary>
        /// Needs an open session.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            if (ViewModel == null || ViewModel.Manager == null || ViewModel.Manager.CurrentSession == null)
            {
                return false;
            }
            return base.CanExecute(parameter);
        }

        /// <summary>
        /// Reads which audit types the session holds.
        /// </summary>
        protected override void ExecuteCommand(object parameter)
        {
            auditTypes = GetSessionAuditTypes(ViewModel.Manager.CurrentSession.Database);
        }

        /// <summary>
        /// Builds the tree on the thread that started the command and publishes it.
        /// </summary>
        protected override void ExecuteCommandCompleted()
        {
            if (auditTypes == null || ProgressData == null || ProgressData.State != ProgressState.Completed)
            {
                return;
            }
            NavigationViewModel navigation = Build(auditTypes);
            ViewModel.Manager.OnNavigationViewModelLoaded(navigation);
        }

        #endregion

        #region Building

        /// <summary>
        /// The audit types of the session's item summaries that a factory can show, in the order
        /// of the AuditType enumeration; the Timeline and the Tags (tagged or commented items of every
        /// type) are always there, the process tree with the
        /// processes.
        /// </summary>
        public static List<AuditType> GetSessionAuditTypes(IDatabaseInterface database)
        {
            HashSet<AuditType> found = new HashSet<AuditType>() { AuditType.Timeline, AuditType.Tags };
            foreach (System.Data.DataRow row in database.ExecuteQueryEnumerable("SELECT DISTINCT AuditType FROM ItemSummaries;"))
            {
                AuditType auditType;
                string name = row["AuditType"] as string;
                if (!string.IsNullOrEmpty(name) && Enum.TryParse(name, out auditType))
                {
                    found.Add(auditType);
                }
            }
            // The process tree (built by the analyses from the processes) has no item summaries of its own.
            if (found.Contains(AuditType.Processes))
            {
                found.Add(AuditType.ProcessTree);
            }
            return found.Where(auditType => AuditTypeFactory.GetFactory(auditType) != null).OrderBy(auditType => (int)auditType).ToList();
        }

        /// <summary>
        /// The navigation of the session: a grid node per audit type under the host node, then
        /// the acquisition history and the IOC reports; the home page's system summary.
        /// </summary>
        public static NavigationViewModel Build(IEnumerable<AuditType> auditTypes)
        {
            NavigationViewModel navigation = new NavigationViewModel();
            RootNavigationNodeViewModel root = new RootNavigationNodeViewModel() { NavigationModel = navigation };

            NavigationNodeViewModel host = new NavigationNodeViewModel() { DisplayName = NavigationViewModel.HomeTab_Host, NavigationModel = navigation, Parent = root, IsExpanded = true };
            foreach (AuditType auditType in auditTypes)
            {
                NavigationNodeViewModel node = CreateNode(auditType);
                node.DisplayName = GetDisplayName(auditType);
                node.NavigationModel = navigation;
                node.Parent = host;
                // Loads the node's own content (the system information, the network adapters ...).
                node.InitializeNode();
                host.Children.Add(node);
                if (auditType == AuditType.Processes)
                {
                    root.ProcessesRootNode = node;
                }
            }
            // The acquisition history reads the session's saved acquisitions as it is initialized.
            AcquisitionHistoryNodeViewModel acquisitions = new AcquisitionHistoryNodeViewModel() { DisplayName = "Acquisition History", NavigationModel = navigation, Parent = host };
            acquisitions.InitializeNode();
            host.Children.Add(acquisitions);
            root.HostRootNode = host;

            // The navigation tree shows the host node's children, so the IOC reports are one of them.
            IocReportsNodeViewModel reports = new IocReportsNodeViewModel() { DisplayName = NavigationViewModel.HomeTab_IOCReports, NavigationModel = navigation, Parent = host };
            host.Children.Add(reports);
            IOCReportManager reportManager = navigation.Manager != null ? navigation.Manager.IOCReportManager : null;
            if (reportManager != null && reportManager.Reports != null)
            {
                foreach (IOCFinderReport report in reportManager.Reports)
                {
                    reports.Children.Add(new IocReportNodeViewModel(report) { NavigationModel = navigation, Parent = reports });
                }
                // A report run later in the session gets its node as it is added.
                reportManager.Reports.CollectionChanged += (sender, e) =>
                {
                    if (e.NewItems == null || navigation.Manager.NavigationViewModel != navigation)
                    {
                        return;
                    }
                    foreach (IOCFinderReport report in e.NewItems)
                    {
                        reports.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                            reports.Children.Add(new IocReportNodeViewModel(report) { NavigationModel = navigation, Parent = reports })));
                    }
                };
            }
            root.IocReportsRootNode = reports;

            // The home page's system summary: the session's system information row.
            System.Data.DataRow systemInformation = navigation.Database.ExecuteQueryFirstRowOnly("SELECT * FROM SystemInformation ORDER BY ID;");
            if (systemInformation != null)
            {
                AuditItemViewModel systemDetails = new AuditItemViewModel() { Name = "System Information", AuditType = AuditType.SystemInformation, RowInfo = systemInformation };
                AuditTypeFactory.InitializeDetailsTemplates(systemDetails, AuditTypeFactory.GetFactory(AuditType.SystemInformation));
                root.SystemDetails = systemDetails;
            }

            navigation.RootNode = root;
            return navigation;
        }

        /// <summary>
        /// The node of an audit type: the system information, DNS and network adapter nodes have
        /// their own details; every other audit type gets a grid node (the process tree's in its
        /// own context).
        /// </summary>
        private static NavigationNodeViewModel CreateNode(AuditType auditType)
        {
            switch (auditType)
            {
                case AuditType.SystemInformation:
                    return new SystemInformationNodeViewModel(AuditTypeContext.Default);
                case AuditType.DNSEntries:
                    return new DnsRecordGridNodeViewModel(auditType, AuditTypeContext.Default);
                case AuditType.SystemNetworkAdapters:
                    return new NetwokAdaptersNodeViewModel(AuditTypeContext.Default);
                case AuditType.ProcessTree:
                    return new GridNodeViewModel(auditType, AuditTypeContext.ProcessTree);
                default:
                    return new GridNodeViewModel(auditType, AuditTypeContext.Default);
            }
        }

        /// <summary>
        /// The name of an audit type as the navigation shows it: its Description, else its name
        /// with spaces between the words ("SystemInformation" gives "System Information").
        /// </summary>
        public static string GetDisplayName(AuditType auditType)
        {
            FieldInfo field = typeof(AuditType).GetField(auditType.ToString());
            DescriptionAttribute description = field != null ? field.GetCustomAttributes(typeof(DescriptionAttribute), false).OfType<DescriptionAttribute>().FirstOrDefault() : null;
            if (description != null && !string.IsNullOrEmpty(description.Description))
            {
                return description.Description;
            }
            return System.Text.RegularExpressions.Regex.Replace(auditType.ToString(), "(?<=[a-z])(?=[A-Z])", " ");
        }

        #endregion
    }
}
