/*
 * Fixes the exact SQL text that DbSqlBuilderStrategyFactory's builders give for Oracle, SqlServer
 * and DB2 from attributed entities, DataTables and DataTable XML, for insert, update and delete.
 * On the entity classes, Table, Keyword and Column set the table name, the key columns used in
 * WHERE, and the columns left out. Some expected strings are also run on the test database through
 * DbHelper, and the resulting rows are read back. The fixtures set the current culture to de-DE,
 * and the expected ISO-style dates and dot decimals must still hold under it.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Xunit;

namespace QualeLor.iService.Data.Common.Tests
{
    /// <summary>
    /// Keyed on Id. Column(Enabled = false) leaves Note out of every generated statement, which is
    /// why the expected column lists hold only Id and Name.
    /// </summary>
    [Table("builder_person")]
    public class BuilderPerson
    {
        [Keyword]
        public int Id { get; set; }
        public string Name { get; set; }
        [Column(Enabled = false)]
        public string Note { get; set; }
    }

    /// <summary>
    /// A DateTime key plus a bool and a second DateTime, used to see how each database writes dates
    /// in values and in WHERE clauses.
    /// </summary>
    [Table("builder_event")]
    public class BuilderEvent
    {
        [Keyword]
        public DateTime At { get; set; }
        public bool Done { get; set; }
        public DateTime Due { get; set; }
    }

    /// <summary>
    /// A Guid key, checked only for DB2.
    /// </summary>
    [Table("builder_tag")]
    public class BuilderTag
    {
        [Keyword]
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Has no Keyword property, so the builders are expected to give no statements for it at all.
    /// </summary>
    [Table("builder_nokey")]
    public class BuilderNoKey
    {
        public string Name { get; set; }
    }

    public class SqlBuilderTests
    {
        /// <summary>
        /// The three database kinds covered; loops over this array check rules expected for all of
        /// them.
        /// </summary>
        private static readonly DbTypes[] AllTypes = { DbTypes.Oracle, DbTypes.SqlServer, DbTypes.DB2 };

        /// <summary>
        /// Ids 1 and 2. Note is filled so the tests show it is still left out.
        /// </summary>
        private static BuilderPerson[] People(string first, string second)
        {
            return new[] { new BuilderPerson { Id = 1, Name = first, Note = "n" }, new BuilderPerson { Id = 2, Name = second, Note = "n" } };
        }

        /// <summary>
        /// Creates the entity builder for the database with a new DbContext and turns its
        /// statements into an array for Assert.Equal.
        /// </summary>
        private static string[] Entities(DbTypes db, BuilderPerson[] people, DbDirections direction)
        {
            return DbSqlBuilderStrategyFactory.CreateBuilder<BuilderPerson>(db, new DbContext()).BuildSql(people, direction).ToArray();
        }

        /// <summary>
        /// Sets de-DE first, so the expected yyyy-MM-dd HH:mm:ss strings show that dates do not
        /// follow the culture's dotted, day-first form. withKey decides whether Id is the primary
        /// key, which update and delete need to build a WHERE clause.
        /// </summary>
        private static DataTable Table(bool withKey)
        {
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            DataTable table = new DataTable("builder_table");
            table.Columns.Add("Id", typeof(int));
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Born", typeof(DateTime));
            if (withKey) table.PrimaryKey = new[] { table.Columns["Id"] };
            table.Rows.Add(1, "O'Brien", new DateTime(2026, 12, 10, 8, 30, 0));
            table.Rows.Add(2, "Ann", new DateTime(2000, 1, 2, 3, 4, 5));
            return table;
        }

        /// <summary>
        /// DataTable counterpart of Entities.
        /// </summary>
        private static string[] DataTableSql(DbTypes db, DataTable table, DbDirections direction)
        {
            return DbSqlBuilderStrategyFactory.CreateDataTableBuilder(db, new DbContext()).BuildSql(table, direction).ToArray();
        }

        [Fact]
        public void OracleEntitiesAreBatchedInOneBlock()
        {
            BuilderPerson[] people = People("O'Brien", "Ann");
            // Oracle wraps all statements in one BEGIN ... END; block, with each statement
            // followed by "; " and one more space before END. Insert values are quoted even for
            // the int Id, and an apostrophe in a name is doubled. The int key in WHERE is not
            // quoted.
            Assert.Equal(new[] { "BEGIN INSERT INTO builder_person(Id,Name) VALUES('1','O''Brien'); INSERT INTO builder_person(Id,Name) VALUES('2','Ann');  END;" },
                Entities(DbTypes.Oracle, people, DbDirections.Insert));
            Assert.Equal(new[] { "BEGIN UPDATE builder_person SET Name='O''Brien' WHERE Id=1; UPDATE builder_person SET Name='Ann' WHERE Id=2;  END;" },
                Entities(DbTypes.Oracle, people, DbDirections.Update));
            Assert.Equal(new[] { "BEGIN DELETE FROM builder_person WHERE Id=1; DELETE FROM builder_person WHERE Id=2;  END;" },
                Entities(DbTypes.Oracle, people, DbDirections.Delete));
        }

        [Fact]
        public void SqlServerEntitySqlRunsOnTheDatabase()
        {
            // The table also has a Note column, so the Note left out of the inserts reads back as
            // NULL.
            TestDb.Run("DROP TABLE IF EXISTS builder_person", "CREATE TABLE builder_person(Id INT PRIMARY KEY, Name VARCHAR(20), Note VARCHAR(20))");
            try
            {
                // SqlServer gives one statement per entity, with no surrounding block, so the
                // array can go straight to DbHelper as a batch.
                string[] inserts = Entities(DbTypes.SqlServer, People("O'Brien", "Ann"), DbDirections.Insert);
                Assert.Equal(new[] { "INSERT INTO builder_person(Id,Name) VALUES('1','O''Brien')", "INSERT INTO builder_person(Id,Name) VALUES('2','Ann')" }, inserts);
                Assert.True(DbHelper.ExecuteSqlQuery(TestDb.Name, inserts, new DbResult()));

                // New names are used so the read-back shows the updates took effect; the
                // apostrophe is again doubled.
                string[] updates = Entities(DbTypes.SqlServer, People("Ann's", "Bob"), DbDirections.Update);
                Assert.Equal(new[] { "UPDATE builder_person SET Name='Ann''s' WHERE Id=1", "UPDATE builder_person SET Name='Bob' WHERE Id=2" }, updates);
                Assert.True(DbHelper.ExecuteSqlQuery(TestDb.Name, updates, new DbResult()));

                // Only the first person is deleted, so one row is left: id 2 with its updated name
                // and a NULL Note.
                string[] deletes = Entities(DbTypes.SqlServer, People("Ann's", "Bob").Take(1).ToArray(), DbDirections.Delete);
                Assert.Equal(new[] { "DELETE FROM builder_person WHERE Id=1" }, deletes);
                Assert.True(DbHelper.ExecuteSqlQuery(TestDb.Name, deletes, new DbResult()));

                DataTable table = DbHelper.ExecuteDataTableQuery(TestDb.Name, "SELECT id, name, note FROM builder_person", new DbResult());
                Assert.Equal(new object[] { 2, "Bob", DBNull.Value }, table.Rows.Cast<DataRow>().Single().ItemArray);
            }
            finally
            {
                TestDb.Run("DROP TABLE builder_person");
            }
        }

        [Fact]
        public void DB2EntitiesGiveOneStatementEach()
        {
            BuilderPerson[] people = People("O'Brien", "Ann");
            // DB2 gives the same per-entity statements as SqlServer: quoted ints in VALUES, bare
            // int keys in WHERE.
            Assert.Equal(new[] { "INSERT INTO builder_person(Id,Name) VALUES('1','O''Brien')", "INSERT INTO builder_person(Id,Name) VALUES('2','Ann')" },
                Entities(DbTypes.DB2, people, DbDirections.Insert));
            Assert.Equal(new[] { "UPDATE builder_person SET Name='O''Brien' WHERE Id=1", "UPDATE builder_person SET Name='Ann' WHERE Id=2" },
                Entities(DbTypes.DB2, people, DbDirections.Update));
            Assert.Equal(new[] { "DELETE FROM builder_person WHERE Id=1", "DELETE FROM builder_person WHERE Id=2" },
                Entities(DbTypes.DB2, people, DbDirections.Delete));
        }

        [Fact]
        public void EntityWithoutKeywordGivesNoSql()
        {
            foreach (DbTypes db in AllTypes)
            {
                // Even insert, which needs no WHERE, yields an empty sequence for a type without a
                // Keyword property.
                Assert.Empty(DbSqlBuilderStrategyFactory.CreateBuilder<BuilderNoKey>(db, new DbContext()).BuildSql(new[] { new BuilderNoKey { Name = "a" } }, DbDirections.Insert));
            }
        }

        [Fact]
        public void DataTableSqlForEachDatabase()
        {
            DataTable table = Table(true);
            // For DataTable input Oracle writes a DateTime as TO_DATE with an explicit yyyy-mm-dd
            // hh24:mi:ss mask, whatever the culture. The key Id is kept out of the SET list and
            // appears unquoted in WHERE.
            const string insert1 = "INSERT INTO builder_table(Id,Name,Born) VALUES('1','O''Brien',TO_DATE('2026-12-10 08:30:00', 'yyyy-mm-dd hh24:mi:ss'))";
            const string insert2 = "INSERT INTO builder_table(Id,Name,Born) VALUES('2','Ann',TO_DATE('2000-01-02 03:04:05', 'yyyy-mm-dd hh24:mi:ss'))";
            const string update1 = "UPDATE builder_table SET Name='O''Brien',Born=TO_DATE('2026-12-10 08:30:00', 'yyyy-mm-dd hh24:mi:ss') WHERE Id=1";
            const string update2 = "UPDATE builder_table SET Name='Ann',Born=TO_DATE('2000-01-02 03:04:05', 'yyyy-mm-dd hh24:mi:ss') WHERE Id=2";
            // The delete block is kept in a variable because SqlServer is expected to give the
            // same block below.
            string[] updates = { "BEGIN " + update1 + "; " + update2 + ";  END;" };
            string[] deletes = { "BEGIN DELETE FROM builder_table WHERE Id=1; DELETE FROM builder_table WHERE Id=2;  END;" };
            Assert.Equal(new[] { "BEGIN " + insert1 + "; " + insert2 + ";  END;" }, DataTableSql(DbTypes.Oracle, table, DbDirections.Insert));
            Assert.Equal(updates, DataTableSql(DbTypes.Oracle, table, DbDirections.Update));
            Assert.Equal(deletes, DataTableSql(DbTypes.Oracle, table, DbDirections.Delete));

            // SqlServer DataTable inserts are separate statements with dates as CONVERT(DATETIME,
            // ..., 120), but its updates and deletes come as one BEGIN ... END; block like
            // Oracle's.
            Assert.Equal(new[] { "INSERT INTO builder_table(Id,Name,Born) VALUES('1','O''Brien',CONVERT(DATETIME, '2026-12-10 08:30:00', 120))", "INSERT INTO builder_table(Id,Name,Born) VALUES('2','Ann',CONVERT(DATETIME, '2000-01-02 03:04:05', 120))" },
                DataTableSql(DbTypes.SqlServer, table, DbDirections.Insert));
            Assert.Equal(new[] { "BEGIN UPDATE builder_table SET Name='O''Brien',Born=CONVERT(DATETIME, '2026-12-10 08:30:00', 120) WHERE Id=1; UPDATE builder_table SET Name='Ann',Born=CONVERT(DATETIME, '2000-01-02 03:04:05', 120) WHERE Id=2;  END;" },
                DataTableSql(DbTypes.SqlServer, table, DbDirections.Update));
            Assert.Equal(deletes, DataTableSql(DbTypes.SqlServer, table, DbDirections.Delete));

            // DB2 DataTable output leaves the int column unquoted even in VALUES, writes dates as
            // plain quoted text, and gives one statement per row.
            Assert.Equal(new[] { "INSERT INTO builder_table(Id,Name,Born) VALUES(1,'O''Brien','2026-12-10 08:30:00')", "INSERT INTO builder_table(Id,Name,Born) VALUES(2,'Ann','2000-01-02 03:04:05')" },
                DataTableSql(DbTypes.DB2, table, DbDirections.Insert));
            Assert.Equal(new[] { "UPDATE builder_table SET Name='O''Brien',Born='2026-12-10 08:30:00' WHERE Id=1", "UPDATE builder_table SET Name='Ann',Born='2000-01-02 03:04:05' WHERE Id=2" },
                DataTableSql(DbTypes.DB2, table, DbDirections.Update));
            Assert.Equal(new[] { "DELETE FROM builder_table WHERE Id=1", "DELETE FROM builder_table WHERE Id=2" }, DataTableSql(DbTypes.DB2, table, DbDirections.Delete));
        }

        [Fact]
        public void DataTableWithoutPrimaryKeyGivesNoUpdateOrDelete()
        {
            // Without a primary key no row can be addressed, so update and delete give nothing for
            // every database; insert is not checked here.
            DataTable table = Table(false);
            foreach (DbTypes db in AllTypes)
            {
                Assert.Empty(DataTableSql(db, table, DbDirections.Update));
                Assert.Empty(DataTableSql(db, table, DbDirections.Delete));
            }
        }

        [Fact]
        public void EntityDatesKeysAndOtherTypesForEachDatabase()
        {
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            BuilderEvent[] events = { new BuilderEvent { At = new DateTime(2026, 12, 10, 8, 30, 0), Done = true, Due = new DateTime(2000, 1, 2, 3, 4, 5) } };
            const string at = "TO_DATE('2026-12-10 08:30:00', 'yyyy-mm-dd hh24:mi:ss')", due = "TO_DATE('2000-01-02 03:04:05', 'yyyy-mm-dd hh24:mi:ss')";
            const string sqlServerAt = "CONVERT(DATETIME, '2026-12-10 08:30:00', 120)", sqlServerDue = "CONVERT(DATETIME, '2000-01-02 03:04:05', 120)";
            // Expected text for one event per database. Oracle and DB2 both use TO_DATE for entity
            // dates, SqlServer uses CONVERT style 120, the bool is written as 'True', and only
            // Oracle wraps the statement in BEGIN ... END;.
            var expected = new[]
            {
                new { Db = DbTypes.Oracle, Insert = "BEGIN INSERT INTO builder_event(At,Done,Due) VALUES(" + at + ",'True'," + due + ");  END;",
                    Update = "BEGIN UPDATE builder_event SET Done='True',Due=" + due + " WHERE At=" + at + ";  END;", Delete = "BEGIN DELETE FROM builder_event WHERE At=" + at + ";  END;" },
                new { Db = DbTypes.SqlServer, Insert = "INSERT INTO builder_event(At,Done,Due) VALUES(" + sqlServerAt + ",'True'," + sqlServerDue + ")",
                    Update = "UPDATE builder_event SET Done='True',Due=" + sqlServerDue + " WHERE At=" + sqlServerAt, Delete = "DELETE FROM builder_event WHERE At=" + sqlServerAt },
                new { Db = DbTypes.DB2, Insert = "INSERT INTO builder_event(At,Done,Due) VALUES(" + at + ",'True'," + due + ")",
                    Update = "UPDATE builder_event SET Done='True',Due=" + due + " WHERE At=" + at, Delete = "DELETE FROM builder_event WHERE At=" + at },
            };
            foreach (var e in expected)
            {
                // One builder instance serves all three directions.
                ISqlBuilderStrategy<BuilderEvent[]> builder = DbSqlBuilderStrategyFactory.CreateBuilder<BuilderEvent>(e.Db, new DbContext());
                Assert.Equal(new[] { e.Insert }, builder.BuildSql(events, DbDirections.Insert));
                Assert.Equal(new[] { e.Update }, builder.BuildSql(events, DbDirections.Update));
                Assert.Equal(new[] { e.Delete }, builder.BuildSql(events, DbDirections.Delete));
            }

            // For DB2, the Guid key appears in WHERE as its quoted, hyphenated lower-case text.
            BuilderTag[] tags = { new BuilderTag { Id = new Guid("0f8fad5b-d9cb-469f-a165-70867728950e"), Name = "a" } };
            ISqlBuilderStrategy<BuilderTag[]> db2 = DbSqlBuilderStrategyFactory.CreateBuilder<BuilderTag>(DbTypes.DB2, new DbContext());
            Assert.Equal(new[] { "UPDATE builder_tag SET Name='a' WHERE Id='0f8fad5b-d9cb-469f-a165-70867728950e'" }, db2.BuildSql(tags, DbDirections.Update));
            Assert.Equal(new[] { "DELETE FROM builder_tag WHERE Id='0f8fad5b-d9cb-469f-a165-70867728950e'" }, db2.BuildSql(tags, DbDirections.Delete));
        }

        /// <summary>
        /// A composite key of a short and a DateTime, plus bool, decimal and string columns. The
        /// second row leaves Score and Name null, which shows how each database writes nulls.
        /// </summary>
        private static DataTable KindsTable()
        {
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            DataTable table = new DataTable("builder_kinds");
            table.Columns.Add("Code", typeof(short));
            table.Columns.Add("At", typeof(DateTime));
            table.Columns.Add("Done", typeof(bool));
            table.Columns.Add("Score", typeof(decimal));
            table.Columns.Add("Name", typeof(string));
            table.PrimaryKey = new[] { table.Columns["Code"], table.Columns["At"] };
            table.Rows.Add(7, new DateTime(2026, 12, 10, 8, 30, 0), true, 1.5m, "O'Brien");
            table.Rows.Add(8, new DateTime(2000, 1, 2, 3, 4, 5), false, null, null);
            return table;
        }

        [Fact]
        public void DataTableKeysOfAnyTypeAndNullsForOracleAndSqlServer()
        {
            DataTable table = KindsTable();
            const string at7 = "TO_DATE('2026-12-10 08:30:00', 'yyyy-mm-dd hh24:mi:ss')", at8 = "TO_DATE('2000-01-02 03:04:05', 'yyyy-mm-dd hh24:mi:ss')";
            // Oracle joins the key columns with a lower-case "and" and quotes the short key. The
            // decimal is written with a dot even under de-DE, and null Score and Name become empty
            // quoted strings, not NULL.
            Assert.Equal(new[] { "BEGIN UPDATE builder_kinds SET Done='True',Score='1.5',Name='O''Brien' WHERE Code='7' and At=" + at7
                + "; UPDATE builder_kinds SET Done='False',Score='',Name='' WHERE Code='8' and At=" + at8 + ";  END;" }, DataTableSql(DbTypes.Oracle, table, DbDirections.Update));
            Assert.Equal(new[] { "BEGIN DELETE FROM builder_kinds WHERE Code='7' and At=" + at7 + "; DELETE FROM builder_kinds WHERE Code='8' and At=" + at8 + ";  END;" },
                DataTableSql(DbTypes.Oracle, table, DbDirections.Delete));

            // SqlServer writes nulls as NULL, both in insert and in update, unlike the Oracle
            // update above.
            Assert.Equal(new[] { "INSERT INTO builder_kinds(Code,At,Done,Score,Name) VALUES('7',CONVERT(DATETIME, '2026-12-10 08:30:00', 120),'True','1.5','O''Brien')",
                "INSERT INTO builder_kinds(Code,At,Done,Score,Name) VALUES('8',CONVERT(DATETIME, '2000-01-02 03:04:05', 120),'False',NULL,NULL)" }, DataTableSql(DbTypes.SqlServer, table, DbDirections.Insert));
            Assert.Equal(new[] { "BEGIN UPDATE builder_kinds SET Done='True',Score='1.5',Name='O''Brien' WHERE Code='7' and At=CONVERT(DATETIME, '2026-12-10 08:30:00', 120)"
                + "; UPDATE builder_kinds SET Done='False',Score=NULL,Name=NULL WHERE Code='8' and At=CONVERT(DATETIME, '2000-01-02 03:04:05', 120);  END;" }, DataTableSql(DbTypes.SqlServer, table, DbDirections.Update));
            Assert.Equal(new[] { "BEGIN DELETE FROM builder_kinds WHERE Code='7' and At=CONVERT(DATETIME, '2026-12-10 08:30:00', 120); DELETE FROM builder_kinds WHERE Code='8' and At=CONVERT(DATETIME, '2000-01-02 03:04:05', 120);  END;" },
                DataTableSql(DbTypes.SqlServer, table, DbDirections.Delete));
        }

        [Fact]
        public void DB2DataTableSqlWithKeysOfAnyTypeAndNullsRunsOnTheDatabase()
        {
            // The column types match KindsTable, so the DB2 text can be run and read back.
            TestDb.Run("DROP TABLE IF EXISTS builder_kinds", "CREATE TABLE builder_kinds(Code SMALLINT, At TIMESTAMP, Done BOOLEAN, Score NUMERIC(5,2), Name VARCHAR(20), PRIMARY KEY(Code, At))");
            try
            {
                DataTable table = KindsTable();
                string[] inserts = DataTableSql(DbTypes.DB2, table, DbDirections.Insert);
                // Unlike the int Id earlier, the short Code is quoted here, as is the bool. The
                // decimal is not quoted, dates are quoted text, and nulls are NULL.
                Assert.Equal(new[] { "INSERT INTO builder_kinds(Code,At,Done,Score,Name) VALUES('7','2026-12-10 08:30:00','True',1.5,'O''Brien')",
                    "INSERT INTO builder_kinds(Code,At,Done,Score,Name) VALUES('8','2000-01-02 03:04:05','False',NULL,NULL)" }, inserts);
                Assert.True(DbHelper.ExecuteSqlQuery(TestDb.Name, inserts, new DbResult()));

                // Moving the null to the other row tests an update both to NULL and away from it.
                table.Rows[0]["Score"] = DBNull.Value;
                table.Rows[1]["Score"] = 2.25m;
                string[] updates = DataTableSql(DbTypes.DB2, table, DbDirections.Update);
                Assert.Equal("UPDATE builder_kinds SET Done='True',Score=NULL,Name='O''Brien' WHERE Code='7' and At='2026-12-10 08:30:00'", updates[0]);
                Assert.True(DbHelper.ExecuteSqlQuery(TestDb.Name, updates, new DbResult()));

                string[] deletes = DataTableSql(DbTypes.DB2, table, DbDirections.Delete);
                Assert.Equal("DELETE FROM builder_kinds WHERE Code='7' and At='2026-12-10 08:30:00'", deletes[0]);
                // Only the first delete runs, so the row with Code 8 is left with Score 2.25 and a
                // null Name.
                Assert.True(DbHelper.ExecuteSqlQuery(TestDb.Name, deletes.Take(1), new DbResult()));

                DataTable rows = DbHelper.ExecuteDataTableQuery(TestDb.Name, "SELECT code, score, name FROM builder_kinds", new DbResult());
                // SMALLINT reads back as short and NUMERIC as decimal, hence the typed
                // expectations.
                Assert.Equal(new object[] { (short)8, 2.25m, DBNull.Value }, rows.Rows.Cast<DataRow>().Single().ItemArray);
            }
            finally
            {
                TestDb.Run("DROP TABLE builder_kinds");
            }
        }

        [Fact]
        public void XmlGivesTheSqlOfItsDataTable()
        {
            // The table is written as XML with its schema, so column types and the primary key
            // travel with the data. For each direction, the XML builder's output must equal the
            // DataTable builder's.
            DataTable table = Table(true);
            XDocument document = new XDocument();
            using (XmlWriter writer = document.CreateWriter())
            {
                table.WriteXml(writer, XmlWriteMode.WriteSchema);
            }
            foreach (DbDirections direction in new[] { DbDirections.Insert, DbDirections.Update, DbDirections.Delete })
            {
                Assert.Equal(DataTableSql(DbTypes.Oracle, table, direction),
                    DbSqlBuilderStrategyFactory.CreateXmlBuilder(DbTypes.Oracle, new DbContext()).BuildSql(document, direction));
            }
        }
    }
}
