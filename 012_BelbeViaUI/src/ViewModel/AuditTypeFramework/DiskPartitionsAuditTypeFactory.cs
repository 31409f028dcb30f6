using System;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
	/// <summary>
	/// Audit type factory. Use this to manage different column types.
	/// </summary>
	public class DiskPartitionsAuditTypeFactory : AuditTypeFactoryBase
	{
		public DiskPartitionsAuditTypeFactory()
		{
			AuditType = AuditType.DiskPartitions;
			MasterTableName = "PartitionInformations";
		}

		/// <summary>
		/// Get column profiles by audit type.
		/// </summary>
		/// <param name="auditContext"></param>
		/// <returns></returns>
		/// <remarks>
		/// This is convinient for getting column profiles,
		/// however it will always create new column profiles
		/// every time we call this method.
		/// </remarks>
		public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
		{
			// Create column profile bucket list by this audit type.
			ColumnProfiles profiles = new ColumnProfiles(AuditType, auditContext);

			// Determine the visibility of fields.
			profiles.AddColumn(new NumericColumnProfile(
				column: "PartitionNumber",
				displayname: "Number"
				) { Width = 60d });
			profiles.AddColumn(new ByteSizeColumnProfile(
				column: "PartitionLength",
				displayname: "Length"
				));
			profiles.AddColumn(new HexColumnProfile(
				column: "PartitionOffset",
				displayname: "Offset"
				));
			profiles.AddColumn(new ColumnProfile(
				column: "PartitionType",
				displayname: "Type"
				));

			// In the details overview the rows all belong to one disk, so the Disk column is only
			// added in other contexts.
			if (auditContext != AuditTypeContext.DetailsOverView)
			{
				profiles.AddColumn(new ColumnProfile(
					column: "DiskName",
					displayname: "Disk"
					));
			}

			return profiles;
		}

		/// <summary>
		/// Get virtualized grid view model by context.
		/// </summary>
		/// <param name="auditContext"></param>
		/// <returns></returns>
		public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
		{
			// The custom queries replace the generic ones because partitions must be joined to
			// their parent disk to show DiskName.
			return new CachedVirtualizedGridViewModel
			{
				IsDetailsEnabled = false,
				IsTagMenuEnabled = false,
				// The audit master is our data set so the result is not filterable.
				ConstituentsFiltered = false,
				// Query in the manner below to make it extensible.
				// If we accept the constituent setting we need to query in a select distinct setting.
				// For a two parent select, this means we also need two masters.
				BaseQuery = @"SELECT DISTINCT(master.ID) as MasterID, parent.ID as ParentID FROM PartitionInformations master " +
							@"LEFT OUTER JOIN Disks parent ON parent.ID = master.DiskID %WHERE CLAUSE% %SORT CLAUSE%;",

				PageQuery = @"SELECT DISTINCT(c.rowid) as cachID, master.*, parent.DiskName FROM %CACHEDTABLENAME% c " +
							@"INNER JOIN PartitionInformations master ON master.ID = c.MasterID " +
							@"LEFT OUTER JOIN Disks parent ON parent.ID = master.DiskID %PAGING CLAUSE%",

				ScrollToolTipBindingPath = "[PartitionNumber]"
			};
		} 
	}
}
