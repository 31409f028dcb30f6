/*
 * Builds a VirtualizedGridViewModel set up for one kind of collected data, chosen by a
 * VirtualizedGridViewModelType value. The public factory method creates a fresh model and marks it
 * as supporting configuration requests. It then dispatches on the type to a private initializer,
 * which changes that same instance in place before the factory returns it. Each initializer checks
 * that the model's LayoutManager and QueryBuilder exist, names the layout, stores the navigation
 * context, and installs a count query and a paged page query that share the %WHERE CLAUSE% token.
 * Some initializers also add preset filters, id-filter columns, find support, whitelist commands
 * or context commands, and their Field values must match column names or aliases that the page
 * query returns.
 */
using System;
using System.Linq;
using System.Windows;
using BelbeVia.UI.ViewModel;
using BelbeVia.UI.Commands;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// Stateless holder for the factory method and its per-type initializers. It has no fields, so
    /// each call works only on the model it creates and on the context passed in, and separate
    /// calls share nothing.
    /// </summary>
    public class VirtualizedGridViewModelFactory
    {
        /// <summary>
        /// Returns a new model configured for the requested grid type. The context is not checked
        /// here; every initializer stores it on the layout manager as given. Each call yields its
        /// own instance, so changing one returned grid cannot affect another.
        /// </summary>
        public static VirtualizedGridViewModel GetVirtualizedGridViewModelFromType( VirtualizedGridViewModelType virtualizedGridViewModelType, NavigationContext context )
        {
            // The parameterless constructor must leave LayoutManager and QueryBuilder non-null, or
            // every initializer throws ApplicationException before configuring anything.
            // Filter.FilterSpecs and ContextCommands are used without checks by the initializers
            // that touch them, so they must also exist after construction.
            VirtualizedGridViewModel virtualizedGridViewModel = new VirtualizedGridViewModel();
            // Set before the switch, so it holds for every returned model, including one whose
            // type value reaches default.
            virtualizedGridViewModel.SupportsConfigurationRequesting = true;

            // Each case calls exactly one initializer and breaks. A new grid type needs both an
            // enum member and a case here; without the case it falls to default with no error.
            switch ( virtualizedGridViewModelType )
            {
                case VirtualizedGridViewModelType.Ports:
                    // The initializer receives the same instance that will be returned, so all of
                    // its settings land on the caller's model.
                    InitializeAsPortsVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.ProcessStrings:
                    InitializeAsProcessStringsVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.MemorySections:
                    InitializeAsMemorySectionsVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.Handles:
                    InitializeAsHandlesVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.Processes:
                    InitializeAsProcessesVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.HierarchicalProcesses:
                    InitializeAsHierarchicalProcessesVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.DetailedMemorySections:
                    InitializeAsDetailedMemorySectionsVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.Hooks:
                    InitializeAsHooksVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.Modules:
                    InitializeAsModulesVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.Devices:
                    InitializeAsDevicesVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.SectionImports:
                    InitializeAsSectionImportsVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.SectionExports:
                    InitializeAsSectionExportsVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.DriverImports:
                    InitializeAsDriverImportsVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.DriverExports:
                    InitializeAsDriverExportsVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.DriverStrings:
                    InitializeAsDriverStringsVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.Disks:
                    InitializeAsDisksVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.Volumes:
                    InitializeAsVolumesVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.Registry:
                    InitializeAsRegistryVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.Services:
                    InitializeAsServicesVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.Events:
                    InitializeAsEventsVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.Files:
                    InitializeAsFilesVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.Tasks:
                    InitializeAsTasksVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.RegistryHives:
                    InitializeAsRegistryHivesVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.Users:
                    InitializeAsUsersVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.UrlHistory:
                    InitializeAsUrlHistoryVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.CookieHistory:
                    InitializeAsCookieHistoryVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.FormHistoryItem:
                    InitializeAsFormHistoryItemVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.FileDownloadHistory:
                    InitializeAsFileDownloadHistoryVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.ArpEntries:
                    InitializeAsArpEntriesVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.DnsEntries:
                    InitializeAsDnsEntriesVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.RouteEntries:
                    InitializeAsRouteEntriesVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.Prefetch:
                    InitializeAsPrefetchVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.Persistence:
                    InitializeAsPersistenceVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.SystemRestore:
                    InitializeAsSystemRestoreVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.Strings:
                    InitializeAsStringsVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.RecordData:
                    InitializeAsRecordDataVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.Networks:
                    InitializeAsNetworksVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                case VirtualizedGridViewModelType.IPs:
                    InitializeAsIPsVirtualizedGridViewModel( virtualizedGridViewModel, context );
                    break;
                // An unmatched value raises no exception and leaves the model with no layout name
                // and no queries, only the configuration flag set above.
                default:
                    break;
            }
            // The instance is returned after the initializer has changed it in place; none of the
            // initializers returns a value of its own.
            return virtualizedGridViewModel;
        }

        /// <summary>
        /// IPs grid over a single table with no joins, so the count and the page query read the
        /// same rows once the same WHERE text fills both.
        /// </summary>
        private static void  InitializeAsIPsVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            // A null model raises NullReferenceException with "model" as its message. Every
            // initializer in the class opens with this same pair of checks.
            if ( model == null )
            {
                throw new NullReferenceException( "model" );
            }
            // Both members are dereferenced below. Failing here, before any assignment, keeps the
            // model from being left half configured.
            if ( ( model.LayoutManager == null ) || ( model.QueryBuilder == null ) )
            {
                throw new ApplicationException( "model was not initialized properly" );
            }
            
            // The layout name is the only thing that tells the layout manager which listing this
            // grid is.
            model.LayoutManager.Name = "IPListingView";
            // Stored as given, with no null check; the factory never reads the context itself.
            model.LayoutManager.NavigationContext = context;
            // Cleared explicitly. Among all the grids, only the two process grids set this flag to
            // true.
            model.IsIdFilterAProcess = false;
            // The count query carries only the WHERE token and returns one total over the filtered
            // rows, so it needs no sort or paging.
            model.QueryBuilder.DefaultCountQuery = "SELECT COUNT( * ) FROM IPs %WHERE CLAUSE%";
            // Uses the same WHERE token plus SORT, LIMIT and OFFSET tokens. If those become 50 and
            // 100, for example, SQL returns the 101st through 150th rows of the filtered, sorted
            // set.
            model.QueryBuilder.DefaultSortFilterQuery = "SELECT ip.* FROM IPs ip %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%";
        }

        /// <summary>
        /// Networks grid with the same single-table shape as the IPs grid, reading Networks under
        /// the alias network.
        /// </summary>
        private static void InitializeAsNetworksVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if ( model == null )
            {
                throw new NullReferenceException( "model" );
            }
            if ( ( model.LayoutManager == null ) || ( model.QueryBuilder == null ) )
            {
                throw new ApplicationException( "model was not initialized properly" );
            }
            
            model.LayoutManager.Name = "NetworkListingView";
            model.LayoutManager.NavigationContext = context;
            model.IsIdFilterAProcess = false;
            model.QueryBuilder.DefaultCountQuery = "SELECT COUNT( * ) FROM Networks %WHERE CLAUSE%";
            // The page query selects network.*, so every column of the table reaches the grid's
            // rows.
            model.QueryBuilder.DefaultSortFilterQuery = "SELECT network.* FROM Networks network %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%";
        }

        /// <summary>
        /// RecordData grid over one table under the alias recdata, with no joins or extra commands.
        /// </summary>
        private static void InitializeAsRecordDataVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if ( model == null )
            {
                throw new NullReferenceException( "model" );
            }
            if ( ( model.LayoutManager == null ) || ( model.QueryBuilder == null ) )
            {
                throw new ApplicationException( "model was not initialized properly" );
            }
            
            model.LayoutManager.Name = "RecordDataListingView";
            model.LayoutManager.NavigationContext = context;
            model.IsIdFilterAProcess = false;
            model.QueryBuilder.DefaultCountQuery = "SELECT COUNT( * ) FROM RecordData %WHERE CLAUSE%";
            // The page query selects recdata.*, the whole row of each RecordData entry.
            model.QueryBuilder.DefaultSortFilterQuery = "SELECT recdata.* FROM RecordData recdata %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%";
        }

        /// <summary>
        /// Ports grid: each port row is joined to its owning process by Pid, not by the process row
        /// ID, and carries that process's name and path.
        /// </summary>
        private static void InitializeAsPortsVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if( model == null )
            {
                throw new NullReferenceException( "model" );
            }
            if( ( model.LayoutManager == null ) || ( model.QueryBuilder == null ) )
            {
                throw new ApplicationException( "model was not initialized properly" );
            }
            
            model.LayoutManager.Name                    = "PortListingView";
            model.LayoutManager.NavigationContext       = context;
            // COUNT(DISTINCT port.ID) counts a port once even if its Pid matches several Processes
            // rows. For example, a port whose Pid appears on two process rows gives two joined
            // rows but adds only 1 to the total. The INNER JOIN drops ports whose Pid matches no
            // process.
            model.QueryBuilder.DefaultCountQuery        = "SELECT COUNT( DISTINCT( port.ID ) ) FROM Ports port INNER JOIN Processes proc ON port.Pid = proc.Pid %WHERE CLAUSE%";
            // proc.Path is renamed ProcPath so the process path has its own column name beside the
            // port.* columns, while proc.Name keeps its plain name.
            model.QueryBuilder.DefaultSortFilterQuery   = "SELECT DISTINCT( port.ID ), port.*, proc.Name, proc.Path as ProcPath FROM Ports port INNER JOIN Processes proc ON port.Pid = proc.Pid %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%";
        }

        /// <summary>
        /// Strings found in processes. String rows are joined to Processes through ProcStringsId =
        /// proc.ID, so each string carries the owning process's Name and Pid.
        /// </summary>
        private static void InitializeAsProcessStringsVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if( model == null )
            {
                throw new NullReferenceException( "model" );
            }
            if( ( model.LayoutManager == null ) || ( model.QueryBuilder == null ) )
            {
                throw new ApplicationException( "model was not initialized properly" );
            }
            
            model.LayoutManager.Name                    = "StringsListView";
            model.LayoutManager.NavigationContext       = context;
            // The id-filter column is ProcStringsId, the same key the join uses to reach the
            // process row.
            model.IdFilterField                         = "ProcStringsId";
            // Find works against StringValue, the column that the web search command below also
            // reads.
            model.FindFilterField                       = "StringValue";
            model.FindEnabled                           = true;
            // INNER JOIN: a string whose ProcStringsId matches no process row is neither counted
            // nor listed, so the count and the page agree.
            model.QueryBuilder.DefaultCountQuery        = "SELECT COUNT( * ) FROM StringListItems str INNER JOIN Processes proc ON str.ProcStringsId = proc.ID %WHERE CLAUSE%";
            model.QueryBuilder.DefaultSortFilterQuery   = "SELECT str.*, proc.Name, proc.Pid FROM StringListItems str INNER JOIN Processes proc ON str.ProcStringsId = proc.ID %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%";
            
            // The command reads StringValue from the selected row, a column that str.* supplies.
            // Field must name a column the page query returns, and FieldName carries the display
            // text "String".
            model.ContextCommands.Add( new WebSearchSelectedItemUserViewModelCommand( model )  { Field = "StringValue", FieldName = "String" } );
        }

        /// <summary>
        /// General strings grid. It reads StringListItems directly, with no join, and sets no
        /// id-filter or find column here, unlike the process and driver string grids.
        /// </summary>
        private static void InitializeAsStringsVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if( model == null )
            {
                throw new NullReferenceException( "model" );
            }
            if( ( model.LayoutManager == null ) || ( model.QueryBuilder == null ) )
            {
                throw new ApplicationException( "model was not initialized properly" );
            }
            
            // Uses the same layout name, StringsListView, as the process strings grid, although
            // that grid's rows also carry Name and Pid.
            model.LayoutManager.Name                    = "StringsListView";
            model.LayoutManager.NavigationContext       = context;
            model.FindEnabled                           = true;
            model.QueryBuilder.DefaultCountQuery        = "SELECT COUNT( * ) FROM StringListItems %WHERE CLAUSE%";
            model.QueryBuilder.DefaultSortFilterQuery   = "SELECT * FROM StringListItems  %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%";
            // The same web search command as the process strings grid, reading StringValue from
            // the selected row.
            model.ContextCommands.Add( new WebSearchSelectedItemUserViewModelCommand( model ) { Field = "StringValue", FieldName = "String" } );
        }

        /// <summary>
        /// Memory-section grid. It lists sections with their owning process and, where one exists,
        /// their module reputation row from MRIModules.
        /// </summary>
        private static void InitializeAsMemorySectionsVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if( model == null )
            {
                throw new NullReferenceException( "model" );
            }
            if( ( model.LayoutManager == null ) || ( model.QueryBuilder == null ) )
            {
                throw new ApplicationException( "model was not initialized properly" );
            }
            
            // IsMD5 and both whitelist commands are assigned before UpdateWhiteListFilters runs,
            // so whatever that call reads from them is already set for this grid.
            model.IsMD5                   = true;
            // The two commands differ only in the final flag, false for the remove command and
            // true for the apply command, and both use the MemorySections audit type. The detailed
            // memory grid repeats this pairing, and the device grid uses it with the Devices audit
            // type.
            model.RemoveWhitelistFilterCommand = new WhitelistFilterCommand( model, WhitelistFilterAuditType.MemorySections, false );
            model.ApplyWhitelistFilterCommand = new WhitelistFilterCommand( model, WhitelistFilterAuditType.MemorySections, true );
            model.UpdateWhiteListFilters();
             
            // Only after the whitelist setup does the method turn to the usual layout name and
            // context.
            model.LayoutManager.Name                    = "MemorySectionListingView";
            model.LayoutManager.NavigationContext       = context;

            // The id filter uses the qualified column sections.ProcessId, and IdFilterAsField
            // holds SectionsProcessId, the alias the page query gives that column. Both must stay
            // in step with the select list.
            model.IdFilterField                         = "sections.ProcessId";
            model.IdFilterAsField                       = "SectionsProcessId";
            
            // LEFT OUTER JOIN keeps sections that have no MRIModules row, with their mri columns
            // null. The INNER JOIN on Processes drops sections whose ProcessId matches no process.
            // The page query repeats both joins, so the total and the pages cover the same rows.
            model.QueryBuilder.DefaultCountQuery = "SELECT COUNT( * ) " +
                                                   "FROM MemorySections sections " +
                                                     "LEFT OUTER JOIN MRIModules mri " +
                                                       "ON sections.ID = mri.MemorySectionId " +
                                                   "INNER JOIN Processes proc " +
                                                     "ON proc.ID = sections.ProcessId " +
                                                   "%WHERE CLAUSE%";


                                                                                                                   
            // Both Name columns are aliased, to SectionName and ProcessName, and proc.Pid becomes
            // ProcPid, so section and process values do not collide in a row. The two whitelist
            // flags are also selected, under their own names.
            model.QueryBuilder.DefaultSortFilterQuery = "SELECT sections.ID, sections.Name as SectionName, sections.Injected, sections.Protection, sections.RegionStart, sections.RegionSizeInBytes, sections.RawFlags, sections.Mapped, sections.ProcessId as SectionsProcessId, sections.IsMD5InWhitelist as IsMD5InWhitelist, sections.IsMemD5InWhitelist as IsMemD5InWhitelist, mri.Occurence, mri.Count, mri.TrustStatus, proc.Name as ProcessName, proc.Pid as ProcPid FROM MemorySections sections LEFT OUTER JOIN MRIModules mri ON sections.ID = mri.MemorySectionId INNER JOIN Processes proc ON proc.ID = sections.ProcessId %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%";
            
        }

        /// <summary>
        /// Handle grid. Each handle is shown with its process and with reputation data matched by
        /// the handle's name.
        /// </summary>
        private static void InitializeAsHandlesVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if (model == null)
            {
                throw new NullReferenceException("model");
            }
            if ((model.LayoutManager == null) || (model.QueryBuilder == null))
            {
                throw new ApplicationException("model was not initialized properly");
            }

            // Adds a preset filter on handle.Name with the NotEqual operator, combined with AND.
            // No compare value is set here, so the spec keeps whatever value FilterSpec starts
            // with.
            FilterSpec spec = new FilterSpec();
            spec.FilterField = "handle.Name";
            spec.FilterOperator = FilterOperator.NotEqual;
            spec.FilterCondition = FilterCondition.AND;
            model.Filter.FilterSpecs.Add( spec );

            model.LayoutManager.Name                   = "HandleListingView";
            // The bracketed path is WPF indexer syntax. The tool tip reads the row's HandleName
            // entry, the alias the page query gives to handle.Name.
            model.ScrollToolTipBindingPath                         = "[HandleName]";
            model.LayoutManager.NavigationContext      = context;
            // The trust join matches on name, so one HandleTrustStatus row applies to every handle
            // with that name. Handles with no trust row stay in the results, with TrustStatus and
            // Occurence null.
            model.QueryBuilder.DefaultCountQuery       = "SELECT COUNT( * ) FROM Handles handle LEFT OUTER JOIN HandleTrustStatus trust ON handle.Name = trust.HandleName INNER JOIN Processes proc ON proc.ID = handle.ProcessId %WHERE CLAUSE%";
            // handle.Name is aliased HandleName and proc.Name is aliased ProcessName, so the two
            // Name columns stay apart. The preset filter above still names the qualified column
            // handle.Name.
            model.QueryBuilder.DefaultSortFilterQuery  = "SELECT handle.ID, handle.ProcessId, handle.Name as HandleName, handle.HandleType, trust.TrustStatus, trust.Occurence, proc.Name as ProcessName, proc.Pid FROM Handles handle LEFT OUTER JOIN HandleTrustStatus trust ON handle.Name = trust.HandleName INNER JOIN Processes proc ON proc.ID = handle.ProcessId %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%";
        }

        /// <summary>
        /// Named-section variant of the memory grid. It has the same joins and whitelist setup,
        /// adds a nested preset filter, and uses the NamedSectionsView layout.
        /// </summary>
        private static void InitializeAsDetailedMemorySectionsVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if( model == null )
            {
                throw new NullReferenceException( "model" );
            }
            if( ( model.LayoutManager == null ) || ( model.QueryBuilder == null ) )
            {
                throw new ApplicationException( "model was not initialized properly" );
            }

            // Same order as the memory-section grid: the flag and both commands are in place
            // before UpdateWhiteListFilters runs.
            model.IsMD5                   = true;
            model.RemoveWhitelistFilterCommand = new WhitelistFilterCommand( model, WhitelistFilterAuditType.MemorySections, false );
            model.ApplyWhitelistFilterCommand = new WhitelistFilterCommand( model, WhitelistFilterAuditType.MemorySections, true );
            model.UpdateWhiteListFilters();

            // The outer spec has no field of its own and is combined with AND. It only groups the
            // two child specs below, which are combined with OR among themselves.
            FilterSpec filter = new FilterSpec();
            filter.FilterCondition = FilterCondition.AND;

            // First child tests sections.Name with NotEqual.
            FilterSpec filter1 = new FilterSpec();
            filter1.FilterField = "sections.Name";
            filter1.FilterOperator = FilterOperator.NotEqual;
            filter1.FilterCondition = FilterCondition.OR;
            filter.FilterSpecs.Add( filter1 );

            // Second child tests the Injected column with NotEqual and is OR-ed with the first.
            FilterSpec filter2 = new FilterSpec();
            filter2.FilterField = "Injected";
            filter2.FilterOperator = FilterOperator.NotEqual;
            filter2.FilterCondition = FilterCondition.OR;
            filter.FilterSpecs.Add( filter2 );
            
            // Only the outer spec is added to the model's filter list; the two children live
            // inside it.
            model.Filter.FilterSpecs.Add( filter );

            model.LayoutManager.Name = "NamedSectionsView";
            model.LayoutManager.NavigationContext = context;

            // Same column-and-alias pair as the memory-section grid, matching the alias
            // SectionsProcessId in the page query below.
            model.IdFilterField = "sections.ProcessId";
            model.IdFilterAsField = "SectionsProcessId";

            // The count query is the same as the memory-section grid's, so both grids count the
            // same joined rows before their filters apply.
            model.QueryBuilder.DefaultCountQuery = "SELECT COUNT( * ) " +
                                                   "FROM MemorySections sections " +
                                                     "LEFT OUTER JOIN MRIModules mri " +
                                                       "ON sections.ID = mri.MemorySectionId " +
                                                   "INNER JOIN Processes proc " +
                                                     "ON proc.ID = sections.ProcessId " +
                                                   "%WHERE CLAUSE%";
                                                                                                         
            // Unlike the memory-section grid, proc.Name and proc.Pid keep their plain names here,
            // and no region, protection, mapping or flag columns are selected.
            model.QueryBuilder.DefaultSortFilterQuery = "SELECT sections.ID, sections.Name As SectionName, sections.Injected, sections.ProcessId as SectionsProcessId, sections.IsMD5InWhitelist as IsMD5InWhitelist, sections.IsMemD5InWhitelist as IsMemD5InWhitelist, mri.Occurence, mri.Count, mri.TrustStatus, proc.Name, proc.Pid FROM MemorySections sections LEFT OUTER JOIN MRIModules mri ON sections.ID = mri.MemorySectionId INNER JOIN Processes proc ON proc.ID = sections.ProcessId %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%";
                                                    
        }

        /// <summary>
        /// Flat process grid listing every process with its reputation score and its parent's name.
        /// </summary>
        private static void InitializeAsProcessesVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if( model == null )
            {
                throw new NullReferenceException( "model" );
            }
            if( ( model.LayoutManager == null ) || ( model.QueryBuilder == null ) )
            {
                throw new ApplicationException( "model was not initialized properly" );
            }

            model.LayoutManager.Name                    = "ProcessListingView";
            model.LayoutManager.NavigationContext       = context;
            // ProcId serves as both the filter field and its alias, because the page query selects
            // proc.ID as ProcId.
            model.IdFilterField                         = "ProcId";
            model.IdFilterAsField                       = "ProcId";
            // The tool tip reads ProcName, the alias of proc.Name.
            model.ScrollToolTipBindingPath                         = "[ProcName]";
            // Set true here and in the hierarchical grid only.
            model.IsIdFilterAProcess                    = true;
            // Both joins are LEFT OUTER, so processes with no score or no matching parent stay
            // listed. The parent is found by Pid, so a ParentPid that matches two process rows
            // gives two joined rows, and COUNT(DISTINCT proc.ID) still counts that process once.
            model.QueryBuilder.DefaultCountQuery        = "SELECT COUNT( DISTINCT( proc.ID ) ) FROM Processes proc LEFT OUTER JOIN MRIScores mri ON mri.ProcessId = proc.ID LEFT OUTER JOIN Processes parent ON proc.ParentPid = parent.Pid %WHERE CLAUSE%";
            // mri.Score is selected twice, as Score and as MRIScore, so bindings can use either
            // name. Every process column is aliased with a Proc prefix, which keeps them apart
            // from parent.Name, here ParentName.
            model.QueryBuilder.DefaultSortFilterQuery   = "SELECT DISTINCT( proc.ID ), proc.ID as ProcId, proc.Name As ProcName, proc.Path As ProcPath, proc.Arguments As ProcArguments, proc.Username As ProcUsername, proc.Pid As ProcPid, proc.ParentPid As ProcParentPid, proc.StartTime As ProcStartTime, proc.KernelTimeElapsed As ProcKernelTimeElapsed, proc.UserTimeElapsed As ProcUserTimeElapsed, proc.Hidden As ProcHidden, proc.Sid as ProcSid, mri.Score, parent.Name As ParentName, mri.Score as MRIScore FROM Processes proc LEFT OUTER JOIN MRIScores mri ON mri.ProcessId = proc.ID LEFT OUTER JOIN Processes parent ON proc.ParentPid = parent.Pid %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%";
            
            // The commands read ProcName and ProcPid, aliases from the page query. The acquire
            // command is given the Process acquisition type.
            model.ContextCommands.Add( new WebSearchSelectedItemUserViewModelCommand( model ) { Field = "ProcName", FieldName = "Process" } );
            model.ContextCommands.Add( new QueueAcquireSelectedItemUserViewModelCommand( model ) { Field = "ProcPid", FieldName = "Process Address Space", AcquisitionType = AcquisitionType.Process } );
        }


        /// <summary>
        /// Tree-shaped process grid. Its rows come from HierarchicalProcesses, with the depth and
        /// child flags that the tree needs.
        /// </summary>
        private static void InitializeAsHierarchicalProcessesVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if( model == null )
            {
                throw new NullReferenceException( "model" );
            }
            if( ( model.LayoutManager == null ) || ( model.QueryBuilder == null ) )
            {
                throw new ApplicationException( "model was not initialized properly" );
            }

            model.LayoutManager.Name                    = "HierarchicalProcessListingView";
            model.LayoutManager.NavigationContext       = context;
            // Same ProcId filter pair as the flat grid; the page query still selects proc.ID as
            // ProcId alongside proc.*.
            model.IdFilterField                         = "ProcId";
            model.IdFilterAsField                       = "ProcId";
            model.IsIdFilterAProcess                    = true;
            // Plain JOIN is an inner join, so a process appears only if it has both a
            // HierarchicalProcesses row and an MRIScores row. In the flat grid the score join is
            // optional.
            model.QueryBuilder.DefaultCountQuery        = "SELECT COUNT( DISTINCT(proc.ID) ) FROM Processes proc JOIN HierarchicalProcesses hier on hier.ProcessId = proc.ID JOIN MRIScores mri ON mri.ProcessId = proc.ID LEFT OUTER JOIN Processes parent ON proc.ParentPid = parent.Pid %WHERE CLAUSE%";
            // A fixed ORDER BY hier.ID takes the place of the SORT token, so rows keep the order
            // stored in HierarchicalProcesses, with Depth and HasChildren alongside each one.
            model.QueryBuilder.DefaultSortFilterQuery   = "SELECT DISTINCT( proc.ID ), proc.*, proc.ID as ProcId, mri.Score, mri.Score as MRIScore, mri.ProcessId as MRIProcessId, hier.Depth, hier.HasChildren, parent.Name FROM Processes proc JOIN HierarchicalProcesses hier on hier.ProcessId = proc.ID JOIN MRIScores mri ON mri.ProcessId = proc.ID LEFT OUTER JOIN Processes parent ON proc.ParentPid = parent.Pid %WHERE CLAUSE% ORDER BY hier.ID LIMIT %LIMIT% OFFSET %OFFSET%";
            
            // Because proc.* is selected without aliases here, the commands read Name and Pid
            // rather than ProcName and ProcPid.
            model.ContextCommands.Add( new WebSearchSelectedItemUserViewModelCommand( model ) { Field = "Name", FieldName = "Process" } );
            model.ContextCommands.Add( new QueueAcquireSelectedItemUserViewModelCommand( model ) { Field = "Pid", FieldName = "Process Address Space", AcquisitionType = AcquisitionType.Process } );
        }

        /// <summary>
        /// Hook grid listing hooks with an optional trust status matched by hook ID.
        /// </summary>
        private static void InitializeAsHooksVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if( model == null )
            {
                throw new NullReferenceException( "model" );
            }
            if( ( model.LayoutManager == null ) || ( model.QueryBuilder == null ) )
            {
                throw new ApplicationException( "model was not initialized properly" );
            }


            model.LayoutManager.Name                        = "HookListingView";
            model.LayoutManager.NavigationContext           = context;
            // HookedModule comes from hooks.*, and the first acquire command below reads the same
            // column.
            model.ScrollToolTipBindingPath                  = "[HookedModule]";
            model.IsIdFilterAProcess                        = false;
            // LEFT OUTER JOIN keeps hooks that have no HookTrustStatus row, with TrustStatus null.
            model.QueryBuilder.DefaultCountQuery            = "SELECT COUNT( * ) FROM Hooks hooks LEFT OUTER JOIN HookTrustStatus trust ON trust.HookId = hooks.ID %WHERE CLAUSE%";
            model.QueryBuilder.DefaultSortFilterQuery       = "SELECT hooks.*, trust.TrustStatus FROM Hooks hooks LEFT OUTER JOIN HookTrustStatus trust ON trust.HookId = hooks.ID %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%";
            
            // Two acquire commands, one for each side of the hook, both with the Driver
            // acquisition type. They read HookedModule and HookingModule from hooks.*.
            model.ContextCommands.Add( new QueueAcquireSelectedItemUserViewModelCommand( model ) { Field = "HookedModule", FieldName = "Hooked Driver", AcquisitionType = AcquisitionType.Driver } );
            model.ContextCommands.Add( new QueueAcquireSelectedItemUserViewModelCommand( model ) { Field = "HookingModule", FieldName = "Hooking Driver", AcquisitionType = AcquisitionType.Driver } );
        }

        /// <summary>
        /// Module grid over ModuleItems alone, with a driver acquire command on each row.
        /// </summary>
        private static void InitializeAsModulesVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if( model == null )
            {
                throw new NullReferenceException( "model" );
            }
            if( ( model.LayoutManager == null ) || ( model.QueryBuilder == null ) )
            {
                throw new ApplicationException( "model was not initialized properly" );
            }
            
            model.LayoutManager.Name                        = "ModuleItemsListingView";
            model.LayoutManager.NavigationContext           = context;
            // The tool tip reads ModuleName, which comes from modules.*.
            model.ScrollToolTipBindingPath                  = "[ModuleName]";
            model.IsIdFilterAProcess                        = false;
            model.QueryBuilder.DefaultCountQuery            = "SELECT COUNT( * ) FROM  ModuleItems modules %WHERE CLAUSE%";
            model.QueryBuilder.DefaultSortFilterQuery       = "SELECT modules.* FROM ModuleItems modules %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%";
            
            // The driver acquire command reads ModuleName, the same column the tool tip uses.
            model.ContextCommands.Add( new QueueAcquireSelectedItemUserViewModelCommand( model ) { Field = "ModuleName", FieldName = "Driver", AcquisitionType = AcquisitionType.Driver } );
        }

        /// <summary>
        /// Device tree grid. It shows devices with their driver's name and whitelist flag and uses
        /// the Devices whitelist audit type.
        /// </summary>
        private static void InitializeAsDevicesVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if( model == null )
            {
                throw new NullReferenceException( "model" );
            }
            if( ( model.LayoutManager == null ) || ( model.QueryBuilder == null ) )
            {
                throw new ApplicationException( "model was not initialized properly" );
            }
            
            // Same remove/apply pairing as the memory grids, but IsMD5 is not set here before
            // UpdateWhiteListFilters runs.
            model.RemoveWhitelistFilterCommand = new WhitelistFilterCommand( model, WhitelistFilterAuditType.Devices, false );
            model.ApplyWhitelistFilterCommand = new WhitelistFilterCommand( model, WhitelistFilterAuditType.Devices, true );
            model.UpdateWhiteListFilters();
            
            model.LayoutManager.Name                        = "DeviceTreeView";
            model.LayoutManager.NavigationContext           = context;
            model.IsIdFilterAProcess                        = false;
            // LEFT OUTER JOIN keeps devices that have no driver row, with DriverName and the
            // whitelist flag null.
            model.QueryBuilder.DefaultCountQuery            = "SELECT COUNT( * ) FROM DeviceTree dev LEFT OUTER JOIN DriverItems drv ON drv.ID = dev.DriverId  %WHERE CLAUSE%";
            // Unlike most page queries in this class, this one has no SORT token; LIMIT and OFFSET
            // still page through the filtered rows.
            model.QueryBuilder.DefaultSortFilterQuery       = "SELECT dev.*, drv.DriverName, drv.IsMD5InWhitelist as IsMD5InWhitelist FROM DeviceTree dev LEFT OUTER JOIN DriverItems drv ON drv.ID = dev.DriverId %WHERE CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%";
            
            // The acquire command reads DriverName, the column the join brings in from
            // DriverItems.
            model.ContextCommands.Add( new QueueAcquireSelectedItemUserViewModelCommand( model ) { Field = "DriverName", FieldName = "Driver", AcquisitionType = AcquisitionType.Driver } );
        }

        /// <summary>
        /// Imports of a memory section. The joins walk from section to PE info to module to import
        /// string.
        /// </summary>
        private static void InitializeAsSectionImportsVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if( model == null )
            {
                throw new NullReferenceException( "model" );
            }
            if( ( model.LayoutManager == null ) || ( model.QueryBuilder == null ) )
            {
                throw new ApplicationException( "model was not initialized properly" );
            }
            
            // A preset AND filter on peinfo.ID with NotEqual. The other three import and export
            // grids add the same spec.
            FilterSpec spec = new FilterSpec();
            spec.FilterField = "peinfo.ID";
            spec.FilterOperator = FilterOperator.NotEqual;
            spec.FilterCondition = FilterCondition.AND;
            model.Filter.FilterSpecs.Add( spec );


            model.LayoutManager.Name                        = "SectionImportsListingView";
            model.LayoutManager.NavigationContext           = context;
            // The id-filter column is section.ID, the root of the join chain.
            model.IdFilterField                             = "section.ID";
            model.IsIdFilterAProcess                        = false;
            // Every join is inner, so a section with no PE info, module or import strings yields
            // no rows. Each row is a StringListItems entry whose ModuleId points at a module of
            // that section's PE info.
            model.QueryBuilder.DefaultCountQuery            = "SELECT COUNT( * ) FROM MemorySections section INNER JOIN PEInfos peinfo on peinfo.MemorySectionID = section.ID INNER JOIN Modules module ON module.PEInfoId = peinfo.ID INNER JOIN StringListItems import ON import.ModuleId = module.ID %WHERE CLAUSE%;";
            // Returns only ModuleName and StringValue, exactly the two fields the web search
            // commands read.
            model.QueryBuilder.DefaultSortFilterQuery       = "SELECT module.Name as ModuleName, import.StringValue FROM MemorySections section INNER JOIN PEInfos peinfo on peinfo.MemorySectionID = section.ID INNER JOIN Modules module ON module.PEInfoId = peinfo.ID INNER JOIN StringListItems import ON import.ModuleId = module.ID %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%;";
            model.ContextCommands.Add( new WebSearchSelectedItemUserViewModelCommand( model ) { Field = "ModuleName", FieldName = "Module" } );
            model.ContextCommands.Add( new WebSearchSelectedItemUserViewModelCommand( model ) { Field = "StringValue", FieldName = "Imported Function" } );
        }

        /// <summary>
        /// Exports of a memory section. Export strings hang directly off the PE info through
        /// PEInfoExportsId, with no Modules step.
        /// </summary>
        private static void InitializeAsSectionExportsVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if( model == null )
            {
                throw new NullReferenceException( "model" );
            }
            if( ( model.LayoutManager == null ) || ( model.QueryBuilder == null ) )
            {
                throw new ApplicationException( "model was not initialized properly" );
            }
            
            FilterSpec spec = new FilterSpec();
            spec.FilterField = "peinfo.ID";
            spec.FilterOperator = FilterOperator.NotEqual;
            spec.FilterCondition = FilterCondition.AND;
            model.Filter.FilterSpecs.Add( spec );

            model.LayoutManager.Name                        = "SectionExportsListingView";
            model.LayoutManager.NavigationContext           = context;
            // Same section.ID id filter as the imports grid, at the root of a shorter chain.
            model.IdFilterField                             = "section.ID";
            model.IsIdFilterAProcess                        = false;
            model.QueryBuilder.DefaultCountQuery            = "SELECT COUNT( * ) FROM MemorySections section INNER JOIN PEInfos peinfo on peinfo.MemorySectionID = section.ID INNER JOIN StringListItems export ON export.PEInfoExportsId = peinfo.ID %WHERE CLAUSE%;";
            // Returns only StringValue, the field the single web search command reads.
            model.QueryBuilder.DefaultSortFilterQuery       = "SELECT export.StringValue FROM MemorySections section INNER JOIN PEInfos peinfo on peinfo.MemorySectionID = section.ID INNER JOIN StringListItems export ON export.PEInfoExportsId = peinfo.ID %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%;";
            model.ContextCommands.Add( new WebSearchSelectedItemUserViewModelCommand( model ) { Field = "StringValue", FieldName = "Exported Function" } );
        }

        /// <summary>
        /// Imports of a driver. Same chain as the section imports grid, but rooted at DriverItems
        /// through peinfo.DriverID.
        /// </summary>
        private static void InitializeAsDriverImportsVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if( model == null )
            {
                throw new NullReferenceException( "model" );
            }
            if( ( model.LayoutManager == null ) || ( model.QueryBuilder == null ) )
            {
                throw new ApplicationException( "model was not initialized properly" );
            }
            
            FilterSpec spec = new FilterSpec();
            spec.FilterField = "peinfo.ID";
            spec.FilterOperator = FilterOperator.NotEqual;
            spec.FilterCondition = FilterCondition.AND;
            model.Filter.FilterSpecs.Add( spec );


            model.LayoutManager.Name                    = "DriverImportsListingView";
            model.LayoutManager.NavigationContext       = context;
            // driver.ID is the id-filter column, and the tool tip reads StringValue, the import
            // name.
            model.IdFilterField                         = "driver.ID";
            model.ScrollToolTipBindingPath              = "[StringValue]";
            model.IsIdFilterAProcess                    = false;
            model.QueryBuilder.DefaultCountQuery        = "SELECT COUNT( * ) FROM DriverItems driver INNER JOIN PEInfos peinfo on peinfo.DriverID = driver.ID INNER JOIN Modules module ON module.PEInfoId = peinfo.ID INNER JOIN StringListItems import ON import.ModuleId = module.ID %WHERE CLAUSE%;";
            // Same two output columns as the section imports grid, so both commands below find
            // their fields.
            model.QueryBuilder.DefaultSortFilterQuery   = "SELECT module.Name as ModuleName, import.StringValue FROM DriverItems driver INNER JOIN PEInfos peinfo on peinfo.DriverID = driver.ID INNER JOIN Modules module ON module.PEInfoId = peinfo.ID INNER JOIN StringListItems import ON import.ModuleId = module.ID %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%;";
            model.ContextCommands.Add( new WebSearchSelectedItemUserViewModelCommand( model ) { Field = "ModuleName", FieldName = "Module" } );
            model.ContextCommands.Add( new WebSearchSelectedItemUserViewModelCommand( model ) { Field = "StringValue", FieldName = "Imported Function" } );
        }

        /// <summary>
        /// Exports of a driver, the driver-rooted twin of the section exports grid.
        /// </summary>
        private static void InitializeAsDriverExportsVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if( model == null )
            {
                throw new NullReferenceException( "model" );
            }
            if( ( model.LayoutManager == null ) || ( model.QueryBuilder == null ) )
            {
                throw new ApplicationException( "model was not initialized properly" );
            }
            
            FilterSpec spec = new FilterSpec();
            spec.FilterField = "peinfo.ID";
            spec.FilterOperator = FilterOperator.NotEqual;
            spec.FilterCondition = FilterCondition.AND;
            model.Filter.FilterSpecs.Add( spec );

            model.LayoutManager.Name                        = "DriverExportsListingView";
            model.LayoutManager.NavigationContext           = context;
            model.IdFilterField                             = "driver.ID";
            model.ScrollToolTipBindingPath                  = "[StringValue]";
            model.IsIdFilterAProcess                        = false;
            model.QueryBuilder.DefaultCountQuery            = "SELECT COUNT( * ) FROM DriverItems driver INNER JOIN PEInfos peinfo on peinfo.DriverID = driver.ID INNER JOIN StringListItems export ON export.PEInfoExportsId = peinfo.ID %WHERE CLAUSE%;";
            // Only StringValue is returned; rows exist only for drivers with a PE info that has
            // export strings.
            model.QueryBuilder.DefaultSortFilterQuery       = "SELECT export.StringValue FROM DriverItems driver INNER JOIN PEInfos peinfo on peinfo.DriverID = driver.ID INNER JOIN StringListItems export ON export.PEInfoExportsId = peinfo.ID %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%;";
            model.ContextCommands.Add( new WebSearchSelectedItemUserViewModelCommand( model ) { Field = "StringValue", FieldName = "Exported Function" } );
        }

        /// <summary>
        /// Strings of a driver. The grid reads StringListItems directly and sets DriverId as its
        /// id-filter column.
        /// </summary>
        private static void InitializeAsDriverStringsVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if( model == null )
            {
                throw new NullReferenceException( "model" );
            }
            if( ( model.LayoutManager == null ) || ( model.QueryBuilder == null ) )
            {
                throw new ApplicationException( "model was not initialized properly" );
            }
            
            model.LayoutManager.Name                   = "DriverStringsView";
            model.LayoutManager.NavigationContext      = context;
            model.IdFilterField                        = "DriverId";
            model.IsIdFilterAProcess                   = false;
            model.ScrollToolTipBindingPath             = "[StringValue]";
            // Find targets StringValue, the same column the tool tip and the web search command
            // read.
            model.FindFilterField                      = "StringValue";
            model.FindEnabled                          = true;
            model.QueryBuilder.DefaultCountQuery       =  "SELECT COUNT( * ) FROM StringListItems %WHERE CLAUSE%";
            model.QueryBuilder.DefaultSortFilterQuery  =  "SELECT * FROM StringListItems  %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%";
            model.ContextCommands.Add( new WebSearchSelectedItemUserViewModelCommand( model ) { Field = "StringValue", FieldName = "String" } );
        }

        /// <summary>
        /// Disk grid with one row per partition, each carrying its disk's name and size.
        /// </summary>
        private static void InitializeAsDisksVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if( model == null )
            {
                throw new NullReferenceException( "model" );
            }
            if( ( model.LayoutManager == null ) || ( model.QueryBuilder == null ) )
            {
                throw new ApplicationException( "model was not initialized properly" );
            }
            model.LayoutManager.Name                    = "DiskItemsListingView";
            model.LayoutManager.NavigationContext       = context;
            model.IsIdFilterAProcess                    = false;
            // This count query inner joins DiskItems, as the page query does.
            model.QueryBuilder.DefaultCountQuery        = "SELECT COUNT( * ) FROM  PartitionInfos partition INNER JOIN DiskItems disk ON disk.ID = partition.DiskItemID %WHERE CLAUSE%";
            // disk.DiskName and disk.DiskSize come first, then partition.*, and a disk with no
            // partitions has no row here.
            model.QueryBuilder.DefaultSortFilterQuery   = "SELECT disk.DiskName, disk.DiskSize, partition.* FROM PartitionInfos partition INNER JOIN DiskItems disk ON disk.ID = partition.DiskItemID %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%";
        }

        /// <summary>
        /// Volume grid over VolumeItems alone, under the alias volume.
        /// </summary>
        private static void InitializeAsVolumesVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if( model == null )
            {
                throw new NullReferenceException( "model" );
            }
            if( ( model.LayoutManager == null ) || ( model.QueryBuilder == null ) )
            {
                throw new ApplicationException( "model was not initialized properly" );
            }
            
            model.LayoutManager.Name                    = "VolumeItemsListingView";
            model.LayoutManager.NavigationContext       = context;
            model.IsIdFilterAProcess                    = false;
            model.QueryBuilder.DefaultCountQuery        = "SELECT COUNT( * ) FROM VolumeItems volume %WHERE CLAUSE%";
            model.QueryBuilder.DefaultSortFilterQuery   = "SELECT volume.* FROM VolumeItems volume %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%";
        }

        /// <summary>
        /// Registry grid over RegistryItems, under the alias registry, with no extra commands.
        /// </summary>
        private static void InitializeAsRegistryVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if( model == null )
            {
                throw new NullReferenceException( "model" );
            }
            if( ( model.LayoutManager == null ) || ( model.QueryBuilder == null ) )
            {
                throw new ApplicationException( "model was not initialized properly" );
            }

            model.LayoutManager.Name                    = "RegistryItemsListingView";
            model.LayoutManager.NavigationContext       = context;
            model.IsIdFilterAProcess                    = false;
            model.QueryBuilder.DefaultCountQuery        = "SELECT COUNT( * ) FROM RegistryItems registry %WHERE CLAUSE%";
            model.QueryBuilder.DefaultSortFilterQuery   = "SELECT registry.* FROM RegistryItems registry %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%";

        }

        /// <summary>
        /// Service grid over ServiceItems; the page query selects service.* under that alias.
        /// </summary>
        private static void InitializeAsServicesVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if( model == null )
            {
                throw new NullReferenceException( "model" );
            }
            if( ( model.LayoutManager == null ) || ( model.QueryBuilder == null ) )
            {
                throw new ApplicationException( "model was not initialized properly" );
            }

            model.LayoutManager.Name                    = "ServiceItemsListingView";
            model.LayoutManager.NavigationContext       = context;
            model.IsIdFilterAProcess                    = false;
            model.QueryBuilder.DefaultCountQuery        = "SELECT COUNT( * ) FROM ServiceItems %WHERE CLAUSE%";
            model.QueryBuilder.DefaultSortFilterQuery   = "SELECT service.* FROM ServiceItems service %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%";
        }

        /// <summary>
        /// Event log grid over EventLogItems; the page query selects event.*.
        /// </summary>
        private static void InitializeAsEventsVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if( model == null )
            {
                throw new NullReferenceException( "model" );
            }
            if( ( model.LayoutManager == null ) || ( model.QueryBuilder == null ) )
            {
                throw new ApplicationException( "model was not initialized properly" );
            }

            model.LayoutManager.Name                    = "EventItemsListingView";
            model.LayoutManager.NavigationContext       = context;
            model.IsIdFilterAProcess                    = false;
            model.QueryBuilder.DefaultCountQuery        = "SELECT COUNT( * ) FROM EventLogItems %WHERE CLAUSE%";
            model.QueryBuilder.DefaultSortFilterQuery   = "SELECT event.* FROM EventLogItems event %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%";
        }

        /// <summary>
        /// File grid over FileItems; the page query selects file.*.
        /// </summary>
        private static void InitializeAsFilesVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if( model == null )
            {
                throw new NullReferenceException( "model" );
            }
            if( ( model.LayoutManager == null ) || ( model.QueryBuilder == null ) )
            {
                throw new ApplicationException( "model was not initialized properly" );
            }

            model.LayoutManager.Name                    = "FileItemsListingView";
            model.LayoutManager.NavigationContext       = context;
            model.IsIdFilterAProcess                    = false;
            model.QueryBuilder.DefaultCountQuery        = "SELECT COUNT( * ) FROM FileItems %WHERE CLAUSE%";
            model.QueryBuilder.DefaultSortFilterQuery   = "SELECT file.* FROM FileItems file %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%";
        }

        /// <summary>
        /// Task grid over TaskItems; the page query selects task.*.
        /// </summary>
        private static void InitializeAsTasksVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if( model == null )
            {
                throw new NullReferenceException( "model" );
            }
            if( ( model.LayoutManager == null ) || ( model.QueryBuilder == null ) )
            {
                throw new ApplicationException( "model was not initialized properly" );
            }

            model.LayoutManager.Name                    = "TaskListingView";
            model.LayoutManager.NavigationContext       = context;
            model.IsIdFilterAProcess                    = false;
            model.QueryBuilder.DefaultCountQuery        = "SELECT COUNT( * ) FROM TaskItems %WHERE CLAUSE%";
            model.QueryBuilder.DefaultSortFilterQuery   = "SELECT task.* FROM TaskItems task %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%";
        }

        /// <summary>
        /// Registry hive grid over RegistryHives, under the alias reghive.
        /// </summary>
        private static void InitializeAsRegistryHivesVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if( model == null )
            {
                throw new NullReferenceException( "model" );
            }
            if( ( model.LayoutManager == null ) || ( model.QueryBuilder == null ) )
            {
                throw new ApplicationException( "model was not initialized properly" );
            }

            model.LayoutManager.Name                    = "RegistryHivesListingView";
            model.LayoutManager.NavigationContext       = context;
            model.IsIdFilterAProcess                    = false;
            model.QueryBuilder.DefaultCountQuery        = "SELECT COUNT( * ) FROM RegistryHives %WHERE CLAUSE%";
            model.QueryBuilder.DefaultSortFilterQuery   = "SELECT reghive.* FROM RegistryHives reghive %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%";
        }

        /// <summary>
        /// User account grid over UserAccounts, under the alias useracc, using the
        /// UserAccountsListingView layout.
        /// </summary>
        private static void InitializeAsUsersVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if( model == null )
            {
                throw new NullReferenceException( "model" );
            }
            if( ( model.LayoutManager == null ) || ( model.QueryBuilder == null ) )
            {
                throw new ApplicationException( "model was not initialized properly" );
            }

            model.LayoutManager.Name = "UserAccountsListingView";
            model.LayoutManager.NavigationContext = context;
            model.IsIdFilterAProcess = false;
            model.QueryBuilder.DefaultCountQuery = "SELECT COUNT( * ) FROM UserAccounts %WHERE CLAUSE%";
            model.QueryBuilder.DefaultSortFilterQuery = "SELECT useracc.* FROM UserAccounts useracc %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%";
        }

        /// <summary>
        /// URL history grid over UrlHistory, under the alias urlhistory.
        /// </summary>
        private static void InitializeAsUrlHistoryVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if( model == null )
            {
                throw new NullReferenceException( "model" );
            }
            if( ( model.LayoutManager == null ) || ( model.QueryBuilder == null ) )
            {
                throw new ApplicationException( "model was not initialized properly" );
            }

            model.LayoutManager.Name                    = "UrlHistoryListingView";
            model.LayoutManager.NavigationContext       = context;
            model.IsIdFilterAProcess                    = false;
            model.QueryBuilder.DefaultCountQuery        = "SELECT COUNT( * ) FROM UrlHistory %WHERE CLAUSE%";
            model.QueryBuilder.DefaultSortFilterQuery   = "SELECT urlhistory.* FROM UrlHistory urlhistory %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%";
        }

        /// <summary>
        /// Cookie history grid over CookieHistory, under the alias cookiehistory.
        /// </summary>
        private static void InitializeAsCookieHistoryVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if( model == null )
            {
                throw new NullReferenceException( "model" );
            }
            if( ( model.LayoutManager == null ) || ( model.QueryBuilder == null ) )
            {
                throw new ApplicationException( "model was not initialized properly" );
            }

            model.LayoutManager.Name = "CookieHistoryListingView";
            model.LayoutManager.NavigationContext = context;
            model.IsIdFilterAProcess = false;
            model.QueryBuilder.DefaultCountQuery = "SELECT COUNT( * ) FROM CookieHistory %WHERE CLAUSE%";
            model.QueryBuilder.DefaultSortFilterQuery = "SELECT cookiehistory.* FROM CookieHistory cookiehistory %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%";
        }

        /// <summary>
        /// Form history grid. The enum member is FormHistoryItem, while the table read is
        /// FormHistory.
        /// </summary>
        private static void InitializeAsFormHistoryItemVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if( model == null )
            {
                throw new NullReferenceException( "model" );
            }
            if( ( model.LayoutManager == null ) || ( model.QueryBuilder == null ) )
            {
                throw new ApplicationException( "model was not initialized properly" );
            }

            model.LayoutManager.Name = "FormHistoryListingView";
            model.LayoutManager.NavigationContext = context;
            model.IsIdFilterAProcess = false;
            model.QueryBuilder.DefaultCountQuery = "SELECT COUNT( * ) FROM FormHistory %WHERE CLAUSE%";
            model.QueryBuilder.DefaultSortFilterQuery = "SELECT formhistory.* FROM FormHistory formhistory %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%";
        }

        /// <summary>
        /// File download history grid over FileDownloadHistory, under the alias filedownload.
        /// </summary>
        private static void InitializeAsFileDownloadHistoryVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if( model == null )
            {
                throw new NullReferenceException( "model" );
            }
            if( (model.LayoutManager == null) || (model.QueryBuilder == null) )
            {
                throw new ApplicationException( "model was not initialized properly" );
            }

            model.LayoutManager.Name = "FileDownloadHistoryListingView";
            model.LayoutManager.NavigationContext = context;
            model.IsIdFilterAProcess = false;
            model.QueryBuilder.DefaultCountQuery = "SELECT COUNT( * ) FROM FileDownloadHistory %WHERE CLAUSE%";
            model.QueryBuilder.DefaultSortFilterQuery = "SELECT filedownload.* FROM FileDownloadHistory filedownload %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%";
        }

        /// <summary>
        /// ARP entries grid over ArpEntries, under the alias arpentry.
        /// </summary>
        private static void InitializeAsArpEntriesVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if (model == null)
            {
                throw new NullReferenceException("model");
            }
            if ((model.LayoutManager == null) || (model.QueryBuilder == null))
            {
                throw new ApplicationException("model was not initialized properly");
            }

            model.LayoutManager.Name = "ArpEntriesListingView";
            model.LayoutManager.NavigationContext = context;
            model.IsIdFilterAProcess = false;
            model.QueryBuilder.DefaultCountQuery = "SELECT COUNT( * ) FROM ArpEntries %WHERE CLAUSE%";
            model.QueryBuilder.DefaultSortFilterQuery = "SELECT arpentry.* FROM ArpEntries arpentry %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%";
        }

        /// <summary>
        /// DNS entries grid over DnsEntries, under the alias dnsentry.
        /// </summary>
        private static void InitializeAsDnsEntriesVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if (model == null)
            {
                throw new NullReferenceException("model");
            }
            if ((model.LayoutManager == null) || (model.QueryBuilder == null))
            {
                throw new ApplicationException("model was not initialized properly");
            }

            model.LayoutManager.Name = "DnsEntriesListingView";
            model.LayoutManager.NavigationContext = context;
            model.IsIdFilterAProcess = false;
            model.QueryBuilder.DefaultCountQuery = "SELECT COUNT( * ) FROM DnsEntries %WHERE CLAUSE%";
            model.QueryBuilder.DefaultSortFilterQuery = "SELECT dnsentry.* FROM DnsEntries dnsentry %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%";
        }

        /// <summary>
        /// Route entries grid over RouteEntries, under the alias routeentry.
        /// </summary>
        private static void InitializeAsRouteEntriesVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if (model == null)
            {
                throw new NullReferenceException("model");
            }
            if ((model.LayoutManager == null) || (model.QueryBuilder == null))
            {
                throw new ApplicationException("model was not initialized properly");
            }

            model.LayoutManager.Name = "RouteEntriesListingView";
            model.LayoutManager.NavigationContext = context;
            model.IsIdFilterAProcess = false;
            model.QueryBuilder.DefaultCountQuery = "SELECT COUNT( * ) FROM RouteEntries %WHERE CLAUSE%";
            model.QueryBuilder.DefaultSortFilterQuery = "SELECT routeentry.* FROM RouteEntries routeentry %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%";
        }

        /// <summary>
        /// Prefetch grid over the Prefetch table, under the alias prefetch.
        /// </summary>
        private static void InitializeAsPrefetchVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if (model == null)
            {
                throw new NullReferenceException("model");
            }
            if ((model.LayoutManager == null) || (model.QueryBuilder == null))
            {
                throw new ApplicationException("model was not initialized properly");
            }

            model.LayoutManager.Name = "PrefetchListingView";
            model.LayoutManager.NavigationContext = context;
            model.IsIdFilterAProcess = false;
            model.QueryBuilder.DefaultCountQuery = "SELECT COUNT( * ) FROM Prefetch %WHERE CLAUSE%";
            model.QueryBuilder.DefaultSortFilterQuery = "SELECT prefetch.* FROM Prefetch prefetch %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%";
        }

        /// <summary>
        /// Persistence grid over the Persistence table, under the alias persistence.
        /// </summary>
        private static void InitializeAsPersistenceVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if (model == null)
            {
                throw new NullReferenceException("model");
            }
            if ((model.LayoutManager == null) || (model.QueryBuilder == null))
            {
                throw new ApplicationException("model was not initialized properly");
            }

            model.LayoutManager.Name = "PersistenceListingView";
            model.LayoutManager.NavigationContext = context;
            model.IsIdFilterAProcess = false;
            model.QueryBuilder.DefaultCountQuery = "SELECT COUNT( * ) FROM Persistence %WHERE CLAUSE%";
            model.QueryBuilder.DefaultSortFilterQuery = "SELECT persistence.* FROM Persistence persistence %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%";
        }

        /// <summary>
        /// System restore grid. The enum member is singular, while the layout name and table,
        /// SystemRestores, are plural.
        /// </summary>
        private static void InitializeAsSystemRestoreVirtualizedGridViewModel( VirtualizedGridViewModel model, NavigationContext context )
        {
            if (model == null)
            {
                throw new NullReferenceException("model");
            }
            if ((model.LayoutManager == null) || (model.QueryBuilder == null))
            {
                throw new ApplicationException("model was not initialized properly");
            }

            model.LayoutManager.Name = "SystemRestoresListingView";
            model.LayoutManager.NavigationContext = context;
            model.IsIdFilterAProcess = false;
            model.QueryBuilder.DefaultCountQuery = "SELECT COUNT( * ) FROM SystemRestores %WHERE CLAUSE%";
            // Like the other single-table grids, it has no preset filter, id-filter column or
            // context command; only the layout, context, flag and the two queries are set.
            model.QueryBuilder.DefaultSortFilterQuery = "SELECT sysrestore.* FROM SystemRestores sysrestore %WHERE CLAUSE% %SORT CLAUSE% LIMIT %LIMIT% OFFSET %OFFSET%";
        }
    }
}
