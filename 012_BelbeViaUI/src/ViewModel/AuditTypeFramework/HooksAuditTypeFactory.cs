/*
 * Describes the hooks audit type to the UI framework. The constructor fixes the audit type, the
 * master table and the resource dictionary. The framework then asks the factory for the grid's
 * column profiles, its detail view models and a virtualized grid view model. Paging works in two
 * steps. A base query picks distinct master IDs and summary hashes. A page query reads a cached
 * table of MasterID values and joins each row back to the Hooks table, trust status and item
 * summaries. MasterTableName is set in the constructor and formatted into both queries.
 */
using System.Collections.Generic;
using BelbeVia.Data;
using Xceed.Wpf.DataGrid;
using BelbeVia.UI.Commands;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
    /// <summary>
    /// Audit type factory for hooks; each Get method builds new objects on every call and keeps no
    /// per-call state.
    /// </summary>
    public class HooksAuditTypeFactory : AuditTypeFactoryBase
    {
        public HooksAuditTypeFactory()
        {
            // These three values are read later: MasterTableName is substituted for {0} in both
            // grid queries.
            AuditType = AuditType.Hooks;
            MasterTableName = "Hooks";
            DictionaryLocation = "/BelbeVia.UI;component/AuditTypeFramework/HookAuditTypeTemplates.xaml";
        }

        /// <summary>
        /// Builds a new ColumnProfiles for the given context. HookingAddress uses HexColumnProfile,
        /// so it is typed as long and exported through HexConverter. Both module columns use
        /// FilePathColumnProfile, which sets a default width of 350.
        /// </summary>
        public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
        {
            var profiles = new ColumnProfiles(AuditType, auditContext);
            profiles.AddColumn(new TagColumnProfile("Tag"));
            profiles.AddColumn(new TrustStatusColumnProfile("TrustStatus", "Trust Status", false));
            profiles.AddColumn(new ColumnProfile("HookedFunction", "Hooked Function") { Width = 175.0 });
            profiles.AddColumn(new FilePathColumnProfile("HookingModule","Hooking Module"));
            profiles.AddColumn(new FilePathColumnProfile("HookedModule", "Hooked Module"));
            profiles.AddColumn(new ColumnProfile("HookDescription", "Hook Description") { Width = 115.0 });
            profiles.AddColumn(new HexColumnProfile("HookingAddress","Hooking Address"));
            profiles.AddColumn(new BooleanColumnProfile("HookedSignatureExists", "Hooked Signature Exists"));
            profiles.AddColumn(new BooleanColumnProfile("HookedSignatureVerified", "Hooked Signature Verified"));
            profiles.AddColumn(new ColumnProfile("HookedSignatureDescription ", "Hooked Signature Description"));
            profiles.AddColumn(new ColumnProfile("HookedCertificateIssuer", "Hooked Certificate Issuer"));
            profiles.AddColumn(new ColumnProfile("HookedCertificateSubject", "Hooked Certificate Subject"));
            profiles.AddColumn(new BooleanColumnProfile("HookingSignatureExists", "Hooking Signature Exists"));
            profiles.AddColumn(new BooleanColumnProfile("HookingSignatureVerified", "Hooking Signature Verified"));
            profiles.AddColumn(new ColumnProfile("HookingSignatureDescription ", "Hooking Signature Description"));
            profiles.AddColumn(new ColumnProfile("HookingCertificateIssuer", "Hooking Certificate Issuer"));
            profiles.AddColumn(new ColumnProfile("HookingCertificateSubject", "Hooking Certificate Subject")); 
            return profiles;
        }

        public override List<IAuditItemViewModel> GetAdditionalDetailsViewModels(AuditTypeContext auditContext)
        {
            // Uses the base class overload that takes an extra flag, passing true.
            var retLis = base.GetAdditionalDetailsViewModels(auditContext, true);
            return retLis;
        }

        public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
        {
            var viewModel = new CachedVirtualizedGridViewModel();

            // In the MRIDetail context, both the ID filter and constituent filtering are switched
            // off for this grid.
            if (auditContext == AuditTypeContext.MRIDetail)
            {
                viewModel.IDFilterEnabled = false;
                viewModel.ConstituentsFiltered = false;
            }

            // The %WHERE CLAUSE% and %SORT CLAUSE% placeholders are left in the string for the
            // view model to fill. The LEFT OUTER JOINs keep hooks that have no trust row or no
            // summary row. The trust join sits here so that filtering and sorting can reference
            // trust columns.
            viewModel.BaseQuery =
                string.Format(
                    "SELECT DISTINCT(master.ID) as MasterID  , summary.Hash as Hash FROM {0} master " +
                    "LEFT OUTER JOIN HookTrustStatus trust ON trust.HookID = master.ID " +
                    "LEFT OUTER JOIN ItemSummaries summary ON summary.ID = master.ItemSummaryID " +
                    "%WHERE CLAUSE% %SORT CLAUSE%;", MasterTableName);

            // The page query selects from %CACHEDTABLENAME%, joining on c.MasterID, the alias the
            // base query gives master.ID. It returns the cache rowid, all hook and summary
            // columns, and the trust status for one page, with paging left to %PAGING CLAUSE%.
            viewModel.PageQuery =
                string.Format(
                    "SELECT DISTINCT(c.rowid) as cachID, master.*, summary.*, trust.TrustStatus, summary.ID as Summary FROM %CACHEDTABLENAME% c " +
                    "INNER JOIN {0} master ON master.ID = c.MasterID " +
                    "LEFT OUTER JOIN HookTrustStatus trust ON trust.HookID = master.ID " +
                    "LEFT OUTER JOIN ItemSummaries summary ON summary.ID = master.ItemSummaryID " +
                    "%PAGING CLAUSE%", MasterTableName);

            // Two driver-acquisition context commands are added, one per module column. Each Field
            // value matches a column alias from GetColumnProfiles, so the command reads the chosen
            // row's module path from that column.
            viewModel.ContextCommands.Add(new QueueAcquireSelectedItemUserViewModelCommand(viewModel) { Field = "HookedModule",
            FieldName = "Hooked Driver", AcquisitionType = AcquisitionType.Driver});
            viewModel.ContextCommands.Add(new QueueAcquireSelectedItemUserViewModelCommand(viewModel) { Field = "HookingModule",
            FieldName = "Hooking Driver", AcquisitionType = AcquisitionType.Driver});
            // The indexer path binds the scroll tooltip to the HookedModule column of the row.
            viewModel.ScrollToolTipBindingPath = "[HookedModule]";
            // The HookTrustStatus analysis fills the table joined as trust. It is added before
            // CheckAnalysisDependencies so the check includes it, and the grid reloads when
            // analysis completes.
            viewModel.AnalysisDependencies.Add(AnalysisType.HookTrustStatus);
            viewModel.CheckAnalysisDependencies();
            viewModel.RefreshOnAnalysisCompletion = true;
            return viewModel;
        }
    }
}
