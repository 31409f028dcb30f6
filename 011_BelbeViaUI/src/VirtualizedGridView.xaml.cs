/*
 * Shows an Xceed DataGridControl, taken by name from the ContentControl's template, whose rows
 * come from a virtualizing collection view; the view's QueryItems and QueryItemCount events are
 * answered by the current model. A model implementing IVirtualizedGridViewModel goes through the
 * VirtualizedGridViewModel property, whose changing and changed hooks swap the event subscriptions
 * and then rebuild columns, sorts, clipboard exporters and the context menu from column profiles.
 * A plain VirtualizedGridViewModel that does not implement that interface is hooked separately and
 * laid out by its own layout manager. Loaded and Unloaded pair their subscriptions, restore or
 * save the selected row, drive the shared details window and write the user's column changes back
 * to the profiles.
 */
namespace BelbeVia.UI
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using Xceed.Wpf.DataGrid;
    using Xceed.Wpf.DataGrid.Export;
    using Xceed.Wpf.DataGrid.Settings;
    using BelbeVia.UI.Commands;
    using ElleRia.Controls;
    using BelbeVia.UI.ViewModel;
    using BelbeVia.UI.ViewModel.ValueConverters;
    using BelbeVia.UI.Properties;
    using log4net;

    /// <summary>
    /// Interaction logic for VirtualizedGridView.xaml
    /// </summary>
    public partial class VirtualizedGridView : UserView
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Persists the profiles once SaveViewLayout has copied the grid's widths, visibility and
        /// positions into them; created eagerly so saving works before anyone sets the property.
        /// </summary>
        private ColumnProfilesManager columnProfilesManager = new ColumnProfilesManager();
        /// <summary>
        /// The default value is null, but the constructor always replaces it, so hook and unhook
        /// code can attach to the view without a null check unless someone sets the property to
        /// null.
        /// </summary>
        public static readonly DependencyProperty VirtualizedDataViewProperty =
            DependencyProperty.Register("VirtualizedDataView", typeof(DataGridVirtualizingCollectionView), typeof(VirtualizedGridView), new UIPropertyMetadata(null));

        public VirtualizedGridView()
        {
            this.InitializeComponent();
            // Created before any model arrives, so OnModelChanged and the property hooks always
            // find a view to subscribe its query events to.
            this.VirtualizedDataView = this.GetInitializedVirtualizedDataView();
        }

        /// <summary>
        /// Replaces the grid's clipboard exporters with exporters bound to the column profiles.
        /// </summary>
        private void InitializeExporters()
        {
            DataGridControl targetGrid = this.GetDataGrid();
            if (targetGrid == null)
            {
                return;
            }

            // Each format is removed before it is added, so that Add does not meet an existing key
            // when this runs again on a rebuild. The "CSV" and "Text" formats both get the CSV
            // exporter.
            if (targetGrid.ClipboardExporters.ContainsKey("CSV"))
            {
                targetGrid.ClipboardExporters.Remove("CSV");
            }
            targetGrid.ClipboardExporters.Add("CSV", new ProfileBoundCsvClipboardExporter());

            if (targetGrid.ClipboardExporters.ContainsKey("Text"))
            {
                targetGrid.ClipboardExporters.Remove("Text");
            }
            targetGrid.ClipboardExporters.Add("Text", new ProfileBoundCsvClipboardExporter());

            if (targetGrid.ClipboardExporters.ContainsKey("HTML Format"))
            {
                targetGrid.ClipboardExporters.Remove("HTML Format");
            }
            targetGrid.ClipboardExporters.Add("HTML Format", new ProfileBoundHtmlClipboardExporter());

            if (targetGrid.ClipboardExporters.ContainsKey("UnicodeText"))
            {
                targetGrid.ClipboardExporters.Remove("UnicodeText");
            }
            // The Unicode text format gets its own Unicode CSV exporter rather than sharing the
            // one above.
            targetGrid.ClipboardExporters.Add("UnicodeText", new ProfileBoundUnicodeCsvClipboardExporter());
        }

        /// <summary>
        /// Gets the TableflowView display mode (assumed to be the one in the template).
        /// </summary>
        /// <returns>The TableflowView.</returns>
        private Xceed.Wpf.DataGrid.Views.TableflowView GetTableFlowView()
        {
            Xceed.Wpf.DataGrid.Views.TableflowView view = null;
            if (this.contentControl != null && this.contentControl.ContentTemplate != null)
            {
                // ApplyTemplate makes sure the template's children exist before FindName looks
                // them up; with no template, or no element of that name and type, the result is
                // null.
                this.contentControl.ApplyTemplate();
                view = this.contentControl.ContentTemplate.FindName("tableFlowView", this.contentControl) as Xceed.Wpf.DataGrid.Views.TableflowView;
            }

            return view;
        }

        /// <summary>
        /// Gets the internal DataGridControl (assumed to be the one in the ContentTemplate) from the ContentControl.
        /// </summary>
        /// <returns>The internal DataGridControl used by the TableflowView.</returns>
        private DataGridControl GetDataGrid()
        {
            DataGridControl grid = null;
            if (this.contentControl != null && this.contentControl.ContentTemplate != null)
            {
                this.contentControl.ApplyTemplate();
                grid = this.contentControl.ContentTemplate.FindName("dataGrid", this.contentControl) as DataGridControl;
            }

            return grid;
        }

        private ContentPresenter GetFindContent()
        {
            ContentPresenter presenter = null;
            if (this.contentControl != null && this.contentControl.ContentTemplate != null)
            {
                // Same lookup pattern as GetDataGrid, for the presenter that hosts the search box
                // template; callers must handle a null result.
                this.contentControl.ApplyTemplate();
                presenter = this.contentControl.ContentTemplate.FindName("findContent", this.contentControl) as ContentPresenter;
            }

            return presenter;
        }

        /// <summary>
        /// Gets or sets the internal model for the DataView.
        /// </summary>
        public DataGridVirtualizingCollectionView VirtualizedDataView
        {
            get
            {
                return (DataGridVirtualizingCollectionView)GetValue(VirtualizedDataViewProperty);
            }

            set
            {
                SetValue(VirtualizedDataViewProperty, value);
            }
        }

        /// <summary>
        /// Initializes the VirtualizedDataView instance.
        /// </summary>
        /// <returns>Returns the initialized instance.</returns>
        private DataGridVirtualizingCollectionView GetInitializedVirtualizedDataView()
        {
            // Realized item count, page size and auto-filter mode all come from application
            // settings, so paging can be tuned without code changes.
            var view = new DataGridVirtualizingCollectionView();
            view.MaxRealizedItemCount = Settings.Default.MaxRealizedItemCount;
            view.PageSize = Settings.Default.PageSize;
            view.AutoFilterMode = Settings.Default.FilterMode;

            return view;
        }

        /// <summary>
        /// Setting VirtualizedGridViewModel runs the property hooks, which unhook the old interface
        /// model and hook the new one; when Model does not implement the interface, the property
        /// becomes null and only the old model is unhooked.
        /// </summary>
        protected override void OnModelChanged()
        {
            base.OnModelChanged();
            this.VirtualizedGridViewModel = this.Model as IVirtualizedGridViewModel;

            var cachedModel = this.VirtualizedGridViewModel as CachedVirtualizedGridViewModel;
            if (cachedModel != null)
            {

                // The shared details window is pointed at this model only for cached models
                // outside the Artifact, Page, PseudoPage and ETWSession contexts;
                // virtualizedGridView_Loaded applies the same check.
                if (this.VirtualizedGridViewModel.Context != AuditTypeContext.Artifact &&
                    this.VirtualizedGridViewModel.Context != AuditTypeContext.Page &&
                    this.VirtualizedGridViewModel.Context != AuditTypeContext.PseudoPage &&
                    this.VirtualizedGridViewModel.Context != AuditTypeContext.ETWSession)
                {
                    cachedModel.UpdateDetailsWindowSettings();
                    AuditItemDetailsFloatingWindow window = AuditItemDetailsFloatingWindow.SharedWindow;
                    window.Model = cachedModel;
                }
            }

            // HookLayoutModel returns at once for null or for models implementing the interface,
            // so at most one of the two hook paths takes effect for a given model.
            this.HookLayoutModel(this.Model as VirtualizedGridViewModel);
        }

        protected override void OnModelChanging()
        {
            base.OnModelChanging();
            // Detaches the plain layout model before the new one arrives, so its query handlers
            // never answer the view for a different model.
            this.UnhookLayoutModel();
        }

        /// <summary>
        /// A plain grid model (one that is laid out by its layout manager rather than by column
        /// profiles) answers the collection view's queries; its layout manager builds the item
        /// properties and the columns.
        /// </summary>
        private void HookLayoutModel(VirtualizedGridViewModel model)
        {
            // Models implementing IVirtualizedGridViewModel are left to the property hooks, so a
            // model is never subscribed twice to QueryItems.
            if (model == null || model is IVirtualizedGridViewModel)
            {
                return;
            }

            // Kept so UnhookLayoutModel can remove exactly the handlers added here.
            this.layoutModel = model;
            this.VirtualizedDataView.QueryItems += model.QueryItems;
            this.VirtualizedDataView.QueryItemCount += model.QueryItemCount;
            model.RefreshRequested += this.VirtualizedGridViewModel_RefreshRequested;
            // Layout is built only when a layout manager exists and the grid template is
            // available; otherwise only the subscriptions and the refresh below happen.
            if (model.LayoutManager != null && this.GetDataGrid() != null)
            {
                model.LayoutManager.BuildViewLayout(this.VirtualizedDataView);
                model.LayoutManager.BuildColumnLayout(this.GetDataGrid());
            }

            // Refresh makes the view query the newly hooked model for its count and rows.
            this.VirtualizedDataView.Refresh();
        }

        private void UnhookLayoutModel()
        {
            if (this.layoutModel == null)
            {
                return;
            }

            // Removes the same three handlers HookLayoutModel added, then clears the field so a
            // second call does nothing.
            this.VirtualizedDataView.QueryItems -= this.layoutModel.QueryItems;
            this.VirtualizedDataView.QueryItemCount -= this.layoutModel.QueryItemCount;
            this.layoutModel.RefreshRequested -= this.VirtualizedGridViewModel_RefreshRequested;
            this.layoutModel = null;
        }

        /// <summary>
        /// The plain grid model the view is hooked to, if any.
        /// </summary>
        private VirtualizedGridViewModel layoutModel;

        public IVirtualizedGridViewModel VirtualizedGridViewModel
        {
            get
            {
                return this.virtualizedGridViewModel;
            }

            set
            {
                // Assigning the same model again raises no notifications, so the handlers are not
                // hooked twice and the layout is not rebuilt.
                if (value != this.virtualizedGridViewModel)
                {
                    this.OnPropertyChanging("VirtualizedGridViewModel");
                    this.virtualizedGridViewModel = value;
                    this.OnPropertyChanged("VirtualizedGridViewModel");
                }
            }
        }
        private IVirtualizedGridViewModel virtualizedGridViewModel;

        /// <summary>
        /// Lets the model open or close the single details window that all grid views share.
        /// </summary>
        private void VirtualizedGridViewModel_ShowHideDetails(object sender, ShowHideDetailsEventArgs args)
        {
            AuditItemDetailsFloatingWindow window = AuditItemDetailsFloatingWindow.SharedWindow;
            if (args.Hide)
            {
                window.Close();
            }
            else
            {
                window.Show();
            }
        }

        /// <summary>
        /// The model sets State to choose what gets focus: Detail focuses the grid, Search focuses
        /// the search box, and Navigate selects a row. A missing grid template ends the handler.
        /// </summary>
        private void VirtualizedGridViewModel_NavigateToIndex(object sender, NavigateToIndexEventArgs args)
        {
            if (this.GetDataGrid() == null)
            {
                return;
            }

            if (args.State == NavigationState.Detail)
            {
                this.GetDataGrid().Focus();
            }
            else if (args.State == NavigationState.Search)
            {
                // The search box lives in a template nested inside the find presenter, so that
                // template is applied and searched by name as well; a missing presenter or box is
                // skipped.
                if (this.GetFindContent() != null && this.GetFindContent().ContentTemplate != null)
                {
                    this.GetFindContent().ApplyTemplate();
                    SearchBox searchBox = this.GetFindContent().ContentTemplate.FindName("searchBox", this.GetFindContent()) as SearchBox;
                    if (searchBox != null)
                    {
                        searchBox.Focus();
                    }
                }
            }
            else if (args.State == NavigationState.Navigate)
            {
                // Index is cast to int; a negative value means there is no row to go to.
                int index = (int)args.Index;
                if (index < 0)
                {
                    return;
                }

                // With a virtualizing source, the entry at that index can be null when its page is
                // not loaded, so nothing is selected then.
                object cachedObject = this.GetDataGrid().Items[index];
                if (cachedObject == null)
                {
                    return;
                }

                // Current item, selection and scroll position are set together so the keyboard
                // focus row and the highlighted row stay the same.
                this.GetDataGrid().CurrentItem = cachedObject;
                this.GetDataGrid().SelectedItem = cachedObject;
                this.GetDataGrid().BringItemIntoView(cachedObject);
            }
        }

        /// <summary>
        /// Enter in the find box moves to the next row matching its text.
        /// </summary>
        private void searchBox_Search(object sender, RoutedSearchEventArgs e)
        {
            // Only cached models have a find command; CanExecute is checked first so a blank or
            // invalid search text is not run.
            var cachedModel = this.VirtualizedGridViewModel as CachedVirtualizedGridViewModel;
            if (cachedModel != null && cachedModel.FindCommand.CanExecute(e.SearchText))
            {
                cachedModel.FindCommand.Execute(e.SearchText);
            }
        }

        private void VirtualizedGridViewModel_RefreshRequested(object sender, EventArgs e)
        {
            // Posted to the dispatcher so the model may raise the event from any thread; Refresh
            // then runs on the UI thread and asks the model again for count and items.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(
                () =>
                {
                    if (this.VirtualizedDataView != null)
                    {
                        this.VirtualizedDataView.Refresh();
                    }
                }));
        }

        /// <summary>
        /// Taken from the model during LoadViewLayoutFromAuditType and written back by
        /// SaveViewLayout through ColumnProfilesManager.
        /// </summary>
        public ColumnProfiles ColumnProfiles
        {
            get
            {
                return this.columnProfiles;
            }

            set
            {
                if (value != this.columnProfiles)
                {
                    this.OnPropertyChanging("ColumnProfiles");
                    this.columnProfiles = value;
                    this.OnPropertyChanged("ColumnProfiles");
                }
            }
        }
        private ColumnProfiles columnProfiles;

        /// <summary>
        /// Can be replaced so another manager stores the profiles; SaveViewLayout uses whatever
        /// instance is set when the view unloads.
        /// </summary>
        public ColumnProfilesManager ColumnProfilesManager
        {
            get
            {
                return this.columnProfilesManager;
            }

            set
            {
                if (value != this.columnProfilesManager)
                {
                    this.OnPropertyChanging("ColumnProfilesManager");
                    this.columnProfilesManager = value;
                    this.OnPropertyChanged("ColumnProfilesManager");
                }
            }
        }

        private void LoadViewLayoutFromAuditType()
        {
            DataGridControl currentGridControl = this.GetDataGrid();
            // Leaves early, and with LayoutInitialized unchanged, when the model, grid, columns,
            // view or item properties are missing.
            if (this.VirtualizedGridViewModel == null ||
                currentGridControl == null ||
                currentGridControl.Columns == null ||
                this.VirtualizedDataView == null ||
                this.VirtualizedDataView.ItemProperties == null)
            {
                return;
            }

            // The model sees LayoutInitialized false while columns and item properties are
            // rebuilt, and true only after settings and sorts are in place.
            this.VirtualizedGridViewModel.LayoutInitialized = false;

            // Clear any existing columns or item properties.
            this.VirtualizedDataView.ItemProperties.Clear();
            // Both collections are emptied so the profiles are their only source; the loop below
            // adds one item property and one column per profile, in the same order.
            currentGridControl.Columns.Clear();

            // NOTE: It is critical that the exporters are initialized regardless of user specifiation, since otherwise the user is allowed 
            // the original DGC clipboard exporters that are really restricted to visible columns.
            this.InitializeExporters();

            // Load up the column profiles based on audit type or context
            var auditType = this.VirtualizedGridViewModel.AuditType;
            var context = this.VirtualizedGridViewModel.Context;           

            // Use the correct profiles.
            var realizedModel = this.Model as IVirtualizedGridViewModel;
            // If Model does not implement the interface, ColumnProfiles keeps its earlier value.
            if (realizedModel != null)
            {
                this.ColumnProfiles = realizedModel.ColumnProfiles;
            }

            // This column is always enabled.
            if (this.ColumnProfiles.Profiles != null && this.ColumnProfiles.Profiles.Count > 0)
            {
                // The first profile can never be hidden, so the grid always shows at least that
                // column.
                this.ColumnProfiles.Profiles[0].CanHide = false;
            }

            // The actual DataGridViewColumn uses the Xceed ColumnBase, NOT the specification.
            foreach (ColumnProfile profile in this.ColumnProfiles.Profiles)
            {
                this.VirtualizedDataView.ItemProperties.Add(profile.GenerateColumnSpecification());
                currentGridControl.Columns.Add(profile.GenerateColumn());
            }
            
            // Process the saved profile from app settings.
            SettingsRepository repository = this.ColumnProfiles.GenerateGridSettings();
            // User settings are applied only after the columns exist, so saved widths, visibility
            // and positions have columns to land on.
            currentGridControl.LoadUserSettings(repository, UserSettings.All);

            // Clear & add sorts
            this.VirtualizedDataView.SortDescriptions.Clear();
            SortDescriptionCollection allColumnSorts = this.ColumnProfiles.GetSortDescription();
            if (allColumnSorts != null && allColumnSorts.Count > 0)
            {
                foreach (SortDescription sort in allColumnSorts)
                {
                    // Contains keeps a duplicate sort from the profiles out of the view, so the
                    // same column is not sorted twice.
                    if (!this.VirtualizedDataView.SortDescriptions.Contains(sort))
                    {
                        this.VirtualizedDataView.SortDescriptions.Add(sort);
                    }
                }
            }

            this.VirtualizedGridViewModel.LayoutInitialized = true;
        }

        /// <summary>
        /// Runs on unload: the grid reports its current column state, which is copied into the
        /// matching profiles and then saved.
        /// </summary>
        private void SaveViewLayout()
        {
            DataGridControl currentGridControl = this.GetDataGrid();
            if (currentGridControl == null || currentGridControl.Columns == null)
            {
                return;
            }

            SettingsRepository gridSettings = new SettingsRepository();
            // SaveUserSettings writes one entry per setting into the new repository; only the
            // ColumnSettings entries are read below.
            currentGridControl.SaveUserSettings(gridSettings, UserSettings.All);

            foreach (KeyValuePair<string, SettingsBase> kvp in gridSettings.Settings)
            {
                ColumnSettings columnSettings = kvp.Value as ColumnSettings;
                if (columnSettings != null)
                {
                    // Slashes are trimmed from both ends of the key to get the column name; if a
                    // key were "/Name", the lookup would use "Name".
                    ColumnBase correspondingColumn = currentGridControl.Columns[kvp.Key.Trim('/')];
                    if (correspondingColumn != null)
                    {
                        ProfiledColumn colProf = correspondingColumn as ProfiledColumn;
                        if (colProf != null && colProf.ColumnProfile != null)
                        {
                            // Only columns built from a profile (ProfiledColumn) carry their state
                            // back; other columns are passed over.
                            colProf.ColumnProfile.Width = columnSettings.Width.Value.Value;
                            colProf.ColumnProfile.Visibility = columnSettings.Visible.Value;
                            colProf.ColumnProfile.VisiblePosition = columnSettings.VisiblePosition.Value;
                        }
                    }
                }
            }

            // All profiles are saved together, including those whose columns were not found in the
            // settings.
            this.ColumnProfilesManager.SaveColumnProfiles(this.ColumnProfiles);
        }

        /// <summary>
        /// Called only after GetDataGrid has returned a grid, which is why the grid is used below
        /// without a null check.
        /// </summary>
        private void CreateContextMenu()
        {
            // Create or clear the context menu.
            if (this.GetDataGrid().ContextMenu == null)
            {
                this.GetDataGrid().ContextMenu = new ContextMenu();
            }

            // Items are cleared before rebuilding so repeated model changes do not stack duplicate
            // entries.
            this.GetDataGrid().ContextMenu.Items.Clear();

            // Populate the context menu based on concrete view model commands
            if (this.VirtualizedGridViewModel == null)
            {
                return;
            }

            // The model decides which commands appear; tag commands become a submenu, and every
            // other command becomes one item.
            foreach (ContextMenuUserViewModelCommand contextCommand in this.VirtualizedGridViewModel.GetContextCommands())
            {
                // Tag commands become one parent item with an icon per tag; when
                // GetTagSelectionContextMenu returns null (no sub-items), nothing is added.
                if (contextCommand is TagSelectionContextMenuCommand)
                {
                    MenuItem tagSelectionMenu = this.GetTagSelectionContextMenu(contextCommand as TagSelectionContextMenuCommand);
                    if (tagSelectionMenu != null)
                    {
                        this.GetDataGrid().ContextMenu.Items.Add(tagSelectionMenu);
                    }
                }
                else
                {
                    MenuItem menu = new MenuItem();
                    menu.Header = contextCommand.Title;

                    // All commands are intended to run against the current item selections when the context menu is selected.
                    // However, some of the rules for each view model type's GetContextCommands/GetContextMenuCommands methods may differ for the source of the context menu when
                    // determining whether to display a command or not.
                    var selectedItemsCommand = contextCommand as SelectedItemsUserViewModelCommand;
                    var currentItemCommand = contextCommand as DataGridUserViewModelCommand;

                    if (selectedItemsCommand != null)
                    {
                        Binding selectedItemsBinding = new Binding("PlacementTarget.SelectedItems");
                        // FindAncestor at level 1 reaches the ContextMenu that holds this item;
                        // its PlacementTarget is the grid the menu opened on, so the command gets
                        // that grid's selection when it runs.
                        selectedItemsBinding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ContextMenu), 1);
                        menu.SetBinding(MenuItem.CommandParameterProperty, selectedItemsBinding);
                    }
                    else if (currentItemCommand != null)
                    {
                        // Current-item commands get the placement target itself instead of its
                        // selection. A command that matches both types takes the selection branch
                        // above, and one matching neither gets no parameter.
                        Binding currentItemBinding = new Binding("PlacementTarget");
                        currentItemBinding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ContextMenu), 1);
                        menu.SetBinding(MenuItem.CommandParameterProperty, currentItemBinding);
                    }

                    menu.Command = contextCommand;
                    this.GetDataGrid().ContextMenu.Items.Add(menu);
                }
            }
        }

        /// <summary>
        /// Adds the specified model's tags to the context menu.
        /// </summary>
        /// <param name="tagCommand">A tag command with a list of child menu items.</param>
        /// <returns>A menu item or null if no sub menu items are available.</returns>
        private MenuItem GetTagSelectionContextMenu(TagSelectionContextMenuCommand tagCommand)
        {
            if (tagCommand == null || tagCommand.SubMenus == null || tagCommand.SubMenus.Count <= 0)
            {
                return null;
            }

            const string iconResourcePathFormat = "pack://application:,,,/BelbeVia.UI;component/Resources/{0}";
            // The icon name persists across loop passes: a TagIndex outside 0 to 6 keeps the
            // previous sub-item's icon, or Tag0.png for the first one.
            string iconFileName = "Tag0.png";
            MenuItem tagMenu = new MenuItem();
            tagMenu.Header = tagCommand.Title;

            foreach (ContextMenuUserViewModelCommand cachedCommand in tagCommand.SubMenus)
            {
                TagSelectionContextMenuCommand tagSelectionCommand = cachedCommand as TagSelectionContextMenuCommand;
                if (tagSelectionCommand != null)
                {
                    // TagIndex 3, for example, gives the resource path ending
                    // "Resources/Tag3.png".
                    switch (tagSelectionCommand.TagIndex)
                    {
                        case 0:
                            iconFileName = "Tag0.png";
                            break;
                        case 1:
                            iconFileName = "Tag1.png";
                            break;
                        case 2:
                            iconFileName = "Tag2.png";
                            break;
                        case 3:
                            iconFileName = "Tag3.png";
                            break;
                        case 4:
                            iconFileName = "Tag4.png";
                            break;
                        case 5:
                            iconFileName = "Tag5.png";
                            break;
                        case 6:
                            iconFileName = "Tag6.png";
                            break;
                    }

                    MenuItem cachedMenu = new MenuItem();
                    cachedMenu.Header = cachedCommand.Title;

                    Image iconImage = new Image()
                    {
                        // This resource takes the form of /PROJECTNAME;component/FOLDERS/FILE 
                        Source = new BitmapImage(new Uri(string.Format(iconResourcePathFormat, iconFileName))),
                    };
                    cachedMenu.Icon = iconImage;

                    // Only selection-based tag commands are added; other sub-commands get a menu
                    // item built that is then dropped.
                    SelectedItemsUserViewModelCommand selectedItemsCommand = cachedCommand as SelectedItemsUserViewModelCommand;
                    if (selectedItemsCommand != null)
                    {
                        Binding selectedItemsBinding = new Binding("PlacementTarget.SelectedItems");
                        selectedItemsBinding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ContextMenu), 1);
                        cachedMenu.SetBinding(MenuItem.CommandParameterProperty, selectedItemsBinding);
                        cachedMenu.Command = cachedCommand;
                        tagMenu.Items.Add(cachedMenu);
                    }
                }
            }

            // The parent item is returned even if no sub-item passed the type check, leaving an
            // empty submenu.
            return tagMenu;
        }

        /// <summary>
        /// Runs before the field changes, so OnVirtualizedGridViewModelChanging still reads the
        /// outgoing model.
        /// </summary>
        protected override void OnPropertyChanging(string property)
        {
            switch (property)
            {
                case "VirtualizedGridViewModel":
                    this.OnVirtualizedGridViewModelChanging();
                    break;
                default:
                    break;
            }

            base.OnPropertyChanging(property);
        }

        /// <summary>
        /// Runs after the field changes, so OnVirtualizedGridViewModelChanged reads the incoming
        /// model.
        /// </summary>
        protected override void OnPropertyChanged(string property)
        {
            switch (property)
            {
                case "VirtualizedGridViewModel":
                    this.OnVirtualizedGridViewModelChanged();
                    break;
                default:
                    break;
            }

            base.OnPropertyChanged(property);
        }

        /// <summary>
        /// Unhooks the outgoing model from the collection view and from this view's handlers.
        /// </summary>
        private void OnVirtualizedGridViewModelChanging()
        {
            IVirtualizedGridViewModel oldModel = this.VirtualizedGridViewModel;
            if (oldModel == null)
            {
                return;
            }

            // Removes each handler OnVirtualizedGridViewModelChanged added, so the old model no
            // longer answers queries or drives navigation, details or refresh.
            this.VirtualizedDataView.QueryItems -= oldModel.QueryItems;
            this.VirtualizedDataView.QueryItemCount -= oldModel.QueryItemCount;
            oldModel.ShowHideDetails -= this.VirtualizedGridViewModel_ShowHideDetails;
            oldModel.NavigateToIndex -= this.VirtualizedGridViewModel_NavigateToIndex;
            oldModel.RefreshRequested -= this.VirtualizedGridViewModel_RefreshRequested;
        }

        /// <summary>
        /// Hooks the new model to the collection view (it answers the grid's queries) and to this
        /// view's handlers, then builds the columns and the context menu and reloads the rows.
        /// </summary>
        private void OnVirtualizedGridViewModelChanged()
        {
            IVirtualizedGridViewModel newModel = this.VirtualizedGridViewModel;
            if (newModel == null)
            {
                return;
            }

            this.VirtualizedDataView.QueryItems += newModel.QueryItems;
            this.VirtualizedDataView.QueryItemCount += newModel.QueryItemCount;
            newModel.ShowHideDetails += this.VirtualizedGridViewModel_ShowHideDetails;
            newModel.NavigateToIndex += this.VirtualizedGridViewModel_NavigateToIndex;
            newModel.RefreshRequested += this.VirtualizedGridViewModel_RefreshRequested;

            // Without the grid template, columns and menu cannot be built yet; the model is still
            // hooked and the view refreshed.
            if (this.GetDataGrid() != null)
            {
                this.LoadViewLayoutFromAuditType();
                this.CreateContextMenu();
            }

            // Refresh makes the virtualizing view drop its pages and ask the new model for its
            // count and rows.
            this.VirtualizedDataView.Refresh();
        }

        private void virtualizedGridView_Loaded(object sender, RoutedEventArgs e)
        {
            DataGridControl dataGridControl = this.GetDataGrid();
            if (dataGridControl == null)
            {
                return;
            }

            // Subscribed here and removed in virtualizedGridView_Unloaded, so a view that is
            // loaded and unloaded repeatedly keeps one subscription.
            dataGridControl.SelectionChanged += new DataGridSelectionChangedEventHandler(this.dataGrid_SelectionChanged);

            // TagManager.Manager is shared across the application, so the unload handler must
            // remove this subscription for the view to stop receiving tag updates.
            TagManager.Manager.TagsUpdated += new EventHandler(this.Manager_TagsUpdated);

            // Ensure we create the instance if not present.
            AuditItemDetailsFloatingWindow window = AuditItemDetailsFloatingWindow.SharedWindow;
            
            CachedVirtualizedGridViewModel vm = this.VirtualizedGridViewModel as CachedVirtualizedGridViewModel;
            bool hasDeferredCacheClear = false;
            if (vm != null)
            {
                if (this.VirtualizedGridViewModel.Context != AuditTypeContext.Artifact &&
                    this.VirtualizedGridViewModel.Context != AuditTypeContext.Page &&
                    this.VirtualizedGridViewModel.Context != AuditTypeContext.PseudoPage &&
                    this.VirtualizedGridViewModel.Context != AuditTypeContext.ETWSession)
                {
                    vm.UpdateDetailsWindowSettings();
                    window.Model = vm;
                }

                // The flag is read before the cache is cleared; after a clear the old row
                // positions no longer apply, so the selection is not restored below.
                hasDeferredCacheClear = vm.DeferredCacheClearRequested;
                if (vm.DeferredCacheClearRequested)
                {
                    vm.ClearCache();
                }
            }
            
            // Return to previously selected item.
            int deferredSelectedIndex = this.SelectedIndexOnUnload;
            // SelectedIndex reports -1 when nothing was selected; only a saved index above zero
            // leads to a restore.
            if (deferredSelectedIndex > 0)
            {
                // We cannot reliably BringItemIntoView with virtualized parents.
                var index = deferredSelectedIndex;
                if (!hasDeferredCacheClear)
                {
                    var targetGrid = this.GetDataGrid();
                    // The row count may have shrunk since unload, so an index past the end is
                    // ignored; a null entry (page not loaded) ends the handler.
                    if (index < targetGrid.Items.Count)
                    {
                        var cachedObject = targetGrid.Items[index];
                        if (cachedObject == null)
                        {
                            return;
                        }

                        dataGridControl.CurrentItem = cachedObject;
                        dataGridControl.SelectedItem = cachedObject;
                        dataGridControl.BringItemIntoView(cachedObject);
                    }
                }
            }
        }

        private void dataGrid_SelectionChanged(object sender, DataGridSelectionChangedEventArgs e)
        {
            var grid = sender as DataGridControl;
            if (grid != null)
            {
                CachedVirtualizedGridViewModel model = this.VirtualizedGridViewModel as CachedVirtualizedGridViewModel;
                if (model != null)
                {
                    // The model's list is cleared and refilled, so it holds exactly the grid's
                    // current selection in the grid's order.
                    model.SelectedItems.Clear();
                    foreach (object selectedObject in grid.SelectedItems)
                    {
                        model.SelectedItems.Add(selectedObject);
                    }
                }
            }
        }

        /// <summary>
        /// Written by virtualizedGridView_Unloaded and read back by virtualizedGridView_Loaded to
        /// put the user on the same row.
        /// </summary>
        public int SelectedIndexOnUnload { get; set; }

        /// <summary>
        /// Undoes what virtualizedGridView_Loaded set up, keeps the selected row, resets the
        /// details window and saves the column layout.
        /// </summary>
        private void virtualizedGridView_Unloaded(object sender, RoutedEventArgs e)
        {
            DataGridControl dataGridControl = this.GetDataGrid();
            if (dataGridControl != null)
            {
                dataGridControl.SelectionChanged -= this.dataGrid_SelectionChanged;
            }

            TagManager.Manager.TagsUpdated -= this.Manager_TagsUpdated;

            DataGridControl targetGrid = this.GetDataGrid();
            // Saved here so virtualizedGridView_Loaded can reselect this row when the view is
            // shown again.
            this.SelectedIndexOnUnload = targetGrid.SelectedIndex;

            AuditItemDetailsFloatingWindow window = AuditItemDetailsFloatingWindow.SharedWindow;

            CachedVirtualizedGridViewModel vm = this.VirtualizedGridViewModel as CachedVirtualizedGridViewModel;
            if (vm != null)
            {
                // A floating details window is returned to its docked state so the next load
                // starts docked.
                if (vm.ShowFloat)
                {
                    // Return to the simple docked icon state.
                    vm.ShowFloat = false;
                    vm.ShowDocked = true;
                    vm.IsDocked = true;
                }
            }

            // The window is shared by all grid views, so it is closed whenever this view unloads.
            window.Close();

            // Saved last, after handlers are detached, so the profiles record the grid's state at
            // the moment the view left.
            this.SaveViewLayout();
        }

        private void Manager_TagsUpdated(object sender, EventArgs e)
        {
            // We want to rebind the tag names, if the tag names were changed anywhere else in the application.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(
                () =>
                {
                    // Runs later on the UI thread; only the first top-level item with the header
                    // "Tags" and sub-items is updated, and the loop stops there.
                    ContextMenu menu = this.GetDataGrid().ContextMenu;
                    if (menu != null && menu.Items != null && menu.Items.Count > 0)
                    {
                        foreach (MenuItem menuItem in menu.Items)
                        {
                            if (menuItem != null && menuItem.Header != null && menuItem.Items != null && menuItem.Items.Count > 0 && menuItem.Header.ToString().Equals("Tags"))
                            {
                                foreach (MenuItem childMenu in menuItem.Items)
                                {
                                    // TagIndex picks the new name from TagManager's list; children
                                    // whose command is not a tag command keep their header.
                                    TagSelectionContextMenuCommand tagCommand = childMenu.Command as TagSelectionContextMenuCommand;
                                    if (tagCommand != null)
                                    {
                                        // Get the updated tag name.
                                        childMenu.Header = TagManager.Manager.Tags[tagCommand.TagIndex];
                                    }
                                }

                                break;
                            }
                        }
                    }
                }));
        }
    }
}
