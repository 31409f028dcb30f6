/*
 * Holds one suspicious-handle rule entry as two parallel sets of fields: committed values
 * (Description, HandleType, Process, Curr_Value, IsRegex) and Edit-prefixed copies that act as an
 * editing buffer. EditSuspiciousHandleCommand moves data between the two sets. Start copies
 * committed values into the buffer and sets IsEditing, Commit copies the buffer back, and Cancel
 * clears IsEditing without copying. When a cancelled row still holds the new-row values that
 * IsDefault checks, Cancel also removes it from its ParentModel's SuspiciousHandles list and
 * queues its Rule for deletion. Each bindable property raises change notifications only when its
 * value actually changes, and every command is created lazily and then cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using BelbeVia.Data;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BelbeVia.Core;

namespace BelbeVia.UI.ViewModel
{
    public class SuspiciousHandlesViewModel : UserViewModel, IDescriptionBasedViewModel, IRuleBasedViewModel
    {
        /// <summary>
        /// Fills the choice list before EditHandleType is set, because the index 0 lookup below
        /// needs a populated list; the thirteen entries are all lowercase.
        /// </summary>
        public SuspiciousHandlesViewModel()
        {
            PossibleHandleTypes = new List<string>();
            PossibleHandleTypes.Add("process");
            PossibleHandleTypes.Add("file");
            PossibleHandleTypes.Add("directory");
            PossibleHandleTypes.Add("key");
            PossibleHandleTypes.Add("port");
            PossibleHandleTypes.Add("event");
            PossibleHandleTypes.Add("section");
            PossibleHandleTypes.Add("mutant");
            PossibleHandleTypes.Add("semaphore");
            PossibleHandleTypes.Add("windowstation");
            PossibleHandleTypes.Add("waitableport");
            PossibleHandleTypes.Add("keyedevent");
            PossibleHandleTypes.Add("desktop");

            // Replaces the "Process" initializer of editHandleType with lowercase "process".
            // IsDefault compares with case-sensitive string equality, so only this form counts as
            // the default handle type.
            EditHandleType = PossibleHandleTypes[0];

            // Indicate we want to utilize the DisplayDialogRequested event
            this.SupportsDisplayDialogRequesting = true;
        }

        /// <summary>
        /// Returns true only when all five edit-buffer fields still hold new-row values: no
        /// process, no description, regex off, handle type exactly "process" and value exactly the
        /// placeholder text. It reads the Edit fields, not the committed ones, so Cancel judges
        /// what the user typed during the edit. For example, a row whose EditProcess was set to
        /// "svchost.exe" returns false even if every other field matches.
        /// </summary>
        public bool IsDefault()
        {
            if (string.IsNullOrEmpty(EditProcess) && 
                EditIsRegex == false && 
                string.IsNullOrEmpty(EditDescription) &&
                EditHandleType == "process" &&
                EditValue == "<New Suspicious Handle Rule>")
                return true;

            return false;
        }

        #region Commands
        
        /// <summary>
        /// Created on first read and cached, so every binding to AddRuleCommand gets the same
        /// instance.
        /// </summary>
        public ModifySuspiciousHandlesCommand AddRuleCommand
        {
            get
            {
                if (this.addRuleCommand == null)
                    this.addRuleCommand = new ModifySuspiciousHandlesCommand(this);

                return this.addRuleCommand;
            }
        }

        /// <summary>
        /// Same command type as AddRuleCommand; this instance differs only in having Delete set to
        /// true, and it is also cached after the first read.
        /// </summary>
        public ModifySuspiciousHandlesCommand DeleteRuleCommand
        {
            get
            {
                if (this.deleteRuleCommand == null)
                {
                    this.deleteRuleCommand = new ModifySuspiciousHandlesCommand(this);
                    this.deleteRuleCommand.Delete = true;
                }

                return this.deleteRuleCommand;
            }
        }

        /// <summary>
        /// Start, Commit and Cancel share EditSuspiciousHandleCommand and differ only in
        /// EditHandleMode; each is created once, pointed at this view model and reused on later
        /// reads.
        /// </summary>
        public EditSuspiciousHandleCommand StartEditCommand
        {
            get
            {
                if (this.startEditCommand == null)
                    this.startEditCommand = new EditSuspiciousHandleCommand()
                        {
                            ViewModel = this,
                            EditHandleMode = EditMode.Start

                        };

                return this.startEditCommand;
            }
        }

        /// <summary>
        /// Commit instance: when executed, it copies the edit buffer back into the committed
        /// properties and leaves edit mode.
        /// </summary>
        public EditSuspiciousHandleCommand CommitEditCommand
        {
            get
            {
                if (this.commitEditCommand == null)
                    this.commitEditCommand = new EditSuspiciousHandleCommand()
                    {
                        ViewModel = this,
                        EditHandleMode = EditMode.Commit
                    };

                return this.commitEditCommand;
            }
        }

        /// <summary>
        /// Cancel instance: it leaves edit mode without copying the buffer and may remove this row
        /// from its parent.
        /// </summary>
        public EditSuspiciousHandleCommand CancelEditCommand
        {
            get
            {
                if (this.cancelEditCommand == null)
                    this.cancelEditCommand = new EditSuspiciousHandleCommand()
                    {
                        ViewModel = this,
                        EditHandleMode = EditMode.Cancel
                    };

                return this.cancelEditCommand;
            }
        }
        
        #endregion

        #region Bindable Properties
        
        /// <summary>
        /// Rule behind this row; when Cancel discards an untouched new row, a non-null Rule is
        /// added to ParentModel.DeletedRules. Like every setter here, it raises OnPropertyChanging
        /// before the store and OnPropertyChanged after it, and raises nothing when the new value
        /// equals the current one.
        /// </summary>
        public MriRule Rule
        {
            get
            {
                return this.rule;
            }
            set
            {
                if (value != this.rule)
                {
                    OnPropertyChanging("Rule");

                    this.rule = value;

                    OnPropertyChanged("Rule");
                }
            }
        }

        /// <summary>
        /// Cancel sets this to true on the first remaining sibling after it removes an untouched
        /// new row.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                if (value != this.isSelected)
                {
                    OnPropertyChanging("IsSelected");

                    this.isSelected = value;

                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Owner whose SuspiciousHandles list contains this row. While this, or that list, is null,
        /// Cancel cannot remove the row and only clears IsEditing.
        /// </summary>
        public RedlineConfigViewModel ParentModel
        {
            get
            {
                return this.parentModel;
            }
            set
            {
                if (value != this.parentModel)
                {
                    OnPropertyChanging("ParentModel");

                    this.parentModel = value;

                    OnPropertyChanged("ParentModel");
                }
            }
        }

        public bool IsRegex
        {
            set
            {
                if(value != isRegex)
                {
                    OnPropertyChanging("IsRegex");
                    isRegex = value;
                    OnPropertyChanged("IsRegex");
                }
            }
            get { return isRegex; }
        }

        /// <summary>
        /// The constructor fills this list. Replacing the whole list raises notifications, but
        /// adding or removing entries does not, since List&lt;string&gt; reports no changes of its
        /// own.
        /// </summary>
        public List<string> PossibleHandleTypes
        {
            get { return possibleHandleTypes; }
            set
            {
                if(value != possibleHandleTypes)
                {
                    OnPropertyChanging("PossibleHandleTypes");
                    possibleHandleTypes = value;
                    OnPropertyChanged("PossibleHandleTypes");
                }
            }
        }

        public string Description
        {
            set
            {
                if(description != value)
                {
                    OnPropertyChanging("Description");
                    description = value;
                    OnPropertyChanged("Description");
                }
            }
            get
            {
                return description;
            }
        }

        /// <summary>
        /// Committed rule value; Start copies it into EditValue and Commit copies EditValue back
        /// into it.
        /// </summary>
        public string Curr_Value
        {
            set
            {
                if(curr_Value != value)
                {
                    OnPropertyChanging("Curr_Value");
                    curr_Value = value;
                    OnPropertyChanged("Curr_Value");
                }
            }
            get
            {
                return curr_Value;
            }
        }
        
        /// <summary>
        /// Committed handle type; it starts as "Process" from its field initializer and changes
        /// only when set directly or when Commit copies EditHandleType into it.
        /// </summary>
        public string HandleType
        {
            get { return handleType; }
            set
            {
                if(value != handleType)
                {
                    OnPropertyChanging("HandleType");
                    handleType = value;
                    OnPropertyChanged("HandleType");
                }
            }
        }

        // Gets or sets the Process name.
        public string Process
        {
            get { return process; }
            set
            {
                if(value != process)
                {
                    OnPropertyChanging("Process");
                    process = value;
                    OnPropertyChanged("Process");
                }
            }
        }
        
        // Gets or sets the IsEditing flag
        public bool IsEditing
        {
            // Set to true by Start and to false by both Commit and Cancel. A second Start while
            // already editing reloads the buffer from the committed values.
            get { return isEditing; }
            set
            {
                if(value != isEditing)
                {
                    OnPropertyChanging("IsEditing");
                    isEditing = value;
                    OnPropertyChanged("IsEditing");
                }
            }
        }

        // Gets or sets the temporarily Process name (used when editing signature).
        public string EditProcess
        {
            get { return editProcess; }
            set
            {
                if(value != editProcess)
                {
                    OnPropertyChanging("EditProcess");
                    editProcess = value;
                    OnPropertyChanged("EditProcess");
                }
            }
        }

        // Gets or sets the temporarily HandleType (used when editing signature).
        public string EditHandleType
        {
            get { return editHandleType; }
            set
            {
                if(value != editHandleType)
                {
                    OnPropertyChanging("EditHandleType");
                    editHandleType = value;
                    OnPropertyChanged("EditHandleType");
                }
            }
        }

        // Gets or sets the temporarily Description (used when editing signature).
        public string EditDescription
        {
            get { return editDescription; }
            set
            {
                if(value != editDescription)
                {
                    OnPropertyChanging("EditDescription");
                    editDescription = value;
                    OnPropertyChanged("EditDescription");
                }
            }
        }

        // Gets or sets the temporarily Value (used when editing signature).
        public string EditValue
        {
            // IsDefault treats the exact text "<New Suspicious Handle Rule>" in this field as the
            // mark of an untouched new row.
            get { return editValue; }
            set
            {
                if(value != editValue)
                {
                    OnPropertyChanging("EditValue");
                    editValue = value;
                    OnPropertyChanged("EditValue");
                }
            }
        }

        // Gets or sets the temporarily IsRegex (used when editing signature).
        public bool EditIsRegex
        {
            get { return editIsRegex; }
            set
            {
                if(value != editIsRegex)
                {
                    OnPropertyChanging("EditIsRegex");
                    editIsRegex = value;
                    OnPropertyChanged("EditIsRegex");
                }
            }
        }

        #endregion

        #region Class

        /// <summary>
        /// Passes the owning view model to ModifyRuleCommandBase; AddRuleCommand and
        /// DeleteRuleCommand both use this type and are told apart by the Delete flag.
        /// </summary>
        public class ModifySuspiciousHandlesCommand : ModifyRuleCommandBase
        {
            public ModifySuspiciousHandlesCommand(UserViewModel model)
                : base(model)
            {
            }

            protected override void ModifyRule(Object new_value)
            {
            }
        }

        /// <summary>
        /// One ICommand class serves three roles: the EditHandleMode chosen at creation decides
        /// what Execute does, and ViewModel must be set or Execute does nothing.
        /// </summary>
        public class EditSuspiciousHandleCommand : System.Windows.Input.ICommand
        {
            public EditMode EditHandleMode { get; set; }
            public SuspiciousHandlesViewModel ViewModel { get; set; }

            #region ICommand Members

            public event EventHandler CanExecuteChanged;

            /// <summary>
            /// Raises CanExecuteChanged only when a handler is attached, since invoking a null
            /// delegate would throw.
            /// </summary>
            protected virtual void OnCanExecuteChanged()
            {
                if (this.CanExecuteChanged == null)
                    return;

                this.CanExecuteChanged(this, EventArgs.Empty);
            }

            /// <summary>
            /// Returns true for any parameter, so controls bound to these commands stay enabled.
            /// </summary>
            public bool CanExecute(object parameter)
            {
                return true;
            }

            /// <summary>
            /// Dispatches on EditHandleMode; a mode other than Start, Commit or Cancel leaves the
            /// view model unchanged.
            /// </summary>
            public void Execute(object parameter)
            {
                if (this.ViewModel == null)
                    return;

                // Start loads the buffer from the committed values so the user edits a copy, then
                // marks the row as editing.
                if (EditHandleMode == EditMode.Start)
                {
                    this.ViewModel.EditDescription = this.ViewModel.Description;
                    this.ViewModel.EditHandleType = this.ViewModel.HandleType;
                    this.ViewModel.EditProcess = this.ViewModel.Process;
                    this.ViewModel.EditValue = this.ViewModel.Curr_Value;
                    this.ViewModel.EditIsRegex = this.ViewModel.IsRegex;
                    this.ViewModel.IsEditing = true;
                }
                else if (EditHandleMode == EditMode.Commit)
                {
                    // Commit copies the buffer back field by field; each setter raises
                    // notifications only for the fields whose value changed.
                    this.ViewModel.Description = this.ViewModel.EditDescription;
                    this.ViewModel.HandleType = this.ViewModel.EditHandleType;
                    this.ViewModel.Process = this.ViewModel.EditProcess;
                    this.ViewModel.Curr_Value = this.ViewModel.EditValue;
                    this.ViewModel.IsRegex = this.ViewModel.EditIsRegex;
                    
                    this.ViewModel.IsEditing = false;
                }
                else if (EditHandleMode == EditMode.Cancel)
                {
                    // Cancel leaves both the buffer and the committed values as they are. The row
                    // is discarded only when IsDefault holds and a parent list exists, as with a
                    // new row that was opened and cancelled with no field changed; a row with any
                    // edited field only leaves edit mode.
                    if(this.ViewModel.IsDefault() && this.ViewModel.ParentModel != null &&
                        this.ViewModel.ParentModel.SuspiciousHandles != null)
                    {
                        // Add rule to the pending rules to be deleted from the database.
                        if (this.ViewModel.Rule != null)
                            this.ViewModel.ParentModel.DeletedRules.Add(this.ViewModel.Rule);

                        // Remove view model as it was a new rule cancelled before save.
                        this.ViewModel.ParentModel.SuspiciousHandles.Remove(this.ViewModel);

                        // Select first item if applicable.
                        if (this.ViewModel.ParentModel.SuspiciousHandles.Count > 0)
                            this.ViewModel.ParentModel.SuspiciousHandles[0].IsSelected = true;
                    }

                    // Runs on every Cancel, whether or not the row was removed from the parent
                    // list.
                    this.ViewModel.IsEditing = false;
                }
                    
                return;
            }

            #endregion
        }

        #endregion

        #region PropertyChanged Virtual

        /// <summary>
        /// Every property name, including the five edit-buffer names grouped in the switch, reaches
        /// the base implementation unchanged.
        /// </summary>
        protected override void OnPropertyChanged(string property)
        {
            switch (property)
            {
                case "EditProcess":
                case "EditHandleType":
                case "EditDescription":
                case "EditValue":
                case "EditIsRegex":
                    break;
            }

            base.OnPropertyChanged(property);
        }
        
        #endregion

        #region Private Members
        
        private ModifySuspiciousHandlesCommand addRuleCommand;
        private ModifySuspiciousHandlesCommand deleteRuleCommand;
        private EditSuspiciousHandleCommand startEditCommand;
        private EditSuspiciousHandleCommand commitEditCommand;
        private EditSuspiciousHandleCommand cancelEditCommand;
        private MriRule rule;
        bool isSelected;
        RedlineConfigViewModel parentModel;
        private bool isRegex;
        List<String> possibleHandleTypes;
        string description;
        string curr_Value;
        /// <summary>
        /// Its initial "Process" differs in case from the "process" entry in PossibleHandleTypes;
        /// Start copies it as-is into EditHandleType.
        /// </summary>
        private string handleType = "Process";
        private string process;
        private bool isEditing;
        private string editProcess;
        /// <summary>
        /// The constructor replaces this with "process", so this initial value is only seen by the
        /// comparison inside that first set.
        /// </summary>
        private string editHandleType = "Process";
        private string editDescription;
        private string editValue;
        private bool editIsRegex;

        #endregion
    }
}
