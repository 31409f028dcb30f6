using System;
using System.Collections.Generic;
using System.IO;
using BelbeVia;
using BelbeVia.Data;
using Xunit;

namespace Security.Tests.Outside
{
    /// <summary>
    /// An IOC report run with the IOC finder (its stand-in), read back and converted.
    /// </summary>
    [Collection("Outside")]
    public class IocReportTests : IClassFixture<OutsideFixture>
    {
        private readonly OutsideFixture fixture;

        public IocReportTests(OutsideFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void RunReportGenerationReadsTheFindersHitsAndConvertsTheHtmlReport()
        {
            string audit = fixture.Folder("ioc-audit");
            // The system item list gives the hit's hostname and date. The file item list holds one
            // matching file and one that does not match.
            File.WriteAllText(Path.Combine(audit, "w32system.xml"), "<itemList generator='w32system' itemSchemaLocation='http://schemas.quarizo.com/2013/11/mir.w32system'>"
                + "<SystemInfoItem><hostname>host01</hostname><date>2020-01-02T03:04:05Z</date></SystemInfoItem></itemList>");
            File.WriteAllText(Path.Combine(audit, "w32apifiles.xml"), "<itemList generator='w32apifiles' itemSchemaLocation='http://schemas.quarizo.com/2013/11/mir.w32files'>"
                + "<FileItem><FileName>evil.exe</FileName><Md5sum>00112233445566778899aabbccddeeff</Md5sum></FileItem>"
                + "<FileItem><FileName>good.txt</FileName><Md5sum>ffeeddccbbaa99887766554433221100</Md5sum></FileItem></itemList>");
            string iocs = fixture.Folder("iocs");
            List<string> selected = new List<string>
            {
                fixture.WriteIoc(iocs, "evil", "OR", "FileItem|FileItem/FileName|is|EVIL.EXE", "FileItem|FileItem/Md5sum|is|00112233445566778899aabbccddeeff"),
                fixture.WriteIoc(iocs, "absent", "AND", "FileItem|FileItem/FileName|is|evil.exe", "FileItem|FileItem/FileName|contains|none.dll"),
            };
            string reports = fixture.Folder("ioc-reports");

            IOCFinderDelegator delegator = new IOCFinderDelegator();
            delegator.RunReportGeneration(selected, audit, reports, "report");

            Assert.Null(delegator.ProgressData.Exception);
            IOCFinderReport report = delegator.Report;
            Assert.Equal(2, report.IocCount);
            IOCHitSummary hit = Assert.Single(report.HitSummaries);
            Assert.Equal("host01", hit.Hostname);
            // IocPath names the copy under SourceIOCs in the report folder, not the input file.
            Assert.Equal(Path.Combine(reports, "SourceIOCs", "evil.ioc"), hit.IocPath);
            Assert.Equal(Path.Combine(reports, "IOCReport"), report.HtmlOutputLocation);
            Assert.Equal(2, hit.Count);
            // The hit time comes from the system item's date and is compared in UTC.
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), hit.DateTime.ToUniversalTime());
            Assert.True(report.IsHtmlOutputLocationValid);
            // A .bak of index.html is expected beside the converted pages.
            Assert.True(File.Exists(Path.Combine(report.HtmlOutputLocation, "index.html.bak")));
            string byHost = File.ReadAllText(Path.Combine(report.HtmlOutputLocation, "ByHost.html"));
            // This is an exact match on the markup, including the newline, so any whitespace
            // change in the conversion breaks it.
            Assert.Contains("<body class=\"hosts\"><div class=\"module_body module_body_border\"><ul id=\"siglist\">\n<li>host01<ul><li>evil (2 hit(s))", byHost);
        }

        [Fact]
        public void RunReportGenerationIntoTheSameFolderAgainConvertsTheNewReport()
        {
            string iocs = fixture.Folder("iocs-again");
            List<string> selected = new List<string> { fixture.WriteIoc(iocs, "any", "OR", "FileItem|FileItem/FileName|is|x") };
            string audit = fixture.Folder("again-audit");
            // This audit has no schema location and only a hostname. That is enough for a report
            // to be written.
            File.WriteAllText(Path.Combine(audit, "w32system.xml"), "<itemList generator='w32system'><SystemInfoItem><hostname>host02</hostname></SystemInfoItem></itemList>");
            string reports = fixture.Folder("again-reports");

            IOCFinderDelegator delegator = new IOCFinderDelegator();
            delegator.RunReportGeneration(selected, audit, reports, "report");
            // The second run writes into a folder that already holds a converted report. It must
            // still complete and convert the new one.
            delegator.RunReportGeneration(selected, audit, reports, "report");

            Assert.Equal(ProgressState.Completed, delegator.ProgressData.State);
            Assert.Contains("<h1>IOC Report by host</h1>", File.ReadAllText(Path.Combine(reports, "IOCReport", "ByHost.html.bak")));
        }

        [Fact]
        public void RunReportGenerationFailsWhenTheFinderWritesNoReport()
        {
            string iocs = fixture.Folder("iocs-alone");
            List<string> selected = new List<string> { fixture.WriteIoc(iocs, "any", "OR", "FileItem|FileItem/FileName|is|x") };

            IOCFinderDelegator delegator = new IOCFinderDelegator();
            // An empty audit folder leaves the finder without a report. The run must end Failed
            // with no Report.
            delegator.RunReportGeneration(selected, fixture.Folder("no-audit"), fixture.Folder("no-audit-reports"), "report");

            Assert.Equal(ProgressState.Failed, delegator.ProgressData.State);
            Assert.Null(delegator.Report);
        }
    }
}
