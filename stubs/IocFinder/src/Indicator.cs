// Part of the IOC finder stand-in: an IOC file and the evaluation of its indicator terms against an audit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace IocFinder
{
    /// <summary>
    /// An IOC file: its name and its definition (the top Indicator).
    /// </summary>
    public class Indicator
    {
        #region Properties

        /// <summary>
        /// The IOC file's full path.
        /// </summary>
        public string File { get; private set; }

        /// <summary>
        /// The short description, or the file name when there is none.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The top Indicator element of the definition.
        /// </summary>
        public XElement Definition { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Loads the .ioc and .xml files of a folder (or the one file given) that hold an ioc element.
        /// </summary>
        public static List<Indicator> Load(string location)
        {
            IEnumerable<string> files;
            if (Directory.Exists(location))
            {
                files = Directory.GetFiles(location).Where(f => f.EndsWith(".ioc", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".xml", StringComparison.OrdinalIgnoreCase));
            }
            else if (System.IO.File.Exists(location))
            {
                files = new[] { location };
            }
            else
            {
                throw new FileNotFoundException(string.Format("IOC location '{0}' was not found.", location));
            }

            List<Indicator> result = new List<Indicator>();
            foreach (string file in files.OrderBy(f => f, StringComparer.Ordinal))
            {
                XElement ioc = XDocument.Load(file).Descendants().FirstOrDefault(e => e.Name.LocalName == "ioc");
                XElement definition = ioc == null ? null : ioc.Elements().Where(e => e.Name.LocalName == "definition").Elements().FirstOrDefault(e => e.Name.LocalName == "Indicator");
                if (definition == null)
                {
                    continue;
                }
                XElement description = ioc.Elements().FirstOrDefault(e => e.Name.LocalName == "short_description");
                result.Add(new Indicator
                {
                    File = Path.GetFullPath(file),
                    Name = description != null && description.Value.Length > 0 ? description.Value : Path.GetFileName(file),
                    Definition = definition,
                });
            }
            return result;
        }

        /// <summary>
        /// The number of item matches when the definition is true for the bundle, else 0.
        /// </summary>
        public int Evaluate(AuditBundle bundle)
        {
            int count;
            return EvaluateIndicator(Definition, bundle, out count) ? count : 0;
        }

        /// <summary>
        /// OR is true when one child is; AND when all are (an empty Indicator is false). The count adds the
        /// matches of the children that are true.
        /// </summary>
        private static bool EvaluateIndicator(XElement indicator, AuditBundle bundle, out int count)
        {
            bool and = string.Equals((string)indicator.Attribute("operator"), "AND", StringComparison.OrdinalIgnoreCase);
            bool any = false;
            bool all = true;
            count = 0;
            foreach (XElement child in indicator.Elements())
            {
                int childCount;
                bool value;
                if (child.Name.LocalName == "Indicator")
                {
                    value = EvaluateIndicator(child, bundle, out childCount);
                }
                else if (child.Name.LocalName == "IndicatorItem")
                {
                    childCount = EvaluateItem(child, bundle);
                    value = childCount > 0;
                }
                else
                {
                    continue;
                }
                any |= value;
                all &= value;
                if (value)
                {
                    count += childCount;
                }
            }
            return and ? any && all : any;
        }

        /// <summary>
        /// The number of audit items of the term's document whose value at the search path meets the condition.
        /// </summary>
        private static int EvaluateItem(XElement term, AuditBundle bundle)
        {
            XElement context = term.Elements().FirstOrDefault(e => e.Name.LocalName == "Context");
            XElement content = term.Elements().FirstOrDefault(e => e.Name.LocalName == "Content");
            if (context == null || content == null)
            {
                return 0;
            }
            string document = (string)context.Attribute("document");
            string[] path = ((string)context.Attribute("search") ?? string.Empty).Split('/');
            string condition = ((string)term.Attribute("condition") ?? "is").ToLowerInvariant();
            bool caseSensitive = string.Equals((string)term.Attribute("preserve-case"), "true", StringComparison.OrdinalIgnoreCase);
            int matches = 0;
            foreach (XElement item in bundle.Items(document))
            {
                IEnumerable<XElement> values = new[] { item };
                foreach (string step in path.Skip(1))
                {
                    values = values.Elements().Where(e => string.Equals(e.Name.LocalName, step, StringComparison.OrdinalIgnoreCase));
                }
                if (path.Length > 1 && values.Any(v => Matches(v.Value, condition, content.Value, caseSensitive)))
                {
                    matches++;
                }
            }
            return matches;
        }

        private static bool Matches(string value, string condition, string expected, bool caseSensitive)
        {
            StringComparison comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            double left = 0;
            double right = 0;
            bool numbers = double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out left)
                && double.TryParse(expected, NumberStyles.Float, CultureInfo.InvariantCulture, out right);
            switch (condition)
            {
                case "is":
                    return string.Equals(value, expected, comparison);
                case "isnot":
                    return !string.Equals(value, expected, comparison);
                case "contains":
                    return value.IndexOf(expected, comparison) >= 0;
                case "containsnot":
                    return value.IndexOf(expected, comparison) < 0;
                case "starts-with":
                    return value.StartsWith(expected, comparison);
                case "ends-with":
                    return value.EndsWith(expected, comparison);
                case "matches":
                    return Regex.IsMatch(value, expected, caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
                case "greater-than":
                case "greaterthan":
                    return numbers ? left > right : string.Compare(value, expected, comparison) > 0;
                case "less-than":
                case "lessthan":
                    return numbers ? left < right : string.Compare(value, expected, comparison) < 0;
            }
            return false;
        }

        #endregion
    }
}
