// Stand-in for the vendor zip classes (Xceed.Zip, not served): only the members that BelbeVia calls.
// ZipArchive hands on to DotNetZip (it writes password-protected entries); QuickZip to System.IO.Compression.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using Xceed.FileSystem;

namespace Xceed.Zip
{
    /// <summary>
    /// A zip file, read and written through DotNetZip.
    /// </summary>
    public class ZipArchive
    {
        private readonly AbstractFile zipFile;

        /// <summary>
        /// The archive held in the given file (created on first write).
        /// </summary>
        public ZipArchive(AbstractFile zipFile)
        {
            this.zipFile = zipFile;
        }

        /// <summary>
        /// Password with which every entry added afterwards is encrypted; null or empty adds them plain.
        /// </summary>
        public string DefaultEncryptionPassword { get; set; }

        /// <summary>
        /// The entry with the given name, or null when the archive holds none.
        /// </summary>
        public AbstractFile GetFile(string name)
        {
            using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(this.zipFile.FullName))
            {
                return zip.ContainsEntry(name) ? new ZippedFile(this, name) : null;
            }
        }

        internal void AddFile(AbstractFile file, bool replaceExisting)
        {
            string entryName = Path.GetFileName(file.FullName);
            using (Stream content = file.OpenRead())
            {
                this.WriteEntry(entryName, content, replaceExisting);
            }
        }

        internal void WriteEntry(string entryName, Stream content, bool replaceExisting)
        {
            string path = this.zipFile.FullName;
            // The archive's folder is created with the archive (AcquisitionManager zips into a new folder).
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            using (Ionic.Zip.ZipFile zip = File.Exists(path) ? Ionic.Zip.ZipFile.Read(path) : new Ionic.Zip.ZipFile(path))
            {
                if (zip.ContainsEntry(entryName))
                {
                    if (!replaceExisting)
                    {
                        throw new IOException(String.Format("{0} already holds {1}", path, entryName));
                    }
                    zip.RemoveEntry(entryName);
                }
                zip.Password = String.IsNullOrEmpty(this.DefaultEncryptionPassword) ? null : this.DefaultEncryptionPassword;
                zip.AddEntry(entryName, content);
                zip.Save();
            }
        }

        internal Stream ReadEntry(string entryName)
        {
            MemoryStream ms = new MemoryStream();
            using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(this.zipFile.FullName))
            {
                zip[entryName].Extract(ms);
            }
            ms.Position = 0;
            return ms;
        }

        private class ZippedFile : AbstractFile
        {
            private readonly ZipArchive archive;
            private readonly string name;

            public ZippedFile(ZipArchive archive, string name)
            {
                this.archive = archive;
                this.name = name;
            }

            public override string FullName { get { return this.name; } }

            public override bool Exists { get { return this.archive.GetFile(this.name) != null; } }

            public override void Delete()
            {
                using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(this.archive.zipFile.FullName))
                {
                    zip.RemoveEntry(this.name);
                    zip.Save();
                }
            }

            public override Stream OpenRead()
            {
                return this.archive.ReadEntry(this.name);
            }

            protected internal override void Write(Stream content)
            {
                this.archive.WriteEntry(this.name, content, true);
            }
        }
    }

    /// <summary>
    /// One-call zip operations, through System.IO.Compression.
    /// </summary>
    public static class QuickZip
    {
        /// <summary>
        /// Extracts the entries whose file names match any of the wildcard patterns into the folder. Without
        /// recursive only entries at the archive's root are taken; without preservePaths they land flat in
        /// the folder.
        /// </summary>
        public static void Unzip(string zipFileName, string destFolder, bool replaceExisting, bool recursive, bool preservePaths, params string[] filesToUnzip)
        {
            Directory.CreateDirectory(destFolder);
            using (System.IO.Compression.ZipArchive zip = ZipFile.OpenRead(zipFileName))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    string entryPath = entry.FullName.Replace('\\', '/');
                    bool isFolder = entryPath.EndsWith("/");
                    if (isFolder || (!recursive && entryPath.Contains("/")) || !Matches(entry.Name, filesToUnzip))
                    {
                        continue;
                    }
                    string target = preservePaths
                        ? Path.Combine(destFolder, entryPath.Replace('/', Path.DirectorySeparatorChar))
                        : Path.Combine(destFolder, entry.Name);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, replaceExisting);
                }
            }
        }

        /// <summary>
        /// Names of the archive's file entries that match any of the wildcard patterns.
        /// </summary>
        public static string[] GetZipContents(string zipFileName, params string[] filesToList)
        {
            using (System.IO.Compression.ZipArchive zip = ZipFile.OpenRead(zipFileName))
            {
                return zip.Entries.Where(e => !String.IsNullOrEmpty(e.Name) && Matches(e.Name, filesToList))
                    .Select(e => e.FullName).ToArray();
            }
        }

        private static bool Matches(string name, IEnumerable<string> patterns)
        {
            foreach (string pattern in patterns)
            {
                // As on Windows, "*.*" matches every name, with or without a dot.
                string p = pattern == "*.*" ? "*" : pattern;
                string regex = "^" + Regex.Escape(p).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
                if (Regex.IsMatch(name, regex, RegexOptions.IgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
