/*
 * Holds a selectable flag for one entry in a unique-value filter list and announces changes to it.
 * Changing Selected raises PropertyChanging, then SelectionUpdated, then PropertyChanged, and
 * derived classes route their own property notifications through the same methods.
 */
using System;
using System.ComponentModel;
using BelbeVia.UI.ViewModel;
using System.Windows;

namespace BelbeVia.UI.ViewModel
{
	public abstract class UniqueFieldFilterViewModel : INotifyPropertyChanged, INotifyPropertyChanging
	{
		private bool _selected;

		public bool Selected
		{
			get
			{
				return _selected;
			}
			set
			{
				// Assigning the current value raises nothing, so setting the same state twice
				// causes no SelectionUpdated.
				if (value != _selected)
				{
					OnPropertyChanging("Selected");
					_selected = value;
					OnPropertyChanged("Selected");
				}
			}
		}

		#region OnSelectionUpdated

		/// <summary>
		/// Did the selection of this entry get changed or created?
		/// </summary>
		public event EventHandler SelectionUpdated;

		protected virtual void OnSelectionUpdated()
		{
			// Copying the delegate first means a subscriber that detaches after the null check
			// cannot cause a null invocation.
			var handler = SelectionUpdated;
			if (handler == null)
			{
				return;
			}
			handler(this, EventArgs.Empty);
		}

		#endregion OnSelectionUpdated

		#region INotifyPropertyChanging Members

		public event PropertyChangingEventHandler PropertyChanging;

		protected virtual void OnPropertyChanging(string property)
		{
			var handler = PropertyChanging;
			if (handler == null) return;
			handler(this, new PropertyChangingEventArgs(property));
		}

		#endregion INotifyPropertyChanging Members

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string property)
		{
			// Only the "Selected" name triggers SelectionUpdated, and it runs before
			// PropertyChanged listeners. Every other name goes straight to PropertyChanged.
			switch (property)
			{
				case "Selected":
					OnSelectionUpdated();
					break;
			}
			var handler = PropertyChanged;
			if (handler == null) return;
			handler(this, new PropertyChangedEventArgs(property));
		}
		#endregion
	}
}
