using System;
using System.Windows.Data;
using System.Globalization;
using BelbeVia.UI.ViewModel;
namespace BelbeVia.UI.ValueConverters
{
    /// <summary>
    /// Converter for determining whether or not to highlight a "row"
    /// </summary>
    public class IsHighlightEnabledConverter : IMultiValueConverter
    {
        /// <summary>
        /// Implementation of IMultiValueConverter.Convert
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param> 
        /// <returns></returns>
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            
            // Any other binding count yields false rather than an exception.
            if (value.Length != 5)
            {
                return false;
            }
            bool? isHighlightEnabled = value[0] as bool?;
            ColumnProfile columnProfile = value[1] as ColumnProfile;
            ColumnProfile alreadyHighlightedprofile = value[2] as ColumnProfile;
            ColumnProfile viewmodelColumnProfile = value[3] as ColumnProfile;
            // A null view model profile does not block highlighting; the column can still match
            // the already highlighted profile.
            if (isHighlightEnabled == null || isHighlightEnabled.Value == false || columnProfile == null || alreadyHighlightedprofile == null)
            {
                return false;
            }
            // The column is highlighted when it equals either the view model's profile or the
            // already highlighted one.
            if (!columnProfile.Equals(viewmodelColumnProfile) && !columnProfile.Equals(alreadyHighlightedprofile))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Implementation of IMultiValueConverter.ConvertBack
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>  
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Cannot apply converter back to source.");
        }
    }
}
