#region USINGS

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

#endregion

namespace ElleRia.Utils
{
    /// <summary>
    /// Gathers the commands of its registered publishers and answers queries by major group,
    /// minor group, both, or neither.
    /// </summary>
    public class DynamicCommandManager : IDynamicCommandManager
    {
        /// <summary>
        /// Creates a manager with no publishers.
        /// </summary>
        public DynamicCommandManager()
        {
            Publishers = new ObservableCollection<IDynamicCommandPublisher>();
            MajorGroupings = new ObservableCollection<DynamicCommandMajorGroup>();
        }

        /// <summary>
        /// The registered publishers.
        /// </summary>
        public ObservableCollection<IDynamicCommandPublisher> Publishers { get; set; }

        /// <summary>
        /// The major groups the publishers offer, each once.
        /// </summary>
        public ObservableCollection<DynamicCommandMajorGroup> MajorGroupings { get; set; }

        /// <summary>
        /// Adds a publisher and tells it that this manager is interested.
        /// </summary>
        public void Register(IDynamicCommandPublisher publisher)
        {
            if (publisher == null || Publishers.Contains(publisher))
            {
                return;
            }
            Publishers.Add(publisher);
            publisher.RegisterAsInterested(this);
            NotifyMajorGroupingsChanged();
        }

        /// <summary>
        /// Removes a publisher and tells it that this manager is no longer interested.
        /// </summary>
        public void UnRegister(IDynamicCommandPublisher publisher)
        {
            if (publisher == null || !Publishers.Remove(publisher))
            {
                return;
            }
            publisher.UnRegisterAsInterested(this);
            NotifyMajorGroupingsChanged();
        }

        /// <summary>
        /// Rebuilds MajorGroupings from the publishers.
        /// </summary>
        public void NotifyMajorGroupingsChanged()
        {
            MajorGroupings.Clear();
            foreach (DynamicCommandMajorGroup major in Publishers.SelectMany(p => p.GetMajorGroupings()).Distinct())
            {
                MajorGroupings.Add(major);
            }
        }

        /// <summary>
        /// The publishers' commands in both groups.
        /// </summary>
        public List<IDynamicCommand> GetDynamicCommands(DynamicCommandMajorGroup major, DynamicCommandMinorGroup minor)
        {
            return Publishers.SelectMany(p => p.GetDynamicCommands(major, minor)).ToList();
        }

        /// <summary>
        /// The publishers' commands in a major group.
        /// </summary>
        public List<IDynamicCommand> GetDynamicCommands(DynamicCommandMajorGroup major)
        {
            return Publishers.SelectMany(p => p.GetDynamicCommands(major)).ToList();
        }

        /// <summary>
        /// The publishers' commands in a minor group.
        /// </summary>
        public List<IDynamicCommand> GetDynamicCommands(DynamicCommandMinorGroup minor)
        {
            return GetDynamicCommands().Where(c => c.MinorGrouping == minor).ToList();
        }

        /// <summary>
        /// All the publishers' commands.
        /// </summary>
        public List<IDynamicCommand> GetDynamicCommands()
        {
            return Publishers.SelectMany(p => p.GetDynamicCommands()).ToList();
        }
    }

    /// <summary>
    /// A menu entry that only shows a text and cannot be executed.
    /// </summary>
    public class InfoTextDynamicCommand : IDynamicCommand
    {
        /// <summary>
        /// Creates an entry showing text.
        /// </summary>
        public InfoTextDynamicCommand(string text)
        {
            GenericHeader = text;
            Children = new ObservableCollection<IDynamicCommand>();
            MajorGrouping = DynamicCommandMajorGroup.None;
            MinorGrouping = DynamicCommandMinorGroup.None;
        }

        #region IDynamicCommand

        public bool HasChildren { get; set; }
        public bool ChildrenLoaded { get; set; }
        public event EventHandler ChildrenLoadedChanged;
        public event EventHandler CanExecuteChanged;
        public ObservableCollection<IDynamicCommand> Children { get; set; }
        public string GenericHeader { get; set; }
        public string SpecificHeader { get; set; }
        public string HelpText { get; set; }
        public DynamicCommandMajorGroup MajorGrouping { get; set; }
        public DynamicCommandMinorGroup MinorGrouping { get; set; }
        public bool? IsChecked { get; set; }
        public bool IsEnabled { get; set; }

        /// <summary>
        /// There are no children to load.
        /// </summary>
        public void GetChildrenAsync()
        {
            ChildrenLoaded = true;
        }

        /// <summary>
        /// Never executable.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return false;
        }

        /// <summary>
        /// Does nothing: the entry only shows its text.
        /// </summary>
        public void Execute(object parameter)
        {
        }

        #endregion
    }

    /// <summary>
    /// The separator between groups of a dynamic menu.
    /// </summary>
    public class SeparatorDynamicCommand : InfoTextDynamicCommand
    {
        public SeparatorDynamicCommand() : base(string.Empty)
        {
        }
    }
}

namespace ElleRia.Controls
{
    using ElleRia.Utils;

    /// <summary>
    /// The entry a dynamic menu shows while it loads.
    /// </summary>
    public class LoadingDynamicCommand : InfoTextDynamicCommand
    {
        public LoadingDynamicCommand() : base("Loading...")
        {
        }
    }

    /// <summary>
    /// The entry a dynamic menu shows when it has no commands.
    /// </summary>
    public class EmptyDynamicCommand : InfoTextDynamicCommand
    {
        public EmptyDynamicCommand() : base("(Empty)")
        {
        }
    }
}
