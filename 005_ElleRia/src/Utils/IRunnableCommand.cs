/*
 * Command that checks its requirements, runs, and reports completion through an event along with
 * its exception and result, and also declares a security attributes struct.
 */
#region USINGS

using System;
using System.Windows;

#endregion

namespace ElleRia.Utils
{
    public interface IRunnableCommand
    {
        void CheckRequirements();
        event EventHandler RunCompleted;

        Exception Exception { get; }
        object Result { get; }

        void Run();
    }

    internal struct SECURITY_ATTRIBUTES
    {
        public int nLength;
        public int lpSecurityDescriptor;
        public int bInheritHandle;
    };
}
