using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.Xml;
using System.Xml;
using ElleRia.Utils;
using Quarizo;
using Quarizo.Model;
using Xunit;

namespace Security.Tests.IocTool
{
    /// <summary>Each command of the IOC toolset, run as its Main runs it, on files the test writes.</summary>
    public class IocToolCommandTests
    {
        /// <summary>
        /// The schema files are looked up in a Schemas folder beside the test assembly, so they
        /// must be copied there with the build.
        /// </summary>
        private static readonly string Schemas = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schemas");

        /// <summary>Start: with no arguments the application lists the seven commands.</summary>
        [Fact]
        public void Main_WithoutArguments_ListsTheSevenCommands()
        {
            // Out is a StringWriter so that the command listing can be read back through ToString
            // below.
            var app = new CommandLineApplication { Out = new StringWriter() };
            app.LoadCommands(Program.Commands);

            // Run with no arguments returns 1 and writes the listing to Out.
            Assert.Equal(1, app.Run(new string[0]));
            foreach (string name in new[] { "check", "checkformat", "convertioc14", "fixindicators", "upload", "sign", "merge-terms" })
            {
                // The two trailing spaces pin the whole name: "check" alone would also be found
                // inside "checkformat", but "check  " would not.
                Assert.Contains(name + "  ", app.Out.ToString());
            }
        }

        /// <summary>Schema errors, unknown terms and unreadable files; the result is the count of failed files.</summary>
        [Fact]
        public void Check_CountsFailedFilesAndListsUnknownTerms()
        {
            using (var run = new IocToolRun())
            {
                Directory.CreateDirectory(run.PathOf("iocs"));
                // good.ioc uses only a term that the terms file lists.
                run.WriteIoc("iocs/good.ioc", "g", IocToolRun.Item("FileItem/Md5sum", "00ff"));
                // odd.ioc has a term missing from the terms file and an operator that the schema
                // rejects. broken.ioc cannot be parsed at all.
                run.WriteIoc("iocs/odd.ioc", "o", IocToolRun.Item("ServiceItem/name", "svc"), op: "XOR");
                File.WriteAllText(run.PathOf("iocs/broken.ioc"), "<resource><ioc>");
                // The terms file lists only FileItem/Md5sum, so ServiceItem/name is the
                // unrecognized term.
                string terms = run.WriteTerms("mir.iocterms", "FileItem/Md5sum", "md5");

                int failed = run.Run("check", "-iocdir:" + run.PathOf("iocs"), "-terms:" + terms,
                    "-iocxsd:" + Path.Combine(Schemas, "ioc.xsd"), "-ioctrxsd:" + Path.Combine(Schemas, "ioc-tr.xsd"),
                    "-xmldsigxsd:" + Path.Combine(Schemas, "xmldsig-core-schema.xsd"));

                // Three files are checked but only one counts as failed, and the return value
                // equals that count.
                Assert.Equal(1, failed);
                Assert.Contains("3 checked, 1 have unrecognized terms, 1 failed", run.Output);
                // Unrecognized terms are listed on the error stream with a two-space indent.
                Assert.Contains("  ServiceItem/name", run.Error);
                Assert.Contains("'XOR' is invalid", run.Error);
                Assert.Contains("broken.ioc", run.Error);

                // check with only -noschemas is rejected when the arguments are parsed.
                Assert.Throws<CommandLineException>(() => run.Run("check", "-noschemas"));
            }
        }

        /// <summary>Each file's layout.</summary>
        [Fact]
        public void CheckFormat_NamesTheFormatOfEachFile()
        {
            using (var run = new IocToolRun())
            {
                // e.ioc is wrapped in a resource and u.ioc is bare. o.ioc has a definition
                // directly under resource, and x.ioc has an unknown root.
                run.WriteIoc("e.ioc", "e", "");
                run.WriteIoc("u.ioc", "u", "", bare: true);
                File.WriteAllText(run.PathOf("o.ioc"), "<resource><definition/></resource>");
                File.WriteAllText(run.PathOf("x.ioc"), "<other/>");

                run.Run("checkformat", "-iocdir:" + run.Dir);

                Assert.Contains("e.ioc => Encapsulated", run.Output);
                Assert.Contains("u.ioc => Unencapsulated", run.Output);
                Assert.Contains("o.ioc => Old", run.Output);
                Assert.Contains("x.ioc => Unknown", run.Output);
                // Four files are checked and none fails, not even the Unknown one. Three of them
                // (e, o and x) are not Unencapsulated.
                Assert.Contains("Checked 4 indicators (0 failed) and 3 were not Unencapsulated", run.Output);
            }
        }

        /// <summary>Copies keep only mir, non-Network items, drop emptied indicators and keep APT threat group links;
        /// the count names the written and failed files, and a copy without an authored date passes check.</summary>
        [Fact]
        public void ConvertIoc14_KeepsMirItemsAndAptLinks()
        {
            using (var run = new IocToolRun())
            {
                Directory.CreateDirectory(run.PathOf("in"));
                Directory.CreateDirectory(run.PathOf("out"));
                // The first item is kept. Network/DNS has a Network document and Custom/x has a
                // non-mir context type, so both are dropped. The nested Indicator holds only a
                // Network item, so it is left empty and removed.
                run.WriteIoc("in/a.ioc", "a",
                    IocToolRun.Item("FileItem/Md5sum", "00ff") +
                    IocToolRun.Item("Network/DNS", "bad.example", document: "Network") +
                    IocToolRun.Item("Custom/x", "y", contextType: "other") +
                    "<Indicator operator='AND'>" + IocToolRun.Item("Network/URI", "u", document: "Network") + "</Indicator>", bare: true);
                File.WriteAllText(run.PathOf("in/b.ioc"), "<ioc><broken");

                run.Run("convertioc14", "-iocdir:" + run.PathOf("in"), "-outdir:" + run.PathOf("out"));
                // One file is written (a.ioc), and b.ioc counts as the one failure because it
                // cannot be parsed.
                Assert.Contains("Wrote 1 indicators (1 failed)", run.Output);

                var ioc = XmlUtils.Deserialize<IndicatorOfCompromise>(run.PathOf("out/a.ioc"));
                IocIndicator top = Assert.Single(ioc.Definition);
                Assert.Equal("FileItem/Md5sum", Assert.Single(top.IndicatorItems).Context.SearchTerm);
                Assert.Empty(top.IocIndicators);
                // WriteIoc adds two threatgroup links, APT and other. Only APT survives, under the
                // relationship "group".
                Link link = Assert.Single(ioc.Links);
                Assert.Equal("group", link.Relationship);
                Assert.Equal("APT", link.Content);
                // The fixture's last-modified value of 2020-01-01T00:00:00Z is compared in UTC so
                // that the machine's time zone does not matter.
                Assert.Equal(new DateTime(2020, 1, 1), ioc.LastModified.Value.ToUniversalTime());

                // The converted copy is validated against the same three schemas, and no XML Error
                // may appear.
                run.Run("check", "-iocdir:" + run.PathOf("out"), "-iocxsd:" + Path.Combine(Schemas, "ioc.xsd"),
                    "-ioctrxsd:" + Path.Combine(Schemas, "ioc-tr.xsd"), "-xmldsigxsd:" + Path.Combine(Schemas, "xmldsig-core-schema.xsd"));
                Assert.Contains("1 checked, 0 have unrecognized terms, 0 failed", run.Output);
                Assert.DoesNotContain("XML Error", run.Error);
            }
        }

        /// <summary>The first file wins a shared text (the last with -replace); duplicates within a file are reported; output is sorted.</summary>
        [Fact]
        public void MergeTerms_KeepsPriorityAndReportsDuplicates()
        {
            using (var run = new IocToolRun())
            {
                // high is passed first, so its display types win for texts that both files share.
                string high = run.WriteTerms("high.iocterms", "b", "md5", "a", "string");
                // low repeats b with another type and holds c twice, which is the duplicate within
                // one file.
                string low = run.WriteTerms("low.iocterms", "b", "hash", "c", "int", "c", "long");

                run.Run("merge-terms", "-from:" + high, "-from:" + low, "-to:" + run.PathOf("merged.iocterms"));
                var merged = XmlUtils.Deserialize<IocTermList>(run.PathOf("merged.iocterms"));
                // Output is sorted by text. Both c entries are kept even though the duplicate is
                // reported.
                Assert.Equal(new[] { "a", "b", "c", "c" }, merged.Terms.Select(t => t.Text));
                // Terms[1] is b, and without -replace it comes from high.
                Assert.Equal("md5", merged.Terms[1].DisplayType);
                Assert.Contains("Duplicate text=c", run.Error);

                run.Run("merge-terms", "-from:" + high, "-from:" + low, "-to:" + run.PathOf("replaced.iocterms"), "-replace");
                // With -replace the later file, low, wins b.
                Assert.Equal("hash", XmlUtils.Deserialize<IocTermList>(run.PathOf("replaced.iocterms")).Terms[1].DisplayType);
            }
        }

        /// <summary>-ioc signs the one file into -out; the signature references the ioc by id and verifies.</summary>
        [Fact]
        public void Sign_SignsTheIocFileToOut()
        {
            using (var run = new IocToolRun())
            {
                // The id sig-1 becomes the reference target #sig-1.
                string ioc = run.WriteIoc("a.ioc", "sig-1", IocToolRun.Item("FileItem/Md5sum", "00ff"));

                run.Run("sign", "-ioc:" + ioc, "-out:" + run.PathOf("signed.xml"), "-prop:reviewer=qa");

                Assert.Contains("Signed #sig-1", run.Output);
                // PreserveWhitespace must be set before Load. Otherwise whitespace changes the
                // canonical form and CheckSignature fails.
                var doc = new XmlDocument { PreserveWhitespace = true };
                doc.Load(run.PathOf("signed.xml"));
                var signature = (XmlElement)doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0];
                // The signature sits inside the ioc element, not in the resource around it.
                Assert.Equal("ioc", signature.ParentNode.LocalName);
                var signedXml = new SignedXml(doc);
                signedXml.LoadXml(signature);
                // CheckSignature with no key argument uses the key carried in the signature's
                // KeyInfo.
                Assert.True(signedXml.CheckSignature());
                // -prop:reviewer=qa becomes a reviewer element with no namespace inside the
                // signature.
                Assert.Contains("<reviewer xmlns=\"\">qa</reviewer>", signature.OuterXml);

                // -ioc and -iocdir together are rejected.
                Assert.Throws<CommandLineException>(() => run.Run("sign", "-ioc:" + ioc, "-iocdir:" + run.Dir));
            }
        }


        /// <summary>-iocdir without -outdir signs each file beside itself.</summary>
        [Fact]
        public void Sign_IocDirWithoutOutDirWritesBesideEachFile()
        {
            using (var run = new IocToolRun())
            {
                Directory.CreateDirectory(run.PathOf("in"));
                run.WriteIoc("in/a.ioc", "sig-a", IocToolRun.Item("FileItem/Md5sum", "00ff"));

                run.Run("sign", "-iocdir:" + run.PathOf("in"));

                Assert.Contains("Signed #sig-a", run.Output);
                // The signed copy is written beside the source, with .signed inserted before the
                // extension.
                Assert.True(File.Exists(run.PathOf("in/a.signed.ioc")));
            }
        }
    }
}
