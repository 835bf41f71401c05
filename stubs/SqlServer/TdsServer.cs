// A stand-in for SQL Server, not SQL Server: for the tests and the example only. It listens on
// 127.0.0.1 and speaks just the part of TDS that Microsoft.Data.SqlClient uses, with Encrypt=False
// in the connection string, to run a SQL batch and a SqlBulkCopy load. Its tables live in SQLite.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

public sealed class TdsServer : IDisposable
{
    // Message types, tokens and data types of TDS 7.4.
    const byte SqlBatch = 0x01, TabularResult = 0x04, BulkLoad = 0x07, Login7 = 0x10, PreLogin = 0x12;
    const byte ColMetadataToken = 0x81, ErrorToken = 0xAA, LoginAckToken = 0xAD, RowToken = 0xD1, DoneToken = 0xFD;
    const byte IntN = 0x26, BigBinary = 0xAD, NVarChar = 0xE7;
    const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10;
    const int PacketSize = 4096;

    // Every text column is nvarchar(4000) in SQL_Latin1_General_CP1_CI_AS.
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    const string CollationName = "SQL_Latin1_General_CP1_CI_AS";

    readonly string _connectionString;
    TcpListener? _listener;

    public TdsServer(string databaseFile)
    {
        _connectionString = new SqliteConnectionStringBuilder { DataSource = databaseFile }.ToString();
    }

    /// <summary>Listens on 127.0.0.1 at the port (0 for any free one) and returns the port.</summary>
    public int Start(int port)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        _ = Task.Run(AcceptAsync);
        return ((IPEndPoint)_listener.LocalEndpoint).Port;
    }

    public void Dispose() => _listener?.Stop();

    async Task AcceptAsync()
    {
        while (true)
        {
            TcpClient client;
            try { client = await _listener!.AcceptTcpClientAsync(); }
            catch (Exception) { return; } // stopped
            _ = Task.Run(() => Serve(client));
        }
    }

    void Serve(TcpClient client)
    {
        using var connection = client;
        using var stream = client.GetStream();
        using var db = new SqliteConnection(_connectionString);
        db.Open();
        string? bulkTable = null; // the table that the last INSERT BULK named
        try
        {
            while (ReadMessage(stream, out var type) is { } payload)
            {
                var reply = new TokenWriter();
                try
                {
                    switch (type)
                    {
                        case PreLogin:
                            // VERSION 16.0, and ENCRYPTION: not supported.
                            reply.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 0x02 });
                            break;
                        case Login7:
                            reply.LoginAck();
                            reply.Done(0, 0);
                            break;
                        case SqlBatch:
                            // The text follows ALL_HEADERS, whose first four bytes give its length.
                            var headers = BitConverter.ToInt32(payload, 0);
                            RunBatch(db, Encoding.Unicode.GetString(payload, headers, payload.Length - headers), reply, ref bulkTable);
                            break;
                        case BulkLoad:
                            LoadRows(db, bulkTable, payload, reply);
                            break;
                        default:
                            throw new SqliteException("message type " + type + " is not served by the stand-in", 1);
                    }
                }
                catch (SqliteException e)
                {
                    reply = new TokenWriter();
                    reply.Error(e.Message);
                    reply.Done(DoneError, 0);
                }
                Send(stream, reply.ToArray());
            }
        }
        catch (IOException) { } // the client went away
    }

    // SqlBulkCopy's metadata batch and its INSERT BULK get their answers here; any other SQL runs
    // in SQLite.
    static void RunBatch(SqliteConnection db, string sql, TokenWriter reply, ref string? bulkTable)
    {
        var collations = Regex.Match(sql, @"sp_tablecollations_\d+\s+N'([^']*)'");
        var insertBulk = Regex.Match(sql, @"^\s*insert\s+bulk\s+(\S+)", RegexOptions.IgnoreCase);
        if (collations.Success)
        {
            WriteTableMetadata(db, TableName(collations.Groups[1].Value), sql.Contains("#Column_Aliases"), reply);
        }
        else if (insertBulk.Success)
        {
            bulkTable = TableName(insertBulk.Groups[1].Value);
            reply.Done(0, 0);
        }
        else
        {
            using var command = new SqliteCommand(sql, db);
            var rows = command.ExecuteNonQuery();
            reply.Done(rows < 0 ? 0 : DoneCount, Math.Max(rows, 0));
        }
    }

    // The result sets of SqlBulkCopy's metadata batch: @@TRANCOUNT, the table's columns, their
    // collations, and, where the batch asks for them, column aliases (none).
    static void WriteTableMetadata(SqliteConnection db, string table, bool aliases, TokenWriter reply)
    {
        var columns = new List<string>();
        using (var command = new SqliteCommand("SELECT name FROM pragma_table_info($table)", db))
        {
            command.Parameters.AddWithValue("$table", table);
            using var reader = command.ExecuteReader();
            while (reader.Read()) columns.Add(reader.GetString(0));
        }
        if (columns.Count == 0) throw new SqliteException("no such table: " + table, 1);

        reply.ColumnMetadata((IntN, ""));
        reply.Row(0);
        reply.Done(DoneMore | DoneCount, 1);

        reply.ColumnMetadata(columns.Select(c => (NVarChar, c)).ToArray());
        reply.Done(DoneMore | DoneCount, 0);

        reply.ColumnMetadata((IntN, "colid"), (NVarChar, "name"), (BigBinary, "tds_collation"), (NVarChar, "collation"));
        for (int i = 0; i < columns.Count; i++) reply.Row(i + 1, columns[i], Collation, CollationName);
        reply.Done(aliases ? DoneMore | DoneCount : DoneCount, columns.Count);

        if (aliases)
        {
            reply.ColumnMetadata((NVarChar, "Canonical_Column_Name"), (NVarChar, "Aliased_Column_Name"));
            reply.Done(DoneCount, 0);
        }
    }

    // Reads the COLMETADATA and ROW tokens of a BULK LOAD message into the table of the INSERT BULK.
    static void LoadRows(SqliteConnection db, string? table, byte[] payload, TokenWriter reply)
    {
        if (table == null) throw new SqliteException("BULK LOAD without INSERT BULK", 1);
        var reader = new BinaryReader(new MemoryStream(payload));
        if (reader.ReadByte() != ColMetadataToken) throw new SqliteException("BULK LOAD without COLMETADATA", 1);
        var names = new string[reader.ReadUInt16()];
        for (int i = 0; i < names.Length; i++)
        {
            reader.ReadBytes(4 + 2); // user type, flags
            if (reader.ReadByte() != NVarChar) throw new SqliteException("the stand-in loads nvarchar columns only", 1);
            reader.ReadBytes(2 + 5); // maximum length, collation
            names[i] = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadByte() * 2));
        }

        using var transaction = db.BeginTransaction();
        using var insert = new SqliteCommand(
            $"INSERT INTO {Quote(table)} ({string.Join(", ", names.Select(Quote))}) VALUES ({string.Join(", ", names.Select((_, i) => "$p" + i))})",
            db, transaction);
        for (int i = 0; i < names.Length; i++) insert.Parameters.Add("$p" + i, SqliteType.Text);
        long rows = 0;
        while (reader.ReadByte() == RowToken)
        {
            foreach (SqliteParameter parameter in insert.Parameters)
            {
                var length = reader.ReadUInt16();
                parameter.Value = length == 0xFFFF ? DBNull.Value : Encoding.Unicode.GetString(reader.ReadBytes(length));
            }
            rows += insert.ExecuteNonQuery();
        }
        transaction.Commit();
        reply.Done(DoneCount, rows);
    }

    // The last part of a multi-part name, without its brackets: [dbo].[T] gives T.
    static string TableName(string name) => name.Split('.')[^1].Trim('[', ']').Replace("]]", "]");

    static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

    // A client message may span several packets; the last one has the end-of-message bit.
    static byte[]? ReadMessage(Stream stream, out byte type)
    {
        var message = new MemoryStream();
        var header = new byte[8];
        type = 0;
        do
        {
            if (stream.ReadAtLeast(header, header.Length, throwOnEndOfStream: false) < header.Length) return null;
            type = header[0];
            var body = new byte[(header[2] << 8 | header[3]) - header.Length];
            stream.ReadExactly(body);
            message.Write(body);
        } while ((header[1] & 0x01) == 0);
        return message.ToArray();
    }

    static void Send(Stream stream, byte[] message)
    {
        byte packetId = 1;
        for (int offset = 0; offset < message.Length; offset += PacketSize - 8)
        {
            int length = Math.Min(PacketSize - 8, message.Length - offset);
            byte status = (byte)(offset + length == message.Length ? 0x01 : 0x00);
            stream.Write(new byte[] { TabularResult, status, (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0 });
            stream.Write(message, offset, length);
        }
    }

    // Writes the tokens of a reply, little-endian as TDS wants them.
    sealed class TokenWriter : BinaryWriter
    {
        public TokenWriter() : base(new MemoryStream()) { }

        public byte[] ToArray() => ((MemoryStream)OutStream).ToArray();

        void BVarChar(string text)
        {
            Write((byte)text.Length);
            Write(Encoding.Unicode.GetBytes(text));
        }

        void USVarChar(string text)
        {
            Write((ushort)text.Length);
            Write(Encoding.Unicode.GetBytes(text));
        }

        // A token whose body is preceded by its length.
        void WithLength(byte token, TokenWriter body)
        {
            var bytes = body.ToArray();
            Write(token);
            Write((ushort)bytes.Length);
            Write(bytes);
        }

        public void LoginAck()
        {
            var body = new TokenWriter();
            body.Write((byte)1); // SQL interface
            body.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4
            body.BVarChar("SQL Server stand-in");
            body.Write(new byte[] { 16, 0, 0, 0 });
            WithLength(LoginAckToken, body);
        }

        public void Error(string message)
        {
            var body = new TokenWriter();
            body.Write(50000); // number
            body.Write((byte)1); // state
            body.Write((byte)16); // class: an error the user can correct
            body.USVarChar(message);
            body.BVarChar("SQL Server stand-in");
            body.BVarChar("");
            body.Write(1); // line
            WithLength(ErrorToken, body);
        }

        public void Done(int status, long rows)
        {
            Write(DoneToken);
            Write((ushort)status);
            Write((ushort)0); // current command
            Write(rows);
        }

        public void ColumnMetadata(params (byte Type, string Name)[] columns)
        {
            Write(ColMetadataToken);
            Write((ushort)columns.Length);
            foreach (var (type, name) in columns)
            {
                Write(0); // user type
                Write((ushort)0x0009); // nullable, updatable
                Write(type);
                if (type == NVarChar) { Write((ushort)8000); Write(Collation); }
                if (type == IntN) Write((byte)4);
                if (type == BigBinary) Write((ushort)Collation.Length);
                BVarChar(name);
            }
        }

        // One value for each column: int for IntN, string for NVarChar, byte[] for BigBinary.
        public void Row(params object[] values)
        {
            Write(RowToken);
            foreach (var value in values)
            {
                switch (value)
                {
                    case int number: Write((byte)4); Write(number); break;
                    case string text: Write((ushort)(text.Length * 2)); Write(Encoding.Unicode.GetBytes(text)); break;
                    case byte[] bytes: Write((ushort)bytes.Length); Write(bytes); break;
                }
            }
        }
    }
}
