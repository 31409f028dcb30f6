/*
 * Wraps a data point's on/off flag and time window for binding. Assigning DataPoint copies its
 * values into Enabled and Window, and edits stay local until SaveToDataPoint writes them back.
 * Each setter raises its changing and changed notifications only when the value differs.
 */
using System;
using System.ComponentModel;
using BelbeVia.UI.ViewModel.Commands;

namespace BelbeVia.UI.ViewModel
{
	public class TimeWrinkleDataPointViewModel : UserViewModel, INotifyPropertyChanged, INotifyPropertyChanging
	{
		private TimeWrinkleDataPoint dataPoint;

		public TimeWrinkleDataPoint DataPoint
		{
			get
			{
				return this.dataPoint;
			}
			set
			{
				// Assigning an equal point raises no events and skips the refresh.
				if (value != this.dataPoint)
				{
					this.OnPropertyChanging("DataPoint");
					this.dataPoint = value;
					this.OnPropertyChanged("DataPoint");
				}
			}
		}

		protected virtual void OnDataPointChanged()
		{
			RefreshFromDataPoint();
		}

		public virtual void RefreshFromDataPoint()
		{
			if (DataPoint == null)
				return;
			Enabled = DataPoint.Enabled;
			// Only the upper span is read, but saving writes Window to both spans, so a differing
			// lower span is overwritten on the next save.
			Window = DataPoint.UpperTimeSpan;
		}
		public virtual void SaveToDataPoint()
		{
			if (DataPoint == null)
				return;
			DataPoint.Enabled = this.Enabled;
			DataPoint.UpperTimeSpan = this.Window;
			DataPoint.LowerTimeSpan = this.Window;
		}

		private bool enabled;
		public bool Enabled
		{
			get
			{
				return this.enabled;
			}
			set
			{
				if (value != this.enabled)
				{
					this.OnPropertyChanging("Enabled");
					this.enabled = value;
					this.OnPropertyChanged("Enabled");
				}
			}
		}

		private TimeSpan window;
		public TimeSpan Window
		{
			get
			{
				return this.window;
			}
			set
			{
				if (value != this.window)
				{
					this.OnPropertyChanging("Window");
					this.window = value;
					this.OnPropertyChanged("Window");
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;

		protected virtual void OnPropertyChanging(string property)
		{
			// Copying the event to a local keeps a handler removed after the null check from
			// causing a null call.
			PropertyChangingEventHandler handler = this.PropertyChanging;
			if (handler == null)
				return;
			handler(this, new PropertyChangingEventArgs(property));
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string property)
		{
			if (property == "DataPoint")
			{
				// The refresh runs before PropertyChanged fires, so subscribers already see
				// Enabled and Window taken from the new point.
				OnDataPointChanged();
			}
			PropertyChangedEventHandler handler = this.PropertyChanged;
			if (handler == null)
				return;
			handler(this, new PropertyChangedEventArgs(property));
		}
	}
}
