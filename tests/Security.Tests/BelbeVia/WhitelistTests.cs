using System;
using System.IO;
using BelbeVia;
using Xunit;

namespace Security.Tests.BelbeVia
{
    /// <summary>Tests that use the user's settings and application data folder run alone, after the others,
    /// since other tests drive the same whitelist files.</summary>
    [CollectionDefinition("BelbeVia user data", DisableParallelization = true)]
    public class UserDataCollection
    {
    }

    /// <summary>MD5 whitelist: the bloom filter built from an imported text list, saved and read back. The engine
    /// keeps its working copy in the user's application data folder, as the program does.</summary>
    [Collection("BelbeVia user data")]
    public class WhitelistTests : IDisposable
    {
        private const string Md5A = "d41d8cd98f00b204e9800998ecf8427e";
        private const string Md5B = "0cc175b9c0f1b6a831c399e269772661";
        private readonly string dir = Path.Combine(Path.GetTempPath(), "bv-whitelist-" + Guid.NewGuid().ToString("N"));

        public WhitelistTests()
        {
            Directory.CreateDirectory(this.dir);
        }

        public void Dispose()
        {
            Directory.Delete(this.dir, true);
        }

        /// <summary>The shipped default list is empty; an imported list is matched, survives a reload, and a
        /// line that is not an MD5 does not: it only hashes under the filter's per-instance key.</summary>
        [Fact]
        public void ImportSaveReload_MatchesMd5sOnly()
        {
            BloomFilterWhitelistingEngine engine = new BloomFilterWhitelistingEngine();
            engine.ResetToDefaults();
            Assert.True(engine.IsInitialized);
            Assert.False(engine.MatchItem(Md5A));

            string list = Path.Combine(this.dir, "whitelist.txt");
            File.WriteAllLines(list, new[] { Md5A, Md5B, "notepad.exe" });
            engine.ImportWhitelistFromFile(list);
            Assert.True(engine.MatchItem(Md5A));
            Assert.True(engine.MatchItem("notepad.exe"));
            Assert.Equal(3, engine.TotalCount);

            BloomFilterWhitelistingEngine reloaded = new BloomFilterWhitelistingEngine();
            reloaded.Initialize();
            Assert.Equal(engine.BloomFilterPath, reloaded.BloomFilterPath);
            Assert.True(reloaded.MatchItem(Md5A));
            Assert.True(reloaded.MatchItem(Md5B));
            Assert.False(reloaded.MatchItem("900150983cd24fb0d6963f7d28e17f72"));
            Assert.False(reloaded.MatchItem("notepad.exe"));
        }

        /// <summary>A merged list over 64K characters keeps the hashes apart around a line ending at character
        /// 65536.</summary>
        [Fact]
        public void Merge_OfListWithLineEndingAt64K_KeepsBothHashes()
        {
            BloomFilterWhitelistingEngine engine = new BloomFilterWhitelistingEngine();
            engine.Initialize();
            engine.ResetToDefaults();
            string list = Path.Combine(this.dir, "merge.txt");
            string[] lines = new string[1929];
            lines[0] = new string('x', 18);
            for (int i = 1; i < 1928; i++)
            {
                lines[i] = Md5A;
            }
            lines[1928] = Md5B;
            File.WriteAllText(list, string.Join("\r\n", lines) + "\r\n");
            Assert.Equal(65536, string.Join("\r\n", lines).IndexOf(Md5B) - 2);

            engine.ImportWhitelistFromFile(list, false);
            Assert.True(engine.MatchItem(Md5B));
            Assert.Equal(1929, engine.TotalCount);
        }

        [Fact]
        public void Import_OfMissingFile_AndMatchBeforeInitialize_Throw()
        {
            BloomFilterWhitelistingEngine engine = new BloomFilterWhitelistingEngine();
            Assert.Throws<ApplicationException>(() => engine.MatchItem(Md5A));
            Assert.Throws<ApplicationException>(() => engine.ImportWhitelistFromFile(Path.Combine(this.dir, "missing.txt")));
        }
    }
}
