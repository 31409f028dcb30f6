using System;
using ElleRia.Utils;
using Quarizo.Commands;

namespace Quarizo
{
    /// <summary>
    /// The start of the IOC toolset: loads the seven commands into the command-line application
    /// and runs the arguments; with no arguments it lists the commands.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The commands of the toolset.
        /// </summary>
        public static readonly Type[] Commands =
        {
            typeof(CheckIocCommand),
            typeof(CheckIOCFormatCommand),
            typeof(ConvertIOC14Command),
            typeof(FixMissingDisplayTypesCommand),
            typeof(UploadIocsCommand),
            typeof(SignCommand),
            typeof(MergeTermsCommand)
        };

        /// <summary>
        /// Runs the command named by the first argument and returns its exit code.
        /// </summary>
        public static int Main(string[] args)
        {
            CommandLineApplication.Application.LoadCommands(Commands);
            return CommandLineApplication.Application.Run(args);
        }
    }
}
