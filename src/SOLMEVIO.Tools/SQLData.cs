using Microsoft.Data.SqlClient;

namespace SOLMEVIO.Tools
{
    /// <summary>
    /// Runs SQL on SQL Server.
    /// </summary>
    public static class SQLData
    {
        /// <summary>
        /// Runs the given SQL on its own connection with the given command timeout.
        /// </summary>
        /// <param name="connectionString">SQL Server connection string</param>
        /// <param name="query">SQL to run</param>
        /// <param name="timeoutSeconds">Command timeout in seconds</param>
        public static void SQLExecute(string? connectionString, string query, int timeoutSeconds)
        {
            using (var cn = new SqlConnection(connectionString))
            using (var cmd = new SqlCommand(query, cn) { CommandTimeout = timeoutSeconds })
            {
                cn.Open();
                cmd.ExecuteNonQuery();
            }
        }
    }
}
