/*
 * Describes how service records are shown: the grid columns, the extra detail pages and the
 * top-level grid view model with its MD5 whitelist filter. The constructor fixes the audit type,
 * master table and template dictionary that the other methods run against. GetColumnProfiles lists
 * the fields for services and their two binaries, the service path and the service DLL.
 * GetAdditionalDetailsViewModels extends the base detail pages with linked persistence items and a
 * nested descriptions grid. GetVirtualizedGridViewModel builds a cached grid that depends on MD5
 * whitelisting analysis and carries a filter on the two whitelist flags.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using BelbeVia.Data;
using BelbeVia.Core;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
    /// <summary>
    /// Represents the factory that manages all components of the Service audit type
    /// </summary>
    public class ServiceAuditTypeFactory : AuditTypeFactoryBase
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public ServiceAuditTypeFactory() : base()
        {
            // GetColumnProfiles hands this value to ColumnProfiles, so it must be set here before
            // any profile is built.
            this.AuditType = AuditType.Services;
            this.MasterTableName = "Services";
            // This is the same pack URI that ServiceDescriptionAuditTypeFactory uses, so both
            // types draw templates from one dictionary.
            DictionaryLocation = "/BelbeVia.UI;component/AuditTypeFramework/PersistenceAuditTypeTemplates.xaml";
        }
        #endregion

        #region AuditType Definition
        /// <summary>
        /// Returns the ColumnProfiles associated with this AuditType
        /// </summary>
        /// <param name="auditContext"></param>
        /// <returns></returns>
        public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
        {
            // setup the profile
            ColumnProfiles result = new ColumnProfiles(this.AuditType, auditContext);
            // Each profile's first argument is a field name used elsewhere in this file, such as
            // Name in the tooltip path and the IsMD5InWhitelist fields in the whitelist filter.
            result.AddColumn(new TagColumnProfile("Tag"));
            result.AddColumn(new ColumnProfile("Name", "Name") { Width = 120.0 });
            result.AddColumn(new ColumnProfile("DescriptiveName", "Descriptive Name") { Width = 250.0 });
            result.AddColumn(new ColumnProfile("Description", "Description") { Width = 350.0 });
            result.AddColumn(new FilePathColumnProfile("Path", "Path"));
            result.AddColumn(new ColumnProfile("Arguments") { Width = 200.0 });
            result.AddColumn(new ColumnProfile("ServiceStatus", "Status") { Width = 150.0 });
            result.AddColumn(new ColumnProfile("Mode", "Mode") { Width = 150.0 });
            result.AddColumn(new ColumnProfile("ServiceType", "Type") { Width = 160.0 });
            result.AddColumn(new FilePathColumnProfile("ServiceDLL", "Service DLL"));
            result.AddColumn(new UsernameColumnProfile("StartedAs", "Started As"));
            result.AddColumn(new PIDColumnProfile("PID"));
            result.AddColumn(new BooleanColumnProfile("FromPersistence", "Persistence"));
            // The column is keyed on the whitelist flag, with MD5ColumnAlias naming the separate
            // PathMD5 field; the same flag is what the whitelist filter tests.
            result.AddColumn(new MD5ColumnProfile("PathIsMD5InWhitelist", "Path MD5") { MD5ColumnAlias="PathMD5"});
            result.AddColumn(new SHA1ColumnProfile("PathSHA1", "Path SHA1"));
            result.AddColumn(new SHA256ColumnProfile("PathSHA256", "Path SHA256"));
            // The service DLL hash columns mirror the path set, so each binary gets MD5, SHA1 and
            // SHA256 columns.
            result.AddColumn(new MD5ColumnProfile("ServiceDLLIsMD5InWhitelist", "Service DLL MD5") { MD5ColumnAlias = "ServiceDLLMD5" });
            result.AddColumn(new SHA1ColumnProfile("ServiceDLLSHA1", "Service DLL SHA1"));
            result.AddColumn(new SHA256ColumnProfile("ServiceDLLSHA256", "Service DLL SHA256"));
            // Signature and certificate fields come in matching Path and ServiceDLL groups of
            // five.
            result.AddColumn(new BooleanColumnProfile("PathSignatureExists", "Path Signature Exists"));
            result.AddColumn(new BooleanColumnProfile("PathSignatureVerified", "Path Signature Verified"));
            result.AddColumn(new ColumnProfile("PathSignatureDescription", "Path Signature Description"));
            result.AddColumn(new ColumnProfile("PathCertificateIssuer", "Path Certificate Issuer"));
            result.AddColumn(new ColumnProfile("PathCertificateSubject", "Path Certificate Subject"));
            result.AddColumn(new BooleanColumnProfile("ServiceDLLSignatureExists", "Service DLL Signature Exists"));
            result.AddColumn(new BooleanColumnProfile("ServiceDLLSignatureVerified", "Service DLL Signature Verified"));
            result.AddColumn(new ColumnProfile("ServiceDLLSignatureDescription", "Service DLL Signature Description"));
            result.AddColumn(new ColumnProfile("ServiceDLLCertificateIssuer", "Service DLL Certificate Issuer"));
            result.AddColumn(new ColumnProfile("ServiceDLLCertificateSubject", "Service DLL Certificate Subject"));

            // done
            return result;
        }

        /// <summary>
        /// Returns a list of ViewModels that provide additional details for this AuditType
        /// </summary>
        /// <param name="auditContext"></param>
        /// <returns></returns>
        public override List<IAuditItemViewModel> GetAdditionalDetailsViewModels(AuditTypeContext auditContext)
        {
            // get the default set
            List<IAuditItemViewModel> result = base.GetAdditionalDetailsViewModels(auditContext, true);

            // add the persistence item models
            result.Add(new AuditItemViewModel()
            {
                Name = "Persistence",
                UpdateQuery = "SELECT persist.* FROM PersistenceItems persist INNER JOIN PersistenceRelations relation ON relation.PersistenceID = persist.ID WHERE relation.ServiceID = @RowID",
                AuditType = AuditType.Persistence
            });

            // add the descriptions view model   
            VirtualizedGridAuditItemViewModel descriptionsView = new VirtualizedGridAuditItemViewModel()
            {
                Name = "Descriptions",
                AuditType = AuditType.ServiceDescriptions                
            };
            // Details context is passed whatever auditContext this method received, so the nested
            // grid is always built for the details view.
            descriptionsView.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(descriptionsView.AuditType, AuditTypeContext.Details);
            result.Add(descriptionsView);

            // Pages keep the base set first, then Persistence, then Descriptions.
            return result;
        }

        /// <summary>
        /// Returns the WPF/Avalon VirtualizedGridViewModel that represents the top-level DataGrid associated with this AuditType
        /// </summary>
        /// <param name="auditContext"></param>
        /// <returns></returns>
        public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
        {
            // create the base class item
            WhitelistCachedVirtualizedGridViewModel gridViewModel = new WhitelistCachedVirtualizedGridViewModel();

            // if this is our custom inventory view (showed as missing items), disable filtering by id and constituents
            if (auditContext == AuditTypeContext.Custom)
            {
                gridViewModel.IDFilterEnabled = false;
                gridViewModel.ConstituentsFiltered = false;
            }

            // setup the base class's queries
            gridViewModel.BaseQuery = base.GetGenericBaseQuery();
            // Both queries come from base helpers; unlike the descriptions factory, no SQL text is
            // written here.
            gridViewModel.PageQuery = base.GetGenericPageQuery();

            // make sure we hook into this datagrid's whitelisting features
            gridViewModel.ScrollToolTipBindingPath = "[Name]";

            // setup the analysis dependencies
            gridViewModel.AnalysisDependencies.Add(AnalysisType.MD5Whitelisting);
            // The check runs after the dependency is added, so it covers MD5Whitelisting.
            gridViewModel.CheckAnalysisDependencies();
            // Paired with the dependency above, this reloads rows after whitelisting analysis
            // finishes, so the flags the filter reads are current.
            gridViewModel.RefreshOnAnalysisCompletion = true;

            // we need to set the whitelist filtering
            ComplexFilterSpec whitelistFilter = new ComplexFilterSpec()
            {
                FilterCondition = FilterCondition.OR
            };
                       
            // With OR, a row matches when either flag is not true. For example,
            // PathIsMD5InWhitelist true and ServiceDLLIsMD5InWhitelist false matches through the
            // second test; only a row with both flags true fails both.
            whitelistFilter.Filters.Add(new SimpleFilterSpec()
            {
                FilterField = "PathIsMD5InWhitelist",
                FilterOperator = FilterOperator.NotEqual,
                FilterValue = true
            });

            // This is the second half of the OR and tests the service DLL flag in the same way as
            // the path flag.
            whitelistFilter.Filters.Add(new SimpleFilterSpec()
            {
                FilterField = "ServiceDLLIsMD5InWhitelist",
                FilterOperator = FilterOperator.NotEqual,
                FilterValue = true
            });

            // The filter is stored as the grid's WhitelistFilter rather than applied here; the
            // grid view model decides when to use it.
            gridViewModel.WhitelistFilter = whitelistFilter;

            // done
            return gridViewModel;
        }
        #endregion
    }
}
