using System;
using System.IO;
using System.Linq;
using BelbeVia;
using Xunit;

namespace Security.Tests.BelbeVia
{
    /// <summary>Agent packages: the manifest JSON, and zipped triage packages.</summary>
    public class PackageTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder; Dispose
        /// deletes it with everything in it.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "bv-package-" + Guid.NewGuid().ToString("N"));

        public PackageTests()
        {
            Directory.CreateDirectory(this.dir);
        }

        public void Dispose()
        {
            Directory.Delete(this.dir, true);
        }

        private string Write(string name, string text)
        {
            string path = Path.Combine(this.dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void ParseManifest_ReadsModulesPayloadsAndIssues()
        {
            string manifest = Write("manifest.json",
                "{ \"issues\": [ { \"level\": 3, \"message\": \"w32disks failed\" } ]," +
                "  \"audits\": [ { \"generator\": \"w32processes-memory\", \"results\": [ { \"type\": \"application/xml\", \"payload\": \"p1.xml\" } ] }," +
                "                { \"generator\": \"w32system\", \"results\": [ { \"type\": \"application/xml\", \"payload\": \"p2.xml\" }," +
                "                                                            { \"type\": \"application/xml\", \"payload\": \"p1.xml\" } ] } ] }");

            ManifestInfo info = JsonParser.ParseManifest(manifest);

            // Generators come in manifest order, each once.
            Assert.Equal(new[] { "w32processes-memory", "w32system" }, info.AuditModules);
            // p1.xml is listed under both generators; the first one listed keeps it.
            Assert.Equal("w32processes-memory", info.AuditFilesInfo["p1.xml"].GeneratorName);
            Assert.Equal("w32system", info.AuditFilesInfo["p2.xml"].GeneratorName);
            Assert.Equal("application/xml", info.AuditFilesInfo["p2.xml"].MimeType);
            Assert.Equal(3, info.Issues.Single().Level);
            // Truncated JSON and a missing file both give null rather than an exception.
            Assert.Null(JsonParser.ParseManifest(Write("broken.json", "{ \"audits\": [ ")));
            Assert.Null(JsonParser.ParseManifest(Path.Combine(this.dir, "missing.json")));
        }

        /// <summary>A triage zip is tested, then unpacked into Audits/&lt;timestamp&gt; beside it with a backup copy;
        /// a file that is not a zip is refused and left as it was.</summary>
        [Fact]
        public void TriageZip_IsRecognizedAndUnpacked_NonZipRefused()
        {
            // A stored zip holding manifest.json = "{}".
            string zip = Path.Combine(this.dir, "triage.mans");
            File.WriteAllBytes(zip, Convert.FromBase64String(
                "UEsDBBQAAAAAAABoikNDv6ajAgAAAAIAAAANAAAAbWFuaWZlc3QuanNvbnt9UEsBAhQDFAAAAAAAAGiKQ0O/pqMCAAAAAgAAAA0AAAAA" +
                "AAAAAAAAAIABAAAAAG1hbmlmZXN0Lmpzb25QSwUGAAAAAAEAAQA7AAAALQAAAAAA"));

            Assert.True(ZipUtil.TestIfZip(zip));
            ZipUtil.UnZipInfo info = ZipUtil.Unzip(zip);
            Assert.Null(info.UnzipException);
            // The unpacked folder is one level below the Audits folder beside the zip.
            Assert.Equal(Path.Combine(this.dir, AnalysisSession.AuditDirName), Path.GetDirectoryName(info.FolderPath));
            Assert.Equal("{}", File.ReadAllText(Path.Combine(info.FolderPath, "manifest.json")));
            Assert.True(File.Exists(info.BackupPath));

            string text = Write("notes.mans", "not a zip");
            Assert.False(ZipUtil.TestIfZip(text));
            ZipUtil.UnZipInfo failed = ZipUtil.Unzip(text);
            // Unzip reports failure through UnzipException instead of throwing, and leaves
            // FolderPath empty.
            Assert.NotNull(failed.UnzipException);
            Assert.Equal(string.Empty, failed.FolderPath);
            // A refused file is neither moved nor changed.
            Assert.Equal("not a zip", File.ReadAllText(text));
        }
    }
}
