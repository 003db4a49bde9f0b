/*
 * Plain holder for one configured connection: its name, its provider invariant name and its
 * connection string. When ConnectionStrings loads with encryption turned on, the string is already
 * decrypted.
 */
namespace QualeLor.iService.Data.Common
{
    public class ConnectionSetting
    {
        private string _name;
        private string _connectionString;
        private string _providerName;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        public string ProviderName
        {
            get { return _providerName; }
            set { _providerName = value; }
        }
    }
}
