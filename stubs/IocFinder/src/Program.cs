// Stand-in for the IOC finder (IOCFinder.exe), an outside program that searches audit results for indicators of
// compromise; the real tool is not rebuilt here. It takes the arguments the program passes
// (IOCFinderDelegator.GetReportDocArguments/GetReportHtmlArguments):
//     IOCFinder.exe report -i <IOC folder or file> -s <audit folder> -t doc|html -o <output>
// loads the .ioc/.xml indicator files, evaluates their simple terms (IndicatorItem: Context document/search,
// Content, condition is/isnot/contains/containsnot/matches/starts-with/ends-with/greater-than/less-than;
// Indicator operator AND/OR) against the item lists of each audit bundle (the audit folder, or each of its
// subfolders holding item lists), and writes to standard output the lines the delegator parses:
//     "INFO: <n> iocs were loaded."  "INFO: Beginning search of audit bundle (i of n) ..."  "INFO: Searched ..."
//     "<yyyyMMddHHmmss>,<host>,<IOC file>,<hit count>" for each IOC that matched a host
//     "INFO: Generating HTML report at <folder>..." (index.html, ByHost.html) or
//     "INFO: Generating docx report at <file>..." (the report as a Word-readable HTML document).
// Exit codes: 0 done, 1 bad arguments or input.
using System;
using System.Collections.Generic;
using System.IO;

namespace IocFinder
{
    /// <summary>
    /// The IOC finder's start: checks the arguments and runs the report.
    /// </summary>
    public static class Program
    {
        #region Methods

        /// <summary>
        /// Runs "report" with the given options.
        /// </summary>
        public static int Main(string[] args)
        {
            Dictionary<string, string> options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 1; i + 1 < args.Length; i += 2)
            {
                options[args[i]] = args[i + 1];
            }
            if (args.Length == 0 || args[0] != "report" || args.Length % 2 != 1
                || !options.ContainsKey("-i") || !options.ContainsKey("-s") || !options.ContainsKey("-o"))
            {
                Console.Error.WriteLine("Usage: IOCFinder.exe report -i <iocs> -s <audit folder> -t doc|html -o <output>");
                return 1;
            }
            string type = options.ContainsKey("-t") ? options["-t"].ToLowerInvariant() : "html";
            if (type != "html" && type != "doc")
            {
                Console.Error.WriteLine("Report type must be doc or html, not '{0}'.", type);
                return 1;
            }

            try
            {
                List<Indicator> iocs = Indicator.Load(options["-i"]);
                Info("{0} iocs were loaded.", iocs.Count);
                List<AuditBundle> bundles = AuditBundle.Find(options["-s"]);
                List<Hit> hits = new List<Hit>();
                for (int b = 0; b < bundles.Count; b++)
                {
                    Info("Beginning search of audit bundle ({0} of {1}) {2}", b + 1, bundles.Count, bundles[b].Folder);
                    foreach (Indicator ioc in iocs)
                    {
                        int count = ioc.Evaluate(bundles[b]);
                        Info("Searched {0} for {1}: {2} hit(s)", bundles[b].Host, ioc.Name, count);
                        if (count > 0)
                        {
                            Hit hit = new Hit { Date = bundles[b].Date, Host = bundles[b].Host, Ioc = ioc, Count = count };
                            hits.Add(hit);
                            Console.WriteLine("{0:yyyyMMddHHmmss},{1},{2},{3}", hit.Date, hit.Host, ioc.File, count);
                        }
                    }
                }

                string output = Path.GetFullPath(options["-o"]);
                if (type == "html")
                {
                    Info("Generating HTML report at {0}...", output);
                    ReportWriter.WriteHtml(output, iocs, bundles, hits);
                }
                else
                {
                    Info("Generating docx report at {0}...", output);
                    ReportWriter.WriteDocument(output, iocs, bundles, hits);
                }
                Info("Report complete.");
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// A progress line: "INFO: " and the message (hit lines have no prefix).
        /// </summary>
        private static void Info(string format, params object[] args)
        {
            Console.WriteLine("INFO: " + format, args);
        }

        #endregion
    }

    /// <summary>
    /// One IOC that matched one host.
    /// </summary>
    public class Hit
    {
        /// <summary>
        /// When the host was audited (UTC).
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// The audited host.
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// The IOC that matched.
        /// </summary>
        public Indicator Ioc { get; set; }

        /// <summary>
        /// How many item matches made it true.
        /// </summary>
        public int Count { get; set; }
    }
}
