/*
 * Loads every entry of the configuration's connectionStrings section once, in the static
 * constructor, into an in-memory list that Get searches by name. When the app setting
 * CryptConnectionString is "true", each entry's password is decrypted on load through the
 * provider's connection string builder, so consumers receive usable strings. The list is filled
 * only here, so later configuration changes are not picked up.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Data.OracleClient;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;
using QualeLor.iService.Utils;

namespace QualeLor.iService.Data.Common
{
    public class ConnectionStrings
    {
        private static bool forceCrypt = false;
        private static List<ConnectionSetting> InnerList = new List<ConnectionSetting>();

        static ConnectionStrings()
        {
            // A missing or empty setting means no decryption. Any value bool.Parse rejects, such
            // as "yes", throws inside the type initializer, and later uses of the class then fail.
            forceCrypt = (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["CryptConnectionString"])) &&
                          bool.Parse(ConfigurationManager.AppSettings["CryptConnectionString"]);
            foreach (ConnectionStringSettings setting in ConfigurationManager.ConnectionStrings)
            {
                InnerList.Add(new ConnectionSetting
                {
                    Name = setting.Name,
                    ProviderName = setting.ProviderName,
                    ConnectionString = (!forceCrypt) ? setting.ConnectionString : DESDecrypt(setting)
                });
            }
        }

        public static bool ForeceCrypt
        {
            get { return forceCrypt; }
        }

        public static ConnectionSetting Get(string name)
        {
            // Returns the first entry whose name matches exactly, case-sensitive, or null if none
            // matches.
            return InnerList.FirstOrDefault(c => c.Name == name);
        }

        /// <summary>
        /// Only the password field is replaced, and the string is rebuilt through the provider's
        /// builder. Providers not listed in the switch keep the stored string unchanged.
        /// </summary>
        private static string DESDecrypt(ConnectionStringSettings setting)
        {
            string result = setting.ConnectionString;
            switch (setting.ProviderName)
            {
                case "System.Data.OracleClient":
                    var oracle = new OracleConnectionStringBuilder();
                    oracle.ConnectionString = setting.ConnectionString;
                    oracle.Password = CryptographyProvider.DESDecrypt(oracle.Password, CryptographyProvider.Key);
                    result = oracle.ConnectionString;
                    break;
                case "System.Data.SqlClient":
                    var sqlserver = new SqlConnectionStringBuilder();
                    sqlserver.ConnectionString = setting.ConnectionString;
                    sqlserver.Password = CryptographyProvider.DESDecrypt(sqlserver.Password, CryptographyProvider.Key);
                    result = sqlserver.ConnectionString;
                    break;
                // Both spellings of the ODBC invariant name are matched; the password is read and
                // written under the Pwd key.
                case "System.Data.ODBC":
                case "System.Data.Odbc":
                    var odbc = new OdbcConnectionStringBuilder();
                    odbc.ConnectionString = setting.ConnectionString;
                    odbc["Pwd"] = CryptographyProvider.DESDecrypt(odbc["Pwd"].ToString(), CryptographyProvider.Key);
                    result = odbc.ConnectionString;
                    break;
                case "System.Data.OleDb":
                    var oledb = new OleDbConnectionStringBuilder();
                    oledb.ConnectionString = setting.ConnectionString;
                    // For OLE DB the encrypted value is read from, and written back to, the Jet
                    // OLEDB:Database Password key.
                    oledb["Jet OLEDB:Database Password"] = CryptographyProvider.DESDecrypt(oledb["Jet OLEDB:Database Password"].ToString(), CryptographyProvider.Key);
                    result = oledb.ConnectionString;
                    break;
            }
            return result;
        }
    }
}
