/*
 * Turns the rows of a DataTable into DB2 INSERT, UPDATE or DELETE statement text, one statement
 * per row. BuildSql checks the table and picks a builder by direction. Each builder first makes
 * one statement template with numbered placeholders from the columns' types, then fills that
 * template per row with values passed through EscapeValues. Int32, Int64, Decimal and Double
 * columns get bare placeholders, and every other type is wrapped in single quotes. UPDATE and
 * DELETE match rows by the table's PrimaryKey columns and return an empty list when it has none.
 */
namespace QualeLor.iService.Data.Common
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Strategy for DB2 whose public entry point is BuildSql; the three protected virtual builders
    /// can be overridden one direction at a time.
    /// </summary>
    public class DB2DataTableSqlBuilderStrategy : IDataTableSqlBuilderStrategy, ISqlBuilderStrategy<DataTable>
    {
        private DbContext Context = null;

        /// <summary>
        /// DB2DataTableSqlBuilderStrategy构造函数
        /// </summary>
        /// <param name="context">数据库操作上下文</param>
        public DB2DataTableSqlBuilderStrategy(DbContext context)
        {
            Context = context;
        }

        /// <summary>
        /// 构建sql语句集合
        /// </summary>
        /// <param name="source">数据来源</param>
        /// <param name="direction">指令种类</param>
        /// <returns>返回sql语句集合</returns>
        public List<string> BuildSql(DataTable source, DbDirections direction)
        {
            // A null table, a table with no rows or a table without a TableName yields an empty
            // list. Any direction other than Insert, Update or Delete also falls through to the
            // empty return below.
            if (source != null && source.Rows.Count > 0 && !string.IsNullOrEmpty(source.TableName))
            {
                switch (direction)
                {
                    case DbDirections.Insert:
                        return BuildInsertSql(source);
                    case DbDirections.Update:
                        return BuildUpdateSql(source);
                    case DbDirections.Delete:
                        return BuildDeleteSql(source);
                    default:
                        break;
                }
            }

            return new List<string>();
        }

        /// <summary>
        /// 转义字符串值中的单引号，日期写作yyyy-MM-dd HH:mm:ss，数值不随区域设置
        /// </summary>
        /// <param name="values">参数值</param>
        /// <returns>返回转义后的参数值</returns>
        private static object[] EscapeValues(object[] values)
        {
            // Each value is converted by ToSqlText and boxed back to object so the result can
            // serve as a format argument array; its length and order match the input.
            return values.Select(v => (object)v.ToSqlText()).ToArray();
        }

        #region 构造Sql语句
        /// <summary>
        /// 构造插入语句名称
        /// </summary>
        /// <param name="source">数据源</param>
        /// <returns>返回插入sql语句</returns>
        protected virtual List<string> BuildInsertSql(DataTable source)
        {
            // The template depends only on the columns, so it is built once and reused for every
            // row.
            string sql = BuildDataTableColumnInsertSql(source);
            if (string.IsNullOrEmpty(sql))
                return new List<string>();

            List<string> sqlList = new List<string>();
            foreach (DataRow row in source.Rows)
            {
                // ItemArray lists the values in column order, which is the order the placeholders
                // {0}, {1}, ... were numbered in, so value i lands in column i.
                sqlList.Add(sql.FormatRow(row.ItemArray, EscapeValues));
            }

            return sqlList;
        }

        /// <summary>
        /// 构建新增操作的sql语句
        /// </summary>
        /// <param name="source">DataTable数据集</param>
        /// <returns>返回批量新增sql语句</returns>
        private string BuildDataTableColumnInsertSql(DataTable source)
        {
            // sb collects the column list and sbItem the VALUES list; the shared index keeps the
            // two aligned.
            StringBuilder sb = new StringBuilder();
            StringBuilder sbItem = new StringBuilder();
            int index = 0;
            foreach (DataColumn col in source.Columns)
            {
                sb.AppendFormat("{0},", col.ColumnName);
                // Type.Name is matched upper-cased, so System.Int32 gives INT32. Any type not
                // listed, such as Boolean or Int16, takes the quoted default branch.
                switch (col.DataType.Name.ToUpper())
                {
                    case "INT32":
                    case "INT64":
                    case "DECIMAL":
                    case "DOUBLE":
                        // The braces are passed as arguments, not as format syntax, so this writes
                        // a literal placeholder such as {2} that is filled per row later.
                        sbItem.AppendFormat("{0}{1}{2},", "{", index, "}");
                        break;
                    case "STRING":
                    case "DATETIME":
                    default:
                        sbItem.AppendFormat("'{0}{1}{2}',", "{", index, "}");
                        break;
                }

                ++index;
            }

            // Trailing commas are trimmed and each list is wrapped in parentheses. Example:
            // columns Id (Int32) and Name (String) on table T give INSERT INTO T(Id,Name)
            // VALUES({0},'{1}').
            string columns = sb.ToString().TrimEnd(',').Insert(0, "("), columnItems = sbItem.ToString().TrimEnd(',').Insert(0, "(");
            columns = columns.Insert(columns.Length, ")");
            columnItems = columnItems.Insert(columnItems.Length, ")");
            return string.Format("INSERT INTO {0}{1} VALUES{2}", source.TableName, columns, columnItems);
        }

        /// <summary>
        /// 构造修改语句名称
        /// </summary>
        /// <param name="source">数据源</param>
        /// <returns>返回修改sql语句</returns>
        protected virtual List<string> BuildUpdateSql(DataTable source)
        {
            // Without a primary key no WHERE clause can be formed, so no statements are produced.
            DataColumn[] primaryKeys = source.PrimaryKey;
            if (primaryKeys == null || primaryKeys.Length == 0)
                return new List<string>();

            StringBuilder sb = new StringBuilder();
            int index = 0;

            List<string> fields = new List<string>();
            foreach (DataColumn col in source.Columns)
            {
                // Key columns are left out of SET; they appear only in the WHERE clause.
                if (primaryKeys.Any(dr => dr.ColumnName == col.ColumnName))
                    continue;

                switch (col.DataType.Name.ToUpper())
                {
                    case "INT32":
                    case "INT64":
                    case "DECIMAL":
                    case "DOUBLE":
                        sb.AppendFormat("{0}={1}{2}{3},", col.ColumnName, "{", index, "}");
                        break;
                    case "STRING":
                    case "DATETIME":
                    default:
                        sb.AppendFormat("{0}='{1}{2}{3}',", col.ColumnName, "{", index, "}");
                        break;
                }

                // fields records the SET columns in placeholder order so that each row's values
                // can be gathered in that same order.
                fields.Add(col.ColumnName);
                ++index;
            }

            // Key placeholders keep numbering after the SET ones, so the key values fill the last
            // slots of the argument array.
            string whereExp = "";
            foreach (DataColumn dc in primaryKeys)
            {
                switch (dc.DataType.Name.ToUpper())
                {
                    case "STRING":
                    case "DATETIME":
                    default:
                        whereExp += string.Format("{0}='{1}{2}{3}' and ", dc.ColumnName, "{", index, "}");
                        break;
                    case "INT32":
                    case "INT64":
                    case "DECIMAL":
                    case "DOUBLE":
                        whereExp += string.Format("{0}={1}{2}{3} and ", dc.ColumnName, "{", index, "}");
                        break;
                }

                ++index;
            }

            // Each key condition ends with " and " (5 characters); cutting the last 5 leaves the
            // conditions joined by "and". Example: key Id (Int32) on T with columns Name (String)
            // and Age (Int32) gives UPDATE T SET Name='{0}',Age={1} WHERE Id={2}.
            whereExp = whereExp.Substring(0, whereExp.Length - 5);
            string sql = string.Format("UPDATE {0} SET {1} WHERE {2}", source.TableName, sb.ToString().TrimEnd(','), whereExp);

            List<object> updateList = new List<object>();
            List<string> sqlList = new List<string>();
            foreach (DataRow row in source.Rows)
            {
                // The list is reused for every row, so it is cleared first. SET values go in first
                // and key values after them, matching the placeholder numbering.
                updateList.Clear();
                foreach (string f in fields)
                {
                    updateList.Add(row[f] ?? string.Empty);
                }
                foreach (DataColumn dc in primaryKeys)
                {
                    updateList.Add(row[dc.ColumnName]);
                }

                sqlList.Add(sql.FormatRow(updateList.ToArray(), EscapeValues));
            }

            return sqlList;
        }

        /// <summary>
        /// 构造删除语句名称
        /// </summary>
        /// <param name="source">数据源</param>
        /// <returns>返回删除sql语句</returns>
        protected virtual List<string> BuildDeleteSql(DataTable source)
        {
            List<string> sqlList = new List<string>();
            DataColumn[] primaryKeys = source.PrimaryKey;
            if (primaryKeys == null || primaryKeys.Length == 0)
                return sqlList;

            // Delete uses only key columns, so their placeholders start at {0}.
            int index = 0;
            string whereExp = "";
            foreach (DataColumn dc in primaryKeys)
            {
                switch (dc.DataType.Name.ToUpper())
                {
                    case "STRING":
                    case "DATETIME":
                    default:
                        whereExp += string.Format("{0}='{1}{2}{3}' and ", dc.ColumnName, "{", index, "}");
                        break;
                    case "INT32":
                    case "INT64":
                    case "DECIMAL":
                    case "DOUBLE":
                        whereExp += string.Format("{0}={1}{2}{3} and ", dc.ColumnName, "{", index, "}");
                        break;
                }

                ++index;
            }

            // Drops the trailing " and ". With keys A (String) and B (Int64) on T this gives
            // DELETE FROM T WHERE A='{0}' and B={1}.
            whereExp = whereExp.Substring(0, whereExp.Length - 5);
            string sql = string.Format("DELETE FROM {0} WHERE {1}", source.TableName, whereExp);
            List<object> dcList = new List<object>();
            foreach (DataRow row in source.Rows)
            {
                dcList.Clear();
                foreach (DataColumn dc in primaryKeys)
                {
                    dcList.Add(row[dc.ColumnName]);
                }
                // One DELETE per row. Unlike insert and update, this path fills the template
                // directly with string.Format rather than through FormatRow.
                sqlList.Add(string.Format(sql, EscapeValues(dcList.ToArray())));
            }

            return sqlList;
        }
        #endregion 构造Sql语句
    }
}
