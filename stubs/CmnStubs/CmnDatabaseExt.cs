// Stand-in for the maker's CmnDatabaseExt library, which no registry serves: a small working
// replacement with only the members that PdbSyncClientLib calls, on the framework's
// SqlConnectionStringBuilder.
using System.Data.SqlClient;

namespace CmnDatabaseExt
{
    public class SqlConnectionString
    {
        /// <summary>
        /// The server that a bare database name is on.
        /// </summary>
        public static string DefaultLocalDbServer { get; set; }

        SqlConnectionStringBuilder m_Builder;

        /// <summary>
        /// A text with no '=' is a database name on DefaultLocalDbServer; anything else is a
        /// connection string.
        /// </summary>
        public SqlConnectionString(string nameOrConnectionString)
        {
            if (nameOrConnectionString.Contains("="))
            {
                m_Builder = new SqlConnectionStringBuilder(nameOrConnectionString);
            }
            else
            {
                m_Builder = new SqlConnectionStringBuilder
                {
                    DataSource = DefaultLocalDbServer,
                    InitialCatalog = nameOrConnectionString,
                    IntegratedSecurity = true
                };
            }
        }

        /// <summary>
        /// The database name alone where that names the same connection, else the connection
        /// string.
        /// </summary>
        public string Short
        {
            get
            {
                string name = m_Builder.InitialCatalog;
                bool bNameOnly = !string.IsNullOrEmpty(name) && !name.Contains("=")
                    && new SqlConnectionString(name).m_Builder.ConnectionString == m_Builder.ConnectionString;
                return bNameOnly ? name : m_Builder.ConnectionString;
            }
        }
    }
}
