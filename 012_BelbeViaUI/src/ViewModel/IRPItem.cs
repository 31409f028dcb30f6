/*
 * Holds one row's name and address for grid display and raises change events around each property
 * change. Setting IRPAddress also recomputes IRPHexAddress through a hex converter, so the address
 * and its text form stay in step. Every setter fires PropertyChanging before storing and
 * PropertyChanged after, and only when the value differs.
 */
using System;
using System.ComponentModel;
using System.Text;
using BelbeVia.UI.ValueConverters;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// Represents row in grid/row/cell view
    /// </summary>
    public class IRPItem : System.ComponentModel.INotifyPropertyChanging, System.ComponentModel.INotifyPropertyChanged
    {
        private string irpName;
        private long? irpAddress;
        private string irpHexAddress;
        private HexConverter converter = new HexConverter();

        public string IRPName
        {
            get { return irpName; }
            set
            {
                if( value != irpName)
                {
                    this.OnPropertyChanging("IRPName");
                    irpName = value;
                    OnPropertyChanged("IRPName");
                }
            }
        }

        public long? IRPAddress
        {
            get { return irpAddress; }
            set
            {
                // The lifted comparison treats two nulls as equal, so clearing an already null
                // address raises no events.
                if( value != irpAddress)
                {
                    OnPropertyChanging("IRPAddress");
                    irpAddress = value;
                    OnPropertyChanged("IRPAddress");
                }
            }
        }

        /// <summary>
        /// Runs from OnPropertyChanged before the IRPAddress event is raised, so listeners see the
        /// IRPHexAddress events first. The converter result is kept only if it is a string;
        /// otherwise the hex text becomes null.
        /// </summary>
        protected virtual void OnIRPAddressChanged()
        {
            IRPHexAddress = converter.Convert(IRPAddress, typeof(string), null, null) as string;
        }

        public string IRPHexAddress
        {
            get { return irpHexAddress; }
            set
            {
                if( value != irpHexAddress)
                {
                    OnPropertyChanging("IRPHexAddress");
                    irpHexAddress = value;
                    OnPropertyChanged("IRPHexAddress");
                }
            }
        }

        #region INotifyPropertyChanging
        public event PropertyChangingEventHandler PropertyChanging;

        protected virtual void OnPropertyChanging(string property)
        {
            // Copying the event to a local keeps a handler removed between the null check and the
            // call from causing a null invocation.
            var pc = PropertyChanging;
            if( pc != null )
            {
                pc(this, new PropertyChangingEventArgs(property));
            }
        }
        #endregion

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string property)
        {
            // Only IRPAddress has a dependent property; other names go straight to the event. An
            // override that skips the base call loses the hex update.
            switch( property )
            {
                case "IRPAddress":
                    OnIRPAddressChanged();
                    break;
            }

            var pc = PropertyChanged;
            if( pc != null)
            {
                pc(this, new PropertyChangedEventArgs(property));
            }
        }

    }


}
