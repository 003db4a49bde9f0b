/*
 * Runs DbHelper's static calls against the test database; each call takes a connection name, SQL
 * and a DbResult that collects success and the error message. Each test creates its own tables
 * through TestDb.Run and drops them in finally, so a failed assertion still cleans up for the next
 * run. Failures are expected as a false return or a null value together with IsSuccess false, not
 * as exceptions.
 */
using System.Data;
using System.Data.Odbc;
using System.Linq;
using Xunit;

namespace QualeLor.iService.Data.Common.Tests
{
    public class DbHelperTests
    {
        [Fact]
        public void ConnectOpensTheDatabaseAndReportsAMissingOne()
        {
            Assert.True(DbHelper.Connect(TestDb.Name, new DbResult()));

            DbResult result = new DbResult();
            // The Missing entry names a database that does not exist, and the error message must
            // carry that database's name.
            Assert.False(DbHelper.Connect("Missing", result));
            Assert.False(result.IsSuccess);
            Assert.Contains("qualelor_missing", result.Message);
        }

        [Fact]
        public void BatchIsAllOrNothing()
        {
            TestDb.Run("DROP TABLE IF EXISTS helper_batch", "CREATE TABLE helper_batch(id INT PRIMARY KEY, name VARCHAR(20))");
            try
            {
                DbResult result = new DbResult();
                Assert.True(DbHelper.ExecuteSqlQuery(TestDb.Name, new[] { "INSERT INTO helper_batch VALUES(1, 'a')", "INSERT INTO helper_batch VALUES(2, 'b')" }, result));
                Assert.True(result.IsSuccess);
                Assert.Equal(2, TestDb.Count("helper_batch"));

                // The second insert reuses key 1, so the batch fails, and the count stays at 2:
                // the insert of id 3 is undone with it.
                Assert.False(DbHelper.ExecuteSqlQuery(TestDb.Name, new[] { "INSERT INTO helper_batch VALUES(3, 'c')", "INSERT INTO helper_batch VALUES(1, 'd')" }, result));
                Assert.False(result.IsSuccess);
                Assert.Contains("duplicate key", result.Message);
                Assert.Equal(2, TestDb.Count("helper_batch"));

                // A fresh DbResult makes sure the false IsSuccess comes from this call and not
                // from the earlier failure. An empty statement must also fail the whole batch and
                // undo the insert of id 3.
                result = new DbResult();
                Assert.False(DbHelper.ExecuteSqlQuery(TestDb.Name, new[] { "INSERT INTO helper_batch VALUES(3, 'c')", "" }, result));
                Assert.False(result.IsSuccess);
                Assert.Equal(2, TestDb.Count("helper_batch"));
            }
            finally
            {
                TestDb.Run("DROP TABLE helper_batch");
            }
        }

        [Fact]
        public void ScalarAndDataTableReadWhatWasInserted()
        {
            TestDb.Run("DROP TABLE IF EXISTS helper_read", "CREATE TABLE helper_read(id INT, name VARCHAR(20))",
                "INSERT INTO helper_read VALUES(1, 'Ann')", "INSERT INTO helper_read VALUES(2, 'Bob')");
            try
            {
                DbResult result = new DbResult();
                // COUNT(*) comes back as a long, hence 2L.
                Assert.Equal(2L, DbHelper.ExecuteScalar(TestDb.Name, "SELECT COUNT(*) FROM helper_read", result));

                DataTable table = DbHelper.ExecuteDataTableQuery(TestDb.Name, "SELECT id, name FROM helper_read ORDER BY id", result);
                Assert.True(result.IsSuccess);
                Assert.Equal(new[] { "Ann", "Bob" }, table.Rows.Cast<DataRow>().Select(r => (string)r["name"]));

                // A query on a table that does not exist returns null instead of throwing and
                // marks the result failed. The result is then replaced so the DataTable check
                // below stands on its own.
                Assert.Null(DbHelper.ExecuteScalar(TestDb.Name, "SELECT COUNT(*) FROM helper_none", result));
                Assert.False(result.IsSuccess);
                result = new DbResult();
                Assert.Null(DbHelper.ExecuteDataTableQuery(TestDb.Name, "SELECT * FROM helper_none", result));
                Assert.Contains("helper_none", result.Message);
                Assert.False(result.IsSuccess);
            }
            finally
            {
                TestDb.Run("DROP TABLE helper_read");
            }
        }

        [Fact]
        public void ProcedureCursorReturnsTheMatchingRows()
        {
            // CASCADE also drops the set-returning function, which depends on the table's row
            // type, so setup and cleanup remove both.
            TestDb.Run("DROP TABLE IF EXISTS helper_cursor CASCADE", "CREATE TABLE helper_cursor(id INT, kind INT)",
                "INSERT INTO helper_cursor VALUES(1, 1), (2, 2), (3, 1)",
                "CREATE FUNCTION helper_cursor_of(k INT) RETURNS SETOF helper_cursor AS 'SELECT * FROM helper_cursor WHERE kind = k ORDER BY id' LANGUAGE sql");
            try
            {
                DbResult result = new DbResult();
                // The ODBC call escape passes k = 1, so only rows of kind 1 come back, ordered by
                // id: 1 and 3.
                DataTable table = DbHelper.ExecuteProcedureCursorQuery(TestDb.Name, "{call helper_cursor_of(?)}",
                    new object[] { new OdbcParameter { ParameterName = "k", Value = 1 } }, result);
                Assert.True(result.IsSuccess, result.Message);
                Assert.Equal(new[] { 1, 3 }, table.Rows.Cast<DataRow>().Select(r => (int)r["id"]));

                // Calling a function that does not exist returns null and a failed result.
                Assert.Null(DbHelper.ExecuteProcedureCursorQuery(TestDb.Name, "{call helper_none(?)}",
                    new object[] { new OdbcParameter { ParameterName = "k", Value = 1 } }, result));
                Assert.False(result.IsSuccess);
            }
            finally
            {
                TestDb.Run("DROP TABLE helper_cursor CASCADE");
            }
        }
    }
}
