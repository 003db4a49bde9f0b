/*
 * Turns the rows of a DataTable into an XDocument shaped by an XmlMapping. Translate creates the
 * root and fills its top-level elements from the first row, then walks each collection. A
 * collection with Groupby emits one element per distinct key; otherwise it emits one element
 * covering all its filtered rows. Either kind can add a row count, one element per row and a
 * nested collection. Element values come from a row lookup named by Mapper and fall back to
 * DefaultValue.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Collections;
using QualeLor.iService.Utils;

namespace QualeLor.iService.Data.Common
{
    /// <summary>
    /// Xml文档映射解析翻译器
    /// </summary>
    public class XmlMappingTranslator
    {
        public static XDocument Translate(DataTable data, XmlMapping mapping)
        {
            // Null input, an empty table or a null mapping produce null, so callers must handle a
            // missing document.
            if (data == null || data.Rows.Count == 0 || mapping == null) return null;

            XDocument document = new XDocument(new XElement(mapping.Root));
            XElement root = document.Element(mapping.Root);

            //开始解析此DataTable的每条DataRow及其相关节点
            if (mapping.Items != null)
            {
                // Top-level elements read only the first row; later rows are reached only through
                // collections.
                DoTranslate(root, data.Rows[0], mapping.Items);
            }

            if (mapping.Collections != null)
            {
                DoTranslate(root, data, mapping.Collections);
            }

            return document;
        }

        //翻译单个定义的元素
        private static void DoTranslate(XElement parent, DataRow row, XmlElement[] items)
        {
            if (items == null || items.Length == 0) return;

            // When Mapper is empty or the row's GetValue returns false, the element takes
            // DefaultValue, and a null DefaultValue gives an empty element.
            foreach (XmlElement item in items)
            {
                object val = null;
                //此元素的值来自DataRow的映射所得
                if (!string.IsNullOrEmpty(item.Mapper) && row.GetValue(item.Mapper, out val))
                {
                    parent.Add(new XElement(item.Name, val));
                }
                //此元素的值来自XSD文档中的定义值
                else
                {
                    parent.Add(new XElement(item.Name, item.DefaultValue));
                }
            }
        }

        private static void DoTranslate(XElement parent, DataTable data, XmlCollection[] collections)
        {
            foreach (XmlCollection collection in collections)
            {
                //根据映射定义进行分组集合的解析
                if (!string.IsNullOrEmpty(collection.Groupby))
                {
                    DoTranslateGroup(parent, data, collection);
                }
                //简单的集合解析
                else
                {
                    DoTranslateCollection(parent, data, collection);
                }
            }
        }

        private static void DoTranslateCollection(XElement parent, DataTable data, XmlCollection collection)
        {
            // Where is a DataTable.Select filter expression, and an empty Where takes every row.
            IEnumerable<DataRow> rows = string.IsNullOrEmpty(collection.Where) ? data.Rows.OfType<DataRow>() : data.Select(collection.Where);

            // With no matching rows nothing is emitted, not even the collection element.
            if (rows == null || rows.Count() == 0) return;

            XElement node = parent;

            // When Visible is false, the content is written straight into the parent instead of
            // into a wrapper element named by Name.
            if (collection.Visible)
            {
                XElement child = new XElement(collection.Name);
                parent.Add(child);
                node = child;
            }

            if (collection.Items != null)
            {
                // Collection-level elements take their values from the first matching row.
                DoTranslate(node, rows.First(), collection.Items);
            }

            if (!string.IsNullOrEmpty(collection.CountAs))
            {
                // Adds the row count; for example, a Where matching 3 rows with CountAs "Total"
                // adds a Total element holding 3.
                node.Add(new XElement(collection.CountAs, rows.Count()));
            }

            if (collection.Row != null)
            {
                DoTranslateRow(node, rows, collection.Row);
            }

            if (collection.Collection != null)
            {
                // The nested collection is evaluated against the whole table with its own Where,
                // not only against the rows matched here.
                DoTranslate(node, data, new XmlCollection[] { collection.Collection });
            }
        }

        /// <summary>
        /// Overload used for a group's nested collection. It runs the same steps on the group's
        /// rows, without a Where filter, an empty check or further nesting; groups always hold at
        /// least one row, so First finds one.
        /// </summary>
        private static void DoTranslateCollection(XElement parent, IEnumerable<DataRow> rows, XmlCollection collection)
        {
            XElement node = parent;

            if (collection.Visible)
            {
                XElement child = new XElement(collection.Name);
                parent.Add(child);
                node = child;
            }

            if (collection.Items != null)
            {
                DoTranslate(node, rows.First(), collection.Items);
            }

            if (!string.IsNullOrEmpty(collection.CountAs))
            {
                node.Add(new XElement(collection.CountAs, rows.Count()));
            }

            if (collection.Row != null)
            {
                DoTranslateRow(node, rows, collection.Row);
            }
        }


        private static void DoTranslateGroup(XElement parent, DataTable data, XmlCollection collection)
        {
            IEnumerable<DataRow> rows = string.IsNullOrEmpty(collection.Where) ? data.Rows.OfType<DataRow>() : data.Select(collection.Where);

            if (rows == null || rows.Count() == 0) return;

            // Groupby is a comma-separated list of column names, split without trimming; for
            // example, "Dept,Year" groups on both columns.
            string[] keys = collection.Groupby.Split(',');
            var grouping = from r in rows
                           group r by GetDataRowCondition(r, keys);

            // Groups come in order of first appearance, and each one emits an element named Name
            // even when Visible is false.
            foreach (IGrouping<object, DataRow> rowgroup in grouping)
            {
                XElement item = new XElement(collection.Name);

                parent.Add(item);

                if (!string.IsNullOrEmpty(collection.CountAs))
                {
                    item.Add(new XElement(collection.CountAs, rowgroup.Count()));
                }

                // Items may be null here; DoTranslate then returns at once.
                DoTranslate(item, rowgroup.First(), collection.Items);

                // A nested collection takes precedence, so Row is used only when no nested
                // collection is defined.
                if (collection.Collection != null)
                {
                    DoTranslateCollection(item, rowgroup, collection.Collection);
                }
                else if (collection.Row != null)
                {
                    DoTranslateRow(item, rowgroup, collection.Row);
                }
            }

        }

        /// <summary>
        /// Emits one element named by the row template for each row, in row order, filled from that
        /// row.
        /// </summary>
        private static void DoTranslateRow(XElement parent, IEnumerable<DataRow> rows, XmlRow row)
        {
            foreach (DataRow r in rows)
            {
                XElement child = new XElement(row.Name);
                parent.Add(child);
                DoTranslate(child, r, row.Items);
            }
        }

        /// <summary>
        /// Builds an anonymous-type key whose Equals and GetHashCode compare member values, so rows
        /// with equal column values fall into one group. Up to five keys map to value1 through
        /// value5, and more are split recursively; for example, seven keys become first (five
        /// values) and rest (two values).
        /// </summary>
        private static object GetDataRowCondition(DataRow row, string[] keys)
        {
            if (keys.Length == 1)
                return new { value1 = row[keys[0]] };
            else if (keys.Length == 2)
                return new { value1 = row[keys[0]], value2 = row[keys[1]] };
            else if (keys.Length == 3)
                return new { value1 = row[keys[0]], value2 = row[keys[1]], value3 = row[keys[2]] };
            else if (keys.Length == 4)
                return new { value1 = row[keys[0]], value2 = row[keys[1]], value3 = row[keys[2]], value4 = row[keys[3]] };
            else if (keys.Length == 5)
                return new { value1 = row[keys[0]], value2 = row[keys[1]], value3 = row[keys[2]], value4 = row[keys[3]], value5 = row[keys[4]] };
            else
                return new { first = GetDataRowCondition(row, keys.Take(5).ToArray()), rest = GetDataRowCondition(row, keys.Skip(5).ToArray()) };
        }
    }

}
