/*
 * Maps a tag index to its name in the tag manager's list, with an optional click hint on a second
 * line.
 */
using System;
using System.Windows.Data;
using BelbeVia.UI.ViewModel;
using System.ComponentModel;

namespace BelbeVia.UI.ValueConverters
{
  public class TagIndexToNameConverter : IValueConverter
  {
    [DefaultValue(false)]
    public bool ShowClickToChange { get; set; }

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      TagManager manager = TagManager.Manager;

      if (manager.Tags == null)
        return value;

      string formatString = ShowClickToChange ? "{0}{1}(Click to Change)" : "{0}";

      int val;
      // Null or non-numeric input shows the first tag. A numeric index outside the list is
      // returned as given rather than named.
      if (value == null || !int.TryParse(value.ToString(), out val))
        return string.Format(formatString, manager.Tags[0], Environment.NewLine);

      if (manager.Tags != null && manager.Tags.Count > val && val >= 0)
        return string.Format(formatString, manager.Tags[val], Environment.NewLine);

      return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
