/*
 * Rewrites a setup project file in place: it reads the whole text, chooses a three-part version,
 * replaces the ProductCode and PackageCode values with new uppercase GUIDs and the ProductVersion
 * value with that version, then writes the text back over the same file.
 */
using System;
using System.IO;
using ElleRia.Properties;
using System.Text.RegularExpressions;


namespace ElleRia.Utils.Commands
{
  [CommandLineCommand("updatesetup", Usage = "")]
  public class UpdateSetupProjectCommand : CommandLineCommandBase
  {
    private Regex ProductCodeRegex = new Regex(@"(?:\""ProductCode\"" = \""8.){(?<guid>[\d\w-]+)}\""");
		private Regex PackageCodeRegex = new Regex(@"(?:\""PackageCode\"" = \""8.){(?<guid>[\d\w-]+)}\""");
		private Regex VersionRegex = new Regex("(?:\\\"ProductVersion\\\" = \\\"8.)(?<version>\\d+.\\d+.\\d+)\\\"");



    [CommandLineFileParameter("filename", IsRequired = true)]
    public string Filename { get; set; }

    [CommandLineParameter("version")]
    public string Version { get; set; }



    protected override void InnerExecute()
    {
      string content = string.Empty;
      using (StreamReader infile = new StreamReader(File.OpenRead(Filename)))
      {
        content = infile.ReadToEnd();

        Version vers = null;
        if (string.IsNullOrEmpty(Version))
        {
          Group versionMatch = VersionRegex.Match(content).Groups["version"];
          vers = new Version(versionMatch.Value);
          // With no version given, the file's ProductVersion is raised by the default step; with a
          // step of 1, 1.2.3 becomes 1.2.4.
          vers = new Version(vers.Major, vers.Minor, vers.Build + Settings.Default.DefaultVersionUpdateStep);
        }
        else
        {
          vers = new Version(Version);
          // A version such as "1.2" has Build -1, which this constructor rejects, so it is clamped
          // to give 1.2.0.
          vers = new Version(vers.Major, vers.Minor, Math.Max(vers.Build, 0));
        }

        //replace our product code, package code and product version
				content = ProductCodeRegex.Replace(content, string.Format("\"ProductCode\" = \"8:{{{0}}}\"", Guid.NewGuid().ToString("D").ToUpper()));
				// Each Replace call makes one GUID, so the package and product codes differ.
				content = PackageCodeRegex.Replace(content, string.Format("\"PackageCode\" = \"8:{{{0}}}\"", Guid.NewGuid().ToString("D").ToUpper()));
        content = VersionRegex.Replace(content, string.Format("\"ProductVersion\" = \"8:{0}\"", vers.ToString(3)));

      }

      //write it out again
      using (StreamWriter outfile = new StreamWriter(Filename))
      {
        outfile.Write(content);
      }
    }
  }
}
