/*
 * Contract for the view model behind an Xceed virtualized data grid of one audit type. Its
 * QueryItemCount and QueryItems handlers supply the row count and rows on demand. Rows are
 * narrowed by a main filter, an id or hash filter on named fields, a secondary filter, and a find
 * filter with its own value and template. The view model raises events to request a refresh,
 * report selection changes, move to a row index, and show or hide a details view model.
 */
using System;
using System.Collections.Generic;
using Xceed.Wpf.DataGrid;
using BelbeVia.Data;
using BelbeVia.UI.Commands;
using System.Windows;
using BelbeVia.Core;

namespace BelbeVia.UI.ViewModel
{
    public interface IVirtualizedGridViewModel
    {
        string Name { get; set; }

        AuditTypeContext Context { get; set; }
        ColumnProfiles ColumnProfiles { get; set; }

        void QueryItems(object sender, QueryItemsEventArgs e);
        void QueryItemCount(object sender, QueryItemCountEventArgs e);

        int Count { get; set; }
        bool CountLoaded { get; set; }
        event EventHandler RefreshRequested;
        void Refresh();

        string ScrollToolTipBindingPath { get; set; }
        List<ContextMenuUserViewModelCommand> GetContextCommands();

        object SelectedItem { get; set; }
        event EventHandler SelectedItemChanged;

        AuditType AuditType { get; set; }
        bool SupportsNavigation { get; set; }

        IFilterSpec Filter { get; set; }

        long? IdFilter { get; set; }
        string HashFilter { get; set; }
        string IdFilterField { get; set; }
        string HashFilterField{ get; set; }

        IFilterSpec SecondaryFilter { get; set; }
        
        bool FindEnabled { get; set; }
        string FindValue { get; set; }
        IFilterSpec FindFilterTemplate { get; set; }

        event NavigateToIndexEventHandler NavigateToIndex;

        IAuditItemViewModel DetailsViewModel { get; set; }
        event ShowHideDetailsEventHandler ShowHideDetails;

        bool LayoutInitialized { get; set; }
    }

    /// <summary>
    /// Handler signatures for the NavigateToIndex and ShowHideDetails events declared above.
    /// </summary>
    public delegate void NavigateToIndexEventHandler(object sender, NavigateToIndexEventArgs args);

    public delegate void ShowHideDetailsEventHandler(object sender, ShowHideDetailsEventArgs args);
}
