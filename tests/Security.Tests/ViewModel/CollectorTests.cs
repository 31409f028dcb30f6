using System;
using System.Collections.Generic;
using System.IO;
using BelbeVia;
using BelbeVia.Data;
using BelbeVia.UI.ViewModel;
using ElleRia.Utils;
using Security.Tests.Outside;
using Xunit;

namespace Security.Tests.ViewModel
{
    /// <summary>
    /// Generate a portable collector: the collector folder gets the audit script, the agents, the
    /// scripts that run them and the IOCs.
    /// </summary>
    [Collection("ApplicationManager")]
    public class CollectorTests
    {
        [Fact]
        public void GeneratingAPortableCollector_WritesScriptAgentsRunScriptsAndIocs()
        {
            using (var outside = new OutsideFixture())
            {
                // The agents are placed beside the program by the fixture; the run scripts come
                // with the view models' output.
                string bin = Path.GetDirectoryName(typeof(CollectorTests).Assembly.Location);
                string portable = PathUtils.MakeApplicationRelative("Configuration/Portable");
                Directory.CreateDirectory(portable);
                // Copies the run scripts from the test output into the application-relative
                // Configuration/Portable folder, which is where the collector's run scripts are
                // expected.
                foreach (string file in Directory.GetFiles(Path.Combine(bin, "Configuration", "Portable")))
                {
                    string target = Path.Combine(portable, Path.GetFileName(file));
                    // When both folders resolve to the same place, the file is already there.
                    // Copying a file onto itself throws, so that copy is skipped.
                    if (Path.GetFullPath(target) != Path.GetFullPath(file))
                    {
                        File.Copy(file, target, true);
                    }
                }
                string ioc = Path.Combine(outside.Folder("iocs"), "a.ioc");
                // The IOC content only needs to exist. The test checks that the file lands under
                // IOCs/ in the collector.
                File.WriteAllText(ioc, "<ioc />");
                string collector = Path.Combine(outside.Root, "collector");

                var generate = new LoadSessionViewModel.ProcessGenerateCollectorViewModelCommand(new LoadSessionViewModel())
                {
                    Script = AuditScript.GetPreconfiguredScriptByType(AuditScriptType.StandardScript),
                    IOCLocations = new List<string> { ioc }
                };
                // A failure is looked for in ProgressData.Exception first, so a generation error
                // is reported as such rather than as a missing file.
                generate.ExecuteStart(collector);

                Assert.Null(generate.ProgressData.Exception);
                foreach (string file in new[] { "MemoryzeAuditScript.xml", "RunRedlineAudit.bat", "Helper.bat", "elevate.cmd", "elevate.vbs",
                    "getNextSessionFolder.js", "finishAnalysis.js", "Readme.txt", "x64/mAgent.exe", "x86/mAgent.exe", "IOCs/a.ioc" })
                {
                    Assert.True(File.Exists(Path.Combine(collector, file)), file);
                }
                // The standard script holds the w32processes audit, which shows that the chosen
                // script was written and not an empty one.
                Assert.Contains("w32processes", File.ReadAllText(Path.Combine(collector, "MemoryzeAuditScript.xml")));
            }
        }
    }
}
