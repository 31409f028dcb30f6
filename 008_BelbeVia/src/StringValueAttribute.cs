/*
 * Defines this library's StringValueAttribute on top of ElleRia's, an enum extension that reads
 * its text by reflection, and the AnalysisIssueLevel enum.
 */
using System;

namespace BelbeVia
{
    /// <summary>
    /// Derives from ElleRia's attribute, so that ElleRia.Utils.EnumUtils.GetEnumStringValue finds the text
    /// on this library's enums too.
    /// </summary>
    public class StringValueAttribute : ElleRia.Utils.StringValueAttribute
    {
        public StringValueAttribute(string value)
            : base(value)
        {
        }
    }

    public static class EnumStringValue
    {
        public static string GetEnumStringValue(this Enum value)
        {
            Type type = (value).GetType();

            System.Reflection.FieldInfo fieldInfo = type.GetField(value.ToString());

            // Returns the first matching attribute's StringValue from the enum field, or null when
            // none is declared.
            StringValueAttribute[] attrs = fieldInfo.GetCustomAttributes(typeof(StringValueAttribute), false) as StringValueAttribute[];

            if (attrs.Length > 0)
                return attrs[0].StringValue;

            return null;
        }
    }

    /// <summary>
    /// None of these levels carries a StringValueAttribute, so GetEnumStringValue returns null for
    /// each.
    /// </summary>
    public enum AnalysisIssueLevel {
		Fatal,
	    Alert,
	    Critical,
	    Error,
	    Warning,
	    Notice,
	    Info,
	    Debug,
	    DebugSystem,
	    DebugApp,
	    DebugComm,
    }

}
