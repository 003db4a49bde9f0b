/*
 * Reflection helpers that read property values into arrays and turn a value into the text placed
 * inside SQL literals. The builders rely on ItemArray with an explicit property list and on
 * ToSqlText, so values line up with their numbered placeholders.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace QualeLor.iService.Data.Common
{
    /// <summary>
    /// 自定义扩展方法
    /// </summary>
    public static class ExtendMethods
    {
        public static object[] ItemArray(this object item)
        {
            // Uses the runtime type's GetProperties order, which the caller must match when
            // pairing values with placeholders.
            PropertyInfo[] properties = item.GetType().GetProperties();
            List<object> list = new List<object>();
            foreach (var p in properties)
            {
                list.Add(p.GetValue(item, null));
            }
            return list.ToArray();
        }
        /// <summary>
        /// 获取数据项属性值
        /// </summary>
        /// <param name="item">数据项</param>
        /// <param name="properties">属性集合，顺序不能乱，与值顺序一致</param>
        /// <returns></returns>
        public static object[] ItemArray(this object item, PropertyInfo[] properties)
        {           
            List<object> list = new List<object>();
            foreach (var p in properties)
            {
                list.Add(p.GetValue(item, null));
            }
            return list.ToArray();
        }
        /// <summary>
        /// 值在sql语句中的文本：转义单引号，日期写作yyyy-MM-dd HH:mm:ss，数值不随区域设置
        /// </summary>
        /// <param name="value">值</param>
        /// <returns>返回转义后的文本</returns>
        internal static string ToSqlText(this object value)
        {
            // For example, it's becomes it''s, a decimal 1.5 is written 1.5 even under a culture
            // using a decimal comma, and null becomes an empty string.
            string text = value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
            return (text ?? string.Empty).Replace("'", "''");
        }
        /// <summary>
        /// 用一行的值填充sql语句，空值写作NULL
        /// </summary>
        /// <param name="sql">sql语句，参数用数组方式："{0}{1}"</param>
        /// <param name="values">参数值</param>
        /// <param name="escape">参数值的转义方法</param>
        /// <returns>返回填充后的sql语句</returns>
        internal static string FormatRow(this string sql, object[] values, Func<object[], object[]> escape)
        {
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] is DBNull)
                {
                    // Removing the quotes lets NULL appear bare: Name='{1}' becomes Name={1} and
                    // then Name=NULL. Inside TO_DATE('{1}', ...) the same match yields
                    // TO_DATE(NULL, ...). The caller's values array is changed in place.
                    sql = sql.Replace("'{" + i + "}'", "{" + i + "}");
                    values[i] = "NULL";
                }
            }
            return string.Format(sql, escape(values));
        }
    }
}
