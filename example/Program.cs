/*
 * Creates an example_person table, inserts two Person rows with SQL generated for the Person type,
 * reads them back and prints them as XML through a named mapping. One DbResult instance is passed
 * to every database call.
 */
using System;
using QualeLor.iService.Data.Common;

[Table("example_person")]
public class Person
{
    [Keyword]
    public int Id { get; set; }
    public string Name { get; set; }
}

public static class Program
{
    public static void Main()
    {
        DbResult result = new DbResult();
        // The table is dropped before it is created, so the example can run again against a
        // database that already has the table.
        DbHelper.ExecuteSqlQuery("QualeLor", new[] { "DROP TABLE IF EXISTS example_person", "CREATE TABLE example_person(Id INT PRIMARY KEY, Name VARCHAR(50))" }, result);

        Person[] people = { new Person { Id = 1, Name = "Ann" }, new Person { Id = 2, Name = "O'Brien" } };
        var inserts = DbSqlBuilderStrategyFactory.CreateBuilder<Person>(DbTypes.SqlServer, new DbContext()).BuildSql(people, DbDirections.Insert);
        DbHelper.ExecuteSqlQuery("QualeLor", inserts, result);

        // The selected column names id and name are the values that the Mapper attributes in the
        // mapping below refer to.
        var table = DbHelper.ExecuteDataTableQuery("QualeLor", "SELECT id, name FROM example_person ORDER BY id", result);
        var mapping = XmlMappingSource.Parse(@"<XmlMappingSource xmlns='http://www.QualeLor.com/XmlMappingSource.xsd'>
  <XmlMapping Name='People' Root='People'>
    <XmlCollection Name='Persons'>
      <XmlRow Name='Person'><XmlElement Name='Id' Mapper='id'/><XmlElement Name='Name' Mapper='name'/></XmlRow>
    </XmlCollection>
  </XmlMapping>
</XmlMappingSource>").Get("People");
        Console.WriteLine(XmlMappingTranslator.Translate(table, mapping));
    }
}
