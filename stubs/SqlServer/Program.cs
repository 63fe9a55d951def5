// Stand-in for SQL Server, used only for running and testing the program here; it is not part of the program.
// It speaks enough TDS 7.4 for System.Data.SqlClient and hands the SQL to SQLite (one file per catalogue).
//
//   SqlServer create <dataDir> <catalogue> <script.sql>   (re)creates <dataDir>/<catalogue>.db and runs the script
//   SqlServer serve <dataDir>                            TCP 127.0.0.1:1433 (TDS) and UDP 127.0.0.1:1434 (SSRP)
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 4 && args[0] == "create")
            {
                Create(args[1], args[2], args[3]);
                return 0;
            }
            if (args.Length == 2 && args[0] == "serve")
            {
                Serve(args[1]);
                return 0;
            }
            Console.Error.WriteLine("usage: SqlServer create <dataDir> <catalogue> <script.sql> | serve <dataDir>");
            return 2;
        }

        static void Create(string dataDir, string catalogue, string scriptPath)
        {
            Directory.CreateDirectory(dataDir);
            string db = Path.Combine(dataDir, catalogue + ".db");
            foreach (string f in new[] { db, db + "-wal", db + "-shm" })
                if (File.Exists(f)) File.Delete(f);
            string script = SqlEngine.RewriteDateLiterals(File.ReadAllText(scriptPath));
            using (var cn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = db, Pooling = false }.ToString()))
            {
                cn.Open();
                using (var cmd = cn.CreateCommand())
                {
                    cmd.CommandText = "PRAGMA journal_mode=WAL";
                    cmd.ExecuteNonQuery();
                    using (var tx = cn.BeginTransaction())
                    {
                        cmd.Transaction = tx;
                        cmd.CommandText = script;
                        cmd.ExecuteNonQuery();
                        tx.Commit();
                    }
                }
            }
        }

        static void Serve(string dataDir)
        {
            // The listener accepts connections only on the loopback address, so clients on other
            // machines cannot connect, unlike SQL Server, which listens on its configured
            // addresses.
            var listener = new TcpListener(IPAddress.Loopback, 1433);
            listener.Start();
            var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 1434));
            new Thread(() => Ssrp(udp)) { IsBackground = true }.Start();
            Console.WriteLine("listening");
            Console.Out.Flush();
            int spid = 50;
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                int id = Interlocked.Increment(ref spid);
                new Thread(() => new TdsSession(client, dataDir, id).Run()) { IsBackground = true }.Start();
            }
        }

        // SSRP (MC-SQLR): answer every instance name with the TCP port 1433.
        static void Ssrp(UdpClient udp)
        {
            while (true)
            {
                try
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] req = udp.Receive(ref from);
                    if (req.Length == 0) continue;
                    string instance;
                    if (req[0] == 0x04) // CLNT_UCAST_INST: instance name, MBCS, zero-terminated
                    {
                        int end = Array.IndexOf(req, (byte)0, 1);
                        instance = Encoding.ASCII.GetString(req, 1, (end < 0 ? req.Length : end) - 1);
                    }
                    else if (req[0] == 0x02 || req[0] == 0x03) // CLNT_BCAST_EX / CLNT_UCAST_EX
                        instance = "MSSQLSERVER";
                    else
                        continue;
                    // Every requested instance name gets this reply with the same fixed version
                    // and port 1433, even a name that nothing hosts. The SQL Server Browser sends
                    // no reply for an instance it does not have.
                    string data = "ServerName;" + Environment.MachineName + ";InstanceName;" + instance +
                                  ";IsClustered;No;Version;15.0.2000.5;tcp;1433;;";
                    byte[] body = Encoding.ASCII.GetBytes(data);
                    byte[] resp = new byte[3 + body.Length];
                    resp[0] = 0x05; // SVR_RESP
                    resp[1] = (byte)(body.Length & 0xFF);
                    resp[2] = (byte)(body.Length >> 8);
                    Buffer.BlockCopy(body, 0, resp, 3, body.Length);
                    udp.Send(resp, resp.Length, from);
                }
                catch (SocketException)
                {
                }
            }
        }
    }
}
