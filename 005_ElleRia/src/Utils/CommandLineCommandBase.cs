#region USINGS

using System;
using System.Collections;
using System.IO;

#endregion

namespace ElleRia.Utils
{
    /// <summary>
    /// Base of the command-line commands: Run checks the requirements, runs InnerExecute, keeps
    /// any exception in Exception and raises RunCompleted; output goes through WriteLine and
    /// WriteError, filtered by Verbosity.
    /// </summary>
    public class CommandLineCommandBase : ICommandLineCommand
    {
        #region ReturnCode

        /// <summary>
        /// Exit codes a command can give as its Result.
        /// </summary>
        public enum ReturnCode
        {
            Success = 0,
            Error = 1,
            NotFound = 2
        }

        #endregion

        #region Properties

        /// <summary>
        /// Input of the command (the console when run from CommandLineApplication).
        /// </summary>
        public TextReader Input { get; set; }

        /// <summary>
        /// Output of the command; WriteLine writes here (the console when unset).
        /// </summary>
        public TextWriter Output { get; set; }

        /// <summary>
        /// Error output of the command; WriteError writes here (the console when unset).
        /// </summary>
        public TextWriter Error { get; set; }

        /// <summary>
        /// Lines written with a level above this are not shown.
        /// </summary>
        [CommandLineParameter("v", Usage = "verbosity level, 0 to 3", DefaultValue = "0")]
        public int Verbosity { get; set; }

        /// <summary>
        /// The outcome of the run; GetResultAsInt turns it into the exit code.
        /// </summary>
        public object Result { get; protected set; }

        /// <summary>
        /// The exception that ended the run, or null.
        /// </summary>
        public Exception Exception { get; protected set; }

        #endregion

        #region Events

        /// <summary>
        /// Raised when Run has finished, after Result and Exception are set.
        /// </summary>
        public event EventHandler RunCompleted;

        #endregion

        #region Run

        /// <summary>
        /// Checks that the command can run; throws a CommandLineException when it cannot.
        /// </summary>
        public virtual void CheckRequirements()
        {
        }

        /// <summary>
        /// Runs the command; an exception is kept in Exception instead of being thrown.
        /// </summary>
        public void Run()
        {
            try
            {
                CheckRequirements();
                InnerExecute();
            }
            catch (CommandLineException ex)
            {
                // Names this command so that its usage can be shown.
                if (ex.Instance == null)
                {
                    ex.Instance = this;
                }
                Exception = ex;
            }
            catch (Exception ex)
            {
                Exception = ex;
            }
            EventHandler handler = RunCompleted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The work of the command.
        /// </summary>
        protected virtual void InnerExecute()
        {
        }

        /// <summary>
        /// Runs another command with this command's streams; its exception is thrown here.
        /// </summary>
        protected void ExecuteSubCommand(ICommandLineCommand command)
        {
            command.Input = Input;
            command.Output = Output;
            command.Error = Error;
            command.Run();
            if (command.Exception != null)
            {
                throw command.Exception;
            }
        }

        /// <summary>
        /// The exit code: an int, enum or bool Result as a number (true is 0), else 1 after an
        /// exception and 0 otherwise.
        /// </summary>
        public virtual int GetResultAsInt()
        {
            if (Result is bool)
            {
                return (bool)Result ? 0 : 1;
            }
            if (Result is int || Result is Enum)
            {
                return Convert.ToInt32(Result);
            }
            return Exception != null ? 1 : 0;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// True when exactly one value is given: not null, not an empty string and not an empty
        /// collection.
        /// </summary>
        protected static bool IsOnlyOneNotNullOrEmpty(params object[] values)
        {
            int count = 0;
            foreach (object value in values)
            {
                if (value == null || (value is string && ((string)value).Length == 0) ||
                    (value is ICollection && ((ICollection)value).Count == 0))
                {
                    continue;
                }
                count++;
            }
            return count == 1;
        }

        /// <summary>
        /// Writes a formatted line to Output.
        /// </summary>
        public void WriteLine(string format, params object[] args)
        {
            WriteLine(0, format, args);
        }

        /// <summary>
        /// Writes a formatted line to Output, indented by its level, when level is within Verbosity.
        /// </summary>
        public void WriteLine(int level, string format, params object[] args)
        {
            Write(Output ?? Console.Out, level, format, args);
        }

        /// <summary>
        /// Writes a formatted line to Error.
        /// </summary>
        public void WriteError(string format, params object[] args)
        {
            WriteError(0, format, args);
        }

        /// <summary>
        /// Writes a formatted line to Error, indented by its level, when level is within Verbosity.
        /// </summary>
        public void WriteError(int level, string format, params object[] args)
        {
            Write(Error ?? Console.Error, level, format, args);
        }

        private void Write(TextWriter writer, int level, string format, params object[] args)
        {
            if (level > Verbosity)
            {
                return;
            }
            string text = (args == null || args.Length == 0) ? format : string.Format(format, args);
            writer.WriteLine(new string(' ', 2 * level) + text);
        }

        #endregion
    }
}
