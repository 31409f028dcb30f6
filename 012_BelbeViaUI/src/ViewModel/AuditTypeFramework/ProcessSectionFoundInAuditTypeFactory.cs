/*
 * Configures the grid for processes that contain a given section, built from Processes joined to
 * ProcessSections.
 */
using System.Windows;
using BelbeVia.Data;
using BelbeVia.UI.Commands;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
	public class ProcessSectionFoundInAuditTypeFactory:AuditTypeFactoryBase
	{
		public ProcessSectionFoundInAuditTypeFactory()
		{
			this.AuditType = AuditType.ProcessSectionFoundIn;
			this.MasterTableName = "ProcessSectionFoundIn";
		}

		#region Overrides of AuditTypeFactoryBase

		public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
		{
			ColumnProfiles profiles = new ColumnProfiles(this.AuditType, auditContext);
			profiles.AddColumn(new ColumnProfile("ProcessName", "Process"));
			profiles.AddColumn(new PIDColumnProfile("PID", "PID"));

			return profiles;
		}

		public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
		{
			// Through the ProcessSections alias parent, the query gives one row per
			// process-and-section pair, with ParentID set to the section's ID.
			// SectionFoundInAuditItemViewModel filters on LOWER(SectionName), and only
			// ProcessSections supplies that column here. So the grid lists the processes that have
			// a section with that name.
			var vm = new CachedVirtualizedGridViewModel()
			{
				ConstituentsFiltered = false,
				IsDetailsEnabled = false,
				IsTagMenuEnabled = false,

				BaseQuery =
					"SELECT DISTINCT(master.ID) as MasterID, parent.ID as ParentID FROM Processes master INNER JOIN ProcessSections parent on master.ID = parent.ProcessID %WHERE CLAUSE% %SORT CLAUSE%;",
				PageQuery =
					"SELECT DISTINCT(c.rowid) as cachID, master.*  FROM %CACHEDTABLENAME% c INNER JOIN Processes master ON master.ID = c.MasterID INNER JOIN ProcessSections parent on master.ID = parent.ProcessID %PAGING CLAUSE%",

					ScrollToolTipBindingPath = "[ProcessName]"
			};

			return vm;
		}
		#endregion
	}
}
