/*
 * Backs an options dialog that edits two stored configurations, the malware rating index rules and
 * the script audit options, together with whitelist, timeline, tag and acquisition-location
 * settings. Assigning Configuration or ScriptConfiguration copies their values into bindable
 * properties and observable collections through the OnPropertyChanged override, and the dialog
 * edits those copies rather than the stored objects. Nested command classes add and remove list
 * entries. A removed entry that already maps to a stored rule is queued in DeletedRules, so the
 * save step can flag that rule instead of dropping it. ApplyChangesCommand writes every copy back
 * and saves, AbortChangesCommand reopens everything from storage, and ResetToDefaultsCommand
 * restores defaults after the user confirms. The Show...Page flags act as one selector: the same
 * override uses a nesting counter so that selecting one page clears the others.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using BelbeVia.Core;
using BelbeVia.Data;
using BelbeVia.UI.ViewModel.Commands;
using System.ComponentModel;
using System.IO;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// Works on copies: the setters here only change fields, and nothing reaches storage until
    /// SaveConfiguration runs. The one exception is ResetToDefaultsViewModelCommand, which saves
    /// the rule configuration as soon as the user confirms. The nested command classes can call
    /// private members such as LoadfromConfiguration because C# nested types see their containing
    /// type's private members. Most properties use the same setter pattern, so every change passes
    /// through the OnPropertyChanged override near the end of the class. That override picks the
    /// side effects for configuration, location and page flags by property name.
    /// </summary>
    public class RedlineConfigViewModel : UserViewModel
    {
        #region Fields

        /// <summary>
        /// One class serves both closing paths, and the ApplyChanges flag chooses between saving
        /// and reverting. ApplyChangesCommand and AbortChangesCommand each build their own instance
        /// and set the flag in an object initializer, so the flag is fixed before the command is
        /// first handed out. An instance built without that initializer saves, because the backing
        /// field starts true.
        /// </summary>
        public class CloseConfigViewModelCommand : UserViewModelCommand
        {
            #region Constructors

            public CloseConfigViewModelCommand(UserViewModel model)
                : base(model)
            {
                //we do not expect the parent thread to hold off while this is running
                RunAsynchronously = true;
                IsSilent = true;
            }
            #endregion

            #region Public Properties

            /// <summary>
            /// Starts true, so a command created without an initializer applies the changes rather
            /// than discarding them.
            /// </summary>
            private bool applyChanges = true;
            /// <summary>
            /// determines if the configuration changes should be applied
            /// </summary>
            public bool ApplyChanges
            {
                get
                {
                    return applyChanges;
                }
                set
                {
                    // Notifications are raised only when the value really changes. Assigning the
                    // current value again raises neither the changing nor the changed event.
                    if (value != applyChanges)
                    {
                        OnPropertyChanging("ApplyChanges");
                        applyChanges = value;
                        OnPropertyChanged("ApplyChanges");
                    }
                }
            }

            #endregion

            #region Public Methods

            /// <summary>
            /// allow the command to initialize any progress data
            /// </summary>
            protected override void InitializeProgressData()
            {
                // The base initialization runs first, so the title and description set below are
                // the last values written to ProgressData.
                base.InitializeProgressData();
                //set title and description
                ProgressData.Title = "Apply Changes";
                ProgressData.Description = "Applying changes to current configuration";
            }

            /// <summary>
            /// Applies (saves) or abandons (reverts) the changes made in the options.
            /// </summary>
            protected override void ExecuteCommand(object parameter)
            {
                // The command only acts on a RedlineConfigViewModel. Bound to any other view
                // model, it returns without doing anything and without reporting an error.
                var viewModel = ViewModel as RedlineConfigViewModel;
                if (viewModel == null)
                {
                    return;
                }

                if (ApplyChanges)
                {
                    // Any ApplicationException raised while saving, such as the one for a missing
                    // rule configuration, leaves ExecuteCommand through this call; the command
                    // does not catch it here.
                    viewModel.SaveConfiguration();
                }
                else
                {
                    // Reverting reopens both configurations from storage and rebuilds every list,
                    // so edits made in the dialog since the last save are dropped.
                    viewModel.RevertConfiguration();
                }
            }

            /// <summary>
            /// Allow the command to modify viewmodel data after execution has completed
            /// </summary>
            protected override void ExecuteCommandCompleted()
            {
                //nothing has to happen to the viewmodel when this command completes
            }

            #endregion
        }
        /// <summary>
        /// Restores factory settings after asking the user. Unlike the close command, it is not
        /// flagged to run asynchronously, and its body both shows a dialog and replaces the
        /// collections that the dialog binds to.
        /// </summary>
        public class ResetToDefaultsViewModelCommand : UserViewModelCommand
        {
            #region Constructors

            public ResetToDefaultsViewModelCommand(UserViewModel model)
                : base(model)
            {
                IsManaged = true;
                RunAsynchronously = false;

            }
            #endregion

            #region Public Methods


            /// <summary>
            /// allow the command to initialize any progress data
            /// </summary>
            protected override void InitializeProgressData()
            {
                base.InitializeProgressData();
                //set title and description
                ProgressData.Title = "Resetting Malware Risk Index Configuration Settings";
                ProgressData.Description = "Resetting Malware Risk Index Configuration Settings";
            }

            /// <summary>
            /// allow the command to execute and modify viewmodel progress data
            /// </summary>
            protected override void ExecuteCommand(object parameter)
            {
                var viewModel = ViewModel as RedlineConfigViewModel;
                if (viewModel == null)
                {
                    return;
                }

                // MessageBoxResult.No is passed as the default result, and only an explicit Yes
                // continues. Any other answer leaves every setting as it was.
                var mbResult = viewModel.RequestMessageDialog("A reset to defaults cannot be undone.  Are you sure you want to proceed?", "Reset to Defaults", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, MessageBoxOptions.None);

                if (mbResult == MessageBoxResult.Yes)
                {
                    // Both configurations are reset in memory first. LoadfromConfiguration is then
                    // called directly because the Configuration reference has not changed: its
                    // setter would raise nothing, and OnConfigurationChanged would not rebuild the
                    // lists. The script fields reload through the ResetOccured handler when
                    // ScriptConfiguration raises that event.
                    viewModel.Configuration.ResetToDefaults();
                    viewModel.ScriptConfiguration.ResetToDefaults();
                    viewModel.LoadfromConfiguration(viewModel.Configuration);
                    // The rule configuration is saved right away, so the reset survives even if
                    // the user then aborts, because RevertConfiguration reopens from storage and
                    // finds the default rules. This method does not save ScriptConfiguration; its
                    // reset values reach storage through a later apply.
                    viewModel.Configuration.SaveConfiguration();
                    // The Memoryze default locations are reset first and the staging directory is
                    // then read back, so the location box shows the new default. Assigning a
                    // different value also reruns CheckValidLocations through OnPropertyChanged.
                    MemoryzeDelegator.ResetDefaultLocations();
                    viewModel.DefaultUnsafeAcquisitionLocation = MemoryzeDelegator.GetBaseAcquisitionStagingDirectory();
                }
            }

            /// <summary>
            /// Allow the command to modify viewmodel data after execution has completed
            /// </summary>
            protected override void ExecuteCommandCompleted()
            {
                //nothing has to happen to the viewmodel when this command completes
            }

            #endregion
        }

        /// <summary>
        /// Adds or removes a trusted signer entry in TrustedSigners, depending on the Delete flag
        /// from ModifyRuleCommandBase. Adding takes the signer text as a string parameter; deleting
        /// takes the ValueRuleViewModel to remove. Changes touch only the bound list and
        /// DeletedRules until SaveMRIRulesConfiguration writes them into the configuration.
        /// </summary>
        public class ModifyTrustedSignersCommand : ModifyRuleCommandBase
        {
            #region Constructors

            public ModifyTrustedSignersCommand(UserViewModel model)
                : base(model)
            {
            }

            #endregion

            #region Public Methods

            protected override void ModifyRule(object new_value)
            {
                var model = ViewModel as RedlineConfigViewModel;
                // A null parameter, a view model of another type or a missing list ends the call
                // quietly, before the Delete branch is reached, so neither mode raises an error
                // for these cases.
                if (model == null || model.TrustedSigners == null || new_value == null)
                {
                    return;
                }

                if (Delete)
                {
                    // Delete mode needs the list item itself. A string or any other type reaches
                    // the exception below.
                    var temptrust = new_value as ValueRuleViewModel;

                    if (temptrust == null)
                    {
                        throw new ApplicationException("non-empty value was expected");
                    }

                    // An entry whose Rule is null was added in this dialog session and has no
                    // stored rule yet, so it is only removed from the list. An entry with a Rule
                    // is also queued, so that the save step can mark that rule deleted.
                    if (temptrust.Rule != null)
                    {
                        model.DeletedRules.Add(temptrust.Rule);
                    }

                    model.TrustedSigners.Remove(temptrust);

                }
                else
                {
                    string tempstring;
                    ValueRuleViewModel temp;

                    // The as-cast gives null for any non-string parameter, so a wrong type and an
                    // empty string both end in the ApplicationException below.
                    tempstring = new_value as string;
                    if (string.IsNullOrEmpty(tempstring))
                    {
                        throw new ApplicationException("non-empty \"proc_name\" was expected");
                    }

                    // The new entry has no Rule. That is how SaveMRIRulesConfiguration later
                    // recognises it and creates a matching TrustedSignerRule for it.
                    temp = new ValueRuleViewModel();
                    temp.Value = tempstring;

                    //fix issue where you could directly type things in
                    if (model.TrustedSigners.FirstOrDefault(a => a.Value == tempstring) != null)
                    {
                        // The duplicate test is exact, case-sensitive string equality on Value.
                        // Adding "Signer A" twice shows this dialog, but "signer a" is accepted as
                        // a separate entry. The dialog's result is not used.
                        var result = model.RequestMessageDialog("Trusted Signer already exists", "Unable to Add Trusted Signer", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.None);
                    }
                    else
                    {
                        model.TrustedSigners.Add(temp);
                    }

                    temp.IsSelected = true;
                }
            }
            #endregion
        }
        /// <summary>
        /// Same add and delete flow as ModifyTrustedSignersCommand, applied to IgnoredSections.
        /// Entries added here become IgnoredSectionRule objects with IsRegex false when the
        /// configuration is saved.
        /// </summary>
        public class ModifyIgnoredSectionsCommand : ModifyRuleCommandBase
        {
            #region Constructors

            public ModifyIgnoredSectionsCommand(UserViewModel model)
                : base(model)
            {
            }

            #endregion

            #region Public Methods

            protected override void ModifyRule(object new_value)
            {
                var model = ViewModel as RedlineConfigViewModel;
                if (model == null || model.IgnoredSections == null || new_value == null)
                {
                    return;
                }

                if (Delete)
                {
                    var tempsection = new_value as ValueRuleViewModel;

                    if (tempsection == null)
                    {
                        throw new ApplicationException("non-empty value was expected");
                    }

                    if (tempsection.Rule != null)
                    {
                        model.DeletedRules.Add(tempsection.Rule);
                    }

                    model.IgnoredSections.Remove(tempsection);

                }
                else
                {
                    string tempstring;
                    ValueRuleViewModel temp;

                    tempstring = new_value as string;
                    if (string.IsNullOrEmpty(tempstring))
                    {
                        throw new ApplicationException("non-empty \"proc_name\" was expected");
                    }

                    temp = new ValueRuleViewModel();
                    temp.Value = tempstring;
                    //fix issue where you could directly type things in
                    if (model.IgnoredSections.FirstOrDefault(a=>a.Value==tempstring)!=null)
                    {
                        // Sections are compared with exact string equality on Value, so only an
                        // identical section string is refused.
                        var result = model.RequestMessageDialog("Section already exists", "Unable to Add Ignored Section", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.None);
                    }
                    else
                    {
                        model.IgnoredSections.Add(temp);
                    }

                    temp.IsSelected = true;
                }
            }
            #endregion
        }
        /// <summary>
        /// Manages per-process groups in ExpectedArguments. Adding creates an empty group keyed by
        /// process name; this command does not add the argument values inside a group. Deleting
        /// removes a whole group and queues, for deletion, every argument in it that maps to a
        /// stored rule.
        /// </summary>
        public class ModifyExpectedArgumentsProcessCommand : ModifyRuleCommandBase
        {
            #region Constructors

            public ModifyExpectedArgumentsProcessCommand(UserViewModel model)
                : base(model)
            {
            }

            #endregion

            #region Public Methods

            protected override void ModifyRule(object new_value)
            {
                var model = ViewModel as RedlineConfigViewModel;
                if (model == null || model.ExpectedArguments == null || new_value == null)
                {
                    return;
                }

                if (Delete)
                {
                    var tempsection = new_value as ExpectedArgumentsViewModel;

                    if (tempsection == null)
                    {
                        throw new ApplicationException("non-empty \"proc_name\" was expected");
                    }

                    // Unlike the single-value commands, this branch checks DeletedRules and the
                    // Arguments list for null before queuing. If either is missing, it skips the
                    // queuing instead of failing.
                    if (model.DeletedRules!=null && tempsection.Arguments != null)
                    {
                        // Each argument row carries its own rule, so a group holds one rule per
                        // value. Removing a process with three arguments, two loaded from storage
                        // and one typed in this session, queues the two stored rules and simply
                        // drops the new one.
                        foreach (var val in tempsection.Arguments)
                        {
                            if (val.Rule != null)
                            {
                                model.DeletedRules.Add(val.Rule);
                            }
                        }
                    }
                    
                    model.ExpectedArguments.Remove(tempsection);

                }
                else
                {
                    string tempstring;
                    ExpectedArgumentsViewModel temp;

                    tempstring = new_value as string;
                    if (string.IsNullOrEmpty(tempstring))
                    {
                        throw new ApplicationException("non-empty \"proc_name\" was expected");
                    }

                    temp = new ExpectedArgumentsViewModel();
                    // A new group holds no arguments yet, so it produces no rule on save until one
                    // is added. SaveMRIRulesConfiguration only writes rules for the rows inside
                    // each group.
                    temp.ProcessName = tempstring;
                    //fix issue where you could directly type things in
                    if (model.ExpectedArguments.FirstOrDefault(a => a.ProcessName == tempstring) != null)
                    {
                        // Process names are compared exactly. A second group for the same name is
                        // refused, while one that differs only in letter case is accepted.
                        var result = model.RequestMessageDialog("Process already exists", "Unable to Add Process", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.None);
                    }
                    else
                    {
                        model.ExpectedArguments.Add(temp);
                    }

                    temp.IsSelected = true;
                }
            }
            #endregion
        }
        /// <summary>
        /// Same group handling as ModifyExpectedArgumentsProcessCommand, applied to ExpectedUsers.
        /// Each user row in a deleted group that already has a stored rule is queued for deletion.
        /// </summary>
        public class ModifyExpectedUsersProcessCommand : ModifyRuleCommandBase
        {
            #region Constructors

            public ModifyExpectedUsersProcessCommand(UserViewModel model)
                : base(model)
            {
            }

            #endregion

            #region Public Methods

            protected override void ModifyRule(object new_value)
            {
                var model = ViewModel as RedlineConfigViewModel;
                if (model == null || model.ExpectedUsers == null || new_value == null)
                {
                    return;
                }

                if (Delete)
                {
                    var tempsection = new_value as ExpectedUsersViewModel;

                    if (tempsection == null)
                    {
                        throw new ApplicationException("non-empty \"proc_name\" was expected");
                    }

                    if (model.DeletedRules != null && tempsection.Users != null)
                    {
                        foreach (var val in tempsection.Users)
                        {
                            if (val.Rule != null)
                            {
                                model.DeletedRules.Add(val.Rule);
                            }
                        }
                    }
                    
                    model.ExpectedUsers.Remove(tempsection);

                }
                else
                {
                    string tempstring;
                    ExpectedUsersViewModel temp;

                    tempstring = new_value as string;
                    if (string.IsNullOrEmpty(tempstring))
                    {
                        throw new ApplicationException("non-empty \"proc_name\" was expected");
                    }

                    temp = new ExpectedUsersViewModel();
                    temp.ProcessName = tempstring;
                    //fix issue where you could directly type things in
                    if (model.ExpectedUsers.FirstOrDefault(a => a.ProcessName == tempstring) != null)
                    {
                        var result = model.RequestMessageDialog("Process already exists", "Unable to Add Process", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.None);
                    }
                    else
                    {
                        model.ExpectedUsers.Add(temp);
                    }

                    temp.IsSelected = true;
                }
            }
            #endregion
        }
        /// <summary>
        /// Same group handling as the argument and user commands, applied to ExpectedPaths and the
        /// Paths rows of each group.
        /// </summary>
        public class ModifyExpectedPathsProcessCommand : ModifyRuleCommandBase
        {
            #region Constructors

            public ModifyExpectedPathsProcessCommand(UserViewModel model)
                : base(model)
            {
            }

            #endregion

            #region Public Methods

            protected override void ModifyRule(object new_value)
            {
                var model = ViewModel as RedlineConfigViewModel;
                if (model == null || model.ExpectedPaths == null || new_value == null)
                {
                    return;
                }

                if (Delete)
                {
                    var tempsection = new_value as ExpectedPathsViewModel;

                    if (tempsection == null)
                    {
                        throw new ApplicationException("non-empty \"proc_name\" was expected");
                    }

                    if (model.DeletedRules != null && tempsection.Paths != null)
                    {
                        foreach (var val in tempsection.Paths)
                        {
                            if (val.Rule != null)
                            {
                                model.DeletedRules.Add(val.Rule);
                            }
                        }
                    }

                    model.ExpectedPaths.Remove(tempsection);

                }
                else
                {
                    string tempstring;
                    ExpectedPathsViewModel temp;

                    tempstring = new_value as string;
                    if (string.IsNullOrEmpty(tempstring))
                    {
                        throw new ApplicationException("non-empty \"proc_name\" was expected");
                    }

                    temp = new ExpectedPathsViewModel();
                    temp.ProcessName = tempstring;
                    //fix issue where you could directly type things in
                    if (model.ExpectedPaths.FirstOrDefault(a => a.ProcessName == tempstring) != null)
                    {
                        var result = model.RequestMessageDialog("Process already exists", "Unable to Add Process", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.None);
                    }
                    else
                    {
                        model.ExpectedPaths.Add(temp);
                    }

                    temp.IsSelected = true;
                }
            }
            #endregion
        }

        /// <summary>
        /// Adds or removes suspicious import entries, keyed by their Description text. Deleting
        /// queues the entry's Rule, if it has one, and removes the entry from SuspiciousImports.
        /// Adding creates an entry with no Rule, which becomes a new SuspiciousImportPackageRule on
        /// save.
        /// </summary>
        public class ModifySuspiciousImportCommand : ModifyRuleCommandBase
        {
            #region Constructors

            public ModifySuspiciousImportCommand(UserViewModel model)
                : base(model)
            {
            }

            #endregion

            #region Public Methods

            protected override void ModifyRule(object new_value)
            {
                var model = ViewModel as RedlineConfigViewModel;
                if (model == null || model.SuspiciousImports == null || new_value == null)
                {
                    return;
                }

                if (Delete)
                {
                    var tempsection = new_value as SuspiciousImportsViewModel;

                    if (tempsection == null)
                    {
                        throw new ApplicationException("non-empty value was expected");
                    }

                    if (tempsection.Rule != null)
                    {
                        // Only the single Rule reference held by this entry is queued.
                        model.DeletedRules.Add(tempsection.Rule);
                    }

                    model.SuspiciousImports.Remove(tempsection);

                }
                else
                {
                    string tempstring;
                    SuspiciousImportsViewModel temp;

                    tempstring = new_value as string;
                    if (string.IsNullOrEmpty(tempstring))
                    {
                        throw new ApplicationException("non-empty \"description\" was expected");
                    }

                    temp = new SuspiciousImportsViewModel();
                    temp.Description = tempstring;
                    //fix issue where you could directly type things in
                    if (model.SuspiciousImports.FirstOrDefault(a => a.Description == tempstring) != null)
                    {
                        // Descriptions must be unique in the list and are compared exactly. The
                        // dialog's result is not used.
                        var result = model.RequestMessageDialog("Description already exists", "Unable to Add Description", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.None);
                    }
                    else
                    {
                        model.SuspiciousImports.Add(temp);
                    }

                    temp.IsSelected = true;
                }
            }
            #endregion
        }

        /// <summary>
        /// Adds or removes suspicious handle entries. Both cached instances set AllowNullValues,
        /// and ModifyRule here has no null guard on the parameter. Adding ignores the parameter
        /// altogether; deleting throws if the parameter is not a SuspiciousHandlesViewModel.
        /// </summary>
        public class ModifySuspiciousHandleCommand : ModifyRuleCommandBase
        {
            #region Constructors

            public ModifySuspiciousHandleCommand(UserViewModel model)
                : base(model)
            {

            }

            #endregion

            #region Public Methods

            protected override void ModifyRule(object new_value)
            {
                var model = ViewModel as RedlineConfigViewModel;
                if (model == null || model.SuspiciousHandles == null)
                {
                    return;
                }

                // The list is changed inside Dispatcher.Invoke, which runs the delegate on the
                // application's UI thread and waits for it to finish, so the call also works from
                // a background thread. An exception thrown inside the delegate is rethrown to the
                // caller of Invoke. Application.Current must exist for this to run.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        if (Delete)
                        {
                            var tempsection = new_value as SuspiciousHandlesViewModel;

                            if (tempsection == null)
                            {
                                throw new ApplicationException("non-empty value was expected");
                            }

                            if (tempsection.Rule != null)
                            {
                                model.DeletedRules.Add(tempsection.Rule);
                            }

                            model.SuspiciousHandles.Remove(tempsection);

                            // After a removal, the first remaining entry becomes selected.
                            // Removing the last entry leaves nothing to select.
                            if (model.SuspiciousHandles.Count > 0)
                            {
                                model.SuspiciousHandles[0].IsSelected = true;
                            }
                        }
                        else
                        {
                            SuspiciousHandlesViewModel temp;

                            temp = new SuspiciousHandlesViewModel();
                            // A new handle rule starts with placeholder text in both Curr_Value
                            // and EditValue and in editing mode, so the user types the real value
                            // in place. It has no Rule, so saving turns it into a new
                            // SuspiciousHandleRule built from whatever the fields hold at that
                            // moment.
                            temp.Curr_Value = "<New Suspicious Handle Rule>";
                            temp.EditValue = "<New Suspicious Handle Rule>";
                            temp.IsEditing = true;
                            // ParentModel links the entry back to this view model, the same way
                            // LoadfromConfiguration links the entries it loads.
                            temp.ParentModel = model;
                            model.SuspiciousHandles.Add(temp);

                            temp.IsSelected = true;
                        }
                    }
                ));
            }
            #endregion


            #region ICommand Members
            /// <summary>
            /// A private delegate field stores the subscribers of CanExecuteChanged, and explicit
            /// add and remove accessors forward to it.
            /// </summary>
            event EventHandler _CanExecuteChanged;
            public event EventHandler CanExecuteChanged
            {
                add { _CanExecuteChanged += value; }
                remove { _CanExecuteChanged -= value; }
            }
            protected virtual void OnCanExecuteChanged()
            {
                // The handlers are copied to a local first, so a subscriber removed between the
                // null test and the call cannot cause a null invocation.
                var handlers = _CanExecuteChanged;

                if (handlers != null)
                {
                    handlers(this, EventArgs.Empty);
                }
            }

            /// <summary>
            /// Both the add instance and the delete instance always report that they can run,
            /// whatever the parameter is.
            /// </summary>
            public override bool CanExecute(object parameter)
            {
                return true;
            }
            #endregion
        }

        /// <summary>
        /// The matching properties create these command instances on first access and reuse them
        /// afterwards. Each add and delete pair shares a class and differs only in the Delete flag.
        /// </summary>
        private CloseConfigViewModelCommand applyChangesCommand;
        private CloseConfigViewModelCommand abortChangesCommand;
        private ResetToDefaultsViewModelCommand resetToDefaultsCommand;

        private ModifyTrustedSignersCommand addTrustedSignerRuleCommand;
        private ModifyTrustedSignersCommand deleteTrustedSignerRuleCommand;

        private ModifyIgnoredSectionsCommand addIgnoredSectionRuleCommand;
        private ModifyIgnoredSectionsCommand deleteIgnoredSectionRuleCommand;

        private ModifyExpectedArgumentsProcessCommand addExpectedArgumentsProcessRuleCommand;
        private ModifyExpectedArgumentsProcessCommand deleteExpectedArgumentsProcessRuleCommand;

        private ModifyExpectedUsersProcessCommand addExpectedUsersProcessRuleCommand;
        private ModifyExpectedUsersProcessCommand deleteExpectedUsersProcessRuleCommand;

        private ModifyExpectedPathsProcessCommand addExpectedPathsProcessRuleCommand;
        private ModifyExpectedPathsProcessCommand deleteExpectedPathsProcessRuleCommand;

        private ModifySuspiciousImportCommand addSuspiciousImportRuleCommand;
        private ModifySuspiciousImportCommand deleteSuspiciousImportRuleCommand;

        private ModifySuspiciousHandleCommand addSuspiciousHandleRuleCommand;
        private ModifySuspiciousHandleCommand deleteSuspiciousHandleRuleCommand;

        /// <summary>
        /// The option strings are the exact values that SaveScriptOptionsConfiguration compares
        /// against. Renaming one here without changing those comparisons would leave the matching
        /// modules disabled.
        /// </summary>
        private List<string> registryModeOptions = new List<string>() { 
            "Raw",
            "API",
            "Both"
        };
        /// <summary>
        /// "All" is the one browser value that is not written out as it stands. The others, such as
        /// "Internet Explorer", are stored verbatim as TargetBrowser.
        /// </summary>
        private List<string> targetBrowserOptions = new List<string>() { 
            "All",
            "Firefox",
            "Internet Explorer",
            "Safari",
            "Chrome"
        };

        /// <summary>
        /// "All" enables the handle, memory and API process modules together; each other value
        /// enables exactly one of them.
        /// </summary>
        private List<string> processModeOptions = new List<string>() { 
            "Handles",
            "Memory",
            "API",
            "All"
        };

        private List<string> fileModeOptions = new List<string>() { 
            "Raw",
            "API",
            "Both"
        };
        /// <summary>
        /// Starts false and is written both by CheckValidLocations and by the tag editing handlers,
        /// so its value reflects whichever of them ran last.
        /// </summary>
        private bool isConfigurationValid;

        private string defaultUnsafeAcquisitionLocation;
        private bool isDefaultUnsafeAcquisitionLocationValid;
        private string defaultUnsafeAcquisitionLocationException;

        private bool findUnmappedProcesses;
        private bool findProcessesStartedByCommandShell;
        private bool findLoadOrderIssues; 

        /// <summary>
        /// Held as a whole percentage for the user interface, while the rule configuration keeps a
        /// fraction. LoadfromConfiguration and SaveMRIRulesConfiguration do the conversion.
        /// </summary>
        private int implicitTrustThreshold;

        private ScriptOptionsConfiguration scriptConfiguration;

        private bool preserveTimeStamps;
        private bool rawMode;
        private bool preventHibernation;
        /// <summary>
        /// OnScriptConfigurationChanged fills the script option fields below, and
        /// SaveScriptOptionsConfiguration writes them back. Depths and patterns are kept as strings
        /// and copied into module parameters unchanged.
        /// </summary>
        private string registryMode;
        private string registryPathRegex;
        private string registryPath;
        private string registryValueRegex;
        private string registryDepth;
        private string targetBrowser;
        private string pathToHistoryFiles;

        private string processMode;
        private string fileMode;
        private string filePath;
        private string fileRegex;
        private string fileDepth;

        /// <summary>
        /// The timeline and whitelist settings are separate objects with their own
        /// SaveConfiguration and RevertConfiguration. This view model only forwards apply and abort
        /// to them.
        /// </summary>
        private TimelineManager timelineConfiguration;
        private WhitelistManagementViewModel whitelistConfig;

        private MalwareRatingIndexRulesConfiguration configuration;

        /// <summary>
        /// Rules removed through the commands wait here until SaveMRIRulesConfiguration marks them
        /// deleted. They are not removed from Configuration.Rules.
        /// </summary>
        private List<MriRule> deletedRules = new List<MriRule>();

        /// <summary>
        /// These collections start empty and are replaced wholesale by LoadfromConfiguration
        /// whenever a configuration is loaded. Code that keeps a reference to an old collection
        /// will not see later loads.
        /// </summary>
        private ObservableCollection<ValueRuleViewModel> trustedSigners = new ObservableCollection<ValueRuleViewModel>();
        private ObservableCollection<ValueRuleViewModel> ignoredSections = new ObservableCollection<ValueRuleViewModel>();
        private ObservableCollection<ExpectedArgumentsViewModel> expectedArguments = new ObservableCollection<ExpectedArgumentsViewModel>();
        private ObservableCollection<ExpectedUsersViewModel> expectedUsers = new ObservableCollection<ExpectedUsersViewModel>();
        private ObservableCollection<ExpectedPathsViewModel> expectedPaths = new ObservableCollection<ExpectedPathsViewModel>();
        private ObservableCollection<SuspiciousHandlesViewModel> suspiciousHandles = new ObservableCollection<SuspiciousHandlesViewModel>();
        private ObservableCollection<SuspiciousImportsViewModel> suspiciousImports = new ObservableCollection<SuspiciousImportsViewModel>();
        #endregion

        #region Constructors

        /// <summary>
        /// Assigning the staging directory runs CheckValidLocations through OnPropertyChanged,
        /// which sets IsConfigurationValid. If the directory lookup returns null, the value equals
        /// the field's initial null, nothing is raised, and IsConfigurationValid stays false.
        /// </summary>
        public RedlineConfigViewModel()
        {
            DefaultUnsafeAcquisitionLocation = MemoryzeDelegator.GetBaseAcquisitionStagingDirectory();
            SupportsDisplayDialogRequesting = true;
        }

        /// <summary>
        /// Detaches this object's handlers from every tag option that was already built, so those
        /// option objects no longer hold delegates to it. It runs on the finalizer thread.
        /// </summary>
        ~RedlineConfigViewModel()
        {
            UnInitializeTagOptions();
        }

        #endregion

        #region Public Methods

        #region Commands

        #region Overall View Model
        /// <summary>
        /// Data context is bound to an IProccessorCommand object that can
        /// execute the operation and also report its progress
        /// </summary>
        public CloseConfigViewModelCommand ApplyChangesCommand
        {
            // The first read creates the command with ApplyChanges true and caches it, so every
            // binding receives the same instance.
            get
            {
                if (applyChangesCommand == null)
                {
                    applyChangesCommand = new CloseConfigViewModelCommand(this) { ApplyChanges = true };
                }

                return applyChangesCommand;
            }
        }

        /// <summary>
        /// Data context is bound to an IProccessorCommand object that can
        /// execute the operation and also report its progress
        /// </summary>
        public CloseConfigViewModelCommand AbortChangesCommand
        {
            get
            {
                // The abort instance carries ApplyChanges false, so executing it calls
                // RevertConfiguration instead of SaveConfiguration.
                if (abortChangesCommand == null)
                {
                    abortChangesCommand = new CloseConfigViewModelCommand(this) { ApplyChanges = false };
                }

                return abortChangesCommand;
            }
        }

        /// <summary>
        /// Data context is bound to an IProccessorCommand object that can
        /// execute the operation and also report its progress
        /// </summary>
        public ResetToDefaultsViewModelCommand ResetToDefaultsCommand
        {
            get
            {
                if (resetToDefaultsCommand == null)
                {
                    resetToDefaultsCommand = new ResetToDefaultsViewModelCommand(this);
                }

                return resetToDefaultsCommand;
            }
        }

        /// <summary>
        /// Data context is bound to an IProccessorCommand object that can
        /// execute the operation and also report its progress
        /// </summary>
        public ModifyTrustedSignersCommand AddTrustedSignerRuleCommand
        {
            get
            {
                // Created without Delete, so this instance adds. The delete property below builds
                // a second instance of the same class with Delete true.
                if (addTrustedSignerRuleCommand == null)
                {
                    addTrustedSignerRuleCommand = new ModifyTrustedSignersCommand(this);
                }

                return addTrustedSignerRuleCommand;
            }
        }

        /// <summary>
        /// Data context is bound to an IProccessorCommand object that can
        /// execute the operation and also report its progress
        /// </summary>
        public ModifyTrustedSignersCommand DeleteTrustedSignerRuleCommand
        {
            get
            {
                if (deleteTrustedSignerRuleCommand == null)
                {
                    deleteTrustedSignerRuleCommand = new ModifyTrustedSignersCommand(this) { Delete = true };
                }

                return deleteTrustedSignerRuleCommand;
            }
        }

        /// <summary>
        /// Data context is bound to an IProccessorCommand object that can
        /// execute the operation and also report its progress
        /// </summary>
        public ModifyIgnoredSectionsCommand AddIgnoredSectionRuleCommand
        {
            get
            {
                if (addIgnoredSectionRuleCommand == null)
                {
                    addIgnoredSectionRuleCommand = new ModifyIgnoredSectionsCommand(this);
                }

                return addIgnoredSectionRuleCommand;
            }
        }

        /// <summary>
        /// Data context is bound to an IProccessorCommand object that can
        /// execute the operation and also report its progress
        /// </summary>
        public ModifyIgnoredSectionsCommand DeleteIgnoredSectionRuleCommand
        {
            get
            {
                if (deleteIgnoredSectionRuleCommand == null)
                {
                    deleteIgnoredSectionRuleCommand = new ModifyIgnoredSectionsCommand(this) { Delete = true };
                }

                return deleteIgnoredSectionRuleCommand;
            }
        }

        /// <summary>
        /// Data context is bound to an IProccessorCommand object that can
        /// execute the operation and also report its progress
        /// </summary>
        public ModifyExpectedArgumentsProcessCommand AddExpectedArgumentsProcessRuleCommand
        {
            get
            {
                if (addExpectedArgumentsProcessRuleCommand == null)
                {
                    addExpectedArgumentsProcessRuleCommand = new ModifyExpectedArgumentsProcessCommand(this);
                }

                return addExpectedArgumentsProcessRuleCommand;
            }
        }

        /// <summary>
        /// Data context is bound to an IProccessorCommand object that can
        /// execute the operation and also report its progress
        /// </summary>
        public ModifyExpectedArgumentsProcessCommand DeleteExpectedArgumentsProcessRuleCommand
        {
            get
            {
                if (deleteExpectedArgumentsProcessRuleCommand == null)
                {
                    deleteExpectedArgumentsProcessRuleCommand = new ModifyExpectedArgumentsProcessCommand(this) { Delete = true };
                }

                return deleteExpectedArgumentsProcessRuleCommand;
            }
        }

        /// <summary>
        /// Data context is bound to an IProccessorCommand object that can
        /// execute the operation and also report its progress
        /// </summary>
        public ModifyExpectedUsersProcessCommand AddExpectedUsersProcessRuleCommand
        {
            get
            {
                if (addExpectedUsersProcessRuleCommand == null)
                {
                    addExpectedUsersProcessRuleCommand = new ModifyExpectedUsersProcessCommand(this);
                }

                return addExpectedUsersProcessRuleCommand;
            }
        }

        /// <summary>
        /// Data context is bound to an IProccessorCommand object that can
        /// execute the operation and also report its progress
        /// </summary>
        public ModifyExpectedUsersProcessCommand DeleteExpectedUsersProcessRuleCommand
        {
            get
            {
                if (deleteExpectedUsersProcessRuleCommand == null)
                {
                    deleteExpectedUsersProcessRuleCommand = new ModifyExpectedUsersProcessCommand(this) { Delete = true };
                }

                return deleteExpectedUsersProcessRuleCommand;
            }
        }

        /// <summary>
        /// Data context is bound to an IProccessorCommand object that can
        /// execute the operation and also report its progress
        /// </summary>
        public ModifyExpectedPathsProcessCommand AddExpectedPathsProcessRuleCommand
        {
            get
            {
                if (addExpectedPathsProcessRuleCommand == null)
                {
                    addExpectedPathsProcessRuleCommand = new ModifyExpectedPathsProcessCommand(this);
                }

                return addExpectedPathsProcessRuleCommand;
            }
        }

        /// <summary>
        /// Data context is bound to an IProccessorCommand object that can
        /// execute the operation and also report its progress
        /// </summary>
        public ModifyExpectedPathsProcessCommand DeleteExpectedPathsProcessRuleCommand
        {
            get
            {
                if (deleteExpectedPathsProcessRuleCommand == null)
                {
                    deleteExpectedPathsProcessRuleCommand = new ModifyExpectedPathsProcessCommand(this) { Delete = true };
                }

                return deleteExpectedPathsProcessRuleCommand;
            }
        }

        /// <summary>
        /// Data context is bound to an IProccessorCommand object that can
        /// execute the operation and also report its progress
        /// </summary>
        public ModifySuspiciousImportCommand AddSuspiciousImportRuleCommand
        {
            get
            {
                if (addSuspiciousImportRuleCommand == null)
                {
                    addSuspiciousImportRuleCommand = new ModifySuspiciousImportCommand(this);
                }

                return addSuspiciousImportRuleCommand;
            }
        }

        /// <summary>
        /// Data context is bound to an IProccessorCommand object that can
        /// execute the operation and also report its progress
        /// </summary>
        public ModifySuspiciousImportCommand DeleteSuspiciousImportRuleCommand
        {
            get
            {
                if (deleteSuspiciousImportRuleCommand == null)
                {
                    deleteSuspiciousImportRuleCommand = new ModifySuspiciousImportCommand(this) { Delete = true };
                }

                return deleteSuspiciousImportRuleCommand;
            }
        }

        /// <summary>
        /// Data context is bound to an IProccessorCommand object that can
        /// execute the operation and also report its progress
        /// </summary>
        public ModifySuspiciousHandleCommand AddSuspiciousHandleRuleCommand
        {
            get
            {
                if (addSuspiciousHandleRuleCommand == null)
                {
                    // Null parameters are allowed because the add branch of
                    // ModifySuspiciousHandleCommand never reads the parameter.
                    addSuspiciousHandleRuleCommand = new ModifySuspiciousHandleCommand(this) { AllowNullValues=true};
                }

                return addSuspiciousHandleRuleCommand;
            }
        }

        /// <summary>
        /// Data context is bound to an IProccessorCommand object that can
        /// execute the operation and also report its progress
        /// </summary>
        public ModifySuspiciousHandleCommand DeleteSuspiciousHandleRuleCommand
        {
            get
            {
                if (deleteSuspiciousHandleRuleCommand == null)
                {
                    // The delete instance also allows null values, but ModifyRule throws when a
                    // delete parameter is not a SuspiciousHandlesViewModel. The binding must
                    // therefore pass the selected entry.
                    deleteSuspiciousHandleRuleCommand = new ModifySuspiciousHandleCommand(this) { Delete = true,AllowNullValues=true  };
                }

                return deleteSuspiciousHandleRuleCommand;
            }
        }
        #endregion

        #endregion

        #region Overall View Model
        /// <summary>
        /// Set true by a location check that found no problem or by a finished tag edit. Set false
        /// by a failed location check or by a started tag edit.
        /// </summary>
        public bool IsConfigurationValid
        {
            get
            {
                return isConfigurationValid;
            }
            set
            {
                if (value != isConfigurationValid)
                {
                    OnPropertyChanging("IsConfigurationValid");
                    isConfigurationValid = value;
                    OnPropertyChanged("IsConfigurationValid");
                }
            }
        }

        /// <summary>
        /// Validates DefaultUnsafeAcquisitionLocation and publishes the result through three
        /// properties. The tests run in order and the first failure wins. An empty value gives
        /// "Path cannot be null". "staging\out" fails the rooted test. "C:\missing" passes that
        /// test but fails Directory.Exists. An existing full path leaves the message null and both
        /// flags true. Path.IsPathRooted also accepts forms without a drive, such as "\data", which
        /// then go on to the existence check.
        /// </summary>
        private void CheckValidLocations()
        {
            // The message is cleared and the flag set true before testing, so a message from an
            // earlier value never survives a successful check.
            DefaultUnsafeAcquisitionLocationException = null;
            IsDefaultUnsafeAcquisitionLocationValid = true;
            if (string.IsNullOrEmpty(DefaultUnsafeAcquisitionLocation))
            {
                DefaultUnsafeAcquisitionLocationException = "Path cannot be null";
            }
            else if (!Path.IsPathRooted(DefaultUnsafeAcquisitionLocation))
            {
                DefaultUnsafeAcquisitionLocationException = "Relative paths are not allowed, please specify a full path";
            }
            else if (!Directory.Exists(DefaultUnsafeAcquisitionLocation))
            {
                DefaultUnsafeAcquisitionLocationException = "Directory does not exist";
            }
            // Both flags come from the message alone, and a non-null message means invalid. Any
            // new failure case must therefore set the message.
            IsDefaultUnsafeAcquisitionLocationValid = DefaultUnsafeAcquisitionLocationException == null;
            IsConfigurationValid = DefaultUnsafeAcquisitionLocationException == null ? true : false;
        }
        /// <summary>
        /// Each change runs CheckValidLocations, through OnDefaultUnsafeAcquisitionLocationChanged,
        /// before the base class raises its notification. The value is handed to MemoryzeDelegator
        /// only when the rule configuration is saved.
        /// </summary>
        public string DefaultUnsafeAcquisitionLocation
        {
            get
            {
                return defaultUnsafeAcquisitionLocation;
            }
            set
            {
                if (value != defaultUnsafeAcquisitionLocation)
                {
                    OnPropertyChanging("DefaultUnsafeAcquisitionLocation");
                    defaultUnsafeAcquisitionLocation = value;
                    OnPropertyChanged("DefaultUnsafeAcquisitionLocation");
                }
            }
        }
        /// <summary>
        /// Virtual, so a subclass can replace or extend the validation that runs on each location
        /// change.
        /// </summary>
        protected virtual void OnDefaultUnsafeAcquisitionLocationChanged()
        {
            CheckValidLocations();
        }
        /// <summary>
        /// Set only by CheckValidLocations.
        /// </summary>
        public bool IsDefaultUnsafeAcquisitionLocationValid
        {
            get
            {
                return isDefaultUnsafeAcquisitionLocationValid;
            }
            set
            {
                if (value != isDefaultUnsafeAcquisitionLocationValid)
                {
                    OnPropertyChanging("IsDefaultUnsafeAcquisitionLocationValid");
                    isDefaultUnsafeAcquisitionLocationValid = value;
                    OnPropertyChanged("IsDefaultUnsafeAcquisitionLocationValid");
                }
            }
        }
        /// <summary>
        /// Holds the text of the first failed check, or null when the location passed.
        /// </summary>
        public string DefaultUnsafeAcquisitionLocationException
        {
            get
            {
                return defaultUnsafeAcquisitionLocationException;
            }
            set
            {
                if (value != defaultUnsafeAcquisitionLocationException)
                {
                    OnPropertyChanging("DefaultUnsafeAcquisitionLocationException");
                    defaultUnsafeAcquisitionLocationException = value;
                    OnPropertyChanged("DefaultUnsafeAcquisitionLocationException");
                }
            }
        }
        /// <summary>
        /// This flag and the next two are loaded from the rule configuration and compared with it
        /// field by field on save.
        /// </summary>
        public bool FindUnmappedProcesses
        {
            get
            {
                return findUnmappedProcesses;
            }
            set
            {
                if (value != findUnmappedProcesses)
                {
                    OnPropertyChanging("FindUnmappedProcesses");
                    findUnmappedProcesses = value;
                    OnPropertyChanged("FindUnmappedProcesses");
                }
            }
        }

        public bool FindProcessesStartedByCommandShell
        {
            get
            {
                return findProcessesStartedByCommandShell;
            }
            set
            {
                if (value != findProcessesStartedByCommandShell)
                {
                    OnPropertyChanging("FindProcessesStartedByCommandShell");
                    findProcessesStartedByCommandShell = value;
                    OnPropertyChanged("FindProcessesStartedByCommandShell");
                }
            }
        }

        public bool FindLoadOrderIssues
        {
            get
            {
                return findLoadOrderIssues;
            }
            set
            {
                if (value != findLoadOrderIssues)
                {
                    OnPropertyChanging("FindLoadOrderIssues");
                    findLoadOrderIssues = value;
                    OnPropertyChanged("FindLoadOrderIssues");
                }
            }
        }

        /// <summary>
        /// A rule threshold of 0.85 shows here as 85, and 85 saves back as 0.85.
        /// </summary>
        public int ImplicitTrustThreshold
        {
            get
            {
                return implicitTrustThreshold;
            }
            set
            {
                if (value != implicitTrustThreshold)
                {
                    OnPropertyChanging("ImplicitTrustThreshold");
                    implicitTrustThreshold = value;
                    OnPropertyChanged("ImplicitTrustThreshold");
                }
            }
        }
        /// <summary>
        /// Assigning a new instance runs OnScriptConfigurationChanged, which copies its settings
        /// into the script properties below and subscribes to its ResetOccured event.
        /// </summary>
        public ScriptOptionsConfiguration ScriptConfiguration
        {
            get
            {
                return scriptConfiguration;
            }
            set
            {
                if (value != scriptConfiguration)
                {
                    OnPropertyChanging("ScriptConfiguration");
                    scriptConfiguration = value;
                    OnPropertyChanged("ScriptConfiguration");
                }
            }
        }
        /// <summary>
        /// Copies the script settings into the bindable properties. The whole copy is skipped when
        /// there is no configuration or no audit configurations, and the properties then keep their
        /// previous values. Each assignment goes through a property setter, so only fields whose
        /// values differ raise change events.
        /// </summary>
        protected virtual void OnScriptConfigurationChanged()
        {
            if (ScriptConfiguration != null && ScriptConfiguration.AuditConfigurations != null)
            {
                // The subscription is made on every call. ScriptConfiguration_ResetOccured removes
                // it before calling back into this method, which keeps a single subscription
                // across resets.
                ScriptConfiguration.ResetOccured += new EventHandler(ScriptConfiguration_ResetOccured);
                PreserveTimeStamps = ScriptConfiguration.PreserveTimes;
                PreventHibernation = ScriptConfiguration.PreventHibernation;
                RawMode = ScriptConfiguration.RawMode;
                // The registry, file, browser and process values are read through
                // ScriptConfiguration's getter methods, not from the audit modules directly.
                // SaveScriptOptionsConfiguration writes them into the modules itself.
                RegistryMode = ScriptConfiguration.GetRegistryMode();
                RegistryPath = ScriptConfiguration.GetRegistryPath();
                RegistryPathRegex = ScriptConfiguration.GetRegistryPathRegex();
                RegistryValueRegex = ScriptConfiguration.GetRegistryValueRegex();
                RegistryDepth = ScriptConfiguration.GetRegistryDepth();
                FileMode = ScriptConfiguration.GetFileMode();
                FilePath = ScriptConfiguration.GetFilePath();
                FileRegex = ScriptConfiguration.GetFileRegex();
                FileDepth = ScriptConfiguration.GetFileDepth();
                TargetBrowser = ScriptConfiguration.GetTargetBrowser();
                PathToHistoryFiles = ScriptConfiguration.GetPathToHistoryFiles();
                ProcessMode = ScriptConfiguration.GetProcessMode();
            }
        }

        /// <summary>
        /// Writes the script properties back into ScriptConfiguration's audit modules, then saves.
        /// Sections are handled in a fixed order: registry, file, process, URL history, cookie
        /// history, file download history, form history. A missing section throws
        /// ApplicationException before SaveConfiguration is reached, so nothing is stored, although
        /// the sections handled before it have already changed in memory.
        /// </summary>
        protected virtual void SaveScriptOptionsConfiguration()
        {
            if (ScriptConfiguration != null && ScriptConfiguration.AuditConfigurations != null)
            {
                ScriptConfiguration.PreserveTimes = PreserveTimeStamps;
                ScriptConfiguration.PreventHibernation = PreventHibernation;
                ScriptConfiguration.RawMode = RawMode;
                // The "RegistryItem" section must exist and have modules, or the method stops with
                // an ApplicationException.
                var registryConfig = ScriptConfiguration.AuditConfigurations["RegistryItem"];
                if (registryConfig == null || registryConfig.Modules == null)
                {
                    throw new ApplicationException("Registry Item Config not found");
                }
                // Both registry modules are looked up by name and used without a null test, so the
                // section must contain both of them.
                var pluginRaw = registryConfig.Modules["w32registryraw"];
                var pluginAPI = registryConfig.Modules["w32registryapi"];

                // RegistryMode picks the modules. "Raw" enables only the raw module, "API" only
                // the API module, and "Both" enables both. Any other value, null included,
                // disables both.
                pluginRaw.Enabled = RegistryMode == "Raw" || RegistryMode == "Both";
                pluginAPI.Enabled = RegistryMode == "API" || RegistryMode == "Both";

                // A module without a parameter collection gets an empty one, so the lookups below
                // never run against null.
                if (pluginRaw.ModuleParams == null) { pluginRaw.ModuleParams = new BaseModuleParams(); }
                if (pluginAPI.ModuleParams == null) { pluginAPI.ModuleParams = new BaseModuleParams(); }

                // Each parameter is updated if the module already has it and added otherwise, so
                // repeated saves never create duplicates. The same values go to both registry
                // modules whatever RegistryMode is, so a disabled module keeps current parameters
                // for when it is enabled again.
                var pathRaw = pluginRaw.ModuleParams["Path"];
                if (pathRaw == null) { pluginRaw.ModuleParams.Add(new BaseModuleParam { ParamName = "Path", ParamValue = RegistryPath }); }
                else { pathRaw.ParamValue = RegistryPath; }

                var pathAPI = pluginAPI.ModuleParams["Path"];
                if (pathAPI == null) { pluginAPI.ModuleParams.Add(new BaseModuleParam { ParamName = "Path", ParamValue = RegistryPath }); }
                else { pathAPI.ParamValue = RegistryPath; }



                var pathRegexRaw = pluginRaw.ModuleParams["Path Regex"];
                if (pathRegexRaw == null) { pluginRaw.ModuleParams.Add(new BaseModuleParam { ParamName = "Path Regex", ParamValue = RegistryPathRegex }); }
                else { pathRegexRaw.ParamValue = RegistryPathRegex; }

                var pathRegexAPI = pluginAPI.ModuleParams["Path Regex"];
                if (pathRegexAPI == null) { pluginAPI.ModuleParams.Add(new BaseModuleParam { ParamName = "Path Regex", ParamValue = RegistryPathRegex }); }
                else { pathRegexAPI.ParamValue = RegistryPathRegex; }



                var valueRegexRaw = pluginRaw.ModuleParams["Value Regex"];
                if (valueRegexRaw == null) { pluginRaw.ModuleParams.Add(new BaseModuleParam { ParamName = "Value Regex", ParamValue = RegistryValueRegex }); }
                else { valueRegexRaw.ParamValue = RegistryValueRegex; }

                var valueRegexAPI = pluginAPI.ModuleParams["Value Regex"];
                if (valueRegexAPI == null) { pluginAPI.ModuleParams.Add(new BaseModuleParam { ParamName = "Value Regex", ParamValue = RegistryValueRegex }); }
                else { valueRegexAPI.ParamValue = RegistryValueRegex; }



                // Depth is stored as the text the user typed; no number parsing or range check
                // happens here.
                var depthRaw = pluginRaw.ModuleParams["Depth"];
                if (depthRaw == null) { pluginRaw.ModuleParams.Add(new BaseModuleParam { ParamName = "Depth", ParamValue = RegistryDepth }); }
                else { depthRaw.ParamValue = RegistryDepth; }

                var depthAPI = pluginAPI.ModuleParams["Depth"];
                if (depthAPI == null) { pluginAPI.ModuleParams.Add(new BaseModuleParam { ParamName = "Depth", ParamValue = RegistryDepth }); }
                else { depthAPI.ParamValue = RegistryDepth; }

                // The file section mirrors the registry section. "FileItem" must exist, FileMode
                // chooses between the raw and API file modules by the same Raw, API and Both
                // rules, and Path, Regex and Depth are written to both modules.
                var fileConfig = ScriptConfiguration.AuditConfigurations["FileItem"];
                if (fileConfig == null || fileConfig.Modules == null)
                {
                    throw new ApplicationException("File Item Config not found");
                }

                var pluginFileRaw = fileConfig.Modules["w32rawfiles"];
                var pluginFileAPI = fileConfig.Modules["w32apifiles"];

                pluginFileRaw.Enabled = FileMode == "Raw" || FileMode == "Both";
                pluginFileAPI.Enabled = FileMode == "API" || FileMode == "Both";

                if (pluginFileRaw.ModuleParams == null) { pluginFileRaw.ModuleParams = new BaseModuleParams(); }
                if (pluginFileAPI.ModuleParams == null) { pluginFileAPI.ModuleParams = new BaseModuleParams(); }

                var pathFileRaw = pluginFileRaw.ModuleParams["Path"];
                if (pathFileRaw == null) { pluginFileRaw.ModuleParams.Add(new BaseModuleParam { ParamName = "Path", ParamValue = FilePath }); }
                else { pathFileRaw.ParamValue = FilePath; }

                var pathFileAPI = pluginFileAPI.ModuleParams["Path"];
                if (pathFileAPI == null) { pluginFileAPI.ModuleParams.Add(new BaseModuleParam { ParamName = "Path", ParamValue = FilePath }); }
                else { pathFileAPI.ParamValue = FilePath; }

                var regexFileRaw = pluginFileRaw.ModuleParams["Regex"];
                if (regexFileRaw == null) { pluginFileRaw.ModuleParams.Add(new BaseModuleParam { ParamName = "Regex", ParamValue = FileRegex }); }
                else { regexFileRaw.ParamValue = FileRegex; }

                var regexFileAPI = pluginFileAPI.ModuleParams["Regex"];
                if (regexFileAPI == null) { pluginFileAPI.ModuleParams.Add(new BaseModuleParam { ParamName = "Regex", ParamValue = FileRegex }); }
                else { regexFileAPI.ParamValue = FileRegex; }

                var depthFileRaw = pluginFileRaw.ModuleParams["Depth"];
                if (depthFileRaw == null) { pluginFileRaw.ModuleParams.Add(new BaseModuleParam { ParamName = "Depth", ParamValue = FileDepth }); }
                else { depthFileRaw.ParamValue = FileDepth; }

                var depthFileAPI = pluginFileAPI.ModuleParams["Depth"];
                if (depthFileAPI == null) { pluginFileAPI.ModuleParams.Add(new BaseModuleParam { ParamName = "Depth", ParamValue = FileDepth }); }
                else { depthFileAPI.ParamValue = FileDepth; }

                // The process modules take no parameters here; only their Enabled flags change.
                var processConfig = ScriptConfiguration.AuditConfigurations["ProcessItem"];
                if (processConfig == null || processConfig.Modules == null)
                {
                    throw new ApplicationException("Process Item Config not found");
                }

                var pluginProcessHandle = processConfig.Modules["w32processes-handle"];
                var pluginProcessAPI = processConfig.Modules["w32processes-API"];
                var pluginProcessMemory = processConfig.Modules["w32processes-memory"];

                // With ProcessMode "Memory" only the memory module is enabled, and with "All" all
                // three are. A value outside ProcessModeOptions disables all three.
                pluginProcessHandle.Enabled = ProcessMode == "Handles" || ProcessMode == "All";
                pluginProcessAPI.Enabled = ProcessMode == "API" || ProcessMode == "All";
                pluginProcessMemory.Enabled = ProcessMode == "Memory" || ProcessMode == "All";


                // The four browser history sections that follow each need their own module, and
                // each receives the same PathToHistoryFiles and TargetBrowser values.
                var UrlConfig = ScriptConfiguration.AuditConfigurations["UrlHistoryItem"];
                if (UrlConfig == null || UrlConfig.Modules == null)
                {
                    throw new ApplicationException("URL Item Config not found");
                }
                var pluginUrl = UrlConfig.Modules["urlhistory"];
                if (pluginUrl.ModuleParams == null) { pluginUrl.ModuleParams = new BaseModuleParams(); }
                var historyurlRaw = pluginUrl.ModuleParams["PathToHistoryFiles"];
                if (historyurlRaw == null) { pluginUrl.ModuleParams.Add(new BaseModuleParam { ParamName = "PathToHistoryFiles", ParamValue = PathToHistoryFiles }); }
                else { historyurlRaw.ParamValue = PathToHistoryFiles; }
                var historyurlBrowser = pluginUrl.ModuleParams["TargetBrowser"];
                // "All" is written as an empty TargetBrowser, both when the parameter is added
                // and when an existing one is updated.
                if (historyurlBrowser == null) { pluginUrl.ModuleParams.Add(new BaseModuleParam { ParamName = "TargetBrowser", ParamValue = (TargetBrowser == "All")?"":TargetBrowser }); }
                else { historyurlBrowser.ParamValue = (TargetBrowser == "All") ? "" : TargetBrowser; }

                // Same two parameters as the URL history module, with the same TargetBrowser
                // translation.
                var CookieConfig = ScriptConfiguration.AuditConfigurations["CookieHistoryItem"];
                if (CookieConfig == null || CookieConfig.Modules == null)
                {
                    throw new ApplicationException("cookie Item Config not found");
                }
                var pluginCookie = CookieConfig.Modules["cookiehistory"];
                if (pluginCookie.ModuleParams == null) { pluginCookie.ModuleParams = new BaseModuleParams(); }
                var historyCookieRaw = pluginCookie.ModuleParams["PathToHistoryFiles"];
                if (historyCookieRaw == null) { pluginCookie.ModuleParams.Add(new BaseModuleParam { ParamName = "PathToHistoryFiles", ParamValue = PathToHistoryFiles }); }
                else { historyCookieRaw.ParamValue = PathToHistoryFiles; }
                var historyCookieBrowser = pluginCookie.ModuleParams["TargetBrowser"];
                if (historyCookieBrowser == null) { pluginCookie.ModuleParams.Add(new BaseModuleParam { ParamName = "TargetBrowser", ParamValue = (TargetBrowser == "All") ? "" : TargetBrowser }); }
                else { historyCookieBrowser.ParamValue = (TargetBrowser == "All") ? "" : TargetBrowser; }

                var fileDownloadConfig = ScriptConfiguration.AuditConfigurations["FileDownloadHistoryItem"];
                if (fileDownloadConfig == null || fileDownloadConfig.Modules == null)
                {
                    throw new ApplicationException("filedownload Item Config not found");
                }
                var pluginFileDownloadHistory = fileDownloadConfig.Modules["filedownloadhistory"];
                if (pluginFileDownloadHistory.ModuleParams == null) { pluginFileDownloadHistory.ModuleParams = new BaseModuleParams(); }
                var historyFileDownloadRaw = pluginFileDownloadHistory.ModuleParams["PathToHistoryFiles"];
                if (historyFileDownloadRaw == null) { pluginFileDownloadHistory.ModuleParams.Add(new BaseModuleParam { ParamName = "PathToHistoryFiles", ParamValue = PathToHistoryFiles }); }
                else { historyFileDownloadRaw.ParamValue = PathToHistoryFiles; }
                var historyFileDownloadBrowser = pluginFileDownloadHistory.ModuleParams["TargetBrowser"];
                if (historyFileDownloadBrowser == null) { pluginFileDownloadHistory.ModuleParams.Add(new BaseModuleParam { ParamName = "TargetBrowser", ParamValue = (TargetBrowser == "All") ? "" : TargetBrowser }); }
                else { historyFileDownloadBrowser.ParamValue = (TargetBrowser == "All") ? "" : TargetBrowser; }

                // The last history section. Once it is written, every section has been updated and
                // the save below can run.
                var formConfig = ScriptConfiguration.AuditConfigurations["FormHistoryItem"];
                if (formConfig == null || formConfig.Modules == null)
                {
                    throw new ApplicationException("form Item Config not found");
                }
                var pluginFormHistory = formConfig.Modules["formhistory"];
                if (pluginFormHistory.ModuleParams == null) { pluginFormHistory.ModuleParams = new BaseModuleParams(); }
                var historyFormRaw = pluginFormHistory.ModuleParams["PathToHistoryFiles"];
                if (historyFormRaw == null) { pluginFormHistory.ModuleParams.Add(new BaseModuleParam { ParamName = "PathToHistoryFiles", ParamValue = PathToHistoryFiles }); }
                else { historyFormRaw.ParamValue = PathToHistoryFiles; }
                var historyFormBrowser = pluginFormHistory.ModuleParams["TargetBrowser"];
                if (historyFormBrowser == null) { pluginFormHistory.ModuleParams.Add(new BaseModuleParam { ParamName = "TargetBrowser", ParamValue = (TargetBrowser == "All") ? "" : TargetBrowser }); }
                else { historyFormBrowser.ParamValue = (TargetBrowser == "All") ? "" : TargetBrowser; }

                // The save holds SettingsUpgradeUtil.SettingsMutex, so it cannot run at the same
                // time as any other code that locks that same object.
                lock (SettingsUpgradeUtil.SettingsMutex)
                {
                    ScriptConfiguration.SaveConfiguration();
                }

            }
        }

        /// <summary>
        /// Handles a reset of the script configuration by reloading the bindable fields. The
        /// handler unsubscribes first because OnScriptConfigurationChanged subscribes again.
        /// Without the removal, each reset would add another handler, and the reload would run one
        /// extra time for every earlier reset. A new EventHandler built from the same method and
        /// target counts as equal, so the removal finds the original subscription.
        /// </summary>
        private void ScriptConfiguration_ResetOccured(object sender, EventArgs e)
        {
            if (ScriptConfiguration != null)
            {
                ScriptConfiguration.ResetOccured -= new EventHandler(ScriptConfiguration_ResetOccured);
            }
            OnScriptConfigurationChanged();
        }

        /// <summary>
        /// Copied to and from ScriptConfiguration.PreserveTimes.
        /// </summary>
        public bool PreserveTimeStamps
        {
            get
            {
                return preserveTimeStamps;
            }
            set
            {
                if (value != preserveTimeStamps)
                {
                    OnPropertyChanging("PreserveTimeStamps");
                    preserveTimeStamps = value;
                    OnPropertyChanged("PreserveTimeStamps");
                }
            }
        }

        /// <summary>
        /// Copied to ScriptConfiguration.RawMode. It is separate from the per-module Raw choices of
        /// RegistryMode and FileMode.
        /// </summary>
        public bool RawMode
        {
            get
            {
                return rawMode;
            }
            set
            {
                if (value != rawMode)
                {
                    OnPropertyChanging("RawMode");
                    rawMode = value;
                    OnPropertyChanged("RawMode");
                }
            }
        }

        public bool PreventHibernation
        {
            get
            {
                return preventHibernation;
            }
            set
            {
                if (value != preventHibernation)
                {
                    OnPropertyChanging("PreventHibernation");
                    preventHibernation = value;
                    OnPropertyChanged("PreventHibernation");
                }
            }
        }

        /// <summary>
        /// Must match one of RegistryModeOptions exactly for a registry module to be enabled on
        /// save.
        /// </summary>
        public string RegistryMode
        {
            get
            {
                return registryMode;
            }
            set
            {
                if (value != registryMode)
                {
                    OnPropertyChanging("RegistryMode");
                    registryMode = value;
                    OnPropertyChanged("RegistryMode");
                }
            }
        }

        /// <summary>
        /// Replacing this list changes what the dialog offers, but not the strings that the save
        /// step compares against.
        /// </summary>
        public List<string> RegistryModeOptions
        {
            get
            {
                return registryModeOptions;
            }
            set
            {
                if (value != registryModeOptions)
                {
                    OnPropertyChanging("RegistryModeOptions");
                    registryModeOptions = value;
                    OnPropertyChanged("RegistryModeOptions");
                }
            }
        }

        public string RegistryPathRegex
        {
            get
            {
                return registryPathRegex;
            }
            set
            {
                if (value != registryPathRegex)
                {
                    OnPropertyChanging("RegistryPathRegex");
                    registryPathRegex = value;
                    OnPropertyChanged("RegistryPathRegex");
                }
            }
        }

        public string RegistryPath
        {
            get
            {
                return registryPath;
            }
            set
            {
                if (value != registryPath)
                {
                    OnPropertyChanging("RegistryPath");
                    registryPath = value;
                    OnPropertyChanged("RegistryPath");
                }
            }
        }

        public string RegistryValueRegex
        {
            get
            {
                return registryValueRegex;
            }
            set
            {
                if (value != registryValueRegex)
                {
                    OnPropertyChanging("RegistryValueRegex");
                    registryValueRegex = value;
                    OnPropertyChanged("RegistryValueRegex");
                }
            }
        }

        public string RegistryDepth
        {
            get
            {
                return registryDepth;
            }
            set
            {
                if (value != registryDepth)
                {
                    OnPropertyChanging("RegistryDepth");
                    registryDepth = value;
                    OnPropertyChanged("RegistryDepth");
                }
            }
        }

        /// <summary>
        /// Stored in each browser history module on save; "Chrome", for example, is written
        /// unchanged.
        /// </summary>
        public string TargetBrowser
        {
            get
            {
                return targetBrowser;
            }
            set
            {
                if (value != targetBrowser)
                {
                    OnPropertyChanging("TargetBrowser");
                    targetBrowser = value;
                    OnPropertyChanged("TargetBrowser");
                }
            }
        }

        public List<string> TargetBrowserOptions
        {
            get
            {
                return targetBrowserOptions;
            }
            set
            {
                if (value != targetBrowserOptions)
                {
                    OnPropertyChanging("TargetBrowserOptions");
                    targetBrowserOptions = value;
                    OnPropertyChanged("TargetBrowserOptions");
                }
            }
        }

        /// <summary>
        /// Written as PathToHistoryFiles to all four browser history modules on save.
        /// </summary>
        public string PathToHistoryFiles
        {
            get
            {
                return pathToHistoryFiles;
            }
            set
            {
                if (value != pathToHistoryFiles)
                {
                    OnPropertyChanging("PathToHistoryFiles");
                    pathToHistoryFiles = value;
                    OnPropertyChanged("PathToHistoryFiles");
                }
            }
        }

        /// <summary>
        /// Must be one of ProcessModeOptions for any process module to stay enabled on save.
        /// </summary>
        public string ProcessMode
        {
            get
            {
                return processMode;
            }
            set
            {
                if (value != processMode)
                {
                    OnPropertyChanging("ProcessMode");
                    processMode = value;
                    OnPropertyChanged("ProcessMode");
                }
            }
        }

        public List<string> ProcessModeOptions
        {
            get
            {
                return processModeOptions;
            }
            set
            {
                if (value != processModeOptions)
                {
                    OnPropertyChanging("ProcessModeOptions");
                    processModeOptions = value;
                    OnPropertyChanged("ProcessModeOptions");
                }
            }
        }

        /// <summary>
        /// Uses the same Raw, API and Both values as RegistryMode, applied to the file modules.
        /// </summary>
        public string FileMode
        {
            get
            {
                return fileMode;
            }
            set
            {
                if (value != fileMode)
                {
                    OnPropertyChanging("FileMode");
                    fileMode = value;
                    OnPropertyChanged("FileMode");
                }
            }
        }

        public List<string> FileModeOptions
        {
            get
            {
                return fileModeOptions;
            }
            set
            {
                if (value != fileModeOptions)
                {
                    OnPropertyChanging("FileModeOptions");
                    fileModeOptions = value;
                    OnPropertyChanged("FileModeOptions");
                }
            }
        }

        public string FilePath
        {
            get
            {
                return filePath;
            }
            set
            {
                if (value != filePath)
                {
                    OnPropertyChanging("FilePath");
                    filePath = value;
                    OnPropertyChanged("FilePath");
                }
            }
        }

        public string FileRegex
        {
            get
            {
                return fileRegex;
            }
            set
            {
                if (value != fileRegex)
                {
                    OnPropertyChanging("FileRegex");
                    fileRegex = value;
                    OnPropertyChanged("FileRegex");
                }
            }
        }

        public string FileDepth
        {
            get
            {
                return fileDepth;
            }
            set
            {
                if (value != fileDepth)
                {
                    OnPropertyChanging("FileDepth");
                    fileDepth = value;
                    OnPropertyChanged("FileDepth");
                }
            }
        }

        /// <summary>
        /// When null, SaveConfiguration skips it and RevertConfiguration fills it from
        /// ApplicationManager.TimelineConfiguration.
        /// </summary>
        public TimelineManager TimelineConfiguration
        {
            get
            {
                return timelineConfiguration;
            }

            set
            {
                if (value != timelineConfiguration)
                {
                    OnPropertyChanging("TimelineConfiguration");
                    timelineConfiguration = value;
                    OnPropertyChanged("TimelineConfiguration");
                }
            }
        }

        /// <summary>
        /// When null, SaveConfiguration skips it and RevertConfiguration creates a fresh
        /// WhitelistManagementViewModel.
        /// </summary>
        public WhitelistManagementViewModel WhitelistConfig
        {
            get
            {
                return whitelistConfig;
            }
            set
            {
                if (value != whitelistConfig)
                {
                    OnPropertyChanging("WhitelistConfig");
                    whitelistConfig = value;
                    OnPropertyChanged("WhitelistConfig");
                }
            }
        }

        /// <summary>
        /// Applies the changes in a fixed order: rule configuration, script options, whitelist,
        /// timeline. An exception from one step stops the later ones. A failure in the script
        /// options therefore leaves the whitelist and timeline unsaved while the rule configuration
        /// is already stored.
        /// </summary>
        public virtual void SaveConfiguration()
        {
            SaveMRIRulesConfiguration();
            SaveScriptOptionsConfiguration();
            //save the config of the node data
            if (WhitelistConfig != null)
            {
                WhitelistConfig.SaveConfiguration();
            }
            if (TimelineConfiguration != null)
            {
                TimelineConfiguration.SaveConfiguration();
            }
        }


        /// <summary>
        /// Rebuilds the dialog from storage. The staging directory is read back, tag edits are
        /// ended, and both configurations are reopened. Assigning them runs
        /// OnScriptConfigurationChanged and OnConfigurationChanged, which refill the script fields
        /// and rebuild every rule list, as long as the reopened objects differ by reference from
        /// the current ones.
        /// </summary>
        public virtual void RevertConfiguration()
        {
            DefaultUnsafeAcquisitionLocation = MemoryzeDelegator.GetBaseAcquisitionStagingDirectory();
            RevertTagOptions();
            ScriptConfiguration = ScriptOptionsConfiguration.OpenScriptOptionsConfiguration();
            Configuration = MalwareRatingIndexRulesConfiguration.OpenMalwareRatingIndexConfiguration();
            // A missing whitelist or timeline object is created or fetched here, and an existing
            // one is asked to revert itself.
            if (WhitelistConfig == null)
            {
                WhitelistConfig = new WhitelistManagementViewModel();
            }
            else
            {
                WhitelistConfig.RevertConfiguration();
            }
            if (TimelineConfiguration == null)
            {
                TimelineConfiguration = ApplicationManager.TimelineConfiguration;
            }
            else
            {
                TimelineConfiguration.RevertConfiguration();
            }
        }
        /// <summary>
        /// Assigning a different instance calls OnConfigurationChanging before the field changes
        /// and OnConfigurationChanged after it, which rebuilds all rule lists. Assigning the same
        /// instance does neither.
        /// </summary>
        public MalwareRatingIndexRulesConfiguration Configuration
        {
            get
            {
                return configuration;
            }
            set
            {
                if (value != configuration)
                {
                    OnPropertyChanging("Configuration");
                    configuration = value;
                    OnPropertyChanged("Configuration");
                }
            }
        }

        /// <summary>
        /// called just before a new configuration is assigned
        /// </summary>
        protected virtual void OnConfigurationChanging()
        {

        }

        /// <summary>
        /// called after a new configuration is assigned
        /// </summary>
        protected virtual void OnConfigurationChanged()
        {
            // A null configuration goes to ClearViewModel, so LoadfromConfiguration's null check
            // never fires on this path.
            if (Configuration == null)
            {
                ClearViewModel();
            }
            else
            {
                LoadfromConfiguration(Configuration);
            }
        }

        /// <summary>
        /// this is called by OnConfigurationChanged to load the viewmodel off the config
        /// </summary>
        /// <param name="configuration"></param>
        private void LoadfromConfiguration(MalwareRatingIndexRulesConfiguration configuration)
        {
            // Guards direct callers such as the reset command, which call this method without
            // going through OnConfigurationChanged.
            if (configuration == null)
            {
                throw new ApplicationException("Cannot load from a null configuration");
            }

            // Converts the stored fraction to a whole percentage. Convert.ToInt32 rounds to the
            // nearest integer, so a product such as 84.99999 still shows as 85. A stored 0.857
            // shows as 86, and saving then writes 0.86 and marks the configuration modified even
            // without user edits.
            ImplicitTrustThreshold = Convert.ToInt32(configuration.ImplicitTrustThreshold * 100);
            FindProcessesStartedByCommandShell = configuration.FindProcessesStartedByCommandShell;
            FindLoadOrderIssues = configuration.FindLoadOrderIssues;
            FindUnmappedProcesses = configuration.FindUnmappedProcesses;

            // The lists are built in locals and assigned at the end, so each bound collection is
            // replaced once, fully populated, instead of raising an event per item.
            var argList = new ObservableCollection<ExpectedArgumentsViewModel>();
            var userList = new ObservableCollection<ExpectedUsersViewModel>();
            var pathList = new ObservableCollection<ExpectedPathsViewModel>();
            var truList = new ObservableCollection<ValueRuleViewModel>();
            var ignList = new ObservableCollection<ValueRuleViewModel>();
            var impList = new ObservableCollection<SuspiciousImportsViewModel>();
            var handleList = new ObservableCollection<SuspiciousHandlesViewModel>();

            // Each rule is tested against the types in a fixed order and lands in the first branch
            // whose type matches and whose Deleted flag is false. Deleted rules and rules of any
            // other type are skipped and stay in the configuration untouched.
            foreach (var rule in configuration.Rules)
            {
                var tempargs = rule as ExpectedArgumentForProcessRule;
                var temppaths = rule as ExpectedPathForProcessRule;
                var tempusers = rule as ExpectedUserForProcessRule;
                var tempimports = rule as SuspiciousImportPackageRule;
                var temphandles = rule as SuspiciousHandleRule;

                var temptrust = rule as TrustedSignerRule;
                var tempignore = rule as IgnoredSectionRule;

                ExpectedArgumentsViewModel modArgs;
                ExpectedUsersViewModel modUsers;
                ExpectedPathsViewModel modPaths;
                SuspiciousImportsViewModel modImport;
                SuspiciousHandlesViewModel modHandle;

                if (tempargs != null && tempargs.Deleted == false)
                {
                    // Rules for the same process share one group: two argument rules for "svc.exe"
                    // yield one ExpectedArgumentsViewModel with two rows. Grouping uses exact
                    // string equality on ProcessName.
                    modArgs = argList.FirstOrDefault(x => x.ProcessName == tempargs.ProcessName);

                    if (modArgs == null)
                    {
                        modArgs = new ExpectedArgumentsViewModel() { ProcessName = tempargs.ProcessName, ParentModel = this };
                        argList.Add(modArgs);
                    }

                    // Each row keeps its source rule. That is how SaveMRIRulesConfiguration later
                    // updates the same rule object instead of adding a new one.
                    var tempVar = new ProcessBasedValueRuleViewModel() { Value = tempargs.ExpectedArgument, ProcessName = tempargs.ProcessName, Rule = rule };
                    modArgs.Arguments.Add(tempVar);
                }
                else if (tempusers != null && tempusers.Deleted == false)
                {
                    modUsers = userList.FirstOrDefault(x => x.ProcessName == tempusers.ProcessName);

                    if (modUsers == null)
                    {
                        modUsers = new ExpectedUsersViewModel() { ProcessName = tempusers.ProcessName, ParentModel = this };
                        userList.Add(modUsers);
                    }

                    var tempVar = new ProcessBasedValueRuleViewModel() { Value = tempusers.ExpectedUser, ProcessName = tempusers.ProcessName, Rule = rule };
                    modUsers.Users.Add(tempVar);
                }
                else if (temppaths != null && temppaths.Deleted == false)
                {
                    modPaths = pathList.FirstOrDefault(x => x.ProcessName == temppaths.ProcessName);

                    if (modPaths == null)
                    {
                        modPaths = new ExpectedPathsViewModel() { ProcessName = temppaths.ProcessName, ParentModel = this };
                        pathList.Add(modPaths);
                    }
                    var tempVar = new ProcessBasedValueRuleViewModel() { Value = temppaths.ExpectedPath, ProcessName = temppaths.ProcessName, Rule = rule };
                    modPaths.Paths.Add(tempVar);
                }
                else if (tempimports != null && tempimports.Deleted == false)
                {
                    // Import rules are grouped by Description. The group's Rule is set only when
                    // the group is created, so it refers to the first rule with that description.
                    // Later rules with the same description add their imports to that group: rules
                    // with imports [a] and [b] under one description produce one entry listing a
                    // and b.
                    modImport = impList.FirstOrDefault(x => x.Description == tempimports.Description);

                    if (modImport == null)
                    {
                        modImport = new SuspiciousImportsViewModel() { Description = tempimports.Description, ParentModel = this, Rule = rule };
                        impList.Add(modImport);
                    }

                    foreach (var mod in tempimports.SuspiciousImports)
                    {
                        modImport.Imports.Add(mod);
                    }
                }
                else if (temphandles != null && temphandles.Deleted == false)
                {
                    // Handle rules are not grouped; each one becomes its own entry.
                    modHandle = new SuspiciousHandlesViewModel() { Description = temphandles.Description, ParentModel = this, Rule = rule };
                    // A blank or whitespace-only handle name means the rule matches by pattern.
                    // The entry is then marked IsRegex and shows SuspiciousHandleRegex; otherwise
                    // it shows the name.
                    if (string.IsNullOrWhiteSpace(temphandles.SuspiciousHandleName))
                    {
                        modHandle.IsRegex = true;
                        modHandle.Curr_Value = temphandles.SuspiciousHandleRegex;
                    }
                    else
                    {
                        modHandle.IsRegex = false;
                        modHandle.Curr_Value = temphandles.SuspiciousHandleName;
                    }
                    modHandle.HandleType = temphandles.SuspiciousHandleType;
                    modHandle.Process = temphandles.Process;

                    handleList.Add(modHandle);
                }
                else if (temptrust != null && temptrust.Deleted == false)
                {
                    ValueRuleViewModel modTrust;

                    // Trusted signers and ignored sections map one rule to one entry, with no
                    // grouping or merging, so a value stored twice shows twice.
                    modTrust = new ValueRuleViewModel() { Value = temptrust.TrustedSigner, Rule = rule };
                    truList.Add(modTrust);
                }
                else if (tempignore != null && tempignore.Deleted == false)
                {
                    ValueRuleViewModel modIgn;

                    modIgn = new ValueRuleViewModel() { Value = tempignore.IgnoredSection, Rule = rule };
                    ignList.Add(modIgn);
                }

            }

            // In each list, the first group starts selected, along with its first row if it has
            // any, so the pages open with something selected. Empty lists are left alone.
            if (argList != null && argList.Count > 0)
            {
                argList[0].IsSelected = true;

                if (argList[0].Arguments != null && argList[0].Arguments.Count > 0)
                {
                    argList[0].Arguments[0].IsSelected = true;
                }
            }
            if (userList != null && userList.Count > 0)
            {
                userList[0].IsSelected = true;

                if (userList[0].Users != null && userList[0].Users.Count > 0)
                {
                    userList[0].Users[0].IsSelected = true;
                }
            }
            if (pathList != null && pathList.Count > 0)
            {
                pathList[0].IsSelected = true;

                if (pathList[0].Paths != null && pathList[0].Paths.Count > 0)
                {
                    pathList[0].Paths[0].IsSelected = true;
                }
            }
            if (truList != null && truList.Count > 0)
            {
                truList[0].IsSelected = true;
            }
            if (ignList != null && ignList.Count > 0)
            {
                ignList[0].IsSelected = true;
            }
            if (impList != null && impList.Count > 0)
            {
                impList[0].IsSelected = true;
            }
            if (handleList != null && handleList.Count > 0)
            {
                handleList[0].IsSelected = true;
            }

            // Assigning through the setters raises one change notification per list for the view.
            ExpectedArguments = argList;
            ExpectedUsers = userList;
            ExpectedPaths = pathList;
            SuspiciousHandles = handleList;
            SuspiciousImports = impList;
            TrustedSigners = truList;
            IgnoredSections = ignList;

        }
        /// <summary>
        /// Writes the edited rule values back into Configuration and saves only if something
        /// changed. The staging directory is handed to MemoryzeDelegator before the null check, so
        /// it is stored even when the method then throws for a missing configuration.
        /// </summary>
        protected virtual void SaveMRIRulesConfiguration()
        {
            MemoryzeDelegator.SetBaseAcquisitionStagingDirectory(DefaultUnsafeAcquisitionLocation);
            if (Configuration == null)
            {
                throw new ApplicationException("Unable to save: No Configuration file found");
            }

            // The flag is cleared first. Each differing top-level value and every MarkRuleModified
            // call sets it again, and at the end it decides whether anything is saved.
            modified = false;
            // The percentage goes back to a fraction: 85 becomes 0.85. The comparison is exact, so
            // only a differing value marks the configuration modified.
            var tempThreshold = Convert.ToDouble(ImplicitTrustThreshold) / 100;
            if (Configuration.ImplicitTrustThreshold != tempThreshold) { Configuration.ImplicitTrustThreshold = tempThreshold; modified = true; }
            if (Configuration.FindProcessesStartedByCommandShell != FindProcessesStartedByCommandShell) { Configuration.FindProcessesStartedByCommandShell = FindProcessesStartedByCommandShell; modified = true; }
            if (Configuration.FindLoadOrderIssues != FindLoadOrderIssues) { Configuration.FindLoadOrderIssues = FindLoadOrderIssues; modified = true; }
            if (Configuration.FindUnmappedProcesses != FindUnmappedProcesses) { Configuration.FindUnmappedProcesses = FindUnmappedProcesses; modified = true; }

            // In each list, an entry with a Rule updates that rule in place, and an entry without
            // one gets a new rule appended to Configuration.Rules. A rule is marked modified only
            // when one of its values actually differs.
            foreach (var trust in TrustedSigners)
            {
                TrustedSignerRule tempRule = null;
                if (trust.Rule != null)
                {
                    tempRule = trust.Rule as TrustedSignerRule;
                }
                else
                {
                    //this must be a new rule
                    tempRule = new TrustedSignerRule();
                    Configuration.Rules.Add(tempRule);
                }

                // An entry whose Rule is of another rule type gives null here, and the loop stops
                // with an exception rather than writing to the wrong kind of rule.
                if (tempRule == null)
                {
                    throw new ApplicationException("Invalid rule matchup");
                }

                // Unchanged signers are left alone, so a save with no edits changes neither the
                // rule nor the modified flag.
                if (tempRule.TrustedSigner != trust.Value)
                {
                    tempRule.TrustedSigner = trust.Value;
                    MarkRuleModified(tempRule);
                }
            }
            // Same in-place-or-append handling for ignored sections. New rules start with IsRegex
            // false.
            foreach (var ignore in IgnoredSections)
            {
                IgnoredSectionRule tempRule = null;
                if (ignore.Rule != null)
                {
                    tempRule = ignore.Rule as IgnoredSectionRule;
                }
                else
                {
                    //this must be a new rule
                    tempRule = new IgnoredSectionRule() { IsRegex=false};
                    Configuration.Rules.Add(tempRule);
                }

                if (tempRule.IgnoredSection != ignore.Value)
                {
                    tempRule.IgnoredSection = ignore.Value;
                    MarkRuleModified(tempRule);
                }
            }
            // Handle entries are compared on every field that the rule stores.
            foreach (var handle in SuspiciousHandles)
            {
                SuspiciousHandleRule tempRule = null; ;
                if (handle.Rule != null)
                {
                    tempRule = handle.Rule as SuspiciousHandleRule;
                }
                else
                {
                    //this must be a new rule
                    tempRule = new SuspiciousHandleRule();
                    Configuration.Rules.Add(tempRule);
                }

                // The rule counts as changed when the active value differs for the entry's mode,
                // or when the process, handle type or description differs. Switching an entry
                // between name and pattern while keeping the same text also counts, because the
                // comparison then checks the other field.
                if ((handle.IsRegex == false && tempRule.SuspiciousHandleName != handle.Curr_Value) ||
                    (handle.IsRegex == true && tempRule.SuspiciousHandleRegex != handle.Curr_Value) ||
                    (tempRule.Process != handle.Process ||
                        tempRule.SuspiciousHandleType != handle.HandleType ||
                        tempRule.Description != handle.Description))
                {
                    // Only one of the name and pattern fields is kept, and the other is set to
                    // null. That is how LoadfromConfiguration tells the two modes apart on the
                    // next load.
                    if (handle.IsRegex == true)
                    {
                        tempRule.SuspiciousHandleRegex = handle.Curr_Value;
                        tempRule.SuspiciousHandleName = null;
                    }
                    else
                    {
                        tempRule.SuspiciousHandleRegex = null;
                        tempRule.SuspiciousHandleName = handle.Curr_Value;
                    }
                    tempRule.SuspiciousHandleType = handle.HandleType;
                    tempRule.Process = handle.Process;
                    tempRule.Description = handle.Description;
                    MarkRuleModified(tempRule);
                }
            }
            // Rules are written per row, not per group: each argument row maps to its own
            // ExpectedArgumentForProcessRule, and both the value and the process name are compared
            // and copied.
            foreach (var args in ExpectedArguments)
            {
                foreach (var arg in args.Arguments)
                {
                    ExpectedArgumentForProcessRule tempRule = null;
                    if (arg.Rule != null)
                    {
                        tempRule = arg.Rule as ExpectedArgumentForProcessRule;
                    }
                    else
                    {
                        //this must be a new rule
                        tempRule = new ExpectedArgumentForProcessRule();
                        Configuration.Rules.Add(tempRule);
                    }

                    if (tempRule.ExpectedArgument != arg.Value || tempRule.ProcessName != arg.ProcessName)
                    {
                        tempRule.ExpectedArgument = arg.Value;
                        tempRule.ProcessName = arg.ProcessName;
                        MarkRuleModified(tempRule);
                    }
                }
            }

            // Same row-by-row update for expected users.
            foreach (var users in ExpectedUsers)
            {
                foreach (var user in users.Users)
                {
                    ExpectedUserForProcessRule tempRule = null;
                    if (user.Rule != null)
                    {
                        tempRule = user.Rule as ExpectedUserForProcessRule;
                    }
                    else
                    {
                        //this must be a new rule
                        tempRule = new ExpectedUserForProcessRule();
                        Configuration.Rules.Add(tempRule);
                    }

                    if (tempRule.ExpectedUser != user.Value || tempRule.ProcessName != user.ProcessName)
                    {
                        tempRule.ExpectedUser = user.Value;
                        tempRule.ProcessName = user.ProcessName;
                        MarkRuleModified(tempRule);
                    }
                }
            }

            // Same row-by-row update for expected paths.
            foreach (var paths in ExpectedPaths)
            {
                foreach (var path in paths.Paths)
                {
                    ExpectedPathForProcessRule tempRule = null;
                    if (path.Rule != null)
                    {
                        tempRule = path.Rule as ExpectedPathForProcessRule;
                    }
                    else
                    {
                        //this must be a new rule
                        tempRule = new ExpectedPathForProcessRule();
                        Configuration.Rules.Add(tempRule);
                    }

                    if (tempRule.ExpectedPath != path.Value || tempRule.ProcessName != path.ProcessName)
                    {
                        tempRule.ExpectedPath = path.Value;
                        tempRule.ProcessName = path.ProcessName;
                        MarkRuleModified(tempRule);
                    }
                }
            }
            // Import entries are compared on their description and their list of imports.
            foreach (var imports in SuspiciousImports)
            {
                SuspiciousImportPackageRule tempRule = null;

                if (imports.Rule != null)
                {
                    tempRule = imports.Rule as SuspiciousImportPackageRule;
                }
                else
                {
                    //this must be a new rule
                    tempRule = new SuspiciousImportPackageRule();
                    Configuration.Rules.Add(tempRule);
                }
                // Despite its name, notequal stays true only while the two import lists match. It
                // turns false on a count difference or on any item missing from either side. For
                // example, [a, b] against [b, a] stays true, while [a, b] against [a, c] turns
                // false.
                var notequal = true;
                // A count mismatch alone settles the question, so the two membership scans are
                // skipped.
                if (imports.Imports.Count != tempRule.SuspiciousImports.Count)
                {
                    notequal = false;
                }

                if (notequal == true)
                {
                    // Both directions are checked because lists of equal length with repeated
                    // items can still differ: [a, a] and [a, b] pass the first scan but fail the
                    // second.
                    foreach (var mod in imports.Imports)
                    {
                        if (!tempRule.SuspiciousImports.Contains(mod))
                        {
                            notequal = false;
                            break;
                        }
                    }
                }
                if (notequal == true)
                {
                    foreach (var mod in tempRule.SuspiciousImports)
                    {
                        if (!imports.Imports.Contains(mod))
                        {
                            notequal = false;
                            break;
                        }
                    }
                }

                // On any difference, the rule gets a fresh list copied from the entry instead of
                // edits to its old list.
                if (tempRule.Description != imports.Description || notequal == false)
                {
                    tempRule.Description = imports.Description;
                    tempRule.SuspiciousImports = new List<string>();
                    foreach (var mod in imports.Imports)
                    {
                        tempRule.SuspiciousImports.Add(mod);
                    }
                    MarkRuleModified(tempRule);
                }
            }

            // Rules already flagged Deleted are skipped, so a rule queued twice, or a second save,
            // marks it only once.
            foreach (var rule in DeletedRules)
            {
                if (rule.Deleted != true)
                {
                    // Removed rules stay in Configuration.Rules with Deleted set, and
                    // LoadfromConfiguration skips them on the next load.
                    MarkRuleModified(rule, true);
                }

            }
            if (modified == true)
            {
                // A changed configuration gets a new Uid in GUID "D" format, 32 hexadecimal digits
                // in five hyphenated groups, before it is saved.
                Configuration.Uid = System.Guid.NewGuid().ToString("D");
                Configuration.SaveConfiguration();
                // The engine is updated only when a manager, a current session and an engine all
                // exist. The recalculation command is then created and executed against this view
                // model.
                if (Manager != null && Manager.CurrentSession != null && Manager.MriEngine != null)
                {
                    Manager.MriEngine.Configuration = Configuration;

                    var cmd = new RecalculateMRIViewModelCommand(this);
                    cmd.Execute(null);
                }
            }
        }

        /// <summary>
        /// Flags a rule for saving. Modified is set, Published takes the value from
        /// GetDefaultMRIConfigurationVersion, Deleted is set only when asked, and the shared
        /// modified flag is raised so that SaveMRIRulesConfiguration saves. A null rule is ignored.
        /// </summary>
        private void MarkRuleModified(MriRule rule, bool deleted)
        {
            if (rule == null)
            {
                return;
            }

            rule.Modified = true;
            rule.Published = MalwareRatingIndexRulesConfiguration.GetDefaultMRIConfigurationVersion();
            if (deleted == true)
            {
                rule.Deleted = true;
            }
            modified = true;
        }

        /// <summary>
        /// Shorthand used for edits; only the DeletedRules loop passes true.
        /// </summary>
        private void MarkRuleModified(MriRule rule)
        {
            MarkRuleModified(rule, false);
        }

        /// <summary>
        /// this is called by OnConfigurationChanged to clear the sideView Model for the view
        /// </summary>
        private void ClearViewModel()
        {

        }
        /// <summary>
        /// Public and settable, so other code can replace the queue; the commands add to whatever
        /// list is current when they run.
        /// </summary>
        public List<MriRule> DeletedRules
        {
            get
            {
                return deletedRules;
            }
            set
            {
                if (value != deletedRules)
                {
                    OnPropertyChanging("DeletedRules");
                    deletedRules = value;
                    OnPropertyChanged("DeletedRules");
                }
            }
        }

        /// <summary>
        /// LoadfromConfiguration replaces the rule collections wholesale, and the nested commands
        /// edit them in place.
        /// </summary>
        public ObservableCollection<ValueRuleViewModel> TrustedSigners
        {
            get
            {
                return trustedSigners;
            }
            set
            {
                if (value != trustedSigners)
                {
                    OnPropertyChanging("TrustedSigners");
                    trustedSigners = value;
                    OnPropertyChanged("TrustedSigners");
                }
            }
        }
        public ObservableCollection<ValueRuleViewModel> IgnoredSections
        {
            get
            {
                return ignoredSections;
            }
            set
            {
                if (value != ignoredSections)
                {
                    OnPropertyChanging("IgnoredSections");
                    ignoredSections = value;
                    OnPropertyChanged("IgnoredSections");
                }
            }
        }
        public ObservableCollection<ExpectedArgumentsViewModel> ExpectedArguments
        {
            get
            {
                return expectedArguments;
            }
            set
            {
                if (value != expectedArguments)
                {
                    OnPropertyChanging("ExpectedArguments");
                    expectedArguments = value;
                    OnPropertyChanged("ExpectedArguments");
                }
            }
        }
        public ObservableCollection<ExpectedUsersViewModel> ExpectedUsers
        {
            get
            {
                return expectedUsers;
            }
            set
            {
                if (value != expectedUsers)
                {
                    OnPropertyChanging("ExpectedUsers");
                    expectedUsers = value;
                    OnPropertyChanged("ExpectedUsers");
                }
            }
        }
        public ObservableCollection<ExpectedPathsViewModel> ExpectedPaths
        {
            get
            {
                return expectedPaths;
            }
            set
            {
                if (value != expectedPaths)
                {
                    OnPropertyChanging("ExpectedPaths");
                    expectedPaths = value;
                    OnPropertyChanged("ExpectedPaths");
                }
            }
        }
        public ObservableCollection<SuspiciousHandlesViewModel> SuspiciousHandles
        {
            get
            {
                return suspiciousHandles;
            }
            set
            {
                if (value != suspiciousHandles)
                {
                    OnPropertyChanging("SuspiciousHandles");
                    suspiciousHandles = value;
                    OnPropertyChanged("SuspiciousHandles");
                }
            }
        }
        public ObservableCollection<SuspiciousImportsViewModel> SuspiciousImports
        {
            get
            {
                return suspiciousImports;
            }
            set
            {
                if (value != suspiciousImports)
                {
                    OnPropertyChanging("SuspiciousImports");
                    suspiciousImports = value;
                    OnPropertyChanged("SuspiciousImports");
                }
            }
        }
        /// <summary>
        /// Shared by SaveMRIRulesConfiguration and MarkRuleModified; it is only meaningful during a
        /// save.
        /// </summary>
        private bool modified = false;

        #region Pages
        /// <summary>
        /// The page flags act as a single selector: when one is set true from outside, the
        /// OnPropertyChanged override clears all the others. File Locations is the only page
        /// flagged true at the start.
        /// </summary>
        private bool showGeneralPage = false;
        public bool ShowGeneralPage
        {
            get
            {
                return showGeneralPage;
            }
            set
            {
                if (value != showGeneralPage)
                {
                    OnPropertyChanging("ShowGeneralPage");
                    showGeneralPage = value;
                    OnPropertyChanged("ShowGeneralPage");
                }
            }
        }

        private bool showScriptPage = false;
        public bool ShowScriptPage
        {
            get
            {
                return showScriptPage;
            }
            set
            {
                if (value != showScriptPage)
                {
                    OnPropertyChanging("ShowScriptPage");
                    showScriptPage = value;
                    OnPropertyChanged("ShowScriptPage");
                }
            }
        }

        private bool showTimelinePage = false;
        public bool ShowTimelinePage
        {
            get
            {
                return showTimelinePage;
            }
            set
            {
                if (value != showTimelinePage)
                {
                    OnPropertyChanging("ShowTimelinePage");
                    showTimelinePage = value;
                    OnPropertyChanged("ShowTimelinePage");
                }
            }
        }

        private bool showWhitelistPage = false;
        public bool ShowWhitelistPage
        {
            get
            {
                return showWhitelistPage;
            }
            set
            {
                if (value != showWhitelistPage)
                {
                    OnPropertyChanging("ShowWhitelistPage");
                    showWhitelistPage = value;
                    OnPropertyChanged("ShowWhitelistPage");
                }
            }
        }

        /// <summary>
        /// The initial page. Because it starts true, setting it true again raises nothing.
        /// </summary>
        private bool showFileLocationsPage = true;
        public bool ShowFileLocationsPage
        {
            get
            {
                return showFileLocationsPage;
            }
            set
            {
                if (value != showFileLocationsPage)
                {
                    OnPropertyChanging("ShowFileLocationsPage");
                    showFileLocationsPage = value;
                    OnPropertyChanged("ShowFileLocationsPage");
                }
            }
        }

        private bool showExpectedArgsPage = false;
        public bool ShowExpectedArgsPage
        {
            get
            {
                return showExpectedArgsPage;
            }
            set
            {
                if (value != showExpectedArgsPage)
                {
                    OnPropertyChanging("ShowExpectedArgsPage");
                    showExpectedArgsPage = value;
                    OnPropertyChanged("ShowExpectedArgsPage");
                }
            }
        }

        private bool showExpectedUsersPage = false;
        public bool ShowExpectedUsersPage
        {
            get
            {
                return showExpectedUsersPage;
            }
            set
            {
                if (value != showExpectedUsersPage)
                {
                    OnPropertyChanging("ShowExpectedUsersPage");
                    showExpectedUsersPage = value;
                    OnPropertyChanged("ShowExpectedUsersPage");
                }
            }
        }

        private bool showExpectedPathsPage = false;
        public bool ShowExpectedPathsPage
        {
            get
            {
                return showExpectedPathsPage;
            }
            set
            {
                if (value != showExpectedPathsPage)
                {
                    OnPropertyChanging("ShowExpectedPathsPage");
                    showExpectedPathsPage = value;
                    OnPropertyChanged("ShowExpectedPathsPage");
                }
            }
        }

        private bool showSuspiciousImportsPage = false;
        public bool ShowSuspiciousImportsPage
        {
            get
            {
                return showSuspiciousImportsPage;
            }
            set
            {
                if (value != showSuspiciousImportsPage)
                {
                    OnPropertyChanging("ShowSuspiciousImportsPage");
                    showSuspiciousImportsPage = value;
                    OnPropertyChanged("ShowSuspiciousImportsPage");
                }
            }
        }

        private bool showSuspiciousHandlesPage = false;
        public bool ShowSuspiciousHandlesPage
        {
            get
            {
                return showSuspiciousHandlesPage;
            }
            set
            {
                if (value != showSuspiciousHandlesPage)
                {
                    OnPropertyChanging("ShowSuspiciousHandlesPage");
                    showSuspiciousHandlesPage = value;
                    OnPropertyChanged("ShowSuspiciousHandlesPage");
                }
            }
        }

        private bool showTagPage = false;
        public bool ShowTagPage
        {
            get
            {
                return showTagPage;
            }
            set
            {
                if (value != showTagPage)
                {
                    OnPropertyChanging("ShowTagPage");
                    showTagPage = value;
                    OnPropertyChanged("ShowTagPage");
                }
            }
        }
        #region Custom Tags
        private ObservableCollection<TagOptionViewModel> tagOptions;
        /// <summary>
        /// Built on first read from Manager.TagManager, so Manager must be set before anything
        /// reads this property.
        /// </summary>
        public ObservableCollection<TagOptionViewModel> TagOptions
        {
            get
            {
                if (tagOptions == null)
                {
                    InitializeTagOptions();
                }
                return tagOptions;
            }
        }

        /// <summary>
        /// Creates one option per tag after the first, with Index equal to the tag's position: tags
        /// ["", "Red", "Blue"] give Red at 1 and Blue at 2. Each option's editing events are wired
        /// to the validity handlers below.
        /// </summary>
        private void InitializeTagOptions()
        {
            tagOptions = new ObservableCollection<TagOptionViewModel>();

            foreach (var tag in Manager.TagManager.Tags)
            {
                // IndexOf returns a tag's first position, so if a name appears twice, both copies
                // get the earlier Index. A repeat of the first tag's name is skipped along with
                // the first tag.
                var index = Manager.TagManager.Tags.IndexOf(tag);
                if (index != 0)
                {
                    //skip over index 0, thats the not exists case
                    var temp = new TagOptionViewModel()
                    {
                        Index = index,
                        Name = tag,
                        IsEditing = false
                    };
                    // The handlers are attached with new delegates, and UnInitializeTagOptions
                    // removes them with equal delegates built from the same methods.
                    temp.EditingStarted += new EventHandler(tagOption_EditingStarted);
                    temp.EditingFinished += new EventHandler(tagOption_EditingFinished);

                    tagOptions.Add(temp);
                }
            }
        }
        /// <summary>
        /// Only a list that was already built is walked, so Manager is not needed here.
        /// </summary>
        private void UnInitializeTagOptions()
        {
            if (tagOptions == null)
            {
                return;
            }

            foreach (var tag in tagOptions)
            {
                tag.EditingStarted -= new EventHandler(tagOption_EditingStarted);
                tag.EditingFinished -= new EventHandler(tagOption_EditingFinished);
            }
        }
        /// <summary>
        /// Ends editing on every option. Reading TagOptions builds the list if it does not exist
        /// yet, which needs Manager.
        /// </summary>
        private void RevertTagOptions()
        {
            if (TagOptions == null)
            {
                return;
            }
            foreach (var tag in TagOptions)
            {
                tag.IsEditing = false;
            }
        }
        /// <summary>
        /// Finishing a tag edit sets the configuration valid, and starting one sets it invalid;
        /// neither handler rechecks the acquisition location.
        /// </summary>
        private void tagOption_EditingFinished(object sender, EventArgs e)
        {
            IsConfigurationValid = true;
        }

        private void tagOption_EditingStarted(object sender, EventArgs e)
        {
            IsConfigurationValid = false;
        }
        #endregion Custom Tags

        /// <summary>
        /// Runs for a nested change. When General has just become true, every other page flag is
        /// cleared. When it has just become false, nothing happens, and that is what stops a
        /// cleared flag from clearing others in turn.
        /// </summary>
        private void OnShowGeneralPageChanged()
        {
            if (ShowGeneralPage == true)
            {
                ShowExpectedArgsPage = false;
                ShowExpectedUsersPage = false;
                ShowExpectedPathsPage = false;
                ShowSuspiciousImportsPage = false;
                ShowSuspiciousHandlesPage = false;

                ShowFileLocationsPage = false;

                ShowWhitelistPage = false;
                ShowScriptPage = false;

                ShowTimelinePage = false;

                ShowTagPage = false;
            }
        }

        /// <summary>
        /// Runs when the General flag is changed from outside, at nesting depth one: it sets
        /// General and clears every other flag. Each cleared flag that was true raises a nested
        /// change, handled by its On...Changed method, which does nothing because that flag is now
        /// false.
        /// </summary>
        private void ShowGeneralPageChangedCommand()
        {
            //This is activated when this viewmodel changes

            ShowGeneralPage = true;
            ShowScriptPage = false;
            ShowWhitelistPage = false;
            ShowExpectedArgsPage = false;
            ShowExpectedUsersPage = false;
            ShowExpectedPathsPage = false;
            ShowSuspiciousImportsPage = false;
            ShowSuspiciousHandlesPage = false;
            ShowFileLocationsPage = false;
            ShowTimelinePage = false;
            ShowTagPage = false;
        }

        /// <summary>
        /// Nested-change handler for the script page. It clears the flags it lists only when the
        /// script page has just been selected.
        /// </summary>
        private void OnShowScriptPageChanged()
        {
            if (ShowScriptPage == true)
            {
                ShowGeneralPage = false;
                ShowExpectedArgsPage = false;
                ShowExpectedUsersPage = false;
                ShowExpectedPathsPage = false;
                ShowSuspiciousImportsPage = false;
                ShowSuspiciousHandlesPage = false;
                ShowFileLocationsPage = false;
                ShowTimelinePage = false;
                ShowTagPage = false;
            }
        }

        /// <summary>
        /// Outside-change handler for the script page: it selects the script page and clears every
        /// other page flag.
        /// </summary>
        private void ShowScriptPageChangedCommand()
        {
            //This is activated when this viewmodel changes

            ShowScriptPage = true;
            ShowGeneralPage = false;
            ShowWhitelistPage = false;
            ShowExpectedArgsPage = false;
            ShowExpectedUsersPage = false;
            ShowExpectedPathsPage = false;
            ShowSuspiciousImportsPage = false;
            ShowSuspiciousHandlesPage = false;
            ShowFileLocationsPage = false;
            ShowTimelinePage = false;
            ShowTagPage = false;
        }

        /// <summary>
        /// Nested-change handler for the whitelist page. It clears every other flag only when the
        /// whitelist page has just been selected.
        /// </summary>
        private void OnShowWhitelistPageChanged()
        {
            if (ShowWhitelistPage == true)
            {
                ShowScriptPage = false;
                ShowGeneralPage = false;
                ShowExpectedArgsPage = false;
                ShowExpectedUsersPage = false;
                ShowExpectedPathsPage = false;
                ShowSuspiciousImportsPage = false;
                ShowSuspiciousHandlesPage = false;
                ShowFileLocationsPage = false;
                ShowTimelinePage = false;
                ShowTagPage = false;
            }
        }

        /// <summary>
        /// Outside-change handler for the whitelist page: it selects that page and clears every
        /// other flag.
        /// </summary>
        private void ShowWhitelistPageChangedCommand()
        {
            //This is activated when this viewmodel changes

            ShowScriptPage = false;
            ShowWhitelistPage = true;
            ShowGeneralPage = false;
            ShowExpectedArgsPage = false;
            ShowExpectedUsersPage = false;
            ShowExpectedPathsPage = false;
            ShowSuspiciousImportsPage = false;
            ShowSuspiciousHandlesPage = false;
            ShowFileLocationsPage = false;
            ShowTimelinePage = false;
            ShowTagPage = false;
        }

        /// <summary>
        /// Nested-change handler for the tag page. It clears every other flag only when the tag
        /// page has just been selected.
        /// </summary>
        private void OnShowTagPageChanged()
        {
            if (ShowTagPage == true)
            {
                ShowScriptPage = false;
                ShowGeneralPage = false;
                ShowExpectedArgsPage = false;
                ShowExpectedUsersPage = false;
                ShowExpectedPathsPage = false;
                ShowSuspiciousImportsPage = false;
                ShowSuspiciousHandlesPage = false;
                ShowFileLocationsPage = false;
                ShowWhitelistPage = false;
                ShowTimelinePage = false;
            }
        }

        /// <summary>
        /// Outside-change handler for the tag page. It clears the other flags first and sets the
        /// tag flag last; the tag flag is already true at that point, so that last assignment
        /// raises nothing.
        /// </summary>
        private void ShowTagPageChangedCommand()
        {
            //This is activated when this viewmodel changes

            ShowScriptPage = false;
            ShowWhitelistPage = false;
            ShowGeneralPage = false;
            ShowExpectedArgsPage = false;
            ShowExpectedUsersPage = false;
            ShowExpectedPathsPage = false;
            ShowSuspiciousImportsPage = false;
            ShowSuspiciousHandlesPage = false;
            ShowFileLocationsPage = false;
            ShowTimelinePage = false;
            ShowTagPage = true;
        }

        /// <summary>
        /// Nested-change handler for the timeline page. It clears every other flag only when the
        /// timeline page has just been selected.
        /// </summary>
        private void OnShowTimelinePageChanged()
        {
            if (ShowTimelinePage == true)
            {
                ShowScriptPage = false;
                ShowGeneralPage = false;
                ShowExpectedArgsPage = false;
                ShowExpectedUsersPage = false;
                ShowExpectedPathsPage = false;
                ShowSuspiciousImportsPage = false;
                ShowSuspiciousHandlesPage = false;
                ShowFileLocationsPage = false;
                ShowWhitelistPage = false;
                ShowTagPage = false;
            }
        }

        /// <summary>
        /// Outside-change handler for the timeline page: it selects that page and clears every
        /// other flag.
        /// </summary>
        private void ShowTimelinePageChangedCommand()
        {
            //This is activated when this viewmodel changes

            ShowScriptPage = false;
            ShowWhitelistPage = false;
            ShowGeneralPage = false;
            ShowExpectedArgsPage = false;
            ShowExpectedUsersPage = false;
            ShowExpectedPathsPage = false;
            ShowSuspiciousImportsPage = false;
            ShowSuspiciousHandlesPage = false;
            ShowFileLocationsPage = false;
            ShowTimelinePage = true;
            ShowTagPage = false;
        }

        /// <summary>
        /// Nested-change handler for the file locations page. It clears the flags it lists only
        /// when that page has just become true.
        /// </summary>
        private void OnShowFileLocationsPageChanged()
        {
            if (ShowFileLocationsPage == true)
            {
                ShowScriptPage = false;
                ShowExpectedArgsPage = false;
                ShowExpectedUsersPage = false;
                ShowExpectedPathsPage = false;
                ShowSuspiciousImportsPage = false;
                ShowSuspiciousHandlesPage = false;

                ShowWhitelistPage = false;
                ShowScriptPage = false;
                ShowTimelinePage = false;
                ShowTagPage = false;
            }
        }

        /// <summary>
        /// Sets this page true and every other flag false.
        /// </summary>
        private void ShowFileLocationsPageChangedCommand()
        {
            //This is activated when this viewmodel changes

            ShowFileLocationsPage = true;
            ShowGeneralPage = false;
            ShowScriptPage = false;
            ShowExpectedArgsPage = false;
            ShowExpectedUsersPage = false;
            ShowExpectedPathsPage = false;
            ShowSuspiciousImportsPage = false;
            ShowSuspiciousHandlesPage = false;
            ShowWhitelistPage = false;
            ShowTimelinePage = false;
            ShowTagPage = false;
        }

        /// <summary>
        /// Nested-change handler for the expected arguments page. It clears every other flag only
        /// when that page has just been selected.
        /// </summary>
        private void OnShowExpectedArgsPageChanged()
        {
            if (ShowExpectedArgsPage == true)
            {
                ShowGeneralPage = false;
                ShowScriptPage = false;
                ShowExpectedUsersPage = false;
                ShowExpectedPathsPage = false;
                ShowSuspiciousImportsPage = false;
                ShowSuspiciousHandlesPage = false;

                ShowFileLocationsPage = false;

                ShowWhitelistPage = false;

                ShowTimelinePage = false;

                ShowTagPage = false;
            }
        }

        /// <summary>
        /// Outside-change handler for the expected arguments page: it selects that page and clears
        /// every other flag.
        /// </summary>
        private void ShowExpectedArgsPageCommand()
        {
            //This is activated when this viewmodel changes

            ShowExpectedArgsPage = true;
            ShowScriptPage = false;
            ShowGeneralPage = false;
            ShowExpectedUsersPage = false;
            ShowExpectedPathsPage = false;
            ShowSuspiciousImportsPage = false;
            ShowSuspiciousHandlesPage = false;
            ShowFileLocationsPage = false;
            ShowWhitelistPage = false;
            ShowTimelinePage = false;
            ShowTagPage = false;
        }

        /// <summary>
        /// Nested-change handler for the expected users page. It clears every other flag only when
        /// that page has just been selected.
        /// </summary>
        private void OnShowExpectedUsersPageChanged()
        {
            if (ShowExpectedUsersPage == true)
            {
                ShowGeneralPage = false;
                ShowScriptPage = false;
                ShowExpectedArgsPage = false;
                ShowExpectedPathsPage = false;
                ShowSuspiciousImportsPage = false;
                ShowSuspiciousHandlesPage = false;

                ShowFileLocationsPage = false;

                ShowWhitelistPage = false;

                ShowTimelinePage = false;

                ShowTagPage = false;
            }
        }

        /// <summary>
        /// Outside-change handler for the expected users page: it selects that page and clears
        /// every other flag.
        /// </summary>
        private void ShowExpectedUsersPageCommand()
        {
            //This is activated when this viewmodel changes

            ShowExpectedUsersPage = true;
            ShowGeneralPage = false;
            ShowScriptPage = false;
            ShowExpectedArgsPage = false;
            ShowExpectedPathsPage = false;
            ShowSuspiciousImportsPage = false;
            ShowSuspiciousHandlesPage = false;
            ShowFileLocationsPage = false;
            ShowWhitelistPage = false;
            ShowTimelinePage = false;
            ShowTagPage = false;
        }

        /// <summary>
        /// Nested-change handler for the expected paths page. It clears every other flag only when
        /// that page has just been selected.
        /// </summary>
        private void OnShowExpectedPathsPageChanged()
        {
            if (ShowExpectedPathsPage == true)
            {
                ShowGeneralPage = false;
                ShowScriptPage = false;
                ShowExpectedArgsPage = false;
                ShowExpectedUsersPage = false;
                ShowSuspiciousImportsPage = false;
                ShowSuspiciousHandlesPage = false;

                ShowFileLocationsPage = false;

                ShowWhitelistPage = false;

                ShowTimelinePage = false;

                ShowTagPage = false;
            }
        }

        /// <summary>
        /// Outside-change handler for the expected paths page: it selects that page and clears
        /// every other flag.
        /// </summary>
        private void ShowExpectedPathsPageCommand()
        {
            //This is activated when this viewmodel changes

            ShowExpectedPathsPage = true;
            ShowScriptPage = false;
            ShowGeneralPage = false;
            ShowExpectedArgsPage = false;
            ShowExpectedUsersPage = false;
            ShowSuspiciousImportsPage = false;
            ShowSuspiciousHandlesPage = false;
            ShowWhitelistPage = false;
            ShowFileLocationsPage = false;
            ShowTimelinePage = false;
            ShowTagPage = false;
        }

        /// <summary>
        /// Nested-change handler for the suspicious imports page. It clears every other flag only
        /// when that page has just been selected.
        /// </summary>
        private void OnShowSuspiciousImportsPageChanged()
        {
            if (ShowSuspiciousImportsPage == true)
            {
                ShowGeneralPage = false;
                ShowScriptPage = false;
                ShowExpectedArgsPage = false;
                ShowExpectedUsersPage = false;
                ShowExpectedPathsPage = false;

                ShowFileLocationsPage = false;

                ShowSuspiciousHandlesPage = false;
                ShowWhitelistPage = false;

                ShowTimelinePage = false;

                ShowTagPage = false;
            }
        }

        /// <summary>
        /// Outside-change handler for the suspicious imports page: it selects that page and clears
        /// every other flag.
        /// </summary>
        private void ShowSuspiciousImportsPageCommand()
        {
            //This is activated when this viewmodel changes

            ShowSuspiciousImportsPage = true;
            ShowScriptPage = false;
            ShowGeneralPage = false;
            ShowExpectedArgsPage = false;
            ShowExpectedUsersPage = false;
            ShowExpectedPathsPage = false;
            ShowFileLocationsPage = false;
            ShowSuspiciousHandlesPage = false;
            ShowWhitelistPage = false;
            ShowTimelinePage = false;
            ShowTagPage = false;
        }

        /// <summary>
        /// Nested-change handler for the suspicious handles page. It clears every other flag only
        /// when that page has just been selected.
        /// </summary>
        private void OnShowSuspiciousHandlesPageChanged()
        {
            if (ShowSuspiciousHandlesPage == true)
            {
                ShowGeneralPage = false;
                ShowScriptPage = false;
                ShowExpectedArgsPage = false;
                ShowExpectedUsersPage = false;
                ShowExpectedPathsPage = false;
                ShowSuspiciousImportsPage = false;

                ShowFileLocationsPage = false;

                ShowWhitelistPage = false;
                ShowTimelinePage = false;
                ShowTagPage = false;
            }
        }

        /// <summary>
        /// Outside-change handler for the suspicious handles page: it selects that page and clears
        /// every other flag.
        /// </summary>
        private void ShowSuspiciousHandlesPageCommand()
        {
            //This is activated when this viewmodel changes

            ShowSuspiciousHandlesPage = true;
            ShowScriptPage = false;
            ShowGeneralPage = false;
            ShowExpectedArgsPage = false;
            ShowExpectedUsersPage = false;
            ShowExpectedPathsPage = false;
            ShowSuspiciousImportsPage = false;
            ShowFileLocationsPage = false;
            ShowWhitelistPage = false;
            ShowTimelinePage = false;
            ShowTagPage = false;
        }
        #endregion
        #endregion
        #endregion

        #region Protected Methods

        /// <summary>
        /// For Configuration, OnConfigurationChanging runs before the field is replaced. The
        /// property name is then handed to the base class.
        /// </summary>
        protected override void OnPropertyChanging(string property)
        {
            switch (property)
            {
                case "Configuration":
                    OnConfigurationChanging();
                    break;
            }
            base.OnPropertyChanged(property);
        }

        /// <summary>
        /// Depth of nested OnPropertyChanged calls: 1 for a change made from outside, and higher
        /// for a change made by a handler that runs inside another change.
        /// </summary>
        private int propchangestack = 0;

        /// <summary>
        /// Runs the side effect for the named property before the base class raises the
        /// notification, so listeners see the property after the values that depend on it are
        /// already updated. Example: SetPage(ScriptPage) sets ShowScriptPage, which arrives here at
        /// depth 1, so ShowScriptPageChangedCommand clears the other flags. If ShowTagPage was
        /// true, its change arrives at depth 2, goes to OnShowTagPageChanged, and stops there
        /// because the flag is now false.
        /// </summary>
        protected override void OnPropertyChanged(string property)
        {
            propchangestack++;
            switch (property)
            {
                case "DefaultUnsafeAcquisitionLocation":
                    OnDefaultUnsafeAcquisitionLocationChanged();
                    break;
                case "Configuration":
                    OnConfigurationChanged();
                    break;
                case "ScriptConfiguration":
                    OnScriptConfigurationChanged();
                    break;
                case "ShowGeneralPage":
                    // Depth 1 means the change came from outside, so the full selection method
                    // runs; at greater depth only the lighter handler runs. The full method runs
                    // whatever the new value is, so setting a page flag false from outside selects
                    // that page again: ShowTagPage = false from a binding ends with ShowTagPage
                    // true.
                    if (propchangestack == 1)
                    {
                        ShowGeneralPageChangedCommand();
                    }
                    else
                    {
                        OnShowGeneralPageChanged();
                    }
                    break;

                case "ShowScriptPage":
                    if (propchangestack == 1)
                    {
                        ShowScriptPageChangedCommand();
                    }
                    else
                    {
                        OnShowScriptPageChanged();
                    }
                    break;

                case "ShowWhitelistPage":
                    if (propchangestack == 1)
                    {
                        ShowWhitelistPageChangedCommand();
                    }
                    else
                    {
                        OnShowWhitelistPageChanged();
                    }
                    break;

                case "ShowTimelinePage":
                    if (propchangestack == 1)
                    {
                        ShowTimelinePageChangedCommand();
                    }
                    else
                    {
                        OnShowTimelinePageChanged();
                    }
                    break;

                case "ShowTagPage":
                    if (propchangestack == 1)
                    {
                        ShowTagPageChangedCommand();
                    }
                    else
                    {
                        OnShowTagPageChanged();
                    }
                    break;

                case "ShowFileLocationsPage":
                    if (propchangestack == 1)
                    {
                        ShowFileLocationsPageChangedCommand();
                    }
                    else
                    {
                        OnShowFileLocationsPageChanged();
                    }
                    break;

                case "ShowExpectedArgsPage":
                    if (propchangestack == 1)
                    {
                        ShowExpectedArgsPageCommand();
                    }
                    else
                    {
                        OnShowExpectedArgsPageChanged();
                    }
                    break;

                case "ShowExpectedUsersPage":
                    if (propchangestack == 1)
                    {
                        ShowExpectedUsersPageCommand();
                    }
                    else
                    {
                        OnShowExpectedUsersPageChanged();
                    }
                    break;

                case "ShowExpectedPathsPage":
                    if (propchangestack == 1)
                    {
                        ShowExpectedPathsPageCommand();
                    }
                    else
                    {
                        OnShowExpectedPathsPageChanged();
                    }
                    break;

                case "ShowSuspiciousImportsPage":
                    if (propchangestack == 1)
                    {
                        ShowSuspiciousImportsPageCommand();
                    }
                    else
                    {
                        OnShowSuspiciousImportsPageChanged();
                    }
                    break;

                case "ShowSuspiciousHandlesPage":
                    if (propchangestack == 1)
                    {
                        ShowSuspiciousHandlesPageCommand();
                    }
                    else
                    {
                        OnShowSuspiciousHandlesPageChanged();
                    }
                    break;


            }
            // The counter is decremented only after the base notification, so a page flag set by a
            // listener of this notification is treated as a nested change.
            base.OnPropertyChanged(property);
            propchangestack--;
        }

        /// <summary>
        /// Selects one options page by setting its flag, which clears the other flags through
        /// OnPropertyChanged. FileLocations, FileLocationsPage and any unlisted value all open the
        /// file locations page. If the requested page is already shown, the setter sees no change
        /// and nothing else runs.
        /// </summary>
        public void SetPage(OptionsPage optionsPage)
        {
            switch (optionsPage)
            {
                case OptionsPage.FileLocationsPage:
                    ShowFileLocationsPage = true;
                    return;
                case OptionsPage.ScriptPage:
                    ShowScriptPage = true;
                    return;
                case OptionsPage.WhitelistPage:
                    ShowWhitelistPage = true;
                    return;
                case OptionsPage.TimelinePage:
                    ShowTimelinePage = true;
                    return;
                case OptionsPage.TagPage:
                    ShowTagPage = true;
                    return;
                case OptionsPage.GeneralPage:
                    ShowGeneralPage = true;
                    return;
                case OptionsPage.ExpectedArgsPage:
                    ShowExpectedArgsPage = true;
                    return;
                case OptionsPage.ExpectedPathsPage:
                    ShowExpectedPathsPage = true;
                    return;
                case OptionsPage.ExpectedUsersPage:
                    ShowExpectedUsersPage = true;
                    return;
                case OptionsPage.SuspiciousImportsPage:
                    ShowSuspiciousImportsPage = true;
                    return;
                case OptionsPage.SuspiciousHandlesPage:
                    ShowSuspiciousHandlesPage = true;
                    return;
                case OptionsPage.FileLocations:
                    ShowFileLocationsPage = true;
                    return;
                default:
                    ShowFileLocationsPage = true;
                    return;
            }
        }
        #endregion

    }
}
