/*
 * Backs one editable tag entry. Name holds the committed text and EditName the text being edited.
 * Index is the entry's position in the manager's tag list. Three lazily created
 * EditTagOptionCommand instances, in Start, Commit and Cancel mode, drive an edit. Start copies
 * Name into EditName, Commit copies it back and saves the tag list, and Cancel drops it.
 * EditingStarted and EditingFinished tell listeners when an edit opens and closes.
 */
using System;
using System.Windows.Input;
using BelbeVia.Core;

namespace BelbeVia.UI.ViewModel
{
    public class TagOptionViewModel : UserViewModel
    {
        private string name;
        private string editName;
        /// <summary>
        /// Position in Manager.TagManager.Tags that UpdateTag overwrites; it must point at this
        /// option's own entry.
        /// </summary>
        private int index;
        private bool isEditing;

        public event EventHandler EditingStarted;
        protected virtual void OnEditingStarted()
        {
            if (EditingStarted != null)
            {
                EditingStarted(this, EventArgs.Empty);
            }
        }

        public event EventHandler EditingFinished;
        protected virtual void OnEditingFinished()
        {
            if (EditingFinished != null)
            {
                EditingFinished(this, EventArgs.Empty);
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (value != name)
                {
                    OnPropertyChanging("Name");
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public string EditName
        {
            get
            {
                return editName;
            }
            set
            {
                if (value != editName)
                {
                    OnPropertyChanging("EditName");
                    editName = value;
                    OnPropertyChanged("EditName");
                }
            }
        }

        public int Index
        {
            get
            {
                return index;
            }
            set
            {
                if (value != index)
                {
                    OnPropertyChanging("Index");
                    index = value;
                    OnPropertyChanged("Index");
                }
            }
        }

        public bool IsEditing
        {
            get
            {
                return isEditing;
            }
            set
            {
                if (value != isEditing)
                {
                    OnPropertyChanging("IsEditing");
                    isEditing = value;
                    OnPropertyChanged("IsEditing");
                }
            }
        }

        /// <summary>
        /// Writes the committed Name into the shared tag list at Index and persists the whole list;
        /// only a Commit calls it.
        /// </summary>
        private void UpdateTag()
        {
            Manager.TagManager.Tags[Index] = Name;
            Manager.TagManager.SaveTags();
        }

        #region Edit Tag Option Command

        public class EditTagOptionCommand : ICommand
        {
            public TagOptionViewModel ViewModel { get; set; }
            public EditMode EditHandleMode { get; set; }

            #region ICommand Members

            public event EventHandler CanExecuteChanged;
            protected virtual void OnCanExecuteChanged()
            {
                if (CanExecuteChanged != null)
                {
                    CanExecuteChanged(this, EventArgs.Empty);
                }
            }

            /// <summary>
            /// Depends only on a ViewModel being set, so all three edit commands are enabled once
            /// they are bound to this view model.
            /// </summary>
            public bool CanExecute(object parameter)
            {
                if (ViewModel != null)
                {
                    return true;
                }

                return false;
            }

            public void Execute(object parameter)
            {
                if (ViewModel == null)
                {
                    return;
                }

                // Start copies Name into EditName so editing begins from the current text.
                // Example: Name "Red" and Start set EditName to "Red". The user types "Blue", and
                // Commit then sets Name to "Blue", writes "Blue" into Tags[Index] and saves.
                if (EditHandleMode == EditMode.Start)
                {
                    ViewModel.EditName = ViewModel.Name;
                    ViewModel.IsEditing = true;
                    ViewModel.OnEditingStarted();
                }
                else if (EditHandleMode == EditMode.Commit)
                {
                    // Name is updated before EditingFinished and UpdateTag, so listeners and the
                    // saved list both see the new text.
                    ViewModel.Name = ViewModel.EditName;
                    ViewModel.IsEditing = false;
                    ViewModel.OnEditingFinished();
                    ViewModel.UpdateTag();
                }
                else if (EditHandleMode == EditMode.Cancel)
                {
                    // Cancel leaves Name and the tag list untouched. The discarded EditName stays
                    // until the next Start overwrites it.
                    ViewModel.IsEditing = false;
                    ViewModel.OnEditingFinished();
                }
            }

            #endregion
        }
        #endregion

        private EditTagOptionCommand startEditCommand;
        /// <summary>
        /// Each command is created on first access and bound to this view model with a fixed mode,
        /// so bindings reuse one instance.
        /// </summary>
        public EditTagOptionCommand StartEditCommand
        {

            get
            {
                if (startEditCommand == null)
                {
                    startEditCommand = new EditTagOptionCommand() { ViewModel = this, EditHandleMode = EditMode.Start };
                }
                return startEditCommand;
            }
        }
        private EditTagOptionCommand commitEditCommand;
        public EditTagOptionCommand CommitEditCommand
        {

            get
            {
                if (commitEditCommand == null)
                {
                    commitEditCommand = new EditTagOptionCommand() { ViewModel = this, EditHandleMode = EditMode.Commit };
                }
                return commitEditCommand;
            }
        }

        private EditTagOptionCommand cancelEditCommand;
        public EditTagOptionCommand CancelEditCommand
        {

            get
            {
                if (cancelEditCommand == null)
                {
                    cancelEditCommand = new EditTagOptionCommand() { ViewModel = this, EditHandleMode = EditMode.Cancel };
                }
                return cancelEditCommand;
            }
        }
    }
}
