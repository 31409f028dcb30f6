using System;

namespace BelbeVia
{
    /// <summary>
    /// A named filter of an investigative step.
    /// </summary>
    public interface IInvestigativeFilter
    {
        /// <summary>
        /// Name shown for the filter.
        /// </summary>
        String Name { get; set; }

        /// <summary>
        /// What the filter looks for.
        /// </summary>
        String Description { get; set; }

        /// <summary>
        /// The filter applied to the data.
        /// </summary>
        IFilterSpec Filter { get; set; }
    }
}
