/*
 * Contract for a menu-ready command that carries headers, help text, check and enable state, a
 * major and a minor group for placement, and optionally children with a loaded flag and change
 * event. The context menu groups commands by the minor group, and the two enums list the available
 * groups.
 */
#region USINGS

using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

#endregion

namespace ElleRia.Utils
{
    public interface IDynamicCommand : ICommand
    {
        // Used to decide if we display a sub-menu
        bool HasChildren { get; set; }
        bool ChildrenLoaded { get; set; }

        event EventHandler ChildrenLoadedChanged;
        void GetChildrenAsync();

        // Child menus
        ObservableCollection<IDynamicCommand> Children { get; set; }

        string GenericHeader { get; set; }      // Generic text        ex. Open
        string SpecificHeader { get; set; }     // Specific target     ex. Host Collection
        string HelpText { get; set; }

        DynamicCommandMajorGroup MajorGrouping { get; set; }
        DynamicCommandMinorGroup MinorGrouping { get; set; }

        bool? IsChecked { get; set; }
        bool IsEnabled { get; set; }
    }

    public delegate void DynamicCommandDelegate(object parameter);

    public enum DynamicCommandMajorGroup
    {
        File,
        Edit,
        View,
        Tools,
        Window,
        Data,
        Job,
        Host,
        Feed,
        Indicator,
        Help,
        None
    }

    /// <summary>
    /// Declaration order sets the context menu's section order, because the menu walks these values
    /// in sequence.
    /// </summary>
    public enum DynamicCommandMinorGroup
    {
        Open,
        Show,
        Copy,
        Paste,
        Rename,
        Delete,
        Refresh,
        Label,
        Cancel,
        Connect,
        New,
        Save,
        Layout,
        Audit,
        ImportExport,
        Scripts,
        Print,
        SortFilter,
        Search,
        View,
        Config,
        Help,
        Navigation,
        Window,
        Command,
        Close,
        Exit,
        Other,
        None
    }
}
