/*
 * Describes one user entry in a unique-value filter list by username, SID and SID type. Each
 * setter skips equal text and otherwise raises changing and changed notifications. These go first
 * through the base class methods and events, then through this class's own events of the same
 * name. The Selected flag stays in the base class and notifies only through the base events.
 */
using System.ComponentModel;

namespace BelbeVia.UI.ViewModel
{
	public class UniqueUsernameFilterViewModel : UniqueFieldFilterViewModel
	{
		public UniqueUsernameFilterViewModel()
		{
		}

		/// <summary>
		/// Arguments pass through the setters, so a null argument equals the null starting field
		/// and raises nothing.
		/// </summary>
		public UniqueUsernameFilterViewModel(string username, string sid, string sidtype)
		{
			Username = username;
			Sid = sid;
			SidType = sidtype;
		}

		private string _username;
		public string Username
		{
			get
			{
				return _username;
			}
			set
			{
				// String != compares text, not references, so an equal username raises no events.
				if (value != _username)
				{
					OnPropertyChanging("Username");
					_username = value;
					OnPropertyChanged("Username");
				}
			}
		}

		private string _sid;
		public string Sid
		{
			get
			{
				return _sid;
			}
			set
			{
				if (value != _sid)
				{
					OnPropertyChanging("Sid");
					_sid = value;
					OnPropertyChanged("Sid");
				}
			}
		}

		private string _sidType;
		public string SidType
		{
			get
			{
				return _sidType;
			}
			set
			{
				if (value != _sidType)
				{
					OnPropertyChanging("SidType");
					_sidType = value;
					OnPropertyChanged("SidType");
				}
			}
		}

		#region INotifyPropertyChanging Members

		public event PropertyChangingEventHandler PropertyChanging;

		protected virtual void OnPropertyChanging(string property)
		{
			base.OnPropertyChanging(property);
			var handler = PropertyChanging;
			if (handler == null) return;
			handler(this, new PropertyChangingEventArgs(property));
		}

		#endregion INotifyPropertyChanging Members

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string property)
		{
			// Calling base first lets base-event listeners run before listeners on this class's
			// PropertyChanged.
			base.OnPropertyChanged(property);
			var handler = PropertyChanged;
			if (handler == null) return;
			handler(this, new PropertyChangedEventArgs(property));
		}
		#endregion
	}
}
