/*
 * Reads a DataRow value by column name without throwing when the row's table lacks that column.
 */
using System.Data;

namespace QualeLor.iService.Utils
{
    /// <summary>
    /// DataRow扩展方法
    /// </summary>
    public static class DataRowExtensions
    {
        /// <summary>
        /// 按列名取值，所在表没有此列时返回false
        /// </summary>
        public static bool GetValue(this DataRow row, string name, out object value)
        {
            value = null;
            // For a missing column, value stays null.
            if (!row.Table.Columns.Contains(name)) return false;
            value = row[name];
            return true;
        }
    }
}
