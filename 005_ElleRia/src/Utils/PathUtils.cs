using System;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;

namespace ElleRia.Utils
{
    // Just has some helpful file methods in it
    public class PathUtils
    {
        /// <summary>
        /// Captures everything from the first dot of the last backslash-separated segment, e.g.
        /// "C:\\a\\b.tar.gz" gives ".tar.gz"; a path with no backslash does not match.
        /// </summary>
        static Regex extRegex = new Regex("\\\\[^\\.\\\\]*(?<ext>\\.[^\\\\]+)$");

        /// <summary>
        /// maxExts is not used; null means no match.
        /// </summary>
        public static string GetExtension(string path, int maxExts)
        {
            Match m = extRegex.Match(path);
            if (m.Success)
                return m.Groups["ext"].Value;
            return null;
        }

        public static string MakeApplicationRelative(string partial)
        {
   	        // A trailing separator is ensured first; Path.Combine would add one anyway.
   	        string baseDir = AssemblyUtils.GetApplicationDir();
	        if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
		        baseDir += Path.DirectorySeparatorChar;
	        return Path.Combine(baseDir, partial);
        }

        /// <summary>
        /// Index padded to two digits, e.g. base "report", counter 3, ext ".txt" gives
        /// "report[03].txt".
        /// </summary>
        public const string DefaultUniqueFormat = "{0}[{1,2:D2}]{2}";

        public static string MakeDistinguishedPath(string basePath, string proposedName)
        {
            return MakeDistinguishedPath(basePath, proposedName, DefaultUniqueFormat);
        }

        public static string MakeDistinguishedPath(string basePath, string proposedName, string uniqueFormat)
        {
            if (proposedName == null)
                throw new ArgumentNullException("proposedName");
            if (basePath == null)
                throw new ArgumentNullException("basePath");

            // make sure it's a good path name, first replacing any invalid chars with underscores
            string goodProposal = MakeValidFileName(proposedName);

            // get the file extension and remove it from the string
            string ext = Path.GetExtension(goodProposal);
            string fileBase = Path.GetFileNameWithoutExtension(goodProposal);

            // we start out being unique
            int counter = 1;
            // The plain name is tried first; numbering starts at 1 only if that file already
            // exists.
            string myProposed = goodProposal;
            // Only files are checked, so an existing directory with the same name does not count
            // as taken.
            while (File.Exists(Path.Combine(basePath, myProposed)))
                myProposed = String.Format(uniqueFormat, fileBase, counter++, ext);

            return Path.Combine(basePath, myProposed);
        }

        /// <summary>
        /// Replaces any invalid characters in a file base name w/ a valid character
        /// </summary>
        public static string MakeValidFileName(string s)
        {
            return MakeValidFileName(s, '_', '-');
        }

        public static string MakeValidFileName(string s, char newFileChar, char newPathChar)
        {
            // Throws ArgumentException if a replacement character is itself invalid for file names
            // or paths.
            foreach (char invalidChar in Path.GetInvalidFileNameChars())
            {
                if (invalidChar == newFileChar)
                    throw new ArgumentException(String.Format("{0} is invalid for filenames", newFileChar));

                // File-name characters are replaced first; the path pass then finds little left,
                // since the invalid file-name characters cover most invalid path characters.
                s = s.Replace(invalidChar, newFileChar);
            }
            foreach (char invalidChar in Path.GetInvalidPathChars())
            {
                if (invalidChar == newPathChar)
                    throw new ArgumentException(String.Format("{0} is invalid for paths", newPathChar));

                s = s.Replace(invalidChar, newPathChar);
            }
            return s;
        }

        public static string GetPathFromUri(string path)
        {
            // Only absolute well-formed file URIs are converted; anything else comes back
            // unchanged. LocalPath unescapes "%20" and keeps the host of a network share.
            if (Uri.IsWellFormedUriString(path, UriKind.Absolute))
            {
                Uri newUri = new Uri(path);
                if (newUri.IsFile)
                    return newUri.LocalPath;
            }
            return path;
        }
    }
}
