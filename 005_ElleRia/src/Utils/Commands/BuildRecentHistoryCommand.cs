/*
 * Writes wiki-style release notes for only the newest release in a history XML file, optionally
 * followed by the notes of linked components that changed with it. InnerExecute sorts releases
 * newest first and writes a block of links built from the storage, wiki and repository bases. It
 * then writes the newest entry via WriteHistoryEntry. With resolvelinks, each link of that release
 * goes to WriteLink, which opens the linked history file and writes its releases newer than the
 * version the previous release linked to. Categories is shared state: WriteHistoryEntry adds each
 * product name it writes, and InnerExecute emits them as category tags at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ElleRia.Utils.Commands {
    [CommandLineCommand("recenthistory", Usage = "")]
    public class BuildRecentHistoryCommand : CommandLineCommandBase {
        [CommandLineFileParameter("historylocation", IsRequired = true)]
        public string HistoryFile { get; set; }
        [CommandLineParameter("resultlocation", IsRequired = true)]
        public string ResultsFile { get; set; }
        [CommandLineParameter("resolvelinks", IsRequired = false)]
        public bool ResolveLinks { get; set; }
        /// <summary>
        /// Not bound to a command-line parameter; InnerExecute replaces it with a new list on each
        /// run, and it collects one entry per distinct product name written.
        /// </summary>
        public List<string> Categories { get; set; }

        protected override void InnerExecute() {
            HistoryFile history = XmlUtils.Deserialize<HistoryFile>(HistoryFile, HistoryUtils.GetExtraTypes());

            if (history == null) {
                throw new System.ApplicationException("Invalid History File");
            }

            using (StreamWriter writer = new StreamWriter(File.Create(ResultsFile))) {
                // A null or empty release list produces an empty result file.
                if ((history.History != null) && (history.History.Count > 0)) {
                    // System.Version compares numerically per component, so "1.10.0" sorts above
                    // "1.9.3"; a version string Version cannot parse makes the sort throw. The
                    // sort reorders the deserialized list in place, leaving the newest release at
                    // index 0.
                    history.History.Sort((h1, h2) => new Version(h2.Version).CompareTo(new Version(h1.Version)));
                    HistoryFileEntry release = history.History[0];
                    HistoryFileEntry previousrelease = null;

                    // previousrelease stays null for a single-release history, which later makes
                    // WriteLink write only the exact linked version.
                    if (history.History.Count > 1) {
                        previousrelease = history.History[1];
                    }

                    Categories = new List<string>();

                    // The product title heading is only written when linked notes will follow, so
                    // each product's section then has its own title.
                    if (ResolveLinks && (release.Links != null) && (release.Links.Count > 0))
                    {
                        writer.WriteLine("={0}=", history.ProductTitle);
                        writer.WriteLine();
                    }

                    if (!string.IsNullOrEmpty(history.RepoBase) || !string.IsNullOrEmpty(history.WikiBase) || !string.IsNullOrEmpty(history.StorageBase) ) {
                        writer.WriteLine("'''Relevant Links'''");
                        if (!string.IsNullOrEmpty(history.StorageBase) ) {
                            // Example: StorageBase "B", ProductTitle "T", ProductName "N" and
                            // newest version "1.2.3" give "* Unsigned Binaries: BT\N-1.2.3\" and
                            // "* Signed Binaries: BT\N-1.2.3-Signed\"; the wiki and repository
                            // lines append N-1.2.3 to their own base.
                            writer.WriteLine("* Unsigned Binaries: {2}{0}\\{3}-{1}\\", history.ProductTitle, release.Version, history.StorageBase, history.ProductName);
                            writer.WriteLine("* Signed Binaries: {2}{0}\\{3}-{1}-Signed\\", history.ProductTitle, release.Version, history.StorageBase, history.ProductName);
                        }
                        if (!string.IsNullOrEmpty(history.WikiBase)) {
                            writer.WriteLine("* Release Notice: {2}{0}-{1}", history.ProductName, release.Version, history.WikiBase);
                        }
                        if (!string.IsNullOrEmpty(history.RepoBase)) {
                            writer.WriteLine("* Repository Tag: {2}tree/{0}-{1}", history.ProductName, release.Version, history.RepoBase);
                        }
                        writer.WriteLine();
                    }

                    WriteHistoryEntry(history, release, writer);

                    // Links are resolved after the main entry is written, so the component
                    // sections follow it.
                    if (ResolveLinks && (release.Links != null) && (release.Links.Count > 0))
                    {
                        foreach (HistoryFileLink link in release.Links)
                        {
                            WriteLink(link, previousrelease, writer);
                        }
                    }

                    // By now Categories holds the main product and each linked product that had a
                    // release written, each once.
                    foreach (string category in Categories) {
                        writer.WriteLine("[[Category:{0}]]", category);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the link's Location against the directory of the main history file, so relative
        /// locations work. A missing file, or a file without releases, is skipped without writing
        /// anything.
        /// </summary>
        private void WriteLink(HistoryFileLink link, HistoryFileEntry previous, StreamWriter writer) {
            // The trailing backslash makes Uri treat the path as a folder; without it, combining
            // would replace the last directory segment instead of appending below it.
            string dir = Path.GetDirectoryName(HistoryFile) + "\\";
            dir = Path.GetFullPath(dir);
            string fullpath = new Uri(new Uri(dir), link.Location).LocalPath;

            if (!File.Exists(fullpath)) {
                return;
            }
           
            HistoryFile history = XmlUtils.Deserialize<HistoryFile>(fullpath, HistoryUtils.GetExtraTypes());

            if ((history == null) || (history.History == null) || (history.History.Count <= 0)) {
                return;
            }

            // currentVersion is the version this release links to; previousVersion is the version
            // the previous release linked to for a component of the same name.
            Version currentVersion = new Version(link.Version);
            Version previousVersion = null;
            if ((previous != null) && 
                (previous.Links != null) &&
                previous.Links.Find(findlink => findlink.Name == link.Name) != null) {
                
                HistoryFileLink previouslink = previous.Links.Find(findlink => findlink.Name == link.Name);
                if (previouslink != null) {
                    previousVersion = new Version(previouslink.Version);
                }
            }

            // If previousVersion is null, the lifted comparison is false and it stays null. If the
            // previous link was the same or newer, the range would be empty, so it is reset and
            // only the exact version is written.
            if (previousVersion >= currentVersion) {
                previousVersion = null;
            }

            // The exact version string must be present in the linked file, else nothing is
            // written, not even the title; "1.2" does not match "1.2.0" here.
            HistoryFileEntry release = history.History.Find(findentry => findentry.Version == link.Version);

            if (release == null) {
                return;
            }

            writer.WriteLine("={0}=", history.ProductTitle);
            writer.WriteLine();

            if (previousVersion == null) {
                WriteHistoryEntry(history, release, writer);
                return;
            }

            // Example: previous link 1.2.0 and current link 1.4.0 select 1.3.0 and 1.4.0 but not
            // 1.2.0. Entries keep the linked file's own order, because that list is not sorted.
            List<HistoryFileEntry> releases = history.History.FindAll(findentry => {
                Version thisVersion = new Version(findentry.Version);

                if (thisVersion <= currentVersion && thisVersion > previousVersion) {
                    return true;
                }

                return false;
            });

            foreach (HistoryFileEntry foundrelease in releases) {
                WriteHistoryEntry(history, foundrelease, writer);
            }
        }

        /// <summary>
        /// Like the full-history writer, but prefixes each item with #ID and records the product
        /// name in Categories; the null check lets it run even when Categories was never set.
        /// </summary>
        private void WriteHistoryEntry(HistoryFile history, HistoryFileEntry release, StreamWriter writer) {
            writer.WriteLine("==={0}-{1}===", history.ProductName, release.Version);
            if ((Categories != null) && (!Categories.Contains(history.ProductName))) {
                Categories.Add(history.ProductName);
            }
            if (!string.IsNullOrEmpty(release.Notes)) {
                writer.WriteLine("''NOTE: {0}''", release.Notes);
            }
            if ((release.Links != null) && (release.Links.Count > 0)) {
                foreach (HistoryFileLink link in release.Links) {
                    writer.WriteLine("* {0} {1}-{2}", link.LinkType, link.Name, link.Version);
                }
            }
            writer.WriteLine();
            if ((release.NewFeatures != null) && (release.NewFeatures.Count > 0)) {
                writer.WriteLine("'''New'''");
                foreach (HistoryFileEntryItem feature in release.NewFeatures) {
                    writer.WriteLine("* #{0} {1}", feature.ID, feature.Description);

                    if ((feature.Notes != null) && (feature.Notes.Count > 0)) {
                        foreach (string note in feature.Notes) {
                            writer.WriteLine("** {0}", note);
                        }
                    }
                }
                writer.WriteLine();
            }
            if ((release.FixedIssues != null) && (release.FixedIssues.Count > 0))
            {
                writer.WriteLine("'''Fixed'''");

                foreach (HistoryFileEntryItem issue in release.FixedIssues)
                {
                    writer.WriteLine("* #{0} {1}", issue.ID, issue.Description);

                    if ((issue.Notes != null) && (issue.Notes.Count > 0))
                    {
                        foreach (string note in issue.Notes)
                        {
                            writer.WriteLine("** {0}", note);
                        }
                    }
                }
                writer.WriteLine();
            }            
            if ((release.KnownIssues != null) && (release.KnownIssues.Count > 0)) {
                writer.WriteLine("'''Known Issues'''");

                foreach (HistoryFileEntryItem issue in release.KnownIssues) {
                    writer.WriteLine("* #{0} {1}", issue.ID, issue.Description);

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
