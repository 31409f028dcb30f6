/*
 * Configures the Drivers exports grid. It has one column for the exported function name, and a
 * cached grid whose query walks from PEInfoExports through PEInfos and Drivers to DeviceTree. This
 * gives each export the DeviceTree ID of its device as ParentID.
 */
using System.Windows;
using BelbeVia.Data;
using BelbeVia.UI.Commands;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
	public class DriverExportsAuditTypeFactory:AuditTypeFactoryBase
	{
		public DriverExportsAuditTypeFactory()
		{
			this.AuditType = AuditType.DriverExports;
			this.MasterTableName = "PEInfoExports";
		}

		#region Overrides of AuditTypeFactoryBase

		public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
		{
			ColumnProfiles profiles = new ColumnProfiles(this.AuditType, auditContext);
			profiles.AddColumn(new ColumnProfile("Export", "Export") { Width = 500 });

			return profiles;
		}

		public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
		{
			var vm = new CachedVirtualizedGridViewModel();

			vm.ConstituentsFiltered = false;
			vm.IsDetailsEnabled = false;
			vm.IsTagMenuEnabled = false;
			// DISTINCT covers the whole selected row, so an export reached through two DeviceTree
			// rows produces one cached row per device. The hosting
			// VirtualizedGridAuditItemViewModel filters on ParentID to keep only the selected
			// device's rows.
			vm.BaseQuery =
				"SELECT DISTINCT(master.ID) as MasterID, parent.ID as ParentID FROM PEInfoExports master INNER JOIN PEInfos peinfo on master.PEInfoID = peinfo.ID INNER JOIN Drivers driver on peinfo.DriverID = driver.ID INNER JOIN DeviceTree parent on Driver.ID = parent.DriverID %WHERE CLAUSE% %SORT CLAUSE%;";
			vm.PageQuery =
				"SELECT DISTINCT(c.rowid) as cachID, master.*  FROM %CACHEDTABLENAME% c INNER JOIN PEInfoExports master ON master.ID = c.MasterID INNER JOIN PEInfos peinfo on master.PEInfoID = peinfo.ID INNER JOIN Drivers driver on peinfo.DriverID = driver.ID INNER JOIN DeviceTree parent on Driver.ID = parent.DriverID %PAGING CLAUSE%";

			// Adds a context command that reads the Export column of the selected row and labels
			// it Exported Function.
			vm.ContextCommands.Add(new WebSearchSelectedItemUserViewModelCommand(vm) { Field = "Export", FieldName = "Exported Function" });
			vm.ScrollToolTipBindingPath = "[Export]";

			return vm;
		}

		#endregion
	}
}
