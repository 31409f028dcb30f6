namespace BelbeVia.UI.ViewModel
{
    #region Using Directives

    using System.ComponentModel;
    using System.Windows.Media;

    #endregion // Using Directives

    /// <summary>
    /// Represents a pie chart slice or chart series point in a Pivot Chart.
    /// </summary>
    public class DataPoint : INotifyPropertyChanging, INotifyPropertyChanged
    {
        #region Events

        /// <summary>
        /// Occurs when the value of a property is about to change.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Calls subscribers of the <see cref="PropertyChanging"/>
        /// event with the specified <paramref name="property"/> value.
        /// </summary>
        /// <param name="property">
        /// The name of the property about to change.
        /// </param>
        protected virtual void OnPropertyChanging(string property)
        {
            // With no subscribers the event is null and nothing is raised.
            if (this.PropertyChanging != null)
            {
                this.PropertyChanging(this, new PropertyChangingEventArgs(property));
            }
        }

        /// <summary>
        /// Occurs when the value of a property has been changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Calls subscribers of the <see cref="PropertyChanged"/>
        /// event with the specified <paramref name="property"/> value.
        /// </summary>
        /// <param name="property">
        /// The name of the property that has changed.
        /// </param>
        protected virtual void OnPropertyChanged(string property)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion // Events

        private static int idGen = 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataPoint"/> class.
        /// </summary>
        /// <param name="title">
        /// The title of the data point.
        /// </param>
        /// <param name="val">
        /// The numeric value of the data point.
        /// </param>
        /// <param name="brush">
        /// The brush to be applied to the rendered marker or slice that
        /// represents the data point.
        /// </param>
        public DataPoint(string title, double val, string brush)
        {
            // These go through the setters, but a new point has no subscribers yet, so no events
            // reach anyone.
            this.Title = title;
            this.Value = val;
            this.BrushString = brush;
        }

        #region Id, Title and Value

        /// <summary>
        /// The field initializer runs before the constructor body, so each new point takes the next
        /// number from the shared counter: the first gets 0, the second 1.
        /// </summary>
        private int id = DataPoint.idGen++;
        public int Id
        {
            get { return id; }
            set
            {
                // Events fire only for a real change, the changing one before the store and the
                // changed one after it.
                if (value != id)
                {
                    this.OnPropertyChanging("Id");
                    id = value;
                    this.OnPropertyChanged("Id");
                }
            }
        }

        private string title;
        /// <summary>
        /// Gets or sets the point's title.
        /// </summary>
        public string Title
        {
            get { return title; }
            set
            {
                if (value != title)
                {
                    this.OnPropertyChanging("Title");
                    title = value;
                    this.OnPropertyChanged("Title");
                }
            }
        }

        private double val = 0;

        /// <summary>
        /// Gets or sets the point's value.
        /// </summary>
        public double Value
        {
            get { return val; }
            set
            {
                // With NaN this test is always true, because NaN never equals itself, so setting
                // NaN again still raises both events.
                if (value != val)
                {
                    this.OnPropertyChanging("Value");
                    val = value;
                    this.OnPropertyChanged("Value");
                }
            }
        }

        #endregion

        private string brushString;

        /// <summary>
        /// Gets or sets the point's Brush.
        /// </summary>
        public string BrushString
        {
            get { return brushString; }
            set
            {
                if (value != brushString)
                {
                    this.OnPropertyChanging("BrushString");
                    brushString = value;
                    this.OnPropertyChanged("BrushString");
                }
            }
        }

        public Brush Brush
        {
            get
            {
                // Null or empty colour text means no brush, so the marker or slice is drawn
                // without one.
                if (string.IsNullOrEmpty(BrushString))
                    return null;
                // Builds a new brush from the text on every read, so two reads never return the
                // same object. Text the converter cannot read, such as "notacolour", makes this
                // throw.
                return (Brush)new BrushConverter().ConvertFrom(BrushString);
            }
        }
    }
}
