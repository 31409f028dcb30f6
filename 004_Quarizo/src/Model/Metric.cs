/*
 * Holds one named metric value and its source, read and written as a "metric" XML element in the
 * ioc namespace with src, name and value attributes. Each setter stores the new value and then
 * raises PropertyChanged with the name of the property that changed.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Quarizo.Model
{
    [XmlRoot("metric", Namespace = "http://schemas.quarizo.com/2010/ioc")]
    public class Metric : INotifyPropertyChanged
    {
        private string _Source;

        [XmlAttribute("src")]
        public string Source
        {
            get { return _Source; }
            set
            {
                _Source = value;
                // Copying the event to a local first means a handler removed between the null
                // check and the call cannot cause a null invocation.
                var handler = PropertyChanged;
                // Inside a setter the current method is named like "set_Source", so removing the
                // first four characters yields "Source", the name the event reports.
                if (handler != null) handler(this, new PropertyChangedEventArgs(System.Reflection.MethodInfo.GetCurrentMethod().Name.Remove(0, 4)));
            }
        }

        private string _Name;

        [XmlAttribute("name")]
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs(System.Reflection.MethodInfo.GetCurrentMethod().Name.Remove(0, 4)));
            }
        }

        private float _Value;

        [XmlAttribute("value")]
        public float Value
        {
            get { return _Value; }
            set
            {
                _Value = value;
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs(System.Reflection.MethodInfo.GetCurrentMethod().Name.Remove(0, 4)));
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
