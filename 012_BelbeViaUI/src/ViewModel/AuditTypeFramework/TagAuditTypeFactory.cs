using System;
using BelbeVia.Core;
using BelbeVia.Data;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.DataGrid;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
    /// <summary>
    /// Grid definition for tagged or commented items, shown as one heterogeneous list drawn from
    /// ItemSummaries rather than a single audit table.
    /// </summary>
    public class TagAuditTypeFactory : AuditTypeFactoryBase
    {
        public TagAuditTypeFactory()
        {
            AuditType = AuditType.Tags;
            MasterTableName = "ItemSummaries";
            DictionaryLocation = "/BelbeVia.UI;component/AuditTypeFramework/SummaryCellTemplates.xaml";
        }

        public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
        {
            var columns = new ColumnProfiles(AuditType, auditContext);
            columns.AddColumn(new AlertColumnProfile("AlertType", "Alert"));
            columns.AddColumn(new TagColumnProfile("Tag"));
            columns.AddColumn(new CommentColumnProfile("Comment", "Comments"));

            // Summary holds the item summary ID (aliased from master.ID in the page query), and
            // the wide column lets the per-type template render the whole item.
            columns.AddColumn(new HeterogeneousColumnProfile("Summary", "Summary") { Width = 1500 });

            return columns;
        }

        public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
        {
            var gridVM = new TagsVirtualizedGridViewModel();

            // Both alert tables are left-joined so an item appears whether it has an IOC alert, an
            // EXD alert or none; coalesce prefers the IOC alert type when both exist. Each alert
            // table joins at most one alert per item, so there is one row per item.
            gridVM.BaseQuery = string.Format(
                "SELECT DISTINCT(master.ID) as MasterID, coalesce(a.Type, e.Type) as AlertType FROM {0} master LEFT OUTER JOIN Alerts a " +
                "ON a.ID = (SELECT MIN(h.Id) FROM IOCAlerts h WHERE h.EventId = master.RowGUID) LEFT OUTER JOIN Alerts e " +
                "ON e.ID = (SELECT MIN(exd.ID) FROM EXDAlertAgentEvents exd WHERE exd.ItemSummaryID = master.ID) %WHERE CLAUSE% %SORT CLAUSE%;", MasterTableName);

            // Alert columns must be rejoined here because the cache only stores MasterID; AlertId
            // falls back to an empty string so the column is never null.
            gridVM.PageQuery = string.Format(
                "SELECT DISTINCT(c.rowid) as cachID, coalesce(a.RawId, e.RawId, '') as AlertId, coalesce(a.Type, e.Type) as AlertType, master.*, master.ID as Summary FROM %CACHEDTABLENAME% c " +
                "INNER JOIN {0} master ON master.ID = c.MasterID LEFT OUTER JOIN Alerts a " +
                "ON a.ID = (SELECT MIN(h.Id) FROM IOCAlerts h WHERE h.EventId = master.RowGUID) LEFT OUTER JOIN Alerts e " +
                "ON e.ID = (SELECT MIN(exd.ID) FROM EXDAlertAgentEvents exd WHERE exd.ItemSummaryID = master.ID) %PAGING CLAUSE%", MasterTableName);

            gridVM.ItemSummaryIDField = "ID";
            gridVM.ConstituentsFiltered = false;

            // Rows pass when they carry a comment OR (Tag greater than 0 AND a tag is set), so
            // untagged, uncommented items are hidden.
            ComplexFilterSpec commentedOrTagged = new ComplexFilterSpec() { FilterCondition = FilterCondition.OR };

            ComplexFilterSpec tagged = new ComplexFilterSpec() { FilterCondition = FilterCondition.AND };
            tagged.Filters.Add(new SimpleFilterSpec() { FilterField = "Tag", FilterOperator = FilterOperator.GreaterThan, FilterValue = 0 });
            tagged.Filters.Add(new SimpleFilterSpec() { FilterField = "Tag", FilterOperator = FilterOperator.NotNull });

            commentedOrTagged.Filters.Add(new SimpleFilterSpec() { FilterField = "Comment", FilterOperator = FilterOperator.NotNull });
            commentedOrTagged.Filters.Add(tagged);
            gridVM.PrimaryFilter = commentedOrTagged;

            gridVM.ScrollToolTipBindingPath = "[Tag]";

            return gridVM;
        }
    }
}
