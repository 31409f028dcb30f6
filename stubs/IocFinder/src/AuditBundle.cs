// Part of the IOC finder stand-in: one audited host's item lists.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace IocFinder
{
    /// <summary>
    /// The item lists (itemList files) of one audit folder, by item element name.
    /// </summary>
    public class AuditBundle
    {
        #region Fields

        private readonly Dictionary<string, List<XElement>> items = new Dictionary<string, List<XElement>>(StringComparer.OrdinalIgnoreCase);

        #endregion

        #region Properties

        /// <summary>
        /// The audit folder.
        /// </summary>
        public string Folder { get; private set; }

        /// <summary>
        /// The host name of the audit's system item, or the folder name.
        /// </summary>
        public string Host { get; private set; }

        /// <summary>
        /// The audit date of the system item (UTC), or the newest item list's write time.
        /// </summary>
        public DateTime Date { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// The bundles of an audit folder: the folder itself when it holds item lists, else each subfolder that does.
        /// </summary>
        public static List<AuditBundle> Find(string folder)
        {
            if (!Directory.Exists(folder))
            {
                throw new DirectoryNotFoundException(string.Format("Audit folder '{0}' was not found.", folder));
            }
            List<AuditBundle> bundles = new[] { folder }.Concat(Directory.GetDirectories(folder, "*", SearchOption.AllDirectories).OrderBy(d => d, StringComparer.Ordinal))
                .Select(Read).Where(b => b.items.Count > 0).ToList();
            if (bundles.Count == 0)
            {
                throw new ApplicationException(string.Format("Audit folder '{0}' holds no item lists.", folder));
            }
            return bundles;
        }

        /// <summary>
        /// The items of one kind (e.g. FileItem).
        /// </summary>
        public IEnumerable<XElement> Items(string document)
        {
            List<XElement> list;
            return document != null && items.TryGetValue(document, out list) ? list : Enumerable.Empty<XElement>();
        }

        private static AuditBundle Read(string folder)
        {
            AuditBundle bundle = new AuditBundle { Folder = Path.GetFullPath(folder), Host = new DirectoryInfo(folder).Name, Date = DateTime.MinValue };
            foreach (string file in Directory.GetFiles(folder, "*.xml"))
            {
                XElement root;
                try
                {
                    root = XDocument.Load(file).Root;
                }
                catch (XmlException)
                {
                    continue;
                }
                if (root.Name.LocalName != "itemList")
                {
                    continue;
                }
                DateTime written = File.GetLastWriteTimeUtc(file);
                if (written > bundle.Date)
                {
                    bundle.Date = written;
                }
                foreach (XElement item in root.Elements())
                {
                    List<XElement> list;
                    if (!bundle.items.TryGetValue(item.Name.LocalName, out list))
                    {
                        bundle.items[item.Name.LocalName] = list = new List<XElement>();
                    }
                    list.Add(item);
                }
            }

            XElement system = bundle.Items("SystemInfoItem").FirstOrDefault();
            if (system != null)
            {
                string host = (string)system.Element("hostname") ?? (string)system.Element("machine");
                if (!string.IsNullOrEmpty(host))
                {
                    bundle.Host = host;
                }
                DateTime date;
                if (DateTime.TryParse((string)system.Element("date"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out date))
                {
                    bundle.Date = date;
                }
            }
            return bundle;
        }

        #endregion
    }
}
