using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace BelbeVia.UI.ViewModel
{
    #region Expected Rules

    /// <summary>
    /// Lets us display a list of expected arguments.
    /// </summary>
    public class ExpectedArgumentsViewModel : UserViewModel, IProcessBasedViewModel
    {
        #region Constructors

        /// <summary>
        /// These fields are created lazily by the command properties below. Each view model keeps
        /// one add command and one delete command.
        /// </summary>
        ModifyExpectedArgumentsCommand addRuleCommand;
        ModifyExpectedArgumentsCommand deleteRuleCommand;
        ObservableCollection<ProcessBasedValueRuleViewModel> arguments = new ObservableCollection<ProcessBasedValueRuleViewModel>();
        string processName;
        RedlineConfigViewModel parentModel;
        bool isSelected;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ExpectedArgumentsViewModel"/> class.
        /// </summary>
        public ExpectedArgumentsViewModel()
        {
            // Needed so the commands can raise the duplicate warning through RequestMessageDialog.
            SupportsDisplayDialogRequesting = true;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the add rule command.
        /// </summary>
        /// <value>The add rule command.</value>
        public ModifyExpectedArgumentsCommand AddRuleCommand
        {
            get
            {
                if (addRuleCommand == null)
                {
                    // Created once and reused, so bindings always see the same command instance.
                    addRuleCommand = new ModifyExpectedArgumentsCommand(this);
                }

                return addRuleCommand;
            }
        }

        /// <summary>
        /// Gets the delete rule command.
        /// </summary>
        /// <value>The delete rule command.</value>
        public ModifyExpectedArgumentsCommand DeleteRuleCommand
        {
            get
            {
                if (deleteRuleCommand == null)
                {
                    deleteRuleCommand = new ModifyExpectedArgumentsCommand(this);
                    // Delete is set once here and is what makes this instance remove rows instead
                    // of adding them.
                    deleteRuleCommand.Delete = true;
                }

                return deleteRuleCommand;
            }
        }

        /// <summary>
        /// Gets or sets the argument names.
        /// </summary>
        /// <value>The arguments.</value>
        public ObservableCollection<ProcessBasedValueRuleViewModel> Arguments
        {
            get { return arguments; }
            set
            {
                if (value != arguments)
                {
                    this.OnPropertyChanging("Arguments");
                    arguments = value;
                    this.OnPropertyChanged("Arguments");
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of process the rule is applicable to.
        /// </summary>
        public string ProcessName
        {
            get {
                return processName;
            }
            set
            {
                if (value != processName)
                {
                    this.OnPropertyChanging("ProcessName");
                    processName = value;
                    this.OnPropertyChanged("ProcessName");
                }
            }
        }

        /// <summary>
        /// Gets or sets the parent model.
        /// </summary>
        public RedlineConfigViewModel ParentModel
        {
            get { return parentModel; }
            set
            {
                if (value != parentModel)
                {
                    this.OnPropertyChanging("ParentModel");
                    parentModel = value;
                    this.OnPropertyChanged("ParentModel");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is selected; otherwise, <c>false</c>.
        /// </value>
        public bool IsSelected
        {
            get 
            { 
                return isSelected; 
            }
            set
            {
                if(value != isSelected)
                {
                    this.OnPropertyChanging("IsSelected");
                    isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Lets us add and remove rules
        /// </summary>
        public class ModifyExpectedArgumentsCommand : ModifyRuleCommandBase
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ModifyExpectedArgumentsCommand"/> class.
            /// </summary>
            /// <param name="model">The model.</param>
            public ModifyExpectedArgumentsCommand(UserViewModel model)
                : base(model)
            {
            }

            /// <summary>
            /// Modifies the rule.  This is called after the ModifyRuleCommand
            /// finishes up
            /// </summary>
            /// <param name="new_value">The new_value.</param>
            protected override void ModifyRule(object new_value)
            {
                // ViewModel is the model passed to the constructor; a command attached to any
                // other type does nothing.
                ExpectedArgumentsViewModel vm = ViewModel as ExpectedArgumentsViewModel;

                // A null value reaches here only if AllowNullValues was set, and it is ignored.
                if (vm == null || vm.Arguments == null || new_value == null) return;

                if (Delete)
                {
                    // For a delete the parameter is the row itself, not its text, so removal works
                    // by reference.
                    ProcessBasedValueRuleViewModel deletion_value = new_value as ProcessBasedValueRuleViewModel;
                    if (deletion_value == null) throw new ApplicationException("non-empty value was expected");
                    // Only rows that came from an existing rule are recorded, so the parent
                    // configuration can drop them later. Rows added in this session have no Rule
                    // and are removed quietly.
                    if (deletion_value.Rule != null && vm.ParentModel != null && vm.ParentModel.DeletedRules != null)
                    {
                        vm.ParentModel.DeletedRules.Add(deletion_value.Rule);
                    }
                    vm.Arguments.Remove(deletion_value);

                    return;
                }

                // For an add the parameter is the text typed by the user.
                string tempstring  = new_value as string;

                if (string.IsNullOrEmpty(tempstring))
                {
                    throw new ApplicationException("non-empty \"proc_name\" was expected");
                }

                ProcessBasedValueRuleViewModel rule = new ProcessBasedValueRuleViewModel();
                // The new row takes the process of the list it is added to.
                rule.ProcessName = vm.ProcessName;
                rule.Value = tempstring;

                //If the argument we're adding already exists, then don't bother adding it
                var existsarg = vm.Arguments.FirstOrDefault(a => a.Value == tempstring);

                // Matching is exact and case-sensitive: "-a" and "-A" are two different arguments.
                if (existsarg != null)
                {
                    // The warning is shown and the list stays unchanged.
                    vm.RequestMessageDialog("Argument already exists", "Unable to Add Expected Argument", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, MessageBoxOptions.None);
                    return;
                }
                
                vm.Arguments.Add(rule);
                // Selecting the new row lets the grid highlight what was just added.
                rule.IsSelected = true;
            }
        }        

        #endregion
    }
    #endregion

    /// <summary>
    /// Lets us display a list of expected users.  
    /// </summary>
    public class ExpectedUsersViewModel : UserViewModel, IProcessBasedViewModel
    {
        #region Constructors

        ModifyExpectedUsersCommand addRuleCommand;
        ModifyExpectedUsersCommand deleteRuleCommand;
        ObservableCollection<ProcessBasedValueRuleViewModel> users = new ObservableCollection<ProcessBasedValueRuleViewModel>();
        string processName;
        RedlineConfigViewModel parentModel;
        bool isSelected;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ExpectedUsersViewModel"/> class.
        /// </summary>
        public ExpectedUsersViewModel()
        {
            SupportsDisplayDialogRequesting = true;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the add rule command.
        /// </summary>
        /// <value>The add rule command.</value>
        public ModifyExpectedUsersCommand AddRuleCommand
        {
            get
            {
                if (addRuleCommand == null)
                {
                    // Same lazy, single-instance pattern as the other rule lists.
                    addRuleCommand = new ModifyExpectedUsersCommand(this);
                }

                return addRuleCommand;
            }
        }

        /// <summary>
        /// Gets the delete rule command.
        /// </summary>
        /// <value>The delete rule command.</value>
        public ModifyExpectedUsersCommand DeleteRuleCommand
        {
            get
            {
                if (deleteRuleCommand == null)
                {
                    deleteRuleCommand = new ModifyExpectedUsersCommand(this);
                    // This flag turns the same command type into the remove action.
                    deleteRuleCommand.Delete = true;
                }

                return deleteRuleCommand;
            }
        }

        /// <summary>
        /// Gets or sets the Users.
        /// </summary>
        /// <value>The Users.</value>
        public ObservableCollection<ProcessBasedValueRuleViewModel> Users
        {
            get { return users; }
            set
            {
                if (value != users)
                {
                    this.OnPropertyChanging("Users");
                    users = value;
                    this.OnPropertyChanged("Users");
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of process the rule is applicable to.
        /// </summary>
        public string ProcessName
        {
            get {
                return processName;
            }
            set
            {
                if (value != processName)
                {
                    this.OnPropertyChanging("ProcessName");
                    processName = value;
                    this.OnPropertyChanged("ProcessName");
                }
            }
        }

        /// <summary>
        /// Gets or sets the parent model.
        /// </summary>
        public RedlineConfigViewModel ParentModel
        {
            get { return parentModel; }
            set
            {
                if (value != parentModel)
                {
                    this.OnPropertyChanging("ParentModel");
                    parentModel = value;
                    this.OnPropertyChanged("ParentModel");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is selected; otherwise, <c>false</c>.
        /// </value>
        public bool IsSelected
        {
            get 
            { 
                return isSelected; 
            }
            set
            {
                if(value != isSelected)
                {
                    this.OnPropertyChanging("IsSelected");
                    isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Lets us add and remove rules
        /// </summary>
        public class ModifyExpectedUsersCommand : ModifyRuleCommandBase
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ModifyExpectedUsersCommand"/> class.
            /// </summary>
            /// <param name="model">The model.</param>
            public ModifyExpectedUsersCommand(UserViewModel model)
                : base(model)
            {
            }

            /// <summary>
            /// Modifies the rule.  This is called after the ModifyRuleCommand
            /// finishes up
            /// </summary>
            /// <param name="new_value">The new_value.</param>
            protected override void ModifyRule(object new_value)
            {
                // Same flow as the expected arguments command, applied to the Users list.
                ExpectedUsersViewModel vm = ViewModel as ExpectedUsersViewModel;

                // Null values are ignored here even when they are allowed through.
                if (vm == null || vm.Users == null || new_value == null) return;

                if (Delete)
                {
                    ProcessBasedValueRuleViewModel deletion_value = new_value as ProcessBasedValueRuleViewModel;
                    if (deletion_value == null) throw new ApplicationException("non-empty value was expected");
                    // Only rows backed by a stored rule are passed to the parent's DeletedRules.
                    if (deletion_value.Rule != null && vm.ParentModel != null && vm.ParentModel.DeletedRules != null)
                    {
                        vm.ParentModel.DeletedRules.Add(deletion_value.Rule);
                    }
                    // Removal is by reference to the row object that was passed in.
                    vm.Users.Remove(deletion_value);

                    return;
                }

                string tempstring = new_value as string;

                if (string.IsNullOrEmpty(tempstring))
                {
                    throw new ApplicationException("non-empty \"proc_name\" was expected");
                }

                ProcessBasedValueRuleViewModel rule = new ProcessBasedValueRuleViewModel();
                // The new user entry is scoped to this list's process.
                rule.ProcessName = vm.ProcessName;
                rule.Value = tempstring;

                //If the item we're adding already exists, then don't add it
                var exists = vm.Users.FirstOrDefault(a => a.Value == tempstring);

                // Exact, case-sensitive match on Value decides whether the user is a duplicate.
                if (exists != null)
                {
                    vm.RequestMessageDialog("User already exists", "Unable to Add Expected User", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, MessageBoxOptions.None);
                }
                else
                {
                    vm.Users.Add(rule);
                }

                rule.IsSelected = true;
            }
        }        

        #endregion
    }

    /// <summary>
    /// Lets us display a list of expected paths.  
    /// </summary>
    public class ExpectedPathsViewModel : UserViewModel, IProcessBasedViewModel
    {
        #region Constructors

        ModifyExpectedPathsCommand addRuleCommand;
        ModifyExpectedPathsCommand deleteRuleCommand;
        ObservableCollection<ProcessBasedValueRuleViewModel> paths = new ObservableCollection<ProcessBasedValueRuleViewModel>();
        string processName;
        RedlineConfigViewModel parentModel;
        bool isSelected;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ExpectedPathsViewModel"/> class.
        /// </summary>
        public ExpectedPathsViewModel()
        {
            SupportsDisplayDialogRequesting = true;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the add rule command.
        /// </summary>
        /// <value>The add rule command.</value>
        public ModifyExpectedPathsCommand AddRuleCommand
        {
            get
            {
                if (addRuleCommand == null)
                {
                    // Same lazy, single-instance pattern as the other rule lists.
                    addRuleCommand = new ModifyExpectedPathsCommand(this);
                }
                return addRuleCommand;
            }
        }

        /// <summary>
        /// Gets the delete rule command.
        /// </summary>
        /// <value>The delete rule command.</value>
        public ModifyExpectedPathsCommand DeleteRuleCommand
        {
            get
            {
                if (deleteRuleCommand == null)
                {
                    deleteRuleCommand = new ModifyExpectedPathsCommand(this);
                    // This flag turns the same command type into the remove action.
                    deleteRuleCommand.Delete = true;
                }
                return deleteRuleCommand;
            }
        }

        /// <summary>
        /// Gets or sets the paths.
        /// </summary>
        /// <value>The paths.</value>
        public ObservableCollection<ProcessBasedValueRuleViewModel> Paths
        {
            get { return paths; }
            set
            {
                if (value != paths)
                {
                    this.OnPropertyChanging("Paths");
                    paths = value;
                    this.OnPropertyChanged("Paths");
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of process the rule is applicable to.
        /// </summary>
        public string ProcessName
        {
            get
            {
                return processName;
            }
            set
            {
                if (value != processName)
                {
                    this.OnPropertyChanging("ProcessName");
                    processName = value;
                    this.OnPropertyChanged("ProcessName");
                }
            }
        }

        /// <summary>
        /// Gets or sets the parent model.
        /// </summary>
        public RedlineConfigViewModel ParentModel
        {
            get { return parentModel; }
            set
            {
                if (value != parentModel)
                {
                    this.OnPropertyChanging("ParentModel");
                    parentModel = value;
                    this.OnPropertyChanged("ParentModel");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is selected; otherwise, <c>false</c>.
        /// </value>
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                if (value != isSelected)
                {
                    this.OnPropertyChanging("IsSelected");
                    isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds or removes paths to / from Redline's list of known good paths
        /// </summary>
        public class ModifyExpectedPathsCommand : ModifyRuleCommandBase
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ModifyExpectedPathsCommand"/> class.
            /// </summary>
            /// <param name="model">The model.</param>
            public ModifyExpectedPathsCommand(UserViewModel model)
                : base(model)
            {
            }

            /// <summary>
            /// Modifies the rule.  This is called after the ModifyRuleCommand
            /// finishes up
            /// </summary>
            /// <param name="new_value">The new_value.</param>
            protected override void ModifyRule(object new_value)
            {
                // Same flow as the other expected-value commands, applied to the Paths list.
                ExpectedPathsViewModel vm = ViewModel as ExpectedPathsViewModel;

                if (vm == null || vm.Paths == null || new_value == null) return;

                if (Delete)
                {
                    ProcessBasedValueRuleViewModel deletion_value = new_value as ProcessBasedValueRuleViewModel;
                    if (deletion_value == null) throw new ApplicationException("non-empty value was expected");
                    // Rows that already existed are recorded in DeletedRules; new rows are simply
                    // dropped.
                    if (deletion_value.Rule != null && vm.ParentModel != null && vm.ParentModel.DeletedRules != null)
                    {
                        vm.ParentModel.DeletedRules.Add(deletion_value.Rule);
                    }
                    vm.Paths.Remove(deletion_value);

                    return;
                }

                string tempstring = new_value as string;

                if (string.IsNullOrEmpty(tempstring))
                {
                    throw new ApplicationException("non-empty \"proc_name\" was expected");
                }

                ProcessBasedValueRuleViewModel rule = new ProcessBasedValueRuleViewModel();
                // The new path entry is scoped to this list's process.
                rule.ProcessName = vm.ProcessName;
                rule.Value = tempstring;

                //If the item we're adding already exists, then don't add it
                var exists = vm.Paths.FirstOrDefault(a => a.Value == tempstring);

                // Paths are compared as plain strings, so paths differing only in case or
                // separators count as distinct.
                if (exists != null)
                {
                    vm.RequestMessageDialog("Path already exists", "Unable to Add Expected Path", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, MessageBoxOptions.None);
                }
                else
                {
                    vm.Paths.Add(rule);
                }

                rule.IsSelected = true;
            }
        }
        #endregion
    }

    /// <summary>
    /// Lets us display a list of suspicious imports.
    /// </summary>
    public class SuspiciousImportsViewModel : UserViewModel, IDescriptionBasedViewModel, IRuleBasedViewModel
    {
        #region Constructors

        ModifySuspiciousImportsCommand addRuleCommand;
        ModifySuspiciousImportsCommand deleteRuleCommand;
        /// <summary>
        /// Imports are plain strings with no rule per entry, so deleting one records nothing in
        /// DeletedRules.
        /// </summary>
        ObservableCollection<string> imports = new ObservableCollection<string>();
        string description;
        MriRule rule;
        bool isSelected;
        RedlineConfigViewModel parentModel;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="SuspiciousImportsViewModel"/> class.
        /// </summary>
        public SuspiciousImportsViewModel()
        {
            // Needed so the duplicate-import warning can be raised.
            SupportsDisplayDialogRequesting = true;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the add rule command.
        /// </summary>
        /// <value>The add rule command.</value>
        public ModifySuspiciousImportsCommand AddRuleCommand
        {
            get
            {
                if (addRuleCommand == null)
                {
                    addRuleCommand = new ModifySuspiciousImportsCommand(this);
                }

                return addRuleCommand;
            }
        }

        /// <summary>
        /// Gets the delete rule command.
        /// </summary>
        /// <value>The delete rule command.</value>
        public ModifySuspiciousImportsCommand DeleteRuleCommand
        {
            get
            {
                if (deleteRuleCommand == null)
                {
                    deleteRuleCommand = new ModifySuspiciousImportsCommand(this);
                    // This flag turns the same command type into the remove action.
                    deleteRuleCommand.Delete = true;
                }

                return deleteRuleCommand;
            }
        }

        /// <summary>
        /// Gets or sets the imports.
        /// </summary>
        /// <value>The imports.</value>
        public ObservableCollection<string> Imports
        {
            get { return imports; }
            set
            {
                if (value != imports)
                {
                    this.OnPropertyChanging("Imports");
                    imports = value;
                    this.OnPropertyChanged("Imports");
                }
            }
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get { return description; }
            set
            {
                if (value != description)
                {
                    this.OnPropertyChanging("Description");
                    description = value;
                    this.OnPropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// Gets or sets the rule.
        /// </summary>
        /// <value>The rule.</value>
        public MriRule Rule
        {
            get { return rule; }
            set
            {
                if (value != rule)
                {
                    this.OnPropertyChanging("Rule");
                    rule = value;
                    this.OnPropertyChanged("Rule");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is selected; otherwise, <c>false</c>.
        /// </value>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if(value != isSelected)
                {
                    this.OnPropertyChanging("IsSelected");
                    isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Gets or sets the parent model.
        /// </summary>
        public RedlineConfigViewModel ParentModel
        {
            get { return parentModel; }
            set
            {
                if (value != parentModel)
                {
                    this.OnPropertyChanging("ParentModel");
                    parentModel = value;
                    this.OnPropertyChanged("ParentModel");
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Modifies suspicious import.
        /// </summary>
        public class ModifySuspiciousImportsCommand : ModifyRuleCommandBase
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ModifySuspiciousImportsCommand"/> class.
            /// </summary>
            /// <param name="model">The model.</param>
            public ModifySuspiciousImportsCommand(UserViewModel model)
                : base(model)
            {
            }

            /// <summary>
            /// Modifies the rule.  This is called after the ModifyRuleCommand
            /// finishes up
            /// </summary>
            /// <param name="new_value">The new_value.</param>
            protected override void ModifyRule(object new_value)
            {
                // Both adding and deleting take the import name as a string, unlike the
                // process-based lists, which delete by row.
                string tempstring = new_value as string;

                // The exception is caught in ExecuteCommandCompleted, so an empty name leaves the
                // list unchanged.
                if (string.IsNullOrEmpty(tempstring))
                {
                    throw new ApplicationException("non-empty \"group_name\" was expected");
                }

                SuspiciousImportsViewModel vm = ViewModel as SuspiciousImportsViewModel;

                if (vm == null || new_value == null) return;

                if (Delete)
                {
                    if (!string.IsNullOrEmpty(tempstring))
                    {
                        // Removes the first equal string; a name that is not in the list leaves it
                        // unchanged.
                        vm.Imports.Remove(tempstring);
                    }
                }
                else
                {
                    // Case-sensitive match, the same as the other lists.
                    if (vm.Imports.Contains(tempstring))
                    {
                        vm.RequestMessageDialog("This import already exists", "Unable to Add Suspicious Import", 
                            MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, MessageBoxOptions.None);
                        return;
                    }
                    vm.Imports.Add(tempstring);
                }
            }
        }

        #endregion
    }
}
