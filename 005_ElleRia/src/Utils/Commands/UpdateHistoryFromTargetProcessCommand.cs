/*
 * Rebuilds one release entry of an XML history file from exported XML lists of bugs, stories,
 * tasks and builds. InnerExecute loads all five files and throws ApplicationException for any that
 * deserializes to null. It then sorts releases newest first and picks the entry to update: the
 * requested version, created if absent, or else the newest. That entry's three item lists are
 * cleared and refilled from BuildNotes-tagged items matching the build name "ProductName-Version".
 * The history file is written back only when it holds at least one release.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace ElleRia.Utils.Commands
{
    [CommandLineCommand("autoupdate", Usage = "")]
    public class UpdateHistoryFromTargetProcessCommand : CommandLineCommandBase
    {
        [CommandLineFileParameter("filename", IsRequired = true)]
        public string HistoryFile { get; set; }

        /// <summary>
        /// Optional; when empty, the newest release after sorting is the one updated.
        /// </summary>
        [CommandLineParameter("version")]
        public string Version { get; set; }

        [CommandLineParameter("bugsfile", IsRequired = true)]
        public string TargetProcessBugsFile { get; set; }

        [CommandLineParameter("storiesfile", IsRequired = true)]
        public string TargetProcessStoriesFile { get; set; }

        [CommandLineParameter("tasksfile", IsRequired = true)]
        public string TargetProcessTasksFile { get; set; }

        [CommandLineParameter("buildsfile", IsRequired = true)]
        public string TargetProcessBuildsFile { get; set; }

        /// <summary>
        /// Optional extra filter: when set, an item must carry this tag as well as BuildNotes.
        /// </summary>
        [CommandLineParameter("subtag")]
        public string SubTag { get; set; }

        protected override void InnerExecute()
        {
            // Passes the entry, item and link types from HistoryUtils.GetExtraTypes, unlike the
            // four list files, which are loaded with no extra types.
            HistoryFile history = XmlUtils.Deserialize<HistoryFile>(HistoryFile, HistoryUtils.GetExtraTypes());
            if (history == null)
            {
                throw new ApplicationException("Invalid History File");
            }

            BugList bugsList = XmlUtils.Deserialize<BugList>(TargetProcessBugsFile);
            if (bugsList == null)
            {
                throw new ApplicationException("Invalid Bugs File");
            }

            StoryList storyList = XmlUtils.Deserialize<StoryList>(TargetProcessStoriesFile);
            if (storyList == null)
            {
                throw new ApplicationException("Invalid Stories File");
            }

            TaskList taskList = XmlUtils.Deserialize<TaskList>(TargetProcessTasksFile);
            if (taskList == null)
            {
                throw new ApplicationException("Invalid Tasks File");
            }

            BuildList buildList = XmlUtils.Deserialize<BuildList>(TargetProcessBuildsFile);
            if (buildList == null)
            {
                throw new ApplicationException("Invalid Builds File");
            }

            // First order the releases
            if (history.History != null && history.History.Count > 0)
            {
                // Sorts descending by System.Version, so "1.10" ranks above "1.9". Every stored
                // Version string must parse as a Version, or the constructor throws during the
                // sort.
                history.History.Sort((h1, h2) =>
                                         {
                                             Version v1 = new Version(h1.Version);
                                             Version v2 = new Version(h2.Version);
                                             return v2.CompareTo(v1);
                                         });

                HistoryFileEntry latest = history.History[0];

                if (!String.IsNullOrEmpty(Version))
                {
                    Version updateVersion = new Version(Version);
                    updateVersion = new Version(updateVersion.Major, updateVersion.Minor, Math.Max(updateVersion.Build, 0));

                    HistoryFileEntry version = history.History.Find(hist => new Version(hist.Version).ToString(3) == updateVersion.ToString(3));
                    if (version == null)
                    {
                        // The new entry starts with empty lists. It then takes the previous newest
                        // entry's Notes and the same link objects, added to a fresh list.
                        // Inserting at index 0 puts it first even if its version is lower than
                        // others.
                        version = new HistoryFileEntry() { Version = updateVersion.ToString(3), FixedIssues = new List<HistoryFileEntryItem>(), KnownIssues = new List<HistoryFileEntryItem>(), NewFeatures = new List<HistoryFileEntryItem>(), Links = new List<HistoryFileLink>() };

                        if (latest != null)
                        {
                            foreach (HistoryFileLink link in latest.Links)
                            {
                                version.Links.Add(link);
                            }

                            version.Notes = latest.Notes;
                        }

                        history.History.Insert(0, version);
                    }

                    latest = version;
                }

                if (latest == null)
                {
                    throw new ApplicationException("Cannot find the version to update");
                }

                // Now find the equivalent build in target process
                string buildName = String.Format("{0}-{1}", history.ProductName, latest.Version);
                // Every build whose name equals buildName sets the ID, so with duplicates the last
                // one wins. With no match, the entry keeps its old ID.
                foreach (Build build in buildList.Builds)
                {
                    if (!String.IsNullOrEmpty(build.Name) && build.Name == buildName)
                    {
                        latest.ID = build.Id;
                    }
                }

                // Clearing makes reruns replace rather than append, so items that no longer match
                // drop out. This requires the three lists to be non-null on the chosen entry.
                latest.FixedIssues.Clear();
                latest.KnownIssues.Clear();
                latest.NewFeatures.Clear();

                // Only bugs in the Fixed or Open state are used. Fixed bugs count when FixedIn
                // equals buildName, and Open bugs count when FoundIn does. Bugs in any other state
                // are skipped.
                foreach (Bug bug in bugsList.Bugs)
                {
                    if (bug.Tags.Contains("BuildNotes"))
                    {
                        if (String.IsNullOrEmpty(SubTag) || bug.Tags.Contains(SubTag))
                        {
                            if (bug.State == "Fixed" && bug.FixedIn == buildName)
                            {
                                // Bug items get no EntryType, unlike the story and task items
                                // below.
                                HistoryFileEntryItem item = new HistoryFileEntryItem() { Description = bug.Name, ID = bug.Id };

                                // Notes come only from comments marked "&#91;BuildNotes&#93;". The
                                // marker and div wrappers are stripped, and "&#44;" is turned back
                                // into a comma. If there are comments but none is marked, Notes
                                // ends up as an empty list, not null.
                                if (bug.Comments != null && bug.Comments.Count > 0)
                                {
                                    item.Notes = new List<string>();

                                    foreach (Comment comment in bug.Comments)
                                    {
                                        if (comment.Description.Contains("&#91;BuildNotes&#93;"))
                                        {
                                            // Example: "<div>&#91;BuildNotes&#93; Fixed crash&#44;
                                            // retry</div>" becomes "Fixed crash, retry".
                                            string note = comment.Description.Replace("&#91;BuildNotes&#93;", "").Replace("<div>", "").Replace("</div>", "").Replace("&#44;", ",").Trim();
                                            item.Notes.Add(note);
                                        }
                                    }
                                }

                                latest.FixedIssues.Add(item);
                            }
                            else if (bug.State == "Open" && bug.FoundIn == buildName)
                            {
                                // Known issues use the same note extraction as fixed bugs.
                                HistoryFileEntryItem item = new HistoryFileEntryItem() { Description = bug.Name, ID = bug.Id };

                                if (bug.Comments != null && bug.Comments.Count > 0)
                                {
                                    item.Notes = new List<string>();

                                    foreach (Comment comment in bug.Comments)
                                    {
                                        if (comment.Description.Contains("&#91;BuildNotes&#93;"))
                                        {
                                            string note = comment.Description.Replace("&#91;BuildNotes&#93;", "").Replace("<div>", "").Replace("</div>", "").Replace("&#44;", ",").Trim();
                                            item.Notes.Add(note);
                                        }
                                    }
                                }

                                latest.KnownIssues.Add(item);
                            }
                        }
                    }
                }

                // Stories need no state check, only CompletedIn equal to buildName. They go to
                // NewFeatures marked "UserStory".
                foreach (Story story in storyList.Stories)
                {
                    if (story.Tags.Contains("BuildNotes"))
                    {
                        if (String.IsNullOrEmpty(SubTag) || story.Tags.Contains(SubTag))
                        {
                            if (story.CompletedIn == buildName)
                            {
                                HistoryFileEntryItem item = new HistoryFileEntryItem() { Description = story.Name, ID = story.Id, EntryType = "UserStory" };

                                if (story.Comments != null && story.Comments.Count > 0)
                                {
                                    item.Notes = new List<string>();

                                    foreach (Comment comment in story.Comments)
                                    {
                                        if (comment.Description.Contains("&#91;BuildNotes&#93;"))
                                        {
                                            string note = comment.Description.Replace("&#91;BuildNotes&#93;", "").Replace("<div>", "").Replace("</div>", "").Replace("&#44;", ",").Trim();
                                            item.Notes.Add(note);
                                        }
                                    }
                                }

                                latest.NewFeatures.Add(item);
                            }
                        }
                    }
                }

                // Tasks also go to NewFeatures, marked "Task". Because this loop runs after the
                // story loop, tasks follow stories in the list.
                foreach (Task task in taskList.Tasks)
                {
                    if (task.Tags.Contains("BuildNotes"))
                    {
                        if (String.IsNullOrEmpty(SubTag) || task.Tags.Contains(SubTag))
                        {
                            if (task.CompletedIn == buildName)
                            {
                                HistoryFileEntryItem item = new HistoryFileEntryItem() { Description = task.Name, ID = task.Id, EntryType = "Task" };

                                if (task.Comments != null && task.Comments.Count > 0)
                                {
                                    item.Notes = new List<string>();

                                    foreach (Comment comment in task.Comments)
                                    {
                                        if (comment.Description.Contains("&#91;BuildNotes&#93;"))
                                        {
                                            string note = comment.Description.Replace("&#91;BuildNotes&#93;", "").Replace("<div>", "").Replace("</div>", "").Replace("&#44;", ",").Trim();
                                            item.Notes.Add(note);
                                        }
                                    }
                                }

                                latest.NewFeatures.Add(item);
                            }
                        }
                    }
                }

                // Overwrites the input path. The saved file keeps the newest-first order and
                // includes any entry inserted above.
                XmlUtils.Serialize(HistoryFile, history);
            }
        }
    }
}
