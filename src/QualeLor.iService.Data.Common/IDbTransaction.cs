using System.Collections.Generic;
using System.Data;
using System.Xml.Linq;

namespace QualeLor.iService.Data.Common
{
    /// <summary>
    /// 数据库三个方向
    /// </summary>
    public enum DbDirections : byte
    {
        /// <summary>
        /// The members are distinct bits, but the enum is not marked Flags and the builder matches
        /// exact values. A combined value or Select therefore produces no SQL.
        /// </summary>
        Select = 0,
        Insert = 0x01,
        Update = 0x02,
        Delete = 0x04,
    }
    /// <summary>
    /// 数据库类型
    /// </summary>
    public enum DbTypes : byte
    {
        /// <summary>
        /// The enum is backed by byte, so values above 255 do not fit.
        /// </summary>
        SqlServer = 0,
        Oracle = 1,
        DB2 = 2,
        Access = 4,
        MySql = 8,
        SQLite = 16,
    }

    /// <summary>
    /// 数据库事务管理接口
    /// </summary>
    public interface IDbTransaction
    {
        /// <summary>
        /// 创建事务
        /// </summary>
        /// <returns>返回事务标识串</returns>
        string CreateTransaction();
        /// <summary>
        /// 提交事务
        /// </summary>
        /// <param name="transactionId">事务标识串</param>
        void Commit(string transactionId);
        /// <summary>
        /// 回滚事务
        /// </summary>
        /// <param name="transactionId">事务标识串</param>
        void Rollback(string transactionId);
    }

    /// <summary>
    /// SQL Builder 策略
    /// </summary>
    /// <typeparam name="T">策略类型</typeparam>
    public interface ISqlBuilderStrategy<T>
    {
        /// <summary>
        /// 创建sql语句
        /// </summary>
        /// <param name="source">对象实体</param>
        /// <param name="direction">数据操作方向</param>
        /// <returns>返回生成的SQL List</returns>
        List<string> BuildSql(T source, DbDirections direction);
    }

    /// <summary>
    /// DataTable的SQL Builder 策略
    /// </summary>
    public interface IDataTableSqlBuilderStrategy : ISqlBuilderStrategy<DataTable> { }

    /// <summary>
    /// Xml文档的SQL Builder 策略
    /// </summary>
    public interface IXmlSqlBuilderStrategy : ISqlBuilderStrategy<XDocument> { }
}
