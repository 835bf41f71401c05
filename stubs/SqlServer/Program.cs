// A stand-in for SQL Server, not SQL Server: see TdsServer.cs.
// Usage: dotnet run --project stubs/SqlServer -- <port> <SQLite database file>
using SqlServerStandIn;

if (args.Length != 2)
{
    Console.Error.WriteLine("usage: SqlServer <port> <database file>");
    return 2;
}
using var server = new TdsServer(args[1]);
Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + server.Start(int.Parse(args[0])));
await Task.Delay(Timeout.Infinite);
return 0;
