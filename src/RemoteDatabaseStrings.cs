using System.Text;

namespace ZalriVia.DatabaseOperationsZalriViaCloud
{
    /// <summary>
    /// Class containing static variables needed for remote access, if in debug mode the strings will point at a test database 
    /// </summary>
    public static class RemoteDatabaseStrings
    {
        #region Instance variables
        /// <summary>
        /// The mode numbering starts at 1, so the default value of zero is not one of the named
        /// modes.
        /// </summary>
        private enum DatabaseMode {local = 1 ,alwaysRelease, AlwaysDebug }
        /// <summary>
        /// Fixed at compile time; the mode is changed only by editing this line.
        /// </summary>
        private static DatabaseMode databaseMode = DatabaseMode.local;
        #endregion
        public static string ZalriViaOfficeDataBaseName { get { return "ZalriViaOfficeDatabase"; } }
        public static string ServerWebAddress
        {
            get
            {
                // Only AlwaysDebug gives the test host; local and alwaysRelease both get the main
                // host.
                if (databaseMode == DatabaseMode.AlwaysDebug)
                {
                    return "test-server.example";
                }
                else
                {
                    return "database-server.example";
                }
            }
        }
     
        /// <summary>
        /// The main Database connections string
        /// </summary>
        public static string ConnectionStringZalriViaOfficeDatabase
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // A mode outside the three cases would return an empty string.
                switch (databaseMode)
                {
                    case DatabaseMode.local:
                        sb.Append("");
                        sb.Append(@"Data Source=" + ZalriViaOfficeDataBaseName + @";");
                        // Windows authentication, so the database must accept the account of the
                        // running process.
                        sb.Append("Integrated Security =True");
                        // Eight seconds, rather than the SqlClient default of fifteen, before a
                        // connect attempt fails.
                        sb.Append(";Connect Timeout=8");
                        sb.Append("");
                        break;
                    case DatabaseMode.alwaysRelease:
                        sb.Append("");
                        // This mode sets no credentials or timeout, so SqlClient defaults apply.
                        sb.Append(@"Data Source=" + ZalriViaOfficeDataBaseName + @";");
                        sb.Append("");
                        sb.Append("");
                        break;
                    case DatabaseMode.AlwaysDebug:
                        sb.Append("");
                        sb.Append(@"Data Source=" + ZalriViaOfficeDataBaseName + @";");
                        sb.Append("Integrated Security =True");
                        sb.Append(";Connect Timeout=8");
                        sb.Append("");
                        break;
                }


                return sb.ToString();
            }
        }
    }
}
