/*
 * Static ADO.NET helpers that run SQL text or a stored procedure against a connection chosen by a
 * configured name, reporting failures through a caller-supplied DbResult instead of throwing.
 * Connect, ExecuteScalar and ExecuteSqlQuery obtain connections from ConnectionFactory. The
 * DataTable methods look up the ConnectionStrings setting themselves, so the same
 * DbProviderFactory can also supply a data adapter. Caught exceptions are logged through
 * LoggerManager and copied into result: a DbException stores the provider error code as Code, and
 * anything else sets IsSuccess to false. These methods write to result only on failure and never
 * reset it, so the caller should pass a fresh or reset instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using QualeLor.iService.Utils;

namespace QualeLor.iService.Data.Common
{
    /// <summary>
    /// 数据库访问帮助类，需要和Oracle
    /// 从数据库配置文件读取产品线名与数据库的映射关系
    /// </summary>
    public class DbHelper
    {

        #region 连接
        /// <summary>
        /// 测试数据库连接
        /// </summary>
        /// <param name="name">连接串名字</param>
        /// <param name="result"></param>
        /// <returns></returns>
        public static bool Connect(string name, DbResult result)
        {
            // Unlike the other helpers, creating and opening the connection happen inside try. A
            // bad name or unreachable server therefore returns false with result filled in.
            try
            {
                using (DbConnection conn = ConnectionFactory.CreateConnection(name))
                {
                    conn.Open();
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                        return true;
                    }
                }
            }
            catch (DbException dex)
            {
                // Code becomes the provider's error number as text; IsSuccess then reads true only
                // if that text equals the success code.
                result.Code = dex.ErrorCode.ToString();
                result.Message = dex.Message;
                LoggerManager.Error(string.Format("[QualeLor.Lib.Data.Common]执行{0}时发生错误,错误内容：{1}", "{Connect}", dex.ToString()));
            }
            catch (Exception ex)
            {
                result.IsSuccess = false;
                result.Message = ex.Message;
                LoggerManager.Error(string.Format("[QualeLor.Lib.Data.Common]执行{0}时发生错误,错误内容：{1}", "{Connect}", ex.ToString()));
            }
            // Reached after any caught exception, or if Open returns without the state being Open.
            return false;
        }
        #endregion

        #region 常用类方法
        //
        //ADO.NET数据库操作步骤
        //第一步:创建到数据库的连接 Connection
        //第二步:定义要执行的SQL语句 'SQL语句的增删改查操作'
        //第三步:创建用于执行SQL语句的命令Command
        //第四步:执行SQL语句Command
        //第五步:关闭对象Connection
        //
        #region 标量/单值查询方法(ExecuteScalar)
        /// <summary>
        /// 标量/单值查询方法(返回第一行第一列值object) ExecuteScalar  
        /// </summary>
        /// <param name="name">连接串</param>
        /// <param name="sql">sql语句，参数用数组方式："{0}{1}" </param>
        /// <param name="result">执行返回状态码</param>
        /// <returns>object结果</returns>
        public static object ExecuteScalar(string name, string sql, DbResult result)
        {
            object value = null;
            // Creating and opening the connection sit outside try, so failures there propagate to
            // the caller rather than landing in result.
            using (DbConnection conn = ConnectionFactory.CreateConnection(name))
            {
                conn.Open();
                using (DbCommand comm = conn.CreateCommand())
                {
                    try
                    {
                        comm.CommandType = CommandType.Text;
                        comm.CommandText = sql;
                        // A query that returns no rows gives null, the same as a caught failure,
                        // so the caller must check result to tell the two apart.
                        value = comm.ExecuteScalar();
                    }
                    catch (DbException ex)
                    {
                        result.Code = ex.ErrorCode.ToString();
                        result.Message = ex.Message;
                        LoggerManager.Error(string.Format("[QualeLor.Lib.Data.Common]执行查询语句 {0} 时发生错误,错误内容：{1}", sql, ex.ToString()));
                    }
                    catch (Exception ex)
                    {
                        result.IsSuccess = false;
                        result.Message = ex.Message;
                        LoggerManager.Error(string.Format("[QualeLor.Lib.Data.Common]执行查询语句 {0} 时发生错误,错误内容：{1}", sql, ex.ToString()));
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            return value;
        }
        #endregion

        #region 非查询Sql语句(ExecuteNonQuery) 
        /// <summary>
        /// 执行一条非查询语句
        /// </summary>
        /// <param name="name">连接串</param>
        /// <param name="sql">要执行的sql语句</param>
        /// <param name="result">执行返回状态码</param>
        /// <returns>影响的行数 大于0才算成功</returns>
        public static bool ExecuteSqlQuery(string name, string sql, DbResult result)
        {
            //记录SQL纪录
            LoggerManager.Info(string.Format("[QualeLor.Lib.Data.Common]SQL: {0} Executing...", sql));            
            // i holds the affected row count. The return is true only when it is above zero, so a
            // statement matching no rows reports false without touching result.
            int i = 0;
            using (DbConnection conn = ConnectionFactory.CreateConnection(name))
            {
                conn.Open();
                // The single statement runs in its own transaction, committed only after
                // ExecuteNonQuery returns.
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        using (DbCommand command = conn.CreateCommand())
                        {
                            command.Transaction = trans;
                            command.CommandType = CommandType.Text;
                            command.CommandText = sql;
                            i = command.ExecuteNonQuery();
                        }
                        trans.Commit();
                    }
                    catch (DbException ex)
                    {
                        result.Code = ex.ErrorCode.ToString();
                        result.Message = ex.Message;
                        // Rollback undoes the statement, and i is zeroed so the method returns
                        // false.
                        trans.Rollback();
                        i = 0;
                        LoggerManager.Error(string.Format("[QualeLor.Lib.Data.Common]执行查询语句 {0} 时发生错误,错误内容：{1}", sql, ex.ToString()));
                    }
                    catch (Exception ex)
                    {
                        result.IsSuccess = false;
                        result.Message = ex.Message;
                        LoggerManager.Error(string.Format("[QualeLor.Lib.Data.Common]执行查询语句 {0} 时发生错误,错误内容：{1}", sql, ex.ToString()));
                    }
                    finally
                    {
                        conn.Close();
                    }
                }                
            }           
            return i > 0;
        }
        /// <summary>
        /// 执行一组非查询语句
        /// </summary>
        /// <param name="name">连接串</param>
        /// <param name="sqls">要执行的多条sql语句</param>
        /// <param name="result">执行返回状态码</param>
        /// <returns>影响的行数 大于0才算成功</returns>
        public static bool ExecuteSqlQuery(string name, IEnumerable<string> sqls, DbResult result)
        {
            // i sums the rows affected across all statements, so true means at least one row
            // changed in total; counts of 1, 0 and 2 give 3. An empty sqls sequence commits
            // nothing and returns false.
            int i = 0;
            using (DbConnection conn = ConnectionFactory.CreateConnection(name))
            {
                conn.Open();
                // sql tracks the statement currently running so the error log names the one that
                // failed.
                string sql = string.Empty;
                // All statements share one transaction, so a DbException on any of them rolls back
                // those already executed.
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    try
                    {
                        foreach (string _sql in sqls)
                        {
                            sql = _sql;
                            using (DbCommand comm = conn.CreateCommand())
                            {
                                comm.Transaction = trans;
                                comm.CommandType = CommandType.Text;
                                comm.CommandText = _sql;
                                //记录SQL纪录
                                LoggerManager.Info(string.Format("[QualeLor.Lib.Data.Common]SQL: {0} Executing...", _sql));
                                //i:返回影响的行数
                                i += comm.ExecuteNonQuery();
                            }
                        }
                        // Commit is reached only after every statement has run without an
                        // exception.
                        trans.Commit();
                    }
                    catch (DbException ex)
                    {
                        result.Code = ex.ErrorCode.ToString();
                        result.Message = ex.Message;
                        trans.Rollback();
                        i = 0;
                        LoggerManager.Error(string.Format("[QualeLor.Lib.Data.Common]执行查询语句 {0} 时发生错误,错误内容：{1}", sql, ex.ToString()));
                    }
                    catch (Exception ex)
                    {
                        result.IsSuccess = false;
                        result.Message = ex.Message;
                        i = 0;
                        LoggerManager.Error(string.Format("[QualeLor.Lib.Data.Common]执行查询语句 {0} 时发生错误,错误内容：{1}", sql, ex.ToString()));
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            return i > 0;
        }        
        #endregion

        #region 基本查询数据的方法(Fill)(查询得到的结果集DataTable不能绑定)
        //
        //
        //注意：Fill适配器方法获取到数据，但数据一定在集合DataTable中，不能绑定，
        //如果需要和图表控件绑定或数据绑定，需要用到Fill方法介质dataSet.Tables[0];
        //如果用SqlDataReader()进行数据查询是不需要DataTable dt = ds.Tables[0];
        //但是每次需要接收集合来判断是否为null值，最后指针也不会回到第一条数据中。
        //
        //得到的一是DataTable(绑定数据或者和图表绑定),二是DataReader(接收查询结果集对数据表的读取),

        /// <summary>
        /// 数据库基本查询(实现select功能的sql返回DataTable) 
        /// </summary>
        /// <param name="name">连接串</param>
        /// <param name="sql">sql语句，参数用数组方式："{0}{1}" </param>
        /// <param name="result">执行返回状态码</param>
        /// <returns>DataTable</returns>        
        public static DataTable ExecuteDataTableQuery(string name, string sql, DbResult result)
        {
            //记录SQL纪录
            LoggerManager.Info(string.Format("[QualeLor.Lib.Data.Common]SQL: {0} Executing...", sql));
            // The setting is fetched here because the provider factory is needed both for the
            // connection and for CreateDataAdapter.
            ConnectionSetting setting = ConnectionStrings.Get(name);
            DbProviderFactory factory = DbProviderFactories.GetFactory(setting.ProviderName);
            DataTable dt = null;
            // As with ExecuteScalar, creating and opening the connection sit outside try, and
            // failures there propagate.
            using (DbConnection conn = factory.CreateConnection())
            {
                conn.ConnectionString = setting.ConnectionString;
                conn.Open();
                using (DbCommand comm = conn.CreateCommand())
                {
                    try
                    {
                        comm.CommandType = CommandType.Text;
                        comm.CommandText = sql;
                        DbDataAdapter adap = factory.CreateDataAdapter();
                        adap.SelectCommand = comm;
                        DataSet ds = new DataSet();
                        // Only the first table Fill produces is returned. dt stays null if the
                        // query failed or produced no table.
                        adap.Fill(ds);
                        if (ds != null && ds.Tables.Count > 0)
                        {
                            dt = ds.Tables[0];
                        }
                    }
                    catch (DbException ex)
                    {
                        result.Code = ex.ErrorCode.ToString();
                        result.Message = ex.Message;
                        LoggerManager.Error(string.Format("[QualeLor.Lib.Data.Common]执行查询语句 {0} 时发生错误,错误内容：{1}", sql, ex.ToString()));
                    }
                    catch (Exception ex)
                    {
                        result.IsSuccess = false;
                        result.Message = ex.Message;
                        LoggerManager.Error(string.Format("[QualeLor.Lib.Data.Common]执行查询语句 {0} 时发生错误,错误内容：{1}", sql, ex.ToString()));
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            return dt;
        }

        #endregion
        #region 游标查询数据的方法(Fill)
        /// <summary>
        /// 执行数据库游标存储过程，只返回一个游标结果集
        /// </summary>
        /// <param name="name">连接串</param>
        /// <param name="procedureName">存储过程名</param>
        /// <param name="parameters">参数集合</param>
        /// <param name="result">执行返回状态码</param>
        /// <returns>DataTable</returns>
        public static DataTable ExecuteProcedureCursorQuery(string name, string procedureName, object[] parameters, DbResult result)
        {
            //记录SQL纪录
            LoggerManager.Info(string.Format("[QualeLor.Lib.Data.Common]Procedure: {0} is begin.", procedureName));
            ConnectionSetting setting = ConnectionStrings.Get(name);
            DbProviderFactory factory = DbProviderFactories.GetFactory(setting.ProviderName);
            DataTable dt = null;
            using (DbConnection conn = factory.CreateConnection())
            {
                conn.ConnectionString = setting.ConnectionString;                
                conn.Open();
                // The procedure runs inside a transaction that is committed only after Fill
                // completes. Changes the procedure makes are kept together with the returned
                // cursor data.
                using (DbTransaction trans = conn.BeginTransaction())
                {
                    using (DbCommand comm = conn.CreateCommand())
                    {
                        try
                        {
                            comm.Transaction = trans;
                            comm.CommandType = CommandType.StoredProcedure;
                            comm.CommandText = procedureName;
                            // Parameters are added as given; null means the procedure is called
                            // without any.
                            if (parameters != null) comm.Parameters.AddRange(parameters);
                            DbDataAdapter adap = factory.CreateDataAdapter();
                            adap.SelectCommand = comm;
                            DataSet ds = new DataSet();
                            adap.Fill(ds);
                            if (ds != null && ds.Tables.Count > 0)
                            {
                                dt = ds.Tables[0];
                            }
                            trans.Commit();
                        }
                        catch (DbException ex)
                        {
                            // In this one case nothing is rolled back and result is left
                            // untouched. The method returns dt as it stood, which is null when
                            // Fill threw.
                            if (ex is System.Data.OracleClient.OracleException && ((System.Data.OracleClient.OracleException)ex).Code == 1003)
                            {
                                //分页查询的返回结果集为Null记录，故屏蔽这个错误！
                                //ORA-01003: no statement parsed
                            }
                            else
                            {
                                result.Code = ex.ErrorCode.ToString();
                                result.Message = ex.Message;
                                trans.Rollback();
                                LoggerManager.Error(string.Format("[QualeLor.Lib.Data.Common]执行数据库存储过程 {0} 时发生错误,错误内容：{1}", procedureName, ex.ToString()));
                            }
                        }
                        catch (Exception ex)
                        {
                            result.IsSuccess = false;
                            result.Message = ex.Message;
                            LoggerManager.Error(string.Format("[QualeLor.Lib.Data.Common]执行数据库存储过程 {0} 时发生错误,错误内容：{1}", procedureName, ex.ToString()));
                        }
                        finally
                        {
                            conn.Close();
                        }
                    }
                }
            }
            // Null covers a failure, a call with no result table, and the ORA-01003 case; only a
            // failure also changes result.
            return dt;
        }

        #endregion
        #endregion
    }
}
