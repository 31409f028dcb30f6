// Part of the IOC finder stand-in: writes the report (an HTML folder, or one Word-readable HTML document).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace IocFinder
{
    /// <summary>
    /// Writes the hits as report files.
    /// </summary>
    public static class ReportWriter
    {
        #region Methods

        /// <summary>
        /// The HTML report folder: index.html (summary) and ByHost.html (the hits by host), the two pages the program reads.
        /// </summary>
        public static void WriteHtml(string folder, List<Indicator> iocs, List<AuditBundle> bundles, List<Hit> hits)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "index.html"), Page("IOC Report",
                string.Format("<div id=\"summary\"><p>{0} IOC(s) searched in {1} audit bundle(s); {2} hit(s).</p></div>\n", iocs.Count, bundles.Count, hits.Count)
                + "<div id=\"IOC_BODY\"></div>\n"));
            // The program keeps the first 74 characters of ByHost.html and the text from the host list on
            // (IOCFinderDelegator.ConvertReport), so the page opens with exactly 74 characters of whole tags.
            File.WriteAllText(Path.Combine(folder, "ByHost.html"), "<html>\n<head><title>IOC Report by host</title></head>\n<body class=\"hosts\">"
                + "\n<h1>IOC Report by host</h1>\n"
                + "<div class=\"module_body module_body_border\"><ul id=\"siglist\">\n"
                + string.Concat(bundles.Select(b => string.Format("<li>{0}<ul>{1}</ul></li>\n", Encode(b.Host),
                    string.Concat(hits.Where(h => h.Host == b.Host).Select(h => string.Format("<li>{0} ({1} hit(s))</li>", Encode(h.Ioc.Name), h.Count))))))
                + "</ul></div>\n</body>\n</html>\n");
        }

        /// <summary>
        /// The document report: one HTML file (Word opens it) with a table of the hits.
        /// </summary>
        public static void WriteDocument(string file, List<Indicator> iocs, List<AuditBundle> bundles, List<Hit> hits)
        {
            string directory = Path.GetDirectoryName(file);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            StringBuilder body = new StringBuilder();
            body.AppendFormat("<p>{0} IOC(s) searched in {1} audit bundle(s).</p>\n<table border=\"1\"><tr><th>Host</th><th>IOC</th><th>Hits</th><th>Audited</th></tr>\n",
                iocs.Count, bundles.Count);
            foreach (Hit hit in hits)
            {
                body.AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3:u}</td></tr>\n", Encode(hit.Host), Encode(hit.Ioc.Name), hit.Count, hit.Date);
            }
            body.Append("</table>\n");
            File.WriteAllText(file, Page("IOC Report", body.ToString()));
        }

        private static string Page(string title, string body)
        {
            return string.Format("<!DOCTYPE html>\n<html>\n<head><meta charset=\"utf-8\"><title>{0}</title></head>\n<body>\n<h1>{0}</h1>\n{1}</body>\n</html>\n", title, body);
        }

        private static string Encode(string text)
        {
            return WebUtility.HtmlEncode(text);
        }

        #endregion
    }
}
