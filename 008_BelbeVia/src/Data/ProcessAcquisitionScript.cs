namespace BelbeVia.Data
{
    /// <summary>
    /// This backend script is used to drive the process acquisition process.
    /// </summary>
    public class ProcessAcquisitionScript : ScriptBase
    {
        #region Fields
        /// <summary>
        /// The Pid to acquire.
        /// </summary>
        long pid;
        #endregion

        #region Properties
        /// <summary>
        /// The Pid to acquire.
        /// </summary>
        public long Pid { get { return pid; } set { if (value != pid) { OnPropertyChanging("Pid"); pid = value; OnPropertyChanged("Pid"); } } }
        #endregion
    }
}
