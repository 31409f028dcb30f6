/*
 * Supplies the port audit views with their grid columns, a one-line row description and the paged
 * grid queries. PortsAuditTypeFactory builds the column set, describes a data row by its local
 * endpoint, and gives the grid the generic base and page queries. ProcessPortsAuditTypeFactory
 * reuses those columns and that description. It replaces the grid queries with ones that join each
 * port to its owning process. Both constructors set the AuditType that GetColumnProfiles passes
 * into the ColumnProfiles it builds.
 */
namespace BelbeVia.UI.ViewModel.AuditTypeFramework
{
	#region Ports

	public class PortsAuditTypeFactory : AuditTypeFactoryBase
	{
		public PortsAuditTypeFactory()
		{
			AuditType       = AuditType.Ports;
			MasterTableName = "Ports";

			DictionaryLocation = "/BelbeVia.UI;component/AuditTypeFramework/PortAuditTypeTemplates.xaml";
		}

		public override ColumnProfiles GetColumnProfiles(AuditTypeContext auditContext)
		{
			// The profiles are tied to the factory's current AuditType, so a derived factory that
			// reassigns it in its constructor gets this same column set under its own type.
			var profiles = new ColumnProfiles(AuditType, auditContext);

			profiles.AddColumn(new TagColumnProfile("Tag"));
			
			profiles.AddColumn(new ColumnProfile("PortProcessName", "Process Name"));

			profiles.AddColumn(new PIDColumnProfile("PortPID", "PID"));

			profiles.AddColumn(new FilePathColumnProfile("PortProcessPath", "Path"));

			// State and Protocol get a fixed width of 100; the other columns leave Width as their
			// profiles set it.
			profiles.AddColumn(new ColumnProfile("PortState", "State")
			                   {
			                   	Width = 100
			                   });
			
			profiles.AddColumn(new DateTimeColumnProfile("Created", "Created", "Port/CreationTime")); 

			profiles.AddColumn(new IPColumnProfile("LocalAddress", "Local IP Address"));
			profiles.AddColumn(new PortColumnProfile("LocalPort", "Local Port"));

			profiles.AddColumn(new IPColumnProfile("RemoteAddress", "Remote IP Address"));
			profiles.AddColumn(new PortColumnProfile("RemotePort", "Remote Port"));

			profiles.AddColumn(new ColumnProfile("Protocol", "Protocol")
			{
				Width = 100
			});

			return profiles;
		}

		public override string GetTimeWrinkleDescription(System.Data.DataRow row)
		{
			if (row == null)
			{
				return null;
			}

			var localIP   = row["LocalAddress"] as string;
			if (string.IsNullOrEmpty(localIP))
			{
				localIP = "0.0.0.0";
			}

			var localPort = row["LocalPort"]    as long?;

			var result = localIP;

			if (localPort.HasValue)
			{
				result = string.Format("{0}:{1}", localIP, localPort.Value);
			}

			return result;
		}

		public override System.Collections.Generic.List<IAuditItemViewModel> GetAdditionalDetailsViewModels(AuditTypeContext auditContext)
		{
			// Delegates to the base overload with its flag set to true and returns that list
			// unchanged.
			var result = base.GetAdditionalDetailsViewModels(auditContext, true);

			return result;
		}

		public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
		{
			var viewModel = new CachedVirtualizedGridViewModel();

			// In the NarrowMasterHost context the grid's ID filter is switched off; every other
			// context keeps the view model's default.
			if (auditContext == AuditTypeContext.NarrowMasterHost)
			{
				viewModel.IDFilterEnabled = false;
			}

			viewModel.BaseQuery = GetGenericBaseQuery();
			viewModel.PageQuery = GetGenericPageQuery();

			viewModel.ScrollToolTipBindingPath = "[ProcessName]";

			// Called last, once both queries and the tooltip path are assigned.
			viewModel.CheckAnalysisDependencies();

			return viewModel;
		}
	}

	public class ProcessPortsAuditTypeFactory : PortsAuditTypeFactory
	{
		public ProcessPortsAuditTypeFactory()
		{
			// The base constructor runs first and sets Ports; this reassignment makes the
			// instance, and the column profiles it inherits, use ProcessPorts.
			AuditType = AuditType.ProcessPorts;
			MasterTableName = "Ports";

			DictionaryLocation = "/BelbeVia.UI;component/AuditTypeFramework/PortAuditTypeTemplates.xaml";
		}

		public override IVirtualizedGridViewModel GetVirtualizedGridViewModel(AuditTypeContext auditContext)
		{
			var viewModel = new CachedVirtualizedGridViewModel();

			// In NarrowMasterHost both the ID filter and constituent filtering are switched off.
			if (auditContext == AuditTypeContext.NarrowMasterHost)
			{
				viewModel.IDFilterEnabled = false;

			   viewModel.ConstituentsFiltered = false;
			}

			// Details are turned off only in the Selector context.
			viewModel.IsDetailsEnabled = (auditContext != AuditTypeContext.Selector);

			// Picks distinct port IDs together with the owning process's ID as ParentID, leaving
			// the percent-delimited tokens in the text for the where and sort clauses.
			viewModel.BaseQuery = @"SELECT DISTINCT(master.ID) as MasterID, parent.ID as ParentID " +
			                      @" , summary.Hash as Hash" +
			                      @" FROM Ports master" +
			                      @" LEFT OUTER JOIN ItemSummaries summary ON summary.ID = master.ItemSummaryID" +
			                      @" LEFT OUTER JOIN Processes parent ON parent.ID = master.ProcessID" + 
			                      @" %WHERE CLAUSE% %SORT CLAUSE%;";

			// Reads a page from the cached table of master IDs and joins back to the port, its
			// summary and its process, so every row carries the process's ProcessName and PID. The
			// tooltip path below binds to that ProcessName column.
			viewModel.PageQuery = @"SELECT DISTINCT(c.rowid) as cachID, master.*, summary.*, parent.ProcessName, parent.PID" +
								  @" FROM %CACHEDTABLENAME% c" +
			                      @" INNER JOIN Ports master ON master.ID = c.MasterID" +
			                      @" LEFT OUTER JOIN ItemSummaries summary ON summary.ID = master.ItemSummaryID" +
								  @" LEFT OUTER JOIN Processes parent ON parent.ID = master.ProcessID" +
			                      @" %PAGING CLAUSE%";
			
			var complexFilterSpec = new ComplexFilterSpec()
			                        {
			                           FilterCondition = FilterCondition.AND
			                        };
			complexFilterSpec.Filters.Add(new SimpleFilterSpec()
											{
												FilterField = "ProcessID",
												FilterOperator = FilterOperator.Equal
											});
			
			// Port rows are matched to their owning process by the page's id filter on ParentID,
			// which the base query takes from the port's ProcessID.

			viewModel.ScrollToolTipBindingPath = "[ProcessName]";

			viewModel.CheckAnalysisDependencies();

			return viewModel;
		}
	}

	#endregion
}
