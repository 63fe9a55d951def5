// Stand-in for SQL Server, used only for running and testing the program here; it is not part of the program.
// One client connection: TDS packets (MS-TDS 2.2.3), PRELOGIN, LOGIN7, SQL batch, RPC sp_executesql,
// transaction manager requests and attention. The SQL itself is run by SqlEngine (SQLite).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
    public sealed class TdsSession
    {
        const byte PktSqlBatch = 1, PktRpc = 3, PktReply = 4, PktAttention = 6, PktTransaction = 14, PktLogin7 = 16, PktPrelogin = 18;
        const byte StatusEom = 0x01, StatusResetConnection = 0x08;

        static readonly Encoding Ansi;
        static TdsSession()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Ansi = Encoding.GetEncoding(1252);
        }

        readonly TcpClient client;
        readonly string dataDir;
        readonly int spid;
        Stream stream;
        int packetSize = 4096;
        byte packetId;
        SqlEngine engine;
        long transactionId;
        static long transactionCounter;

        public TdsSession(TcpClient client, string dataDir, int spid)
        {
            this.client = client;
            this.dataDir = dataDir;
            this.spid = spid;
        }

        public void Run()
        {
            try
            {
                client.NoDelay = true;
                stream = client.GetStream();
                while (true)
                {
                    byte type, status;
                    byte[] payload = ReadMessage(out type, out status);
                    if (payload == null) break;
                    if (!Handle(type, status, payload)) break;
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            catch (Exception e) { Console.Error.WriteLine("session " + spid + ": " + e); }
            finally
            {
                try { engine?.Dispose(); } catch (Exception) { }
                client.Close();
            }
        }

        // ---- packets ----

        byte[] ReadMessage(out byte type, out byte status)
        {
            type = 0; status = 0;
            var body = new MemoryStream();
            bool first = true;
            while (true)
            {
                byte[] header = ReadExact(8);
                if (header == null) return null;
                int length = (header[2] << 8) | header[3];
                if (first) { type = header[0]; status = header[1]; first = false; }
                byte[] data = ReadExact(length - 8);
                if (data == null) return null;
                body.Write(data, 0, data.Length);
                if ((header[1] & StatusEom) != 0) return body.ToArray();
            }
        }

        byte[] ReadExact(int n)
        {
            byte[] b = new byte[n];
            int got = 0;
            while (got < n)
            {
                int r = stream.Read(b, got, n - got);
                if (r <= 0) return null;
                got += r;
            }
            return b;
        }

        void Send(byte[] data)
        {
            int max = packetSize - 8, offset = 0;
            var all = new MemoryStream();
            do
            {
                int len = Math.Min(max, data.Length - offset);
                bool last = offset + len >= data.Length;
                all.WriteByte(PktReply);
                all.WriteByte(last ? StatusEom : (byte)0);
                all.WriteByte((byte)((len + 8) >> 8));
                all.WriteByte((byte)(len + 8));
                all.WriteByte((byte)(spid >> 8));
                all.WriteByte((byte)spid);
                all.WriteByte(++packetId);
                all.WriteByte(0);
                all.Write(data, offset, len);
                offset += len;
            } while (offset < data.Length);
            all.WriteTo(stream);
            stream.Flush();
        }

        // ---- requests ----

        bool Handle(byte type, byte status, byte[] payload)
        {
            switch (type)
            {
                case PktPrelogin:
                    Send(PreloginReply());
                    return true;
                case PktLogin7:
                    return Login(payload);
                case PktAttention:
                {
                    var w = new TdsWriter();
                    w.Done(0xFD, TdsWriter.DoneAttn, 0, 0);
                    Send(w.ToArray());
                    return true;
                }
                case PktSqlBatch:
                case PktRpc:
                case PktTransaction:
                {
                    if (engine == null) return false;
                    var w = new TdsWriter();
                    // The reset only rolls back an open transaction. SQLite temp tables and other
                    // connection state remain, whereas SQL Server's connection reset also drops
                    // temporary objects and restores session settings.
                    if ((status & StatusResetConnection) != 0)
                    {
                        // A pooled connection handed out again: end what the previous user left open.
                        try { engine.Rollback(); } catch (Exception) { }
                        transactionId = 0;
                        w.EnvChangeBytes(18, new byte[0], new byte[0]);
                    }
                    var r = new Reader(payload);
                    r.SkipAllHeaders();
                    if (type == PktSqlBatch) Batch(w, r.UnicodeRest());
                    else if (type == PktRpc) Rpc(w, r);
                    else Transaction(w, r);
                    Send(w.ToArray());
                    return true;
                }
                default:
                    return false;
            }
        }

        static byte[] PreloginReply()
        {
            // Options: VERSION, ENCRYPTION (not supported), INSTOPT (accepted), THREADID, MARS (off).
            byte[][] values =
            {
                new byte[] { 15, 0, 0x07, 0xD0, 0, 0 },
                new byte[] { 0x02 },
                new byte[] { 0x00 },
                new byte[] { 0, 0, 0, 0 },
                new byte[] { 0x00 },
            };
            // ENCRYPTION is answered 0x02 (not supported), so a client whose connection string
            // requires encryption cannot connect, where SQL Server would negotiate TLS.
            var w = new TdsWriter();
            int offset = values.Length * 5 + 1;
            for (int i = 0; i < values.Length; i++)
            {
                w.U8(i);
                w.U8(offset >> 8); w.U8(offset);
                w.U8(values[i].Length >> 8); w.U8(values[i].Length);
                offset += values[i].Length;
            }
            w.U8(0xFF);
            foreach (byte[] v in values) w.Bytes(v);
            return w.ToArray();
        }

        bool Login(byte[] p)
        {
            // Only the requested packet size and the database name are read from LOGIN7. The user
            // name and password are never checked, so any login succeeds if the catalogue file
            // exists. An empty database name fails with 4060 instead of opening a default
            // database.
            int requested = BitConverter.ToInt32(p, 8);
            int ib = BitConverter.ToUInt16(p, 68), cch = BitConverter.ToUInt16(p, 70);
            string database = Encoding.Unicode.GetString(p, ib, cch * 2);
            var w = new TdsWriter();
            string path = FindCatalogue(database);
            if (path != null)
            {
                try { engine = new SqlEngine(path); }
                catch (Exception e) { Console.Error.WriteLine("open " + path + ": " + e.Message); engine = null; }
            }
            if (engine == null)
            {
                w.Error(4060, 11, "Cannot open database \"" + database + "\" requested by the login. The login failed.");
                w.Done(0xFD, TdsWriter.DoneError, 0, 0);
                Send(w.ToArray());
                return false;
            }
            int size = requested == 0 ? 4096 : Math.Max(512, Math.Min(32767, requested));
            w.EnvChangeString(1, database, "master");
            w.EnvChangeCollation();
            w.LoginAck();
            w.EnvChangeString(4, size.ToString(CultureInfo.InvariantCulture), packetSize.ToString(CultureInfo.InvariantCulture));
            w.Done(0xFD, TdsWriter.DoneFinal, 0, 0);
            Send(w.ToArray());
            packetSize = size;
            return true;
        }

        string FindCatalogue(string database)
        {
            if (string.IsNullOrEmpty(database) || database.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) return null;
            string path = Path.Combine(dataDir, database + ".db");
            if (File.Exists(path)) return path;
            if (!Directory.Exists(dataDir)) return null;
            foreach (string f in Directory.GetFiles(dataDir, "*.db"))
                if (string.Equals(Path.GetFileNameWithoutExtension(f), database, StringComparison.OrdinalIgnoreCase)) return f;
            return null;
        }

        void Batch(TdsWriter w, string sql) => WriteResults(w, engine.Execute(sql, new Dictionary<string, object>()), false);

        void Rpc(TdsWriter w, Reader r)
        {
            int nameLen = r.U16();
            string proc = null;
            int procId = 0;
            if (nameLen == 0xFFFF) procId = r.U16();
            else proc = r.Unicode(nameLen);
            r.U16(); // option flags
            var values = new List<KeyValuePair<string, object>>();
            try
            {
                while (!r.End && r.Peek() != 0x80 && r.Peek() != 0xFF && r.Peek() != 0xFE)
                {
                    string name = r.BVarChar();
                    r.U8(); // status flags
                    values.Add(new KeyValuePair<string, object>(name, r.TypedValue()));
                }
            }
            catch (Exception e)
            {
                RpcError(w, 50000, "Bad parameter: " + e.Message);
                return;
            }
            // sp_executesql is the only procedure that runs. Any other procedure name or id,
            // including ones that exist on a real server, fails with 2812.
            bool executeSql = procId == 10 || (proc != null && (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase)
                                                               || proc.EndsWith(".sp_executesql", StringComparison.OrdinalIgnoreCase)));
            if (!executeSql || values.Count == 0 || !(values[0].Value is string))
            {
                RpcError(w, 2812, "Could not find stored procedure '" + (proc ?? "#" + procId) + "'.");
                return;
            }
            var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            // The second value, the declaration string, is skipped without being parsed. Declared
            // types and OUTPUT markers have no effect, and no output parameter values are sent
            // back.
            for (int i = 2; i < values.Count; i++)
            {
                string name = values[i].Key.StartsWith("@") ? values[i].Key : "@" + values[i].Key;
                parameters[name] = values[i].Value;
            }
            WriteResults(w, engine.Execute((string)values[0].Value, parameters), true);
        }

        static void RpcError(TdsWriter w, int number, string message)
        {
            w.Error(number, 16, message);
            w.Done(0xFE, TdsWriter.DoneError, 0, 0);
        }

        // Each statement: its rows, then DONE (batch) or DONEINPROC (inside sp_executesql); the first error ends it.
        static void WriteResults(TdsWriter w, List<StatementResult> results, bool inProc)
        {
            byte doneToken = inProc ? (byte)0xFF : (byte)0xFD;
            for (int i = 0; i < results.Count; i++)
            {
                StatementResult res = results[i];
                if (res.ErrorNumber == 0)
                {
                    var part = new TdsWriter();
                    try
                    {
                        if (res.Columns != null)
                        {
                            part.ColMetadata(res.Columns);
                            foreach (object[] row in res.Rows) part.Row(res.Columns, row);
                        }
                        bool more = inProc || i < results.Count - 1;
                        ushort status = (ushort)((more ? TdsWriter.DoneMore : 0) | (res.RowCount >= 0 ? TdsWriter.DoneCount : 0));
                        part.Done(doneToken, status, res.CurCmd, Math.Max(0, res.RowCount));
                        w.Append(part);
                        continue;
                    }
                    catch (Exception e)
                    {
                        res = new StatementResult { ErrorNumber = 50000, ErrorMessage = "Conversion failed: " + e.Message };
                    }
                }
                w.Error(res.ErrorNumber, 16, res.ErrorMessage);
                w.Done(inProc ? (byte)0xFE : (byte)0xFD, TdsWriter.DoneError, 0, 0);
                return;
            }
            if (inProc)
            {
                w.ReturnStatus(0);
                w.Done(0xFE, TdsWriter.DoneFinal, 0, 0);
            }
            else if (results.Count == 0)
                w.Done(0xFD, TdsWriter.DoneFinal, 0, 0);
        }

        void Transaction(TdsWriter w, Reader r)
        {
            int request = r.U16();
            try
            {
                switch (request)
                {
                    case 5: // TM_BEGIN_XACT: isolation level, name
                        // The isolation level and transaction name are read and ignored. Every
                        // transaction is SQLite's BEGIN IMMEDIATE, which holds the write lock for
                        // its whole length.
                        r.U8();
                        r.BVarChar();
                        BeginTransaction(w);
                        break;
                    case 7: // TM_COMMIT_XACT: name, flags [isolation, name]
                    case 8: // TM_ROLLBACK_XACT
                        r.BVarChar();
                        int flags = r.End ? 0 : r.U8();
                        if (request == 7) engine.Commit(); else engine.Rollback();
                        w.EnvChangeBytes(request == 7 ? 9 : 10, new byte[0], BitConverter.GetBytes(transactionId));
                        transactionId = 0;
                        if ((flags & 1) != 0) BeginTransaction(w);
                        break;
                    case 9: // TM_SAVE_XACT: accepted, no savepoint kept
                        break;
                    default:
                        w.Error(50000, 16, "Transaction manager request " + request + " is not supported.");
                        w.Done(0xFD, TdsWriter.DoneError, 0, 0);
                        return;
                }
            }
            catch (Microsoft.Data.Sqlite.SqliteException e)
            {
                w.Error(50000, 16, SqlEngine.Message(e));
                w.Done(0xFD, TdsWriter.DoneError, 0, 0);
                return;
            }
            w.Done(0xFD, TdsWriter.DoneFinal, 0, 0);
        }

        void BeginTransaction(TdsWriter w)
        {
            engine.Begin();
            transactionId = System.Threading.Interlocked.Increment(ref transactionCounter);
            w.EnvChangeBytes(8, BitConverter.GetBytes(transactionId), new byte[0]);
        }

        // ---- reading request payloads ----

        sealed class Reader
        {
            readonly byte[] b;
            int pos;
            public Reader(byte[] b) { this.b = b; }
            public bool End => pos >= b.Length;
            public int Peek() => b[pos];
            public int U8() => b[pos++];
            public int U16() { int v = b[pos] | (b[pos + 1] << 8); pos += 2; return v; }
            public int I32() { int v = BitConverter.ToInt32(b, pos); pos += 4; return v; }
            public byte[] Take(int n) { byte[] r = new byte[n]; Buffer.BlockCopy(b, pos, r, 0, n); pos += n; return r; }
            public string Unicode(int chars) { string s = Encoding.Unicode.GetString(b, pos, chars * 2); pos += chars * 2; return s; }
            public string BVarChar() => Unicode(U8());
            public string UnicodeRest() => Unicode((b.Length - pos) / 2);

            public void SkipAllHeaders()
            {
                if (b.Length < 4) return;
                int total = BitConverter.ToInt32(b, 0);
                if (total >= 4 && total <= b.Length) pos = total; // the transaction descriptor is in there; the session knows it
            }

            long Unsigned(int n) { long v = 0; for (int i = 0; i < n; i++) v |= (long)b[pos + i] << (8 * i); pos += n; return v; }

            long SignedInt(int n)
            {
                switch (n)
                {
                    case 1: return U8();
                    case 2: { short v = BitConverter.ToInt16(b, pos); pos += 2; return v; }
                    case 4: return I32();
                    default: { long v = BitConverter.ToInt64(b, pos); pos += 8; return v; }
                }
            }

            double Float(int n)
            {
                double v = n == 4 ? BitConverter.ToSingle(b, pos) : BitConverter.ToDouble(b, pos);
                pos += n;
                return v;
            }

            string DateTimeValue(int n)
            {
                DateTime d;
                if (n == 4)
                {
                    int days = U16(), minutes = U16();
                    d = new DateTime(1900, 1, 1).AddDays(days).AddMinutes(minutes);
                }
                else
                {
                    int days = I32();
                    long ticks = (uint)I32();
                    d = new DateTime(1900, 1, 1).AddDays(days).AddTicks((long)Math.Round(ticks * (TimeSpan.TicksPerSecond / 300.0)));
                }
                return SqlEngine.FormatDate(d);
            }

            double Money(int n)
            {
                long v = n == 4 ? I32() : ((long)I32() << 32) | (uint)I32();
                // money and smallmoney parameters end as double, so they are not kept exact as in
                // SQL Server.
                return (double)(v / 10000m);
            }

            DateTime Date3() => new DateTime(1, 1, 1).AddDays(Unsigned(3));

            TimeSpan Time(int scale, int n)
            {
                long units = Unsigned(n);
                for (int i = scale; i < 7; i++) units *= 10;
                return TimeSpan.FromTicks(units);
            }

            byte[] Plp()
            {
                ulong total = (ulong)BitConverter.ToInt64(b, pos);
                pos += 8;
                if (total == ulong.MaxValue) return null;
                var ms = new MemoryStream();
                while (true)
                {
                    int chunk = I32();
                    if (chunk == 0) break;
                    ms.Write(b, pos, chunk);
                    pos += chunk;
                }
                return ms.ToArray();
            }

            // TYPE_INFO then the value (MS-TDS 2.2.5.4, 2.2.6.6), as the value SQLite is given.
            public object TypedValue()
            {
                int type = U8();
                int len;
                switch (type)
                {
                    case 0x30: return SignedInt(1);
                    case 0x34: return SignedInt(2);
                    case 0x38: return SignedInt(4);
                    case 0x7F: return SignedInt(8);
                    case 0x32: return (long)(U8() != 0 ? 1 : 0);
                    case 0x3B: return Float(4);
                    case 0x3E: return Float(8);
                    case 0x3A: return DateTimeValue(4);
                    case 0x3D: return DateTimeValue(8);
                    case 0x7A: return Money(4);
                    case 0x3C: return Money(8);
                    case 0x26: U8(); len = U8(); return len == 0 ? null : (object)SignedInt(len);
                    case 0x68: U8(); len = U8(); return len == 0 ? null : (object)(long)(U8() != 0 ? 1 : 0);
                    case 0x6D: U8(); len = U8(); return len == 0 ? null : (object)Float(len);
                    case 0x6F: U8(); len = U8(); return len == 0 ? null : DateTimeValue(len);
                    case 0x6E: U8(); len = U8(); return len == 0 ? null : (object)Money(len);
                    case 0x6A: case 0x6C: case 0x37: case 0x3F:
                    {
                        U8(); U8();
                        int scale = U8();
                        len = U8();
                        if (len == 0) return null;
                        bool positive = U8() == 1;
                        var mag = new BigInteger(Take(len - 1), isUnsigned: true);
                        decimal d = (decimal)mag / (decimal)BigInteger.Pow(10, scale);
                        // decimal and numeric parameters become double, so values with more than
                        // about 15 significant digits lose precision, while SQL Server keeps them
                        // exact.
                        return (double)(positive ? d : -d);
                    }
                    case 0x24: U8(); len = U8(); return len == 0 ? null : new Guid(Take(16)).ToString();
                    case 0x28: len = U8(); return len == 0 ? null : SqlEngine.FormatDate(Date3());
                    case 0x29:
                    {
                        int scale = U8();
                        len = U8();
                        return len == 0 ? null : Time(scale, len).ToString("c", CultureInfo.InvariantCulture);
                    }
                    case 0x2A:
                    {
                        int scale = U8();
                        len = U8();
                        if (len == 0) return null;
                        TimeSpan t = Time(scale, len - 3);
                        return SqlEngine.FormatDate(Date3() + t);
                    }
                    case 0x2B:
                    {
                        int scale = U8();
                        len = U8();
                        if (len == 0) return null;
                        TimeSpan t = Time(scale, len - 5);
                        DateTime utc = Date3() + t;
                        short offset = (short)U16();
                        // The offset is applied and then dropped, so a datetimeoffset parameter
                        // reaches SQLite as plain datetime text.
                        return SqlEngine.FormatDate(utc.AddMinutes(offset));
                    }
                    case 0xE7: case 0xEF: case 0xA7: case 0xAF:
                    {
                        int max = U16();
                        pos += 5; // collation
                        Encoding enc = type == 0xE7 || type == 0xEF ? Encoding.Unicode : Ansi;
                        byte[] data;
                        if (max == 0xFFFF) data = Plp();
                        else { len = U16(); data = len == 0xFFFF ? null : Take(len); }
                        return data == null ? null : enc.GetString(data);
                    }
                    case 0xA5: case 0xAD:
                    {
                        int max = U16();
                        if (max == 0xFFFF) return Plp();
                        len = U16();
                        return len == 0xFFFF ? null : Take(len);
                    }
                    case 0x63: case 0x23: case 0x22:
                    {
                        I32();
                        if (type != 0x22) pos += 5;
                        len = I32();
                        if (len < 0) return null;
                        byte[] data = Take(len);
                        return type == 0x63 ? Encoding.Unicode.GetString(data) : type == 0x23 ? (object)Ansi.GetString(data) : data;
                    }
                    default:
                        // Types not listed here, such as xml, sql_variant or table-valued
                        // parameters, throw. The whole RPC then answers error 50000 "Bad
                        // parameter", where SQL Server would accept them.
                        throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported.");
                }
            }
        }
    }
}
