/*
 * Validates a WPF binding value by comparing the short runtime type name of the value with the
 * ParameterType string. A null value, or a rule with no ParameterType set, always passes.
 */
using System;
using System.Windows.Controls;
using System.Globalization;
using log4net;

namespace BelbeVia.UI.ValidationRules
{
    public class ParameterTypeValidationRule : ValidationRule
    {
        /// <summary>
        /// The expected parameter type
        /// </summary>
        public string ParameterType { get; set; }
        
        /// <summary>
        /// checks wether value is of specified type
        /// </summary>
        /// <param name="value"></param>
        /// <param name="cultureInfo"></param>
        /// <returns></returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            try
            {
                if(value != null && !string.IsNullOrEmpty(ParameterType))
                {
                    Type type = value.GetType();
                    // Type.Name has no namespace and Equals compares case-sensitively, so
                    // ParameterType must be written like "Int32" or "String". For example, a boxed
                    // 5 has the Name "Int32", so "System.Int32" or "int" would reject it.
                    if (!type.Name.Equals(ParameterType))
                    {
                        return new ValidationResult(false, string.Format("Type:\"{0}\" is expected for this field", ParameterType));
                    }
                }
            }
            catch (Exception ex)
            {
                return new ValidationResult(false, ex.Message);
            }
            return ValidationResult.ValidResult;
        }
        
        
    }
}
