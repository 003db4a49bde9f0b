/*
 * Checks that an XmlMapping, read from a file or a string, turns a DataTable into an XDocument
 * through XmlMappingTranslator. The shared Mappings text covers plain elements, a default value
 * for a column the table lacks, grouping with a count, a Where filter, and a collection whose own
 * element is hidden while its rows still appear. The last test covers a bad element name, a
 * missing file, an unknown mapping name and a table without rows.
 */
using System;
using System.Data;
using System.IO;
using System.Xml.Linq;
using Xunit;

namespace QualeLor.iService.Data.Common.Tests
{
    public class XmlMappingTests
    {
        /// <summary>
        /// Holds two mappings, so Get has to pick one by Name.
        /// </summary>
        private const string Mappings = @"<XmlMappingSource xmlns='http://www.QualeLor.com/XmlMappingSource.xsd'>
  <XmlMapping Name='Other' Root='Other' />
  <XmlMapping Name='Orders' Root='Orders'>
    <XmlElement Name='Customer' Mapper='customer' />
    <XmlElement Name='Source' Mapper='nocolumn' DefaultValue='web' />
    <XmlCollection Name='Group' Groupby='kind' CountAs='Count'>
      <XmlElement Name='Kind' Mapper='kind' />
      <XmlRow Name='Item'><XmlElement Name='Id' Mapper='id' /></XmlRow>
    </XmlCollection>
    <XmlCollection Name='Big' Where='qty > 5'>
      <XmlRow Name='Item'><XmlElement Name='Id' Mapper='id' /></XmlRow>
    </XmlCollection>
    <XmlCollection Name='Hidden' Visible='false'>
      <XmlRow Name='Line'><XmlElement Name='Qty' Mapper='qty' /></XmlRow>
    </XmlCollection>
  </XmlMapping>
</XmlMappingSource>";

        /// <summary>
        /// Three rows for one customer with kinds a, b, a and quantities 3, 7, 9. Grouping by kind
        /// gives two groups, and qty &gt; 5 keeps ids 2 and 3.
        /// </summary>
        private static DataTable Orders()
        {
            DataTable table = new DataTable();
            table.Columns.Add("id", typeof(int));
            table.Columns.Add("customer", typeof(string));
            table.Columns.Add("kind", typeof(string));
            table.Columns.Add("qty", typeof(int));
            table.Rows.Add(1, "Ann", "a", 3);
            table.Rows.Add(2, "Ann", "b", 7);
            table.Rows.Add(3, "Ann", "a", 9);
            return table;
        }

        [Fact]
        public void LoadedMappingTranslatesATable()
        {
            // The file is deleted right after Load and before the translation, so the mapping must
            // already be fully read.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, Mappings);
            XmlMapping mapping = XmlMappingSource.Load(file).Get("Orders");
            File.Delete(file);

            // Customer comes from the rows, and Source comes from its default because nocolumn is
            // not a column. Group a (Count 2, ids 1 and 3) comes before group b (Count 1, id 2),
            // Big holds ids 2 and 3, and the Hidden collection adds only its Line rows, directly
            // under the root.
            XDocument document = XmlMappingTranslator.Translate(Orders(), mapping);
            Assert.Equal("<Orders><Customer>Ann</Customer><Source>web</Source>"
                + "<Group><Count>2</Count><Kind>a</Kind><Item><Id>1</Id></Item><Item><Id>3</Id></Item></Group>"
                + "<Group><Count>1</Count><Kind>b</Kind><Item><Id>2</Id></Item></Group>"
                + "<Big><Item><Id>2</Id></Item><Item><Id>3</Id></Item></Big>"
                + "<Line><Qty>3</Qty></Line><Line><Qty>7</Qty></Line><Line><Qty>9</Qty></Line></Orders>",
                document.ToString(SaveOptions.DisableFormatting));
        }

        [Fact]
        public void GroupsBySixColumnsAndCountsANestedCollectionWithoutRows()
        {
            XmlMapping mapping = XmlMappingSource.Parse(@"<XmlMappingSource xmlns='http://www.QualeLor.com/XmlMappingSource.xsd'>
  <XmlMapping Name='Stamps' Root='Stamps'>
    <XmlCollection Name='Stamp' Groupby='year,month,day,hour,minute,second'>
      <XmlElement Name='Second' Mapper='second' />
      <XmlCollection Name='Lines' CountAs='Count' />
    </XmlCollection>
  </XmlMapping>
</XmlMappingSource>").Get("Stamps");
            // Rows one and three match on all six columns and form one group. The nested Lines
            // collection has no rows of its own but still counts that group's two members.
            DataTable table = new DataTable();
            foreach (string column in new[] { "year", "month", "day", "hour", "minute", "second" }) table.Columns.Add(column, typeof(int));
            table.Rows.Add(2026, 12, 10, 8, 30, 0);
            table.Rows.Add(2026, 12, 10, 8, 30, 1);
            table.Rows.Add(2026, 12, 10, 8, 30, 0);

            Assert.Equal("<Stamps><Stamp><Second>0</Second><Lines><Count>2</Count></Lines></Stamp><Stamp><Second>1</Second><Lines><Count>1</Count></Lines></Stamp></Stamps>",
                XmlMappingTranslator.Translate(table, mapping).ToString(SaveOptions.DisableFormatting));
        }

        [Fact]
        public void InvalidMissingOrEmptyInputs()
        {
            // An unknown child element is rejected with an InvalidCastException that names it.
            InvalidCastException invalid = Assert.Throws<InvalidCastException>(() => XmlMappingSource.Parse(
                "<XmlMappingSource xmlns='http://www.QualeLor.com/XmlMappingSource.xsd'><XmlMapping><Bad /></XmlMapping></XmlMappingSource>"));
            Assert.Contains("Bad", invalid.Message);
            // A missing file surfaces as a NullReferenceException.
            Assert.Throws<NullReferenceException>(() => XmlMappingSource.Load(Path.Combine(Path.GetTempPath(), "no-such-mapping.xml")));

            XmlMappingSource source = XmlMappingSource.Parse(Mappings);
            Assert.Null(source.Get("Unknown"));
            // Clone copies only the columns, so a table without rows translates to null.
            Assert.Null(XmlMappingTranslator.Translate(Orders().Clone(), source.Get("Orders")));
        }
    }
}
