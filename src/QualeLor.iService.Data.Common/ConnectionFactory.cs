/*
 * Builds an unopened DbConnection for a named configured connection string, using the provider
 * factory registered under that entry's provider name; the caller opens and disposes it.
 */
using System.Data.Common;

namespace QualeLor.iService.Data.Common
{
    public class ConnectionFactory
    {
        public static DbConnection CreateConnection(string name)
        {
            //帮助类通过连接字符串名称得到连接字符串包括行
            ConnectionSetting setting = ConnectionStrings.Get(name);
            //一个帮助类通过连接字符串名称得到连接字符串对象提供程序
            DbProviderFactory factory = DbProviderFactories.GetFactory(setting.ProviderName);
            // Get returns null for an unknown name, so the name must exist or reading ProviderName
            // above throws.
            DbConnection conn = factory.CreateConnection();
            conn.ConnectionString = setting.ConnectionString;
            return conn;
        }
    }
}
