using System.Diagnostics;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// Starts outside programs for the view models.
    /// </summary>
    public static class ProcessUtil
    {
        /// <summary>
        /// Opens the folder in the Windows Explorer.
        /// </summary>
        public static Process OpenFolder(string path)
        {
            return Process.Start("explorer.exe", string.Format("\"{0}\"", path));
        }
    }
}
