/*
 * Runs the MD5 whitelist analysis on the view model's manager as a command that shows cancellable
 * progress. CanExecute and ExecuteCommand apply the same guard: the engine must exist, its
 * whitelist must be ready, and it must not be busy. If a call gets past CanExecute and the state
 * has since changed, the run still returns quietly. A boolean parameter of true first asks the
 * user whether to apply a changed whitelist, and a No answer cancels the command. Otherwise the
 * progress text is updated and the engine's PerformWhitelistAnalysis is called.
 */
using System;
using System.Windows;
using log4net;
using BelbeVia.Data;
using BelbeVia.Data.AuditData;
using BelbeVia.UI.ViewModel;

namespace BelbeVia.UI.Commands
{
    public class RunWhitelistingViewModelCommand : UserViewModelCommand
    {
        public RunWhitelistingViewModelCommand(UserViewModel viewModel)
            : base(viewModel)
        {
            // These flags shape how UserViewModelCommand runs this command; here it is managed and
            // is not set to run asynchronously.
            IsManaged = true;
            RunAsynchronously = false;
        }

        public override bool CanExecute(Object parameter)
        {
            UserViewModel vm = ViewModel;
            // The command is disabled if any link in the view model, manager and engine chain is
            // null, if the whitelist is not ready, or if an analysis is already running. Only then
            // does the base check get a say.
            if (vm == null || vm.Manager == null || vm.Manager.WhitelistingAnalysisEngine == null || 
                 !vm.Manager.WhitelistingAnalysisEngine.IsWhitelistReady || vm.Manager.WhitelistingAnalysisEngine.IsBusy)
            {
                return false;
            }
            return base.CanExecute(parameter);
        }

        protected override void InitializeProgressData()
        {
            // AllowsCancel is set before the base initialization, and the title, description and
            // count are written after it so they replace whatever the base put there.
            AllowsCancel = true;
            base.InitializeProgressData();
            this.ProgressData.Title = "Comparing MD5 Values Against MD5 Whitelist";
            this.ProgressData.Description = "Preparing the data for MD5 whitelist analysis";
            // The whole comparison is reported as one unit of work.
            this.ProgressData.TotalCount = 1;
        }

        protected override void ExecuteCommand(Object parameter)
        {
            UserViewModel vm = ViewModel;
            // Repeats the CanExecute guard because the engine state may change between the check
            // and the run.
            if (vm == null || vm.Manager == null || vm.Manager.WhitelistingAnalysisEngine == null || !vm.Manager.WhitelistingAnalysisEngine.IsWhitelistReady || vm.Manager.WhitelistingAnalysisEngine.IsBusy)
            {
                return;
            }

            bool promptForInput = false;

            // A null or non-bool parameter leaves the prompt off, so the analysis runs without
            // asking.
            if (parameter != null && parameter is bool)
            {
                promptForInput = (bool)parameter;
            }

            if (promptForInput)
            {
                // No is the default button, so accepting the default declines the new filter.
                MessageBoxResult mbResult = vm.RequestMessageDialog("Whitelist filter has been modified since you last opened this analysis session.\nWould you like to apply this new whitelist filter to your session?", 
                                                                             "Apply Whitelist",
                                                                             MessageBoxButton.YesNo,
                                                                             MessageBoxImage.Question,
                                                                             MessageBoxResult.No,
                                                                             MessageBoxOptions.None);
                // Declining cancels the command through the base class and skips the analysis
                // completely.
                if (mbResult == MessageBoxResult.No)
                {
                    this.Cancel();
                    return;
                }
            }

            UpdateProgress("Performing MD5 whitelist comparisons", true);

            vm.Manager.WhitelistingAnalysisEngine.PerformWhitelistAnalysis();
        }

        protected override void ExecuteCommandCompleted()
        {
        }
    }
}
