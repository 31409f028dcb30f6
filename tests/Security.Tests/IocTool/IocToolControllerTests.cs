using System;
using System.IO;
using Quarizo.Model;
using Xunit;

namespace Security.Tests.IocTool
{
    /// <summary>Fixing display types and uploading against the stand-in controller, started in-process on a free loopback port.</summary>
    public class IocToolControllerTests
    {
        /// <summary>Missing content types are filled from the terms file and posted back; an unknown term fails its indicator.</summary>
        [Fact]
        public void FixIndicators_PostsFixedIndicatorsBack()
        {
            using (var run = new IocToolRun())
            {
                Directory.CreateDirectory(run.PathOf("ctl"));
                // type: null leaves out the Content type attribute, and that attribute is what
                // fixindicators fills in.
                run.WriteIoc("ctl/fixme.ioc", "fixme", IocToolRun.Item("FileItem/Md5sum", "00ff", type: null));
                // Odd/term is not in the terms file, so this indicator cannot be fixed.
                run.WriteIoc("ctl/unknown.ioc", "unknown", IocToolRun.Item("Odd/term", "x", type: null));
                string terms = run.WriteTerms("mir.iocterms", "FileItem/Md5sum", "md5");
                string uri;
                // The controller serves the ctl folder, so the results that were posted back are
                // read from those files.
                using (run.StartController("ctl", null, out uri))
                {
                    run.Run("fixindicators", "-controller:" + uri, "-user:admin", "-pass:pw", "-terms:" + terms, "-backupdir:" + run.PathOf("backup"));
                }

                // The double quotes show that the file was rewritten; the fixture writes single
                // quotes.
                Assert.Contains("<Content type=\"md5\">00ff</Content>", File.ReadAllText(run.PathOf("ctl/fixme.ioc")));
                // The backup is stored under -backupdir by file name.
                Assert.True(File.Exists(run.PathOf("backup/fixme.ioc")));
                // This takes the attributes of the first Content element in unknown.ioc, which
                // must still have no type.
                Assert.DoesNotContain("type=", File.ReadAllText(run.PathOf("ctl/unknown.ioc")).Split(new[] { "<Content" }, StringSplitOptions.None)[1].Split('>')[0]);
                Assert.Contains("Fixed: 1", run.Output);
                Assert.Contains("Failed: 1", run.Output);
                // Unknown terms are listed with a leading space.
                Assert.Contains(" Odd/term", run.Output);
            }
        }

        /// <summary>An item without a search context fails its indicator, which is then neither posted nor counted as fixed.</summary>
        [Fact]
        public void FixIndicators_LeavesAnIndicatorWithAnItemWithoutSearchContext()
        {
            using (var run = new IocToolRun())
            {
                Directory.CreateDirectory(run.PathOf("ctl"));
                // The second item's Context has no search attribute.
                run.WriteIoc("ctl/mixed.ioc", "mixed", IocToolRun.Item("FileItem/Md5sum", "00ff", type: null) +
                    "<IndicatorItem id='n' condition='is'><Context document='FileItem' type='mir'/><Content>11aa</Content></IndicatorItem>");
                string terms = run.WriteTerms("mir.iocterms", "FileItem/Md5sum", "md5");
                string uri;
                using (run.StartController("ctl", null, out uri))
                {
                    run.Run("fixindicators", "-controller:" + uri, "-user:admin", "-pass:pw", "-terms:" + terms, "-backupdir:" + run.PathOf("backup"));
                }

                // The first item could be fixed on its own, but the whole indicator is left
                // unposted.
                Assert.DoesNotContain("type=\"md5\"", File.ReadAllText(run.PathOf("ctl/mixed.ioc")));
                Assert.Contains("Indicators Scanned: 1", run.Output);
                Assert.Contains("Fixed: 0", run.Output);
            }
        }

        /// <summary>New indicators are posted (wrapped in a resource), one already on the controller is a collision, newer ones replace with -replace.</summary>
        [Fact]
        public void Upload_SendsNewIocsAndReportsCollisions()
        {
            using (var run = new IocToolRun())
            {
                Directory.CreateDirectory(run.PathOf("ctl"));
                Directory.CreateDirectory(run.PathOf("up"));
                run.WriteIoc("ctl/old.ioc", "old", IocToolRun.Item("FileItem/Md5sum", "00"));
                // The upload copy has the same id as ctl/old.ioc, a later last-modified (2021
                // against 2020) and different content.
                run.WriteIoc("up/old.ioc", "old", IocToolRun.Item("FileItem/Md5sum", "11"), bare: true, modified: "2021-01-01T00:00:00Z");
                run.WriteIoc("up/new.ioc", "new", IocToolRun.Item("FileItem/Md5sum", "22"), bare: true);
                string uri;
                using (run.StartController("ctl", null, out uri))
                {
                    run.Run("upload", "-iocdir:" + run.PathOf("up"), "-controller:" + uri, "-user:admin", "-pass:pw");
                    // Two files are read: new.ioc is posted, and old.ioc collides and is skipped
                    // without -replace.
                    Assert.Contains("2 read:  1 new, 1 collisions (0 instances replaced / 0 instances ignored due to date / 1 instances skipped), 0 failed", run.Output);
                    // A bare upload is stored wrapped in a resource.
                    var stored = new IocReader().ReadIocEntryFromIocResource(File.ReadAllText(run.PathOf("ctl/new.ioc")));
                    Assert.Equal("new", stored.Id);
                    // Without -replace the controller keeps its own content, 00.
                    Assert.Contains(">00<", File.ReadAllText(run.PathOf("ctl/old.ioc")));

                    // With -replace the newer upload overwrites the stored copy.
                    run.Run("upload", "-ioc:" + run.PathOf("up/old.ioc"), "-controller:" + uri, "-user:admin", "-pass:pw", "-replace");
                    Assert.Contains(">11<", File.ReadAllText(run.PathOf("ctl/old.ioc")));
                }
            }
        }

        /// <summary>A controller below -minversion stops the upload before anything is sent.</summary>
        [Fact]
        public void Upload_StopsOnAnOldController()
        {
            using (var run = new IocToolRun())
            {
                Directory.CreateDirectory(run.PathOf("ctl"));
                string ioc = run.WriteIoc("a.ioc", "a", IocToolRun.Item("FileItem/Md5sum", "00"));
                string uri;
                // No -minversion is passed, so the command's default minimum must be above
                // 1.0.0.0.
                using (run.StartController("ctl", "1.0.0.0", out uri))
                {
                    var ex = Assert.Throws<ApplicationException>(() => run.Run("upload", "-ioc:" + ioc, "-controller:" + uri, "-user:admin", "-pass:pw"));
                    Assert.Contains("does not meet minimum version", ex.Message);
                }
                // Nothing may reach the ctl folder once the version check fails.
                Assert.Empty(Directory.GetFiles(run.PathOf("ctl")));
            }
        }
    }
}
