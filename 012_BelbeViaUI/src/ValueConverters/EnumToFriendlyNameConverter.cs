/*
 * Turns an enum value into display text, preferring a non-empty Description attribute on its field
 * and otherwise using the value's own name; the static helper can also be called outside bindings.
 */
using System;
using System.Windows.Data;

namespace BelbeVia.UI.ValueConverters
{
  public class EnumToFriendlyNameConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter,
     System.Globalization.CultureInfo culture)
    {
      return GetEnumDescription(value as Enum);
    }

    public static string GetEnumDescription(Enum value)
    {
      string description = string.Empty;

      if (value != null)
      {
        // Reflection looks the field up by the name ToString produces. A value with no single
        // named field, such as an undefined number or a combined flags value, finds none and gives
        // an empty string, as null does.
        var fi = value.GetType().GetField(value.ToString());
        if (fi != null)
        {
          var attributes = (System.ComponentModel.DescriptionAttribute[])fi
                  .GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);

          if (attributes.Length > 0 && !string.IsNullOrEmpty(attributes[0].Description))
            description = attributes[0].Description;
          else
            description = value.ToString();
        }
      }

      return description;
    }

    public object ConvertBack(object value, Type targetType,
     object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
