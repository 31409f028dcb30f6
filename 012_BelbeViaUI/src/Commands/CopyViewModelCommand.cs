/*
 * Copies the selected rows of a data grid to the clipboard, optionally with column headers.
 * CanExecute accepts only a DataGridControl with at least one selected item. ExecuteCommand merely
 * remembers that grid in DataGridControl. ExecuteCommandCompleted later reads the grid back, sets
 * the header option on each of its clipboard exporters and fires the standard WPF Copy command at
 * it. A failure in that last step is recorded in ProgressData instead of being thrown.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using Xceed.Wpf.DataGrid;
using BelbeVia.Core;
using BelbeVia.Data;
using BelbeVia.UI.ViewModel;
using System.Data.SqlClient;
using log4net;
using System.Linq;
using System.Windows.Input;
using Xceed.Wpf.DataGrid.Export;

namespace BelbeVia.UI.Commands
{
    public class CopyViewModelCommand : DataGridUserViewModelCommand
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Backing field; false by default, so copies omit the header row unless a caller turns it
        /// on.
        /// </summary>
        private bool includeColumnHeaders;
        #region constructors

        public CopyViewModelCommand(UserViewModel model) : base(model)
        {
            RunAsynchronously = false;
            IsSilent = true;
        }

        #endregion


        #region properties
        public bool IncludeColumnHeaders
        {
            get { return this.includeColumnHeaders; }
            set
            {
                // Events are raised only on a real change, so setting the same value again
                // notifies no listener.
                if (value != this.includeColumnHeaders)
                {
                    this.OnPropertyChanging("IncludeColumnHeaders");
                    this.includeColumnHeaders = value;
                    this.OnPropertyChanged("IncludeColumnHeaders");
                }
            }
        }

        #endregion

        #region overriden methods

        public override bool CanExecute(object parameter)
        {
            DataGridControl dataGrid = parameter as DataGridControl;

            if (dataGrid == null)
                return false;

            // A grid with nothing selected disables the command, so Copy never runs on an empty
            // selection.
            if ((dataGrid.SelectedItems == null) ||
                (dataGrid.SelectedItems.Count <= 0))
                return false;


            return base.CanExecute(parameter);
        }

        protected override void ExecuteCommand(Object parameter)
        {
            DataGridControl dataGrid = parameter as DataGridControl;

            if (dataGrid == null)
                throw new ApplicationException("The datagrid associated with this command was not passed properly");

            // The grid is stored rather than used here; ExecuteCommandCompleted reads this value
            // and fails if it is still null.
            DataGridControl = dataGrid;
        }

        public DataGridControl DataGridControl { get; set; }

        protected override void ExecuteCommandCompleted()
        {
            try
            {
                DataGridControl dataGrid = DataGridControl;

                if (dataGrid == null)
                    throw new ApplicationException("The datagrid associated with this command was not passed properly");

                // Every exporter the grid holds gets the same header setting, so the result does
                // not depend on which clipboard format the target takes.
                foreach (ClipboardExporterBase exporter in dataGrid.ClipboardExporters.Values)
                {
                    exporter.IncludeColumnHeaders = IncludeColumnHeaders;
                }

                 // Targeting the grid sends Copy to the grid's own handler, which runs its
                 // exporters over the current selection.
                 ApplicationCommands.Copy.Execute(null, dataGrid);
            }
            catch (Exception e)
            {
                // Errors are swallowed here. When ProgressData exists, the failure is stored as
                // message, exception, Failed state and completion time; otherwise it is dropped.
                if (ProgressData != null)
                {
                    ProgressData.Description = e.Message;
                    ProgressData.Exception = e;
                    ProgressData.State = ProgressState.Failed;
                    ProgressData.CompletionTime = DateTime.Now;
                }
            }
        }

        #endregion
    }
}
