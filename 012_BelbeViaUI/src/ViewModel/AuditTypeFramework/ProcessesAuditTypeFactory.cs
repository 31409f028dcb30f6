/*
 * Configures how running processes are shown. The grid lists process identity, timing, security
 * ID, parent, MRI score, file MD5 and signature data. The details view holds a fixed set of tabs,
 * plus agent-event tabs that are added only for network collections. The grid's queries link each
 * process to one on-disk file through a path-matching subquery, so hash and signature columns come
 * from that file. A subclass in this document calls these methods and casts the grid result to
 * WhitelistCachedVirtualizedGridViewModel, so the grid method must keep returning that type.
 */
namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using ElleRia;
    using BelbeVia.Core;
    using BelbeVia.Data;
    using BelbeVia.UI.Commands;
    using Xceed.Wpf.DataGrid;

    /// <summary>
    /// Factory that defines properties of Processes audit type
    /// </summary>
    public class ProcessesAuditTypeFactory : AuditTypeFactoryBase
    {
        /// <summary>
        /// Initializes a new instance of the ProcessesAuditTypeFactory class
        /// </summary>
        public ProcessesAuditTypeFactory()
        {

            this.AuditType = AuditType.Processes;
            this.MasterTableName = "Processes";
            // The same template resource path is used by the sections and process tree factories.
            this.DictionaryLocation = "/BelbeVia.UI;component/AuditTypeFramework/ProcessAuditTypeTemplates.xaml";
        }

        #region AuditTypeFactory methods

        /// <summary>
        /// Returns the column profiles of the audit type
        /// </summary>
        /// <param name="auditContext"></param>
        /// <returns></returns>
        public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
        {
            ColumnProfiles profiles = new ColumnProfiles(this.AuditType, auditContext);
            profiles.AddColumn(new TagColumnProfile("Tag"));

            // Requires alias because there are two Score columns (one a result of the badge, one a result of MRI Score)
            profiles.AddColumn(new MRIBadgeColumnProfile("MRI", "MRI") { SortAlias = "Score" });

            // The base query joins Processes twice, as master and as parent, so a bare ProcessName
            // would name two columns. The sort aliases are therefore qualified with master.
            profiles.AddColumn(new ColumnProfile("ProcessName", "Process Name") { Width = 175, SortAlias = "master.ProcessName" });

            profiles.AddColumn(new MRIScoreColumnProfile("Score", "MRI Score"));
            profiles.AddColumn(new PIDColumnProfile("PID", "PID") { SortAlias = "master.PID" });
            profiles.AddColumn(new FilePathColumnProfile("Path", "Path") { SortAlias = "master.Path" });
            profiles.AddColumn(new ColumnProfile("Arguments", "Arguments") { Width = 200, SortAlias = "master.Arguments" });
            profiles.AddColumn(new UsernameColumnProfile("Username", "Username") { SortAlias = "master.Username" });
            profiles.AddColumn(new DateTimeColumnProfile("StartTime", "Start Time", "Process/StartTime") { SortAlias = "master.StartTime" });
            profiles.AddColumn(new DurationColumnProfile("KernelTimeElapsed", "Kernel Time Elapsed") { SortAlias = "master.KernelTimeElapsed" });
            profiles.AddColumn(new DurationColumnProfile("UserTimeElapsed", "User Time Elapsed") { SortAlias = "master.UserTimeElapsed" });
            profiles.AddColumn(new ColumnProfile("Hidden", "Hidden") { Width = 50, SortAlias = "master.Hidden" });
            profiles.AddColumn(new SIDColumnProfile("SID", "Security ID") { SortAlias = "master.SID" });
            profiles.AddColumn(new ColumnProfile("SIDType", "SID Type") { Width = 100, SortAlias = "master.SIDType" });
            // ParentName exists only as an alias in the page query. The sort clause lands in the
            // base query, so this column sorts on parent.ProcessName instead.
            profiles.AddColumn(new ColumnProfile("ParentName", "Parent Name") { Width = 125, SortAlias = "parent.ProcessName" });
            profiles.AddColumn(new PIDColumnProfile("ParentPID", "Parent PID") { SortAlias = "master.ParentPID" });


            // These columns have no sort alias. Their values come from the file and peinfo rows
            // reached through the path-matching subquery.
            profiles.AddColumn(new MD5ColumnProfile("IsMD5InWhitelist", "MD5"));
            profiles.AddColumn(new BooleanColumnProfile("SignatureExists", "Signature Exists"));
            profiles.AddColumn(new BooleanColumnProfile("SignatureVerified", "Signature Verified"));
            profiles.AddColumn(new ColumnProfile("SignatureDescription", "Signature Description"));
            profiles.AddColumn(new ColumnProfile("CertificateIssuer", "Certificate Issuer"));
            profiles.AddColumn(new ColumnProfile("CertificateSubject", "Certificate Subject"));

            // set default sort
            profiles.SortField = "Score";
            // The default sort puts the highest MRI scores first.
            profiles.SortDirection = ListSortDirection.Descending;

            return profiles;
        }

        /// <summary>
        /// Returns the name for the Time Wrinkle rendering
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public override string GetTimeWrinkleDescription(System.Data.DataRow row)
        {
            // A null row yields null rather than a description.
            if (row == null)
            {
                return null;
            }
            // The as cast gives null for a DBNull or non-string value, which then falls back to
            // the placeholder name.
            string name = row["ProcessName"] as string;

            if (string.IsNullOrEmpty(name))
            {
                name = "[Not Available]";
            }
            // The as cast yields a value only when the cell holds a boxed long; DBNull or any
            // other boxed type gives null, and the PID is then left out.
            long? pid = row["PID"] as long?;
            string description = name;

            if (pid.HasValue)
            {
                // For example, name svchost.exe with PID 1234 gives "svchost.exe (1234)", and an
                // empty name with no PID gives "[Not Available]".
                description = string.Format("{0} ({1})", name, pid.Value);
            }
            return description;
        }

        /// <summary>
        /// Returns the details model for the audit item
        /// </summary>
        /// <returns></returns>
        public override IAuditItemViewModel GetDetailsViewModel(AuditTypeContext auditContext)
        {
            PagedAuditItemViewModel paged = new PagedAuditItemViewModel();
            // Loads one process through @RowID, adding the parent's name matched by PID and the
            // MRI score; the left joins keep a process that has neither.
            paged.Pages.Add(new AuditItemViewModel() { Name = "Details", UpdateQuery = string.Format(@"SELECT 
					master.*, parent.ProcessName as ParentName, mri.Score
					FROM {0} master
					LEFT OUTER JOIN Processes parent ON parent.PID = master.ParentPID 
					LEFT OUTER JOIN MRIScores mri ON mri.ProcessID = master.ID 
					WHERE master.ID = @RowID", MasterTableName), AuditType = this.AuditType, });
            // The additional tabs go between Details and the tag and comment page.
            List<IAuditItemViewModel> addtitionalViewModels = GetAdditionalDetailsViewModels(auditContext);
            if (addtitionalViewModels != null)
            {
                foreach (IAuditItemViewModel viewmodel in addtitionalViewModels)
                {
                    paged.Pages.Add(viewmodel);
                }
            }
            // Added after all other pages, so tagging is always the last tab.
            paged.Pages.Add(new TagAndCommentAuditItemViewModel(this.AuditType));
            return paged;
        }

        /// <summary>
        /// Returns the additional details models for the audit item
        /// </summary>
        /// <returns></returns>
        public override List<IAuditItemViewModel> GetAdditionalDetailsViewModels(AuditTypeContext auditContext)
        {
            // The base list comes first, and every tab below is appended after it.
            List<IAuditItemViewModel> viewModels = base.GetAdditionalDetailsViewModels(auditContext, true);

            MRIReportAuditItemViewModel mrivm = new MRIReportAuditItemViewModel() { Name = "MRI Report", AuditType = BelbeVia.AuditType.Processes, Context = AuditTypeContext.Processes };
            viewModels.Add(mrivm);

            VirtualizedGridAuditItemViewModel sections = new VirtualizedGridAuditItemViewModel() { Name = "Sections", AuditType = BelbeVia.AuditType.ProcessSections };
            // Requested in the Processes context. In that context the sections and handles
            // factories in this document leave out their process name and PID columns, and the
            // sections grid turns off its own details.
            sections.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(sections.AuditType, AuditTypeContext.Processes);
            viewModels.Add(sections);

            VirtualizedGridAuditItemViewModel handles = new VirtualizedGridAuditItemViewModel() { Name = "Handles", AuditType = BelbeVia.AuditType.ProcessHandles };
            handles.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(handles.AuditType, AuditTypeContext.Processes);
            viewModels.Add(handles);

            VirtualizedGridAuditItemViewModel ports = new VirtualizedGridAuditItemViewModel() { Name = "Ports", AuditType = BelbeVia.AuditType.ProcessPorts };
            ports.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(ports.AuditType, AuditTypeContext.Processes);
            viewModels.Add(ports);

            VirtualizedGridAuditItemViewModel strings = new VirtualizedGridAuditItemViewModel() { Name = "Strings", AuditType = BelbeVia.AuditType.ProcessStrings, };
            strings.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(strings.AuditType, AuditTypeContext.Processes);
            viewModels.Add(strings);

            // Finds files whose item summary has the same NormalizedPath as the summary of the
            // process with this ID. The inner joins return nothing when no file shares the path,
            // and several rows when more than one does.
            string fileQuery = @"SELECT file.*, peinfo.* 
            FROM Files file 
            LEFT OUTER JOIN ItemSummaries summary ON summary.ID = file.ItemSummaryID 
            INNER JOIN ItemSummaries processsummary ON summary.NormalizedPath = processsummary.NormalizedPath
            INNER JOIN Processes parent ON processsummary.ID = parent.ItemSummaryID 
            LEFT OUTER JOIN PEInfos peinfo on file.ID = peinfo.FileID
            WHERE parent.ID = @RowID";
            viewModels.Add(new AuditItemViewModel() { Name = "File", UpdateQuery = fileQuery, AuditType = BelbeVia.AuditType.Files });

            // Each step of the session chain is null-checked, so a missing manager, session or
            // audit information just skips the event tabs instead of throwing.
            if (UserViewModel.ApplicationManager != null && UserViewModel.ApplicationManager.CurrentSession != null && UserViewModel.ApplicationManager.CurrentSession.AuditInformation != null)
            {
                // Agent event tabs are added only for network collections; other collection types
                // get the fixed tabs alone.
                if (UserViewModel.ApplicationManager.CurrentSession.AuditInformation.CollectionType == BelbeVia.Data.CollectionType.Network)
                {
                    VirtualizedGridAuditItemViewModel netLoad = new VirtualizedGridAuditItemViewModel() { Name = "Image Load Events", AuditType = BelbeVia.AuditType.ImageLoadAgentEvents };
                    // Every event grid is requested in the Processes_AuditEvents context rather
                    // than Processes.
                    netLoad.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(netLoad.AuditType, AuditTypeContext.Processes_AuditEvents);
                    viewModels.Add(netLoad);

                    VirtualizedGridAuditItemViewModel netDNS = new VirtualizedGridAuditItemViewModel() { Name = "DNS Lookup Events", AuditType = BelbeVia.AuditType.DNSLookupAgentEvents };
                    netDNS.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(netDNS.AuditType, AuditTypeContext.Processes_AuditEvents);
                    viewModels.Add(netDNS);

                    VirtualizedGridAuditItemViewModel netEvents = new VirtualizedGridAuditItemViewModel() { Name = "Network Events", AuditType = BelbeVia.AuditType.NetworkAgentEvents };
                    netEvents.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(netEvents.AuditType, AuditTypeContext.Processes_AuditEvents);
                    viewModels.Add(netEvents);

                    VirtualizedGridAuditItemViewModel writes = new VirtualizedGridAuditItemViewModel() { Name = "File Write Events", AuditType = BelbeVia.AuditType.FileWriteAgentEvents };
                    writes.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(writes.AuditType, AuditTypeContext.Processes_AuditEvents);
                    viewModels.Add(writes);

                    VirtualizedGridAuditItemViewModel registry = new VirtualizedGridAuditItemViewModel() { Name = "Registry Key Events", AuditType = BelbeVia.AuditType.RegistryKeyAgentEvents };
                    registry.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(registry.AuditType, AuditTypeContext.Processes_AuditEvents);
                    viewModels.Add(registry);

                    VirtualizedGridAuditItemViewModel processes = new VirtualizedGridAuditItemViewModel() { Name = "Process Events", AuditType = BelbeVia.AuditType.ProcessAgentEvents };
                    processes.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(processes.AuditType, AuditTypeContext.Processes_AuditEvents);
                    viewModels.Add(processes);

                    VirtualizedGridAuditItemViewModel exploit = new VirtualizedGridAuditItemViewModel() { Name = "Exploit Events", AuditType = BelbeVia.AuditType.ExploitAlertsAgentEvents };
                    exploit.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(exploit.AuditType, AuditTypeContext.Processes_AuditEvents);
                    viewModels.Add(exploit);

                    VirtualizedGridAuditItemViewModel networkMonitor = new VirtualizedGridAuditItemViewModel() { Name = "URL Monitor Events", AuditType = BelbeVia.AuditType.UrlMonitorAgentEvents };
                    networkMonitor.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(networkMonitor.AuditType, AuditTypeContext.Processes_AuditEvents);
                    viewModels.Add(networkMonitor);
                }
            }
            return viewModels;
        }

        /// <summary>
        /// Returns the virtualized grid model for the audit type
        /// </summary>
        /// <param name="auditContext"></param>
        /// <returns></returns>
        public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
        {
            // The ProcessTree context turns off both ID filtering and constituent filtering; other
            // contexts keep the model's defaults.
            WhitelistCachedVirtualizedGridViewModel viewModel = new WhitelistCachedVirtualizedGridViewModel();

            // only when we are doing process tree analysis we don't filter by ID
            if (auditContext == AuditTypeContext.ProcessTree)
            {
                viewModel.IDFilterEnabled = false;
                viewModel.ConstituentsFiltered = false;
            }
            // Each process is paired with at most one file. The subquery keeps files whose
            // FromPersistence is '0' and groups by NormalizedPath, leaving one row per path, and
            // that row's file ID is stored in the cache as FilePivotID. The summary hash is cached
            // next to it.
            viewModel.BaseQuery = string.Format(@"SELECT DISTINCT(master.ID) as MasterID, file.ID as FilePivotID , summary.Hash as Hash
                                FROM {0} master
                                LEFT OUTER JOIN Processes parent ON parent.PID = master.ParentPID
                                LEFT OUTER JOIN MRIScores mri ON mri.ProcessID = master.ID
                                LEFT OUTER JOIN ItemSummaries summary ON summary.ID = master.ItemSummaryID
                                LEFT OUTER JOIN 
                                    (SELECT DISTINCT( fileSummary.ID ), fileSummary.NormalizedPath, file.ID as FileID  
                                        FROM ItemSummaries fileSummary
                                        INNER JOIN Files file ON file.ItemSummaryID = fileSummary.ID 
                                        WHERE file.FromPersistence = '0'
                                        GROUP BY fileSummary.NormalizedPath) pivot
                                    ON pivot.NormalizedPath = summary.NormalizedPath
                                LEFT OUTER JOIN Files file ON file.ID = pivot.FileID
                                LEFT OUTER JOIN PEInfos peinfo ON peinfo.FileId = file.ID
                                %WHERE CLAUSE% %SORT CLAUSE%;", MasterTableName);
            // Rejoins Files on the cached FilePivotID rather than repeating the path subquery, so
            // each page shows the same file chosen when the base query ran. mri.Score is selected
            // twice, as Score and as MRI.
            viewModel.PageQuery = string.Format(@"SELECT DISTINCT(c.rowid) as cachID, master.*, summary.*, 
                                file.MD5, file.IsMD5InWhitelist, parent.ProcessName as ParentName, mri.Score, mri.Score as MRI, summary.ID as Summary,
                                peinfo.SignatureExists, peinfo.SignatureVerified, peinfo.SignatureDescription, peinfo.CertificateIssuer, peinfo.CertificateSubject
                                FROM %CACHEDTABLENAME% c 
								INNER JOIN {0} master ON master.ID = c.MasterID
                                LEFT OUTER JOIN Processes parent ON parent.PID = master.ParentPID
                                LEFT OUTER JOIN MRIScores mri ON mri.ProcessID = master.ID 
								LEFT OUTER JOIN ItemSummaries summary ON summary.ID = master.ItemSummaryID
                                LEFT OUTER JOIN Files file ON file.ID = c.FilePivotID
                                LEFT OUTER JOIN PEInfos peinfo ON peinfo.FileID = file.ID
                                %PAGING CLAUSE%", MasterTableName);

            // Web search runs on the selected row's ProcessName.
            viewModel.ContextCommands.Add(
                new WebSearchSelectedItemUserViewModelCommand(viewModel) { Field = "ProcessName", FieldName = "Process" });
            // Queues an acquisition of type Process for the selected row's PID.
            viewModel.ContextCommands.Add(
                new QueueAcquireSelectedItemUserViewModelCommand(viewModel) { Field = "PID", FieldName = "Process Address Space", AcquisitionType = AcquisitionType.Process });

            // configure db properties
            viewModel.ScrollToolTipBindingPath = "[ProcessName]";
            // The dependency is added before CheckAnalysisDependencies runs, so the check sees
            // MRIScoring.
            viewModel.AnalysisDependencies.Add(AnalysisType.MRIScoring);
            viewModel.CheckAnalysisDependencies();
            viewModel.RefreshOnAnalysisCompletion = true;
            return viewModel;
        }
        #endregion
    }
}
