// Stand-in for SQL Server (instance MULTIMARKER2010), which can't run here. It answers Mono's
// System.Data.SqlClient on 127.0.0.1 only: the SQL Server Browser on UDP 1434 gives the port of
// the instance, which speaks TDS 7.4 on TCP, and the SQL runs in one SQLite database in memory
// (Mono.Data.Sqlite), with the few T-SQL pieces that the library's callers use translated.
// Usage: mono SqlServerStandIn.exe schema.sql [more.sql ...]   (batches are split on GO lines)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public static class Program
    {
        const string cnInstance = "MULTIMARKER2010";
        static readonly byte[] xCollation = { 0x11, 0x04, 0xD0, 0x00, 0x00 };
        static readonly object xLock = new object();
        static SqliteConnection xDb;

        public static void Main(string[] args)
        {
            xDb = new SqliteConnection("Data Source=:memory:");
            xDb.Open();
            xExec("create table sys_procedures (name text);" +
                  "create temp view sysobjects as select name from main.sqlite_master where type in ('table', 'view') and name <> 'sys_procedures' union all select name from sys_procedures;" +
                  "create temp view sysindexes as select name from main.sqlite_master where type = 'index';");
            foreach (string file in args)
            {
                foreach (string batch in Regex.Split(File.ReadAllText(file), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    if (batch.Trim() != "") xExec(batch);
                }
            }

            TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 1434));
            new Thread(() => xBrowser(udp, port)) { IsBackground = true }.Start();
            Console.WriteLine("ready: {0} on 127.0.0.1, tcp {1}", cnInstance, port);
            while (true)
            {
                TcpClient client = tcp.AcceptTcpClient();
                new Thread(() => xSession(client)) { IsBackground = true }.Start();
            }
        }

        static void xExec(string sql)
        {
            using (SqliteCommand cm = new SqliteCommand(sql, xDb))
            {
                cm.ExecuteNonQuery();
            }
        }

        /// <summary>SQL Server Browser: 04 + instance name + 00 asks for the port of that instance.</summary>
        static void xBrowser(UdpClient udp, int port)
        {
            while (true)
            {
                IPEndPoint from = null;
                byte[] q = udp.Receive(ref from);
                if (q.Length < 2 || q[0] != 0x04) continue;
                string name = Encoding.ASCII.GetString(q, 1, q.Length - 1).TrimEnd('\0');
                if (!name.Equals(cnInstance, StringComparison.OrdinalIgnoreCase)) continue;

                // The version here is fixed text, while SQL Server's Browser reports the version
                // of the running instance.
                byte[] text = Encoding.ASCII.GetBytes(string.Format(
                    "ServerName;{0};InstanceName;{1};IsClustered;No;Version;11.0.2100.60;tcp;{2};;", Environment.MachineName, cnInstance, port));
                byte[] reply = new byte[text.Length + 3];
                reply[0] = 0x05;
                reply[1] = (byte)text.Length;
                reply[2] = (byte)(text.Length >> 8);
                Buffer.BlockCopy(text, 0, reply, 3, text.Length);
                udp.Send(reply, reply.Length, from);
            }
        }

        static void xSession(TcpClient client)
        {
            string login = "";
            try
            {
                using (client)
                using (NetworkStream ns = client.GetStream())
                {
                    int type;
                    byte[] m;
                    while ((m = xReadMessage(ns, out type)) != null)
                    {
                        MemoryStream ms = new MemoryStream();
                        BinaryWriter w = new BinaryWriter(ms);
                        switch (type)
                        {
                            case 0x12: xPrelogin(w); break;
                            case 0x10: login = xLogin(m, w); break;
                            case 0x01: xBatch(m, w, login); break;
                            case 0x03: xRpc(m, w, login); break;
                        }
                        xSend(ns, ms.ToArray());
                    }
                }
            }
            catch (IOException)
            {
            }
        }

        /// <summary>Joins the packets of one message: 8-byte headers, the last one with status bit 0x01.</summary>
        static byte[] xReadMessage(Stream s, out int type)
        {
            MemoryStream body = new MemoryStream();
            byte[] h = new byte[8];
            type = 0;
            while (true)
            {
                if (!xReadFull(s, h)) return null;
                type = h[0];
                byte[] data = new byte[((h[2] << 8) | h[3]) - 8];
                if (!xReadFull(s, data)) return null;
                body.Write(data, 0, data.Length);
                if ((h[1] & 0x01) != 0) return body.ToArray();
            }
        }

        static bool xReadFull(Stream s, byte[] buf)
        {
            int off = 0;
            while (off < buf.Length)
            {
                int n = s.Read(buf, off, buf.Length - off);
                if (n <= 0) return false;
                off += n;
            }
            return true;
        }

        /// <summary>Sends a reply as tabular-result packets no longer than 4096 bytes.</summary>
        static void xSend(Stream s, byte[] data)
        {
            const int max = 4096 - 8;
            int off = 0;
            byte id = 1;
            do
            {
                int n = Math.Min(max, data.Length - off);
                byte[] p = new byte[n + 8];
                p[0] = 0x04;
                p[1] = (byte)(off + n == data.Length ? 0x01 : 0x00);
                p[2] = (byte)((n + 8) >> 8);
                p[3] = (byte)(n + 8);
                p[6] = id++;
                Buffer.BlockCopy(data, off, p, 8, n);
                s.Write(p, 0, n + 8);
                off += n;
            } while (off < data.Length);
        }

        /// <summary>VERSION, ENCRYPTION not supported (02), INSTOPT 00, empty THREADID, MARS 00.</summary>
        static void xPrelogin(BinaryWriter w)
        {
            byte[][] values = { new byte[] { 11, 0, 0x08, 0x34, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[0], new byte[] { 0x00 } };
            int off = values.Length * 5 + 1;
            for (int i = 0; i < values.Length; i++)
            {
                w.Write((byte)i);
                w.Write((byte)(off >> 8));
                w.Write((byte)off);
                w.Write((byte)0);
                w.Write((byte)values[i].Length);
                off += values[i].Length;
            }
            w.Write((byte)0xFF);
            foreach (byte[] v in values) w.Write(v);
        }

        /// <summary>Takes any user and password; returns the user name for SUSER_SNAME().</summary>
        static string xLogin(byte[] m, BinaryWriter w)
        {
            string user = Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, 40), BitConverter.ToUInt16(m, 42) * 2);

            xToken(w, 0xAD, b =>
            {
                b.Write((byte)0x01);
                b.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                xBVarChar(b, "SqlServerStandIn");
                b.Write(new byte[] { 11, 0, 0x08, 0x34 });
            });
            xToken(w, 0xE3, b =>
            {
                b.Write((byte)0x07);
                b.Write((byte)xCollation.Length);
                b.Write(xCollation);
                b.Write((byte)0x00);
            });
            xDone(w, 0xFD, 0x00, 0);
            return user;
        }

        static void xBatch(byte[] m, BinaryWriter w, string login)
        {
            int p = BitConverter.ToInt32(m, 0);
            string sql = Encoding.Unicode.GetString(m, p, m.Length - p);
            xRun(w, sql, new Dictionary<string, object>(), login, 0xFD);
        }

        /// <summary>
        /// sp_executesql: the statement, its declarations, then the named values, which are bound
        /// to SQLite's own @name parameters.
        /// </summary>
        static void xRpc(byte[] m, BinaryWriter w, string login)
        {
            string sql = null;
            Dictionary<string, object> values = new Dictionary<string, object>();
            try
            {
                // The requested procedure's id is skipped unread, so every RPC is taken for
                // sp_executesql; SQL Server runs whichever procedure the request names.
                int p = BitConverter.ToInt32(m, 0) + 4 + 2;
                for (int i = 0; p < m.Length; i++)
                {
                    string name = Encoding.Unicode.GetString(m, p + 1, m[p] * 2);
                    p += 1 + m[p] * 2 + 1;
                    // Only nvarchar parameters are read, and any other type fails the whole call;
                    // SQL Server takes parameters of every type.
                    if (m[p] != 0xE7) throw new NotSupportedException(string.Format("パラメータの型 0x{0:X2} には対応していません。", m[p]));
                    int len = BitConverter.ToUInt16(m, p + 8);
                    p += 10;
                    object v = DBNull.Value;
                    if (len != 0xFFFF)
                    {
                        v = Encoding.Unicode.GetString(m, p, len);
                        p += len;
                    }
                    if (i == 0) sql = (string)v;
                    else if (i > 1) values[name] = v;
                }
            }
            catch (Exception ex)
            {
                xError(w, ex.Message, 0xFF);
                sql = null;
            }
            if (sql != null) xRun(w, sql, values, login, 0xFF);
            w.Write((byte)0x79);
            w.Write(0);
            xDone(w, 0xFE, 0x00, 0);
        }

        /// <summary>
        /// Runs one request under the one lock; each result set ends in a DONE with its row count,
        /// a request without one in a DONE with the rows changed. doneToken is DONE (FD) for a
        /// batch, DONEINPROC (FF) inside an RPC, where more always follows.
        /// </summary>
        static void xRun(BinaryWriter w, string sql, Dictionary<string, object> values, string login, byte doneToken)
        {
            ushort more = (ushort)(doneToken == 0xFF ? 0x01 : 0x00);
            // One lock over one in-memory database makes the requests of all sessions run one
            // after another; SQL Server runs sessions side by side.
            lock (xLock)
            {
                List<Result> results = new List<Result>();
                int changed;
                try
                {
                    using (SqliteCommand cm = new SqliteCommand(xTranslate(sql, values, login), xDb))
                    {
                        foreach (KeyValuePair<string, object> v in values) cm.Parameters.AddWithValue(v.Key, v.Value);
                        using (SqliteDataReader rd = cm.ExecuteReader())
                        {
                            do
                            {
                                if (rd.FieldCount > 0) results.Add(new Result(rd));
                            } while (rd.NextResult());
                            changed = rd.RecordsAffected;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Result sets read before the failure are dropped, as nothing has been written
                    // yet; SQL Server sends those that completed before the error.
                    xError(w, ex.Message, doneToken);
                    return;
                }

                for (int i = 0; i < results.Count; i++)
                {
                    results[i].doWrite(w);
                    xDone(w, doneToken, (ushort)(0x10 | (i < results.Count - 1 ? 0x01 : more)), results[i].Rows.Count, 0xC1);
                }
                if (results.Count == 0)
                {
                    xDone(w, doneToken, (ushort)((changed >= 0 ? 0x10 : 0x00) | more), Math.Max(changed, 0));
                }
            }
        }

        /// <summary>
        /// The T-SQL that SQLite lacks: isnull( is ifnull( there, SUSER_SNAME() is the login name,
        /// sp_stored_procedures lists the recorded procedures of a name, and create procedure
        /// records the name (its body is not run). sysobjects and sysindexes are views.
        /// </summary>
        static string xTranslate(string sql, Dictionary<string, object> values, string login)
        {
            Match m = Regex.Match(sql, @"^\s*create\s+proc(edure)?\s+\[?([^\s\]\(]+)", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                values["@sys_procedure_name"] = m.Groups[2].Value;
                return "insert into sys_procedures (name) values (@sys_procedure_name)";
            }
            m = Regex.Match(sql, @"^\s*(exec\s+)?sp_stored_procedures\s+@sp_name\s*=\s*(\S+)", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                // The reply has only a PROCEDURE_NAME column and compares the name by equality;
                // SQL Server's procedure returns more columns and takes @sp_name as a pattern.
                return "select name as PROCEDURE_NAME from sys_procedures where name = " + m.Groups[2].Value;
            }
            sql = Regex.Replace(sql, @"\bisnull\s*\(", "ifnull(", RegexOptions.IgnoreCase);
            if (Regex.IsMatch(sql, @"\bSUSER_SNAME\s*\(\s*\)", RegexOptions.IgnoreCase))
            {
                values["@sys_login"] = login;
                sql = Regex.Replace(sql, @"\bSUSER_SNAME\s*\(\s*\)", "@sys_login", RegexOptions.IgnoreCase);
            }
            return sql;
        }

        /// <summary>ERROR (class 16) with SQLite's message, then a DONE with the error bit.</summary>
        static void xError(BinaryWriter w, string message, byte doneToken)
        {
            xToken(w, 0xAA, b =>
            {
                b.Write(50000);
                b.Write((byte)1);
                b.Write((byte)16);
                b.Write((ushort)message.Length);
                b.Write(Encoding.Unicode.GetBytes(message));
                xBVarChar(b, cnInstance);
                xBVarChar(b, "");
                b.Write(1);
            });
            xDone(w, doneToken, (ushort)(doneToken == 0xFF ? 0x03 : 0x02), 0);
        }

        /// <summary>The client takes the count of a DONE as rows changed unless its command is SELECT (C1).</summary>
        static void xDone(BinaryWriter w, byte token, ushort status, long count, ushort command = 0)
        {
            w.Write(token);
            w.Write(status);
            w.Write(command);
            w.Write(count);
        }

        static void xToken(BinaryWriter w, byte token, Action<BinaryWriter> body)
        {
            MemoryStream ms = new MemoryStream();
            body(new BinaryWriter(ms));
            w.Write(token);
            w.Write((ushort)ms.Length);
            w.Write(ms.ToArray());
        }

        static void xBVarChar(BinaryWriter w, string s)
        {
            w.Write((byte)s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
        }

        /// <summary>
        /// One result set, read whole. A column whose values are all whole numbers goes as int when
        /// they fit 32 bits, else bigint; all numbers as float; anything else as nvarchar.
        /// </summary>
        class Result
        {
            readonly string[] xNames;
            readonly byte[] xKinds;
            public readonly List<object[]> Rows = new List<object[]>();

            const byte cnInt = 0, cnBigint = 1, cnFloat = 2, cnText = 3;

            public Result(SqliteDataReader rd)
            {
                xNames = new string[rd.FieldCount];
                xKinds = new byte[rd.FieldCount];
                for (int c = 0; c < xNames.Length; c++) xNames[c] = rd.GetName(c);
                while (rd.Read())
                {
                    object[] row = new object[xNames.Length];
                    rd.GetValues(row);
                    Rows.Add(row);
                }
                for (int c = 0; c < xNames.Length; c++)
                {
                    byte kind = cnInt;
                    bool any = false;
                    foreach (object[] row in Rows)
                    {
                        if (row[c] is DBNull) continue;
                        any = true;
                        TypeCode t = Convert.GetTypeCode(row[c]);
                        if (t >= TypeCode.Boolean && t <= TypeCode.UInt64)
                        {
                            long v = Convert.ToInt64(row[c]);
                            if (v < int.MinValue || v > int.MaxValue) kind = Math.Max(kind, cnBigint);
                        }
                        else if (t >= TypeCode.Single && t <= TypeCode.Decimal) kind = Math.Max(kind, cnFloat);
                        else kind = cnText;
                    }
                    // Column types come from the values read, not from the declared ones, so a
                    // column with no non-null value, as in an empty result, is described as
                    // nvarchar even when declared int; SQL Server describes each column by its
                    // declared type.
                    xKinds[c] = any ? kind : cnText;
                }
            }

            /// <summary>COLMETADATA, then a ROW for each row.</summary>
            public void doWrite(BinaryWriter w)
            {
                w.Write((byte)0x81);
                w.Write((ushort)xNames.Length);
                for (int c = 0; c < xNames.Length; c++)
                {
                    w.Write(0);
                    w.Write((ushort)0x0009);
                    switch (xKinds[c])
                    {
                        case cnInt: w.Write(new byte[] { 0x26, 4 }); break;
                        case cnBigint: w.Write(new byte[] { 0x26, 8 }); break;
                        case cnFloat: w.Write(new byte[] { 0x6D, 8 }); break;
                        default: w.Write((byte)0xE7); w.Write((ushort)8000); w.Write(xCollation); break;
                    }
                    xBVarChar(w, xNames[c]);
                }
                foreach (object[] row in Rows)
                {
                    w.Write((byte)0xD1);
                    for (int c = 0; c < xNames.Length; c++)
                    {
                        object v = row[c];
                        bool isNull = v is DBNull;
                        switch (xKinds[c])
                        {
                            case cnInt: w.Write((byte)(isNull ? 0 : 4)); if (!isNull) w.Write(Convert.ToInt32(v)); break;
                            case cnBigint: w.Write((byte)(isNull ? 0 : 8)); if (!isNull) w.Write(Convert.ToInt64(v)); break;
                            case cnFloat: w.Write((byte)(isNull ? 0 : 8)); if (!isNull) w.Write(Convert.ToDouble(v)); break;
                            default:
                                if (isNull) { w.Write((ushort)0xFFFF); break; }
                                byte[] s = Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
                                w.Write((ushort)s.Length);
                                w.Write(s);
                                break;
                        }
                    }
                }
            }
        }
    }
}
