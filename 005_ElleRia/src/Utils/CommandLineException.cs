/*
 * Exception for command-line failures that can carry the parameter attribute, command attribute
 * and command instance involved; these properties stay null unless whoever throws it sets them.
 */
using System;

namespace ElleRia.Utils
{
    public class CommandLineException : Exception
    {
        public CommandLineParameterAttribute Parameter { get; set; }
        public CommandLineCommandAttribute Command { get; set; }
        public IRunnableCommand Instance { get; set; }

        public CommandLineException(string message) : base(message)
        {

        }

        public CommandLineException(string message, Exception innerEx) : base(message, innerEx)
        {
        }
    }
}
