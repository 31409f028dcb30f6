using System;
using System.Data;
using System.IO;
using BelbeVia;
using BelbeVia.Data;
using BelbeVia.Data.SQLite;
using BelbeVia.UI.ViewModel;
using Xunit;

namespace Security.Tests.ViewModel
{
    /// <summary>Tag and comment items: the TagManager writes the session's item summaries.</summary>
    [Collection("ApplicationManager")]
    public class TagManagerTests : IDisposable
    {
        /// <summary>
        /// A unique database file per test instance. Dispose removes it and the ".cache" file
        /// beside it.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), "vm-tags-" + Guid.NewGuid().ToString("n") + ".mans");
        private readonly IDatabaseInterface database;

        public TagManagerTests()
        {
            database = new SQLiteFactory().GetDatabaseInterface();
            database.Open(path, true);
            // Item 5 has a summary in two audit types.
            foreach (var summary in new[] { new { Id = 10, AuditType = "Files" }, new { Id = 11, AuditType = "Registry" } })
            {
                // The summary IDs (10, 11) differ from the item ID (5), so the tests can tell
                // whether a call takes an item ID or a summary ID.
                database.ExecuteNonQuery("INSERT INTO ItemSummaries (ID, ItemID, AuditType) VALUES (@id, @itemId, @auditType);",
                    new QueryParameter("@id", summary.Id), new QueryParameter("@itemId", 5), new QueryParameter("@auditType", summary.AuditType));
            }
        }

        public void Dispose()
        {
            database.Close();
            File.Delete(path);
            File.Delete(path + ".cache");
        }

        private DataRow Summary(long id)
        {
            return database.ExecuteQueryFirstRowOnly("SELECT Tag, Comment FROM ItemSummaries WHERE ID = @id;", new QueryParameter("@id", id));
        }

        [Fact]
        public void TaggingThenCommentingAnItem_SetsBothOnItsSummaryOnly_AndKeepsThemAsOverrides()
        {
            var tags = new TagManager() { Database = database };

            tags.CreateOrUpdateTagRelation(5, AuditType.Files, 3, null, null);
            // A null tag here must leave the tag set by the previous call: the row ends with both
            // tag 3 and the comment.
            tags.CreateOrUpdateTagRelation(5, AuditType.Files, null, "seen on host", null);

            DataRow files = Summary(10);
            Assert.Equal(3L, Convert.ToInt64(files["Tag"]));
            Assert.Equal("seen on host", files["Comment"]);
            // Summary 11 belongs to the same item but a different audit type, so it stays
            // untagged.
            Assert.Equal(DBNull.Value, Summary(11)["Tag"]);
            // The override lookups take the summary ID (10), not the item ID.
            Assert.Equal(3L, tags.GetOverridenTag(10, AuditType.Files));
            Assert.Equal("seen on host", tags.GetOverridenComment(10, AuditType.Files));
            Assert.Null(tags.GetOverridenTag(11, AuditType.Registry));
        }

        [Fact]
        public void TheTagsAndCommentsPage_ReadsWhatTheTagCommandWroteForTheItem_NotTheSummaryNumberedLikeIt()
        {
            // Summary 5 belongs to another file (item 9); the page of item 5 (its RowID) must not show it.
            database.ExecuteNonQuery("INSERT INTO ItemSummaries (ID, ItemID, AuditType, Tag, Comment) VALUES (5, 9, 'Files', 1, 'other file');");
            var tags = new TagManager() { Database = database };

            // Written by item ID 5, the same ID the page reads with below.
            tags.CreateOrUpdateTagRelation(5, AuditType.Files, 3, "seen on host", null);

            DataRow shown = tags.GetTagAndComment(5, AuditType.Files);
            Assert.Equal(3L, Convert.ToInt64(shown["Tag"]));
            Assert.Equal("seen on host", shown["Comment"]);
            // The item has no Hooks summary, so the page gets null rather than a row from another
            // audit type.
            Assert.Null(tags.GetTagAndComment(5, AuditType.Hooks));
        }
    }
}
