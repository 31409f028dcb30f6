// Part of the collector agent stand-in: what it reads about one running process (from /proc where there is
// one, else from the Process class).
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace CollectorAgent
{
    /// <summary>
    /// The facts of one running process that a process item holds.
    /// </summary>
    public class ProcessInfo
    {
        #region Properties

        /// <summary>
        /// The process id.
        /// </summary>
        public int Pid { get; private set; }

        /// <summary>
        /// The parent's id, where it can be read.
        /// </summary>
        public int? ParentPid { get; private set; }

        /// <summary>
        /// The image file name (or the process name when the image is not known).
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The folder of the image file.
        /// </summary>
        public string Directory { get; private set; }

        /// <summary>
        /// The command line.
        /// </summary>
        public string Arguments { get; private set; }

        /// <summary>
        /// The owning user.
        /// </summary>
        public string User { get; private set; }

        /// <summary>
        /// When the process started.
        /// </summary>
        public DateTime? StartTime { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the process; null when it has ended meanwhile.
        /// </summary>
        public static ProcessInfo Read(Process process)
        {
            try
            {
                ProcessInfo info = new ProcessInfo { Pid = process.Id, Name = process.ProcessName };
                try
                {
                    info.StartTime = process.StartTime;
                }
                catch (Exception)
                {
                    info.StartTime = null;
                }

                string proc = "/proc/" + process.Id;
                string image = null;
                if (System.IO.Directory.Exists(proc))
                {
                    string stat = File.ReadAllText(proc + "/stat");
                    // "pid (comm) state ppid ...": comm may hold spaces, so fields are counted after the last ')'.
                    info.ParentPid = int.Parse(stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1]);
                    info.Arguments = File.ReadAllText(proc + "/cmdline").Replace('\0', ' ').Trim();
                    try
                    {
                        image = File.ReadLines(proc + "/maps").Select(l => l.Split(new[] { ' ' }, 6, StringSplitOptions.RemoveEmptyEntries))
                            .Where(p => p.Length == 6).Select(p => p[5].Trim()).FirstOrDefault(p => p.StartsWith("/"));
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // Another user's mappings may not be read; the process is listed without its image.
                        image = null;
                    }
                    string uid = File.ReadLines(proc + "/status").Where(l => l.StartsWith("Uid:")).Select(l => l.Split('\t')[1]).FirstOrDefault();
                    info.User = File.ReadLines("/etc/passwd").Select(l => l.Split(':')).Where(p => p.Length > 2 && p[2] == uid).Select(p => p[0]).FirstOrDefault() ?? uid;
                }
                else
                {
                    try
                    {
                        image = process.MainModule.FileName;
                    }
                    catch (Exception)
                    {
                        image = null;
                    }
                }

                if (!string.IsNullOrEmpty(image))
                {
                    info.Name = Path.GetFileName(image);
                    info.Directory = Path.GetDirectoryName(image);
                }
                return info;
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is IOException || ex is UnauthorizedAccessException)
            {
                return null;
            }
        }

        #endregion
    }
}
