/*
 * Queues one acquisition for each selected grid row that has a value in the column named by Field.
 * CanExecute enables the command only when the manager has an acquisition manager with an image
 * location and at least one selected row holds a non-empty value. ExecuteCommand just stores the
 * selected list. ExecuteCommandCompleted walks that list, checks the acquisition manager, the
 * session's memory image and the acquisition type, then builds an AcquisitionEntry for each usable
 * row and enqueues an AcquireEntryViewModelCommand. Changing Field or FieldName rewrites the
 * command Title.
 */
using System;
using System.Collections;
using System.Data;
using System.Reflection;
using System.Windows;
using Xceed.Wpf.DataGrid;
using BelbeVia.Core;
using BelbeVia.Data;
using BelbeVia.UI.ViewModel;
using System.Data.SqlClient;
using System.IO;
using log4net;
using System.Linq;
using System.Collections.Generic;

namespace BelbeVia.UI.Commands
{
   public class QueueAcquireSelectedItemUserViewModelCommand : SelectedItemsUserViewModelCommand
    {
       private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

       private string field;
       private string fieldName;
       private AcquisitionType acquisitionType;

       /// <summary>
       /// Set by ExecuteCommand and read by ExecuteCommandCompleted; null means there is nothing to
       /// acquire.
       /// </summary>
       private IList selectedItems;
        #region constructors


        public QueueAcquireSelectedItemUserViewModelCommand(UserViewModel model) : base(model)
        {
            IsManaged = true;
            RunAsynchronously = false;
            IsSilent = true;
            // Managed, synchronous and silent, and offered for one or more selected rows.
            SelectedItemsMode = SelectedItemsCommandMode.OneOrMore;
        }
        #endregion


        #region methods
        /// <summary>
        /// Determines whether the command can execute
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public override bool CanExecute(object parameter)
        {
            UserViewModel model = ViewModel;

            // Without an acquisition manager, or with an empty ImageLocation, the command is
            // disabled whatever the selection.
            if (model.Manager == null ||
                model.Manager.AcquisitionManager == null
                || string.IsNullOrEmpty(model.Manager.AcquisitionManager.ImageLocation))
                return false;


            IList selectedItems = parameter as IList;

            if (selectedItems == null)
                return false;

            // One row with a non-empty value is enough. Items that are not DataRowView, or whose
            // value is empty, are skipped, and the base check decides only after a usable row is
            // found.
            foreach (object o in selectedItems)
            {
                DataRowView drv = o as DataRowView;

                if (drv != null &&
                    drv[Field] != null)
                {
                    object field = drv[Field];

                    string fieldData = System.Convert.ToString(field);

                    if (!string.IsNullOrEmpty(fieldData))
                        return base.CanExecute(parameter);
                }
            }

            return false;
        }
        #endregion


        #region properties
        public string Field
        {
            get { return field; }
            set
            {
                if (value != field)
                {
                    OnPropertyChanging("Field");
                    field = value;
                    OnPropertyChanged("Field");
                }
            }
        }

        public string FieldName
        {
            get { return fieldName; }
            set
            {
                if (value != fieldName)
                {
                    OnPropertyChanging("FieldName");
                    fieldName = value;
                    OnPropertyChanged("FieldName");
                }
            }
        }

        protected virtual void OnFieldChanged()
        {
            // Uses FieldName when set and otherwise the raw column name; Field "Path" with no
            // FieldName gives "Acquire this Path".
            Title = string.Format("Acquire this {0}", string.IsNullOrEmpty(FieldName) ? Field : FieldName);
        }


        public AcquisitionType AcquisitionType
        {
            get { return acquisitionType; }
            set
            {
                if (value != acquisitionType)
                {
                    OnPropertyChanging("AcquisitionType");
                    acquisitionType = value;
                    OnPropertyChanged("AcquisitionType");
                }
            }
        }

        public IList SelectedItems
        {
            get { return selectedItems; }
            set
            {
                if (value != selectedItems)
                {
                    OnPropertyChanging("SelectedItems");
                    selectedItems = value;
                    OnPropertyChanged("SelectedItems");
                }
            }
        }
        #endregion

        protected override void ExecuteCommand(Object parameter)
        {
            IList items = parameter as IList;

            if (items == null)
                throw new ApplicationException("selected items not properly sent to the command");

            // An empty list clears SelectedItems, so the completion step does nothing.
            if (items.Count <= 0)
            {
                SelectedItems = null;
                return;
            }

            SelectedItems = items;
        }


        protected override void ExecuteCommandCompleted()
        {
            if (SelectedItems != null)
            {
                // Unlike CanExecute, a null, non-row or null-valued item throws here. Rows before
                // it have already been queued, and exceptions are not caught in this method.
                foreach (object src in SelectedItems)
                {
                    if (src == null)
                        throw new ApplicationException("Error retrieving selected item.");

                    DataRowView view = src as DataRowView;

                    if ((view == null) ||
                        (view[Field] == null))
                    {
                        throw new ApplicationException("Error retrieving selected item.");

                    }

                    object field = view[Field];

                    string fieldData = System.Convert.ToString(field);

                    // Rows whose value converts to an empty string are skipped without error.
                    if (!string.IsNullOrEmpty(fieldData))
                    {
                        UserViewModel model = ViewModel;

                        // The readiness checks of CanExecute are repeated for each usable row. The
                        // current session's audit information must also carry a
                        // MemoryImageLocation.
                        if (model.Manager == null ||
                            model.Manager.AcquisitionManager == null
                            || string.IsNullOrEmpty(model.Manager.AcquisitionManager.ImageLocation))
                        {
                            throw new ApplicationException("Acquisition Manager not available and ready");
                        }

                        if (model.Manager.CurrentSession.AuditInformation == null
                            || String.IsNullOrEmpty(model.Manager.CurrentSession.AuditInformation.MemoryImageLocation))
                        {
                            throw new ApplicationException("This session does not have an associated Memory Image");
                        }

                        // Unknown is rejected here, so from this caller MassageString returns the
                        // raw value only for File.
                        if (AcquisitionType == AcquisitionType.Unknown)
                            throw new ApplicationException("Unknown acquisition Type");



                        // Name is the display text built by MassageString, while AcquireValue
                        // keeps the raw column value.
                        AcquisitionEntry acquisitionEntry = new AcquisitionEntry()
                                                                {
                                                                    Name = MassageString(fieldData, view),
                                                                    AcquireValue = fieldData,
                                                                    Type = AcquisitionType
                                                                };

                        // One command is enqueued per usable row, with no parameter.
                        EnqueueCommand(new BelbeVia.UI.ViewModel.Commands.AcquireEntryViewModelCommand(ViewModel, acquisitionEntry
                            ), null);
                    }
                }
            }
        }


        private String MassageString(string str, DataRowView rowView)
        {
            // For File the value is returned unchanged. Otherwise the row's ProcessName column, or
            // Name when that column is absent, is put in front: ProcessName "svchost" and value
            // "1234" give "svchost (1234)".
            if (AcquisitionType == AcquisitionType.File ||
                 AcquisitionType == AcquisitionType.Unknown)
                return str;

            // Looking up the column list requires the row to belong to a table with columns;
            // anything missing along the way throws.
            if (rowView == null || rowView.DataView == null ||
                rowView.DataView.Table == null || rowView.DataView.Table.Columns == null)
            {
                throw new ApplicationException("Error retrieving selected item.");
            }

            string processNameColumnName = "ProcessName";

            if (!rowView.DataView.Table.Columns.Contains(processNameColumnName))
            {
                processNameColumnName = "Name";
            }

            object processObj = rowView[processNameColumnName];


            String result = string.Format("{0} ({1})", processObj, System.Convert.ToString(str));

            if (String.IsNullOrEmpty(result))
                throw new ApplicationException("Invalid Process Row");

            return result;
        }

        /// <summary>
        /// Called when for changes in the object's property values.
        /// </summary>
        /// <param name="property"></param>
        protected override void OnPropertyChanged(string property)
        {
            // Field and FieldName both feed the Title, so either change rebuilds it before the
            // base call notifies listeners.
            switch (property)
            {
                case "Field":
                case "FieldName":
                    {
                        OnFieldChanged();
                        break;
                    }
            }

            base.OnPropertyChanged(property);
        }
    }
}
