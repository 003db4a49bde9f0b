/*
 * Chooses a SQL builder strategy for a database kind, in three flavours: for arrays of a typed
 * entity, for DataTables and for XML. Each factory method passes the given DbContext to the
 * strategy's constructor. Any DbTypes value it does not list returns null, so callers must check
 * before use.
 */
namespace QualeLor.iService.Data.Common
{
    public class DbSqlBuilderStrategyFactory
    {
        /// <summary>
        /// T must be a class with a public parameterless constructor.
        /// </summary>
        public static ISqlBuilderStrategy<T[]> CreateBuilder<T>(DbTypes db, DbContext context) where T : class, new()
        {
            switch (db)
            {
                case DbTypes.Oracle:
                    return new OracleSqlBuilderStrategy<T>(context);
                case DbTypes.SqlServer:
                    return new SqlServerSqlBuilderStrategy<T>(context);
                case DbTypes.DB2:
                    return new DB2SqlBuilderStrategy<T>(context);
                default:
                    return null;
            }
        }

        public static IDataTableSqlBuilderStrategy CreateDataTableBuilder(DbTypes db, DbContext context)
        {
            switch (db)
            {
                case DbTypes.SqlServer:
                    return new SqlServerDataTableSqlBuilderStrategy(context);
                case DbTypes.Oracle:
                    return new OracleDataTableSqlBuilderStrategy(context);
                case DbTypes.DB2:
                    return new DB2DataTableSqlBuilderStrategy(context);
                default:
                    return null;
            }
        }

        public static IXmlSqlBuilderStrategy CreateXmlBuilder(DbTypes db, DbContext context)
        {
            // All three database kinds get the same Oracle XML strategy.
            switch (db)
            {
                case DbTypes.SqlServer:
                case DbTypes.Oracle:
                case DbTypes.DB2:
                    return new OracleXmlSqlBuilderStrategy(context);
                default:
                    return null;
            }
        }
    }
}
