using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Quarizo.Model;
using ElleRia.Utils;

namespace Quarizo
{
    /// <summary>
    /// Command to merge two or more terms files together
    /// </summary>
    [CommandLineCommand("merge-terms", Usage = "Merges one or more terms files together using iocterm/@text as a key")]
    public class MergeTermsCommand : CommandLineCommandBase
    {
        /// <summary>
        /// Paths of files to merge terms from, in priority order (highest first)
        /// </summary>
        [CommandLineFileParameter("from", Usage = "One or more path to an iocterms database in priority order (highest first)", MustExist = true, AllowMultiple = true)]
        public string[] TermsPaths { get; set; }

        /// <summary>
        /// Path to write merged terms to
        /// </summary>
        [CommandLineFileParameter("to", Usage = "Path of a merged iocterms database")]
        public string OutPath { get; set; }

        /// <summary>
        /// Replace rather than merge
        /// </summary>
        [CommandLineParameter("replace", Usage = "Replace rather than merge terms (last-in wins)")]
        public bool Replace { get; set; }

        /// <summary>
        /// Comparison dlegate to sort IOC terms
        /// </summary>
        public static int CompareIocTermText(IocTerm a, IocTerm b)
        {
            // A null Text sorts as an empty string, so terms without text group at the front
            // instead of throwing.
            string textA = a.Text ?? String.Empty;
            string textB = b.Text ?? String.Empty;
            // This is a culture-sensitive comparison, so the sort order can differ from the
            // ordinal equality that GroupBy uses below.
            int c = textA.CompareTo(textB);
            return c;
        }

        /// <summary>
        /// Execute command
        /// </summary>
        protected override void InnerExecute()
        {
            var mirrorInstanceLists = new List<IocTermList>();
            foreach (string path in TermsPaths)
            {
                var mirrorInstanceList = Xml.Deserialize<IocTermList>(path);
                // A file with no Terms element reports zero rather than failing, and its list is
                // still passed on to the merge.
                WriteLine(1, "Read {0} terms from {1}", mirrorInstanceList.Terms == null ? 0 : mirrorInstanceList.Terms.Count, path);
                mirrorInstanceLists.Add(mirrorInstanceList);
            }

            var output = new IocTermList { LastModified = DateTime.UtcNow };
            // The lists keep the order of TermsPaths, highest priority first, which the merge
            // relies on for precedence.
            IocTermList.MergeTerms(output, Replace, mirrorInstanceLists);
            // Sorting before the duplicate check places duplicates next to each other in the saved
            // file.
            output.Terms.Sort(CompareIocTermText);

            // Check for duplicate text
            foreach (var text in output.Terms.GroupBy(t => t.Text).Where(g => g.Count() > 1).Select(g => g.Key))
            {
                // Duplicates are only reported, and the file is still saved with them.
                WriteError("ERROR: Duplicate text={0}", text);
            }

            // Save doc
            Xml.Serialize(OutPath, output);
            WriteLine("Merged {0} terms to {1}", output.Terms.Count, OutPath);
        }
    }
}
