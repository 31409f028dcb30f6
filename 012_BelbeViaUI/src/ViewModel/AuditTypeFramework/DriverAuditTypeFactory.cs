/*
 * Describes how Drivers audit data, rooted in the DeviceTree table, is shown: its grid columns,
 * the grid's paged queries and its details pages. GetVirtualizedGridViewModel has two modes. The
 * main mode is a whitelist-aware cached grid over DeviceTree joined to Drivers and ItemSummaries.
 * The ItemMerge mode is built by GetDriversMergeVirtualizedGridViewModel and lists the drivers
 * whose MasterItemID matches the selected row's driver. GetDetailsViewModel assembles the pages,
 * and GetAdditionalDetailsViewModels adds the Duplicates, Imports, Exports and Strings grids,
 * which the hosting VirtualizedGridAuditItemViewModel filters to the selected row.
 */
using System.Collections.Generic;
using System.Windows;
using BelbeVia.Data;
using BelbeVia.UI.Commands;

namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
	public class DriverAuditTypeFactory:AuditTypeFactoryBase
	{
		public DriverAuditTypeFactory()
		{
			this.AuditType = AuditType.Drivers;
			// This value is substituted as {0} into the queries built here, so the alias master
			// refers to DeviceTree in them.
			this.MasterTableName = "DeviceTree";
			this.DictionaryLocation = "/BelbeVia.UI;component/AuditTypeFramework/DriverAuditTypeTemplates.xaml";
		}

		#region Overrides of AuditTypeFactoryBase

		public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
		{
			ColumnProfiles profiles = new ColumnProfiles(this.AuditType, auditContext);
			// ItemMerge rows come from the merge grid, whose page query selects only driver.*. So
			// the name column binds to DriverName, and there is no Tag column.
			if(auditContext == AuditTypeContext.ItemMerge)
			{
				profiles.AddColumn(new TrustStatusColumnProfile("TrustStatus", "Trust Status", true));
				profiles.AddColumn(new ColumnProfile("DriverName", "Name") { Width = 400 });
				profiles.AddColumn(new MD5ColumnProfile("IsMD5InWhitelist", "MD5"));

				return profiles;
			}

			profiles.AddColumn(new TagColumnProfile("Tag"));
			profiles.AddColumn(new TrustStatusColumnProfile("TrustStatus", "Trust Status", true));
			profiles.AddColumn(new ColumnProfile("Name", "Name") { Width = 400 });
			profiles.AddColumn(new MD5ColumnProfile("IsMD5InWhitelist", "MD5"));

			return profiles;
		}


		public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
		{
			WhitelistCachedVirtualizedGridViewModel vm = new WhitelistCachedVirtualizedGridViewModel()
			{
				ConstituentFilter = new SimpleFilterSpec()
				{
					FilterField = "driverConstituents",
					FilterOperator = FilterOperator.NotEqual,
					FilterValue = 0
				}
			};

			// The ItemMerge context is delegated to GetDriversMergeVirtualizedGridViewModel.
			if(auditContext == AuditTypeContext.ItemMerge)
			{
				return GetDriversMergeVirtualizedGridViewModel(this.AuditType);
			}

			vm.EnableApplyAsFilterOption = false;
			vm.ShowWhitelistFilterOptions = false;
			// The base query yields one MasterID per DeviceTree row. %WHERE CLAUSE% and %SORT
			// CLAUSE% are placeholders left for the grid to fill. For each page, the page query
			// joins the cached MasterIDs in %CACHEDTABLENAME% back to the full rows.
			vm.BaseQuery =
				string.Format("SELECT DISTINCT(master.ID) as MasterID, driver.Constituents as driverConstituents  FROM {0} master LEFT OUTER JOIN Drivers driver ON driver.ID = master.DriverID LEFT OUTER JOIN ItemSummaries summary ON summary.ID = master.ItemSummaryID %WHERE CLAUSE% %SORT CLAUSE%;", this.MasterTableName);
			vm.PageQuery =
				string.Format("SELECT DISTINCT(c.rowid) as cachID, master.*, summary.*, driver.MD5, driver.IsMD5InWhitelist, summary.ID as Summary, driver.Constituents as driverConstituents FROM %CACHEDTABLENAME% c INNER JOIN {0} master ON master.ID = c.MasterID LEFT OUTER JOIN Drivers driver ON driver.ID = master.DriverID LEFT OUTER JOIN ItemSummaries summary ON summary.ID = master.ItemSummaryID %PAGING CLAUSE%", this.MasterTableName);

			vm.ScrollToolTipBindingPath = "[Name]";
			// This assignment replaces the filter given in the initializer, so the grid's
			// constituent filter becomes driverConstituents equal to 1.
			vm.ConstituentFilter = new SimpleFilterSpec()
			                       	{
			                       		FilterField = "driverConstituents",
			                       		FilterOperator = FilterOperator.Equal,
			                       		FilterValue = 1
			                       	};

			// Registers DeviceTree as a required analysis and evaluates the dependency state at
			// once, before the grid is returned.
			vm.AnalysisDependencies.Add(AnalysisType.DeviceTree);
			vm.CheckAnalysisDependencies();
			
			// We need to refresh when any of our dependeices change. We can
			// only refresh when all our dependencies are met.
			vm.RefreshOnAnalysisCompletion = true;

			return vm;
		}

		public override IAuditItemViewModel GetDetailsViewModel(AuditTypeContext auditContext)
		{
			PagedAuditItemViewModel detailsVm = new PagedAuditItemViewModel();

			// Page order matters because PagedAuditItemViewModel restores the selected page per
			// AuditType by index. Details is index 0, the additional grids follow, and Tag and
			// Comment comes last. This page's UpdateQuery takes @RowID from the RowID that the
			// paged model pushes to each page.
			detailsVm.Pages.Add(new AuditItemViewModel()
			                    	{
			                    		Name = "Details",
			                    		UpdateQuery =
										string.Format("SELECT master.*, driver.*, device.* FROM {0} master LEFT OUTER JOIN Drivers driver ON driver.ID = master.DriverID LEFT OUTER JOIN DriverDevices device ON device.ID = master.DeviceID WHERE master.ID = @RowID", this.MasterTableName),
			                    		AuditType = this.AuditType
			                    	});

			var additionalAuditTypeModels = GetAdditionalDetailsViewModels(auditContext);
			if(additionalAuditTypeModels != null)
			{
				foreach (var auditItemVm in additionalAuditTypeModels)
				{
					detailsVm.Pages.Add(auditItemVm);
				}
			}

			detailsVm.Pages.Add(new TagAndCommentAuditItemViewModel(this.AuditType));

			return detailsVm;
		}

		protected IVirtualizedGridViewModel GetDriversMergeVirtualizedGridViewModel(AuditType _at)
		{
			// A plain cached grid without whitelist options. Its base query lists each driver
			// whose MasterItemID equals the selected row's DriverID. It aliases master.ID as
			// ParentID so that the ParentID filter set by VirtualizedGridAuditItemViewModel can
			// limit the grid to the selected DeviceTree row.
			CachedVirtualizedGridViewModel vm = new CachedVirtualizedGridViewModel();

			vm.IsDetailsEnabled = false;
			vm.BaseQuery =
				string.Format("SELECT DISTINCT(master.ID) as MasterID, master.DriverID, master.DeviceID,  master.ID as ParentID, driver.ID as DuplicateDriverID, driver.*  FROM {0} master INNER JOIN Drivers driver ON driver.MasterItemID = master.DriverID %WHERE CLAUSE% %SORT CLAUSE%;", this.MasterTableName);
			// c.DuplicateDriverID comes from the cached BaseQuery result, so BaseQuery must keep selecting
			// driver.ID as DuplicateDriverID.
			vm.PageQuery =
				string.Format("SELECT DISTINCT(c.rowid) as cachID,  driver.* FROM %CACHEDTABLENAME% c INNER JOIN Drivers driver ON driver.ID = c.DuplicateDriverID %PAGING CLAUSE%", this.MasterTableName);

			// The DeviceTree completion state is read once, when the grid is created, and the grid
			// does not ask to refresh when the analysis completes.
			vm.AnalysisCompleted = UserViewModel.ApplicationManager.AnalysisEngine.IsAnalysisCompleted(AnalysisType.DeviceTree);
			vm.RefreshOnAnalysisCompletion = false;

			vm.Context = AuditTypeContext.ItemMerge;
			vm.AuditType = _at;
			vm.ConstituentsFiltered = false;
			vm.FindEnabled = true;

			return vm;
		}

		public override List<IAuditItemViewModel> GetAdditionalDetailsViewModels(AuditTypeContext auditContext)
		{
			// Extends the list returned by the base class, adding four grid pages in this order:
			// duplicates, imports, exports, strings.
			var baseModels = base.GetAdditionalDetailsViewModels(auditContext);

			VirtualizedGridAuditItemViewModel duplicatesVm = new VirtualizedGridAuditItemViewModel()
			                                                 	{
			                                                 		Name = "Duplicates Drivers",
			                                                 		AuditType = AuditType.Drivers
			                                                 	};

			// Requests the Drivers grid in the ItemMerge context, which is the case this class
			// builds in GetDriversMergeVirtualizedGridViewModel.
			duplicatesVm.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(this.AuditType,
			                                                                          AuditTypeContext.ItemMerge);
			baseModels.Add(duplicatesVm);

			VirtualizedGridAuditItemViewModel importVm = new VirtualizedGridAuditItemViewModel()
			{
				Name = "Imports",
				AuditType = AuditType.DriverImports
			};

			// Uses the ViewFile context; DriverStringsAuditTypeFactory, for example, leaves out
			// its Device column in this context. Each of these grids exposes the DeviceTree ID as
			// ParentID, which is the column the hosting item filters on.
			importVm.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(importVm.AuditType, AuditTypeContext.ViewFile);
			baseModels.Add(importVm);

			VirtualizedGridAuditItemViewModel exportsVm = new VirtualizedGridAuditItemViewModel()
			{
				Name = "Exports",
				AuditType = AuditType.DriverExports,
			};

			exportsVm.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(exportsVm.AuditType, AuditTypeContext.ViewFile);
			baseModels.Add(exportsVm);

			VirtualizedGridAuditItemViewModel stringsVm = new VirtualizedGridAuditItemViewModel()
			{
				Name = "Strings",
				AuditType = AuditType.DriverStrings
			};

			stringsVm.GridViewModel = AuditTypeFactory.GetVirtualizedGridViewModel(stringsVm.AuditType, AuditTypeContext.ViewFile);
			baseModels.Add(stringsVm);

			return baseModels;
		}

		#endregion
	}
}
