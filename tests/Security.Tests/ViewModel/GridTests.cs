using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using BelbeVia;
using BelbeVia.Data;
using BelbeVia.Data.AuditData;
using BelbeVia.Data.SQLite;
using BelbeVia.UI.Commands;
using BelbeVia.UI.ViewModel;
using Xunit;

namespace Security.Tests.ViewModel
{
    /// <summary>
    /// Browse audit data: a cached grid view model counts and pages the rows of a filled
    /// session database through the application's session (ApplicationManager).
    /// </summary>
    [Collection("ApplicationManager")]
    public class GridTests : IDisposable
    {
        // The generic queries of the audit type factories, for the Files table.
        private const string BaseQuery = "SELECT DISTINCT(master.ID) as MasterID, summary.Hash as Hash FROM Files master LEFT OUTER JOIN ItemSummaries summary ON summary.ID = master.ItemSummaryID %WHERE CLAUSE% %SORT CLAUSE%;";
        private const string PageQuery = "SELECT DISTINCT(c.rowid) as cachID, master.*, summary.*, summary.ID as Summary FROM %CACHEDTABLENAME% c INNER JOIN Files master ON master.ID = c.MasterID LEFT OUTER JOIN ItemSummaries summary ON summary.ID = master.ItemSummaryID %PAGING CLAUSE%";

        private readonly string path = Path.Combine(Path.GetTempPath(), "vm-grid-" + Guid.NewGuid().ToString("n") + ".mans");
        private readonly IDatabaseInterface database;

        public GridTests()
        {
            database = new SQLiteFactory().GetDatabaseInterface();
            database.Open(path, true);
            string[] names = { "a.exe", "b.dll", "c.exe", "d.exe", "e.sys", "f.exe" };
            for (int i = 0; i < names.Length; i++)
            {
                database.ExecuteNonQuery("INSERT INTO ItemSummaries (ID, ItemID, AuditType, Hash) VALUES (@id, @id, @auditType, @hash);",
                    new QueryParameter("@id", i + 1), new QueryParameter("@auditType", "Files"), new QueryParameter("@hash", "h" + i));
                database.ExecuteNonQuery("INSERT INTO Files (ID, FullPath, FileName, ItemSummaryID) VALUES (@id, @path, @name, @id);",
                    new QueryParameter("@id", i + 1), new QueryParameter("@path", @"C:\w\" + names[i]), new QueryParameter("@name", names[i]));
            }
            UserViewModel.ApplicationManager.Database = database;
        }

        public void Dispose()
        {
            UserViewModel.ApplicationManager.Database = null;
            database.Close();
            File.Delete(path);
            File.Delete(path + ".cache");
        }

        private static CachedVirtualizedGridViewModel NewGrid()
        {
            var sort = new SortDescriptionCollection { new SortDescription("FileName", ListSortDirection.Descending) };
            return new CachedVirtualizedGridViewModel { BaseQuery = BaseQuery, PageQuery = PageQuery, Sort = sort, IDFilterEnabled = false };
        }

        [Fact]
        public void Grid_CountsFilteredRows_AndPagesThemInSortOrder()
        {
            var grid = NewGrid();
            grid.Filter = new SimpleFilterSpec { FilterField = "FileName", FilterOperator = FilterOperator.EndsWith, FilterValue = ".exe" };
            var query = new CachedVirtualizedGridViewModel.QueryInfo { Sort = grid.Sort, Filter = grid.Filter };

            grid.QueryItemCountCommand.ExecuteSynchronously(query);
            var page = new CachedVirtualizedGridViewModel.QueryInfo { Sort = grid.Sort, Filter = grid.Filter, Offset = 1, Limit = 2 };
            grid.QueryPage(page);

            Assert.Equal(4, grid.Count);
            Assert.True(grid.CountLoaded);
            Assert.Equal(new[] { "d.exe", "c.exe" }, page.Rows.Select(r => (string)r["FileName"]).ToArray());
            Assert.Equal(3L, grid.GetRowIDFromRow(page.Rows[1]));
        }

        [Fact]
        public void ChangingAFilter_ForgetsTheCount_AndTheIdFilterLimitsToOneParent()
        {
            var grid = NewGrid();
            grid.QueryItemCountCommand.ExecuteSynchronously(new CachedVirtualizedGridViewModel.QueryInfo { Sort = grid.Sort, Filter = grid.Filter });
            Assert.Equal(6, grid.Count);

            grid.IdFilterField = "MasterID";
            grid.IDFilterEnabled = true;
            grid.IdFilter = 5;

            Assert.False(grid.CountLoaded);
            grid.QueryItemCountCommand.ExecuteSynchronously(new CachedVirtualizedGridViewModel.QueryInfo { Sort = grid.Sort, Filter = grid.Filter });
            Assert.Equal(1, grid.Count);
        }
        [Fact]
        public void Find_MovesThroughTheMatchingRowsInGridOrder()
        {
            var grid = NewGrid();
            grid.FindFilterTemplate = new SimpleFilterSpec { FilterField = "FileName", FilterOperator = FilterOperator.Like };
            var found = new System.Collections.Generic.List<long>();
            grid.NavigateToIndex += (sender, args) => found.Add(args.Index);

            grid.FindCommand.Execute("exe");
            grid.FindCommand.Execute("exe");

            // Descending by name the rows are f, e, d, c, b, a: the .exe files are rows 0, 2, 3 and 5.
            Assert.Equal(new long[] { 0, 2, 3, 5 }, grid.FindResults.Select(id => id - 1).ToArray());
            Assert.Equal(new long[] { 0, 2 }, found.ToArray());
            Assert.Equal("2 of 4", grid.FindStatusText);
        }
        [Fact]
        public void InvalidatedCache_IsDroppedSoNewRowsAreSelected()
        {
            var grid = NewGrid();
            grid.AuditType = AuditType.Files;
            grid.QueryItemCountCommand.ExecuteSynchronously(new CachedVirtualizedGridViewModel.QueryInfo { Sort = grid.Sort, Filter = grid.Filter });
            database.ExecuteNonQuery("INSERT INTO Files (ID, FullPath, FileName) VALUES (@id, @path, @name);",
                new QueryParameter("@id", 7), new QueryParameter("@path", @"C:\w\g.exe"), new QueryParameter("@name", "g.exe"));

            grid.QueryItemCountCommand.ExecuteSynchronously(new CachedVirtualizedGridViewModel.QueryInfo { Sort = grid.Sort, Filter = grid.Filter });
            Assert.Equal(6, grid.Count);

            CachedVirtualizedGridViewModel.CacheManager.NotifyCacheInvalidated(this, AuditType.Files);
            grid.QueryItemCountCommand.ExecuteSynchronously(new CachedVirtualizedGridViewModel.QueryInfo { Sort = grid.Sort, Filter = grid.Filter });
            Assert.Equal(7, grid.Count);
        }
        [Fact]
        public void TagCommand_TagsTheSelectedRowsItems()
        {
            var grid = NewGrid();
            grid.AuditType = AuditType.Files;
            var page = new CachedVirtualizedGridViewModel.QueryInfo { Sort = grid.Sort, Filter = grid.Filter, Offset = 0, Limit = 6 };
            grid.QueryPage(page);
            var row = page.Rows.First(r => (string)r["FileName"] == "c.exe");
            grid.SelectedItems.Add(row);
            // The grid's context menu holds one such command per tag (the menu's copy commands need WPF).
            var suspicious = new TagSelectionContextMenuCommand(grid) { TagIndex = 2 };

            suspicious.ExecuteSynchronously(new System.Collections.ArrayList { row });

            Assert.Equal(2L, Convert.ToInt64(database.ExecuteScalar("SELECT Tag FROM ItemSummaries WHERE ID = @id;", new QueryParameter("@id", 3))));
            Assert.Equal(DBNull.Value, database.ExecuteScalar("SELECT Tag FROM ItemSummaries WHERE ID = @id;", new QueryParameter("@id", 4)));
        }
        [Fact]
        public void CountRequestOfTheView_IsCountedInTheBackground_ThenTheViewIsAskedToRefresh()
        {
            var grid = NewGrid();
            bool refreshRequested = false;
            grid.RefreshRequested += (sender, e) => refreshRequested = true;

            grid.QueryItemCount(this, null);
            DateTime deadline = DateTime.Now.AddSeconds(20);
            while (!refreshRequested && DateTime.Now < deadline)
            {
                System.Threading.Thread.Sleep(20);
            }

            Assert.True(grid.CountLoaded);
            Assert.Equal(6, grid.Count);
            Assert.True(refreshRequested);
        }

        [Fact]
        public void DnsGridPage_WithAnEntryWithoutRecordData_LoadsIt_WithItsRecordFieldsEmpty()
        {
            string audit = Directory.CreateDirectory(path + ".dns").FullName;
            File.WriteAllText(Path.Combine(audit, "dns.xml"), "<itemList generator='w32network-dns' itemSchemaLocation='http://schemas.quarizo.com/2013/11/mir.w32network-dns'>"
                + "<DnsEntryItem><RecordName>a.example</RecordName><RecordType>A</RecordType><RecordData><IPv4Address>10.0.0.1</IPv4Address></RecordData></DnsEntryItem>"
                + "<DnsEntryItem><RecordName>b.example</RecordName><RecordType>A</RecordType></DnsEntryItem></itemList>");
            AnalysisSession session = AnalysisSession.Create(Path.Combine(audit, "dns.mans"));
            session.LoadFromAuditLocation(audit, new SQLiteFactory(), new AuditDataFactory(), SourceAuditHandlingMethod.UseOriginalLocation);
            UserViewModel.ApplicationManager.Database = session.Database;
            // The DNS node's grid with DNSEntryAuditTypeFactory's queries (its type needs WPF, which Mono lacks).
            var grid = new CachedVirtualizedGridViewModel
            {
                BaseQuery = "SELECT DISTINCT(master.ID) as MasterID FROM DNSEntries master LEFT OUTER JOIN DNSEntryRecordData record ON record.DNSEntryID = master.ID LEFT OUTER JOIN ItemSummaries summary ON summary.ID = master.ItemSummaryID %WHERE CLAUSE% %SORT CLAUSE%;",
                PageQuery = "SELECT DISTINCT(c.rowid) as cachID, master.*, record.*, summary.* FROM %CACHEDTABLENAME% c INNER JOIN DNSEntries master on master.ID = c.MasterID LEFT OUTER JOIN DNSEntryRecordData record ON record.DNSEntryID = master.ID LEFT OUTER JOIN ItemSummaries summary ON summary.ID = master.ItemSummaryID %PAGING CLAUSE%"
            };
            var page = new CachedVirtualizedGridViewModel.QueryInfo { Sort = grid.Sort, Filter = grid.Filter, Offset = 0, Limit = 10 };

            grid.QueryPage(page);
            session.Database.Close();
            Directory.Delete(audit, true);

            Assert.Equal("10.0.0.1", page.Rows.Single(r => (string)r["RecordName"] == "a.example")["IPv4Address"]);
            Assert.Equal(DBNull.Value, page.Rows.Single(r => (string)r["RecordName"] == "b.example")["IPv4Address"]);
        }

        [Fact]
        public void ColumnFilterAddedInItsPopup_FiltersTheGridOfItsColumn()
        {
            // A File column's filter as AdvancedColumnFilterFactory makes it; the grid is handed its columns.
            var profile = new ColumnProfile("FileName", "File Name") { LogicalType = LogicalType.File };
            var columnFilter = new AdvancedColumnFilterMultipleViewModel(profile, AdvancedColumnFilterViewModel.ColumnFilterType.String);
            var editor = new StringFilterViewModel(columnFilter.Field, columnFilter);
            columnFilter.ColumnFilterViewModel = editor;
            profile.AdvancedColumnFilter = columnFilter;
            var profiles = new ColumnProfiles();
            profiles.Profiles.Add(profile);
            var grid = NewGrid();
            grid.ColumnProfiles = profiles;

            editor.FilterAs = FilterOperator.EndsWith;
            editor.Value = ".exe";
            columnFilter.AddFilterCommand.ExecuteSynchronously(null);
            grid.QueryItemCountCommand.ExecuteSynchronously(new CachedVirtualizedGridViewModel.QueryInfo { Sort = grid.Sort, Filter = grid.Filter });

            Assert.Equal(4, grid.Count);
        }

        [Fact]
        public void TwoProcessesSelectedInTheProcessFilter_ShowTheRowsOfBoth()
        {
            foreach (int pid in new[] { 100, 200, 300 })
            {
                database.ExecuteNonQuery("INSERT INTO Processes (ID, PID, ProcessName) VALUES (@pid, @pid, 'p');", new QueryParameter("@pid", pid));
            }
            var grid = new ProcessFilteredVirtualizedGridViewModel
            {
                BaseQuery = "SELECT DISTINCT(proc.ID) as MasterID FROM Processes proc %WHERE CLAUSE% %SORT CLAUSE%;",
                Sort = new SortDescriptionCollection { new SortDescription("MasterID", ListSortDirection.Ascending) },
                FilterByWhitelist = true,
                UniqueProcesses = new System.Collections.ObjectModel.ObservableCollection<UniqueFieldFilterViewModel>
                {
                    new UniqueProcessesFilterViewModel(100, "p", null, null) { Selected = true },
                    new UniqueProcessesFilterViewModel(200, "p", null, null) { Selected = true },
                    new UniqueProcessesFilterViewModel(300, "p", null, null)
                }
            };

            grid.QueryItemCountCommand.ExecuteSynchronously(new CachedVirtualizedGridViewModel.QueryInfo { Sort = grid.Sort, Filter = grid.GetFilters() });

            Assert.Equal(2, grid.Count);
        }

        [Fact]
        public void ProcessFilterList_IsReadFromTheSessionsUniqueProcesses()
        {
            database.ExecuteNonQuery("INSERT INTO UniqueProcesses (PID, Path, ProcessName, Arguments) VALUES (100, 'C:\\w', 'a.exe', '-x');");

            var grid = new ProcessFilteredVirtualizedGridViewModel();

            var process = (UniqueProcessesFilterViewModel)grid.UniqueProcesses.Single();
            Assert.Equal(new object[] { 100L, "a.exe", "-x", true }, new object[] { process.Pid, process.ProcessName, process.Arguments, process.Selected });
        }

        [Fact]
        public void RangeColumnFilterWithAnInvalidTo_CannotBeAdded()
        {
            // An IntegerRange column's filter as AdvancedColumnFilterFactory makes it.
            var profile = new ColumnProfile("Size", "Size") { LogicalType = LogicalType.IntegerRange };
            var columnFilter = new AdvancedColumnFilterMultipleViewModel(profile, AdvancedColumnFilterViewModel.ColumnFilterType.NumberRange);
            var editor = new NumberRangeFilterViewModel(columnFilter.Field, columnFilter) { Value = "5", ValueTo = "ten" };
            columnFilter.ColumnFilterViewModel = editor;

            Assert.False(columnFilter.AddFilterCommand.CanExecute(null));
            Assert.True(editor.HasToError);
        }

        [Fact]
        public void ExportAfterTheCountWentStale_WritesEveryRow()
        {
            // 1010 rows, more than one export page; the grid still holds the count of its earlier id filter.
            database.ExecuteNonQuery("WITH RECURSIVE n(i) AS (SELECT 7 UNION ALL SELECT i + 1 FROM n WHERE i < 1010) INSERT INTO Files (ID, FileName) SELECT i, 'x' || i FROM n;");
            var grid = NewGrid();
            grid.ColumnProfiles = new ColumnProfiles();
            grid.ColumnProfiles.Profiles.Add(new ColumnProfile("FileName", "File Name"));
            grid.IdFilterField = "MasterID";
            grid.IDFilterEnabled = true;
            grid.IdFilter = 5;
            grid.QueryItemCountCommand.ExecuteSynchronously(new CachedVirtualizedGridViewModel.QueryInfo { Sort = grid.Sort, Filter = grid.Filter });
            grid.IDFilterEnabled = false;
            string csv = path + ".csv";

            new ProcessExportViewModelCommand(grid).ExecuteSynchronously(csv);

            string[] lines = File.ReadAllLines(csv);
            File.Delete(csv);
            Assert.Equal(1011, lines.Length);
        }
    }
}
