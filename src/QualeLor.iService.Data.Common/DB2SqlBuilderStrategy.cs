/*
 * Generates one SQL statement per entity for insert, update or delete against a table described by
 * attributes on T. BuildSql reflects over T once: the first TableAttribute gives the table name,
 * properties carrying KeywordAttribute become the WHERE keys, and properties whose ColumnAttribute
 * has Enabled false are dropped. Each Build*Sql method first builds a template with numbered
 * placeholders such as '{0}'. It then fills that template per entity with string.Format, using
 * values passed through ToSqlText. Placeholder numbers must follow the same property order used
 * when reading values, or columns receive each other's data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;

namespace QualeLor.iService.Data.Common
{
    /// <summary>
    /// 【DB2类型的数据库】用于生成的Sql语句
    /// </summary>
    /// <typeparam name="T">声明类型</typeparam>
    public class DB2SqlBuilderStrategy<T> : ISqlBuilderStrategy<T[]> where T : class,new()
    {
        /// <summary>
        /// 数据库上下文
        /// </summary>
        private DbContext Context = null;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="context"></param>
        public DB2SqlBuilderStrategy(DbContext context)
        {
            this.Context = context;
        }
        /// <summary>
        /// 生成Sql语句
        /// </summary>
        /// <param name="source"></param>
        /// <param name="direction"></param>
        /// <returns></returns>
        public List<string> BuildSql(T[] source, DbDirections direction)
        {
            //反射/处理获取Entity基本信息
            //反射/处理获取表名
            TableAttribute[] tables = typeof(T).GetCustomAttributes(typeof(TableAttribute), true) as TableAttribute[] ?? new TableAttribute[] { };
            //反射/处理获取主键
            var keywords = typeof(T).GetProperties()
                                  .SelectMany(pi => pi.GetCustomAttributes(true).OfType<KeywordAttribute>()
                                  , (pi, attr) => pi)
                                  .ToArray();
            //反射/处理获取禁用的列
            var columns = typeof(T).GetProperties()
                           .SelectMany(pi => pi.GetCustomAttributes(true).OfType<ColumnAttribute>()
                           , (pi, attr) => new { pi = pi, attr = attr })
                           .Where(c => !c.attr.Enabled)
                           .Select(c => c.pi).ToArray();
            //Entity不允许没有Table映射,也不允许没有主键,且Entity集合不能等于null
            if (source != null && source.Length > 0 && tables.Length > 0 && keywords.Count() > 0)
            {
                // Only the first TableAttribute names the table. Keys come in the order
                // GetProperties returns them, and that order fixes the key placeholders in update
                // and delete.
                var tableName = tables[0].Name;
                //反射/处理获取所有属性
                var properties = typeof(T).GetProperties().Where(p => { return !columns.Any(c => c.Name == p.Name); }).ToArray();
                // properties has disabled columns removed by name but still contains the keys.
                // Insert writes keys as ordinary columns, while update and delete separate them
                // out again. Properties without any ColumnAttribute are kept.
                switch (direction)
                {
                    case DbDirections.Insert:
                        return BuildInsertSql(source, tableName, keywords, properties);
                    case DbDirections.Update:
                        return BuildUpdateSql(source, tableName, keywords, properties);
                    case DbDirections.Delete:
                        return BuildDeleteSql(source, tableName, keywords, properties);
                }
            }
            // Reached when source is null or empty, T has no TableAttribute, no property has
            // KeywordAttribute, or direction is none of the three handled values.
            return new List<string>();
        }
        #region Content

        /// <summary>
        /// 转义字符串值中的单引号，日期写作yyyy-MM-dd HH:mm:ss，数值不随区域设置
        /// </summary>
        /// <param name="value">值</param>
        /// <returns></returns>
        private static object EscapeValue(object value)
        {
            // Returns the escaped text as object so it can go straight into a string.Format
            // argument array; a null value becomes an empty string.
            return value.ToSqlText();
        }

        /// <summary>
        /// 构建插入Sql语句
        /// </summary>
        /// <param name="source">来源对象</param>
        /// <param name="tableName">表明</param>
        /// <param name="keywords">主键</param>
        /// <param name="properties">属性</param>
        /// <returns></returns>
        protected virtual List<string> BuildInsertSql(T[] source, string tableName, PropertyInfo[] keywords, PropertyInfo[] properties)
        {
            // The template is built once and reused for every entity; only the argument values
            // change.
            string insertSql = this.BuildColumnInsertSql(tableName, keywords, properties);
            if (string.IsNullOrEmpty(insertSql)) return new List<string>();
            List<string> list = new List<string>();
            foreach (T t in source)
            {
                // ItemArray reads values in the same properties order the template was numbered
                // in, so placeholder {i} receives property i.
                list.Add(string.Format(insertSql, t.ItemArray(properties).Select(v => EscapeValue(v)).ToArray()));
            }
            return list;
        }
        private string BuildColumnInsertSql(string tableName, PropertyInfo[] keywords, PropertyInfo[] properties)
        {
            StringBuilder colBuilder = new StringBuilder();
            StringBuilder valBuilder = new StringBuilder();
            int i = 0;
            foreach (var p in properties)
            {
                colBuilder.AppendFormat("{0},", p.Name);
                // Detection is by the type's simple name, so a DateTime? property (name
                // Nullable`1) takes the quoted-text branch instead of TO_DATE.
                if (p.PropertyType.Name.ToUpper() == "DATETIME")
                {
                    // Appending "{", i, "}" writes a literal placeholder: for i = 2 this yields
                    // TO_DATE('{2}', 'yyyy-mm-dd hh24:mi:ss'), whose mask matches the yyyy-MM-dd
                    // HH:mm:ss text ToSqlText produces.
                    valBuilder.AppendFormat("TO_DATE('{0}{1}{2}', 'yyyy-mm-dd hh24:mi:ss'),", "{", i, "}");
                }
                else
                {
                    // Every non-date value, numbers included, is written as a quoted literal.
                    valBuilder.AppendFormat("'{0}{1}{2}',", "{", i, "}");
                }
                i++;
            }
            // Example with properties Id and Name: colSql becomes (Id,Name) and valSql
            // ('{0}','{1}'), giving INSERT INTO tableName(Id,Name) VALUES('{0}','{1}').
            var colSql = colBuilder.ToString().TrimEnd(',').Insert(0, "(");
            colSql = colSql.Insert(colSql.Length, ")");
            var valSql = valBuilder.ToString().TrimEnd(',').Insert(0, "(");
            valSql = valSql.Insert(valSql.Length, ")");
            var sql = string.Format("INSERT INTO {0}{1} VALUES{2}", tableName, colSql, valSql);
            return sql;
        }

        /// <summary>
        /// 构建更新Sql语句
        /// </summary>
        /// <param name="source">来源对象</param>
        /// <param name="tableName">表名称</param>
        /// <param name="keywords">主键</param>
        /// <param name="properties">属性</param>
        /// <returns></returns>
        protected virtual List<string> BuildUpdateSql(T[] source, string tableName, PropertyInfo[] keywords, PropertyInfo[] properties)
        {
            StringBuilder columnBuilder = new StringBuilder();
            int i = 0;
            var updateProperties = new List<PropertyInfo>();
            // Key properties are excluded from SET by name, so SET placeholders run from 0 to n-1
            // in property order.
            properties.ToList().ForEach(prop => {
                if (!keywords.Any(k => k.Name == prop.Name)) updateProperties.Add(prop);
            });
            foreach (var p in updateProperties)
            {
                // All the listed type names fall through to default and are quoted alike; only
                // DATETIME gets TO_DATE.
                switch (p.PropertyType.Name.ToUpper())
                {
                    case "STRING":
                    case "INT32":
                    case "INT64":
                    case "DECIMAL":
                    case "DOUBLE":
                    default:
                        columnBuilder.AppendFormat("{0}='{1}{2}{3}',", p.Name, "{", i, "}");                        
                        break;
                    case "DATETIME":
                        columnBuilder.AppendFormat("{0}=TO_DATE('{1}{2}{3}', 'yyyy-mm-dd hh24:mi:ss'),", p.Name, "{", i, "}");
                        break;
                }
                i++;
            }
            // conditions is built as "k1=... and k2=... and " and later loses its last five
            // characters, the trailing " and ". BuildSql ensures at least one key, so that cut
            // stays in range.
            string conditions = "";
            // Key placeholders continue from where i stopped after the SET loop. With two SET
            // columns and one key, the WHERE clause uses {2}.
            foreach (var p in keywords)
            {
                switch (p.PropertyType.Name.ToUpper())
                {
                    // String and any unlisted type are compared as quoted text; the numeric types
                    // below are left unquoted.
                    case "STRING":
                    default:
                        conditions += string.Format("{0}='{1}{2}{3}' and ", p.Name, "{", i, "}");                        
                        break;
                    case "INT32":
                    case "INT64":                   
                    case "DECIMAL":
                    case "DOUBLE":
                        conditions += string.Format("{0}={1}{2}{3} and ", p.Name, "{", i, "}");
                        break;
                    case "DATETIME":
                        conditions += string.Format("{0}=TO_DATE('{1}{2}{3}', 'yyyy-mm-dd hh24:mi:ss') and ", p.Name, "{", i, "}");
                        break;
                }
                i++;            
            }
            //去掉条件最后一个and
            conditions = conditions.Substring(0, conditions.Length - 5);
            //构建Sql语句
            string updateSql = string.Format("UPDATE {0} SET {1} WHERE {2}", tableName, columnBuilder.ToString().TrimEnd(','), conditions);
            
            List<string> sqls = new List<string>();
            // objs is reused across entities after Clear; ToArray on each pass hands string.Format
            // its own snapshot.
            List<object> objs = new List<object>();
            foreach (var item in source)
            {
                //清除旧值
                objs.Clear();
                //填充SET述语
                foreach (var col in updateProperties)
                {
                    // A null SET value becomes an empty string before escaping, so it is written
                    // as '' rather than left out.
                    objs.Add(EscapeValue(col.GetValue(item, null) ?? string.Empty));
                }
                //填充 Conditions ,Keyword 第一个元素一般为 primarykey
                foreach (var keyword in keywords)
                {
                    // Key values are appended after the SET values, in the same key order used to
                    // number the WHERE placeholders.
                    objs.Add(EscapeValue(keyword.GetValue(item, null)));
                }
                sqls.Add(string.Format(updateSql, objs.ToArray()));
            }
            return sqls;
        }

        /// <summary>
        /// 构建删除Sql语句
        /// </summary>
        /// <param name="source">来源对象</param>
        /// <param name="tableName">表名称</param>
        /// <param name="keywords">主键</param>
        /// <param name="properties">属性</param>
        /// <returns></returns>
        protected virtual List<string> BuildDeleteSql(T[] source, string tableName, PropertyInfo[] keywords, PropertyInfo[] properties)
        {
            int i = 0;
            // Only keys are needed here, so placeholders start at {0} and run in key order; the
            // trailing " and " is cut the same way as in update.
            string conditions = "";
            foreach (var p in keywords)
            {
                switch (p.PropertyType.Name.ToUpper())
                {
                    case "STRING":
                    default:
                        conditions += string.Format("{0}='{1}{2}{3}' and ", p.Name, "{", i, "}");
                        break;
                    case "INT32":
                    case "INT64":
                    case "DECIMAL":
                    case "DOUBLE":
                        conditions += string.Format("{0}={1}{2}{3} and ", p.Name, "{", i, "}");
                        break;
                    case "DATETIME":
                        conditions += string.Format("{0}=TO_DATE('{1}{2}{3}', 'yyyy-mm-dd hh24:mi:ss') and ", p.Name, "{", i, "}");
                        break;                    
                }
                i++;
            }
            //去掉条件最后一个and
            conditions = conditions.Substring(0, conditions.Length - 5);
            //构建Sql语句
            string deleteSql = string.Format("DELETE FROM {0} WHERE {1}", tableName, conditions);            
            List<object> objs = new List<object>();
            List<string> sqls = new List<string>();
            foreach (var item in source)
            {
                //清除旧值
                objs.Clear();
                //填充 Conditions ,Keyword 第一个元素一般为 primarykey
                foreach (var keyword in keywords)
                {
                    // A null key value escapes to an empty string.
                    objs.Add(EscapeValue(keyword.GetValue(item, null)));
                }
                sqls.Add(string.Format(deleteSql, objs.ToArray()));
            }
            return sqls;
        }
        #endregion
    }
}
