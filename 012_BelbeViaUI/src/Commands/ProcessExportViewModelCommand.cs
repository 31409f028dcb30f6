/*
 * Writes every row of a cached, virtualized grid view to a CSV file page by page, reporting
 * progress and honoring cancellation. ExecuteCommand takes the target path from its parameter and
 * calls ExportAsCSV. ExportAsCSV makes sure the total row count is known, then runs an items query
 * for one page at a time. It turns each row into a quoted CSV line using the view's column
 * profiles and flushes the text to disk in batches. The two layout helpers look up the view's grid
 * layout through the shared DataGridViewLayoutUtil manager.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using log4net;
using BelbeVia.Core;
using BelbeVia.Data;
using BelbeVia.UI.ViewModel;

namespace BelbeVia.UI.Commands
{

    public class ProcessExportViewModelCommand : UserViewModelCommand
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// True by default, so exported files start with a header line unless a caller turns it
        /// off.
        /// </summary>
        private bool includeColumnHeaders = true;

        #region constructors

        public ProcessExportViewModelCommand(UserViewModel model) : base(model)
        {
            // Managed, cancellable, asynchronous and visible, since a large export can take a
            // while and report progress.
            AllowsCancel = true;
            IsManaged = true;
            RunAsynchronously = true;
            IsSilent = false;
        }

        #endregion

        protected override void InitializeProgressData()
        {
            base.InitializeProgressData();
            ProgressData.Title = "Exporting View";
            ProgressData.Description =
              "Exporting the data contained in the view.";
        }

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

        #region overriden methods

        public override bool CanExecute(object parameter)
        {
            CachedVirtualizedGridViewModel model = ViewModel as CachedVirtualizedGridViewModel;

            // A view with no rows cannot be exported.
            if (model.Count == 0)
                return false;

            return base.CanExecute(parameter);
        }

        protected override void ExecuteCommand(Object parameter)
        {
            String fileLocation = parameter as String;

            // A null or empty path ends the command without writing anything.
            if (string.IsNullOrEmpty(fileLocation))
                return;

            ExportAsCSV(ViewModel as CachedVirtualizedGridViewModel, fileLocation);
        }


        public void ExportAsCSV(CachedVirtualizedGridViewModel model, String fileLocation)
        {


            if (model == null || model.Count == 0)
                return;


            // Page size and flush interval both come from application settings; maxRows is also
            // the Limit of every page query.
            int maxRows = BelbeVia.UI.ViewModel.Properties.Settings.Default.MaxRowsPerPage;

            int pageNumber = 0;

            int total = model.Count;

            int writeBuffer = BelbeVia.UI.ViewModel.Properties.Settings.Default.WriteBuffer;

            // Progress starts with four fixed steps and is widened to Count + 4 once the row count
            // is known: counting, first page, columns, one per row, and completion. For 250 rows
            // TotalCount is 254, CompletedCount reaches 253 after the last page and 254 at the
            // end.
            ProgressData.TotalCount = 4;
            ProgressData.CompletedCount = 0;


            //Begin
            ProgressData.Description = "Calculating number of items to export";
            OnProgress();


            CachedVirtualizedGridViewModel.QueryInfo itemQuery = new CachedVirtualizedGridViewModel.QueryInfo() { Sort = model.Sort, Filter = model.Filter, Offset = 0, Limit = maxRows };

            // The count is queried only if the view has not loaded it yet; total is re-read
            // afterwards because that query may change model.Count.
            if (model.CountLoaded == false)
            {
                //Set the query information
                if (model.QueryItemCountCommand.CanExecute(itemQuery))
                {
                    model.QueryItemCountCommand.ExecuteSynchronously(itemQuery);
                }
            }

            total = model.Count;

            ProgressData.CompletedCount = 1;
            ProgressData.TotalCount = (model.Count + 4);


            ProgressData.Description = "Gathering items for export";
            OnProgress();

            //Download all the items up to the maximum number allowed
            CachedVirtualizedGridViewModel.QueryItemsViewModelCommand model_cmd = new CachedVirtualizedGridViewModel.QueryItemsViewModelCommand(model);
            // A dedicated query command with SuppressRefresh set runs synchronously against
            // itemQuery; the writing loop reads each fetched page from itemQuery.Rows.
            model_cmd.SuppressRefresh = true;

            if (model_cmd.CanExecute(itemQuery))
            {
                model_cmd.ExecuteSynchronously(itemQuery);
            }

            ProgressData.CompletedCount += 1;


            ProgressData.Description = "Determining columns";
            OnProgress();

            ColumnProfiles colProfiles = model.ColumnProfiles;


            ProgressData.CompletedCount += 1;

            ProgressData.Description = string.Format("Writing items to {0}", fileLocation);
            OnProgress();


            // Any existing file is removed first because the writer below opens in append mode;
            // otherwise old content would stay in front of the new rows.
            if (File.Exists(fileLocation))
            {
                File.Delete(fileLocation);
            }



            using (StreamWriter writer = new StreamWriter(fileLocation, true))
            {

                StringBuilder sb = new StringBuilder();

                // Header names are written unquoted and separated by commas, with no separator
                // after the last profile.
                if (IncludeColumnHeaders)
                {
                    foreach (ColumnProfile columnProfile in colProfiles.Profiles)
                    {

                        sb.Append(columnProfile.DisplayName);

                        if (colProfiles.Profiles.Last() != columnProfile)
                        {
                            sb.Append(",");
                        }
                    }

                    sb.AppendLine();
                }


                long completed = 0;

                //Go through all of the items
                while (maxRows * pageNumber < total)
                {


                    if (Cancelled)
                        break;


                    foreach (DataRowView drv in itemQuery.Rows)
                    {

                        if (Cancelled)
                            break;


                        foreach (ColumnProfile columnProfile in colProfiles.Profiles)
                        {
                            object oValue = null;

                            // Virtual columns have no row field, so their profile gets null plus
                            // the whole row to build the value; other columns pass the raw field
                            // value.
                            if (columnProfile.IsVirtual == false)
                            {
                                oValue = drv[columnProfile.ColumnAlias];
                            }

                            object exportValue = columnProfile.ConvertValueToExportString(oValue, drv);

                            //Use empty data if null
                            if (exportValue == null)
                                exportValue = "";


                            // Each value is quoted and inner quotes are doubled, so say "5"
                            // becomes "say ""5""" and embedded commas stay inside one field.
                            sb.Append("\"" + exportValue.ToString().Replace("\"", "\"\"") + "\"");


                            if (colProfiles.Profiles.Last() != columnProfile)
                            {
                                sb.Append(",");
                            }
                        }

                        sb.AppendLine();

                        completed++;

                        // The buffer goes to disk every writeBuffer rows and again when the last
                        // row of the view is reached. With writeBuffer 50 and 120 rows it flushes
                        // after rows 50, 100 and 120. The header line goes out with the first
                        // flush.
                        if (completed % writeBuffer == 0 ||
                            model.Count == completed)
                        {
                            writer.Write(sb.ToString());
                            sb.Clear();
                        }
                    }

                    // Three is added for the counting, first-page and column steps already
                    // completed.
                    ProgressData.CompletedCount = completed + 3;
                    OnProgress();


                    //Increase offset
                    pageNumber += 1;
                    // The next page starts right after the current one; the query reloads
                    // itemQuery.Rows before the loop condition is checked again.
                    itemQuery.Offset = (maxRows * pageNumber);

                    //Ready 
                    if (model_cmd.CanExecute(itemQuery))
                    {
                        model_cmd.ExecuteSynchronously(itemQuery);
                    }


                }//End of while
            }//End of using 



            ProgressData.CompletedCount += 1;

            ProgressData.Description = String.Format("Completed export to: {0}", fileLocation);
            OnProgress();


            // A cancelled export deletes the partial file, and only after the using block has
            // closed the writer.
            if (Cancelled)
                File.Delete(fileLocation); //Delete the file

        }


        /// <summary>
        /// Retreives the active column list
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public Dictionary<string, GridViewItem> getColList(CachedVirtualizedGridViewModel model)
        {
            DataGridViewLayoutUtil mgr = DataGridViewLayoutUtil.Manager;

            if (mgr == null || mgr.ViewLayouts == null)
                throw new ApplicationException("Layout information was not properly initialized");


            // The layout is looked up by the view's Name and Context; a missing manager, layout
            // list or layout raises ApplicationException.
            GridViewLayoutInfo layout = mgr.GetViewLayout(model.Name, model.Context);

            if (layout == null)
                throw new ApplicationException("Layout information was not properly initialized");



            Dictionary<string, GridViewItem> items = new Dictionary<string, GridViewItem>();

            foreach (GridViewItem gvi in layout.ViewItems)
            {
                // Dictionary.Add throws if two layout items share a name.
                items.Add(gvi.Name, gvi);
            }

            return items;
        }


        /// <summary>
        /// Retrieves the active layout name
        /// </summary>
        /// <param name="model">Internal Grid Layout</param>
        /// <returns>String</returns>
        public String getLayoutName(CachedVirtualizedGridViewModel model)
        {
            DataGridViewLayoutUtil mgr = DataGridViewLayoutUtil.Manager;

            if (mgr == null || mgr.ViewLayouts == null)
                throw new ApplicationException("Layout information was not properly initialized");

            // Same lookup and checks as getColList, but only the layout's own name is returned.
            GridViewLayoutInfo layout = mgr.GetViewLayout(model.Name, model.Context);

            if (layout == null)
                throw new ApplicationException("Layout information was not properly initialized");


            return layout.Name;
        }

        protected override void ExecuteCommandCompleted()
        {
        }
        #endregion
    }
}
