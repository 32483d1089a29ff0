// Stand-in for SQL Server, for running AcreditacionWS here, where no SQL Server runs: a small TDS 7.4
// server on 127.0.0.1 that runs the statements it is sent on a SQLite database, answering with real rows.
// It speaks only what System.Data.SqlClient uses for this service: PRELOGIN (no encryption), LOGIN7 (any
// login is taken), SQL batches and RPC sp_executesql with int, nvarchar, bit, datetime and float parameters.
// Usage: SqlServer PORT DATABASE-FILE SCHEMA.sql [DATA.sql ...]
// SCHEMA.sql runs when the database file is new; the other .sql files run at every start.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

// The SQL files are run on the SQLite database first. Then the program accepts loopback
// connections forever, serving each on its own task with its own SQLite connection. Each client
// message gets one reply, split into packets of at most 4096 bytes. Statements run in SQLite's SQL
// dialect, not T-SQL.
int port = int.Parse(args[0]);
string connectionString = new SqliteConnectionStringBuilder { DataSource = args[1] }.ToString();
bool isNew = !File.Exists(args[1]);
using (SqliteConnection db = new SqliteConnection(connectionString)) {
    db.Open();
    for (int i = isNew ? 2 : 3; i < args.Length; i++) {
        using SqliteCommand command = db.CreateCommand();
        command.CommandText = File.ReadAllText(args[i]);
        command.ExecuteNonQuery();
    }
}
TcpListener listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}, database {args[1]}");
while (true) {
    TcpClient client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => Tds.Serve(client, connectionString));
}

static class Tds {
    const byte TabularResult = 0x04, Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
    const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
    const int PacketSize = 4096;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // SQL_Latin1_General_CP1_CI_AS
    static readonly DateTime Epoch = new DateTime(1900, 1, 1);

    public static void Serve(TcpClient client, string connectionString) {
        using (client)
        using (SqliteConnection db = new SqliteConnection(connectionString)) {
            db.Open();
            NetworkStream stream = client.GetStream();
            try {
                while (ReadMessage(stream, out byte type, out byte[] data)) {
                    byte[] answer = type switch {
                        0x12 => Prelogin(),
                        0x10 => Login(),
                        0x01 => Execute(db, Encoding.Unicode.GetString(data, BitConverter.ToInt32(data, 0), data.Length - BitConverter.ToInt32(data, 0)), new List<SqliteParameter>(), false),
                        0x03 => Rpc(db, data),
                        _ => Tokens(w => WriteDone(w, Done, DoneAttention, 0)),
                    };
                    int offset = 0, id = 1;
                    do {
                        int length = Math.Min(PacketSize - 8, answer.Length - offset);
                        bool last = offset + length >= answer.Length;
                        // SQL Server puts the session's process id in the header. Here the SPID
                        // field is always zero, and packet ids restart at 1 for each reply.
                        stream.Write(new byte[] { TabularResult, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, (byte)id++, 0 });
                        stream.Write(answer, offset, length);
                        offset += length;
                    } while (offset < answer.Length);
                }
            } catch (IOException) {
                // the client went away
            }
        }
    }

    // One message: the payloads of its packets up to the one marked end-of-message.
    static bool ReadMessage(Stream stream, out byte type, out byte[] data) {
        MemoryStream message = new MemoryStream();
        byte[] header = new byte[8];
        type = 0;
        do {
            if (stream.ReadAtLeast(header, 8, false) < 8) {
                data = null;
                return false;
            }
            type = header[0];
            byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
            stream.ReadExactly(payload);
            message.Write(payload);
        } while ((header[1] & 0x01) == 0);
        data = message.ToArray();
        return true;
    }

    // PRELOGIN answer: VERSION, ENCRYPTION = NOT_SUP, INSTOPT = ok, MARS = off.
    static byte[] Prelogin() {
        byte[][] options = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[] { 0 } };
        byte[] tokens = { 0, 1, 2, 4 };
        MemoryStream answer = new MemoryStream();
        int offset = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++) {
            answer.Write(new byte[] { tokens[i], (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length });
            offset += options[i].Length;
        }
        answer.WriteByte(0xFF);
        foreach (byte[] option in options) {
            answer.Write(option);
        }
        return answer.ToArray();
    }

    // LOGIN7 answer: the database, collation and packet size, LOGINACK for TDS 7.4, DONE.
    static byte[] Login() => Tokens(w => {
        WriteEnvChange(w, 1, BVarchar("master"), BVarchar("master"));
        WriteEnvChange(w, 7, new byte[] { 5 }.Concat(Collation).ToArray(), new byte[] { 0 });
        WriteEnvChange(w, 4, BVarchar(PacketSize.ToString()), BVarchar(PacketSize.ToString()));
        byte[] name = BVarchar("SQL Server stand-in");
        w.Write((byte)0xAD);
        w.Write((ushort)(1 + 4 + name.Length + 4));
        // The LOGINACK always claims TDS 7.4, whatever version the client asked for.
        w.Write(new byte[] { 1, 0x74, 0, 0, 0x04 });
        w.Write(name);
        w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
        WriteDone(w, Done, 0, 0);
    });

    // RPC: sp_executesql (ProcID 10) with its statement, its parameter declarations and the named values.
    static byte[] Rpc(SqliteConnection db, byte[] data) {
        BinaryReader r = new BinaryReader(new MemoryStream(data), Encoding.Unicode);
        r.ReadBytes(r.ReadInt32() - 4);
        ushort nameLength = r.ReadUInt16();
        if (nameLength != 0xFFFF || r.ReadUInt16() != 10) {
            return Error("The SQL Server stand-in runs only sp_executesql.", true);
        }
        r.ReadUInt16();
        List<SqliteParameter> parameters = new List<SqliteParameter>();
        while (r.BaseStream.Position < r.BaseStream.Length) {
            string name = new string(r.ReadChars(r.ReadByte()));
            r.ReadByte();
            parameters.Add(new SqliteParameter(name, ReadValue(r) ?? DBNull.Value));
        }
        // Parameter 0 is the statement and parameter 1 holds the declarations, which are ignored.
        // SQLite binds the remaining values by name, so the declared types are never checked.
        return Execute(db, (string)parameters[0].Value, parameters.Skip(2).ToList(), true);
    }

    // A parameter's TYPE_INFO and value.
    static object ReadValue(BinaryReader r) {
        byte type = r.ReadByte();
        if (type == 0xE7) {                                     // NVARCHAR, or NVARCHAR(MAX) sent in chunks
            ushort maxLength = r.ReadUInt16();
            r.ReadBytes(5);
            if (maxLength != 0xFFFF) {
                ushort length = r.ReadUInt16();
                return length == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(length));
            }
            if (r.ReadUInt64() == ulong.MaxValue) {
                return null;
            }
            MemoryStream text = new MemoryStream();
            for (int chunk = r.ReadInt32(); chunk > 0; chunk = r.ReadInt32()) {
                text.Write(r.ReadBytes(chunk));
            }
            return Encoding.Unicode.GetString(text.ToArray());
        }
        r.ReadByte();
        byte size = r.ReadByte();
        if (size == 0) {
            return null;
        }
        return (type, size) switch {
            (0x26, 1) => r.ReadByte(),                          // INTN
            (0x26, 2) => r.ReadInt16(),
            (0x26, 4) => r.ReadInt32(),
            (0x26, 8) => r.ReadInt64(),
            (0x68, 1) => r.ReadByte() != 0,                     // BITN
            (0x6D, 4) => r.ReadSingle(),                        // FLTN
            (0x6D, 8) => r.ReadDouble(),
            (0x6F, 8) => Epoch.AddDays(r.ReadInt32()).AddMilliseconds(r.ReadUInt32() / 0.3),   // DATETIMN
            _ => throw new NotSupportedException($"TDS type 0x{type:X2} is not taken by the SQL Server stand-in"),
        };
    }

    // Runs the statements; each result set goes out as COLMETADATA, ROWs and a DONE with its count.
    static byte[] Execute(SqliteConnection db, string sql, List<SqliteParameter> parameters, bool rpc) {
        try {
            using SqliteCommand command = db.CreateCommand();
            command.CommandText = sql;
            command.Parameters.AddRange(parameters);
            using SqliteDataReader reader = command.ExecuteReader();
            return Tokens(w => {
                do {
                    if (reader.FieldCount == 0) {
                        continue;
                    }
                    char[] types = Enumerable.Range(0, reader.FieldCount).Select(i => ColumnType(reader.GetDataTypeName(i))).ToArray();
                    w.Write((byte)0x81);
                    w.Write((ushort)types.Length);
                    for (int i = 0; i < types.Length; i++) {
                        w.Write(0u);
                        w.Write((ushort)0x0001);
                        // Every text column is announced with one fixed maximum length and the one
                        // collation, whatever the schema declares. Every REAL or FLOAT column goes
                        // out as a 4-byte float, so FLOAT values lose precision that SQL Server
                        // keeps.
                        w.Write(types[i] switch { 'i' => new byte[] { 0x26, 4 }, 'b' => new byte[] { 0x68, 1 }, 'f' => new byte[] { 0x6D, 4 }, 'd' => new byte[] { 0x6F, 8 }, _ => new byte[] { 0xE7, 0x40, 0x1F }.Concat(Collation).ToArray() });
                        w.Write(BVarchar(reader.GetName(i)));
                    }
                    long rows = 0;
                    while (reader.Read()) {
                        w.Write((byte)0xD1);
                        for (int i = 0; i < types.Length; i++) {
                            WriteColumnValue(w, types[i], reader.IsDBNull(i) ? null : reader.GetValue(i));
                        }
                        rows++;
                    }
                    WriteDone(w, rpc ? DoneInProc : Done, DoneMore | DoneCount, rows);
                } while (reader.NextResult());
                if (rpc) {
                    w.Write((byte)0x79);
                    w.Write(0);
                }
                WriteDone(w, rpc ? DoneProc : Done, 0, 0);
            });
        } catch (SqliteException ex) {
            return Error(ex.Message, rpc);
        }
    }

    // i int, b bit, f real, d datetime, s nvarchar: from the column's declared type in the schema.
    static char ColumnType(string declared) {
        declared = declared.ToUpperInvariant();
        // Only these prefixes are recognised. For example, BIGINT, TINYINT or DOUBLE do not match,
        // so such a column is sent as text.
        return declared.StartsWith("INT") ? 'i' : declared == "BIT" ? 'b' : declared is "REAL" or "FLOAT" ? 'f' : declared.StartsWith("DATE") ? 'd' : 's';
    }

    static void WriteColumnValue(BinaryWriter w, char type, object value) {
        if (value == null) {
            w.Write(type == 's' ? new byte[] { 0xFF, 0xFF } : new byte[] { 0 });
            return;
        }
        switch (type) {
            case 'i': w.Write((byte)4); w.Write(Convert.ToInt32(value)); break;
            case 'b': w.Write((byte)1); w.Write(Convert.ToBoolean(value)); break;
            case 'f': w.Write((byte)4); w.Write(Convert.ToSingle(value)); break;
            case 'd':
                DateTime date = Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                w.Write((byte)8);
                w.Write((date.Date - Epoch).Days);
                w.Write((uint)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3));
                break;
            default:
                byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                w.Write((ushort)text.Length);
                w.Write(text);
                break;
        }
    }

    // ERROR (class 16, so that the client raises SqlException) and the closing DONE.
    static byte[] Error(string message, bool rpc) => Tokens(w => {
        byte[] server = BVarchar("stand-in");
        w.Write((byte)0xAA);
        w.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + server.Length + 1 + 4));
        // Every error goes out as number 50000 with class 16, whatever SQLite reported. The
        // SqlException therefore carries SQLite's message, not a SQL Server error number.
        w.Write(50000);
        w.Write((byte)1);
        w.Write((byte)16);
        w.Write((ushort)message.Length);
        w.Write(Encoding.Unicode.GetBytes(message));
        w.Write(server);
        w.Write((byte)0);
        w.Write(1);
        WriteDone(w, rpc ? DoneProc : Done, DoneError, 0);
    });

    static void WriteEnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue) {
        w.Write((byte)0xE3);
        w.Write((ushort)(1 + newValue.Length + oldValue.Length));
        w.Write(type);
        w.Write(newValue);
        w.Write(oldValue);
    }

    static void WriteDone(BinaryWriter w, byte token, ushort status, long rows) {
        w.Write(token);
        w.Write(status);
        w.Write((ushort)0xC1);
        w.Write(rows);
    }

    static byte[] BVarchar(string text) => new[] { (byte)text.Length }.Concat(Encoding.Unicode.GetBytes(text)).ToArray();

    static byte[] Tokens(Action<BinaryWriter> write) {
        MemoryStream tokens = new MemoryStream();
        write(new BinaryWriter(tokens, Encoding.Unicode));
        return tokens.ToArray();
    }
}
