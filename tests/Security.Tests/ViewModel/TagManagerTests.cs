using System;
using System.IO;
using BelbeVia;
using BelbeVia.Data;
using BelbeVia.Data.SQLite;
using BelbeVia.UI.ViewModel;
using Xunit;

namespace Security.Tests.ViewModel
{
    /// <summary>D8 tag and comment items: the TagManager writes the session's item summaries.</summary>
    [Collection("ApplicationManager")]
    public class TagManagerTests : IDisposable
    {
        private readonly string path = Path.Combine(Path.GetTempPath(), "vm-tags-" + Guid.NewGuid().ToString("n") + ".mans");
        private readonly IDatabaseInterface database;

        public TagManagerTests()
        {
            database = new SQLiteFactory().GetDatabaseInterface();
            database.Open(path, true);
            database.ExecuteNonQuery("INSERT INTO ItemSummaries (ID, ItemID, AuditType) VALUES (10, 5, 'Files'), (11, 5, 'Registry');");
        }

        public void Dispose()
        {
            database.Close();
            File.Delete(path);
        }

        [Fact]
        public void TaggingAnItem_SetsTagAndCommentOfItsSummaryOnly_AndKeepsThemAsOverrides()
        {
            var tags = new TagManager() { Database = database };

            tags.CreateOrUpdateTagRelation(5, AuditType.Files, 3, "seen on host", null);

            var files = database.ExecuteQueryFirstRowOnly("SELECT Tag, Comment FROM ItemSummaries WHERE ID = 10;");
            var registry = database.ExecuteQueryFirstRowOnly("SELECT Tag, Comment FROM ItemSummaries WHERE ID = 11;");
            Assert.Equal(3L, Convert.ToInt64(files["Tag"]));
            Assert.Equal("seen on host", files["Comment"]);
            Assert.Equal(DBNull.Value, registry["Tag"]);
            Assert.Equal(3L, tags.GetOverridenTag(10, AuditType.Files));
            Assert.Equal("seen on host", tags.GetOverridenComment(10, AuditType.Files));
            Assert.Null(tags.GetOverridenTag(11, AuditType.Registry));
        }

        [Fact]
        public void CommentOnly_LeavesTheTag()
        {
            var tags = new TagManager() { Database = database };
            tags.CreateOrUpdateTagRelation(5, AuditType.Files, 2, null, null);

            tags.CreateOrUpdateTagRelation(5, AuditType.Files, null, "later", null);

            var files = database.ExecuteQueryFirstRowOnly("SELECT Tag, Comment FROM ItemSummaries WHERE ID = 10;");
            Assert.Equal(2L, Convert.ToInt64(files["Tag"]));
            Assert.Equal("later", files["Comment"]);
        }
    }
}
