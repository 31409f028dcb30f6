/*
 * Adds a new, empty release entry to the top of a history file and saves it back to the same path.
 * The version comes from the version parameter or, if that is absent, from the newest entry with
 * its build number raised by the configured default step. When an entry with the same first three
 * version components already exists, it prints a message and leaves the file untouched. A new
 * entry carries over the newest entry's known issues, links and notes.
 */
using System;

namespace ElleRia.Utils.Commands {
    [CommandLineCommand("updatehistory", Usage = "")]
    public class UpversionHistoryCommand : CommandLineCommandBase {
        [CommandLineFileParameter("filename", IsRequired = true)]
        public string HistoryFile { get; set; }
        [CommandLineParameter("version")]
        public string Version { get; set; }

        protected override void InnerExecute() {
            HistoryFile history = XmlUtils.Deserialize<HistoryFile>(HistoryFile, HistoryUtils.GetExtraTypes());

            if (history == null) {
                throw new ApplicationException("Invalid History File");
            }

            if ((history.History != null) && (history.History.Count > 0)) {
                // Sorting newest first by System.Version makes index 0 the latest release; a file
                // without entries is left alone.
                history.History.Sort((h1, h2) => new Version(h2.Version).CompareTo(new Version(h1.Version)));

                Version useVersion = null;
                // get the latest history entry
                HistoryFileEntry findHistory = history.History[0];

                if (string.IsNullOrEmpty(Version)) {
                    // no version has been chosen, so just use the latest one
                    useVersion = new Version(findHistory.Version);
                    // Example: latest "1.2.3" with step S becomes 1.2.(3+S).0, because a missing
                    // revision (-1) is raised to 0.
                    useVersion = new Version(useVersion.Major, useVersion.Minor, useVersion.Build + Properties.Settings.Default.DefaultVersionUpdateStep, useVersion.Revision >= 0 ? useVersion.Revision : 0);
                    Console.WriteLine("Version not given so using default stepping {0} applied to found version {1}", Properties.Settings.Default.DefaultVersionUpdateStep, findHistory.Version);
                } else {
                    // a version has been chosen, so use it
                    useVersion = new Version(Version);                   
                }

                useVersion = new Version(useVersion.Major, useVersion.Minor, Math.Max(useVersion.Build, 0), Math.Max(useVersion.Revision, 0));

                // test if we already have one for this version
                HistoryFileEntry testHistory = history.History.Find(hist => new Version(hist.Version).ToString(3) == useVersion.ToString(3));

                if (testHistory == null) {
                    // version not found, so add one for this version
                    HistoryFileEntry newHistory = new HistoryFileEntry() {
                        Version = useVersion.ToString(3),
                        FixedIssues = new System.Collections.Generic.List<HistoryFileEntryItem>(),
                        KnownIssues = new System.Collections.Generic.List<HistoryFileEntryItem>(),
                        NewFeatures = new System.Collections.Generic.List<HistoryFileEntryItem>(),
                        Links = new System.Collections.Generic.List<HistoryFileLink>(),
                    };

                    // The known-issue items and link objects are added by reference, so both
                    // entries point at the same objects until the file is written.
                    if ( findHistory != null ) {
                        foreach (HistoryFileEntryItem item in findHistory.KnownIssues) {
                            newHistory.KnownIssues.Add(item);
                        }
                        foreach (HistoryFileLink item in findHistory.Links) {
                           newHistory.Links.Add( item );
                        }
                        newHistory.Notes = findHistory.Notes;
                    }                    

                    // Inserting at index 0 keeps the newest-first order, and the whole sorted list
                    // is written, so older entries are saved in sorted order too.
                    history.History.Insert(0, newHistory );

                    XmlUtils.Serialize(HistoryFile, history);
                } else {
                    Console.WriteLine("History already contains an entry for the given version, aborting.");
                } 
            }
        }
    }
}
