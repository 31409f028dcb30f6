namespace BelbeVia.Data
{
    /// <summary>
    /// This backend script is used to drive the driver acquisition process.
    /// </summary>
    public class DriverAcquisitionScript : ScriptBase
    {
        #region Fields
        /// <summary>
        /// The driver name to acquire.
        /// </summary>
        string driverName;
        #endregion

        #region Properties
        /// <summary>
        /// The driver name to acquire.
        /// </summary>
        public string DriverName
        {
            get
            {
                return this.driverName;
            }
            set
            {
                // Setting the same name raises nothing. The comparison is by string value and
                // case-sensitive, so "A" replacing "a" counts as a change.
                if (value != this.driverName)
                {
                    this.OnPropertyChanging("DriverName");
                    this.driverName = value;
                    this.OnPropertyChanged("DriverName");
                }
            }
        }
        #endregion
    }
}
