using System;
using System.Collections.Generic;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
	/// <summary>
	/// Factory used to implement ARPEntries audit support.
	/// </summary>
	public class ARPEntriesAuditTypeFactory : AuditTypeFactoryBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ARPEntriesAuditTypeFactory"/> class.
		/// </summary>
		public ARPEntriesAuditTypeFactory()
		{
			// Ties this factory to the ARP entries audit type; MasterTableName is the table the
			// generic queries below read from.
			AuditType = AuditType.ARPEntries;
			MasterTableName = "ARPEntries";
			DictionaryLocation =
				"/BelbeVia.UI;component/AuditTypeFramework/NetworkAuditTypeTemplates.xaml";
		}

		/// <summary>
		/// Gets the column profiles for the providers within the specified audit context.
		/// </summary>
		/// <param name="auditContext">The <see cref="AuditTypeContext"/> the column profile data is for.</param>
		/// <returns>
		/// The <see cref="ColumnProfiles"/> that contains all available columns within the <paramref name="auditContext"/>.
		/// </returns>
		public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
		{
			// Columns are added in display order, so the order of the AddColumn calls is the
			// default column order in the grid.
			var columnProfiles = new ColumnProfiles(AuditType, auditContext);

			columnProfiles.AddColumn(new TagColumnProfile("Tag"));
			columnProfiles.AddColumn(new ColumnProfile("CacheType", "Cache Type") { Width = 110 });
			columnProfiles.AddColumn(new IPColumnProfile("IPv4Address", "IPv4 Address"));
			// IPv6 is kept in the profile but hidden by default, so users can turn it on without
			// the grid starting out wider.
			columnProfiles.AddColumn(new IPColumnProfile("IPv6Address", "IPv6 Address") { Visibility = false });
			columnProfiles.AddColumn(new MACColumnProfile("MACAddress", "MAC Address"));
			columnProfiles.AddColumn(new ColumnProfile("State", "State"));
			columnProfiles.AddColumn(new IPColumnProfile("ARPInterface", "ARP Interface"));
			columnProfiles.AddColumn(new ColumnProfile("InterfaceType", "Interface Type"));
			// No header text is passed, so the profile supplies its own caption from the field
			// name.
			columnProfiles.AddColumn(new BooleanColumnProfile("IsRouter"));
			columnProfiles.AddColumn(new DurationColumnProfile("LastReachable", "Last Reachable"));
			columnProfiles.AddColumn(new DurationColumnProfile("LastUnreachable", "Last Unreachable"));

			return columnProfiles;
		}

		/// <summary>
		/// Gets the item view model layout for the additional view model properties.
		/// </summary>
		/// <param name="auditContext">The <see cref="AuditTypeContext"/> the archive item type is in.</param>
		/// <returns>
		/// The <see cref="List{IAuditItemViewModel}"/> that contains all additional view model properties in the specified
		/// <paramref name="auditContext"/>.
		/// </returns>
		public override List<IAuditItemViewModel> GetAdditionalDetailsViewModels(AuditTypeContext auditContext)
		{
			// The true flag is passed through to the base class unchanged; this audit type adds no
			// detail view models of its own.
			var additionalViewModels = base.GetAdditionalDetailsViewModels(auditContext, true);

			return additionalViewModels;
		}

		/// <summary>
		/// Gets the virtualized grid view model that will be used as the view model when the item grid is displayed.
		/// </summary>
		/// <param name="auditContext">The <see cref="AuditTypeContext"/> the item grid will display.</param>
		/// <returns>
		/// The <see cref="IVirtualizedGridViewModel"/> that will be displayed for the specified
		/// <paramref name="auditContext"/>.
		/// </returns>
		public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
		{
			var virtualViewModel = new CachedVirtualizedGridViewModel();

			// When items are listed by folder, the ID filter and constituent filtering are
			// switched off for this grid.
			if (auditContext == AuditTypeContext.ItemsByFolder)
			{
				virtualViewModel.IDFilterEnabled = false;
				virtualViewModel.ConstituentsFiltered = false;
			}

			// The generic queries read MasterTableName, so the constructor must set it before this
			// method runs.
			virtualViewModel.BaseQuery = GetGenericBaseQuery();
			virtualViewModel.PageQuery = GetGenericPageQuery();
			// The indexer path binds the scroll tooltip to the MACAddress column of each row, so
			// that column name must match the profile above.
			virtualViewModel.ScrollToolTipBindingPath = "[MACAddress]";

			return virtualViewModel;
		}
	}
}
