/*
 * Configures the Drivers imports grid, with a module column and an imported-function column. The
 * cached grid joins each import row through PEInfos and Drivers to DeviceTree, so every row
 * carries its device's DeviceTree ID as ParentID for the hosting item's filter.
 */
using System.Windows;
using BelbeVia.Data;
using BelbeVia.UI.Commands;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
	public class DriverImportsAuditTypeFactory:AuditTypeFactoryBase
	{
		public DriverImportsAuditTypeFactory()
		{
			this.AuditType = AuditType.DriverImports;
			this.MasterTableName = "PEInfoImports";
		}

		#region Overrides of AuditTypeFactoryBase

		public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
		{
			ColumnProfiles profiles = new ColumnProfiles(this.AuditType, auditContext);
			profiles.AddColumn(new ColumnProfile("ModuleName", "Module"));
			profiles.AddColumn(new ColumnProfile("Import", "Import") { Width = 500 });

			return profiles;
		}

		public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
		{
			var vm = new CachedVirtualizedGridViewModel();

			vm.ConstituentsFiltered = false;
			vm.IsDetailsEnabled = false;
			vm.IsTagMenuEnabled = false;
			// Produces one cached row per import and DeviceTree pair. The page query then selects
			// master.* for the rows of a page, which supplies the ModuleName and Import values the
			// columns bind to.
			vm.BaseQuery =
				"SELECT DISTINCT(master.ID) as MasterID, parent.ID as ParentID FROM PEInfoModuleImports master INNER JOIN PEInfos peinfo on master.PEInfoID = peinfo.ID INNER JOIN Drivers driver on peinfo.DriverID = driver.ID INNER JOIN DeviceTree parent on Driver.ID = parent.DriverID %WHERE CLAUSE% %SORT CLAUSE%;";
			vm.PageQuery =
				"SELECT DISTINCT(c.rowid) as cachID, master.*  FROM %CACHEDTABLENAME% c INNER JOIN PEInfoModuleImports master ON master.ID = c.MasterID INNER JOIN PEInfos peinfo on master.PEInfoID = peinfo.ID INNER JOIN Drivers driver on peinfo.DriverID = driver.ID INNER JOIN DeviceTree parent on Driver.ID = parent.DriverID %PAGING CLAUSE%";

			vm.ScrollToolTipBindingPath = "[Import]";

			// Adds two context commands: one reads ModuleName from the selected row and the other
			// reads Import.
			vm.ContextCommands.Add(new WebSearchSelectedItemUserViewModelCommand(vm) { Field = "ModuleName", FieldName = "Module" });
			vm.ContextCommands.Add(new WebSearchSelectedItemUserViewModelCommand(vm) { Field = "Import", FieldName = "Imported Function" });

			return vm;
		}

		#endregion
	}
}
