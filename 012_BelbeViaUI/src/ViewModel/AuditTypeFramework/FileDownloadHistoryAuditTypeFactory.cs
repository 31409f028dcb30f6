/*
 * Sets out how file download history records are displayed. The constructor fixes the audit type,
 * the FileDownloadHistory master table, a template dictionary and the two fields used for timeline
 * descriptions. The overrides then build the column set, the details pages and the grid.
 * GetColumnProfiles passes AuditType into the new ColumnProfiles, and the grid takes its queries
 * from the base class's generic helpers.
 */
using System;
using System.Collections.Generic;
using BelbeVia.Core;
using BelbeVia.Data;


namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
    public class FileDownloadHistoryAuditTypeFactory : AuditTypeFactoryBase
    {
        public FileDownloadHistoryAuditTypeFactory()
        {
            AuditType = AuditType.FileDownloadHistory;

            MasterTableName = "FileDownloadHistory";
            // This is a component-style pack path into the BelbeVia.UI assembly, and it names the
            // browser history templates file as this type's dictionary.
            DictionaryLocation = "/BelbeVia.UI;component/AuditTypeFramework/BrowserHistoryAuditTypeTemplates.xaml";
            // FileName gives the short timeline label and SourceURL the longer one. Both are also
            // column names registered in GetColumnProfiles.
            TimeWrinkleDescriptionField = "FileName";
            TimeWrinkleFullDescriptionField = "SourceURL";
        }

        public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
        {
            ColumnProfiles columns = new ColumnProfiles(AuditType, auditContext);

            // The columns are added in groups: tag, download fields, dates, cache and HTTP detail,
            // then browser identity.
            columns.AddColumn(new TagColumnProfile("Tag"));
            
            columns.AddColumn(new ColumnProfile("DownloadType", "Download Type") { Width = 110 });
            columns.AddColumn(new URLColumnProfile("SourceURL", "Source URL"));
            columns.AddColumn(new FilePathColumnProfile("TargetDirectory", "Target Directory"));
            columns.AddColumn(new ColumnProfile("FileName", "File Name"));
            columns.AddColumn(new ByteSizeColumnProfile("MaxBytes", "File Size"));
            columns.AddColumn(new ByteSizeColumnProfile("BytesDownloaded", "Bytes Downloaded"));
            columns.AddColumn(new ColumnProfile("DownloadState", "State") { Width = 110 });

            // The third argument of each date profile is a slash path of the form
            // FileDownloadHistory/field, written out by hand. Renaming a field therefore means
            // editing both strings.
            columns.AddColumn(new DateTimeColumnProfile("StartDate", "Start Date", "FileDownloadHistory/StartDate"));
            columns.AddColumn(new DateTimeColumnProfile("EndDate", "End Date", "FileDownloadHistory/EndDate"));
            columns.AddColumn(new DateTimeColumnProfile("LastAccessedDate", "Last Accessed Date", "FileDownloadHistory/LastAccessedDate"));
            columns.AddColumn(new DateTimeColumnProfile("LastCacheSynchDate", "Last Cache Sync Date", "FileDownloadHistory/LastCacheSyncDate"));
            columns.AddColumn(new DateTimeColumnProfile("LastCheckedDate", "Last Checked Date", "FileDownloadHistory/LastCheckedDate"));

            columns.AddColumn(new DateTimeColumnProfile("LastModifiedDate", "Last Modified Date", "FileDownloadHistory/LastModifiedDate"));
            columns.AddColumn(new BooleanColumnProfile("AutoResume", "Auto Resume"));
            columns.AddColumn(new FilePathColumnProfile("TemporaryPath", "Temporary Path"));
            columns.AddColumn(new ColumnProfile("MIMEType", "MIME Type"));
            // Referrer uses the one-argument constructor, so unlike its neighbours it is given no
            // separate header text here.
            columns.AddColumn(new URLColumnProfile("Referrer"));
            columns.AddColumn(new ColumnProfile("CacheFlags", "Cache Flags"));
            columns.AddColumn(new NumericColumnProfile("CacheHitCount", "Cache Hit Count"));
            columns.AddColumn(new ColumnProfile("FullHTTPHeader", "HTTP Header"));

            columns.AddColumn(new ColumnProfile("BrowserName", "Browser Name") { Width = 120 });
            columns.AddColumn(new ColumnProfile("BrowserVersion", "Browser Version") { Width = 100 });
            columns.AddColumn(new ColumnProfile("Profile", "Profile") { Width = 100 });
            columns.AddColumn(new UsernameColumnProfile("Username", "Username"));

            return columns;
        }

        public override List<IAuditItemViewModel> GetAdditionalDetailsViewModels(AuditTypeContext auditContext)
        {
            // This delegates to the base overload with its flag set to true and adds nothing. The
            // details pages for this type are therefore exactly those the base builds.
            List<IAuditItemViewModel> additional = base.GetAdditionalDetailsViewModels(auditContext, true);
            return additional;
        }

        public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
        {
            CachedVirtualizedGridViewModel gridViewModel = new CachedVirtualizedGridViewModel();
            // Only in the DataSelection context are the ID filter and constituent filtering
            // switched off. Every other context keeps the grid's defaults.
            if (auditContext == AuditTypeContext.DataSelection)
            {
                gridViewModel.IDFilterEnabled = false;
                gridViewModel.ConstituentsFiltered = false;
            }

            gridViewModel.BaseQuery = GetGenericBaseQuery();
            gridViewModel.PageQuery = GetGenericPageQuery();
            // The square-bracket path binds through the row's indexer, so the tooltip shown while
            // scrolling reads the row's SourceURL column.
            gridViewModel.ScrollToolTipBindingPath = "[SourceURL]";
            return gridViewModel;
        }
    }
}
