// A stand-in for Microsoft SQL Server, which can't be had on these machines. It listens on 127.0.0.1:1433, speaks as
// much of the TDS protocol as System.Data.SqlClient under Mono uses (prelogin without encryption, login, SQL batch,
// RPC for sp_executesql and for procedures by name, rows, row counts, errors) and hands every statement on to
// PostgreSQL, which keeps the data: the login's user, password and database become the PostgreSQL connection's.
// Usage: dotnet SqlServer.dll [port] [PostgreSQL connection string without user, password and database]
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
string pgBase = args.Length > 1 ? args[1] : "Host=127.0.0.1;Port=5432";
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}");
while (true)
{
    var session = new TdsSession(listener.AcceptTcpClient(), pgBase);
    new Thread(session.Run) { IsBackground = true }.Start();
}

/// <summary>One client connection, with its own PostgreSQL connection.</summary>
sealed class TdsSession(TcpClient client, string pgBase)
{
    const int PacketSize = 4096;
    NetworkStream stream;
    NpgsqlConnection pg;
    byte packetId;

    public void Run()
    {
        try
        {
            stream = client.GetStream();
            while (true)
            {
                var (type, data) = ReadMessage();
                switch (type)
                {
                    case 0x12: Send(PreloginReply()); break;
                    case 0x10: Send(Login(data)); break;
                    case 0x01: Send(Batch(data)); break;
                    case 0x03: Send(Rpc(data)); break;
                    // The reply to an attention is a DONE with its attention bit, sent at once;
                    // each batch here runs to its end before the next message is read, so nothing
                    // is cancelled, whereas SQL Server stops the request that is running.
                    case 0x06: Send(new Reply().Done(0xFD, 0x20, 0, 0).ToArray()); break; // attention
                }
            }
        }
        catch (Exception e) when (e is IOException or EndOfStreamException or ObjectDisposedException) { }
        finally
        {
            pg?.Dispose();
            client.Dispose();
        }
    }

    (byte Type, byte[] Data) ReadMessage()
    {
        var body = new MemoryStream();
        var header = new byte[8];
        do
        {
            stream.ReadExactly(header);
            var chunk = new byte[(header[2] << 8 | header[3]) - 8];
            stream.ReadExactly(chunk);
            body.Write(chunk);
        } while ((header[1] & 0x01) == 0);
        return (header[0], body.ToArray());
    }

    void Send(byte[] payload)
    {
        int offset = 0;
        do
        {
            int n = Math.Min(PacketSize - 8, payload.Length - offset);
            var packet = new byte[n + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(offset + n == payload.Length ? 0x01 : 0x00);
            packet[2] = (byte)((n + 8) >> 8);
            packet[3] = (byte)(n + 8);
            packet[6] = ++packetId;
            Array.Copy(payload, offset, packet, 8, n);
            stream.Write(packet);
            offset += n;
        } while (offset < payload.Length);
    }

    static byte[] PreloginReply()
    {
        // VERSION, ENCRYPTION (0x02: not supported, so no TLS), INSTOPT, THREADID (empty), MARS
        byte[][] options = [[16, 0, 0, 0, 0, 0], [0x02], [0x00], [], [0x00]];
        var ms = new MemoryStream();
        int offset = options.Length * 5 + 1;
        for (int i = 0; i < options.Length; i++)
        {
            ms.Write([(byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length]);
            offset += options[i].Length;
        }
        ms.WriteByte(0xFF);
        foreach (var option in options) ms.Write(option);
        return ms.ToArray();
    }

    byte[] Login(byte[] d)
    {
        // offset/length pairs from the start of LOGIN7, lengths in UCS-2 characters
        string Field(int at) => Encoding.Unicode.GetString(d, BitConverter.ToUInt16(d, at), BitConverter.ToUInt16(d, at + 2) * 2);
        var password = d[BitConverter.ToUInt16(d, 44)..][..(BitConverter.ToUInt16(d, 46) * 2)];
        for (int i = 0; i < password.Length; i++)
        {
            int b = password[i] ^ 0xA5;
            password[i] = (byte)((b << 4 & 0xF0) | (b >> 4));
        }
        string user = Field(40), database = Field(68);
        var reply = new Reply();
        try
        {
            pg = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(pgBase)
            {
                Username = user,
                Password = Encoding.Unicode.GetString(password),
                Database = database
            }.ConnectionString);
            pg.Open();
        }
        catch (Exception e)
        {
            pg = null;
            return reply.Error(18456, $"Login failed for user '{user}'. {Message(e)}").Done(0xFD, 0x02, 0, 0).ToArray();
        }
        // The old database is always "master" and the packet size always 4096, whatever packet
        // size the client asked for in LOGIN7; SQL Server reports the database that was actually
        // in use and the size it agreed on.
        return reply.EnvChange(1, database, "master").CollationChange().LoginAck()
            .EnvChange(4, PacketSize.ToString(), PacketSize.ToString()).Done(0xFD, 0, 0, 0).ToArray();
    }

    byte[] Batch(byte[] d)
    {
        int headers = BitConverter.ToInt32(d, 0); // ALL_HEADERS: its total length first
        var reply = new Reply();
        Execute(reply, Encoding.Unicode.GetString(d, headers, d.Length - headers), [], 0xFD, 0x00);
        return reply.ToArray();
    }

    byte[] Rpc(byte[] d)
    {
        int p = BitConverter.ToInt32(d, 0);
        int nameLength = BitConverter.ToUInt16(d, p);
        string name = nameLength == 0xFFFF && BitConverter.ToUInt16(d, p + 2) == 10 ? "sp_executesql"
                    : Encoding.Unicode.GetString(d, p + 2, nameLength == 0xFFFF ? 0 : nameLength * 2);
        p += 2 + (nameLength == 0xFFFF ? 2 : nameLength * 2) + 2; // name, then the option flags
        var parameters = new List<(string Name, object Value)>();
        while (p < d.Length) parameters.Add(ReadParameter(d, ref p));

        string sql;
        if (name == "sp_executesql")
        {
            // the statement, its declarations, then the values
            sql = (string)parameters[0].Value;
            parameters = parameters.Skip(2).Where(v => v.Value != null).ToList();
        }
        else
        {
            parameters = parameters.Where(v => v.Value != null).ToList();
            sql = $"select * from {name}({string.Join(", ", parameters.Select(v => $"{v.Name.TrimStart('@')} => {v.Name}"))})";
        }
        var reply = new Reply();
        bool ok = Execute(reply, sql, parameters, 0xFF, 0x01);
        // The return status is 0 on success and -6 on any error, not the value the procedure
        // returns as SQL Server would send it, and no output parameter values are sent back.
        return reply.ReturnStatus(ok ? 0 : -6).Done(0xFE, ok ? 0x00 : 0x02, 0, 0).ToArray();
    }

    /// <summary>A parameter's name and its value as text; DBNull for NULL, null when it was sent without a value.</summary>
    static (string Name, object Value) ReadParameter(byte[] d, ref int p)
    {
        string name = Encoding.Unicode.GetString(d, p + 1, d[p] * 2);
        p += 1 + d[p] * 2;
        bool noValue = (d[p++] & 0x02) != 0;
        byte type = d[p++];
        object value;
        if (type == 0xE7) // NVARCHAR: max length, collation, then the value
        {
            int max = BitConverter.ToUInt16(d, p);
            p += 7;
            byte[] bytes = max == 0xFFFF ? ReadPlp(d, ref p) : ReadShortValue(d, ref p);
            value = bytes == null ? DBNull.Value : Encoding.Unicode.GetString(bytes);
        }
        else if (type == 0x26) // INTN: max length, length, little-endian integer
        {
            int length = d[p + 1];
            p += 2;
            value = length switch
            {
                0 => DBNull.Value,
                1 => d[p].ToString(),
                2 => BitConverter.ToInt16(d, p).ToString(),
                4 => BitConverter.ToInt32(d, p).ToString(),
                _ => BitConverter.ToInt64(d, p).ToString()
            };
            p += length;
        }
        else throw new NotSupportedException($"TDS type 0x{type:X2} of parameter {name}");
        return (name, noValue ? null : value);
    }

    static byte[] ReadShortValue(byte[] d, ref int p)
    {
        int length = BitConverter.ToUInt16(d, p);
        p += 2;
        if (length == 0xFFFF) return null;
        p += length;
        return d[(p - length)..p];
    }

    static byte[] ReadPlp(byte[] d, ref int p)
    {
        bool isNull = BitConverter.ToUInt64(d, p) == ulong.MaxValue;
        p += 8;
        if (isNull) return null;
        var value = new MemoryStream();
        for (int chunk; (chunk = BitConverter.ToInt32(d, p)) != 0; p += chunk)
        {
            p += 4;
            value.Write(d, p, chunk);
        }
        p += 4;
        return value.ToArray();
    }

    /// <summary>Runs the statement on PostgreSQL and writes its results; the last DONE token has the status <paramref name="last"/>.</summary>
    bool Execute(Reply reply, string sql, List<(string Name, object Value)> parameters, byte done, int last)
    {
        try
        {
            using var command = new NpgsqlCommand(Regex.Replace(sql, @"\[([^\]]*)\]", "\"$1\""), pg);
            foreach (var (name, value) in parameters)
                command.Parameters.Add(new NpgsqlParameter(name.TrimStart('@'), NpgsqlDbType.Unknown) { Value = value });
            using var reader = command.ExecuteReader();
            bool selected = false;
            do
            {
                if (reader.FieldCount == 0) continue;
                selected = true;
                reply.Columns(Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList());
                long rows = 0;
                for (; reader.Read(); rows++)
                    reply.Row(Enumerable.Range(0, reader.FieldCount)
                        .Select(i => reader.IsDBNull(i) ? null : Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture)));
                reply.Done(done, 0x01 | 0x10, 0xC1, rows);
            } while (reader.NextResult());
            reply.Done(done, last | (selected ? 0x00 : 0x10), 0, Math.Max(reader.RecordsAffected, 0));
            return true;
        }
        catch (Exception e)
        {
            reply.Error(50000, Message(e)).Done(done, last | 0x02, 0, 0);
            return false;
        }
    }

    static string Message(Exception e) => e is PostgresException pe ? pe.MessageText : e.Message;
}

/// <summary>The tokens of one reply message.</summary>
sealed class Reply
{
    static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];
    readonly MemoryStream ms = new();
    readonly BinaryWriter w;

    public Reply() => w = new BinaryWriter(ms);

    public byte[] ToArray() => ms.ToArray();

    static void BVarChar(BinaryWriter o, string s)
    {
        o.Write((byte)s.Length);
        o.Write(Encoding.Unicode.GetBytes(s));
    }

    /// <summary>A token whose body starts with its USHORT length.</summary>
    Reply Token(byte token, Action<BinaryWriter> body)
    {
        var b = new MemoryStream();
        body(new BinaryWriter(b));
        w.Write(token);
        w.Write((ushort)b.Length);
        w.Write(b.ToArray());
        return this;
    }

    public Reply EnvChange(byte type, string now, string before) => Token(0xE3, o => { o.Write(type); BVarChar(o, now); BVarChar(o, before); });

    public Reply CollationChange() => Token(0xE3, o => { o.Write((byte)7); o.Write((byte)Collation.Length); o.Write(Collation); o.Write((byte)0); });

    public Reply LoginAck() => Token(0xAD, o =>
    {
        o.Write((byte)1);
        // TDS 7.4 is acknowledged whatever version the client's LOGIN7 names, while SQL Server
        // answers with the version it settles on with that client.
        o.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        BVarChar(o, "SQL Server stand-in");
        o.Write(new byte[] { 16, 0, 0, 0 });
    });

    public Reply Error(int number, string message) => Token(0xAA, o =>
    {
        o.Write(number);
        o.Write((byte)1);  // state
        o.Write((byte)16); // class
        o.Write((ushort)message.Length);
        o.Write(Encoding.Unicode.GetBytes(message));
        BVarChar(o, "");
        BVarChar(o, "");
        o.Write(1);
    });

    public Reply Done(byte token, int status, ushort command, long count)
    {
        w.Write(token);
        w.Write((ushort)status);
        w.Write(command);
        w.Write(count);
        return this;
    }

    public Reply ReturnStatus(int value)
    {
        w.Write((byte)0x79);
        w.Write(value);
        return this;
    }

    /// <summary>COLMETADATA: every column NVARCHAR(MAX), nullable.</summary>
    public void Columns(List<string> names)
    {
        w.Write((byte)0x81);
        w.Write((ushort)names.Count);
        foreach (var name in names)
        {
            w.Write(0u);
            w.Write((ushort)0x0001);
            w.Write((byte)0xE7);
            w.Write((ushort)0xFFFF);
            w.Write(Collation);
            BVarChar(w, name);
        }
    }

    /// <summary>ROW: each value in PLP chunks.</summary>
    public void Row(IEnumerable<string> values)
    {
        w.Write((byte)0xD1);
        foreach (var value in values)
        {
            if (value == null)
            {
                w.Write(ulong.MaxValue);
                continue;
            }
            var bytes = Encoding.Unicode.GetBytes(value);
            w.Write((ulong)bytes.Length);
            if (bytes.Length > 0)
            {
                w.Write(bytes.Length);
                w.Write(bytes);
            }
            w.Write(0);
        }
    }
}
