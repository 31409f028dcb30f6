using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Quarizo
{
    /// <summary>
    /// This class has utlilties that expose internal state for debugging purposes
    /// </summary>
    public class DiagnosticUtils
    {
        /// <summary>
        /// Compares the first two entries only. Fewer than two entries counts as not different, and
        /// two nulls count as equal. Because it calls v1.Equals, a null v1 paired with a non-null
        /// v2 is reported as different. Values from GetVisibleProperties are already formatted
        /// strings for strings and class objects, so those pairs are compared by their text.
        /// </summary>
        static Predicate<object[]> valuesDiffer = (vals) =>
        {
            if (vals.Length < 2) return false;
            var v1 = vals[0];
            var v2 = vals[1];
            bool equalObjs = (v1 == null && v2 == null) || (v1 != null && v1.Equals(v2));
            return !equalObjs;
        };

        /// <summary>
        /// Shows the difference in properties for two sibling object.  
        /// Only a pair of propertys that are different will be shown.
        /// Property values will be shown within dbl-quotes for string types and in curly braces for class objects.
        /// </summary>
        /// <param name="obj1">An object that is a sibling of obj2.</param>
        /// <param name="obj2">An object that is a sibling of obj1</param>
        /// <returns>If the two objects are not of the same type they will throw an exception with a nice message.
        /// Otherwise the result is a string describing the difference.
        /// </returns>
        public static string PropertyDifferences(object obj1, object obj2)
        {
            var asString = new StringWriter();
            // Each line is the name padded left-aligned to 30, then each value right-aligned to 40
            // inside braces. The tripled braces give one literal brace on each side of the value.
            WritePropertyDifferences(asString, obj1, obj2, "{0,-30}:\t{{{1,40}}}\t{{{2,40}}}", null);
            return asString.ToString();
        }

        public static void WritePropertyDifferences(TextWriter writer, object obj1, object obj2, string format, string context)
        {
            WritePropertiesComparison(writer, obj1, obj2, format, context, valuesDiffer);
        }

        public static void WritePropertiesComparison(TextWriter writer, object obj1, object obj2, string format, string context, Predicate<object[]> match)
        {
            // A type mismatch is rejected before any property is read.
            if (obj1.GetType() != obj2.GetType())
            {
                throw new ArgumentException("Objects must be of the same type");
            }

            var p1 = GetVisibleProperties(obj1, context);
            var p2 = GetVisibleProperties(obj2, context);

            // Only property names taken from obj1 are walked. Since both objects are of the same
            // type, p2 is built from the same properties.
            foreach (var p in p1.Keys)
            {
                var v1 = p1[p];
                var v2 = p2[p];

                // A new two-element array is passed on every call, so the predicate sees v1 first
                // and v2 second.
                if (match(new object[] {v1, v2}))
                {
                    writer.WriteLine(string.Format(format, p, v1, v2));
                }
            }
        }

        /// <summary>
        /// Gets the public properties of an object, one Name:Value pair per line.
        /// </summary>
        public static string Properties(object obj)
        {
            return Properties(obj, String.Empty, Environment.NewLine, null);
        }

        public static string Properties(object obj, string prefix, string suffix, string context)
        {
            var sw = new StringWriter();
            WriteProperties(sw, obj, prefix, suffix, context);
            var s = sw.ToString();
            return s;
        }

        public static void WriteProperties(TextWriter writer, object obj)
        {
            WriteProperties(writer, obj, String.Empty, Environment.NewLine, null);
        }

        public static void WriteProperties(TextWriter writer, object obj, string prefix, string suffix, string context)
        {
            WriteProperties(writer, obj, prefix, suffix, context, "{0}{1}:{2}{3}");
        }

        public static void WriteProperties(TextWriter writer, object obj, string prefix, string suffix, string context, string format)
        {
            var props = GetVisibleProperties(obj, context);
            foreach (var p in props.Keys)
            {
                var value = props[p];
                var ex = value as Exception;
                if (ex != null)
                {
                    value = string.Format("{{{0} ({1})}}",ex.Message, ex.GetType().Name);
                }
                // The format receives prefix, name, value and suffix as arguments 0 to 3, in that
                // order.
                writer.Write(string.Format(format, prefix, p, value, suffix));
            }
        }

        public static Dictionary<string, object> GetVisibleProperties(object obj, string context)
        {
            // A null object is rejected up front with the parameter name.
            if (obj == null)
                throw new ArgumentNullException("obj");
            var result = new Dictionary<string, object>();
            var type = obj.GetType();
            // Only public instance properties are returned by GetProperties(). Whether each one is
            // listed depends on PropertyField.GetVisible for the given context.
            foreach (var prop in type.GetProperties())
            {
                var p = new PropertyField(prop);
                if (p.GetVisible(context))
                {
                    if (prop.CanRead)
                    {
                        object value = null;
                        try
                        {
                            // The null argument suits properties without parameters. An indexer
                            // would throw here, and that exception is recorded like any other.
                            value = prop.GetValue(obj, null);
                        }
                        catch (Exception ex)
                        {
                            // A getter that throws does not stop the listing. The exception object
                            // takes the place of the value.
                            value = ex;
                        }
                        if (value is char)
                            value = string.Format("'{0}'", value);
                        if (value is string)
                            value = string.Format("\"{0}\"", value);
                        else if (value is DateTime || value is DateTime?)
                            value = string.Format("{0:o}", value);
                        else if (value != null && value.GetType().IsClass)
                            value = string.Format("{{{0}}}", value);
                        // The display name is the dictionary key. Two visible properties with the
                        // same display name make Add throw an ArgumentException.
                        result.Add(p.DisplayName, value);
                    }
                }
            }
            return result;
        }
    }
}
