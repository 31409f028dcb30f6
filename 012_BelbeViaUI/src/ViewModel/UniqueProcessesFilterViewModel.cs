/*
 * Describes one process entry in a unique-value filter list by id, name, arguments, path and an
 * optional score. Each setter skips equal values and otherwise calls this class's
 * OnPropertyChanging and OnPropertyChanged. These run the base class versions first, raising the
 * base events, and then raise this class's own events of the same name. Selected is set in the
 * base class, whose setter calls the base methods, so its change reaches only the base events.
 */
using System.Collections.Generic;
using System.ComponentModel;
using BelbeVia.UI.ViewModel;
using System.Windows;

namespace BelbeVia.UI.ViewModel
{
	#region UniqueFieldFilterViewModels

	public class UniqueProcessesFilterViewModel : UniqueFieldFilterViewModel
	{
		public UniqueProcessesFilterViewModel()
		{
		}

		/// <summary>
		/// Values pass through the setters. On a new instance no handler is attached yet, and a
		/// null score or null string equals the field's null starting value, so those raise
		/// nothing.
		/// </summary>
		public UniqueProcessesFilterViewModel(long? pid, string name, string args, string path, long? score=null)
		{
			Pid = pid;
			ProcessName = name;
			Arguments = args;
			Path = path;
			Score = score;
		}

		private long? _pid;
		public long? Pid
		{
			get
			{
				return _pid;
			}
			set
			{
				// Checking HasValue as well as the defaulted value makes a switch between null and
				// 0 count as a change. For example, going from null to 0 gives 0 == 0 but HasValue
				// false vs true, so events fire, while null to null fires nothing.
				if (value.GetValueOrDefault() != _pid.GetValueOrDefault() || (value.HasValue != _pid.HasValue))
				{
					OnPropertyChanging("Pid");
					_pid = value;
					OnPropertyChanged("Pid");
				}
			}
		}

		private string _processName;
		public string ProcessName
		{
			get
			{
				return _processName;
			}
			set
			{
				// String != compares text, so assigning an equal string from another instance
				// raises no events.
				if (value != _processName)
				{
					OnPropertyChanging("ProcessName");
					_processName = value;
					OnPropertyChanged("ProcessName");
				}
			}
		}

		private string _arguments;
		public string Arguments
		{
			get
			{
				return _arguments;
			}
			set
			{
				if (value != _arguments)
				{
					OnPropertyChanging("Arguments");
					_arguments = value;
					OnPropertyChanged("Arguments");
				}
			}
		}

		private string _path;
		public string Path
		{
			get
			{
				return _path;
			}
			set
			{
				if (value != _path)
				{
					OnPropertyChanging("Path");
					_path = value;
					OnPropertyChanged("Path");
				}
			}
		}

		private long? _score;
		public long? Score
		{
			get
			{
				return _score;
			}
			set
			{
				// This uses the same null-aware comparison as Pid, so null and 0 are told apart.
				if (value.GetValueOrDefault() != _score.GetValueOrDefault() || (value.HasValue != _score.HasValue))
				{
					OnPropertyChanging("Score");
					_score = value;
					OnPropertyChanged("Score");
				}
			}
		}

		#region INotifyPropertyChanging Members

		public event PropertyChangingEventHandler PropertyChanging;

		protected virtual void OnPropertyChanging(string property)
		{
			// Base events fire before this class's PropertyChanging, so listeners on the base
			// event see the change first.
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
			base.OnPropertyChanged(property);
			var handler = PropertyChanged;
			if (handler == null) return;
			handler(this, new PropertyChangedEventArgs(property));
		}
		#endregion
	}

	#endregion

}
