/*
 * Builds insert, update or delete SQL from an XML document by loading it into a DataSet and
 * handing each resulting DataTable to OracleDataTableSqlBuilderStrategy with the same context. The
 * three protected virtual methods are override points that all lead into one private routine. A
 * subclass can therefore change one direction without touching the others.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;

namespace QualeLor.iService.Data.Common
{
    /// <summary>
    /// 【Oracle类型的数据库】用于生成的Sql语句
    /// </summary>    
    public class OracleXmlSqlBuilderStrategy :IXmlSqlBuilderStrategy, ISqlBuilderStrategy<XDocument>
    {
        /// <summary>
        /// 数据库上下文
        /// </summary>
        private DbContext Context = null;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="context"></param>
        public OracleXmlSqlBuilderStrategy(DbContext context)
        {
            this.Context = context;
        }
        /// <summary>
        /// 生成Sql语句
        /// </summary>
        /// <param name="source"></param>
        /// <param name="direction"></param>
        /// <returns></returns>
        public List<string> BuildSql(XDocument source, DbDirections direction)
        {
            // An XDocument has at most one root element, so this check only rejects a null
            // document or one without a root. An unhandled direction also returns the empty list.
            if (source != null && source.Elements().Count() > 0  )
            {
                switch (direction)
                {
                    case DbDirections.Insert:
                        return BuildInsertSql(source);
                    case DbDirections.Update:
                        return BuildUpdateSql(source);
                    case DbDirections.Delete:
                        return BuildDeleteSql(source);
                }
            }
            return new List<string>();
        }

        #region Content

        /// <summary>
        /// 构建插入Sql语句
        /// </summary>
        /// <param name="source">来源对象</param>
        /// <returns></returns>
        protected virtual List<string> BuildInsertSql(XDocument source)
        {
            return BuildDataTableSql(source, DbDirections.Insert);
        }
        /// <summary>
        /// 构建更新Sql语句
        /// </summary>
        /// <param name="source">来源对象</param>
        /// <returns></returns>
        protected virtual List<string> BuildUpdateSql(XDocument source)
        {            
            return BuildDataTableSql(source, DbDirections.Update);
        }

        /// <summary>
        /// 构建删除Sql语句
        /// </summary>
        /// <param name="source">来源对象</param>
        /// <returns></returns>
        protected virtual List<string> BuildDeleteSql(XDocument source)
        {
            return BuildDataTableSql(source, DbDirections.Delete);
        }

        /// <summary>
        /// 按DataSet格式(可含内联架构)读取Xml文档，每个DataTable交由Oracle DataTable策略生成Sql语句
        /// </summary>
        /// <param name="source">来源对象</param>
        /// <param name="direction">数据操作方向</param>
        /// <returns></returns>
        private List<string> BuildDataTableSql(XDocument source, DbDirections direction)
        {
            DataSet dataSet = new DataSet();
            // ReadXml uses an inline schema when the document carries one. Otherwise it infers
            // tables and columns from the element structure, in which case the columns are typed
            // as strings.
            dataSet.ReadXml(source.CreateReader());
            OracleDataTableSqlBuilderStrategy builder = new OracleDataTableSqlBuilderStrategy(Context);
            // Statements are concatenated table by table in DataSet order. Each table contributes
            // whatever the DataTable builder returns for it, possibly nothing.
            return dataSet.Tables.Cast<DataTable>().SelectMany(table => builder.BuildSql(table, direction)).ToList();
        }
        #endregion
    }
}
