#pragma warning disable 1591

namespace BelbeVia.UI {
    
    
    /// <summary>
    /// RedlineConfigurationView
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public class RedlineConfigurationView : BelbeVia.UI.UserView, global::System.Windows.Markup.IComponentConnector {
        
        
        #line 14 "..\..\RedlineConfigurationView.xaml"
        internal BelbeVia.UI.RedlineConfigurationView redlineConfigurationView;
        
        #line default
        #line hidden
        
        
        #line 16 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.GroupBox optionsGroupBox;
        
        #line default
        #line hidden
        
        
        #line 19 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.StackPanel optsStackPanel;
        
        #line default
        #line hidden
        
        
        #line 20 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Primitives.ToggleButton defaultFilesPageButton;
        
        #line default
        #line hidden
        
        
        #line 21 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Primitives.ToggleButton defaultScriptConfigPageButton;
        
        #line default
        #line hidden
        
        
        #line 22 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Primitives.ToggleButton whitelistConfigPageButton;
        
        #line default
        #line hidden
        
        
        #line 23 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Primitives.ToggleButton timelineConfigPageButton;
        
        #line default
        #line hidden
        
        
        #line 24 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Primitives.ToggleButton tagConfigPageButton;
        
        #line default
        #line hidden
        
        
        #line 28 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.GroupBox mriGroupBox;
        
        #line default
        #line hidden
        
        
        #line 31 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.StackPanel pageSelectorStackPanel;
        
        #line default
        #line hidden
        
        
        #line 32 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Primitives.ToggleButton generalPageButton;
        
        #line default
        #line hidden
        
        
        #line 33 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Primitives.ToggleButton expectedArgsPageButton;
        
        #line default
        #line hidden
        
        
        #line 34 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Primitives.ToggleButton expectedUsersPageButton;
        
        #line default
        #line hidden
        
        
        #line 35 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Primitives.ToggleButton expectedPathsPageButton;
        
        #line default
        #line hidden
        
        
        #line 36 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Primitives.ToggleButton suspiciousImportsPageButton;
        
        #line default
        #line hidden
        
        
        #line 37 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Primitives.ToggleButton suspiciousHandlesPageButton;
        
        #line default
        #line hidden
        
        
        #line 40 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock warningTextBlock;
        
        #line default
        #line hidden
        
        
        #line 44 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TabItem fileLocationsArgumentsTab;
        
        #line default
        #line hidden
        
        
        #line 45 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.GroupBox filesGroupBox;
        
        #line default
        #line hidden
        
        
        #line 101 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Button browseUnsafeAcquisitionLocationButton;
        
        #line default
        #line hidden
        
        
        #line 116 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TabItem scriptOptionsArgumentsTab;
        
        #line default
        #line hidden
        
        
        #line 124 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.GroupBox scriptGroupBox;
        
        #line default
        #line hidden
        
        
        #line 127 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Grid generalScriptOptionsGrid;
        
        #line default
        #line hidden
        
        
        #line 180 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Grid fileScriptOptionsGrid;
        
        #line default
        #line hidden
        
        
        #line 233 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Grid regScriptOptionsGrid;
        
        #line default
        #line hidden
        
        
        #line 289 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Grid procScriptOptionsGrid;
        
        #line default
        #line hidden
        
        
        #line 344 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Grid webScriptOptionsGrid;
        
        #line default
        #line hidden
        
        
        #line 406 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TabItem whitelistManagementTab;
        
        #line default
        #line hidden
        
        
        #line 415 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TabItem timelineManagementTab;
        
        #line default
        #line hidden
        
        
        #line 424 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TabItem tagManagementTab;
        
        #line default
        #line hidden
        
        
        #line 427 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.GroupBox tagGroupBox;
        
        #line default
        #line hidden
        
        
        #line 428 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.ItemsControl tagsOptionView;
        
        #line default
        #line hidden
        
        
        #line 440 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TabItem generalTab;
        
        #line default
        #line hidden
        
        
        #line 443 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.GroupBox generalMRIGroupBox;
        
        #line default
        #line hidden
        
        
        #line 446 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Grid generalSwitchesGrid;
        
        #line default
        #line hidden
        
        
        #line 447 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.CheckBox findUnmappedCheckBox;
        
        #line default
        #line hidden
        
        
        #line 472 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.CheckBox findCommandShellCheckBox;
        
        #line default
        #line hidden
        
        
        #line 490 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.CheckBox FindLoadOrderIssues;
        
        #line default
        #line hidden
        
        
        #line 518 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.GroupBox sectionsMRIGroupBox;
        
        #line default
        #line hidden
        
        
        #line 521 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Grid implicitTrustGrid;
        
        #line default
        #line hidden
        
        
        #line 522 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock implicitTrustTextBlock;
        
        #line default
        #line hidden
        
        
        #line 531 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Slider implicitTrustSlider;
        
        #line default
        #line hidden
        
        
        #line 541 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock implicitTrustValueTextBlock;
        
        #line default
        #line hidden
        
        
        #line 552 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock implicitTrustDescriptionTextBlock;
        
        #line default
        #line hidden
        
        
        #line 560 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Grid trustedSignersGrid;
        
        #line default
        #line hidden
        
        
        #line 561 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock trustedSignersTextBlock;
        
        #line default
        #line hidden
        
        
        #line 566 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.ListView trustedSignersListView;
        
        #line default
        #line hidden
        
        
        #line 577 "..\..\RedlineConfigurationView.xaml"
        internal ElleRia.Controls.WatermarkTextBox trustedSignersTextBox;
        
        #line default
        #line hidden
        
        
        #line 585 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Button trustedSignersButton;
        
        #line default
        #line hidden
        
        
        #line 592 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Grid ignoredSectionsGrid;
        
        #line default
        #line hidden
        
        
        #line 593 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock ignoredSectionsTextBlock;
        
        #line default
        #line hidden
        
        
        #line 598 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.ListView ignoredSectionsListView;
        
        #line default
        #line hidden
        
        
        #line 609 "..\..\RedlineConfigurationView.xaml"
        internal ElleRia.Controls.WatermarkTextBox ignoredSectionsTextBox;
        
        #line default
        #line hidden
        
        
        #line 616 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Button ignoredSectionsButton;
        
        #line default
        #line hidden
        
        
        #line 627 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TabItem expectedArgumentsTab;
        
        #line default
        #line hidden
        
        
        #line 630 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.GroupBox argsGroupBox;
        
        #line default
        #line hidden
        
        
        #line 654 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock expectedArgsDescriptionTextBlock;
        
        #line default
        #line hidden
        
        
        #line 665 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock expectedArgsProcessTextBlock;
        
        #line default
        #line hidden
        
        
        #line 678 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.ListView expectedArgsProcessListView;
        
        #line default
        #line hidden
        
        
        #line 696 "..\..\RedlineConfigurationView.xaml"
        internal ElleRia.Controls.WatermarkTextBox expectedArgsProcessTextBox;
        
        #line default
        #line hidden
        
        
        #line 707 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Button expectedArgsProcessButton;
        
        #line default
        #line hidden
        
        
        #line 718 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock expectedArgsValueTextBlock;
        
        #line default
        #line hidden
        
        
        #line 726 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.ListView expectedArgsValueListView;
        
        #line default
        #line hidden
        
        
        #line 743 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TabItem expectedUsersTab;
        
        #line default
        #line hidden
        
        
        #line 746 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.GroupBox usersGroupBox;
        
        #line default
        #line hidden
        
        
        #line 770 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock expectedUsersDescriptionTextBlock;
        
        #line default
        #line hidden
        
        
        #line 781 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock expectedUsersProcessTextBlock;
        
        #line default
        #line hidden
        
        
        #line 794 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.ListView expectedUsersProcessListView;
        
        #line default
        #line hidden
        
        
        #line 812 "..\..\RedlineConfigurationView.xaml"
        internal ElleRia.Controls.WatermarkTextBox expectedUsersProcessTextBox;
        
        #line default
        #line hidden
        
        
        #line 823 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Button expectedUsersProcessButton;
        
        #line default
        #line hidden
        
        
        #line 834 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock expectedUsersValueTextBlock;
        
        #line default
        #line hidden
        
        
        #line 842 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.ListView expectedUsersValueListView;
        
        #line default
        #line hidden
        
        
        #line 859 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TabItem expectedPathsTab;
        
        #line default
        #line hidden
        
        
        #line 862 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.GroupBox pathsGroupBox;
        
        #line default
        #line hidden
        
        
        #line 886 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock expectedPathsDescriptionTextBlock;
        
        #line default
        #line hidden
        
        
        #line 897 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock expectedPathsProcessTextBlock;
        
        #line default
        #line hidden
        
        
        #line 910 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.ListView expectedPathsProcessListView;
        
        #line default
        #line hidden
        
        
        #line 928 "..\..\RedlineConfigurationView.xaml"
        internal ElleRia.Controls.WatermarkTextBox expectedPathsProcessTextBox;
        
        #line default
        #line hidden
        
        
        #line 939 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Button expectedPathsProcessButton;
        
        #line default
        #line hidden
        
        
        #line 950 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock expectedPathsValueTextBlock;
        
        #line default
        #line hidden
        
        
        #line 958 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.ListView expectedPathsValueListView;
        
        #line default
        #line hidden
        
        
        #line 975 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TabItem suspiciousImportsTab;
        
        #line default
        #line hidden
        
        
        #line 978 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.GroupBox importsGroupBox;
        
        #line default
        #line hidden
        
        
        #line 1004 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock suspiciousImportsDescriptionTextBlock;
        
        #line default
        #line hidden
        
        
        #line 1012 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Grid suspiciousImportsGrid;
        
        #line default
        #line hidden
        
        
        #line 1013 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock suspiciousImportsTextBlock;
        
        #line default
        #line hidden
        
        
        #line 1018 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.ListView suspiciousImportsListView;
        
        #line default
        #line hidden
        
        
        #line 1029 "..\..\RedlineConfigurationView.xaml"
        internal ElleRia.Controls.WatermarkTextBox suspiciousImportsTextBox;
        
        #line default
        #line hidden
        
        
        #line 1037 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Button suspiciousImportsButton;
        
        #line default
        #line hidden
        
        
        #line 1045 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Grid suspiciousImportValuesGrid;
        
        #line default
        #line hidden
        
        
        #line 1046 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock supiciousImportsDescriptionTitleTextBlock;
        
        #line default
        #line hidden
        
        
        #line 1055 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock supiciousImportsDescriptionTextBlock;
        
        #line default
        #line hidden
        
        
        #line 1069 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock supiciousImportsValueTextBlock;
        
        #line default
        #line hidden
        
        
        #line 1077 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.ListView suspiciousImportsValueListView;
        
        #line default
        #line hidden
        
        
        #line 1100 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TabItem suspiciousHandlesTab;
        
        #line default
        #line hidden
        
        
        #line 1103 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.GroupBox handlesGroupBox;
        
        #line default
        #line hidden
        
        
        #line 1123 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock suspiciousHandlesDescriptionTextBlock;
        
        #line default
        #line hidden
        
        
        #line 1132 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Grid suspiciousHandlesGrid;
        
        #line default
        #line hidden
        
        
        #line 1133 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock suspiciousHandlesTextBlock;
        
        #line default
        #line hidden
        
        
        #line 1161 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Button suspiciousHandlesButton;
        
        #line default
        #line hidden
        
        
        #line 1170 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.ListView suspiciousHandlesListView;
        
        #line default
        #line hidden
        
        
        #line 1180 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Border editHandleGridBorder;
        
        #line default
        #line hidden
        
        
        #line 1183 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Grid editHandleGrid;
        
        #line default
        #line hidden
        
        
        #line 1186 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Grid editHandleSubtitleGrid;
        
        #line default
        #line hidden
        
        
        #line 1210 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Button editHandleCommitButton;
        
        #line default
        #line hidden
        
        
        #line 1225 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Button editHandleCancelButton;
        
        #line default
        #line hidden
        
        
        #line 1234 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock suspiciousHandleValueTextBlock;
        
        #line default
        #line hidden
        
        
        #line 1242 "..\..\RedlineConfigurationView.xaml"
        internal ElleRia.Controls.WatermarkTextBox suspiciousHandleValueTextBox;
        
        #line default
        #line hidden
        
        
        #line 1253 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.CheckBox suspiciousHandleRegexTextBlock;
        
        #line default
        #line hidden
        
        
        #line 1261 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock suspiciousHandleTypeTextBlock;
        
        #line default
        #line hidden
        
        
        #line 1263 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.ComboBox suspiciousHandleTypeComboBox;
        
        #line default
        #line hidden
        
        
        #line 1300 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock suspiciousHandleProcessTextBlock;
        
        #line default
        #line hidden
        
        
        #line 1308 "..\..\RedlineConfigurationView.xaml"
        internal ElleRia.Controls.WatermarkTextBox suspiciousHandleProcessTextBox;
        
        #line default
        #line hidden
        
        
        #line 1319 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock suspiciousHandleDescriptionTextBlock;
        
        #line default
        #line hidden
        
        
        #line 1327 "..\..\RedlineConfigurationView.xaml"
        internal ElleRia.Controls.WatermarkTextBox suspiciousHandleDescriptionTextBox;
        
        #line default
        #line hidden
        
        
        #line 1350 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Border viewHandleGridBorder;
        
        #line default
        #line hidden
        
        
        #line 1353 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Grid viewHandleGrid;
        
        #line default
        #line hidden
        
        
        #line 1355 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Grid viewHandleSubtitleGrid;
        
        #line default
        #line hidden
        
        
        #line 1364 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.Button editHandleStartButton;
        
        #line default
        #line hidden
        
        
        #line 1373 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock viewHandleValueTextBlock;
        
        #line default
        #line hidden
        
        
        #line 1374 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock viewHandleValueTextBox;
        
        #line default
        #line hidden
        
        
        #line 1384 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock viewHandleRegexTextBlock;
        
        #line default
        #line hidden
        
        
        #line 1394 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock viewHandleTypeTextBlock;
        
        #line default
        #line hidden
        
        
        #line 1395 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock viewHandleTypeComboBox;
        
        #line default
        #line hidden
        
        
        #line 1420 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock viewHandleProcessTextBlock;
        
        #line default
        #line hidden
        
        
        #line 1427 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock viewHandleProcessTextBox;
        
        #line default
        #line hidden
        
        
        #line 1441 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock viewHandleDescriptionTextBlock;
        
        #line default
        #line hidden
        
        
        #line 1448 "..\..\RedlineConfigurationView.xaml"
        internal System.Windows.Controls.TextBlock viewHandleDescriptionTextBox;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// RedlineConfigurationView constructor
        /// </summary>
        public RedlineConfigurationView() 
        {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// Model associated with the View
        /// </summary>
        public BelbeVia.UI.ViewModel.RedlineConfigViewModel RedlineConfigurationModel
        {
            get
            {
                
                return this.DataContext as BelbeVia.UI.ViewModel.RedlineConfigViewModel;
            }
        }
        
        private void browseUnsafeAcquisitionLocationButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var dialog = new Ookii.Dialogs.Wpf.VistaFolderBrowserDialog();
            if (dialog.ShowDialog() == true)
            {
                if (RedlineConfigurationModel != null)
                {
                    RedlineConfigurationModel.DefaultUnsafeAcquisitionLocation = dialog.SelectedPath;
                }
            }
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/BelbeVia.UI;component/redlineconfigurationview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\RedlineConfigurationView.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        internal global::System.Delegate _CreateDelegate(global::System.Type delegateType, string handler) {
            return global::System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.redlineConfigurationView = ((BelbeVia.UI.RedlineConfigurationView)(target));
            return;
            case 2:
            this.optionsGroupBox = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 3:
            this.optsStackPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 4:
            this.defaultFilesPageButton = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            return;
            case 5:
            this.defaultScriptConfigPageButton = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            return;
            case 6:
            this.whitelistConfigPageButton = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            return;
            case 7:
            this.timelineConfigPageButton = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            return;
            case 8:
            this.tagConfigPageButton = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            return;
            case 9:
            this.mriGroupBox = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 10:
            this.pageSelectorStackPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 11:
            this.generalPageButton = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            return;
            case 12:
            this.expectedArgsPageButton = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            return;
            case 13:
            this.expectedUsersPageButton = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            return;
            case 14:
            this.expectedPathsPageButton = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            return;
            case 15:
            this.suspiciousImportsPageButton = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            return;
            case 16:
            this.suspiciousHandlesPageButton = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            return;
            case 17:
            this.warningTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 18:
            this.fileLocationsArgumentsTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 19:
            this.filesGroupBox = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 20:
            this.browseUnsafeAcquisitionLocationButton = ((System.Windows.Controls.Button)(target));
            
            #line 103 "..\..\RedlineConfigurationView.xaml"
            this.browseUnsafeAcquisitionLocationButton.Click += new System.Windows.RoutedEventHandler(this.browseUnsafeAcquisitionLocationButton_Click);
            
            #line default
            #line hidden
            return;
            case 21:
            this.scriptOptionsArgumentsTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 22:
            this.scriptGroupBox = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 23:
            this.generalScriptOptionsGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 24:
            this.fileScriptOptionsGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 25:
            this.regScriptOptionsGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 26:
            this.procScriptOptionsGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 27:
            this.webScriptOptionsGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 28:
            this.whitelistManagementTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 29:
            this.timelineManagementTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 30:
            this.tagManagementTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 31:
            this.tagGroupBox = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 32:
            this.tagsOptionView = ((System.Windows.Controls.ItemsControl)(target));
            return;
            case 33:
            this.generalTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 34:
            this.generalMRIGroupBox = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 35:
            this.generalSwitchesGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 36:
            this.findUnmappedCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 37:
            this.findCommandShellCheckBox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 38:
            this.FindLoadOrderIssues = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 39:
            this.sectionsMRIGroupBox = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 40:
            this.implicitTrustGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 41:
            this.implicitTrustTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 42:
            this.implicitTrustSlider = ((System.Windows.Controls.Slider)(target));
            return;
            case 43:
            this.implicitTrustValueTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 44:
            this.implicitTrustDescriptionTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 45:
            this.trustedSignersGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 46:
            this.trustedSignersTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 47:
            this.trustedSignersListView = ((System.Windows.Controls.ListView)(target));
            return;
            case 48:
            this.trustedSignersTextBox = ((ElleRia.Controls.WatermarkTextBox)(target));
            return;
            case 49:
            this.trustedSignersButton = ((System.Windows.Controls.Button)(target));
            return;
            case 50:
            this.ignoredSectionsGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 51:
            this.ignoredSectionsTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 52:
            this.ignoredSectionsListView = ((System.Windows.Controls.ListView)(target));
            return;
            case 53:
            this.ignoredSectionsTextBox = ((ElleRia.Controls.WatermarkTextBox)(target));
            return;
            case 54:
            this.ignoredSectionsButton = ((System.Windows.Controls.Button)(target));
            return;
            case 55:
            this.expectedArgumentsTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 56:
            this.argsGroupBox = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 57:
            this.expectedArgsDescriptionTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 58:
            this.expectedArgsProcessTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 59:
            this.expectedArgsProcessListView = ((System.Windows.Controls.ListView)(target));
            return;
            case 60:
            this.expectedArgsProcessTextBox = ((ElleRia.Controls.WatermarkTextBox)(target));
            return;
            case 61:
            this.expectedArgsProcessButton = ((System.Windows.Controls.Button)(target));
            return;
            case 62:
            this.expectedArgsValueTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 63:
            this.expectedArgsValueListView = ((System.Windows.Controls.ListView)(target));
            return;
            case 64:
            this.expectedUsersTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 65:
            this.usersGroupBox = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 66:
            this.expectedUsersDescriptionTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 67:
            this.expectedUsersProcessTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 68:
            this.expectedUsersProcessListView = ((System.Windows.Controls.ListView)(target));
            return;
            case 69:
            this.expectedUsersProcessTextBox = ((ElleRia.Controls.WatermarkTextBox)(target));
            return;
            case 70:
            this.expectedUsersProcessButton = ((System.Windows.Controls.Button)(target));
            return;
            case 71:
            this.expectedUsersValueTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 72:
            this.expectedUsersValueListView = ((System.Windows.Controls.ListView)(target));
            return;
            case 73:
            this.expectedPathsTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 74:
            this.pathsGroupBox = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 75:
            this.expectedPathsDescriptionTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 76:
            this.expectedPathsProcessTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 77:
            this.expectedPathsProcessListView = ((System.Windows.Controls.ListView)(target));
            return;
            case 78:
            this.expectedPathsProcessTextBox = ((ElleRia.Controls.WatermarkTextBox)(target));
            return;
            case 79:
            this.expectedPathsProcessButton = ((System.Windows.Controls.Button)(target));
            return;
            case 80:
            this.expectedPathsValueTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 81:
            this.expectedPathsValueListView = ((System.Windows.Controls.ListView)(target));
            return;
            case 82:
            this.suspiciousImportsTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 83:
            this.importsGroupBox = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 84:
            this.suspiciousImportsDescriptionTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 85:
            this.suspiciousImportsGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 86:
            this.suspiciousImportsTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 87:
            this.suspiciousImportsListView = ((System.Windows.Controls.ListView)(target));
            return;
            case 88:
            this.suspiciousImportsTextBox = ((ElleRia.Controls.WatermarkTextBox)(target));
            return;
            case 89:
            this.suspiciousImportsButton = ((System.Windows.Controls.Button)(target));
            return;
            case 90:
            this.suspiciousImportValuesGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 91:
            this.supiciousImportsDescriptionTitleTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 92:
            this.supiciousImportsDescriptionTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 93:
            this.supiciousImportsValueTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 94:
            this.suspiciousImportsValueListView = ((System.Windows.Controls.ListView)(target));
            return;
            case 95:
            this.suspiciousHandlesTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 96:
            this.handlesGroupBox = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 97:
            this.suspiciousHandlesDescriptionTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 98:
            this.suspiciousHandlesGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 99:
            this.suspiciousHandlesTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 100:
            this.suspiciousHandlesButton = ((System.Windows.Controls.Button)(target));
            return;
            case 101:
            this.suspiciousHandlesListView = ((System.Windows.Controls.ListView)(target));
            return;
            case 102:
            this.editHandleGridBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 103:
            this.editHandleGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 104:
            this.editHandleSubtitleGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 105:
            this.editHandleCommitButton = ((System.Windows.Controls.Button)(target));
            return;
            case 106:
            this.editHandleCancelButton = ((System.Windows.Controls.Button)(target));
            return;
            case 107:
            this.suspiciousHandleValueTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 108:
            this.suspiciousHandleValueTextBox = ((ElleRia.Controls.WatermarkTextBox)(target));
            return;
            case 109:
            this.suspiciousHandleRegexTextBlock = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 110:
            this.suspiciousHandleTypeTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 111:
            this.suspiciousHandleTypeComboBox = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 112:
            this.suspiciousHandleProcessTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 113:
            this.suspiciousHandleProcessTextBox = ((ElleRia.Controls.WatermarkTextBox)(target));
            return;
            case 114:
            this.suspiciousHandleDescriptionTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 115:
            this.suspiciousHandleDescriptionTextBox = ((ElleRia.Controls.WatermarkTextBox)(target));
            return;
            case 116:
            this.viewHandleGridBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 117:
            this.viewHandleGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 118:
            this.viewHandleSubtitleGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 119:
            this.editHandleStartButton = ((System.Windows.Controls.Button)(target));
            return;
            case 120:
            this.viewHandleValueTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 121:
            this.viewHandleValueTextBox = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 122:
            this.viewHandleRegexTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 123:
            this.viewHandleTypeTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 124:
            this.viewHandleTypeComboBox = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 125:
            this.viewHandleProcessTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 126:
            this.viewHandleProcessTextBox = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 127:
            this.viewHandleDescriptionTextBlock = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 128:
            this.viewHandleDescriptionTextBox = ((System.Windows.Controls.TextBlock)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
