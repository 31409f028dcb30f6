using System.Collections.Generic;

using Xceed.Wpf.DataGrid;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
	/// <summary>
	/// Audit type factory. Use this to manage different column types.
	/// </summary>
	public class DiskAuditTypeFactory : AuditTypeFactoryBase
	{
		public DiskAuditTypeFactory()
		{
			AuditType = AuditType.Disks;
			MasterTableName = "Disks";
			DictionaryLocation = @"/BelbeVia.UI;component/AuditTypeFramework/DiskAuditTypeTemplates.xaml";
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
			profiles.AddColumn(new TagColumnProfile("Tag"));
			profiles.AddColumn(new ColumnProfile(
				column: "DiskName",
				displayname: "Disk Name"
				));
			profiles.AddColumn(new ByteSizeColumnProfile(
				column: "DiskSize",
				displayname: "Disk Size"
				));

			return profiles;
		}

		/// <summary>
		/// Get virtualized grid view model by context.
		/// </summary>
		/// <param name="auditContext"></param>
		/// <returns></returns>
		public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
		{
			// A new view model is built on every call, so no grid state is shared between
			// contexts.
			CachedVirtualizedGridViewModel viewModel = new CachedVirtualizedGridViewModel();

			// Some exceptions for viewing sub-items in the result pane.
			if (auditContext == AuditTypeContext.ConstituentsByVolumeOrHost)
			{
				// When listing constituents of a volume or host, the rows come from the parent's
				// selection, so the ID filter and constituent filter are switched off.
				viewModel.IDFilterEnabled = false;
				viewModel.ConstituentsFiltered = false;
			}

			// The generic queries are built from MasterTableName, so the table name set in the
			// constructor must match the Disks table.
			viewModel.BaseQuery = GetGenericBaseQuery();
			viewModel.PageQuery = GetGenericPageQuery();

			// The tooltip shown while scrolling reads the DiskName field of the row under the
			// thumb.
			viewModel.ScrollToolTipBindingPath = "[DiskName]";
			
			return viewModel;
		}

		public override List<IAuditItemViewModel> GetAdditionalDetailsViewModels(AuditTypeContext auditContext)
		{
			// The base list comes first; the partitions grid is appended after it, so it appears
			// last among the detail views.
			List<IAuditItemViewModel> viewModels = base.GetAdditionalDetailsViewModels(auditContext, true);

			VirtualizedGridAuditItemViewModel details = new VirtualizedGridAuditItemViewModel();
			details.Name = "Partitions";
			details.AuditType = AuditType.DiskPartitions;
			
			// The partitions grid uses the DetailsOverView context, which makes the partitions
			// factory leave out its Disk column, since the parent disk is already known.
			details.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(
											details.AuditType,
											AuditTypeContext.DetailsOverView);

			viewModels.Add(details);

			return viewModels;
		}
	}
}
