/*
 * Computes RIPEMD-160 digests and renders them as uppercase hex in space-separated groups of four
 * bytes. A single file is first copied to a temp file, and the copy is hashed and then deleted. A
 * folder's top-level files are each opened with shared read/write access, and their digest strings
 * are joined. A null or empty path, or one that does not exist, yields an empty string.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;


namespace BelbeVia
{
    public class ComputeHashUtil
    {

        public static string GetFileHashString(string fileLocation)
        {
            if (String.IsNullOrEmpty(fileLocation) || !File.Exists(fileLocation))
            {
                return string.Empty;
            }

            // Path.GetTempFileName already creates an empty file at this path, so the copy below
            // must overwrite it.
            string tmp = Path.GetTempFileName();
            StringBuilder sb = new StringBuilder();
            try
            {
                File.Copy(fileLocation, tmp, true);
                RIPEMD160 rip = RIPEMD160.Create();
                FileInfo fileObj = new FileInfo(tmp);
                FileStream file = fileObj.Open(FileMode.Open);
                file.Position = 0;
                byte[] hashValue = rip.ComputeHash(file);
                sb.Append(GetHashString(hashValue));
                file.Close();
            }
            finally
            {
                // Runs in finally so the temp copy is removed even when copying or hashing throws.
                File.Delete(tmp);
            }
            return sb.ToString();
        }

        public static string GetFolderHashString(string auditLocation)
        {
            if (String.IsNullOrEmpty(auditLocation) || !Directory.Exists(auditLocation))
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();

            DirectoryInfo dirObj = new DirectoryInfo(auditLocation);
            // Only the folder's own files are hashed, not subfolders, in the order the file system
            // returns them; digests are appended with nothing between them but their own group
            // spaces.
            FileInfo[] files = dirObj.GetFiles();
            RIPEMD160 rip = RIPEMD160.Create();
            foreach (FileInfo fil in files)
            {
                // FileShare.ReadWrite lets files that other processes hold open for writing still
                // be hashed.
                FileStream file = fil.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                file.Position = 0;
                byte[] hashValue = rip.ComputeHash(file);
                // Each file name goes to the console only, not into the returned string.
                Console.Write(fil.Name + ": ");
                sb.Append(GetHashString(hashValue));

                file.Close();
            }
            return sb.ToString();
        }

        private static string GetHashString(byte[] array)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < array.Length; i++)
            {
                sb.Append(String.Format("{0:X2}", array[i]));
                // A space follows bytes 3, 7, 11, 15 and 19, so a 20-byte digest becomes five
                // 8-character groups, each followed by a space, including a trailing one.
                if (i % 4 == 3)
                {
                    sb.Append(" ");
                }
            }

            return sb.ToString();
        }
    }
}
