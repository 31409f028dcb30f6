using System;
using System.ComponentModel;

namespace Quarizo
{
    /// <summary>
    /// An object that checks its own state and reports errors and warnings; a handler that sets
    /// Cancel takes the message over.
    /// </summary>
    public interface IValidatable
    {
        /// <summary>
        /// Raised for each error.
        /// </summary>
        event EventHandler<ValidateEventArgs> ValidationError;

        /// <summary>
        /// Raised for each warning.
        /// </summary>
        event EventHandler<ValidateEventArgs> ValidationWarning;

        /// <summary>
        /// Checks the state, raising the events.
        /// </summary>
        void Validate();
    }

    /// <summary>
    /// A validation message.
    /// </summary>
    public class ValidateEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Creates the arguments for the message.
        /// </summary>
        public ValidateEventArgs(string message)
        {
            Message = message;
        }

        /// <summary>
        /// The message.
        /// </summary>
        public string Message { get; private set; }
    }
}
