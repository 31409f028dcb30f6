/*
 * Starts a CSV export of the current view. It checks that the view has rows and asks for a save
 * path through the view model's file-location request. It then hands that path to a queued
 * ProcessExportViewModelCommand, which does the writing. This command runs synchronously and
 * silently and does nothing when it completes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Xceed.Wpf.DataGrid;
using BelbeVia.Core;
using BelbeVia.Data;
using BelbeVia.UI.ViewModel;
using System.Data.SqlClient;
using System.IO;
using log4net;

namespace BelbeVia.UI.Commands
{
    public class ExportViewModelCommand : ContextMenuUserViewModelCommand
    {
        #region constructors

        public ExportViewModelCommand(UserViewModel viewModel) : base(viewModel)
        {
            RunAsynchronously = false;
            IsSilent = true;
        }

        #endregion


        #region overriden methods

        public override bool CanExecute(object parameter)
        {
            if (ViewModel == null)
                return false;
          
            return base.CanExecute(parameter);
        }

        protected override void InitializeProgressData()
        {
            base.InitializeProgressData();
            ProgressData.Title = "Exporting View";
            ProgressData.Description =
              "Exporting the data contained in the view.";
        }


        protected override void ExecuteCommand(Object parameter)
        {


            CachedVirtualizedGridViewModel model = ViewModel as CachedVirtualizedGridViewModel;
          
            // An empty view ends the command before any save location is requested.
            if (model.Count == 0)
                return;

            FileLocationRequestEventArgs args = new FileLocationRequestEventArgs()
            {
                RequestType = FileLocationRequestType.SaveFile,
                DefaultExt = ".csv",
                Filter = "Comma Seperated Files|*.csv|All Files (*.*)|*.*",
                DefaultFilename = "export.csv",
                OverwritePrompt = true
            };

            // The view model raises the request; the handler fills FileLocation or sets Cancel on
            // this same args object.
            ViewModel.OnFileLocationRequest(args);

            //Did the user cancel the operation?
            if (args.Cancel)
                return;

            // A request that was not cancelled but returned no path is treated as an error rather
            // than a no-op.
            if (args.FileLocation == null)
            {
                throw new ApplicationException("Invalid File Location");
            }


            // The chosen path becomes the parameter of the queued export command, which reads it
            // back as a string.
            EnqueueCommand(new ProcessExportViewModelCommand(ViewModel), args.FileLocation);
        }

        protected override void ExecuteCommandCompleted()
        {
        }
        #endregion
    }
}
