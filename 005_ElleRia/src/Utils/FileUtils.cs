/*
 * Copies the files of one directory into another and creates the target if it is missing. When
 * recursive is set, it repeats this for each subdirectory into a target subfolder of the same
 * name. The string overload only checks for null and wraps both paths in DirectoryInfo.
 */
using System;
using System.IO;

namespace ElleRia.Utils
{
	public class FileUtils
	{
		public static void CopyFiles (string fromDirectory, string toDirectory, bool overwrite = false, bool recursive = false)
		{
			if (fromDirectory == null)
			{
				throw new ArgumentNullException("fromDirectory");
			}
			
			if (toDirectory == null)
			{
				throw new ArgumentNullException("toDirectory");
			}
			
			FileUtils.CopyFiles(new DirectoryInfo(fromDirectory), new DirectoryInfo(toDirectory), overwrite, recursive);
		}
		
		public static void CopyFiles (DirectoryInfo fromDirectory, DirectoryInfo toDirectory, bool overwrite = false, bool recursive = false)
		{
			if (fromDirectory == null)
			{
				throw new ArgumentNullException("fromDirectory");
			}
			
			if (toDirectory == null)
			{
				throw new ArgumentNullException("toDirectory");
			}
			
			if (! fromDirectory.Exists)
			{
				throw new DirectoryNotFoundException(string.Format("From directory not found: {0}", fromDirectory.FullName));
			}
			
			if (! toDirectory.Exists)
			{
				toDirectory.Create();
			}
			
			foreach (FileInfo f in fromDirectory.GetFiles())
			{
				// With overwrite false, an existing target file makes CopyTo throw, which stops
				// the copy partway and leaves the files already copied in place.
				f.CopyTo(Path.Combine(toDirectory.FullName, f.Name), overwrite);
			}
			
			if (recursive)
			{
				foreach (DirectoryInfo d in fromDirectory.GetDirectories())
				{
					FileUtils.CopyFiles(d, new DirectoryInfo(Path.Combine(toDirectory.FullName, d.Name)), overwrite, recursive);
				}
			}
		}
	}
}
