/*
 * Picks the comment text shown for a grid row. The bound comment is used unless the tag manager
 * holds an override for that row's summary ID and audit type. The binding supplies the comment,
 * the row and the grid view model, in that order. Converting back is not supported.
 */
using System;
using System.Windows.Data;
using System.Data;
using BelbeVia.UI.ViewModel;
using BelbeVia.Data;

namespace BelbeVia.UI.ValueConverters
{
  public class CommentOverrideConverter : IMultiValueConverter
  {
    #region IMultiValueConverter Members

    public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      string comment = null;

      if (value != null && value.Length > 0)
      {
        comment = value[0] as string;

        if (value.Length >= 3)
        {
          DataRowView dataRow = value[1] as DataRowView;
          CachedVirtualizedGridViewModel vm = value[2] as CachedVirtualizedGridViewModel;

          if (dataRow != null && vm != null)
          {
            // With fewer than three values, or with no row or view model, the bound comment is
            // returned unchanged.
            long? summaryID = vm.GetRowItemSummaryIDFromRow(dataRow);
            AuditType auditType = vm.GetAuditTypeFromRow(dataRow);

            if (TagManager.Manager.HasOverridenComment(summaryID, auditType))
              comment = TagManager.Manager.GetOverridenComment(summaryID, auditType);
          }
        }

        return comment;
      }

      return null;
    }

    public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }

    #endregion
  }
}
