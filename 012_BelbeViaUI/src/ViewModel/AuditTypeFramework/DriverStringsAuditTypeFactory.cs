/*
 * Configures the Drivers strings grid, which lists strings found in drivers together with the
 * device whose DeviceTree row uses that driver.
 */
using System.Windows;
using BelbeVia.Data;
using BelbeVia.UI.Commands;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
	public class DriverStringsAuditTypeFactory:AuditTypeFactoryBase
	{
		public DriverStringsAuditTypeFactory()
		{
			this.AuditType = AuditType.DriverStrings;
			this.MasterTableName = "DriverStrings";
		}

		#region Overrides of AuditTypeFactoryBase

		public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
		{
			ColumnProfiles profiles = new ColumnProfiles(this.AuditType, auditContext);
			profiles.AddColumn(new ColumnProfile("String", "String") { Width = 500 });

			// ViewFile is the context the Drivers details use for their Strings page, so the
			// Device column is added only in the other contexts.
			if(auditContext != AuditTypeContext.ViewFile)
			{
				profiles.AddColumn(new ColumnProfile("Name", "Device") { Width = 400 });
			}

			return profiles;
		}

		public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
		{
			var vm = new CachedVirtualizedGridViewModel();
			vm.ConstituentsFiltered = false;
			vm.IsDetailsEnabled = false;
			vm.IsTagMenuEnabled = false;
			// The LEFT OUTER JOIN to Drivers is followed by an INNER JOIN on DeviceTree, so a
			// string is listed only when some DeviceTree row references its driver. The page query
			// adds parent.Name, which feeds the Device column.
			vm.BaseQuery =
				"SELECT DISTINCT(master.ID) as MasterID, parent.ID as ParentID FROM DriverStrings master LEFT OUTER JOIN Drivers driver ON driver.ID = master.DriverID INNER JOIN DeviceTree parent on Driver.ID = parent.DriverID %WHERE CLAUSE% %SORT CLAUSE%;";
			vm.PageQuery =
				"SELECT DISTINCT(c.rowid) as cachID, master.*, parent.Name, parent.DeviceType FROM %CACHEDTABLENAME% c INNER JOIN DriverStrings master ON master.ID = c.MasterID LEFT OUTER JOIN Drivers driver ON driver.ID = master.DriverID INNER JOIN DeviceTree parent on Driver.ID = parent.DriverID %PAGING CLAUSE%";
			vm.ContextCommands.Add(new WebSearchSelectedItemUserViewModelCommand(vm) {Field = "String", FieldName="String"});

			vm.ScrollToolTipBindingPath = "[String]";

			return vm;
		}

		#endregion
	}
}
