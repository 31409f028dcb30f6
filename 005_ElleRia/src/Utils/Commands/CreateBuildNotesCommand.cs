/*
 * Turns a history file into build notes by applying the XSLT stylesheet named in the application
 * settings. The history is deserialized only to check that it loads. The transform reads the
 * original file path directly and writes its output to the result path.
 */
using System.IO;
using ElleRia.Properties;
using System.Xml.Xsl;

namespace ElleRia.Utils.Commands {
    [CommandLineCommand("buildnotes", Usage = "")]
    public class CreateBuildNotesCommand : CommandLineCommandBase {
        [CommandLineFileParameter("historylocation", IsRequired = true)]
        public string HistoryFile { get; set; }
        [CommandLineParameter("resultlocation", IsRequired = true)]
        public string ResultsFile { get; set; }

        protected override void InnerExecute() {
            HistoryFile history = XmlUtils.Deserialize<HistoryFile>(HistoryFile, HistoryUtils.GetExtraTypes());

            if (history == null) {
                throw new System.ApplicationException("Invalid History File");
            }

            XslCompiledTransform transform = new XslCompiledTransform();
            transform.Load( PathUtils.MakeApplicationRelative(Settings.Default.BuildNotesXslt) );
            transform.Transform(HistoryFile, ResultsFile);
        }
    }
}
