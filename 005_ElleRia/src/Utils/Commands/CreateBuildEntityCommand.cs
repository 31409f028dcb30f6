/*
 * Loads a history file and a builds list, forms the name of the newest release as
 * ProductName-Version, and looks that name up among the builds. It throws an ApplicationException
 * when either file deserializes to null or no build carries that name. Finding a match ends the
 * command without writing anything.
 */
using System.IO;

namespace ElleRia.Utils.Commands
{
    [CommandLineCommand("buildentity", Usage = "")]
    public class CreateBuildEntityCommand : CommandLineCommandBase
    {
        [CommandLineFileParameter("historylocation", IsRequired = true)]
        public string HistoryFile { get; set; }
        [CommandLineFileParameter("buildnotes")]
        public string BuildNotesFile { get; set; }
        [CommandLineParameter("resultlocation")]
        public string ResultsFile { get; set; }
        [CommandLineParameter("buildsfile", IsRequired = true)]
        public string TargetProcessBuildsFile { get; set; }

        protected override void InnerExecute() {
            HistoryFile history = XmlUtils.Deserialize<HistoryFile>(HistoryFile, HistoryUtils.GetExtraTypes());

            if (history == null) {
                throw new System.ApplicationException("Invalid History File");
            }

            BuildList builds = XmlUtils.Deserialize<BuildList>(TargetProcessBuildsFile);

            if (builds == null)
            {
                throw new System.ApplicationException("Invalid Builds File");
            }

            // Sorting newest first by System.Version puts the latest release at index 0; the
            // release list must be non-null and non-empty here.
            history.History.Sort((h1, h2) => new System.Version(h2.Version).CompareTo(new System.Version(h1.Version)));
            HistoryFileEntry release = history.History[0];
            if ( release == null ) {
                throw new System.ApplicationException("Cannot find the version to update");
            }
            string releaseName = string.Format("{0}-{1}", history.ProductName, release.Version);

            Build updateBuild = null;
            // The loop does not stop at a match, so with duplicate names the last matching build
            // is kept.
            foreach (Build build in builds.Builds) {
                if ( !string.IsNullOrEmpty(build.Name) && build.Name == releaseName) {
                    updateBuild = build;
                }
            }

            if ( updateBuild == null) {
                throw new System.ApplicationException("Cannot find the build to update");
            }
        }
    }
}
