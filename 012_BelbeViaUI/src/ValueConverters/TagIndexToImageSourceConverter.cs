/*
 * Chooses a tag icon for a grid row. The first bound value is the stored tag index. When the row
 * and grid view model follow it, a manually set tag from the tag manager replaces that index, and
 * the row's Comment column or an overridden comment decides whether the commented icon is used.
 * The chosen file name is placed into a pack URI under the Resources folder and loaded as a new
 * bitmap on every call.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Data;
using BelbeVia.Data;

namespace BelbeVia.UI.ValueConverters
{
  public class TagIndexToImageSourceConverter : IMultiValueConverter
  {
    #region IMultiValueConverter Members

    public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      string resourcePath = "pack://application:,,,/BelbeVia.UI;component/Resources/{0}";
      string imageName = "Tag0.png";
      bool hasComment = false;

      if (value != null && value.Length > 0)
      {
        // -1 marks a missing index. A value that is present but not a number parses to 0, because
        // TryParse writes 0 on failure. Both cases show the plain first icon.
        long val = -1;

        if (value[0] != null)
          long.TryParse(value[0].ToString(), out val);

        if (value.Length >= 3)
        {
          DataRowView dataRow = value[1] as DataRowView;
          ViewModel.CachedVirtualizedGridViewModel vm = value[2] as ViewModel.CachedVirtualizedGridViewModel;

          if (dataRow != null && vm != null)
          {
            long? summaryID = vm.GetRowItemSummaryIDFromRow(dataRow);
            AuditType auditType = vm.GetAuditTypeFromRow(dataRow);

            long? manualTag = ViewModel.TagManager.Manager.GetOverridenTag(summaryID,auditType);
            if (manualTag.HasValue)
              val = manualTag.Value;

            string comment = null;

            // Tables without a Comment column leave the comment null, so only an override can
            // switch on the commented icon.
            if (dataRow.DataView.Table.Columns.Contains("Comment"))
              comment = dataRow["Comment"] as string;

            if (ViewModel.TagManager.Manager.HasOverridenComment(summaryID, auditType))
              comment = ViewModel.TagManager.Manager.GetOverridenComment(summaryID, auditType);

            hasComment = !string.IsNullOrEmpty(comment);
          }
        }

        // Example: index 3 with a non-empty comment gives .../Resources/TagComment3.png. Indexes
        // outside -1 to 6 hit the default branch and keep Tag0.png, whether or not a comment
        // exists.
        switch (val)
        {
          case -1:
          case 0:
            if (hasComment)
              imageName = "TagComment0.png";
            else
              imageName = "Tag0.png";
            break;
          case 1:
            if (hasComment)
              imageName = "TagComment1.png";
            else
              imageName = "Tag1.png";
            break;
          case 2:
            if (hasComment)
              imageName = "TagComment2.png";
            else
              imageName = "Tag2.png";
            break;
          case 3:
            if (hasComment)
              imageName = "TagComment3.png";
            else
              imageName = "Tag3.png";
            break;
          case 4:
            if (hasComment)
              imageName = "TagComment4.png";
            else
              imageName = "Tag4.png";
            break;
          case 5:
            if (hasComment)
              imageName = "TagComment5.png";
            else
              imageName = "Tag5.png";
            break;
          case 6:
            if (hasComment)
              imageName = "TagComment6.png";
            else
              imageName = "Tag6.png";
            break;
          default:
            break;
        }
      }

      // An image is returned even when no values arrive at all.
      return new BitmapImage(new Uri(string.Format(resourcePath, imageName)));
    }

    public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }

    #endregion
  }
}
