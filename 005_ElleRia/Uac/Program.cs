#region USINGS

using System;
using System.Reflection;
using System.Runtime.InteropServices;
using ElleRia.Commands;
using ElleRia.Utils;
using ElleRia.Utils.Commands;

#endregion

[assembly: AssemblyTitle("ElleRia.Utils.Uac")]
[assembly: AssemblyDescription("Runs ElleRia's commands")]
[assembly: AssemblyProduct("Security")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]

namespace ElleRia.Utils.Uac
{
    /// <summary>
    /// The start of ElleRia's commands: ProxyExecutableUtil starts it (elevated) with
    /// "proxyexecutable ...", and the build-history commands run from it.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// ElleRia's commands, loaded by type: loading the whole assembly reaches its WPF types,
        /// which Mono cannot load.
        /// </summary>
        public static readonly Type[] Commands =
        {
            typeof(ProxyExecutableCommand),
            typeof(BuildFullHistoryCommand),
            typeof(BuildRecentHistoryCommand),
            typeof(CreateBuildNotesCommand),
            typeof(CreateBuildEntityCommand),
            typeof(UpdateHistoryFromTargetProcessCommand),
            typeof(UpversionHistoryCommand),
            typeof(UpdateAssemblyInfoCommand),
            typeof(UpdateSetupProjectCommand)
        };

        /// <summary>
        /// Runs the command named by the first argument; with none, lists the commands.
        /// </summary>
        public static int Main(string[] args)
        {
            CommandLineApplication.Application.LoadCommands(Commands);
            return CommandLineApplication.Application.Run(args);
        }
    }
}
