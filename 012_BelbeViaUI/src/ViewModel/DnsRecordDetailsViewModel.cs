using BelbeVia.Data;
using System;

namespace BelbeVia.UI.ViewModel
{
  /// <summary>
  /// Shows the type of a single DNS record description.
  /// </summary>
  public class DnsRecordDetailsViewModel : UserViewModel
  {
    public DnsRecordDetailsViewModel(DnsRecordTypeDescription recordDes)
    {
      RecordDescription = recordDes;
      OnRecordDescriptionChanged();
    }

    private DnsRecordTypeDescription recordDescription;
    public DnsRecordTypeDescription RecordDescription
    {
      get
      {
        return recordDescription;
      }
      set
      {
        if (value != recordDescription)
        {
          OnPropertyChanging("RecordDescription");
          recordDescription = value;
          OnPropertyChanged("RecordDescription");
        }
      }
    }

    /// <summary>
    /// A null description shows "[Unknown]" instead of an empty label.
    /// </summary>
    private void OnRecordDescriptionChanged()
    {
      if (RecordDescription != null)
      {
        DisplayType = string.Format("DNS Record Type: {0}", RecordDescription.DnsRecordType);
      }
      else
      {
        DisplayType = "DNS Record Type: [Unknown]";
      }
    }

    private string displayType;
    public string DisplayType
    {
      get
      {
        return displayType;
      }
      set
      {
        if (value != displayType)
        {
          OnPropertyChanging("DisplayType");
          displayType = value;
          OnPropertyChanged("DisplayType");
        }
      }
    }
    
    /// <summary>
    /// Raises this object's PropertyChanged event.
    /// </summary>
    /// <param name="property">The property that has a new value.</param>
    protected override void OnPropertyChanged(string property)
    {
      switch (property)
      {
        // DisplayType is derived from RecordDescription here whenever it changes; the constructor
        // derives it itself, since a null description there is no change.
        case "RecordDescription":
          OnRecordDescriptionChanged();
          break;
      }

      base.OnPropertyChanged(property);
    }
  }
}
