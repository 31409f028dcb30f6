// Stand-in for the collector agent (mAgent.exe), an outside program that audits a host; the real agent is not
// rebuilt here. It takes the arguments the program passes (MemoryzeDelegator.GetArguments):
//     mAgent.exe -o "<audits folder>" -script "<script.xml>" -encoding none
// reads the script's module commands and writes one result folder under the audits folder: an item list per
// module it can collect on this machine (w32system, the w32processes modules, w32apifiles/w32rawfiles of the
// folder a "Path" parameter names, w32useraccounts), the process or driver file an acquisition script asks for
// (w32processes-memoryacquire, w32driver-memoryacquire: taken from this machine, since a memory image is not
// read), BatchResults.xml naming them, and BatchResults.Issues.xml for what it could not do. Every step is
// written to standard output and appended to mAgent.log beside the exe, in the lines the delegator tails;
// the last one is "Saving batch result to '<result folder>'.".
// Exit codes: 0 done, 1 bad arguments or script, 2 an acquisition found nothing to acquire.
using System;
using System.IO;

namespace CollectorAgent
{
    /// <summary>
    /// The agent's start: checks the arguments and runs the script.
    /// </summary>
    public static class Program
    {
        #region Methods

        /// <summary>
        /// Runs the script given with -script into a new folder under the -o folder.
        /// </summary>
        public static int Main(string[] args)
        {
            string output = null;
            string script = null;
            string encoding = "none";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i].ToLowerInvariant())
                {
                    case "-o":
                        output = args[i + 1];
                        break;
                    case "-script":
                        script = args[i + 1];
                        break;
                    case "-encoding":
                        encoding = args[i + 1];
                        break;
                }
            }

            if (string.IsNullOrEmpty(output) || string.IsNullOrEmpty(script) || args.Length % 2 != 0)
            {
                Console.Error.WriteLine("Usage: mAgent.exe -o <output folder> -script <script file> [-encoding none]");
                return 1;
            }

            using (AgentLog log = new AgentLog(Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "mAgent.log")))
            {
                if (!string.Equals(encoding, "none", StringComparison.OrdinalIgnoreCase))
                {
                    log.Error(string.Format("Encoding '{0}' is not supported; only 'none' is.", encoding));
                    return 1;
                }
                if (!File.Exists(script))
                {
                    log.Error(string.Format("Script '{0}' was not found.", script));
                    return 1;
                }

                try
                {
                    return new ScriptRunner(log).Run(script, output);
                }
                catch (Exception ex)
                {
                    log.Error(ex.Message);
                    return 1;
                }
            }
        }

        #endregion
    }
}
