#region USINGS

using System;
using System.Reflection;

#endregion

namespace ElleRia.Utils
{
    /// <summary>
    /// Reads custom attributes from types, members and instances.
    /// </summary>
    public static class AttributeUtils
    {
        /// <summary>
        /// The attribute T on a Type or member, or on the type of any other object; null when absent.
        /// </summary>
        public static T GetAttribute<T>(object o) where T : Attribute
        {
            if (o == null)
            {
                return null;
            }
            MemberInfo member = o as MemberInfo ?? o.GetType();
            return (T)Attribute.GetCustomAttribute(member, typeof(T), true);
        }
    }
}
