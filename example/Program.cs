using System.Data;
using TelteFen.Tools;
using TelteFen.Tools.PerfCollector;

// Converts the embedded rpc_completed event, prints each column with its value, and, given a
// SQL Server connection string, loads the table there.
var xEventJson = Util.ReadResourceFile("rpc_completed.json");
var table = Process_xEventObj.RPCCompleted(xEventJson, "{\"SQLServerName\": \"SQL01\"}", DateTime.Now);

Console.WriteLine("Version " + Util.GetAppVersionNumber(VersionType.FileVersion));
foreach (DataColumn column in table.Columns)
{
    Console.WriteLine(column.ColumnName + " = " + table.Rows[0][column]);
}

if (args.Length > 0)
{
    var columns = string.Join(", ", table.Columns.Cast<DataColumn>().Select(c => "[" + c.ColumnName + "] nvarchar(4000)"));
    var rows = table.Rows.Count;
    Util.BulkInsertDataTable(table, "RPCCompleted",
        "DROP TABLE IF EXISTS [RPCCompleted]; CREATE TABLE [RPCCompleted] (" + columns + ")", args[0]);
    Console.WriteLine("Loaded " + rows + " row(s) into RPCCompleted");
}
