/*
 * Checks that, with ConnectionStrings.ForeceCrypt set, stored passwords come back decrypted for
 * the ODBC entry used by TestDb and for the SqlServer entry. It also checks that the decrypted
 * ODBC entry connects and that the SqlServer provider name yields a SqlConnection.
 */
using System.Data.Odbc;
using System.Data.SqlClient;
using Xunit;

namespace QualeLor.iService.Data.Common.Tests
{
    public class ConnectionStringsTests
    {
        [Fact]
        public void EncryptedPasswordsAreDecryptedForEachProvider()
        {
            Assert.True(ConnectionStrings.ForeceCrypt);

            var odbc = new OdbcConnectionStringBuilder(ConnectionFactory.CreateConnection(TestDb.Name).ConnectionString);
            Assert.Equal("qualelor", odbc["Pwd"]);
            Assert.True(DbHelper.Connect("Odbc", new DbResult()));

            ConnectionSetting sqlServer = ConnectionStrings.Get("SqlServer");
            Assert.Equal("System.Data.SqlClient", sqlServer.ProviderName);
            Assert.Equal("qualelor", new SqlConnectionStringBuilder(sqlServer.ConnectionString).Password);
            Assert.IsType<SqlConnection>(ConnectionFactory.CreateConnection("SqlServer"));
        }
    }
}
