/*
 * Configures the URLHistory audit type for browser history. It sets the audit type, the master
 * table, the XAML template dictionary and URL as the TimeWrinkleDescriptionField. It defines the
 * grid's columns, with typed profiles for URLs, booleans, counts, dates and user names and a fixed
 * width on some columns. It builds a cached virtualized grid view model over the base class's
 * generic queries. Unlike the Modules factory, it adds no context commands to that grid.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using BelbeVia.Core;
using BelbeVia.Data;


namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
    /// <summary>
    /// Factory class that provides data information regarding the Browser
    /// History Audit Type
    /// </summary>
    public class URLHistoryAuditTypeFactory : AuditTypeFactoryBase
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public URLHistoryAuditTypeFactory()
            : base()
        {
            AuditType = AuditType.URLHistory;
            MasterTableName = "URLHistory";

            // Pack URI of the resource dictionary that holds this audit type's templates, resolved
            // inside the BelbeVia.UI assembly.
            DictionaryLocation = @"/BelbeVia.UI;component/AuditTypeFramework/BrowserHistoryAuditTypeTemplates.xaml";

            // TimeWrinkleDescriptionField is set to the URL column of this table.
            TimeWrinkleDescriptionField = "URL";
        }

        #endregion

        #region Column profiles

        /// <summary>
        /// Gets the column profile for this audit type
        /// </summary>
        /// <param name="auditContext"></param>
        /// <returns></returns>
        public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
        {
            ColumnProfiles safeList = new ColumnProfiles(AuditType, auditContext);

            // Columns given a Width (70, 120, 100) keep that size; the others use the profile
            // default. URL and VisitFrom both use URLColumnProfile.
            safeList.AddColumn(new TagColumnProfile("Tag"));
            safeList.AddColumn(new ColumnProfile("VisitType", "Visit Type") { Width = 70 });
            safeList.AddColumn(new URLColumnProfile("URL"));
            safeList.AddColumn(new ColumnProfile("PageTitle", "Page Title"));
            safeList.AddColumn(new ColumnProfile("Hostname", "Hostname"));
            safeList.AddColumn(new BooleanColumnProfile("Typed"));
            safeList.AddColumn(new URLColumnProfile("VisitFrom", "Visit From"));
            safeList.AddColumn(new NumericColumnProfile("VisitCount", "Visit Count"));
            // Each date column carries a third argument in the form "URLHistory/<field>", pairing
            // the master table name with the column name.
            safeList.AddColumn(new DateTimeColumnProfile("FirstVisitDate", "First Visit Date", "URLHistory/FirstVisitDate"));
            safeList.AddColumn(new DateTimeColumnProfile("LastVisitDate", "Last Visit Date", "URLHistory/LastVisitDate"));
            safeList.AddColumn(new DateTimeColumnProfile("LastVisitDateLocal", "Last Visit Date Local", "URLHistory/LastVisitDateLocal"));
            safeList.AddColumn(new DateTimeColumnProfile("FirstBookmarkDate", "First Bookmark Date", "URLHistory/FirstBookmarkDate"));
            safeList.AddColumn(new BooleanColumnProfile("Hidden", "Hidden"));
            safeList.AddColumn(new ColumnProfile("IndexedContent", "Indexed Content"));
            safeList.AddColumn(new ColumnProfile("Thumbnail"));
            safeList.AddColumn(new ColumnProfile("BrowserName", "Browser Name") { Width = 120 });
            safeList.AddColumn(new ColumnProfile("BrowserVersion", "Browser Version") { Width = 100 });
            safeList.AddColumn(new ColumnProfile("Profile", "Profile") { Width = 100 });
			safeList.AddColumn(new UsernameColumnProfile("Username", "Username"));

            return safeList;
        }

        #endregion

        #region Additional details view models

        public override List<IAuditItemViewModel> GetAdditionalDetailsViewModels(AuditTypeContext auditContext)
        {
            // Uses the base overload with true and returns its list unchanged.
            List<IAuditItemViewModel> viewModels =
            GetAdditionalDetailsViewModels(auditContext, true);


            return viewModels;
        }

        #endregion

        #region Grid

        /// <summary>
        /// Returns a virtualized grid view model
        /// </summary>
        /// <param name="auditContext"></param>
        /// <returns></returns>
        public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
        {
            CachedVirtualizedGridViewModel viewModel = new CachedVirtualizedGridViewModel();

            // As with the other audit types, the Constituents context turns off the ID filter and
            // constituent filtering.
            if (auditContext == AuditTypeContext.Constituents)
            {
                viewModel.IDFilterEnabled = false;
                viewModel.ConstituentsFiltered = false;
            }

            viewModel.BaseQuery = GetGenericBaseQuery();
            viewModel.PageQuery = GetGenericPageQuery();
            // The scroll tooltip shows the row's URL through an indexer binding path.
            viewModel.ScrollToolTipBindingPath = "[URL]";

            return viewModel;
        }

        #endregion
    }
}
