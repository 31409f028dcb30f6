#region using

using System.Collections.Generic;
using System.Globalization;

using Quarizo;
using Quarizo.Model;

#endregion

namespace BelbeVia.Data.FentaLio
{
    /// <summary>
    /// The XPath filters of a set of indicators, one DocumentFilters per item type ("FileItem",
    /// "ProcessItem", ...). Each indicator item on a collected term becomes one condition; the
    /// conditions of a document are joined with "or", so the filter keeps every item that can take
    /// part in a match. A document with a condition XPath cannot express (such as a regular
    /// expression) gets no filter, so its items are all collected.
    /// </summary>
    public class FilterSet : Dictionary<string, DocumentFilters>
    {
        #region Public Methods

        /// <summary>
        /// Adds the conditions of the indicator items of the given indicators.
        /// </summary>
        public void GenerateFrom(IEnumerable<IndicatorOfCompromise> indicators)
        {
            List<string> unfiltered = new List<string>();
            foreach (IndicatorOfCompromise indicator in indicators)
            {
                if (indicator != null && indicator.Definition != null)
                {
                    foreach (IocIndicator definition in indicator.Definition)
                    {
                        AddIndicator(definition, unfiltered);
                    }
                }
            }

            foreach (string document in unfiltered)
            {
                this.Remove(document);
            }
        }

        #endregion

        #region Private Methods

        private void AddIndicator(IocIndicator indicator, List<string> unfiltered)
        {
            if (indicator == null)
            {
                return;
            }

            if (indicator.IndicatorItems != null)
            {
                foreach (IocIndicator.IndicatorItem item in indicator.IndicatorItems)
                {
                    AddItem(item, unfiltered);
                }
            }

            if (indicator.IocIndicators != null)
            {
                foreach (IocIndicator child in indicator.IocIndicators)
                {
                    AddIndicator(child, unfiltered);
                }
            }
        }

        /// <summary>
        /// "FileItem/PEInfo/Type" with condition "is" and content "Dll" adds "PEInfo/Type = 'Dll'"
        /// to the FileItem filters.
        /// </summary>
        private void AddItem(IocIndicator.IndicatorItem item, List<string> unfiltered)
        {
            // Only terms the collector gathers (context type "mir") are filtered.
            if (item == null || item.Context == null || item.Context.Type != "mir" ||
                string.IsNullOrEmpty(item.Context.SearchTerm))
            {
                return;
            }

            string term = item.Context.SearchTerm;
            int slash = term.IndexOf('/');
            if (slash <= 0 || slash == term.Length - 1)
            {
                return;
            }

            string document = term.Substring(0, slash);
            string path = term.Substring(slash + 1);
            string condition = GetCondition(item.Condition, path, item.Content != null ? item.Content.Content : null);
            if (condition == null)
            {
                if (!unfiltered.Contains(document))
                {
                    unfiltered.Add(document);
                }
                return;
            }

            DocumentFilters filters;
            if (!this.TryGetValue(document, out filters))
            {
                filters = new DocumentFilters { Document = document };
                this.Add(document, filters);
            }

            if (!filters.ContainsValue(condition))
            {
                filters.Add(filters.Count, condition);
            }
        }

        /// <summary>
        /// The XPath 1.0 condition for an OpenIOC condition, or null where XPath has none.
        /// </summary>
        private static string GetCondition(string condition, string path, string content)
        {
            if (content == null)
            {
                return null;
            }

            string literal = ToLiteral(content);
            switch ((condition ?? string.Empty).ToLower(CultureInfo.InvariantCulture))
            {
                case "is":
                    return string.Format("{0} = {1}", path, literal);
                case "isnot":
                    return string.Format("{0} != {1}", path, literal);
                case "contains":
                    return string.Format("contains({0}, {1})", path, literal);
                case "containsnot":
                    return string.Format("not(contains({0}, {1}))", path, literal);
                case "starts-with":
                    return string.Format("starts-with({0}, {1})", path, literal);
                case "ends-with":
                    return string.Format("substring({0}, string-length({0}) - string-length({1}) + 1) = {1}", path, literal);
                case "greaterthan":
                    return string.Format("{0} > {1}", path, literal);
                case "lessthan":
                    return string.Format("{0} < {1}", path, literal);
                default:
                    return null;
            }
        }

        /// <summary>
        /// An XPath string literal for the text.
        /// </summary>
        private static string ToLiteral(string text)
        {
            if (!text.Contains("'"))
            {
                return "'" + text + "'";
            }

            if (!text.Contains("\""))
            {
                return "\"" + text + "\"";
            }

            return "concat('" + text.Replace("'", "', \"'\", '") + "')";
        }

        #endregion
    }
}
