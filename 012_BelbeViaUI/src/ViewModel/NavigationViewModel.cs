/*
 * Holds the navigation pane's state: the selected node, the selected investigative step, the home
 * tab it maps to, the pinned flag and the splitter width. Each property setter raises change
 * notifications only when the value differs. The overridden OnPropertyChanging and
 * OnPropertyChanged dispatch by property name to side effects before the base notification is
 * raised. The pinned flag and splitter width are read from ViewSettings when the instance is
 * created and written back under the settings mutex when they change. UnpinPaneCommand toggles
 * pinning and swaps the splitter width with a remembered value while saving of the width is
 * suppressed.
 */
using System;
using System.Reflection;
using log4net;
using BelbeVia.Core;
using BelbeVia.UI.ViewModel.Properties;


namespace BelbeVia.UI.ViewModel
{
	public class NavigationViewModel : UserViewModel
	{
		public const string HomeTab_Host         = "Host";
		public const string HomeTab_IOCReports   = "IOC Reports";
		public const string HomeTab_NotCollected = "Not Collected";
		
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private BelbeVia.Data.IDatabaseInterface database;

		public BelbeVia.Data.IDatabaseInterface Database
		{
			get { return database; }

			set
			{
				if (value != database)
				{
					OnPropertyChanging("Database");
					database = value;
					OnPropertyChanged("Database");
				}
			}
		}

		public NavigationViewModel()
		{
			// Construction throws ApplicationException unless a manager and a current session
			// exist; the database is taken from that session once, here.
			if (((Manager == null) ||
			     (Manager.CurrentSession == null)))
			{
				throw new ApplicationException("Database not available");
			}

			Database = Manager.CurrentSession.Database;
		}

		#region SplitterDistance

		/// <summary>
		/// Set only while UnpinPaneCommand runs, so the widths it assigns are not written to
		/// ViewSettings.
		/// </summary>
		protected bool SuppressSaveSplitterDistance;

		/// <summary>
		/// An unpinned pane starts at Auto width; only a pinned pane starts at the saved width.
		/// </summary>
		private System.Windows.GridLength splitterDistance =
			ViewSettings.Default.IsPinned ? ViewSettings.Default.SplitterDistance : new System.Windows.GridLength(1, System.Windows.GridUnitType.Auto);

		public System.Windows.GridLength SplitterDistance
		{
			get
			{
				return splitterDistance;
			}

			set
			{
				if (value != splitterDistance)
				{
					OnPropertyChanging("SplitterDistance");
					splitterDistance = value;
					OnPropertyChanged("SplitterDistance");
				}
			}
		}

		protected virtual void OnSplitterDistanceChanged()
		{
			if (SuppressSaveSplitterDistance)
			{
				return;
			}

			// The settings mutex serialises this write with the other ViewSettings save below for
			// IsPinned.
			lock (SettingsUpgradeUtil.SettingsMutex)
			{
				ViewSettings.Default.SplitterDistance = SplitterDistance;
				ViewSettings.Default.Save();
			}
		}

		/// <summary>
		/// Always starts at the saved width, so pinning after a start in the unpinned state brings
		/// that width back.
		/// </summary>
		private System.Windows.GridLength restoreSplitterDistance = ViewSettings.Default.SplitterDistance;

		public System.Windows.GridLength RestoreSplitterDistance
		{
			get
			{
				return restoreSplitterDistance;
			}

			set
			{
				if (value != restoreSplitterDistance)
				{
					OnPropertyChanging("RestoreSplitterDistance");
					restoreSplitterDistance = value;
					OnPropertyChanged("RestoreSplitterDistance");
				}
			}
		}

		#endregion

		#region RootNode

		private RootNavigationNodeViewModel rootNode;

		public RootNavigationNodeViewModel RootNode
		{
			get
			{
				return rootNode;
			}

			set
			{
				if (value != rootNode)
				{
					OnPropertyChanging("RootNode");
					rootNode = value;
					OnPropertyChanged("RootNode");
				}
			}
		}

		#endregion

		#region SelectedItem

		private INavigationNodeViewModel selectedItem;

		public INavigationNodeViewModel SelectedItem
		{
			get
			{
				return selectedItem;
			}

			set
			{
				if (value != selectedItem)
				{
					OnPropertyChanging("SelectedItem");
					selectedItem = value;
					OnPropertyChanged("SelectedItem");
				}
			}
		}

		public event System.EventHandler SelectedItemChanged;

		/// <summary>
		/// The host tab is updated before SelectedItemChanged is raised, so handlers already see
		/// the matching SelectedHostTab.
		/// </summary>
		protected virtual void OnSelectedItemChanged()
		{
			ProcessSelectedHostTab();

			var eh = SelectedItemChanged;

			if (eh != null)
			{
				eh(this, System.EventArgs.Empty);
			}
		}

		/// <summary>
		/// Maps the selected node's display name to a tab by exact string match against the
		/// HomeTab_ constants. For example, a node named "IOC Reports" selects
		/// HomeTabNames.IOCReports.
		/// </summary>
		private void ProcessSelectedHostTab()
		{
			// A cleared selection, like names that are not listed, leaves the tab unchanged.
			switch (SelectedItem != null ? SelectedItem.DisplayName : null)
			{
				case HomeTab_Host:
					SelectedHostTab = HomeTabNames.Host;
					return;

				case HomeTab_IOCReports:
					SelectedHostTab = HomeTabNames.IOCReports;
					return;

				case HomeTab_NotCollected:
					SelectedHostTab = HomeTabNames.NotCollected;
					return;
			}
		}
		#endregion

		#region SelectedInvestigativeStep

		private INavigationNodeViewModel selectedInvestigativeStep;

		public INavigationNodeViewModel SelectedInvestigativeStep
		{
			get
			{
				return selectedInvestigativeStep;
			}

			set
			{
				if (value != selectedInvestigativeStep)
				{
					OnPropertyChanging("SelectedInvestigativeStep");
					selectedInvestigativeStep = value;
					OnPropertyChanged("SelectedInvestigativeStep");
				}
			}
		}

		/// <summary>
		/// Runs from OnPropertyChanging before the field is replaced, so the outgoing step is the
		/// one that gets IsSelected set to false.
		/// </summary>
		protected virtual void OnSelectedInvestigativeStepChanging()
		{
			if (SelectedInvestigativeStep != null)
			{
				SelectedInvestigativeStep.IsSelected = false;
			}
		}

		public event System.EventHandler SelectedInvestigativeStepChanged;

		protected virtual void OnSelectedInvestigativeStepChanged()
		{
			// The step view is shown exactly while a step is selected.
			ShowInvestigativeStepView = (SelectedInvestigativeStep != null);

			var eh = SelectedInvestigativeStepChanged;

			if (eh != null)
			{
				eh(this, System.EventArgs.Empty);
			}
		}

		#endregion

		#region ShowInvestigativeStepView

		private bool showInvestigativeStepView;

		public bool ShowInvestigativeStepView
		{
			get
			{
				return showInvestigativeStepView;
			}

			set
			{
				if (value != showInvestigativeStepView)
				{
					OnPropertyChanging("ShowInvestigativeStepView");
					showInvestigativeStepView = value;
					OnPropertyChanged("ShowInvestigativeStepView");
				}
			}
		}

		#endregion

		#region SelectedHostTab

		public enum HomeTabNames
		{
			Host,
			IOCReports,
			NotCollected
		}
		
		/// <summary>
		/// Host is the enum's first member, so the tab reads as Host until a node selects another.
		/// </summary>
		private HomeTabNames selectedHostTab;

		public HomeTabNames SelectedHostTab
		{
			get
			{
				return selectedHostTab;
			}

			set
			{
				if (value != selectedHostTab)
				{
					OnPropertyChanging("SelectedHostTab");
					selectedHostTab = value;
					OnPropertyChanged("SelectedHostTab");
				}
			}
		}

		#endregion

		#region PropertyChanging / PropertyChanged

		protected override void OnPropertyChanging(string property)
		{
			// The side effect for the changing notification runs before the base raises it.
			switch (property)
			{
				case "SelectedInvestigativeStep":
					OnSelectedInvestigativeStepChanging();
					break;
			}

			base.OnPropertyChanging(property);
		}

		protected override void OnPropertyChanged(string property)
		{
			// Each side effect runs before the base raises PropertyChanged for the triggering
			// property. For SelectedItem, the SelectedHostTab notification therefore comes first
			// when the tab changes.
			switch (property)
			{
				case "SelectedItem":
					OnSelectedItemChanged();
					break;

				case "SelectedInvestigativeStep":
					OnSelectedInvestigativeStepChanged();
					break;

				case "SplitterDistance":
					OnSplitterDistanceChanged();
					break;

				case "IsPinned":
					OnIsPinnedChanged();
					break;
			}

			base.OnPropertyChanged(property);
		}

		#endregion

		#region IsPinned

		private bool isPinned = ViewSettings.Default.IsPinned;

		public bool IsPinned
		{
			get
			{
				return isPinned;
			}

			set
			{
				if (value != isPinned)
				{
					OnPropertyChanging("IsPinned");
					isPinned = value;
					OnPropertyChanged("IsPinned");
				}
			}
		}

		/// <summary>
		/// Every change of the pinned flag is saved at once, including the toggle made by
		/// UnpinPaneCommand, which does not suppress it.
		/// </summary>
		protected virtual void OnIsPinnedChanged()
		{
			lock (SettingsUpgradeUtil.SettingsMutex)
			{
				ViewSettings.Default.IsPinned = IsPinned;
				ViewSettings.Default.Save();
			}
		}

		#endregion

		#region UnpinPaneCommand

		private UnpinPaneViewModelCommand unpinPaneCommand;

		public UnpinPaneViewModelCommand UnpinPaneCommand
		{
			get
			{
				// Created on first access and reused afterwards.
				if (unpinPaneCommand == null)
				{
					unpinPaneCommand = new UnpinPaneViewModelCommand(this);
				}

				return unpinPaneCommand;
			}
		}

		public class UnpinPaneViewModelCommand : UserViewModelCommand
		{
			public UnpinPaneViewModelCommand(UserViewModel viewModel) : base(viewModel)
			{
				IsManaged        = false;
				IsSilent         = true;
				RunAsynchronously = false;
			}

			public override bool CanExecute(object parameter)
			{
				return base.CanExecute(parameter);
			}

			protected override void ExecuteCommand(object parameter)
			{
				var navigationViewModel = ViewModel as NavigationViewModel;
				if (navigationViewModel == null)
				{
					return;
				}

				// For example, pinned at 250 pixels, execution saves IsPinned as false, moves 250
				// into RestoreSplitterDistance and sets Auto. With saving suppressed, ViewSettings
				// still holds 250, which the next start loads as the restore width. Executing
				// again pins and puts 250 back.
				navigationViewModel.SuppressSaveSplitterDistance = true;
				navigationViewModel.IsPinned = !navigationViewModel.IsPinned;

				if (navigationViewModel.IsPinned)
				{
					navigationViewModel.SplitterDistance = navigationViewModel.RestoreSplitterDistance;
				}
				else
				{
					navigationViewModel.RestoreSplitterDistance = navigationViewModel.SplitterDistance;
					navigationViewModel.SplitterDistance        = new System.Windows.GridLength(1, System.Windows.GridUnitType.Auto);
				}

				// Cleared again so later width changes made by the user are saved.
				navigationViewModel.SuppressSaveSplitterDistance = false;
			}

			/// <summary>
			/// Nothing is done on completion.
			/// </summary>
			protected override void ExecuteCommandCompleted()
			{
			}
		}

		#endregion
	}
}
