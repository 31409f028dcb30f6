/*
 * Turns a trust status into the text shown for it in a bound UI element. Convert compares the
 * value's string form with each TrustStatus name, so either the enum value or its name as a string
 * selects the same text. Null gives "Undetermined", and anything unmatched is shown as its own
 * string. The binding must be one-way, because ConvertBack always throws.
 */
using System;
using System.Windows.Data;
using BelbeVia.Data;
using BelbeVia.Core;
using ElleRia.Converters;

namespace BelbeVia.UI.ValueConverters
{
    public class TrustStatusConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
            	return "Undetermined";
            }

            PercentageConverter perccontver = new PercentageConverter();

            // The implicit-trust text reads ImplicitTrustThreshold from the malware rating
            // configuration on each call. It passes that value through PercentageConverter with
            // null type, parameter and culture before putting it into the sentence.
            if (value.ToString() == TrustStatus.ImplicitlyTrusted.ToString())
            {
                return string.Format("Found in {0} of all Processes", perccontver.Convert(MalwareRatingIndexRulesConfiguration.OpenMalwareRatingIndexConfiguration().ImplicitTrustThreshold,null,null,null));
            }
            else if (value.ToString() == TrustStatus.DigitallySignedAndVerified.ToString())
            {
                return "Digitally signed and verified";
            }
            else if (value.ToString() == TrustStatus.UserTrusted.ToString())
            {
                return "User trusted";
            }
            else if (value.ToString() == TrustStatus.Untrusted.ToString())
            {
                return "Not signed and verified";
            }
            else if (value.ToString() == TrustStatus.UserUnTrusted.ToString())
            {
                return "User untrusted";
            }
            else if (value.ToString() == TrustStatus.Ignored.ToString())
            {
                return "Ignored per configuration";
            }
            else if (value.ToString() == TrustStatus.NoDigSigAvailable.ToString())
            {
                return "No Digital Signature";       
            }
            else
            {
                // Falls back to the raw string, so new TrustStatus members still show their name
                // rather than failing.
                return value.ToString();
            }            
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
