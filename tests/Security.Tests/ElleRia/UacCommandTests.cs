using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using ElleRia.Utils;
using ElleRia.Utils.Uac;
using Xunit;

namespace Security.Tests.ElleRia
{
    /// <summary>proxyexecutable changes the working directory while it runs, so these tests run apart from the others.</summary>
    [CollectionDefinition("ElleRia commands", DisableParallelization = true)]
    public class ElleRiaCommandsCollection
    {
    }

    /// <summary>ElleRia's commands run as `ElleRia.Utils.Uac.exe command -switch:value`.</summary>
    [Collection("ElleRia commands")]
    public class UacCommandTests
    {
        private const string History =
            "<ReleaseHistory ProductName='Tool' ProductTitle='The Tool'>" +
            "<Release Version='1.0.1'><NewFeatures><NewFeature ID='11'><Description>Exports grids</Description><Note>CSV only</Note></NewFeature></NewFeatures>" +
            "<FixedIssues><FixedIssue ID='12'><Description>Crash on open</Description></FixedIssue></FixedIssues>" +
            "<KnownIssues><KnownIssue ID='13'><Description>Slow start</Description></KnownIssue></KnownIssues>" +
            "<Links><Link LinkType='Uses' Name='Comp' Location='comp.xml' Version='2.0.2' /></Links></Release>" +
            "<Release Version='1.0.0'><KnownIssues /><Links><Link LinkType='Uses' Name='Comp' Location='comp.xml' Version='2.0.0' /></Links></Release>" +
            "</ReleaseHistory>";

        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public UacCommandTests()
        {
            Directory.CreateDirectory(dir);
            File.WriteAllText(InDir("history.xml"), History);
        }

        private string InDir(string name)
        {
            return Path.Combine(dir, name);
        }

        private static int Run(params string[] args)
        {
            return Program.Main(args);
        }

        [Fact]
        public void FullHistory_WritesEveryReleaseAsWikiText()
        {
            Assert.Equal(0, Run("fullhistory", "-historylocation:" + InDir("history.xml"), "-resultlocation:" + InDir("out.txt")));
            string text = File.ReadAllText(InDir("out.txt"));
            Assert.Contains("===Tool-1.0.1===", text);
            Assert.Contains("* Crash on open", text);
            Assert.Contains("===Tool-1.0.0===", text);
        }

        [Fact]
        public void RecentHistory_AddsTheLinkedComponentReleasesSinceThePreviousRelease()
        {
            File.WriteAllText(InDir("comp.xml"), "<ReleaseHistory ProductName='Comp' ProductTitle='The Component'>" +
                "<Release Version='2.0.2' /><Release Version='2.0.1'><FixedIssues><FixedIssue ID='21'><Description>Comp fix</Description></FixedIssue></FixedIssues></Release>" +
                "<Release Version='2.0.0'><FixedIssues><FixedIssue ID='20'><Description>Old fix</Description></FixedIssue></FixedIssues></Release></ReleaseHistory>");
            Assert.Equal(0, Run("recenthistory", "-historylocation:" + InDir("history.xml"), "-resultlocation:" + InDir("out.txt"), "-resolvelinks"));
            string text = File.ReadAllText(InDir("out.txt"));
            Assert.Contains("* #12 Crash on open", text);
            Assert.Contains("* #21 Comp fix", text);
            Assert.DoesNotContain("Old fix", text);
            Assert.DoesNotContain("Tool-1.0.0", text);
            Assert.Contains("[[Category:Comp]]", text);
        }

        [Fact]
        public void BuildNotes_AppliesTheShippedXsltToTheNewestRelease()
        {
            Assert.Equal(0, Run("buildnotes", "-historylocation:" + InDir("history.xml"), "-resultlocation:" + InDir("notes.txt")));
            string text = File.ReadAllText(InDir("notes.txt"));
            Assert.Contains("Tool-1.0.1", text);
            Assert.Contains("Fixed\n* Crash on open", text);
            Assert.Contains("  - CSV only", text);
        }

        [Fact]
        public void BuildEntity_FindsTheBuildOfTheNewestRelease()
        {
            File.WriteAllText(InDir("builds.xml"), "<Builds><Build Name='Tool-1.0.1' Id='800' /></Builds>");
            File.WriteAllText(InDir("other.xml"), "<Builds><Build Name='Tool-1.0.0' Id='700' /></Builds>");
            Assert.Equal(0, Run("buildentity", "-historylocation:" + InDir("history.xml"), "-buildsfile:" + InDir("builds.xml")));
            Assert.Equal(1, Run("buildentity", "-historylocation:" + InDir("history.xml"), "-buildsfile:" + InDir("other.xml")));
        }

        [Fact]
        public void AutoUpdate_FillsTheReleaseFromTaggedExports()
        {
            File.WriteAllText(InDir("builds.xml"), "<Builds><Build Name='Tool-1.0.2' Id='900' /></Builds>");
            File.WriteAllText(InDir("bugs.xml"), "<Bugs>" +
                "<Bug Name='Grid loses sort' Id='31'><Tags>BuildNotes</Tags><EntityState Name='Fixed' />" +
                "<CustomFields><Field><Name>Fixed in Build</Name><Value Name='Tool-1.0.2' /></Field></CustomFields>" +
                "<Comments><Comment><Description>&amp;#91;BuildNotes&amp;#93;&lt;div&gt;Sort kept&lt;/div&gt;</Description></Comment></Comments></Bug>" +
                "<Bug Name='Font too small' Id='32'><Tags>BuildNotes</Tags><EntityState Name='Open' /><Build Name='Tool-1.0.2' /></Bug>" +
                "<Bug Name='Untagged' Id='33'><Tags>x</Tags><EntityState Name='Open' /><Build Name='Tool-1.0.2' /></Bug></Bugs>");
            File.WriteAllText(InDir("stories.xml"), "<UserStories><UserStory Name='Timeline' Id='41'><Tags>BuildNotes</Tags>" +
                "<CustomFields><Field><Name>Completed in Build</Name><Value Name='Tool-1.0.2' /></Field></CustomFields></UserStory></UserStories>");
            File.WriteAllText(InDir("tasks.xml"), "<Tasks />");

            Assert.Equal(0, Run("autoupdate", "-filename:" + InDir("history.xml"), "-version:1.0.2", "-bugsfile:" + InDir("bugs.xml"),
                "-storiesfile:" + InDir("stories.xml"), "-tasksfile:" + InDir("tasks.xml"), "-buildsfile:" + InDir("builds.xml")));

            HistoryFileEntry release = XmlUtils.Deserialize<HistoryFile>(InDir("history.xml"), HistoryUtils.GetExtraTypes()).History[0];
            Assert.Equal("1.0.2", release.Version);
            Assert.Equal("900", release.ID);
            Assert.Equal("Sort kept", Assert.Single(release.FixedIssues).Notes[0]);
            Assert.Equal("32", Assert.Single(release.KnownIssues).ID);
            Assert.Equal("UserStory", Assert.Single(release.NewFeatures).EntryType);
        }

        [Fact]
        public void AutoUpdate_FillsTheOlderReleaseThatTheVersionNames()
        {
            File.WriteAllText(InDir("builds.xml"), "<Builds><Build Name='Tool-1.0.0' Id='700' /></Builds>");
            File.WriteAllText(InDir("bugs.xml"), "<Bugs><Bug Name='Grid loses sort' Id='31'><Tags>BuildNotes</Tags><EntityState Name='Fixed' />" +
                "<CustomFields><Field><Name>Fixed in Build</Name><Value Name='Tool-1.0.0' /></Field></CustomFields></Bug></Bugs>");
            File.WriteAllText(InDir("stories.xml"), "<UserStories />");
            File.WriteAllText(InDir("tasks.xml"), "<Tasks />");

            Assert.Equal(0, Run("autoupdate", "-filename:" + InDir("history.xml"), "-version:1.0.0", "-bugsfile:" + InDir("bugs.xml"),
                "-storiesfile:" + InDir("stories.xml"), "-tasksfile:" + InDir("tasks.xml"), "-buildsfile:" + InDir("builds.xml")));

            List<HistoryFileEntry> releases = XmlUtils.Deserialize<HistoryFile>(InDir("history.xml"), HistoryUtils.GetExtraTypes()).History;
            Assert.Equal("12", Assert.Single(releases[0].FixedIssues).ID);
            Assert.Equal("700", releases[1].ID);
            Assert.Equal("31", Assert.Single(releases[1].FixedIssues).ID);
        }

        [Fact]
        public void UpdateHistory_AddsTheNextReleaseWithTheKnownIssues()
        {
            Assert.Equal(0, Run("updatehistory", "-filename:" + InDir("history.xml")));
            HistoryFileEntry release = XmlUtils.Deserialize<HistoryFile>(InDir("history.xml"), HistoryUtils.GetExtraTypes()).History[0];
            Assert.Equal("1.0.2", release.Version);
            Assert.Equal("13", Assert.Single(release.KnownIssues).ID);
        }

        [Fact]
        public void UpdateAssembly_StepsTheBuildOfBothVersions()
        {
            File.WriteAllText(InDir("AssemblyInfo.cs"), "[assembly: AssemblyVersion(\"1.2.3.4\")]\n[assembly: AssemblyFileVersion(\"1.2.3.4\")]\n");
            Assert.Equal(0, Run("updateassembly", "-filename:" + InDir("AssemblyInfo.cs")));
            string text = File.ReadAllText(InDir("AssemblyInfo.cs"));
            Assert.Contains("AssemblyVersion( \"1.2.4.0\" )", text);
            Assert.Contains("AssemblyFileVersion( \"1.2.4.0\" )", text);
        }

        [Fact]
        public void UpdateAssembly_TakesATwoPartVersion()
        {
            File.WriteAllText(InDir("AssemblyInfo.cs"), "[assembly: AssemblyVersion(\"1.2.3.4\")]\n");
            Assert.Equal(0, Run("updateassembly", "-filename:" + InDir("AssemblyInfo.cs"), "-version:1.3"));
            Assert.Contains("AssemblyVersion( \"1.3.0.0\" )", File.ReadAllText(InDir("AssemblyInfo.cs")));
        }

        [Fact]
        public void UpdateSetup_GivesNewCodesAndTheNextVersion()
        {
            const string setup = "\"ProductCode\" = \"8:{11111111-2222-3333-4444-555555555555}\"\n" +
                "\"PackageCode\" = \"8:{66666666-7777-8888-9999-000000000000}\"\n\"ProductVersion\" = \"8:1.2.3\"\n";
            File.WriteAllText(InDir("Setup.vdproj"), setup);
            Assert.Equal(0, Run("updatesetup", "-filename:" + InDir("Setup.vdproj")));
            string text = File.ReadAllText(InDir("Setup.vdproj"));
            Assert.Contains("\"ProductVersion\" = \"8:1.2.4\"", text);
            Assert.DoesNotContain("11111111", text);
            Assert.DoesNotContain("66666666", text);
        }

        [Fact]
        public void WrongOrMissingSwitch_ShowsTheCommandUsageAndExitsWithOne()
        {
            TextWriter saved = CommandLineApplication.Application.Out;
            StringWriter output = new StringWriter();
            CommandLineApplication.Application.Out = output;
            try
            {
                Assert.Equal(1, Run("updatesetup", "-file:" + InDir("Setup.vdproj")));
                Assert.Equal(1, Run("updateassembly", "-nobanner"));
            }
            finally
            {
                CommandLineApplication.Application.Out = saved;
            }
            Assert.Contains("updatesetup", output.ToString());
            Assert.Contains("-filename:<String>", output.ToString());
            Assert.Contains("Usage:" + Environment.NewLine + "updateassembly", output.ToString());
        }

        [Fact]
        public void GetExtension_TakesTheDotsOfTheFileNameOnly()
        {
            Assert.Equal(".tar.gz", PathUtils.GetExtension(@"C:\tools-1.2\bin\report.tar.gz", 0));
        }

        [Fact]
        public void GetPathFromUri_UnescapesTheFileUri()
        {
            Assert.Equal(Path.Combine(dir, "a b.xml"), PathUtils.GetPathFromUri(new Uri(Path.Combine(dir, "a b.xml")).AbsoluteUri));
        }

        /// <summary>The reading side of ProxyExecutableUtil, fed with the lines of the pipe.</summary>
        private class PipeReader : ProxyExecutableUtil
        {
            public void Receive(string line)
            {
                OnInputReceived(line);
            }
        }

        [Fact]
        public void BeginProxyRun_FinishesOnceOnASecondRun()
        {
            ProxyExecutableUtil util = new ProxyExecutableUtil() { ProxyExecutableUtilLocation = InDir("missing.exe") };
            int finished = 0;
            util.ProxyRunFinished += (s, e) => Interlocked.Increment(ref finished);
            util.BeginProxyRun();
            Assert.True(SpinWait.SpinUntil(() => finished == 1, 10000));
            util.BeginProxyRun();
            Assert.True(SpinWait.SpinUntil(() => finished >= 2, 10000));
            Thread.Sleep(200);
            Assert.Equal(2, finished);
        }

        [Fact]
        public void ProxyRun_RunsAgainOnTheSamePipeName()
        {
            string script = InDir("hello.sh");
            File.WriteAllText(script, "#!/bin/sh\necho hello $1\n");
            Process.Start("chmod", "+x " + script).WaitForExit();
            ProxyExecutableUtil util = new ProxyExecutableUtil() { ProxyExecutableUtilLocation = typeof(Program).Assembly.Location, Filename = script, Arguments = "again" };
            List<object> relayed = new List<object>();
            util.InputReceived += (s, e) => relayed.Add(((ValueEventArgs)e).Value);
            util.ProxyRun();
            util.ProxyRun();
            Assert.Null(util.Exception);
            Assert.Equal(new object[] { "hello again", "hello again" }, relayed);
        }

        [Fact]
        public void Cancel_AfterARunHasFinishedDoesNotThrow()
        {
            string script = InDir("hello.sh");
            File.WriteAllText(script, "#!/bin/sh\necho hello $1\n");
            Process.Start("chmod", "+x " + script).WaitForExit();
            ProxyExecutableUtil util = new ProxyExecutableUtil() { ProxyExecutableUtilLocation = typeof(Program).Assembly.Location, Filename = script, Arguments = "done" };
            util.ProxyRun();
            Assert.Null(Record.Exception(() => util.Cancel()));
        }

        [Fact]
        public void BeginProxyRun_FinishesWhenTheProxyExitsWithoutOpeningThePipe()
        {
            ProxyExecutableUtil util = new ProxyExecutableUtil() { ProxyExecutableUtilLocation = typeof(Program).Assembly.Location, Filename = InDir("missing.sh"), Arguments = "" };
            int finished = 0;
            util.ProxyRunFinished += (s, e) => Interlocked.Increment(ref finished);
            util.BeginProxyRun();
            Assert.True(SpinWait.SpinUntil(() => finished == 1, 30000));
            Assert.Null(util.Exception);
            Assert.Equal(1, util.ExitCode);
        }

        [Fact]
        public void ProxyExecutable_RelaysThePidAndTheProgramOutputToProxyExecutableUtil()
        {
            string script = InDir("hello.sh");
            File.WriteAllText(script, "#!/bin/sh\necho hello $1\n");
            Process.Start("chmod", "+x " + script).WaitForExit();
            string name = "elleria-" + Guid.NewGuid().ToString("N");
            using (NamedPipeServerStream server = new NamedPipeServerStream(name, PipeDirection.In))
            {
                int rc = -1;
                Thread run = new Thread(() => rc = Run("proxyexecutable", "-filename:" + script, "-arguments:world", "-streamname:" + name));
                run.Start();
                server.WaitForConnection();
                StreamReader reader = new StreamReader(server);
                PipeReader util = new PipeReader();
                List<object> relayed = new List<object>();
                util.InputReceived += (s, e) => relayed.Add(((ValueEventArgs)e).Value);
                util.Receive(reader.ReadLine());
                util.Receive(reader.ReadLine());
                Assert.True(run.Join(TimeSpan.FromSeconds(30)));
                Assert.Equal(0, rc);
                Assert.True(util.Pid > 0);
                Assert.Equal(new object[] { "hello world" }, relayed);
            }
        }
    }
}
