/*
 * Turns an array of attribute-mapped objects into INSERT, UPDATE or DELETE statement text for
 * Oracle or SQL Server by reading the type's table, keyword and column attributes through
 * reflection. BuildSql resolves the table name, the key properties and the properties to write,
 * then dispatches to one per-direction builder. Each builder first makes a template whose value
 * slots are literal {n} markers, then fills it once per object with string.Format. The Oracle
 * strategy wraps every statement in one BEGIN … END; block, while the SQL Server strategy returns
 * one statement per object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Data;


namespace QualeLor.iService.Data.Common {
    /// <summary>
    /// Oracle flavour: dates go through TO_DATE, and each call returns a single anonymous PL/SQL
    /// block.
    /// </summary>
    public class OracleSqlBuilderStrategy<T> : ISqlBuilderStrategy<T[]> where T : class, new() {
        private DbContext Context = null;

        public OracleSqlBuilderStrategy(DbContext context) {
            this.Context = context;
        }

        /// <summary>
        /// Returns an empty list, and never throws for this reason, when the source is null or
        /// empty, the type has no TableAttribute, or no property carries a KeywordAttribute. An
        /// unrecognised direction also yields an empty list.
        /// </summary>
        public List<string> BuildSql(T[] source, DbDirections direction) {
            var tables = typeof(T).GetCustomAttributes(typeof(TableAttribute), true) as TableAttribute[] ?? new TableAttribute[] { };
            // Key properties drive every WHERE clause. A property with several KeywordAttributes
            // appears once per attribute.
            var keywords = typeof(T).GetProperties().SelectMany(pi => pi.GetCustomAttributes(true).OfType<KeywordAttribute>(), (pi, attr) => pi).ToArray();
            // Only properties whose ColumnAttribute has Enabled false are collected here; they are
            // excluded below. Properties with no ColumnAttribute stay writable.
            var columns = typeof(T).GetProperties().SelectMany(pi => pi.GetCustomAttributes(true).OfType<ColumnAttribute>(), (pi, attr) => new { pi, attr }).Where(c => !c.attr.Enabled).Select(c => c.pi).ToArray();

            // The non-empty keywords check is what lets the update and delete builders trim a
            // trailing " and " without further checks.
            if (source != null && source.Length > 0 && tables.Length > 0 && keywords.Count() > 0) {
                var tableName = tables[0].Name;
                // Properties are matched to excluded columns by name. Key properties remain in
                // this list, so INSERT writes them as well.
                var properties = typeof(T).GetProperties().Where(p => !columns.Any(c => c.Name == p.Name)).ToArray();

                switch (direction) {
                    case DbDirections.Insert:
                        return BuildInsertSql(source, tableName, keywords, properties);
                    case DbDirections.Update:
                        return BuildUpdateSql(source, tableName, keywords, properties);
                    case DbDirections.Delete:
                        return BuildDeleteSql(source, tableName, keywords, properties);
                }
            }
            return new List<string>();
        }

        /// <summary>
        /// Each non-null value is replaced by the result of its ToSqlText call, and nulls pass
        /// through unchanged. string.Format then renders a null as an empty string.
        /// </summary>
        private static object[] EscapeValues(object[] values) {
            if (values == null) return values;
            return values.Select(v => v == null ? v : v.ToSqlText()).ToArray();
        }

        /// <summary>
        /// One pass builds the INSERT template, then every object fills it. The output is one
        /// string such as "BEGIN INSERT …; INSERT …;  END;".
        /// </summary>
        protected virtual List<string> BuildInsertSql(T[] source, string tableName, PropertyInfo[] keywords, PropertyInfo[] properties) {
            string insertSql = this.BuildColumnInsertSql(tableName, keywords, properties);
            if (string.IsNullOrEmpty(insertSql))
                return new List<string>();
            StringBuilder stringBuilder = new StringBuilder("BEGIN ");
            foreach (T obj in source)
                stringBuilder.Append(string.Format(insertSql, EscapeValues(obj.ItemArray(properties))) + "; ");
            stringBuilder.Append(" END;");
            return new List<string>() { stringBuilder.ToString() };
        }


        /// <summary>
        /// Appending "{", index, "}" writes the literal text "{0}", "{1}" and so on. The result is
        /// itself a format string for the later per-object string.Format. For example, Id and
        /// Created (DateTime) give "INSERT INTO T(Id,Created) VALUES('{0}',TO_DATE('{1}',
        /// 'yyyy-mm-dd hh24:mi:ss'))".
        /// </summary>
        private string BuildColumnInsertSql(string tableName, PropertyInfo[] keywords, PropertyInfo[] properties) {
            StringBuilder columns = new StringBuilder();
            StringBuilder values = new StringBuilder();
            int index = 0;
            foreach (PropertyInfo p in properties) {
                columns.AppendFormat("{0},", p.Name);
                // The check compares type names, so a DateTime? property, whose type name is
                // Nullable`1, takes the quoted-text branch.
                if (p.PropertyType.Name.ToUpper() == "DATETIME") {
                    values.AppendFormat("TO_DATE('{0}{1}{2}', 'yyyy-mm-dd hh24:mi:ss'),", "{", index, "}");
                } else {
                    values.AppendFormat("'{0}{1}{2}',", "{", index, "}");
                }
                index++;
            }
            // Removes the trailing comma and wraps the list in parentheses. An empty property list
            // gives "()".
            string columnSql = columns.ToString().TrimEnd(',').Insert(0, "(");
            columnSql = columnSql.Insert(columnSql.Length, ")");
            string valueSql = values.ToString().TrimEnd(',').Insert(0, "(");
            valueSql = valueSql.Insert(valueSql.Length, ")");
            return string.Format("INSERT INTO {0}{1} VALUES{2}", tableName, columnSql, valueSql);
        }
        /// <summary>
        /// Slots 0..m-1 go to the non-key properties in SET order, and slots m..m+k-1 to the keys
        /// in WHERE order. Parameters are later added in exactly this order. For example, Name,
        /// Created and key Id give "UPDATE T SET Name='{0}',Created=TO_DATE('{1}', …) WHERE
        /// Id={2}".
        /// </summary>
        protected virtual List<string> BuildUpdateSql(T[] source, string tableName, PropertyInfo[] keywords, PropertyInfo[] properties) {
            var columns = new StringBuilder();
            int index = 0;
            var updateProperties = new List<PropertyInfo>();
            properties.ToList().ForEach(p => {
                if (!keywords.Any(k => k.Name == p.Name)) updateProperties.Add(p);
            });
            foreach (var p in updateProperties) {
                // Every non-date type, numeric ones included, falls into the quoted form in SET.
                // Only the WHERE clause leaves numbers unquoted.
                switch (p.PropertyType.Name.ToUpper()) {
                    case "STRING":
                    case "INT32":
                    case "INT64":
                    case "DECIMAL":
                    case "DOUBLE":
                    default:
                        columns.AppendFormat("{0}='{1}{2}{3}',", p.Name, "{", index, "}");
                        break;
                    case "DATETIME":
                        columns.AppendFormat("{0}=TO_DATE('{1}{2}{3}', 'yyyy-mm-dd hh24:mi:ss'),", p.Name, "{", index, "}");
                        break;
                }
                index++;
            }
            var wheres = "";
            // index continues from the SET loop rather than restarting, so key slots follow the
            // updated columns.
            foreach (var k in keywords) {
                switch (k.PropertyType.Name.ToUpper()) {
                    case "STRING":
                    default:
                        wheres += string.Format("{0}='{1}{2}{3}' and ", k.Name, "{", index, "}");
                        break;
                    case "INT32":
                    case "INT64":
                    case "DECIMAL":
                    case "DOUBLE":
                        wheres += string.Format("{0}={1}{2}{3} and ", k.Name, "{", index, "}");
                        break;
                    case "DATETIME":
                        wheres += string.Format("{0}=TO_DATE('{1}{2}{3}', 'yyyy-mm-dd hh24:mi:ss') and ", k.Name, "{", index, "}");
                        break;
                }
                index++;
            }

            // Drops the final " and " (five characters). This needs at least one keyword, which
            // BuildSql guarantees.
            wheres = wheres.Substring(0, wheres.Length - 5);
            var updateSql = string.Format("UPDATE {0} SET {1} WHERE {2}", tableName, columns.ToString().TrimEnd(','), wheres);
            StringBuilder stringBuilder = new StringBuilder("BEGIN ");
            var parameters = new List<object>();
            foreach (var o in source) {
                parameters.Clear();
                updateProperties.ForEach(p => {
                    // A null non-key value becomes an empty string, so it is written as ''. Null
                    // key values are left as null.
                    parameters.Add(p.GetValue(o, null) ?? string.Empty);
                });
                foreach (var k in keywords) {
                    parameters.Add(k.GetValue(o, null));
                }
                stringBuilder.Append(string.Format(updateSql, EscapeValues(parameters.ToArray())) + "; ");
            }
            stringBuilder.Append(" END;");
            return new List<string>() { stringBuilder.ToString() };
        }
        /// <summary>
        /// The template holds only key conditions with slots 0..k-1, filled per object from the key
        /// values in the same order. Like the insert and update builders, it returns one BEGIN …
        /// END; block.
        /// </summary>
        protected virtual List<string> BuildDeleteSql(T[] source, string tableName, PropertyInfo[] keywords, PropertyInfo[] properties) {
            int index = 0;
            string wheres = "";
            foreach (var k in keywords) {
                switch (k.PropertyType.Name.ToUpper()) {
                    case "STRING":
                    default:
                        wheres += string.Format("{0}='{1}{2}{3}' and ", k.Name, "{", index, "}");
                        break;
                    case "INT32":
                    case "INT64":
                    case "DECIMAL":
                    case "DOUBLE":
                        wheres += string.Format("{0}={1}{2}{3} and ", k.Name, "{", index, "}");
                        break;
                    case "DATETIME":
                        wheres += string.Format("{0}=TO_DATE('{1}{2}{3}', 'yyyy-mm-dd hh24:mi:ss') and ", k.Name, "{", index, "}");
                        break;
                }
                index++;
            }
            wheres = wheres.Substring(0, wheres.Length - 5);
            var deleteSql = string.Format("DELETE FROM {0} WHERE {1}", tableName, wheres);

            StringBuilder stringBuilder = new StringBuilder("BEGIN ");
            var parameters = new List<object>();
            foreach (var o in source) {
                parameters.Clear();
                foreach (var k in keywords) {
                    parameters.Add(k.GetValue(o, null));
                }
                stringBuilder.Append(string.Format(deleteSql, EscapeValues(parameters.ToArray())) + "; ");
            }
            stringBuilder.Append(" END;");
            return new List<string>() { stringBuilder.ToString() };
        }
    }

    /// <summary>
    /// SQL Server flavour: dates go through CONVERT style 120 (yyyy-mm-dd hh:mi:ss). Each object
    /// produces its own statement string in the returned list.
    /// </summary>
    public class SqlServerSqlBuilderStrategy<T> : ISqlBuilderStrategy<T[]> where T : class, new() {
        private DbContext Context = null;
        public SqlServerSqlBuilderStrategy(DbContext context) {
            this.Context = context;
        }
        /// <summary>
        /// Applies the same attribute rules and empty-result conditions as the Oracle strategy.
        /// </summary>
        public List<string> BuildSql(T[] source, DbDirections direction) {
            var tables = typeof(T).GetCustomAttributes(typeof(TableAttribute), true) as TableAttribute[] ?? new TableAttribute[] { };
            var keywords = typeof(T).GetProperties().SelectMany(pi => pi.GetCustomAttributes(true).OfType<KeywordAttribute>(), (pi, attr) => pi).ToArray();
            var columns = typeof(T).GetProperties().SelectMany(pi => pi.GetCustomAttributes(true).OfType<ColumnAttribute>(), (pi, attr) => new { pi, attr }).Where(c => !c.attr.Enabled).Select(c => c.pi).ToArray();

            if (source != null && source.Length > 0 && tables.Length > 0 && keywords.Count() > 0) {
                var tableName = tables[0].Name;
                var properties = typeof(T).GetProperties().Where(p => !columns.Any(c => c.Name == p.Name)).ToArray();

                switch (direction) {
                    case DbDirections.Insert:
                        return BuildInsertSql(source, tableName, keywords, properties);
                    case DbDirections.Update:
                        return BuildUpdateSql(source, tableName, keywords, properties);
                    case DbDirections.Delete:
                        return BuildDeleteSql(source, tableName, keywords, properties);
                }
            }
            return new List<string>();
        }

        private static object[] EscapeValues(object[] values) {
            if (values == null) return values;
            return values.Select(v => v == null ? v : v.ToSqlText()).ToArray();
        }

        /// <summary>
        /// The result has one INSERT per source object, in source order, with no surrounding block.
        /// </summary>
        protected virtual List<string> BuildInsertSql(T[] source, string tableName, PropertyInfo[] keywords, PropertyInfo[] properties) {
            var result = new List<string>();
            var insertSql = BuildColumnInsertSql(tableName, keywords, properties);
            if (string.IsNullOrEmpty(insertSql)) return result;

            foreach (var o in source) {
                result.Add(string.Format(insertSql, EscapeValues(o.ItemArray(properties))));
            }
            return result;
        }

        private string BuildColumnInsertSql(string tableName, PropertyInfo[] keywords, PropertyInfo[] properties) {
            StringBuilder columns = new StringBuilder();
            StringBuilder values = new StringBuilder();
            int index = 0;
            foreach (PropertyInfo p in properties) {
                columns.AppendFormat("{0},", p.Name);
                if (p.PropertyType.Name.ToUpper() == "DATETIME") {
                    // Style 120 expects the value text in the form yyyy-mm-dd hh:mi:ss, matching
                    // the Oracle branch's TO_DATE mask.
                    values.AppendFormat("CONVERT(DATETIME, '{0}{1}{2}', 120),", "{", index, "}");
                } else {
                    values.AppendFormat("'{0}{1}{2}',", "{", index, "}");
                }
                index++;
            }
            string columnSql = columns.ToString().TrimEnd(',').Insert(0, "(");
            columnSql = columnSql.Insert(columnSql.Length, ")");
            string valueSql = values.ToString().TrimEnd(',').Insert(0, "(");
            valueSql = valueSql.Insert(valueSql.Length, ")");
            return string.Format("INSERT INTO {0}{1} VALUES{2}", tableName, columnSql, valueSql);
        }
        /// <summary>
        /// Slot numbering is the same as in the Oracle update: non-key SET columns first, then keys
        /// in WHERE order. Only the date conversion differs.
        /// </summary>
        protected virtual List<string> BuildUpdateSql(T[] source, string tableName, PropertyInfo[] keywords, PropertyInfo[] properties) {
            var columns = new StringBuilder();
            int index = 0;
            var updateProperties = new List<PropertyInfo>();
            properties.ToList().ForEach(p => {
                if (!keywords.Any(k => k.Name == p.Name)) updateProperties.Add(p);
            });
            foreach (var p in updateProperties) {
                switch (p.PropertyType.Name.ToUpper()) {
                    case "STRING":
                    case "INT32":
                    case "INT64":
                    case "DECIMAL":
                    case "DOUBLE":
                    default:
                        columns.AppendFormat("{0}='{1}{2}{3}',", p.Name, "{", index, "}");
                        break;
                    case "DATETIME":
                        columns.AppendFormat("{0}=CONVERT(DATETIME, '{1}{2}{3}', 120),", p.Name, "{", index, "}");
                        break;
                }
                index++;
            }
            var wheres = "";
            // index continues past the SET slots so that the key values appended after the column
            // values land in the right place.
            foreach (var k in keywords) {
                switch (k.PropertyType.Name.ToUpper()) {
                    case "STRING":
                    default:
                        wheres += string.Format("{0}='{1}{2}{3}' and ", k.Name, "{", index, "}");
                        break;
                    case "INT32":
                    case "INT64":
                    case "DECIMAL":
                    case "DOUBLE":
                        wheres += string.Format("{0}={1}{2}{3} and ", k.Name, "{", index, "}");
                        break;
                    case "DATETIME":
                        wheres += string.Format("{0}=CONVERT(DATETIME, '{1}{2}{3}', 120) and ", k.Name, "{", index, "}");
                        break;
                }
                index++;
            }

            // Trims the last " and ". This relies on the non-empty keyword list that BuildSql
            // checks before dispatching.
            wheres = wheres.Substring(0, wheres.Length - 5);
            var updateSql = string.Format("UPDATE {0} SET {1} WHERE {2}", tableName, columns.ToString().TrimEnd(','), wheres);

            var parameters = new List<object>();
            var result = new List<string>();
            foreach (var o in source) {
                parameters.Clear();
                updateProperties.ForEach(p => {
                    parameters.Add(p.GetValue(o, null) ?? string.Empty);
                });
                foreach (var k in keywords) {
                    parameters.Add(k.GetValue(o, null));
                }
                // Each object's filled UPDATE becomes a separate list entry, so the caller decides
                // how to run or batch them.
                result.Add(string.Format(updateSql, EscapeValues(parameters.ToArray())));
            }

            return result;
        }
        /// <summary>
        /// Produces one DELETE per object, matching on every key property. Key slots start at 0
        /// because there is no SET part.
        /// </summary>
        protected virtual List<string> BuildDeleteSql(T[] source, string tableName, PropertyInfo[] keywords, PropertyInfo[] properties) {
            int index = 0;
            string wheres = "";
            foreach (var k in keywords) {
                switch (k.PropertyType.Name.ToUpper()) {
                    case "STRING":
                    default:
                        wheres += string.Format("{0}='{1}{2}{3}' and ", k.Name, "{", index, "}");
                        break;
                    case "INT32":
                    case "INT64":
                    case "DECIMAL":
                    case "DOUBLE":
                        wheres += string.Format("{0}={1}{2}{3} and ", k.Name, "{", index, "}");
                        break;
                    case "DATETIME":
                        wheres += string.Format("{0}=CONVERT(DATETIME, '{1}{2}{3}', 120) and ", k.Name, "{", index, "}");
                        break;
                }
                index++;
            }
            wheres = wheres.Substring(0, wheres.Length - 5);
            var deleteSql = string.Format("DELETE FROM {0} WHERE {1}", tableName, wheres);
            var parameters = new List<object>();
            var result = new List<string>();
            foreach (var o in source) {
                parameters.Clear();
                foreach (var k in keywords) {
                    parameters.Add(k.GetValue(o, null));
                }
                // Null key values render as empty text, so a string key compares to '' and a
                // numeric key leaves an empty right-hand side.
                result.Add(string.Format(deleteSql, EscapeValues(parameters.ToArray())));
            }

            return result;
        }
    }
}
