// Stand-in for the old SQL Server Express instance (.\SQLEXPRESS) that ImportDb reads, a server
// that cannot run here. It answers the SQL Browser on UDP 1434 with the instance's TCP port and
// speaks the part of TDS 7.4 that the SqlClient needs for a SQL login and plain SQL batches:
// prelogin without encryption, login7 answered by a login acknowledgement, and each batch run on
// a SQLite file that holds the old database, answered by column metadata, rows and DONE.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlExpress
{
    public class Server
    {
        private const int PacketSize = 4096;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private readonly string _database;
        private readonly TcpListener _tcp;
        private readonly UdpClient _browser;

        /// <summary>Usage: SqlExpress.exe OLD-DATABASE.db [TCP port, 14330 by default]</summary>
        public static void Main(string[] args)
        {
            if (args.Length == 0 || !File.Exists(args[0]))
            {
                Console.Error.WriteLine("Usage: SqlExpress.exe OLD-DATABASE.db [port]");
                Environment.Exit(2);
            }
            var server = Start(args[0], args.Length > 1 ? int.Parse(args[1]) : 14330);
            Console.WriteLine("SQLEXPRESS stand-in on 127.0.0.1, TDS port " + server.Port + ", database " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static Server Start(string database, int port)
        {
            var server = new Server(database, port);
            new Thread(server.AnswerBrowser) { IsBackground = true }.Start();
            new Thread(server.Accept) { IsBackground = true }.Start();
            return server;
        }

        private Server(string database, int port)
        {
            _database = database;
            _tcp = new TcpListener(IPAddress.Loopback, port);
            _tcp.Start();
            _browser = new UdpClient(new IPEndPoint(IPAddress.Loopback, 1434));
        }

        public int Port { get { return ((IPEndPoint)_tcp.LocalEndpoint).Port; } }

        public void Stop()
        {
            _tcp.Stop();
            _browser.Close();
        }

        private void AnswerBrowser()
        {
            try
            {
                while (true)
                {
                    var client = new IPEndPoint(IPAddress.Any, 0);
                    _browser.Receive(ref client);
                    var text = Encoding.ASCII.GetBytes("ServerName;localhost;InstanceName;SQLEXPRESS;IsClustered;No;Version;10.0.1600.22;tcp;" + Port + ";;");
                    var reply = new byte[] { 0x05, (byte)text.Length, (byte)(text.Length >> 8) }.Concat(text).ToArray();
                    _browser.Send(reply, reply.Length, client);
                }
            }
            catch (Exception)
            {
                // Stopped.
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = _tcp.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // Stopped.
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            using (var sqlite = new SqliteConnection("Data Source=" + _database))
            {
                sqlite.Open();
                try
                {
                    while (true)
                    {
                        byte type;
                        byte[] message = ReadMessage(stream, out type);
                        if (message == null) return;
                        // Only prelogin, login and SQL batch messages get a reply; any other type,
                        // such as an RPC request or an attention, is read and dropped with no
                        // answer, where SQL Server answers each of them.
                        if (type == 0x12) Send(stream, PreloginReply());
                        else if (type == 0x10) Send(stream, LoginReply());
                        else if (type == 0x01) Send(stream, Batch(sqlite, message));
                    }
                }
                catch (IOException)
                {
                    // The client went away.
                }
            }
        }

        /// <summary>Reads packets until the one marked end-of-message; null when the client closed.</summary>
        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            var message = new MemoryStream();
            type = 0;
            while (true)
            {
                var header = ReadExactly(stream, 8);
                if (header == null) return null;
                type = header[0];
                int length = (header[2] << 8) | header[3];
                var body = ReadExactly(stream, length - 8);
                if (body == null) return null;
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0) return message.ToArray();
            }
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0) return null;
                read += n;
            }
            return buffer;
        }

        /// <summary>Tabular result (type 4), cut into packets of the size agreed at login.</summary>
        private static void Send(Stream stream, byte[] data)
        {
            byte packet = 1;
            for (int offset = 0; offset < data.Length || offset == 0; offset += PacketSize - 8)
            {
                int size = Math.Min(PacketSize - 8, data.Length - offset);
                bool last = offset + size >= data.Length;
                stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, packet++, 0 }, 0, 8);
                stream.Write(data, offset, size);
                if (last) break;
            }
        }

        private static byte[] PreloginReply()
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID (empty), MARS, terminator.
            var data = new List<byte[]> { new byte[] { 10, 0, 0x06, 0x40, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            var reply = new List<byte>();
            int offset = data.Count * 5 + 1;
            for (int i = 0; i < data.Count; i++)
            {
                reply.AddRange(new[] { (byte)i, (byte)(offset >> 8), (byte)offset, (byte)(data[i].Length >> 8), (byte)data[i].Length });
                offset += data[i].Length;
            }
            reply.Add(0xFF);
            foreach (var d in data) reply.AddRange(d);
            return reply.ToArray();
        }

        private static byte[] LoginReply()
        {
            var reply = new List<byte>();
            // The login7 message is never read, so any user name and password are accepted, unlike
            // SQL Server, which checks the login before acknowledging it.
            reply.AddRange(EnvChange(1, BVarChar("E_Respondent"), BVarChar("master")));
            reply.AddRange(EnvChange(7, new byte[] { 5 }.Concat(Collation).ToArray(), new byte[] { 0 }));
            var ack = new List<byte> { 1, 0x74, 0, 0, 0x04 };
            ack.AddRange(BVarChar("Microsoft SQL Server"));
            ack.AddRange(new byte[] { 10, 0, 0x06, 0x40 });
            reply.Add(0xAD);
            reply.AddRange(Short(ack.Count));
            reply.AddRange(ack);
            reply.AddRange(EnvChange(4, BVarChar(PacketSize.ToString()), BVarChar(PacketSize.ToString())));
            reply.AddRange(Done(0, 0, 0));
            return reply.ToArray();
        }

        private static IEnumerable<byte> EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            var body = new[] { type }.Concat(newValue).Concat(oldValue).ToArray();
            return new byte[] { 0xE3 }.Concat(Short(body.Length)).Concat(body);
        }

        /// <summary>
        /// Runs the batch's SQL (after the ALL_HEADERS block) on the SQLite file. Whole-number
        /// columns go as bigint, other numeric columns as float, the rest as nvarchar.
        /// </summary>
        private static byte[] Batch(SqliteConnection sqlite, byte[] message)
        {
            int headers = BitConverter.ToInt32(message, 0);
            string sql = Encoding.Unicode.GetString(message, headers, message.Length - headers).Trim();
            var reply = new List<byte>();
            try
            {
                // SET statements are answered with a bare DONE and never run, where SQL Server
                // applies the option to the session.
                if (sql.StartsWith("SET ", StringComparison.OrdinalIgnoreCase))
                {
                    reply.AddRange(Done(0, 0, 0));
                    return reply.ToArray();
                }
                var rows = new List<object[]>();
                string[] names;
                // Only the first result set of the batch is read and sent, where SQL Server
                // returns one for each statement in the batch that yields rows.
                using (var command = new SqliteCommand(sql, sqlite))
                using (var reader = command.ExecuteReader())
                {
                    names = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        for (int i = 0; i < row.Length; i++) row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        rows.Add(row);
                    }
                }
                var kinds = new char[names.Length];
                reply.Add(0x81);
                reply.AddRange(Short(names.Length));
                for (int i = 0; i < names.Length; i++)
                {
                    // A column whose values are all null, or any column of a batch with no rows,
                    // goes out as nvarchar whatever its type in the file, where SQL Server sends
                    // the declared type.
                    var values = rows.Select(r => r[i]).Where(v => v != null).ToList();
                    kinds[i] = values.Count > 0 && values.All(v => v is long || v is int || v is short || v is byte) ? 'i'
                             : values.Count > 0 && values.All(v => v is long || v is int || v is double || v is decimal || v is float) ? 'f' : 's';
                    reply.AddRange(new byte[] { 0, 0, 0, 0, 0x01, 0x00 });
                    if (kinds[i] == 'i') reply.AddRange(new byte[] { 0x26, 8 });
                    else if (kinds[i] == 'f') reply.AddRange(new byte[] { 0x6D, 8 });
                    else reply.AddRange(new byte[] { 0xE7, 0x40, 0x1F }.Concat(Collation));
                    reply.AddRange(BVarChar(names[i]));
                }
                foreach (var row in rows)
                {
                    reply.Add(0xD1);
                    for (int i = 0; i < row.Length; i++) reply.AddRange(Value(kinds[i], row[i]));
                }
                reply.AddRange(Done(0x10, 0xC1, rows.Count));
            }
            catch (SqliteException e)
            {
                // Every SQLite failure is reported as error 50000 with severity 16, not with the
                // number and severity SQL Server would give for the same fault.
                reply.AddRange(Error(e.Message));
                reply.AddRange(Done(0x02, 0, 0));
            }
            return reply.ToArray();
        }

        private static IEnumerable<byte> Value(char kind, object value)
        {
            if (kind == 'i') return value == null ? new byte[] { 0 } : new byte[] { 8 }.Concat(BitConverter.GetBytes(Convert.ToInt64(value)));
            if (kind == 'f') return value == null ? new byte[] { 0 } : new byte[] { 8 }.Concat(BitConverter.GetBytes(Convert.ToDouble(value)));
            if (value == null) return new byte[] { 0xFF, 0xFF };
            var text = value as DateTime? != null ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff")
                     : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            // Text longer than 4000 characters is cut to fit the column length announced in the
            // metadata, where SQL Server returns the whole value.
            var bytes = Encoding.Unicode.GetBytes(text.Length > 4000 ? text.Substring(0, 4000) : text);
            return Short(bytes.Length).Concat(bytes);
        }

        private static IEnumerable<byte> Error(string text)
        {
            var body = BitConverter.GetBytes(50000).Concat(new byte[] { 1, 16 })
                .Concat(Short(text.Length)).Concat(Encoding.Unicode.GetBytes(text))
                .Concat(BVarChar("SQLEXPRESS")).Concat(BVarChar("")).Concat(BitConverter.GetBytes(1)).ToArray();
            return new byte[] { 0xAA }.Concat(Short(body.Length)).Concat(body);
        }

        private static IEnumerable<byte> Done(int status, int command, long count)
        {
            return new byte[] { 0xFD }.Concat(Short(status)).Concat(Short(command)).Concat(BitConverter.GetBytes(count));
        }

        private static byte[] Short(int value)
        {
            return new[] { (byte)value, (byte)(value >> 8) };
        }

        private static byte[] BVarChar(string text)
        {
            return new[] { (byte)text.Length }.Concat(Encoding.Unicode.GetBytes(text)).ToArray();
        }
    }
}
