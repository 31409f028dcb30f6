/*
 * Configures how process memory sections are shown. The grid has columns for hashes, signatures,
 * protection and region layout, and a whitelist filter that picks sections by file MD5 or, when no
 * MD5 is present, by memory MD5. Section rows are joined to MRISections for count and trust
 * status, to their process, and to their item summary. The details view pairs a page that adds PE
 * info with Exports, Imports and Found In tabs. Those tabs get their grids from the shared factory
 * in the Processes context.
 */
namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using BelbeVia.Core;
    using BelbeVia.Data;
    using BelbeVia.UI.Commands;
    using Xceed.Wpf.DataGrid;

    /// <summary>
    /// Factory that defines properties of ProcessSections audit type
    /// </summary>
    public class ProcessSectionsAuditTypeFactory : AuditTypeFactoryBase
    {
        /// <summary>
        /// Initializes a new instance of the ProcessSectionsAuditTypeFactory class
        /// </summary>
        public ProcessSectionsAuditTypeFactory()
        {
            this.AuditType = AuditType.ProcessSections;
            this.MasterTableName = "ProcessSections";
            // The same template resource path is used by the processes and process tree factories.
            this.DictionaryLocation = "/BelbeVia.UI;component/AuditTypeFramework/ProcessAuditTypeTemplates.xaml";
        }

        #region AuditTypeFactory methods

        /// <summary>
        /// Returns a list of column profiles appropriate for this audit type
        /// </summary>
        /// <param name="auditContext"></param>
        /// <returns></returns>
        public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
        {
            ColumnProfiles profiles = new ColumnProfiles(this.AuditType, auditContext);
            profiles.AddColumn(new TrustStatusColumnProfile("TrustStatus", "Trust Status", false));
            profiles.AddColumn(new FilePathColumnProfile("SectionName", "Section Name"));
            profiles.AddColumn(new NumericColumnProfile("SectionCount", "Count") { Width = 50 });
            // The two MD5 columns are bound to the whitelist flags, not to the hash values; the
            // second carries an alias through MD5ColumnAlias.
            profiles.AddColumn(new MD5ColumnProfile("IsMD5InWhitelist", "MD5"));
            profiles.AddColumn(new MD5ColumnProfile("IsMemD5InWhitelist", "MemD5") { MD5ColumnAlias = "MemD5" });
            profiles.AddColumn(new SHA1ColumnProfile("SHA1", "SHA1"));
            profiles.AddColumn(new SHA256ColumnProfile("SHA256", "SHA256"));

            profiles.AddColumn(new BooleanColumnProfile("SignatureExists", "Signature Exists"));
            profiles.AddColumn(new BooleanColumnProfile("SignatureVerified", "Signature Verified"));
            profiles.AddColumn(new ColumnProfile("SignatureDescription", "Signature Description"));
            profiles.AddColumn(new ColumnProfile("CertificateIssuer", "Certificate Issuer"));
            profiles.AddColumn(new ColumnProfile("CertificateSubject", "Certificate Subject"));
            profiles.AddColumn(new BooleanColumnProfile("Injected", "Injected"));
            profiles.AddColumn(new ColumnProfile("Protection", "Protection"));
            profiles.AddColumn(new HexColumnProfile("RegionStart", "Region Start"));
            profiles.AddColumn(new ByteSizeColumnProfile("RegionSize", "Region Size"));
            profiles.AddColumn(new HexColumnProfile("RawFlags", "Raw Flags"));
            profiles.AddColumn(new BooleanColumnProfile("Mapped", "Mapped"));
            // SectionCount comes from MRISections through a left join in the base query, so rows
            // without MRI data still appear, with no count.
            profiles.SortField = "SectionCount";
            profiles.SortDirection = ListSortDirection.Ascending;

            // In the Processes context this grid is the Sections tab of one process, so the
            // process name and PID columns would be the same on every row.
            if (auditContext != AuditTypeContext.Processes)
            {
                profiles.AddColumn(new ColumnProfile("ProcessName", "ProcessName") { Width = 125 });
                profiles.AddColumn(new PIDColumnProfile("PID", "PID"));
            }

            return profiles;
        }

        /// <summary>
        /// Returns the details model for the audit item
        /// </summary>
        /// <returns></returns>
        public override IAuditItemViewModel GetDetailsViewModel(AuditTypeContext auditContext)
        {
            PagedAuditItemViewModel paged = new PagedAuditItemViewModel();
            // Loads one section by its ID through @RowID. The left joins add the process name, the
            // PID, and the PE info rows linked by ProcessSectionID, and still return the section
            // when either is missing.
            paged.Pages.Add(new AuditItemViewModel() { Name = "Details", UpdateQuery = string.Format(@"SELECT master.*, process.ProcessName, process.PID, peinfo.* FROM {0} master 
            LEFT OUTER JOIN Processes process ON process.ID = master.ProcessID 
            LEFT OUTER JOIN PEInfos peinfo ON  peinfo.ProcessSectionID = master.ID
            WHERE master.ID = @RowID", MasterTableName), AuditType = this.AuditType, });
            // The returned list is null-checked before its tabs are appended after the Details
            // page.
            List<IAuditItemViewModel> addtitionalViewModels = GetAdditionalDetailsViewModels(auditContext);
            if (addtitionalViewModels != null)
            {
                foreach (IAuditItemViewModel viewmodel in addtitionalViewModels)
                {
                    paged.Pages.Add(viewmodel);
                }
            }
            return paged;
        }

        /// <summary>
        /// Returns the additional details models for the audit item
        /// </summary>
        /// <returns></returns>
        public override List<IAuditItemViewModel> GetAdditionalDetailsViewModels(AuditTypeContext auditContext)
        {
            // The base list comes first; the Exports, Imports and Found In tabs are then appended
            // in that order.
            List<IAuditItemViewModel> viewModels = base.GetAdditionalDetailsViewModels(auditContext);
            VirtualizedGridAuditItemViewModel exports = new VirtualizedGridAuditItemViewModel() { Name = "Exports", AuditType = BelbeVia.AuditType.ProcessSectionExports };
            // These grids are requested in the Processes context, which the exports and imports
            // factories shown here ignore when building their grids.
            exports.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(exports.AuditType, AuditTypeContext.Processes);
            viewModels.Add(exports);

            VirtualizedGridAuditItemViewModel imports = new VirtualizedGridAuditItemViewModel() { Name = "Imports", AuditType = BelbeVia.AuditType.ProcessSectionImports };
            imports.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(imports.AuditType, AuditTypeContext.Processes);
            viewModels.Add(imports);

            SectionFoundInAuditItemViewModel foundin = new SectionFoundInAuditItemViewModel() { Name = "Found In", AuditType = BelbeVia.AuditType.ProcessSectionFoundIn };
            foundin.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(foundin.AuditType, AuditTypeContext.Processes);
            viewModels.Add(foundin);

            return viewModels;
        }

        /// <summary>
        /// Returns the virtualized grid model for the audit type
        /// </summary>
        /// <param name="auditContext"></param>
        /// <returns></returns>
        public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
        {
            WhitelistCachedVirtualizedGridViewModel viewModel = new WhitelistCachedVirtualizedGridViewModel();

            // In the ProcessTree context, constituent filtering is turned off; in every other
            // context it keeps whatever default the model has.
            if (auditContext == AuditTypeContext.ProcessTree)
            {
                viewModel.ConstituentsFiltered = false;
            }

            // Disabled only when the grid is the Sections tab under a process; other contexts
            // allow opening details.
            viewModel.IsDetailsEnabled = auditContext != AuditTypeContext.Processes;
            viewModel.IsTagMenuEnabled = false;
            // The MRISections, process and item summary joins make their columns available to the
            // substituted where and sort clauses. DISTINCT over the ID pair collapses duplicates
            // produced by those joins.
            viewModel.BaseQuery = @"SELECT DISTINCT(master.ID) as MasterID, parent.ID as ParentID FROM 
            ProcessSections master 
            LEFT OUTER JOIN MRISections mri ON mri.ProcessSectionID = master.ID 
            LEFT OUTER JOIN Processes parent ON parent.ID = master.ProcessID 
            LEFT OUTER JOIN ItemSummaries summary ON summary.ID = master.ItemSummaryID
            %WHERE CLAUSE% %SORT CLAUSE%;";
            // Adds all summary columns and exposes the summary ID as Summary, alongside the MRI
            // count, trust status and process identity.
            viewModel.PageQuery = @"SELECT DISTINCT(c.rowid) as cachID, master.*, summary.*, summary.ID as Summary, 
             mri.SectionCount, mri.TrustStatus, parent.ProcessName, parent.PID FROM 
             %CACHEDTABLENAME% c 
            INNER JOIN ProcessSections master ON master.ID = c.MasterID 
            LEFT OUTER JOIN MRISections mri ON mri.ProcessSectionID = master.ID 
            LEFT OUTER JOIN Processes parent ON parent.ID = master.ProcessID 
            LEFT OUTER JOIN ItemSummaries summary ON summary.ID = master.ItemSummaryID
            %PAGING CLAUSE%";

            viewModel.ScrollToolTipBindingPath = "[SectionName]";

            // A section passes the whitelist filter when its file MD5 exists and is not
            // whitelisted, or when it has no MD5 and its memory MD5 is not whitelisted. For
            // example, a row with MD5 null and IsMemD5InWhitelist false matches through the second
            // branch only.
            ComplexFilterSpec whitelistspecMD5 = new ComplexFilterSpec() { FilterCondition = FilterCondition.AND };
            whitelistspecMD5.Filters.Add(new SimpleFilterSpec() { FilterField = "IsMD5InWhitelist", FilterOperator = FilterOperator.Equal, FilterValue = false });
            whitelistspecMD5.Filters.Add(new SimpleFilterSpec() { FilterField = "MD5", FilterOperator = FilterOperator.NotNull });

            ComplexFilterSpec whitelistspecMemD5 = new ComplexFilterSpec() { FilterCondition = FilterCondition.AND };
            whitelistspecMemD5.Filters.Add(new SimpleFilterSpec() { FilterField = "IsMemD5InWhitelist", FilterOperator = FilterOperator.Equal, FilterValue = false });
            whitelistspecMemD5.Filters.Add(new SimpleFilterSpec() { FilterField = "MD5", FilterOperator = FilterOperator.IsNull });

            ComplexFilterSpec whitelistspec = new ComplexFilterSpec() { FilterCondition = FilterCondition.OR };
            whitelistspec.Filters.Add(whitelistspecMD5);
            whitelistspec.Filters.Add(whitelistspecMemD5);

            viewModel.WhitelistFilter = whitelistspec;
            viewModel.AnalysisDependencies.Add(AnalysisType.MRIScoring);
            viewModel.AnalysisDependencies.Add(AnalysisType.MRIScoring);
            // CheckAnalysisDependencies runs after the dependency list is filled.
            viewModel.CheckAnalysisDependencies();
            viewModel.RefreshOnAnalysisCompletion = true;
            return viewModel;
        }
        #endregion
    }
}
