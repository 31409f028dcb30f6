/*
 * Selects every row of a data grid by routing the standard WPF SelectAll command to it. CanExecute
 * only requires that the parameter is a DataGridControl. ExecuteCommand stores that grid in
 * DataGridControl; ExecuteCommandCompleted reads it back and issues the command. Any failure is
 * recorded in ProgressData instead of being thrown.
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
using System.Windows.Input;

namespace BelbeVia.UI.Commands
{
    public class SelectAllViewModelCommand : DataGridUserViewModelCommand
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private bool includeColumnHeaders;
        #region constructors

        public SelectAllViewModelCommand(UserViewModel model) : base(model)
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

            // Unlike the copy command, an empty selection still enables this command; only a
            // missing grid disables it.
            if (dataGrid == null)
                return false;

            return base.CanExecute(parameter);
        }

        protected override void ExecuteCommand(Object parameter)
        {
            DataGridControl dataGrid = parameter as DataGridControl;

            if (dataGrid == null)
                throw new ApplicationException("The datagrid associated with this command was not passed properly");

            // Stored for ExecuteCommandCompleted, which throws into its own catch block if this is
            // still null.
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

                // Targeting the grid sends SelectAll to the grid's handler rather than to whatever
                // element has focus.
                ApplicationCommands.SelectAll.Execute(null, dataGrid);
            }
            catch (Exception e)
            {
                // Failures are recorded as Failed, with message, exception and completion time,
                // only when ProgressData exists; otherwise they are dropped.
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
