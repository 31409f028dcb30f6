using System.Collections.Generic;
using System.Linq;

namespace ElleRia.Utils
{
    /// <summary>
    /// Supplies commands to the managers that list it as interested, filtered by grouping on
    /// request.
    /// </summary>
    public interface IDynamicCommandPublisher
    {
        // Our interesed list
        List<IDynamicCommandManager> InterestedManagers { get; set; }

        // Help managers add/remove us from the interested list
        void RegisterAsInterested(IDynamicCommandManager manager);
        void UnRegisterAsInterested(IDynamicCommandManager manager);

        /// <summary>
        /// Lets a publisher release what it holds when it is no longer used.
        /// </summary>
        void Cleanup();

        // Overide when creating custom publishers
        List<DynamicCommandMajorGroup> GetMajorGroupings();
        List<IDynamicCommand> GetDynamicCommands();
        List<IDynamicCommand> GetDynamicCommands(DynamicCommandMajorGroup majorGrouping);
        List<IDynamicCommand> GetDynamicCommands(DynamicCommandMajorGroup majorGrouping, DynamicCommandMinorGroup minorGrouping);
    }
}
