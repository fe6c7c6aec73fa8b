// Stand-in for SQL Server used by ImpresionDeKardex's tests and start command: it hands the
// program's SQL to PostgreSQL. It listens on 127.0.0.1 (port from the first argument, 1433 by
// default) and speaks the part of TDS 7.4 that System.Data.SqlClient uses: PRELOGIN (no TLS),
// LOGIN7, SQL batches, RPC sp_executesql and ATTENTION. Each TDS connection gets its own
// PostgreSQL connection (PGHOST/PGPORT, else 127.0.0.1:5432) opened with the user, password and
// database the client sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Npgsql;

namespace SqlServerStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine($"Stand-in for SQL Server on 127.0.0.1:{port}, handing SQL to PostgreSQL at {Session.PgHost}:{Session.PgPort}");
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                client.NoDelay = true;
                new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>One client connection: reads its requests and answers each one.</summary>
    sealed class Session
    {
        public static readonly string PgHost = Environment.GetEnvironmentVariable("PGHOST") is string h && h != "" ? h : "127.0.0.1";
        public static readonly int PgPort = int.TryParse(Environment.GetEnvironmentVariable("PGPORT"), out int p) ? p : 5432;

        const int Batch = 0x01, Rpc = 0x03, Attention = 0x06, Login7 = 0x10, Prelogin = 0x12;

        readonly TcpClient client;
        readonly NetworkStream net;
        int packetSize = 4096;
        NpgsqlConnection pg;

        public Session(TcpClient client)
        {
            this.client = client;
            net = client.GetStream();
        }

        public void Run()
        {
            try
            {
                for (byte[] msg = Read(out int type); msg != null; msg = Read(out type))
                {
                    switch (type)
                    {
                        case Prelogin: Send(PreloginAnswer()); break;
                        case Login7: if (!Login(msg)) return; break;
                        case Batch: Execute(Encoding.Unicode.GetString(msg, BitConverter.ToInt32(msg, 0), msg.Length - BitConverter.ToInt32(msg, 0)), null, false); break;
                        case Rpc: ExecuteRpc(msg); break;
                        // Requests are read and answered one at a time, so nothing is running when
                        // an attention arrives; this stub only sends the acknowledging DONE,
                        // whereas SQL Server cancels the request in progress.
                        case Attention: { var w = new TdsWriter(); w.Done(0xFD, 0x20, 0, 0); Send(w); break; }
                        default: { var w = new TdsWriter(); w.Error(50000, $"The stand-in for SQL Server does not handle TDS packets of type {type}."); w.Done(0xFD, 0x02, 0, 0); Send(w); break; }
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException) { }
            catch (Exception e) { Console.Error.WriteLine("connection failed: " + e); }
            finally
            {
                pg?.Dispose();
                client.Close();
            }
        }

        /// <summary>One whole message (its packets joined), or null when the client has gone.
        /// The RESETCONNECTION bit in the status is ignored.</summary>
        byte[] Read(out int type)
        {
            type = 0;
            var body = new MemoryStream();
            byte[] header = new byte[8];
            while (true)
            {
                int got = 0;
                while (got < 8)
                {
                    int n = net.Read(header, got, 8 - got);
                    if (n == 0) return null;
                    got += n;
                }
                type = header[0];
                int length = (header[2] << 8) | header[3];
                byte[] data = new byte[Math.Max(0, length - 8)];
                net.ReadExactly(data, 0, data.Length);
                body.Write(data, 0, data.Length);
                if ((header[1] & 0x01) != 0) return body.ToArray();
            }
        }

        /// <summary>Sends an answer (packet type 4), split into packets of the negotiated size.</summary>
        void Send(TdsWriter answer)
        {
            byte[] data = answer.ToArray();
            int room = packetSize - 8, id = 1;
            for (int at = 0; at == 0 || at < data.Length; at += room, id++)
            {
                int n = Math.Min(room, data.Length - at);
                bool last = at + n >= data.Length;
                // Bytes 4 and 5 of the header, the session id, stay zero in this stub, whereas SQL
                // Server fills them with the server process id.
                byte[] packet = new byte[n + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)(n + 8);
                packet[6] = (byte)id;
                Array.Copy(data, at, packet, 8, n);
                net.Write(packet, 0, packet.Length);
                if (last) break;
            }
        }

        /// <summary>PRELOGIN answer: version 15.0.2000, ENCRYPTION 0x02 (not supported), no
        /// instance, no MARS. Offsets and lengths are big-endian.</summary>
        static TdsWriter PreloginAnswer()
        {
            var w = new TdsWriter();
            var options = new (int token, byte[] data)[]
            {
                (0x00, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }), (0x01, new byte[] { 0x02 }), (0x02, new byte[] { 0 }), (0x04, new byte[] { 0 }),
            };
            int offset = options.Length * 5 + 1;
            foreach (var (token, data) in options)
            {
                w.U8(token);
                w.U8(offset >> 8); w.U8(offset);
                w.U8(data.Length >> 8); w.U8(data.Length);
                offset += data.Length;
            }
            w.U8(0xFF);
            foreach (var (_, data) in options) w.Raw(data);
            return w;
        }

        /// <summary>LOGIN7: opens the PostgreSQL connection with the client's user, password and
        /// database. A refused login answers with an ERROR and ends the connection.</summary>
        bool Login(byte[] m)
        {
            string Field(int at) => Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, at), 2 * BitConverter.ToUInt16(m, at + 2));
            int requested = BitConverter.ToInt32(m, 8);
            string user = Field(40), database = Field(68);
            byte[] pw = new byte[2 * BitConverter.ToUInt16(m, 46)];
            Array.Copy(m, BitConverter.ToUInt16(m, 44), pw, 0, pw.Length);
            for (int i = 0; i < pw.Length; i++)
            {
                int b = pw[i] ^ 0xA5;
                pw[i] = (byte)(((b << 4) | (b >> 4)) & 0xFF);
            }
            var csb = new NpgsqlConnectionStringBuilder
            {
                Host = PgHost, Port = PgPort, Username = user, Password = Encoding.Unicode.GetString(pw),
                Database = database == "" ? user : database, Pooling = false, ApplicationName = "sqlserver-stand-in",
            };
            var w = new TdsWriter();
            try
            {
                pg = new NpgsqlConnection(csb.ConnectionString);
                pg.Open();
            }
            catch (Exception e)
            {
                w.Error(18456, $"Login failed for user '{user}'. {e.Message}");
                w.Done(0xFD, 0x02, 0, 0);
                Send(w);
                return false;
            }
            int size = requested >= 512 && requested <= 32767 ? requested : 4096;
            w.EnvChange(1, csb.Database, "master");
            w.EnvChange(4, size.ToString(), packetSize.ToString());
            w.CollationChange();
            w.LoginAck();
            w.Done(0xFD, 0, 0, 0);
            Send(w);
            packetSize = size;
            return true;
        }

        /// <summary>RPC: only sp_executesql (proc id 10, or by name). Its first parameter is the
        /// statement, the second the declaration of the others (ignored), then the values.</summary>
        void ExecuteRpc(byte[] m)
        {
            var r = new TdsReader(m, BitConverter.ToInt32(m, 0));
            object[] values;
            var named = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            try
            {
                int nameLength = r.U16();
                string proc = nameLength == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "?") : r.Chars(nameLength);
                if (!proc.EndsWith("sp_executesql", StringComparison.OrdinalIgnoreCase))
                    throw new NotSupportedException($"The stand-in for SQL Server only runs sp_executesql, not '{proc}'.");
                r.U16();  // option flags
                var list = new List<object>();
                while (!r.AtEnd && r.Peek() != 0xFF && r.Peek() != 0x80)
                {
                    string name = r.Chars(r.U8());
                    r.U8();  // status flags
                    object value = r.Value();
                    if (list.Count >= 2) named[name.StartsWith("@") ? name : "@" + name] = value;
                    list.Add(value);
                }
                values = list.ToArray();
            }
            catch (Exception e)
            {
                var w = new TdsWriter();
                w.Error(50000, e.Message);
                w.ReturnStatus(1);
                w.Done(0xFE, 0x02, 0, 0);
                Send(w);
                return;
            }
            Execute(values.Length > 0 ? values[0] as string ?? "" : "", named, true);
        }

        /// <summary>Runs each statement of a batch on PostgreSQL and answers with its result set
        /// or row count. The first failing statement ends the batch with an ERROR.</summary>
        void Execute(string sql, IDictionary<string, object> parameters, bool rpc)
        {
            var w = new TdsWriter();
            int doneToken = rpc ? 0xFF : 0xFD;
            List<string> statements = TSql.Split(sql);
            bool failed = false;
            for (int i = 0; i < statements.Count && !failed; i++)
            {
                int more = rpc || i < statements.Count - 1 ? 0x01 : 0x00;
                string query = null;
                try
                {
                    query = TSql.Translate(statements[i], parameters);
                    Run(query, w, doneToken, more);
                }
                catch (Exception e)
                {
                    string message = e is PostgresException pe ? pe.MessageText : e.Message;
                    Console.Error.WriteLine($"error: {message}\n  in: {query ?? statements[i]}");
                    w.Error(50000, message);
                    failed = true;
                }
            }
            if (rpc)
            {
                w.ReturnStatus(failed ? 1 : 0);
                w.Done(0xFE, failed ? 0x02 : 0, 0, 0);
            }
            else if (failed || statements.Count == 0) w.Done(0xFD, failed ? 0x02 : 0, 0, 0);
            Send(w);
        }

        /// <summary>One statement: a result set (rows buffered first, so a failure while reading
        /// sends no half result) or the count of rows an INSERT, UPDATE or DELETE changed.</summary>
        void Run(string query, TdsWriter w, int doneToken, int more)
        {
            using var command = new NpgsqlCommand(query, pg);
            using NpgsqlDataReader reader = command.ExecuteReader();
            if (reader.FieldCount == 0)
            {
                int count = reader.RecordsAffected;
                string verb = query.TrimStart().Split(' ', '\t', '\r', '\n', '(')[0].ToUpperInvariant();
                int cmd = verb == "INSERT" ? 0xC3 : verb == "DELETE" ? 0xC4 : verb == "UPDATE" ? 0xC5 : 0;
                w.Done(doneToken, more | (count >= 0 ? 0x10 : 0), cmd, Math.Max(count, 0));
                return;
            }
            int n = reader.FieldCount;
            var names = new string[n];
            var kinds = new Kind[n];
            var scales = new int[n];
            for (int i = 0; i < n; i++)
            {
                names[i] = reader.GetName(i);
                Type t = reader.GetFieldType(i);
                // Columns of any type not named here, such as byte arrays or Guid, are described
                // as text in this stub, whereas SQL Server sends them with their own types.
                kinds[i] = t == typeof(short) || t == typeof(int) || t == typeof(byte) ? Kind.Int
                         : t == typeof(long) ? Kind.BigInt
                         : t == typeof(decimal) ? Kind.Decimal
                         : t == typeof(DateTime) ? Kind.DateTime
                         : t == typeof(bool) ? Kind.Bit
                         : t == typeof(double) || t == typeof(float) ? Kind.Float
                         : Kind.Text;
            }
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var values = new object[n];
                reader.GetValues(values);
                for (int i = 0; i < n; i++)
                    if (kinds[i] == Kind.Decimal && values[i] is decimal d) scales[i] = Math.Max(scales[i], TdsWriter.ScaleOf(d));
                rows.Add(values);
            }
            w.ColMetadata(names, kinds, scales);
            foreach (object[] row in rows) w.Row(row, kinds, scales);
            w.Done(doneToken, more | 0x10, 0xC1, rows.Count);
        }
    }
}
