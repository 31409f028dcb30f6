#region USINGS

using System;
using System.IO;
using System.Reflection;

#endregion

namespace ElleRia.Utils
{
    /// <summary>
    /// Reads the program's assembly attributes and folder. The program is the entry assembly, or
    /// ElleRia itself where there is none (e.g. under a test runner).
    /// </summary>
    public static class AssemblyUtils
    {
        private static Assembly ApplicationAssembly
        {
            get { return Assembly.GetEntryAssembly() ?? typeof(AssemblyUtils).Assembly; }
        }

        /// <summary>
        /// The value of a property of an assembly attribute of the program, e.g.
        /// (typeof(AssemblyProductAttribute), "Product"); null when the attribute is absent.
        /// </summary>
        public static string GetAssemblyAttributePropertyValue(Type attributeType, string propertyName)
        {
            Attribute attribute = Attribute.GetCustomAttribute(ApplicationAssembly, attributeType);
            if (attribute == null)
            {
                return null;
            }
            PropertyInfo property = attributeType.GetProperty(propertyName);
            if (property == null)
            {
                return null;
            }
            object value = property.GetValue(attribute, null);
            return value == null ? null : value.ToString();
        }

        /// <summary>
        /// The program's version as major.minor.build.revision.
        /// </summary>
        public static string GetDisplayableAssemblyVersion()
        {
            return ApplicationAssembly.GetName().Version.ToString();
        }

        /// <summary>
        /// The folder of the program.
        /// </summary>
        public static string GetApplicationDir()
        {
            Assembly entry = Assembly.GetEntryAssembly();
            if (entry == null || string.IsNullOrEmpty(entry.Location))
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
            return Path.GetDirectoryName(entry.Location);
        }

        /// <summary>
        /// A path relative to the program's folder as a full path; a rooted path stays as it is.
        /// </summary>
        public static string GetPathRelativeToApplication(string path)
        {
            if (Path.IsPathRooted(path))
            {
                return path;
            }
            return Path.GetFullPath(Path.Combine(GetApplicationDir(), path));
        }
    }
}
