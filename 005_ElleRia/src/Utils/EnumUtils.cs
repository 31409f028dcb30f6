/*
 * Extension method that reads the text of a StringValueAttribute placed on an enum member, found
 * through reflection on that member's field.
 */
using System;
using System.Reflection;

namespace ElleRia.Utils
{
    public static class EnumUtils
    {
        public static string GetEnumStringValue(this Enum value)
        {
            Type type = value.GetType();
            FieldInfo fieldInfo = type.GetField(value.ToString());
            // Inherited attributes are not searched; the result is the first attribute's text, or
            // null when the member has none.
            StringValueAttribute[] attributes = fieldInfo.GetCustomAttributes(typeof(StringValueAttribute), false) as StringValueAttribute[];
         
            // Return the first if there was a match.
            return attributes.Length > 0 ? attributes[0].StringValue : null;
        }
    }

}
