/*
 * Opens a web search for the value of one selected grid row. ExecuteCommand keeps the selection
 * only when exactly one item is selected. ExecuteCommandCompleted reads that row's Field column,
 * URL-escapes it, inserts it into WebSearchFormat and launches the result with Process.Start.
 * Errors in that step are stored in ProgressData rather than thrown. Changing Field or FieldName
 * updates the command Title.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Reflection;
using System.Windows;
using Xceed.Wpf.DataGrid;
using BelbeVia.Core;
using BelbeVia.Data;
using BelbeVia.UI.ViewModel;
using System.Data.SqlClient;
using log4net;
using System.Collections.Generic;
using Xceed.Wpf.DataGrid.Export;


namespace BelbeVia.UI.Commands
{
   public class WebSearchSelectedItemUserViewModelCommand : SelectedItemsUserViewModelCommand
    {
       private string field;
       private string fieldName;

       private IList selectedItems;
       private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public WebSearchSelectedItemUserViewModelCommand(UserViewModel model) : base(model)
        {
            RunAsynchronously = false;
            IsSilent = true;
            // Offered only when a single row is selected.
            SelectedItemsMode = SelectedItemsCommandMode.One;
        }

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
            // Uses FieldName when set and otherwise the raw column name in the Title.
            Title = string.Format("Search the Web for this {0}", string.IsNullOrEmpty(FieldName) ? Field : FieldName);
        }

        /// <summary>
        /// Default search format. Its {0} placeholder receives the escaped value, so any
        /// replacement format needs one as well.
        /// </summary>
        private string webSearchFormat = @"http://www.google.com/search?q={0}";

        public string WebSearchFormat
        {
            get { return webSearchFormat; }
            set
            {
                if (value != webSearchFormat)
                {
                    OnPropertyChanging("WebSearchFormat");
                    webSearchFormat = value;
                    OnPropertyChanged("WebSearchFormat");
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

        protected override void ExecuteCommand(Object parameter)
        {
            IList items = parameter as IList;

            if (items == null)
                throw new ApplicationException("selected items not properly sent to the command");

            // Zero or several selected items clear SelectedItems, so the completion step opens
            // nothing.
            if (items.Count != 1)
            {
                SelectedItems = null;
                return;
            }

            SelectedItems = items;
        }


        protected override void ExecuteCommandCompleted()
        {
            try
            {
                if (SelectedItems != null)
                {
                    // Only the first item is read; ExecuteCommand keeps the list only when it
                    // holds exactly one.
                    object src = SelectedItems[0];

                    if (src == null)
                        throw new ApplicationException("Error retrieving selected item.");

                    DataRowView view = src as DataRowView;

                    if ((view == null) ||
                        (view[Field] == null))
                    {
                        throw new ApplicationException("Error retrieving selected item.");
                        
                    }

                    object field = view[Field];

                    // EscapeDataString percent-encodes the value, so "a b&c" becomes "a%20b%26c"
                    // and cannot break the query string. Process.Start hands the formatted text to
                    // the shell, which opens it with the registered handler.
                    System.Diagnostics.Process.Start(string.Format(WebSearchFormat, Uri.EscapeDataString(field.ToString())));
                }

            }
            catch (Exception e)
            {
                // Failures are recorded as Failed, with message, exception and completion time,
                // when ProgressData exists; otherwise they are dropped.
                if (ProgressData != null)
                {
                    ProgressData.Description = e.Message;
                    ProgressData.Exception = e;
                    ProgressData.State = ProgressState.Failed;
                    ProgressData.CompletionTime = DateTime.Now;
                }
            }
        }


        protected override void OnPropertyChanged(string property)
        {
            // Field and FieldName both feed the Title, so either change rebuilds it before the
            // base notification runs.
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
