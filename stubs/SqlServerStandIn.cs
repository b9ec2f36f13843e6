// Stands in for SQL Server: a small TDS responder that hands each SQL batch on to an in-memory
// SQLite database, made at start from the main code's settings script (src/Database/settings.sql).
// It answers PRELOGIN (encryption not supported), LOGIN7 (LOGINACK, DONE) and SQL batches (each
// column as NVARCHAR, then the rows, then DONE with the row count); an SQL error comes back as an
// ERROR token. Other packets are answered with DONE alone.
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace ObdaRio.Stubs;

public static class SqlServerStandIn
{
    private const byte PreLogin = 0x12, Login7 = 0x10, SqlBatch = 0x01, TabularResult = 0x04;
    private const int PacketSize = 4096;

    private static SqliteConnection database;

    public static async Task RunAsync(string script, int port)
    {
        database = new SqliteConnection("Data Source=:memory:");
        database.Open();
        using (SqliteCommand create = database.CreateCommand())
        {
            create.CommandText = File.ReadAllText(script);
            create.ExecuteNonQuery();
        }
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        while (true)
        {
            TcpClient client = await listener.AcceptTcpClientAsync();
            _ = Task.Run(() => Serve(client));
        }
    }

    private static void Serve(TcpClient client)
    {
        using (client)
        using (NetworkStream stream = client.GetStream())
        {
            try
            {
                while (ReadMessage(stream, out byte type, out byte[] data))
                {
                    // Any LOGIN7 is accepted without checking its user name or password, and any
                    // other packet type besides these three gets a bare DONE; SQL Server checks
                    // the login and would run, for example, an RPC request.
                    byte[] answer = type switch
                    {
                        PreLogin => PreLoginAnswer(),
                        Login7 => Concat(LoginAck(), Done(0x00, 0)),
                        SqlBatch => Batch(data),
                        _ => Done(0x00, 0),
                    };
                    WriteMessage(stream, answer);
                }
            }
            catch (IOException)
            {
                // The client went away.
            }
        }
    }

    // Reads one message (its packets up to the one marked end of message).
    private static bool ReadMessage(Stream stream, out byte type, out byte[] data)
    {
        MemoryStream message = new MemoryStream();
        type = 0;
        byte[] header = new byte[8];
        while (true)
        {
            if (!ReadExactly(stream, header))
            {
                data = null;
                return false;
            }
            type = header[0];
            int length = (header[2] << 8) | header[3];
            byte[] body = new byte[length - 8];
            if (!ReadExactly(stream, body))
            {
                data = null;
                return false;
            }
            message.Write(body);
            if ((header[1] & 0x01) != 0)
            {
                data = message.ToArray();
                return true;
            }
        }
    }

    private static bool ReadExactly(Stream stream, byte[] buffer)
    {
        int read = 0;
        while (read < buffer.Length)
        {
            int n = stream.Read(buffer, read, buffer.Length - read);
            if (n == 0)
            {
                return false;
            }
            read += n;
        }
        return true;
    }

    private static void WriteMessage(Stream stream, byte[] data)
    {
        byte packetId = 1;
        int offset = 0;
        do
        {
            int chunk = Math.Min(PacketSize - 8, data.Length - offset);
            bool last = offset + chunk == data.Length;
            int length = chunk + 8;
            stream.Write(new byte[] { TabularResult, (byte)(last ? 0x01 : 0x00), (byte)(length >> 8), (byte)length, 0, 0, packetId++, 0 });
            stream.Write(data, offset, chunk);
            offset += chunk;
        } while (offset < data.Length);
        stream.Flush();
    }

    // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID and MARS (off).
    private static byte[] PreLoginAnswer()
    {
        byte[][] values = { new byte[] { 16, 0, 0, 0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[0], new byte[] { 0x00 } };
        MemoryStream answer = new MemoryStream();
        int offset = values.Length * 5 + 1;
        for (int option = 0; option < values.Length; option++)
        {
            answer.Write(new byte[] { (byte)option, (byte)(offset >> 8), (byte)offset, 0, (byte)values[option].Length });
            offset += values[option].Length;
        }
        answer.WriteByte(0xFF);
        foreach (byte[] value in values)
        {
            answer.Write(value);
        }
        return answer.ToArray();
    }

    private static byte[] LoginAck()
    {
        MemoryStream ack = new MemoryStream();
        ack.WriteByte(0x01); // SQL interface
        ack.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4
        ack.Write(BVarChar("ObdaRio SQL Server stand-in"));
        ack.Write(new byte[] { 16, 0, 0, 0 });
        return Token(0xAD, ack.ToArray());
    }

    private static byte[] Batch(byte[] data)
    {
        int headers = BitConverter.ToInt32(data, 0); // ALL_HEADERS, TDS 7.2 and later
        string sql = Encoding.Unicode.GetString(data, headers, data.Length - headers);
        MemoryStream answer = new MemoryStream();
        try
        {
            lock (database)
            {
                using SqliteCommand command = database.CreateCommand();
                // The batch runs as SQLite SQL, so T-SQL that SQLite does not accept fails here
                // even though SQL Server would run it.
                command.CommandText = sql;
                using SqliteDataReader reader = command.ExecuteReader();
                long rows = 0;
                if (reader.FieldCount > 0)
                {
                    // Every column comes back as NVARCHAR text whatever its type, so a client
                    // reading an int column gets a string, where SQL Server sends each column's
                    // own type.
                    answer.Write(ColumnMetadata(reader));
                    while (reader.Read())
                    {
                        answer.WriteByte(0xD1);
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            answer.Write(NVarCharValue(reader.IsDBNull(i) ? null : Convert.ToString(reader.GetValue(i))));
                        }
                        rows++;
                    }
                }
                else
                {
                    rows = reader.RecordsAffected;
                }
                answer.Write(Done(0x10, rows));
            }
        }
        catch (SqliteException ex)
        {
            // Every SQLite error is reported with the same error number and class, not the number
            // SQL Server would give for that failure.
            answer.Write(Error(ex.Message));
            answer.Write(Done(0x02, 0));
        }
        return answer.ToArray();
    }

    // Each column as NVARCHAR(4000), with Latin1_General_CI_AS collation.
    private static byte[] ColumnMetadata(SqliteDataReader reader)
    {
        MemoryStream meta = new MemoryStream();
        meta.WriteByte(0x81);
        meta.Write(BitConverter.GetBytes((ushort)reader.FieldCount));
        for (int i = 0; i < reader.FieldCount; i++)
        {
            meta.Write(new byte[] { 0, 0, 0, 0, 0x09, 0x00 }); // user type, flags: nullable, updatable unknown
            meta.WriteByte(0xE7);
            meta.Write(BitConverter.GetBytes((ushort)8000));
            meta.Write(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 });
            meta.Write(BVarChar(reader.GetName(i)));
        }
        return meta.ToArray();
    }

    private static byte[] NVarCharValue(string value)
    {
        if (value == null)
        {
            return new byte[] { 0xFF, 0xFF };
        }
        byte[] text = Encoding.Unicode.GetBytes(value);
        return Concat(BitConverter.GetBytes((ushort)text.Length), text);
    }

    private static byte[] Error(string message)
    {
        MemoryStream error = new MemoryStream();
        error.Write(BitConverter.GetBytes(50000)); // number
        error.Write(new byte[] { 1, 16 }); // state, class
        byte[] text = Encoding.Unicode.GetBytes(message);
        error.Write(BitConverter.GetBytes((ushort)message.Length));
        error.Write(text);
        error.Write(BVarChar("stand-in"));
        error.Write(BVarChar(""));
        error.Write(BitConverter.GetBytes(1)); // line number
        return Token(0xAA, error.ToArray());
    }

    private static byte[] Done(ushort status, long rows)
    {
        return Concat(new byte[] { 0xFD }, BitConverter.GetBytes(status), new byte[] { 0xC1, 0x00 }, BitConverter.GetBytes(rows));
    }

    private static byte[] Token(byte token, byte[] data)
    {
        return Concat(new byte[] { token }, BitConverter.GetBytes((ushort)data.Length), data);
    }

    private static byte[] BVarChar(string text)
    {
        return Concat(new byte[] { (byte)text.Length }, Encoding.Unicode.GetBytes(text));
    }

    private static byte[] Concat(params byte[][] parts)
    {
        return parts.SelectMany(part => part).ToArray();
    }
}
