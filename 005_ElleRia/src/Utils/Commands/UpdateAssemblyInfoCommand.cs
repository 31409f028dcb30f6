using System;
using System.IO;
using ElleRia.Properties;
using System.Text.RegularExpressions;


namespace ElleRia.Utils.Commands
{
	/// <summary>
	/// Rewrites AssemblyVersion and AssemblyFileVersion in place, and AssemblyInformationalVersion
	/// when infoversion is given.
	/// </summary>
	[CommandLineCommand("updateassembly", Usage="")]
	public class UpdateAssemblyInfoCommand : CommandLineCommandBase
	{
		/// <summary>
		/// Only digits and dots are matched, so a form like "1.0.*" is not found. The group value
		/// is then empty and the Version constructor throws, leaving the file unwritten.
		/// </summary>
		private Regex VersionRegex = new Regex(@"(?:\[assembly: AssemblyVersion\(\s*\"")(?<version>[\d\.]+)\""\s*\)\]");
		private Regex FileVersionRegex = new Regex(@"(?:\[assembly: AssemblyFileVersion\(\s*\"")(?<version>[\d\.]+)\""\s*\)\]");
    /// <summary>
    /// Major and minor must each be a single digit here: "1.2.345" matches, "10.2.3" does not and
    /// is left as is.
    /// </summary>
    private Regex InfoVersionRegex = new Regex(@"(?:\[assembly: AssemblyInformationalVersion\(\s*\"")(?<version>\d\.\d\.\d+)\""\s*\)\]");

    [CommandLineFileParameter("filename", IsRequired = true)]
    public string Filename { get; set; }

    [CommandLineParameter("version")]
    public string Version { get; set; }

    [CommandLineParameter("infoversion")]
    public string InfoVersion { get; set; }
		
    [CommandLineParameter("buildstepping")]
    public int? BuildStep { get; set; }

    [CommandLineParameter("revisionstepping")]
    public int? RevStep { get; set; }



    protected override void InnerExecute()
    {
      string content = string.Empty;
      using (StreamReader infile = new StreamReader(File.OpenRead(Filename), true))
      {
        content = infile.ReadToEnd();

        Version vers = null;
        if (string.IsNullOrEmpty(Version))
        {
          Match result = VersionRegex.Match(content);

          Group versionMatch = VersionRegex.Match(content).Groups["version"];
        
          if (BuildStep == null && RevStep == null)
          {
            // if no version and not stepping is specified then we will augment the build version by 1 like MS would
            vers = new Version(versionMatch.Value);
            vers = new Version(vers.Major, vers.Minor, vers.Build + Settings.Default.DefaultVersionUpdateStep, 0);

            Console.WriteLine("Version not given so using default build stepping of {0}.  Upgrading version {1} to {2}",
              Settings.Default.DefaultVersionUpdateStep, versionMatch.Value, vers);
          }
          else if (BuildStep == null)
          {
            // if no version and only the revision step is specified then we will have to
            // determine our version from the build file and just increment the revision
            vers = new Version(versionMatch.Value);
            // Revision is -1 when the file holds only three parts, so 1.2.3 with a step of 1 gives
            // 1.2.3.0.
            vers = new Version(vers.Major, vers.Minor, vers.Build, vers.Revision + RevStep.Value);

            Console.WriteLine("Version not given so using specified Revision stepping of {0}.  Upgrading version {1} to {2}",
              RevStep.Value, versionMatch.Value, vers);
          }
          else if (RevStep == null)
          {
            // if no version and only the build step is specified then we will have to
            // determine our version from the build file and just increment the build stepping
            vers = new Version(versionMatch.Value);
            vers = new Version(vers.Major, vers.Minor, vers.Build + BuildStep.GetValueOrDefault(0), 0);

            Console.WriteLine("Version not given so using specified build stepping of {0}.  Upgrading version {1} to {2}",
              BuildStep.Value, versionMatch.Value, vers);
          }
          else
          {
            // if no version is specified but build step and revision steps are both given
            // then we will determine the version by reading it from the build file and
            // augmenting it by the specified steps
            vers = new Version(versionMatch.Value);
            vers = new Version(vers.Major, vers.Minor, vers.Build + BuildStep.Value, vers.Revision + RevStep.Value);

            // Placeholder {3} is the revision step, listed last among the arguments.
            Console.WriteLine("Version not given so using specified build stepping of {0} and revision stepping of {3}.  Upgrading version {1} to {2}", 
              BuildStep.Value, versionMatch.Value, vers, RevStep.Value);
          }

        }
        else
        { 
          //set our new version to be what is entered at the command at command line
          vers = new Version(Version);
          vers = new Version(vers.Major, vers.Minor, Math.Max(vers.Build, 0), Math.Max(vers.Revision, 0));
        }
        
        if (!string.IsNullOrEmpty(InfoVersion))
        {
          // InfoVersion is written verbatim, without being checked against any version format.
          content = InfoVersionRegex.Replace(content, string.Format(@"[assembly: AssemblyInformationalVersion( ""{0}"" )]", InfoVersion));
        }

        //replace our file version and our assembly version
        content = FileVersionRegex.Replace(content, string.Format(@"[assembly: AssemblyFileVersion( ""{0}"" )]", vers.ToString(4)));
        content = VersionRegex.Replace(content, string.Format(@"[assembly: AssemblyVersion( ""{0}"" )]", vers.ToString(4)));

      }

      //write it out again
      using (StreamWriter outfile = new StreamWriter(Filename))
      {
        // This runs after the reader's using block has closed the file, so reopening it for
        // writing does not conflict with the read handle.
        outfile.Write(content);
      }
		}
	}
}
