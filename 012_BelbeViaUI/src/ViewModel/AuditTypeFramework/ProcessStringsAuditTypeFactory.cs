/*
 * Configures the process strings grid, which lists strings read from processes. It adds process
 * name and PID columns unless the context is ViewFile.
 */
using System.Windows;
using BelbeVia.Data;
using BelbeVia.UI.Commands;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
	public class ProcessStringsAuditTypeFactory:AuditTypeFactoryBase
	{
		public ProcessStringsAuditTypeFactory()
		{
			this.AuditType = AuditType.ProcessStrings;
			this.MasterTableName = "ProcessStrings";
		}

		#region Overrides of AuditTypeFactoryBase

		public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
		{
			ColumnProfiles profiles = new ColumnProfiles(this.AuditType, auditContext);
			profiles.AddColumn(new ColumnProfile("String", "String") { Width = 500 });

			if (auditContext != AuditTypeContext.ViewFile)
			{
				profiles.AddColumn(new ColumnProfile("ProcessName", "Process Name") { Width = 125 });
				profiles.AddColumn(new PIDColumnProfile("PID", "PID"));
			}
			return profiles;
		}

		public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
		{
			var vm = new CachedVirtualizedGridViewModel();

			vm.IsDetailsEnabled = false;
			vm.IsTagMenuEnabled = false;
			// The LEFT OUTER JOIN keeps a string whose process row is missing. Its ParentID,
			// ProcessName and PID are then NULL, so such a row cannot match a filter on a ParentID
			// value.
			vm.BaseQuery =
				"SELECT DISTINCT(master.ID) as MasterID, parent.ID as ParentID FROM ProcessStrings master LEFT OUTER JOIN Processes parent ON parent.ID = master.ProcessID %WHERE CLAUSE% %SORT CLAUSE%;";
			vm.PageQuery =
				"SELECT DISTINCT(c.rowid) as cachID, master.*, parent.ProcessName, parent.PID FROM %CACHEDTABLENAME% c INNER JOIN ProcessStrings master ON master.ID = c.MasterID LEFT OUTER JOIN Processes parent ON parent.ID = master.ProcessID %PAGING CLAUSE%";
			vm.ScrollToolTipBindingPath = "[String]";
			vm.ConstituentsFiltered = false;
			// The search reads the String column, the one used for display and the tooltip.
			vm.ContextCommands.Add(new WebSearchSelectedItemUserViewModelCommand(vm) { Field = "String", FieldName = "String" });

			return vm;
		}

		#endregion
	}
}
