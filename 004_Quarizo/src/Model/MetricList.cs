/*
 * Wraps a list of Metric objects as the "metrics" XML root in the ioc namespace, and raises
 * PropertyChanged when the list itself is replaced.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Quarizo.Model {
  [XmlRoot("metrics", Namespace = "http://schemas.quarizo.com/2010/ioc")]
  public class MetricList : INotifyPropertyChanged {

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion


    private List<Metric> _Metrics;

    [XmlElement("metric")]
    public List<Metric> Metrics {
      get { return _Metrics; }

      // Only assigning a new list raises the event; adding or removing items through the getter
      // does not.
      set {

        _Metrics = value;
        var handler = PropertyChanged;
        if (handler != null) handler( this, new PropertyChangedEventArgs(System.Reflection.MethodInfo.GetCurrentMethod().Name.Remove(0,4)) );
      }
    }

  }
}
