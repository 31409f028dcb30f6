/*
 * Unpacks an archive and checks whether a file is a readable zip, both through QuickZip. Unzip
 * first copies the archive to a separate backup path and then extracts into a timestamped folder
 * under the archive's directory. If any step throws, it restores the archive from the backup,
 * deletes the partial folder and records the exception in the returned UnZipInfo instead of
 * rethrowing. TestIfZip swallows every exception and reports true only when the archive lists at
 * least one entry.
 */
using System;
using System.IO;
using System.Linq;
using ElleRia.Utils;
using Xceed.Zip;

namespace BelbeVia
{
    public class ZipUtil
    {
        #region -- Public Methods --
        /// <summary>
        /// this function will unzip the given zip archive path
        /// </summary>
        /// <param name="archivePath"></param>
        /// <returns></returns>
        public static UnZipInfo Unzip(string archivePath)
        {
            // Returned as it is when the path is empty or the file is missing, so every property
            // is null and no exception is recorded.
            UnZipInfo unzipinfo = new UnZipInfo();

            try
            {
                if (!string.IsNullOrEmpty(archivePath) && File.Exists(archivePath))
                {
                    var auditDir = Path.GetDirectoryName(archivePath);

                    // The backup sits beside the archive under its file name plus ".backup", for
                    // example audit.zip becomes audit.zip.backup.
                    unzipinfo.BackupPath = PathUtils.MakeDistinguishedPath(auditDir, string.Format("{0}.backup", Path.GetFileName(archivePath)));
                    // The copy is made before the archive is touched, so the catch block can put
                    // it back.
                    File.Copy(archivePath, unzipinfo.BackupPath);

                    File.SetAttributes(archivePath, FileAttributes.Normal);
                    // For example, 10 Dec 2013 13:00:00 gives the folder name 20131210130000
                    // inside AuditDirName.
                    unzipinfo.FolderPath = Path.Combine(auditDir, AnalysisSession.AuditDirName, DateTime.Now.ToString("yyyyMMddHHmmss"));

                    QuickZip.Unzip(archivePath, unzipinfo.FolderPath, true, false, false, new string[] { "*" });
                }
            }
            catch (Exception ex)
            {
                // clean up the backup, audit folder, and reset back the original file
                if (!String.IsNullOrEmpty(unzipinfo.BackupPath) && File.Exists(unzipinfo.BackupPath) && File.Exists(archivePath))
                {
                    // Restores only when both the backup and the archive exist, by deleting the
                    // archive and moving the backup into its path.
                    File.Delete(archivePath);
                    File.Move(unzipinfo.BackupPath, archivePath);
                }
                if (!String.IsNullOrEmpty(unzipinfo.FolderPath) && Directory.Exists(unzipinfo.FolderPath))
                {
                    // Removes whatever the extraction managed to write before it failed.
                    Directory.Delete(unzipinfo.FolderPath, true);
                }

                // reset the unzip info
                unzipinfo.UnzipException = ex;
                // Both paths are cleared so callers cannot use a deleted folder or a moved backup,
                // and must check UnzipException instead.
                unzipinfo.FolderPath = String.Empty;
                unzipinfo.BackupPath = String.Empty;
            }
            return unzipinfo;
        }


        /// <summary>
        /// this function tests the given file is a valid zip archive
        /// </summary>
        /// <param name="archivePath"></param>
        /// <returns></returns>
        public static bool TestIfZip(string archivePath)
        {
            bool rstatus = false;

            try
            {
                if (!string.IsNullOrEmpty(archivePath) && File.Exists(archivePath))
                {
                    File.SetAttributes(archivePath, FileAttributes.Normal);
                    string[] ignoredPatterns = { "*.*" };
                    var items = QuickZip.GetZipContents(archivePath, ignoredPatterns);
                    // An archive that lists no entries gives false, as does any exception thrown
                    // while reading it.
                    if (items.Count() > 0)
                    {
                        rstatus = true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return rstatus;
        }
        #endregion

        #region >> UnZipInfo <<
        /// <summary>
        /// On success FolderPath and BackupPath are set and UnzipException is null; on failure both
        /// paths are empty.
        /// </summary>
        public class UnZipInfo
        {
            public string FolderPath { get; set; }
            public string BackupPath { get; set; }
            public Exception UnzipException { get; set; }
        }
        #endregion
    }
}
