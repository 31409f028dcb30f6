/*
 * Configures the persistence audit type: its master table and XAML template dictionary, its grid
 * columns, its paged grid view model, and its extra detail tabs. A persistence row relates to
 * registry, file and service data. The columns and the three detail tabs follow those three
 * sources. The file, the service path and the service DLL each get the same eight hash, signature
 * and certificate columns. The grid view model depends on MD5 whitelisting analysis. It carries an
 * OR filter over the three whitelist flag fields that are also used as the MD5 columns' fields.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework 
{
    public class PersistenceAuditTypeFactory : AuditTypeFactoryBase
    {
        #region Constructors

        #region Public Constructors

        /// <summary>
        /// Sets the inherited audit type, the master table name and the pack URI of this type's
        /// template dictionary; being in the constructor, these are in place before any other
        /// method of the factory is called.
        /// </summary>
        public PersistenceAuditTypeFactory()
        {
            //Initialize
            this.AuditType = BelbeVia.AuditType.Persistence;
            this.MasterTableName = "PersistenceItems";
            this.DictionaryLocation = "/BelbeVia.UI;component/AuditTypeFramework/PersistenceAuditTypeTemplates.xaml";
        }

        #endregion Public Constructors

        #endregion Constructors

        #region Public Methods
        /// <summary>
        /// Gets column profiles for audit type
        /// </summary>
        /// <param name="auditContext"></param>
        /// <returns></returns>
        public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
        {
            //Build default column profiles
            ColumnProfiles profiles = new ColumnProfiles(AuditType, auditContext);
            // Each profile takes a row field name and then a header label; for example, the field
            // "RegPath" is given the label "Registry Path".
            profiles.AddColumn(new TagColumnProfile("Tag", "Tag"));
            // Only some columns get an explicit Width, of 100 or 200; the rest keep whatever the
            // profile class defaults to.
            profiles.AddColumn(new ColumnProfile("PersistenceType", "Persistence Type") { Width = 100 });
            // The profile class is chosen by the kind of data the field holds, such as registry
            // paths, file paths, flags, timestamps or user names.
            profiles.AddColumn(new RegistryPathColumnProfile("RegPath", "Registry Path"));
            profiles.AddColumn(new FilePathColumnProfile("FilePath", "File Path"));
            profiles.AddColumn(new ColumnProfile("ServiceName", "Service Name"));
            profiles.AddColumn(new FilePathColumnProfile("LinkFilePath", "Link File Path"));
            profiles.AddColumn(new BooleanColumnProfile("HasRegistry", "Registry"));
            profiles.AddColumn(new BooleanColumnProfile("HasFile", "File"));
            profiles.AddColumn(new BooleanColumnProfile("HasService", "Service"));
            profiles.AddColumn(new DateTimeColumnProfile("RegModified", "Registry Modified"));
            profiles.AddColumn(new ColumnProfile("RegContext", "Registry Context") { Width = 200 });
            profiles.AddColumn(new UsernameColumnProfile("RegOwner", "Registry Owner"));
            profiles.AddColumn(new ColumnProfile("RegText", "Registry Text Value") { Width = 200 });
            profiles.AddColumn(new ColumnProfile("RegValue", "Registry Value") { Width = 100 });
            profiles.AddColumn(new DateTimeColumnProfile("FileCreated", "File Created"));
            profiles.AddColumn(new DateTimeColumnProfile("FileModified", "File Modified"));
            profiles.AddColumn(new DateTimeColumnProfile("FileAccessed", "File Accessed"));
            profiles.AddColumn(new DateTimeColumnProfile("FileChanged", "File Changed"));
            profiles.AddColumn(new UsernameColumnProfile("FileOwner", "File Owner"));
            // The MD5 profile's field is the whitelist flag, and MD5ColumnAlias names the field
            // with the hash itself, here FileMD5. The same pairing repeats for ServicePath and
            // ServiceDLL.
            profiles.AddColumn(new MD5ColumnProfile("FileIsMD5InWhitelist", "File MD5") { MD5ColumnAlias = "FileMD5" });
            profiles.AddColumn(new SHA1ColumnProfile("FileSHA1", "File SHA1"));
            profiles.AddColumn(new SHA256ColumnProfile("FileSHA256", "File SHA256"));
            profiles.AddColumn(new BooleanColumnProfile("FileSignatureExists", "File Signature Exists"));
            profiles.AddColumn(new BooleanColumnProfile("FileSignatureVerified", "File Signature Verified"));
            profiles.AddColumn(new ColumnProfile("FileSignatureDescription", "File Signature Description"));
            profiles.AddColumn(new ColumnProfile("FileCertificateIssuer", "File Certificate Issuer"));
            profiles.AddColumn(new ColumnProfile("FileCertificateSubject", "File Certificate Subject"));
            // The service group comes after the file group. The service path and service DLL
            // blocks then repeat the file group's eight columns, from MD5 through certificate
            // subject, in the same order.
            profiles.AddColumn(new ColumnProfile("ServiceDescriptiveName", "Service Descriptive Name"));
            profiles.AddColumn(new FilePathColumnProfile("ServicePath", "Service Path"));
            profiles.AddColumn(new ColumnProfile("ServiceArguments", "Service Arguments") { Width = 200 });
            profiles.AddColumn(new ColumnProfile("ServiceStatus", "Service Status"));
            profiles.AddColumn(new ColumnProfile("ServiceMode", "Service Mode"));
            profiles.AddColumn(new FilePathColumnProfile("ServiceDLL", "Service DLL"));
            profiles.AddColumn(new UsernameColumnProfile("ServiceStartedAs", "Service Started As"));
            profiles.AddColumn(new MD5ColumnProfile("ServicePathIsMD5InWhitelist", "Service Path MD5") { MD5ColumnAlias = "ServicePathMD5" });
            profiles.AddColumn(new SHA1ColumnProfile("ServicePathSHA1", "Service Path SHA1"));
            profiles.AddColumn(new SHA256ColumnProfile("ServicePathSHA256", "Service Path SHA256"));
            profiles.AddColumn(new BooleanColumnProfile("ServicePathSignatureExists", "Service Path Signature Exists"));
            profiles.AddColumn(new BooleanColumnProfile("ServicePathSignatureVerified", "Service Path Signature Verified"));
            profiles.AddColumn(new ColumnProfile("ServicePathSignatureDescription", "Service Path Signature Description"));
            profiles.AddColumn(new ColumnProfile("ServicePathCertificateIssuer", "Service Path Certificate Issuer"));
            profiles.AddColumn(new ColumnProfile("ServicePathCertificateSubject", "Service Path Certificate Subject"));
            profiles.AddColumn(new MD5ColumnProfile("ServiceDLLIsMD5InWhitelist", "Service DLL MD5") { MD5ColumnAlias = "ServiceDLLMD5" });
            profiles.AddColumn(new SHA1ColumnProfile("ServiceDLLSHA1", "Service DLL SHA1"));
            profiles.AddColumn(new SHA256ColumnProfile("ServiceDLLSHA256", "Service DLL SHA256"));
            profiles.AddColumn(new BooleanColumnProfile("ServiceDLLSignatureExists", "Service DLL Signature Exists"));
            profiles.AddColumn(new BooleanColumnProfile("ServiceDLLSignatureVerified", "Service DLL Signature Verified"));
            profiles.AddColumn(new ColumnProfile("ServiceDLLSignatureDescription", "Service DLL Signature Description"));
            profiles.AddColumn(new ColumnProfile("ServiceDLLCertificateIssuer", "Service DLL Certificate Issuer"));
            profiles.AddColumn(new ColumnProfile("ServiceDLLCertificateSubject", "Service DLL Certificate Subject"));

            return profiles;
        }

        /// <summary>
        /// Gets the instance to paginated grid view model.
        /// </summary>
        /// <param name="auditContext"></param>
        /// <returns></returns>
        public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
        {
            // The whitelist-aware grid view model is created first and then configured step by
            // step before it is returned.
            WhitelistCachedVirtualizedGridViewModel viewModel = new WhitelistCachedVirtualizedGridViewModel();
            // Only for the All context are ID filtering and constituent filtering switched off;
            // every other context keeps the view model's own settings.
            if (auditContext == AuditTypeContext.All)
            {
                viewModel.IDFilterEnabled = false;
                viewModel.ConstituentsFiltered = false;
            }
            // The base and page queries come from the base factory's generic builders and are not
            // changed here.
            viewModel.BaseQuery = GetGenericBaseQuery();
            viewModel.PageQuery = GetGenericPageQuery();
            // This WPF indexer binding path reads the PersistenceType entry of each row for the
            // scroll tooltip.
            viewModel.ScrollToolTipBindingPath = "[PersistenceType]";
            // The dependency is added before CheckAnalysisDependencies, so the check sees MD5
            // whitelisting. RefreshOnAnalysisCompletion is then set to true, which the timeline
            // factory does not do.
            viewModel.AnalysisDependencies.Add(Data.AnalysisType.MD5Whitelisting);
            viewModel.CheckAnalysisDependencies();
            viewModel.RefreshOnAnalysisCompletion = true;
            // The three conditions are joined with OR, so a row passes when any of its whitelist
            // flags is not true. For example, a whitelisted file MD5 with a non-whitelisted
            // service path passes, while a row with all three flags true does not.
            ComplexFilterSpec fltr = new ComplexFilterSpec();
            fltr.FilterCondition = FilterCondition.OR;
            fltr.Filters.Add(new SimpleFilterSpec() { FilterField = "FileIsMD5InWhitelist", FilterOperator = FilterOperator.NotEqual, FilterValue = true });
            fltr.Filters.Add(new SimpleFilterSpec() { FilterField = "ServicePathIsMD5InWhitelist", FilterOperator = FilterOperator.NotEqual, FilterValue = true });
            fltr.Filters.Add(new SimpleFilterSpec() { FilterField = "ServiceDLLIsMD5InWhitelist", FilterOperator = FilterOperator.NotEqual, FilterValue = true });
            viewModel.WhitelistFilter = fltr;
            // The whitelist filter is still assigned, but the options to change it are hidden from
            // the user.
            viewModel.ShowWhitelistFilterOptions = false;

            return viewModel;
        }

        /// <summary>
        /// Gets the additional view models to display in the 
        /// default view.
        /// </summary>
        /// <param name="auditContext"></param>
        /// <returns></returns>
        public override List<IAuditItemViewModel> GetAdditionalDetailsViewModels(AuditTypeContext auditContext)
        {
            // The base list, built with the flag set to true, comes first. The Registry, File and
            // Service tabs are appended after it in that order.
            List<IAuditItemViewModel> tabItemViewModels = base.GetAdditionalDetailsViewModels(auditContext, true);
            //Registry
            tabItemViewModels.Add(new AuditItemViewModel()
            {
                Name = "Registry",
                UpdateQuery = string.Format("SELECT registry.* FROM RegistryKeys registry INNER JOIN PersistenceRelations persist ON persist.RegistryID = registry.ID WHERE persist.PersistenceID = @RowID;"), 
                AuditType = AuditType.Registry
            });

            //File
            tabItemViewModels.Add(new AuditItemViewModel()
            {
                Name = "File",
                UpdateQuery = string.Format("SELECT file.* FROM Files file INNER JOIN PersistenceRelations persist ON persist.FileID = file.ID WHERE persist.PersistenceID = @RowID;"),
                AuditType = AuditType.Files
            });

            //Service
            tabItemViewModels.Add(new AuditItemViewModel()
            {
                Name = "Service",
                UpdateQuery = string.Format("SELECT service.* FROM Services service INNER JOIN PersistenceRelations persist ON persist.ServiceID = service.ID WHERE persist.PersistenceID = @RowID;"), 
                AuditType = AuditType.Services
            });
            
            return tabItemViewModels;
        }
        #endregion Public Methods
    }
}
