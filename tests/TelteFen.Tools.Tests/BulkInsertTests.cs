/*
 * Each test builds a DataTable with a converter and passes it to Util.BulkInsertDataTable, which
 * talks to an in-process TDS server on a free loopback port whose tables live in a SQLite file
 * unique to the test instance. The first test reads that file back with SQLite to check every
 * loaded value and the effect of the post query. The second test expects an exception when the
 * destination table lacks one of the DataTable's columns.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using Microsoft.Data.Sqlite;
using SqlServerStandIn;
using TelteFen.Tools.PerfCollector;

namespace TelteFen.Tools.Tests
{
    // Util.BulkInsertDataTable against the SQL Server stand-in of stubs/SqlServer.
    public sealed class BulkInsertTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each test instance gives each test its own database file, so tests never
        /// see each other's tables.
        /// </summary>
        readonly string _database = Path.Combine(Path.GetTempPath(), "bulk-" + Guid.NewGuid() + ".db");
        readonly TdsServer _server;
        readonly string _connectionString;

        public BulkInsertTests()
        {
            _server = new TdsServer(_database);
            // Start(0) binds any free port and returns it. Encrypt=False is required because the
            // server's pre-login reply says encryption is not supported.
            _connectionString = $"Server=127.0.0.1,{_server.Start(0)};Encrypt=False;User ID=collector;Password=unused;Connect Timeout=10";
        }

        public void Dispose()
        {
            // Pooled client connections keep server-side sessions, and so their SQLite
            // connections, open. Clearing the pools ends them before the server stops and the file
            // is deleted.
            SqlConnection.ClearAllPools();
            _server.Dispose();
            File.Delete(_database);
        }

        /// <summary>
        /// Every column is declared nvarchar(4000), and the server's bulk load accepts only
        /// nvarchar columns. The destination table therefore matches whatever columns the converter
        /// produced.
        /// </summary>
        static string CreateTable(string name, IEnumerable<string> columns) =>
            $"CREATE TABLE [{name}] ({string.Join(", ", columns.Select(c => "[" + c + "] nvarchar(4000)"))})";

        [Fact]
        public void BulkInsertDataTable_loads_every_column_and_runs_the_post_query()
        {
            var table = Process_xEventObj.WaitCompleted(PerfCollectorTests.Event, PerfCollectorTests.Server, new DateTime(2026, 12, 1, 10, 0, 0));
            var columns = table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
            // DBNull maps to null to line up with reader.IsDBNull below. Every other value is
            // compared in its string form because the table stores text.
            var expected = table.Rows[0].ItemArray.Select(v => v == DBNull.Value ? null : v.ToString()).ToList();

            Util.BulkInsertDataTable(table, "WaitCompleted", CreateTable("WaitCompleted", columns), _connectionString,
                "UPDATE [WaitCompleted] SET [SQLServerName] = 'SQL02'");

            using var db = new SqliteConnection("Data Source=" + _database);
            db.Open();
            using var select = new SqliteCommand("SELECT * FROM WaitCompleted", db);
            using var reader = select.ExecuteReader();
            Assert.True(reader.Read());
            // The post query overwrites SQLServerName in the loaded row, so only that expected
            // value changes before comparing.
            expected[columns.IndexOf(cColumnDefinition.SQLServerName)] = "SQL02";
            // SELECT * returns columns in CREATE TABLE order, which came from the DataTable, so
            // names and order must both match.
            Assert.Equal(columns, Enumerable.Range(0, reader.FieldCount).Select(reader.GetName));
            Assert.Equal(expected, Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? null : reader.GetString(i)));
            Assert.False(reader.Read());
        }

        [Fact]
        public void BulkInsertDataTable_throws_when_the_destination_lacks_a_column()
        {
            var table = Process_xEventObj.WaitInfo(PerfCollectorTests.Event, PerfCollectorTests.Server, DateTime.Now);
            // Dropping waitType leaves one DataTable column with no destination column;
            // BulkInsertDataTable must raise InvalidOperationException for it.
            var columns = table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).Where(c => c != cWaitCompleted.waitType);

            Assert.Throws<InvalidOperationException>(() =>
                Util.BulkInsertDataTable(table, "WaitInfo", CreateTable("WaitInfo", columns), _connectionString));
        }
    }
}
