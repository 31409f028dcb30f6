/*
 * Context-menu command that applies one tag, chosen by TagIndex, to every selected row of a cached
 * grid. It runs asynchronously and silently. It is enabled only for a
 * CachedVirtualizedGridViewModel whose tag menu is on, which has a manager with a TagManager, and
 * which has at least one selected item. Execution asks the grid model for each selected row's
 * audit type and its row IDs, skips rows of unknown type, and has the TagManager create or update
 * a tag relation for every ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Reflection;
using log4net;
using System.Collections.ObjectModel;

using BelbeVia.Data;
using BelbeVia.UI.Commands;

namespace BelbeVia.UI.ViewModel
{
    public class TagSelectionContextMenuCommand : SelectedItemsUserViewModelCommand
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Widened to Int64 and passed as the tag argument of CreateOrUpdateTagRelation for every
        /// tagged ID.
        /// </summary>
        private Int32 tagIndex;

        public TagSelectionContextMenuCommand(UserViewModel model) 
            : base(model)
        {
            this.RunAsynchronously = true;
            this.IsSilent = true;
            this.IsManaged = false;
            // One or more selected rows are tagged.
            this.SelectedItemsMode = SelectedItemsCommandMode.OneOrMore;
            this.Title = "Tag";
        }

        public Int32 TagIndex
        {
            get { return tagIndex; }
            set
            {
                if (value != tagIndex)
                {
                    OnPropertyChanging("TagIndex");
                    tagIndex = value;
                    OnPropertyChanged("TagIndex");
                }
            }
        }

        /// <summary>
        /// All the tag-specific checks must pass before the base class's own CanExecute is
        /// consulted.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            CachedVirtualizedGridViewModel model = this.ViewModel as CachedVirtualizedGridViewModel;
            if (model == null ||
                !model.IsTagMenuEnabled ||
                model.Manager == null ||
                model.Manager.TagManager == null)
            {
                return false;
            }

            if (model.SelectedItems.Count <= 0)
            {
                return false;
            }

            return base.CanExecute(parameter);
        }
        /// <summary>
        /// Because execution happens after CanExecute, the manager and TagManager are checked again
        /// here; the command returns without tagging if either is missing. The tag-menu flag is not
        /// rechecked.
        /// </summary>
        protected override void ExecuteCommand(object parameter)
        {
            CachedVirtualizedGridViewModel model = this.ViewModel as CachedVirtualizedGridViewModel;
            if (model == null ||
                model.Manager == null ||
                model.Manager.TagManager == null)
            {
                return;
            }

            // Selected items that are not DataRowView rows are skipped without notice.
            foreach (Object item in model.SelectedItems)
            {
                DataRowView row = item as DataRowView;
                if (row != null)
                {
                    AuditType auditType = model.GetAuditTypeFromRow(row);
                    if (auditType == AuditType.Unknown)
                    {
                        continue;
                    }

                    // One visible row can stand for several stored rows, and each returned ID
                    // receives the tag.
                    List<long> rowIDs = model.GetDuplicateRowIDsFromRow(row);

                    Object outputValue = row["Tag"];

                    // We want to set the value of the rows selected, but if there
                    // is more than one row included in the output, we need to
                    // save the summary ID, since the master ID will be the same on
                    // both rows. The override on GetDuplicateRowIDsFromRow will take
                    // care of appropriately
                    foreach (long rowID in rowIDs)
                    {
                        Int64? identity = new Int64?(rowID);
                        if (identity.HasValue)
                        {
                            model.Manager.TagManager.CreateOrUpdateTagRelation(identity, auditType, new Int64?((Int64)this.TagIndex), null, null);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Builds one TagSelection per tag, using the index that IndexOf returns. IndexOf gives the
        /// first match, so for Tags ["a","b","a"] the indexes are 0, 1, 0.
        /// </summary>
        private ObservableCollection<TagSelection> GetTags(CachedVirtualizedGridViewModel model, IAuditItemViewModel auditModel)
        {
            ObservableCollection<TagSelection> oc = new ObservableCollection<TagSelection>();
            foreach (String tag in model.Manager.TagManager.Tags)
            {
                Int32 index = model.Manager.TagManager.Tags.IndexOf(tag);
                oc.Add(new TagSelection(index, model.Manager.TagManager, auditModel.RowID, auditModel.AuditType));
            }

            return oc;
        }

        protected override void ExecuteCommandCompleted()
        {
            
        }
    }
}
