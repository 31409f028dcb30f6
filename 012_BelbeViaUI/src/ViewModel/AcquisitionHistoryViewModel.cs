using System.Windows;

using BelbeVia.Core;
using BelbeVia.Data;
using BelbeVia.UI.Commands;
using BelbeVia.UI.ViewModel.Properties;


namespace BelbeVia.UI.ViewModel
{
	/// <summary>
	/// View model of the acquisition history window.
	/// </summary>		
	public class AcquisitionHistoryViewModel : UserViewModel
	{
		#region Overriden properties.

		/// <summary>
		/// Does a clean up and refreshes data.
		/// </summary>
		public virtual void Refresh()
		{
			// Make sure we are not null.
			if (Manager == null || Manager.AcquisitionManager == null || Manager.AcquisitionManager.History == null)
				return;

			// Go through all entries in the history.
			foreach (AcquisitionEntry e in Manager.AcquisitionManager.History)
			{
				// Check the ouput directory.
				// If not set, refresh the status.
				e.CheckIfOutputDirectoryIsValid();
			}
		}

		#endregion

		#region Properties. WindowState

		/// <summary>
		/// Windows property.
		/// </summary>
		public WindowState WindowState
		{
			get { return windowState; }
			set
			{
				// Setting the same value raises no change events, so unchanged values never
				// trigger a settings save.
				if (value != windowState)
				{
					OnPropertyChanging("WindowState");
					windowState = value;
					OnPropertyChanged("WindowState");
				}
			}
		}

		/// <summary>
		/// Each window property starts from the saved settings, so the window reopens with the last
		/// saved state, size and position.
		/// </summary>
		private WindowState windowState = ViewSettings.Default.AcquisitionDialogState;

		#endregion

		#region Properties. WindowHeight

		/// <summary>
		/// Windows property.
		/// </summary>
		public double WindowHeight
		{
			get { return windowHeight; }
			set
			{
				if (value != windowHeight)
				{
					OnPropertyChanging("WindowHeight");
					windowHeight = value;
					OnPropertyChanged("WindowHeight");
				}
			}
		}

		private double windowHeight = ViewSettings.Default.AcquisitionDialogHeight;

		#endregion

		#region Properties. WindowWidth

		/// <summary>
		/// Windows property.
		/// </summary>
		public double WindowWidth
		{
			get { return windowWidth; }
			set
			{
				if (value != windowWidth)
				{
					OnPropertyChanging("WindowWidth");
					windowWidth = value;
					OnPropertyChanged("WindowWidth");
				}
			}
		}


		private double windowWidth = ViewSettings.Default.AcquisitionDialogWidth;

		#endregion

		#region Properties. WindowTop

		/// <summary>
		/// Windows property.
		/// </summary>
		public double WindowTop
		{
			get { return windowTop; }
			set
			{
				if (value != windowTop)
				{
					OnPropertyChanging("WindowTop");
					windowTop = value;
					OnPropertyChanged("WindowTop");
				}
			}
		}

		private double windowTop = ViewSettings.Default.AcquisitionDialogTop;

		#endregion

		#region Properties. WindowLeft

		/// <summary>
		/// Windows property.
		/// </summary>
		public double WindowLeft
		{
			get { return windowLeft; }
			set
			{
				if (value != windowLeft)
				{
					OnPropertyChanging("WindowLeft");
					windowLeft = value;
					OnPropertyChanged("WindowLeft");
				}
			}
		}

		private double windowLeft = ViewSettings.Default.AcquisitionDialogLeft;

		#endregion

		#region Events.

		/// <summary>
		/// Catch all property change events.
		/// </summary>
		/// <param name="property"></param>
		protected override void OnPropertyChanged(string property)
		{
			// Any of the five window properties changing saves all five at once; a drag or resize
			// therefore saves once per changed property.
			switch (property)
			{
				case "WindowState":
				case "WindowHeight":
				case "WindowWidth":
				case "WindowTop":
				case "WindowLeft":
					// Settings are written before the base notification runs, so listeners see the
					// values already stored.
					OnWindowSettingsChanged();
					break;
				default:
					break;
			}

			// Call base implementation.
			base.OnPropertyChanged(property);
		}

		/// <summary>
		/// Saves the window settings.
		/// </summary>
		protected virtual void OnWindowSettingsChanged()
		{
			// The settings are shared with the settings upgrade code, so writes and Save run under
			// its mutex to avoid interleaving with an upgrade.
			lock (SettingsUpgradeUtil.SettingsMutex)
			{
				ViewSettings.Default.AcquisitionDialogState = WindowState;
				ViewSettings.Default.AcquisitionDialogHeight = WindowHeight;
				ViewSettings.Default.AcquisitionDialogWidth = WindowWidth;
				ViewSettings.Default.AcquisitionDialogTop = WindowTop;
				ViewSettings.Default.AcquisitionDialogLeft = WindowLeft;
				ViewSettings.Default.Save();
			}

		}

		#endregion
	}
}
