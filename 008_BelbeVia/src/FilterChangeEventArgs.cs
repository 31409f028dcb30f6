using System;

namespace BelbeVia
{
    /// <summary>
    /// Provides event data to be used for a change in a filter
    /// </summary>
    public class FilterChangeEventArgs : EventArgs
    {
        public IFilterSpec Filter { get; set; }
        
        /// <summary>
        /// Filter may be null; the parameterless constructor leaves it null.
        /// </summary>
        public FilterChangeEventArgs(IFilterSpec filter)
        {
            Filter = filter;
        }

        public FilterChangeEventArgs()
        {
            Filter = null;
        }
    }
}
