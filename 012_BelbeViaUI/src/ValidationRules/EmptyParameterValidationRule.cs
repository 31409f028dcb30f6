/*
 * Rejects a WPF binding value that is not a string or is an empty string, and turns any exception
 * thrown by the checks into the error message.
 */
using System;
using System.Windows.Controls;
using System.Globalization;

namespace BelbeVia.UI.ValidationRules
{
    public class EmptyParameterValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
                try
                {
                    string text = value as string;
                    // A null value also ends up here, and formatting null gives an empty string,
                    // so the message then begins " is not a valid field".
                    if(text == null)
                        return new ValidationResult(false, string.Format("{0} is not a valid field", value));
                    
                    if (string.IsNullOrEmpty(text))
                        return new ValidationResult(false, "This field cannot be empty or null");
                    
                }
                catch (Exception ex)
                {
                    return new ValidationResult(false,ex.Message);
                }
            
            return ValidationResult.ValidResult;
        }
    }
}
