/*
 * Collects commands from registered publishers and lets callers query them by major group, minor
 * group, both, or all, with a notification hook for when the set of major groups changes.
 */
#region USINGS

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

#endregion

namespace ElleRia.Utils
{
    public interface IDynamicCommandManager
    {
        // List of plugins that care information from us
        ObservableCollection<IDynamicCommandPublisher> Publishers { get; set; }
        ObservableCollection<DynamicCommandMajorGroup> MajorGroupings { get; set; }

        void Register(IDynamicCommandPublisher publisher);
        void UnRegister(IDynamicCommandPublisher publisher);

        void NotifyMajorGroupingsChanged();

        List<IDynamicCommand> GetDynamicCommands(DynamicCommandMajorGroup major, DynamicCommandMinorGroup minor);
        List<IDynamicCommand> GetDynamicCommands(DynamicCommandMajorGroup major);
        List<IDynamicCommand> GetDynamicCommands(DynamicCommandMinorGroup minor);
        List<IDynamicCommand> GetDynamicCommands();
    }
}
