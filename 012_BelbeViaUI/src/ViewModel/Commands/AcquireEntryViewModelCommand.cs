/*
 * Runs the acquisition of one AcquisitionEntry from a saved memory image as a cancellable,
 * managed, asynchronous command. The entry sits in a change-notifying property, and each change
 * rebuilds the progress title. ExecuteCommand hands the entry to the AcquisitionManager while
 * forwarding its progress events, and it turns a failed entry state into an exception.
 * ExecuteCommandCompleted then inserts the entry at the top of every acquisition history node
 * under the host root. Cancel forwards to the same manager.
 */
using log4net;
using BelbeVia.Core;
using BelbeVia.Data;
using System;
using System.Linq;
using System.Windows;
using System.Security.Principal;
namespace BelbeVia.UI.ViewModel.Commands
{
    public class AcquireEntryViewModelCommand : UserViewModelCommand
    {
        AcquisitionEntry entry;

        public AcquireEntryViewModelCommand(UserViewModel viewModel, AcquisitionEntry entry)
            :base(viewModel)
        {
            AllowsCancel = true;
            // Assigning through the property rather than the field raises the change events. With
            // a non-null entry, InitializeProgressData therefore runs here and the title carries
            // the entry's name.
            Entry = entry;
            IsManaged = true;
            RunAsynchronously = true;
        }

        public AcquisitionEntry Entry
        {
            get
            {
                return entry;
            }
            set
            {
                if(value != entry)
                {
                    OnPropertyChanging("Entry");
                    entry = value;
                    OnPropertyChanged("Entry");
                }
            }
        }

        protected override void InitializeProgressData()
        {
            base.InitializeProgressData();

            if (Entry != null)
            {
                // For example, an entry named Processes gives the title 'Acquiring Processes from
                // Saved Memory Image'.
                ProgressData.Title = String.Format("Acquiring {0} from Saved Memory Image", Entry.Name);
            }
            else
            {
                ProgressData.Title = "Acquiring Data from Saved Memory Image";
            }
            ProgressData.Description = "Using the Collector to acquire data from a saved memory image";
        }

        public override bool CanExecute(object parameter)
        {
            UserViewModel vm = ViewModel;
            // The view model, its Manager and the AcquisitionManager are each required. If any one
            // is null, the command is disabled, and ExecuteCommand returns without acting.
            if (vm == null || vm.Manager == null || vm.Manager.AcquisitionManager == null)
                return false;

            if (Entry == null)
                return false;

            return base.CanExecute(parameter);
        }

        protected override void ExecuteCommand(object parameter)
        {
            UserViewModel vm = ViewModel;
            if (vm == null || vm.Manager == null || vm.Manager.AcquisitionManager == null)
                return;

            AcquisitionManager manager = vm.Manager.AcquisitionManager;

            if (Entry == null)
                throw new ApplicationException("Invalid AcquisitionEntry");

            // The progress handler is attached only for the duration of the Acquire call and is
            // removed straight after it.
            manager.Progress += OnProgress;
            manager.Acquire(Entry);
            manager.Progress -= OnProgress;

            // Failure is read from the entry's state after Acquire returns. It is then raised as
            // an ApplicationException carrying the entry's message and its actual exception as the
            // inner exception.
            if (Entry.State == ProgressState.Failed)
                throw new ApplicationException(Entry.Exception, Entry.ActualException);

            if(ProgressData != null)
                ProgressData.Description = "View 'Acquisition History' under the 'Host' tab to access your completed acquisition";
        }

        protected override void ExecuteCommandCompleted()
        {
            if (Entry == null)
                return;

            UserViewModel vm = ViewModel;
            if (vm != null && vm.Manager != null && vm.Manager.NavigationViewModel != null && vm.Manager.NavigationViewModel.RootNode != null && vm.Manager.NavigationViewModel.RootNode.HostRootNode != null)
            {
                foreach (INavigationNodeViewModel node in vm.Manager.NavigationViewModel.RootNode.HostRootNode.Children)
                {
                    if (node is AcquisitionHistoryNodeViewModel)
                    {
                        AcquisitionHistoryNodeViewModel ahnvm = node as AcquisitionHistoryNodeViewModel;
                        // Inserting at index 0 puts the newest acquisition first in each history
                        // list.
                        ahnvm.History.Insert(0, Entry);
                    }
                }
            }
        }

        public override void Cancel()
        {
            base.Cancel();

            UserViewModel vm = ViewModel;
            if (vm == null || vm.Manager == null || vm.Manager.AcquisitionManager == null)
                return;

            // The base command state is cancelled first, and then the manager is asked to stop its
            // acquisition.
            vm.Manager.AcquisitionManager.Cancel();
        }

        protected override void OnPropertyChanged(string property)
        {
            switch (property)
            {
                case "Entry":
                    // The progress title and description are rebuilt whenever Entry changes,
                    // before the base notification runs.
                    InitializeProgressData();
                    break;
            }
            base.OnPropertyChanged(property);
        }
    }
}
