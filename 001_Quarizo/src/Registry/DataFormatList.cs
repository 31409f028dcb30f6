using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using log4net;

namespace Quarizo
{
    /// <summary>
    /// A list of formats; the root of a data formats file is "dataFormats".
    /// </summary>
    [Serializable]
    [XmlRoot("dataFormats")]
    public class DataFormatList : List<DataFormat>
    {
        /// <summary>
        /// An empty list.
        /// </summary>
        public DataFormatList()
        {
        }

        /// <summary>
        /// A list holding the formats given.
        /// </summary>
        public DataFormatList(IEnumerable<DataFormat> collection)
            : base(collection)
        {
        }
    }

    /// <summary>
    /// Format sets by name; reading a name that has no set yet creates an empty one.
    /// </summary>
    public class DataFormatSets : Dictionary<string, DataFormatList>
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The set with this name, created empty when missing.
        /// </summary>
        public new DataFormatList this[string name]
        {
            get
            {
                DataFormatList list;
                if (!TryGetValue(name, out list))
                {
                    list = new DataFormatList();
                    base[name] = list;
                }

                return list;
            }
            set { base[name] = value; }
        }

        /// <summary>
        /// Creates a format (an instance of the DataFormat type named by typeName) for each
        /// [DataFormat] attribute on the types of the assembly at assemblyPath, adds the priority,
        /// keeps those the filter accepts, and adds them to the named set and to the set their
        /// attribute names in MemberOf. Formats already in a set are not added twice. Returns the
        /// formats accepted.
        /// </summary>
        public IEnumerable<DataFormat> AddFromAssembly(string assemblyPath, string typeName, string set, int priority, Func<DataFormat, bool> filter)
        {
            Assembly assembly = FindAssembly(assemblyPath);
            Type formatType = typeof(DataFormat).Assembly.GetType(typeName) ?? Type.GetType(typeName) ?? assembly.GetType(typeName);
            if (formatType == null || !typeof(DataFormat).IsAssignableFrom(formatType))
            {
                throw new ArgumentException(string.Format("{0} is not a DataFormat type", typeName), "typeName");
            }

            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }

            List<DataFormat> added = new List<DataFormat>();
            foreach (Type t in types)
            {
                foreach (DataFormatAttribute attr in t.GetCustomAttributes(typeof(DataFormatAttribute), false))
                {
                    DataFormat df = (DataFormat)Activator.CreateInstance(formatType);
                    attr.Apply(df, t);
                    df.Priority += priority;
                    if (filter != null && !filter(df))
                    {
                        continue;
                    }

                    AddOnce(this[set], df);
                    if (!string.IsNullOrEmpty(attr.MemberOf))
                    {
                        AddOnce(this[attr.MemberOf], df);
                    }

                    added.Add(df);
                }
            }

            if (log.IsDebugEnabled)
            {
                log.DebugFormat("{0} formats from {1} in set {2}", added.Count, assemblyPath, set);
            }

            return added;
        }

        private static void AddOnce(DataFormatList list, DataFormat df)
        {
            if (!list.Contains(df))
            {
                list.Add(df);
            }
        }

        /// <summary>
        /// An assembly already loaded from the path is used as it is; otherwise it is loaded.
        /// </summary>
        private static Assembly FindAssembly(string assemblyPath)
        {
            string full = Path.GetFullPath(assemblyPath);
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!a.IsDynamic && !string.IsNullOrEmpty(a.Location) &&
                    string.Equals(Path.GetFullPath(a.Location), full, StringComparison.OrdinalIgnoreCase))
                {
                    return a;
                }
            }

            return Assembly.LoadFrom(full);
        }
    }
}
