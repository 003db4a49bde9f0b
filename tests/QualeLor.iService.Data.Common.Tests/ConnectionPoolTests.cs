/*
 * Exercises the shared ConnectionPool.Pool against the test database. CreateTransaction returns an
 * id, the id indexes the pooled DatabaseConnection, work runs on that connection, and Rollback or
 * Commit ends the transaction and takes the id out of the pool. Both transaction runs share the
 * Work helper, so its two inserts (ids 1 and 2) are what a rollback must undo and a commit must
 * keep. The other tests check that a failed creation leaves the pool count unchanged, and that
 * concurrent Add and Remove leave no entries behind.
 */
using System;
using System.Data.Odbc;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace QualeLor.iService.Data.Common.Tests
{
    public class ConnectionPoolTests
    {
        /// <summary>
        /// Inserts id 1 by plain SQL and id 2 through the pool_add function, both on the pooled
        /// connection for id. One DbResult collects both calls and is checked only after the
        /// procedure call, with its message as the failure text. The connection is returned so
        /// callers can still use it after the transaction ends.
        /// </summary>
        private static DatabaseConnection Work(string id)
        {
            DbResult result = new DbResult();
            DatabaseConnection connection = ConnectionPool.Pool[id];
            Assert.True(connection.ExecuteSqlQuery(TestDb.Name, "INSERT INTO pool_person VALUES(1, 'Ann')", result));
            connection.ExecuteProcedureNonQuery("{call pool_add(?, ?)}", new object[]
            {
                new OdbcParameter { ParameterName = "i", Value = 2 },
                new OdbcParameter { ParameterName = "n", Value = "Bob" },
            }, result);
            Assert.True(result.IsSuccess, result.Message);
            return connection;
        }

        [Fact]
        public void TransactionRollsBackOrCommitsAndLeavesThePool()
        {
            TestDb.Run("DROP TABLE IF EXISTS pool_person", "CREATE TABLE pool_person(id INT PRIMARY KEY, name VARCHAR(20))",
                "CREATE OR REPLACE FUNCTION pool_add(i INT, n VARCHAR) RETURNS void AS 'INSERT INTO pool_person VALUES(i, n)' LANGUAGE sql");
            try
            {
                string id = ConnectionPool.Pool.CreateTransaction(TestDb.Name);
                DbResult result = new DbResult();
                // The batch ends in an empty statement, which the test expects to make the whole
                // call report failure.
                Assert.False(Work(id).ExecuteSqlQuery(new[] { "INSERT INTO pool_person VALUES(3, 'Cy')", "" }, result));
                Assert.False(result.IsSuccess);
                // Inserting id 1 again breaks the primary key, because Work already inserted it
                // inside this still-open transaction.
                Assert.False(ConnectionPool.Pool[id].ExecuteSqlQuery(TestDb.Name, "INSERT INTO pool_person VALUES(1, 'Ann')", result));
                Assert.Contains("duplicate key", result.Message);
                // After the rollback the table must be empty, so both Work inserts and the failed
                // batch are undone, and the id must no longer be a pool key.
                ConnectionPool.Pool.Rollback(id);
                Assert.False(ConnectionPool.Pool.ContainsKey(id));
                Assert.Equal(0, TestDb.Count("pool_person"));

                id = ConnectionPool.Pool.CreateTransaction(TestDb.Name);
                DatabaseConnection connection = Work(id);
                ConnectionPool.Pool.Commit(id);
                Assert.False(ConnectionPool.Pool.ContainsKey(id));
                // The connection object is still usable after Commit and sees both committed rows.
                Assert.Equal(2, connection.ExecuteDataTableQuery("SELECT * FROM pool_person", new DbResult()).Rows.Count);
            }
            finally
            {
                TestDb.Run("DROP TABLE pool_person", "DROP FUNCTION pool_add");
            }
        }

        [Fact]
        public void FailedTransactionThrowsAndStaysOutOfThePool()
        {
            int count = ConnectionPool.Pool.Count();
            // Both connection names must make CreateTransaction throw without leaving an entry
            // behind, so the pool count is the same before and after.
            Assert.ThrowsAny<Exception>(() => ConnectionPool.Pool.CreateTransaction("Missing"));
            Assert.ThrowsAny<Exception>(() => ConnectionPool.Pool.CreateTransaction("Unknown"));
            Assert.Equal(count, ConnectionPool.Pool.Count());
        }

        [Fact]
        public void PoolTakesAddsAndRemovesFromManyThreads()
        {
            // 100000 parallel iterations each add and then remove their own key. Afterwards no key
            // with the thread prefix may remain.
            Parallel.For(0, 100000, i =>
            {
                ConnectionPool.Pool.Add("thread" + i, null);
                ConnectionPool.Pool.Remove("thread" + i);
            });
            Assert.DoesNotContain(ConnectionPool.Pool, p => p.Key.StartsWith("thread"));
        }
    }
}
