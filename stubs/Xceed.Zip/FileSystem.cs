// Stand-in for the vendor file-system classes (Xceed.FileSystem, not served): only the members that BelbeVia
// calls. Files on disk are plain System.IO; moving a file into a ZipArchive hands on to DotNetZip.
using System;
using System.IO;
using System.Linq;
using Xceed.Zip;

namespace Xceed.FileSystem
{
    /// <summary>
    /// A file, on disk or inside an archive.
    /// </summary>
    public abstract class AbstractFile
    {
        /// <summary>
        /// Full name of the file.
        /// </summary>
        public abstract string FullName { get; }

        /// <summary>
        /// Whether the file exists.
        /// </summary>
        public abstract bool Exists { get; }

        /// <summary>
        /// Deletes the file.
        /// </summary>
        public abstract void Delete();

        /// <summary>
        /// Opens the file's content for reading.
        /// </summary>
        public abstract Stream OpenRead();

        /// <summary>
        /// Copies this file's content over the destination file.
        /// </summary>
        public void CopyTo(AbstractFile destination, bool replaceExisting)
        {
            if (destination.Exists && !replaceExisting)
            {
                throw new IOException(String.Format("{0} already exists", destination.FullName));
            }
            using (Stream source = this.OpenRead())
            {
                destination.Write(source);
            }
        }

        /// <summary>
        /// Moves this file into the root of the archive, then deletes it.
        /// </summary>
        public void MoveTo(ZipArchive destination, bool replaceExisting)
        {
            destination.AddFile(this, replaceExisting);
            this.Delete();
        }

        /// <summary>
        /// Replaces the file's content with the stream.
        /// </summary>
        protected internal abstract void Write(Stream content);
    }

    /// <summary>
    /// A file on disk.
    /// </summary>
    public class DiskFile : AbstractFile
    {
        private readonly string path;

        /// <summary>
        /// A file at the given path (which need not exist yet).
        /// </summary>
        public DiskFile(string path)
        {
            this.path = Path.GetFullPath(path);
        }

        /// <summary>
        /// Full path of the file.
        /// </summary>
        public override string FullName { get { return this.path; } }

        /// <summary>
        /// Whether the file exists on disk.
        /// </summary>
        public override bool Exists { get { return File.Exists(this.path); } }

        /// <summary>
        /// Deletes the file from disk.
        /// </summary>
        public override void Delete()
        {
            File.Delete(this.path);
        }

        /// <summary>
        /// Opens the file for reading.
        /// </summary>
        public override Stream OpenRead()
        {
            return File.OpenRead(this.path);
        }

        /// <summary>
        /// Overwrites the file with the stream.
        /// </summary>
        protected internal override void Write(Stream content)
        {
            using (FileStream fs = File.Create(this.path))
            {
                content.CopyTo(fs);
            }
        }
    }

    /// <summary>
    /// A folder on disk.
    /// </summary>
    public class DiskFolder
    {
        private readonly string path;

        /// <summary>
        /// The folder at the given path.
        /// </summary>
        public DiskFolder(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// The folder's files, and with recursive those of all its subfolders.
        /// </summary>
        public AbstractFile[] GetFiles(bool recursive)
        {
            if (!Directory.Exists(this.path))
            {
                return new AbstractFile[0];
            }
            return Directory.GetFiles(this.path, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                .Select(f => (AbstractFile)new DiskFile(f)).ToArray();
        }
    }

    /// <summary>
    /// Groups updates of an archive. Each update here is written when made (DotNetZip rewrites the archive on
    /// save), so disposing the batch only ends it.
    /// </summary>
    public class AutoBatchUpdate : IDisposable
    {
        /// <summary>
        /// Starts a batch on the archive.
        /// </summary>
        public AutoBatchUpdate(ZipArchive archive)
        {
        }

        /// <summary>
        /// Ends the batch.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
