/*
 * Builds label or tooltip text for a row's tag: the tag name from the tag manager, optionally
 * followed by the comment and a click hint. The index, the manual tag override and the comment are
 * found the same way as for the tag icon. The ShowClickToChange and CommentOnly properties shape
 * the format string.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Data;
using BelbeVia.Data;
using BelbeVia.UI.ViewModel;
using System.ComponentModel;

namespace BelbeVia.UI.ValueConverters
{
  public class TagIndexToNameAndCommentConverter : IMultiValueConverter
  {
    [DefaultValue(false)]
    public bool ShowClickToChange { get; set; }

    [DefaultValue(false)]
    public bool CommentOnly { get; set; }

    #region IMultiValueConverter Members

    public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      TagManager manager = TagManager.Manager;

      // Until the tag list is loaded, the bound values are returned as they came.
      if (manager.Tags == null)
        return value;

      bool hasComment = false;
      string comment = null;

      long val = -1;

      if (value != null && value.Length > 0)
      {
        if (value[0] != null)
          long.TryParse(value[0].ToString(), out val);

        if (value.Length >= 3)
        {
          DataRowView dataRow = value[1] as DataRowView;
          CachedVirtualizedGridViewModel vm = value[2] as CachedVirtualizedGridViewModel;

          if (dataRow != null && vm != null)
          {
            long? summaryID = vm.GetRowItemSummaryIDFromRow(dataRow);
            AuditType auditType = vm.GetAuditTypeFromRow(dataRow);

            long? manualTag = TagManager.Manager.GetOverridenTag(summaryID, auditType);
            if (manualTag.HasValue)
              val = manualTag.Value;

            if (dataRow.DataView.Table.Columns.Contains("Comment"))
              comment = dataRow["Comment"] as string;

            if (TagManager.Manager.HasOverridenComment(summaryID, auditType))
              comment = TagManager.Manager.GetOverridenComment(summaryID, auditType);

            hasComment = !string.IsNullOrEmpty(comment);
          }
        }
      }

      string formatString = "{0}";

      if (hasComment)
        formatString += "{1}Comment: \"{2}\"";

      // CommentOnly replaces the whole format, so a row with no comment yields an empty string
      // plus any click hint, because a null argument formats as empty.
      if (CommentOnly)
        formatString = "{2}";

      if (ShowClickToChange)
        formatString += "{1}{1}(Click to Change)";

      // Example: index 2 with comment x gives the third tag name, a newline, then Comment: "x". A
      // negative index, including a missing one, falls back to the first tag. An index past the
      // end of the list gives null.
      if (manager.Tags != null && manager.Tags.Count > val && val >= 0)
        return string.Format(formatString, manager.Tags[(int)val], Environment.NewLine, comment);
      else if (val <= 0)
        return string.Format(formatString, manager.Tags[0], Environment.NewLine, comment);

      return null;
    }

    public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }

    #endregion
  }
}
