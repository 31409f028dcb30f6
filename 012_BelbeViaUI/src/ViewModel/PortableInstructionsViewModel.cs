/*
 * A view model with one notifying property, the collector path.
 */
namespace BelbeVia.UI.ViewModel
{
  public class PortableInstructionsViewModel : UserViewModel
  {
    private string pathToCollector;
    /// <summary>
    /// Change events are raised only when the new value differs, with OnPropertyChanging before the
    /// field is set and OnPropertyChanged after.
    /// </summary>
    public string PathToCollector { get { return pathToCollector; } set { if (value != pathToCollector) { OnPropertyChanging("PathToCollector"); pathToCollector = value; OnPropertyChanged("PathToCollector"); } } }

    #region Constructors
    public PortableInstructionsViewModel() { }
    #endregion
  }
}
