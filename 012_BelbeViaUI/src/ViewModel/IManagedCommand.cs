/*
 * WPF command contract extended with progress reporting, silent and cancellable modes, a forced
 * re-check of whether it can run, synchronous or split start and finish execution, running queued
 * commands, and a completion event.
 */
using System;
using BelbeVia.UI.ViewModel.Commands;
using System.Windows.Input;
using BelbeVia.UI.Commands;

namespace BelbeVia.UI.ViewModel
{
    public interface IManagedCommand : ICommand
    {
        ProgressData ProgressData { get; set; }
        event ProgressEventHandler Progress;

        bool IsSilent { get; set; }
        bool AllowsCancel { get; set; }

        void Cancel();
        void ForceCanExecuteCheck();

        void ExecuteSynchronously(object parameter);
        void ExecuteStart(object parameter);
        void ExecuteFinish();

        void ExecuteQueuedCommands();
        event EventHandler ExecuteCompleted;
    }
}
