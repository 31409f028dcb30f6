using System;
using System.ComponentModel;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// One option in a checkbox list, tagged with an audit type. Every setter raises
    /// PropertyChanging before the assignment and PropertyChanged after it, and raises neither when
    /// the value is the same.
    /// </summary>
    public class CheckboxSelection : System.ComponentModel.INotifyPropertyChanged, System.ComponentModel.INotifyPropertyChanging
    {
        #region Fields
        int index;
        string name;        
        object optionValue;
        bool isChecked;
        private AuditType auditType;		
		#endregion

		#region Contructor
        public CheckboxSelection(int index, string name, object value, AuditType type)
        {            
            // No handler can be attached yet, so these setters raise no events.
            this.Index = index;
            this.Name = name;
            this.AuditType = type;
            this.OptionValue = value;
        }        
        #endregion

        #region Properties

        public int Index
        {
            get { return index; }
            set
            {
                if (value != index)
                {
                    OnPropertyChanging("Index");
                    index = value;
                    OnPropertyChanged("Index");
                }
            }
        }
        
        public string Name
        {
            get { return name; }
            set
            {
                // String inequality compares text, so assigning an equal string raises nothing.
                if (value != name)
                {
                    OnPropertyChanging("Name");
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public object OptionValue
        {
            get { return optionValue; }
            set
            {
                // Object inequality compares references, so two separately boxed 1 values count as
                // a change and raise both events.
                if (value != optionValue)
                {
                    OnPropertyChanging("OptionValue");
                    optionValue = value;
                    OnPropertyChanged("OptionValue");
                }
            }
        }

        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                if (value != isChecked)
                {
                    OnPropertyChanging("IsChecked");
                    isChecked = value;
                    OnPropertyChanged("IsChecked");
                }
            }
        }

        public AuditType AuditType
        {
            get { return auditType; }
            set
            {
                if (value != auditType)
                {
                    OnPropertyChanging("AuditType");
                    auditType = value;
                    OnPropertyChanged("AuditType");
                }
            }
        }

        #endregion

        #region Methods

        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Sends a notification of a function value change, if any functions are registered to receive such notices.
        /// </summary>
        /// <remarks>
        /// A PropertyChanging event is sent only once regardless of the number of functions that are registered.
        /// </remarks>
        /// <param name="property">A String of the name of the member that is changing.</param>
        /// <event cref="PropertyChanging">PropertyChanging</event>
        protected virtual void OnPropertyChanging(string property)
        {
            // The handler is copied to a local, so a handler removed on another thread between the
            // null check and the call cannot cause a NullReferenceException.
            PropertyChangingEventHandler propertyChanging = PropertyChanging;
            if (propertyChanging != null)
                propertyChanging(this, new PropertyChangingEventArgs(property));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sends a notification of a function value change, if any functions are registered to receive such notices.
        /// </summary>
        /// <remarks>
        /// A PropertyChanged event is sent only once regardless of the number of functions that are registered.
        /// </remarks>
        /// <param name="property">A String of the name of the member that has been changed.</param>
        /// <event cref="PropertyChanged">PropertyChanged</event>
        protected virtual void OnPropertyChanged(string property)
        {
            // The handler is copied to a local for the same reason as in OnPropertyChanging.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(property));
        }
        #endregion
    }
}
