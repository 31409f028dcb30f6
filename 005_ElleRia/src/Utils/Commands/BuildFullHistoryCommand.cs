/*
 * Reads a history XML file and writes all of it as a wiki-style text page at the result path.
 * InnerExecute deserializes the history with the shared extra types and writes the product title
 * heading. When showfeatures is set, it then writes the current and planned feature lists. Finally
 * it hands each release, in file order, to WriteHistoryEntry. All output goes through one
 * StreamWriter on a freshly created file, so any earlier file at the result path is replaced.
 */
using System.IO;

namespace ElleRia.Utils.Commands {
    [CommandLineCommand("fullhistory", Usage = "")]
    public class BuildFullHistoryCommand : CommandLineCommandBase {       
        [CommandLineFileParameter("historylocation", IsRequired = true)]
        public string HistoryFile { get; set; }
        [CommandLineParameter("resultlocation", IsRequired = true)]
        public string ResultsFile { get; set; }
        [CommandLineParameter("showfeatures", IsRequired = false)]
        public bool ShowFeatures { get; set; }

        protected override void InnerExecute() {
            HistoryFile history = XmlUtils.Deserialize<HistoryFile>(HistoryFile, HistoryUtils.GetExtraTypes());

            // A null result becomes an ApplicationException, and the writer is only opened after
            // this check, so a bad history never leaves a result file behind.
            if (history == null) {
                throw new System.ApplicationException("Invalid History File");
            }

            // File.Create creates or truncates the result file, and the using block flushes and
            // closes it even if writing throws part way.
            using (StreamWriter writer = new StreamWriter(File.Create(ResultsFile))) {
                writer.WriteLine("={0}=", history.ProductTitle);
                writer.WriteLine();

                // Both feature sections need showfeatures and a non-empty list; a null list and an
                // empty list are treated alike and produce no heading.
                if ((history.Features != null) && (history.Features.Count > 0) && ShowFeatures) {
                    writer.WriteLine("==Features==");

                    // Each item becomes a first-level bullet and each of its notes a second-level
                    // bullet, e.g. description "Search" with note "ignores case" gives "* Search"
                    // then "** ignores case".
                    foreach (HistoryFileEntryItem feature in history.Features) {
                        writer.WriteLine("* {0}", feature.Description);

                        if ((feature.Notes != null) && (feature.Notes.Count > 0)) {
                            foreach (string note in feature.Notes) {
                                writer.WriteLine("** {0}", note);
                            }
                        }
                    }
                    writer.WriteLine();
                }
                if ((history.PlannedFeatures != null) && (history.PlannedFeatures.Count > 0) && ShowFeatures) {
                    writer.WriteLine("==Planned Features==");

                    foreach (HistoryFileEntryItem plannedfeature in history.PlannedFeatures)
                    {
                        writer.WriteLine("* {0}", plannedfeature.Description);

                        if ((plannedfeature.Notes != null) && (plannedfeature.Notes.Count > 0))
                        {
                            foreach (string note in plannedfeature.Notes)
                            {
                                writer.WriteLine("** {0}", note);
                            }
                        }
                    }
                    writer.WriteLine();
                }
                // Releases are written in the order they appear in the file, with no sorting,
                // unlike the recent-history command.
                if ((history.History != null) && (history.History.Count > 0)) {
                    writer.WriteLine("==Release History==");
                    writer.WriteLine();

                    foreach (HistoryFileEntry release in history.History) {
                        WriteHistoryEntry(history, release, writer);
                    }
                }
            }
        }

        /// <summary>
        /// Writes one release as a level-three heading named ProductName-Version, e.g. product
        /// "App" and version "1.2.0" give "===App-1.2.0===", followed by an italic note, link
        /// bullets, and bold New, Fixed and Known Issues sections.
        /// </summary>
        private void WriteHistoryEntry(HistoryFile history, HistoryFileEntry release, StreamWriter writer) {
            writer.WriteLine("==={0}-{1}===", history.ProductName, release.Version);
            if (!string.IsNullOrEmpty(release.Notes)) {
                writer.WriteLine("''NOTE: {0}''", release.Notes);
            }

            // Each link is written as type, name and version; the blank line after the links is
            // written even when there are none, separating the header from the sections.
            if ((release.Links != null) && (release.Links.Count > 0)) {
                foreach (HistoryFileLink link in release.Links) {
                    writer.WriteLine("* {0} {1}-{2}", link.LinkType, link.Name, link.Version);
                }
            }
            writer.WriteLine();

            // Each section is skipped entirely when its list is null or empty, so no heading
            // appears without items; items print only their description, not their ID.
            if ((release.NewFeatures != null) && (release.NewFeatures.Count > 0)) {
                writer.WriteLine("'''New'''");

                foreach (HistoryFileEntryItem feature in release.NewFeatures) {
                    writer.WriteLine("* {0}", feature.Description);

                    if ((feature.Notes != null) && (feature.Notes.Count > 0)) {
                        foreach (string note in feature.Notes) {
                            writer.WriteLine("** {0}", note);
                        }
                    }
                }
                writer.WriteLine();
            }
            if ((release.FixedIssues != null) && (release.FixedIssues.Count > 0)) {
                writer.WriteLine("'''Fixed'''");

                foreach (HistoryFileEntryItem issue in release.FixedIssues) {
                    writer.WriteLine("* {0}", issue.Description);

                    if ((issue.Notes != null) && (issue.Notes.Count > 0)) {
                        foreach (string note in issue.Notes) {
                            writer.WriteLine("** {0}", note);
                        }
                    }
                }
                writer.WriteLine();
            }
            if ((release.KnownIssues != null) && (release.KnownIssues.Count > 0)) {
                writer.WriteLine("'''Known Issues'''");

                foreach (HistoryFileEntryItem issue in release.KnownIssues) {
                    writer.WriteLine("* {0}", issue.Description);

                    if ((issue.Notes != null) && (issue.Notes.Count > 0)) {
                        foreach (string note in issue.Notes) {
                            writer.WriteLine("** {0}", note);
                        }
                    }
                }
                writer.WriteLine();
            }
        }
    }
}
