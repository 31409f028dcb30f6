/*
 * Sets up the grid for route table entries. It defines a fixed list of address, route type,
 * lifetime and flag columns, builds a cached virtualized grid from the base class's generic
 * queries, and returns the base details list unchanged. The constructor points the templates at
 * the network dictionary and the source at the RouteEntries table.
 */
using System;
using System.Collections.Generic;
using Data = BelbeVia.Data;

using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.DataGrid;

using BelbeVia.Data;
using BelbeVia.Core;
using System.Windows.Documents;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
    public class RouteEntriesAuditTypeFactory : AuditTypeFactoryBase
    {
        public RouteEntriesAuditTypeFactory()
        {
            AuditType = AuditType.RouteEntries;
            MasterTableName = "RouteEntries";
            DictionaryLocation = "/BelbeVia.UI;component/AuditTypeFramework/NetworkAuditTypeTemplates.xaml";
        }

        /// <summary>
        /// Several profiles here get only a field name, so their headers come from whatever default
        /// those constructors apply. The two-argument calls give an explicit header instead.
        /// </summary>
        public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
        {
            var columns = new ColumnProfiles(AuditType, auditContext);
            columns.AddColumn(new TagColumnProfile("Tag"));
            columns.AddColumn(new IPColumnProfile("Destination"));
            columns.AddColumn(new IPColumnProfile("RouteInterface", "Route Interface"));
            columns.AddColumn(new IPColumnProfile("Gateway"));
            columns.AddColumn(new IPColumnProfile("Netmask"));
            columns.AddColumn(new ColumnProfile("RouteType") { Width = 100 });
            columns.AddColumn(new ColumnProfile("Protocol") { Width = 100 });
            columns.AddColumn(new DurationColumnProfile("RouteAge"));
            columns.AddColumn(new NumericColumnProfile("Metric"));
            columns.AddColumn(new DurationColumnProfile("PreferredLifetime", "Preferred Lifetime"));
            columns.AddColumn(new DurationColumnProfile("ValidLifetime"));
            columns.AddColumn(new ColumnProfile("Origin"));
            columns.AddColumn(new BooleanColumnProfile("IsAutoconfigureAddress", "Autoconfigured Address"));
            columns.AddColumn(new BooleanColumnProfile("IsImmortal", "Is Immortal"));
            columns.AddColumn(new BooleanColumnProfile("IsIPv6", "Is IPv6"));
            columns.AddColumn(new BooleanColumnProfile("IsLoopback", "Is Loopback"));
            columns.AddColumn(new BooleanColumnProfile("IsPublish", "Is Published"));
            return columns;
        }

        /// <summary>
        /// Passes true to the base overload and adds no sub-grids, so route entries show only the
        /// base details.
        /// </summary>
        public override List<IAuditItemViewModel> GetAdditionalDetailsViewModels(AuditTypeContext auditContext)
        {
            List<IAuditItemViewModel> additionalDetails = base.GetAdditionalDetailsViewModels(auditContext, true);

            return additionalDetails;
        }

        /// <summary>
        /// The Comparison context turns off the ID filter and constituent filtering; other contexts
        /// keep the view model's defaults.
        /// </summary>
        public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
        {
            var gridVM = new CachedVirtualizedGridViewModel();

            // disable ID filtering on diffs
            if (auditContext == AuditTypeContext.Comparison)
            {
                gridVM.IDFilterEnabled = false;
                gridVM.ConstituentsFiltered = false;
            }

            gridVM.BaseQuery = GetGenericBaseQuery();
            gridVM.PageQuery = GetGenericPageQuery();
            // The tooltip binds by indexer to Destination, the first data column after Tag.
            gridVM.ScrollToolTipBindingPath = "[Destination]";
            return gridVM;
        }
    }
}
