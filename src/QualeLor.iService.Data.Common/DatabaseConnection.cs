/*
 * Wraps one provider connection and one data adapter, both created from the same provider factory,
 * and holds at most one pending transaction shared by the statement and procedure methods. The
 * transactional methods begin that transaction on first use and leave the connection open. Several
 * calls therefore add to the same unit of work until Commit or Rollback ends it and closes the
 * connection. ExecuteDataTableQuery runs outside that transaction and closes the connection when
 * it finishes. The Execute methods do not throw: errors are logged and written into the supplied
 * DbResult, and the return value falls back to null or false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using QualeLor.iService.Utils;

namespace QualeLor.iService.Data.Common
{
    /// <summary>
    /// 数据库连接处理，主要负责数据库连接的事务控制
    /// </summary>
    public class DatabaseConnection : IDisposable
    {
        /// <summary>
        /// Created and opened by CreateConnection; later calls reopen it through Open whenever it
        /// has been closed.
        /// </summary>
        private DbConnection connection = null;
        /// <summary>
        /// 表示一组用于填充数据集和更新数据源的 SQL 语句。
        /// </summary>
        private DbDataAdapter dataAdapter = null;
        /// <summary>
        /// The pending transaction; null means the next transactional call begins a new one on the
        /// open connection.
        /// </summary>
        private DbTransaction DbTrans = null;

        /// <summary>
        /// Private, so instances come only from CreateConnection, which sets both connection and
        /// dataAdapter.
        /// </summary>
        private DatabaseConnection() { }

        /// <summary>
        /// 表示到数据库的连接。
        /// </summary>
        public DbConnection Connection
        {
            get
            {
                return connection;
            }
        }

        /// <summary>
        /// The same adapter serves every query; each call overwrites its SelectCommand.
        /// </summary>
        public DbDataAdapter DataAdapter
        {
            get
            {
                return dataAdapter;
            }
        }

        /// <summary>
        /// 根据连接字符串创建一个数据库连接
        /// </summary>
        /// <param name="name">连接字符串名称</param>
        /// <returns>一个数据库连接</returns>
        public static DatabaseConnection CreateConnection(string name)
        {
            // The connection is opened here, before any query. On any failure the error is logged
            // and rethrown, so the caller never receives a half-built instance. An unknown name
            // makes Get return null and fails at setting.ProviderName.
            DatabaseConnection dbConnection = new DatabaseConnection();
            try
            {
                ConnectionSetting setting = ConnectionStrings.Get(name);
                //一个帮助类通过连接字符串名称得到连接字符串对象提供程序
                DbProviderFactory factory = DbProviderFactories.GetFactory(setting.ProviderName);
                dbConnection.connection = factory.CreateConnection();
                dbConnection.connection.ConnectionString = setting.ConnectionString;
                dbConnection.connection.Open();

                dbConnection.dataAdapter = factory.CreateDataAdapter();
            }
            catch (Exception ex)
            {
                LoggerManager.Error("[QualeLor.Lib.Data.Common]DatabaseConnection.CreateConnection 调用时发生错误,错误内容：" + ex.ToString());
                throw;
            }
            return dbConnection;
        }

        /// <summary>
        /// 打开数据库连接
        /// </summary>
        /// <returns>true:连接成功,false:连接失败</returns>
        public bool Open()
        {
            // DbConnection.Open throws when it cannot connect, so a failure surfaces as an
            // exception rather than as false.
            if (connection.State != ConnectionState.Open)
                connection.Open();
            return connection.State == ConnectionState.Open;
        }

        /// <summary>
        /// 关闭数据库连接
        /// </summary>
        public void Close()
        {
            connection.Close();
        }

        #region DataTable
        /// <summary>
        /// Runs the SQL through the adapter without attaching the pending transaction. Returns the
        /// first result table, or null when there is none or the query failed.
        /// </summary>
        public DataTable ExecuteDataTableQuery(string sql, DbResult result)
        {
            LoggerManager.Info(string.Format("[QualeLor.Lib.Data.Common]SQL: {0} Executing...", sql));

            DataTable dataTable = null;
            try
            {
                Open();
                using (DbCommand dbcommand = connection.CreateCommand())
                {
                    dbcommand.CommandType = CommandType.Text;
                    dbcommand.CommandText = sql;
                    dataAdapter.SelectCommand = dbcommand;
                    DataSet dataSet = new DataSet();
                    dataAdapter.Fill(dataSet);

                    if (dataSet != null && dataSet.Tables.Count > 0)
                    {
                        dataTable = dataSet.Tables[0];
                    }
                }
            }
            catch (DbException ex)
            {
                // A DbException records its ErrorCode and message in result but leaves IsSuccess
                // untouched; only other exceptions set IsSuccess to false.
                result.Code = ex.ErrorCode.ToString();
                result.Message = ex.Message;
                LoggerManager.Error(string.Format("[QualeLor.Lib.Data.Common]执行SQL {0} 时发生错误,错误内容：{1}", sql, ex.ToString()));
            }
            catch (Exception ex)
            {
                result.IsSuccess = false;
                result.Message = ex.Message;
                LoggerManager.Error(string.Format("[QualeLor.Lib.Data.Common]执行SQL {0} 时发生错误,错误内容：{1}", sql, ex.ToString()));
            }
            finally
            {
                // The connection is closed after every call, whether it succeeded or failed; the
                // next call reopens it through Open.
                Close();
            }
            return dataTable;
        }

        /// <summary>
        /// Runs one statement inside the pending transaction, starting it if needed, and leaves it
        /// uncommitted. Returns true only when rows were affected. An UPDATE matching 0 rows, or a
        /// statement for which ExecuteNonQuery reports -1, returns false even though it succeeded.
        /// </summary>
        public bool ExecuteSqlQuery(string name, string sql, DbResult result) 
        {
            LoggerManager.Info(string.Format("[QualeLor.Lib.Data.Common]SQL: {0} Executing...", sql));

            int resultCount = 0;
            try
            {
                Open();

                if (DbTrans == null)
                    DbTrans = connection.BeginTransaction();

                using (DbCommand command = connection.CreateCommand())
                {
                    command.Transaction = DbTrans;
                    command.CommandType = CommandType.Text;
                    command.CommandText = sql;
                    resultCount = command.ExecuteNonQuery();
                }
            }
            catch (DbException ex)
            {
                result.Code = ex.ErrorCode.ToString();
                result.Message = ex.Message;
                resultCount = 0;
                LoggerManager.Error(string.Format("[QualeLor.Lib.Data.Common]执行SQL {0} 时发生错误,错误内容：{1}", sql, ex.ToString()));
            }
            catch (Exception ex)
            {
                result.IsSuccess = false;
                result.Message = ex.Message;
                LoggerManager.Error(string.Format("[QualeLor.Lib.Data.Common]执行SQL {0} 时发生错误,错误内容：{1}", sql, ex.ToString()));
            }
            finally
            {
            }

            return resultCount > 0;
        }

        /// <summary>
        /// Runs each statement in order inside one transaction and sums the affected rows.
        /// Statements affecting 2, 0 and 1 rows give 3, so the result is true. An empty sequence
        /// still begins the transaction but returns false.
        /// </summary>
        public bool ExecuteSqlQuery(IEnumerable<string> sqls, DbResult result)
        {
            int resultCount = 0;
            string sql = string.Empty;
            try
            {
                Open();

                if (DbTrans == null)
                    DbTrans = connection.BeginTransaction();

                foreach (string s in sqls)
                {
                    // Kept outside the loop so the error log names the statement that failed.
                    sql = s;
                    using (DbCommand command = connection.CreateCommand())
                    {
                        command.Transaction = DbTrans;
                        command.CommandType = CommandType.Text;
                        command.CommandText = s;
                        LoggerManager.Info(string.Format("[QualeLor.Lib.Data.Common]SQL: {0} Executing...", s));
                        resultCount += command.ExecuteNonQuery();
                    }
                }
            }
            catch (DbException ex)
            {
                result.Code = ex.ErrorCode.ToString();
                result.Message = ex.Message;

                // On failure the count resets to 0 and the loop stops. Statements already run stay
                // in the pending transaction until the caller commits or rolls back.
                resultCount = 0;
                LoggerManager.Error(string.Format("[QualeLor.Lib.Data.Common]执行SQL {0} 时发生错误,错误内容：{1}", sql, ex.ToString()));
            }
            catch (Exception ex)
            {
                result.IsSuccess = false;
                result.Message = ex.Message;

                resultCount = 0;
                LoggerManager.Error(string.Format("[QualeLor.Lib.Data.Common]执行SQL {0} 时发生错误,错误内容：{1}", sql, ex.ToString()));
            }
            finally
            {
            }

            return resultCount > 0;
        }

        /// <summary>
        /// Calls a stored procedure inside the pending transaction. The array goes straight to
        /// Parameters.AddRange, so its elements must be parameter objects the connection's provider
        /// accepts. Nothing is returned; failure shows only in result.
        /// </summary>
        public void ExecuteProcedureNonQuery(string procedureName, object[] parameters, DbResult result)
        {
            LoggerManager.Info(string.Format("[QualeLor.Lib.Data.Common]Procedure: {0} is begin.", procedureName));
            try
            {
                Open();
                using (DbCommand command = connection.CreateCommand())
                {
                    //使用事务处理
                    if (DbTrans == null)
                        DbTrans = connection.BeginTransaction();

                    command.Transaction = DbTrans;
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = procedureName;

                    if (parameters != null)
                        command.Parameters.AddRange(parameters);
                    command.ExecuteNonQuery();
                }
            }
            catch (DbException ex)
            {
                result.Code = ex.ErrorCode.ToString();
                result.Message = ex.Message;
                LoggerManager.Error(string.Format("[QualeLor.Lib.Data.Common]执行数据库存储过程 {0} 时发生错误,错误内容：{1}", procedureName, ex.ToString()));
            }
            catch (Exception ex)
            {
                result.IsSuccess = false;
                result.Message = ex.Message;
                LoggerManager.Error(string.Format("[QualeLor.Lib.Data.Common]执行数据库存储过程 {0} 时发生错误,错误内容：{1}", procedureName, ex.ToString()));
            }
            finally
            {
            }
        }

        /// <summary>
        /// Works like ExecuteProcedureNonQuery, but fills a DataSet through the shared adapter and
        /// returns its first table. Returns null when the procedure yields no table or fails; the
        /// connection stays open and the transaction stays pending.
        /// </summary>
        public DataTable ExecuteProcedureCursorQuery(string procedureName, object[] parameters, DbResult result)
        {
            LoggerManager.Info(string.Format("[QualeLor.Lib.Data.Common]Procedure: {0} is begin.", procedureName));

            DataTable dataTable = null;
            try
            {
                Open();
                using (DbCommand command = connection.CreateCommand())
                {
                    if (DbTrans == null)
                        DbTrans = connection.BeginTransaction();

                    command.Transaction = DbTrans;
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = procedureName;

                    if (parameters != null)
                        command.Parameters.AddRange(parameters);

                    dataAdapter.SelectCommand = command;
                    DataSet dataSet = new DataSet();
                    dataAdapter.Fill(dataSet);

                    if (dataSet != null && dataSet.Tables.Count > 0)
                    {
                        dataTable = dataSet.Tables[0];
                    }
                }
            }
            catch (DbException ex)
            {
                result.Code = ex.ErrorCode.ToString();
                result.Message = ex.Message;
                LoggerManager.Error(string.Format("[QualeLor.Lib.Data.Common]执行数据库存储过程 {0} 时发生错误,错误内容：{1}", procedureName, ex.ToString()));
            }
            catch (Exception ex)
            {
                result.IsSuccess = false;
                result.Message = ex.Message;
                LoggerManager.Error(string.Format("[QualeLor.Lib.Data.Common]执行数据库存储过程 {0} 时发生错误,错误内容：{1}", procedureName, ex.ToString()));
            }
            finally
            {
            }

            return dataTable;
        }
        #endregion

        #region 事务处理
        /// <summary>
        /// Does nothing when no transaction is pending. Otherwise it commits, clears DbTrans so the
        /// next transactional call starts afresh, and closes the connection.
        /// </summary>
        public void Commit()
        {
            if (DbTrans != null)
            {
                DbTrans.Commit();
                DbTrans = null;
                Close();
            }
        }
        /// <summary>
        /// Same shape as Commit, but discards every statement run since the transaction began.
        /// </summary>
        public void Rollback()
        {
            if (DbTrans != null)
            {
                DbTrans.Rollback();
                DbTrans = null;
                Close();
            }
        }
        #endregion

        /// <summary>
        /// Disposes only the provider connection; the pending transaction and the adapter are left
        /// as they are.
        /// </summary>
        public void Dispose()
        {
            if (connection != null)
                connection.Dispose();
        }
    }
}
