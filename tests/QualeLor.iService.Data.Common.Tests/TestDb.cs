using System;

namespace QualeLor.iService.Data.Common.Tests
{
    /// <summary>
    /// Runs the tests' own setup statements against the PostgreSQL stand-in, entry "QualeLor" of App.config.
    /// </summary>
    internal static class TestDb
    {
        public const string Name = "QualeLor";

        /// <summary>
        /// Each statement's failure is turned into an exception, so a broken setup stops the test
        /// instead of passing unnoticed.
        /// </summary>
        public static void Run(params string[] sqls)
        {
            DbResult result = new DbResult();
            DbHelper.ExecuteSqlQuery(Name, sqls, result);
            if (!result.IsSuccess) throw new InvalidOperationException(result.Message);
        }

        /// <summary>
        /// The table name is concatenated unquoted into the query, so callers pass a literal table
        /// name.
        /// </summary>
        public static int Count(string table)
        {
            return Convert.ToInt32(DbHelper.ExecuteScalar(Name, "SELECT COUNT(*) FROM " + table, new DbResult()));
        }
    }
}
