// Stand-in for SQL Server, used only for running and testing the program here; it is not part of the program.
// Runs a session's SQL on its catalogue's SQLite file and says which SQL Server type each result column has.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class StatementResult
    {
        public ColInfo[] Columns;      // null when the statement returns no rows
        public List<object[]> Rows;
        public ushort CurCmd;          // TdsWriter.Cmd* or 0
        public long RowCount = -1;     // rows changed or read; -1 when there is no count to report
        public int ErrorNumber;        // 0 when the statement succeeded
        public string ErrorMessage;
    }

    public sealed class SqlEngine : IDisposable
    {
        readonly SqliteConnection cn;
        readonly Dictionary<string, Dictionary<string, string>> declaredTypes =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        // Waits for a lock end before SqlClient's default command timeout (30 s), so the client gets an error, not a timeout.
        public SqlEngine(string dbPath)
        {
            cn = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = dbPath, Mode = SqliteOpenMode.ReadWrite, Pooling = false, DefaultTimeout = 25
            }.ToString());
            cn.Open();
            Raw("PRAGMA journal_mode=WAL");
            Raw("PRAGMA busy_timeout=25000");
        }

        public void Dispose() => cn.Dispose();

        public bool InTransaction => SQLitePCL.raw.sqlite3_get_autocommit(cn.Handle) == 0;

        void Raw(string sql)
        {
            using (var cmd = cn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        // BEGIN IMMEDIATE takes the write lock at once: no SQLITE_BUSY later when a read lock would be upgraded.
        public void Begin() { if (!InTransaction) Raw("BEGIN IMMEDIATE"); }
        public void Commit() { if (InTransaction) Raw("COMMIT"); }
        public void Rollback() { if (InTransaction) Raw("ROLLBACK"); }

        // ---- SQL text ----

        static readonly Regex DateLiteral = new Regex(@"'(\d{4})(\d{2})(\d{2}) (\d{2}):(\d{2}):(\d{2})(?:\.(\d{1,3}))?'");
        static readonly Regex DateText = new Regex(@"^\d{8} \d{2}:\d{2}:\d{2}(?:\.\d{1,3})?$");
        static readonly Regex SysTables = new Regex(@"\bsys\.tables\b", RegexOptions.IgnoreCase);

        // 'yyyyMMdd HH:mm:ss' -> 'yyyy-MM-dd HH:mm:ss.fff', the form dates are stored in.
        public static string RewriteDateLiterals(string sql) =>
            DateLiteral.Replace(sql, m => "'" + m.Groups[1].Value + "-" + m.Groups[2].Value + "-" + m.Groups[3].Value + " " +
                                          m.Groups[4].Value + ":" + m.Groups[5].Value + ":" + m.Groups[6].Value + "." +
                                          (m.Groups[7].Value + "000").Substring(0, 3) + "'");

        public static string FormatDate(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

        // Splits a batch on top-level ';' and lists the @names each statement uses (outside strings and comments).
        static List<KeyValuePair<string, List<string>>> Split(string sql)
        {
            var result = new List<KeyValuePair<string, List<string>>>();
            var names = new List<string>();
            int start = 0, i = 0, n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                if (c == '\'' || c == '"' || c == '[')
                {
                    char close = c == '[' ? ']' : c;
                    i++;
                    while (i < n && sql[i] != close) i++;
                    i++;
                }
                else if (c == '-' && i + 1 < n && sql[i + 1] == '-')
                {
                    while (i < n && sql[i] != '\n') i++;
                }
                else if (c == '/' && i + 1 < n && sql[i + 1] == '*')
                {
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? n : end + 2;
                }
                else if (c == '@')
                {
                    int j = i + 1;
                    while (j < n && (char.IsLetterOrDigit(sql[j]) || sql[j] == '_' || sql[j] == '@' || sql[j] == '#' || sql[j] == '$')) j++;
                    string name = sql.Substring(i, j - i);
                    if (name.Length > 1 && !names.Contains(name)) names.Add(name);
                    i = j;
                }
                else if (c == ';')
                {
                    Add(result, sql.Substring(start, i - start), names);
                    names = new List<string>();
                    start = ++i;
                }
                else i++;
            }
            Add(result, sql.Substring(Math.Min(start, n)), names);
            return result;
        }

        static void Add(List<KeyValuePair<string, List<string>>> list, string stmt, List<string> names)
        {
            if (stmt.Trim().Length > 0) list.Add(new KeyValuePair<string, List<string>>(stmt, names));
        }

        // ---- execution ----

        // Runs each statement of the batch; stops after the first one that fails (its result carries the error).
        public List<StatementResult> Execute(string sql, IDictionary<string, object> parameters)
        {
            var results = new List<StatementResult>();
            foreach (var stmt in Split(sql))
            {
                StatementResult r;
                try
                {
                    r = ExecuteOne(stmt.Key, stmt.Value, parameters);
                }
                catch (SqliteException e)
                {
                    string message = Message(e);
                    r = new StatementResult { ErrorNumber = ErrorNumber(message), ErrorMessage = message };
                }
                catch (Exception e)
                {
                    r = new StatementResult { ErrorNumber = 50000, ErrorMessage = e.Message };
                }
                results.Add(r);
                // The batch always stops at its first failing statement. SQL Server, with
                // XACT_ABORT off, continues after statement-level errors such as a constraint
                // violation.
                if (r.ErrorNumber != 0) break;
            }
            return results;
        }

        static readonly Regex SqliteMessage = new Regex(@"^SQLite Error \d+: '(.*)'\.$", RegexOptions.Singleline);

        // "SQLite Error 1: 'no such column: x'." -> "no such column: x"
        public static string Message(SqliteException e)
        {
            Match m = SqliteMessage.Match(e.Message);
            return m.Success ? m.Groups[1].Value : e.Message;
        }

        /// <summary>
        /// Only five kinds of error get a SQL Server number, found by searching SQLite's message
        /// text, and every other failure reports 50000. The message sent keeps SQLite's wording,
        /// not SQL Server's.
        /// </summary>
        static int ErrorNumber(string message)
        {
            if (message.Contains("no such column")) return 207;
            if (message.Contains("no such table")) return 208;
            if (message.Contains("UNIQUE constraint") || message.Contains("PRIMARY KEY")) return 2627;
            if (message.Contains("NOT NULL constraint")) return 515;
            if (message.Contains("syntax error")) return 102;
            return 50000;
        }

        StatementResult ExecuteOne(string stmt, List<string> names, IDictionary<string, object> parameters)
        {
            string text = stmt.Trim();
            string[] words = text.Split(new[] { ' ', '\t', '\r', '\n' }, 3, StringSplitOptions.RemoveEmptyEntries);
            string first = words[0].ToUpperInvariant();
            string second = words.Length > 1 ? words[1].ToUpperInvariant() : "";

            // Transaction statements written in T-SQL, and SET options, which SQLite has no use for.
            if (first == "BEGIN" && second.StartsWith("TRAN")) { Begin(); return new StatementResult(); }
            // Transactions do not nest: a second BEGIN TRAN is ignored and the first COMMIT
            // commits everything. SQL Server counts @@TRANCOUNT and commits only when that count
            // reaches zero.
            if (first == "COMMIT" || first == "ROLLBACK")
            {
                if (!InTransaction)
                    return new StatementResult
                    {
                        ErrorNumber = first == "COMMIT" ? 3902 : 3903,
                        ErrorMessage = "The " + first + " TRANSACTION request has no corresponding BEGIN TRANSACTION."
                    };
                if (first == "COMMIT") Commit(); else Rollback();
                return new StatementResult();
            }
            // Every SET statement is accepted and does nothing, so options such as NOCOUNT or
            // XACT_ABORT have no effect and row counts are still reported.
            if (first == "SET") return new StatementResult();

            // sys.tables becomes a subquery with only a name column, so a query that reads
            // object_id or any other sys.tables column fails here.
            string sql = RewriteDateLiterals(SysTables.Replace(text,
                "(SELECT name FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite%')"));
            if (first == "CREATE" || first == "ALTER" || first == "DROP") declaredTypes.Clear();

            using (var cmd = cn.CreateCommand())
            {
                cmd.CommandText = sql;
                foreach (string name in names)
                {
                    // T-SQL parameter names ignore case; SQLite's do not.
                    foreach (var p in parameters)
                        if (string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase))
                        {
                            // A string parameter written 'yyyyMMdd HH:mm:ss' is read as a date, as SQL Server does against a datetime.
                            object v = p.Value is string t && DateText.IsMatch(t) ? RewriteDateLiterals("'" + t + "'").Trim('\'') : p.Value;
                            cmd.Parameters.AddWithValue(name, v ?? DBNull.Value);
                            break;
                        }
                }
                var r = new StatementResult
                {
                    CurCmd = first == "SELECT" || first == "WITH" ? TdsWriter.CmdSelect
                           : first == "INSERT" ? TdsWriter.CmdInsert
                           : first == "UPDATE" ? TdsWriter.CmdUpdate
                           : first == "DELETE" ? TdsWriter.CmdDelete : (ushort)0
                };
                string[] baseTable, baseColumn;
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.FieldCount == 0)
                    {
                        if (r.CurCmd != 0) r.RowCount = Math.Max(0, reader.RecordsAffected);
                        return r;
                    }
                    int count = reader.FieldCount;
                    r.Columns = new ColInfo[count];
                    baseTable = new string[count];
                    baseColumn = new string[count];
                    DataTable schema = reader.GetSchemaTable();
                    for (int i = 0; i < count; i++)
                    {
                        r.Columns[i] = new ColInfo { Name = reader.GetName(i) };
                        DataRow row = schema.Rows[i];
                        baseTable[i] = row["BaseTableName"] as string;
                        baseColumn[i] = row["BaseColumnName"] as string;
                    }
                    r.Rows = new List<object[]>();
                    while (reader.Read())
                    {
                        var values = new object[count];
                        for (int i = 0; i < count; i++) values[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        r.Rows.Add(values);
                    }
                }
                r.RowCount = r.Rows.Count;
                r.CurCmd = TdsWriter.CmdSelect;
                for (int i = 0; i < r.Columns.Length; i++)
                {
                    string declared = DeclaredType(baseTable[i], baseColumn[i]);
                    if (declared == null || !FromDeclared(r.Columns[i], declared)) FromValues(r.Columns[i], r.Rows, i);
                    // SQLite does not enforce declared lengths, so a stored string can be longer
                    // than its declared size. The reported size grows to fit, and past 4000
                    // characters it becomes max (-1); SQL Server would have refused to store such
                    // a value.
                    if (r.Columns[i].Kind == ColKind.NVarChar && r.Columns[i].Size > 0)
                        foreach (object[] row in r.Rows)
                            if (row[i] is string s && s.Length > r.Columns[i].Size)
                                r.Columns[i].Size = s.Length > 4000 ? -1 : s.Length;
                }
                return r;
            }
        }

        string DeclaredType(string table, string column)
        {
            if (string.IsNullOrEmpty(table) || string.IsNullOrEmpty(column)) return null;
            if (!declaredTypes.TryGetValue(table, out var cols))
            {
                cols = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                using (var cmd = cn.CreateCommand())
                {
                    cmd.CommandText = "SELECT name, type FROM pragma_table_info(@t)";
                    cmd.Parameters.AddWithValue("@t", table);
                    using (var r = cmd.ExecuteReader())
                        while (r.Read()) cols[r.GetString(0)] = r.GetString(1);
                }
                declaredTypes[table] = cols;
            }
            return cols.TryGetValue(column, out string type) ? type : null;
        }

        static readonly Regex TypeName = new Regex(@"^\s*([a-zA-Z_ ]+?)\s*(?:\(\s*(\w+)\s*(?:,\s*(\d+)\s*)?\))?\s*$");

        // Maps a declared column type (as written in CREATE TABLE) to the SQL Server type sent to the client.
        static bool FromDeclared(ColInfo c, string declared)
        {
            Match m = TypeName.Match(declared);
            if (!m.Success) return false;
            string name = m.Groups[1].Value.Trim().ToLowerInvariant();
            string a1 = m.Groups[2].Value, a2 = m.Groups[3].Value;
            switch (name)
            {
                case "int": case "integer": c.Kind = ColKind.Int; c.Size = 4; return true;
                case "smallint": c.Kind = ColKind.Int; c.Size = 2; return true;
                case "tinyint": c.Kind = ColKind.Int; c.Size = 1; return true;
                case "bigint": c.Kind = ColKind.Int; c.Size = 8; return true;
                case "bit": c.Kind = ColKind.Bit; return true;
                case "float": case "real": case "double": case "double precision": c.Kind = ColKind.Float; return true;
                // date, smalldatetime and datetime2 are all sent as datetime, where SQL Server
                // sends each as its own type.
                case "datetime": case "date": case "smalldatetime": case "datetime2": c.Kind = ColKind.DateTime; return true;
                // money and smallmoney are sent as decimal(19,4) and decimal(10,4), not as SQL
                // Server's money types.
                case "money": c.Kind = ColKind.Decimal; c.Precision = 19; c.Scale = 4; return true;
                case "smallmoney": c.Kind = ColKind.Decimal; c.Precision = 10; c.Scale = 4; return true;
                case "decimal": case "numeric": case "dec":
                    c.Kind = ColKind.Decimal;
                    c.Precision = (byte)(int.TryParse(a1, out int p) && p >= 1 && p <= 38 ? p : 18);
                    c.Scale = (byte)(int.TryParse(a2, out int s) && s <= c.Precision ? s : 0);
                    return true;
                // All of these are sent as nvarchar, so the client gets a Unicode string where SQL
                // Server would send varchar, char, uniqueidentifier or time.
                case "char": case "varchar": case "nchar": case "nvarchar": case "text": case "ntext":
                case "character": case "character varying": case "uniqueidentifier": case "time": case "sysname":
                    c.Kind = ColKind.NVarChar;
                    c.Size = int.TryParse(a1, out int len) && len >= 1 && len <= 4000 ? len
                           : a1.Equals("max", StringComparison.OrdinalIgnoreCase) ? -1 : 4000;
                    if (name == "uniqueidentifier") c.Size = 36;
                    return true;
                case "binary": case "varbinary": case "image": case "blob":
                    c.Kind = ColKind.VarBinary;
                    c.Size = int.TryParse(a1, out int blen) && blen >= 1 && blen <= 8000 ? blen : -1;
                    return true;
            }
            return false;
        }

        static readonly Regex StoredDate = new Regex(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}\.\d{3}$");

        // A column with no declared type (an expression): its SQL Server type follows the values it holds.
        static void FromValues(ColInfo c, List<object[]> rows, int i)
        {
            bool any = false, allLong = true, allNumber = true, allBlob = true, allDates = true, fitsInt = true;
            foreach (object[] row in rows)
            {
                object v = row[i];
                if (v == null) continue;
                any = true;
                if (v is long l) { if (l < int.MinValue || l > int.MaxValue) fitsInt = false; }
                else allLong = false;
                if (!(v is long) && !(v is double)) allNumber = false;
                if (!(v is byte[])) allBlob = false;
                if (!(v is string str && StoredDate.IsMatch(str))) allDates = false;
            }
            // When there are no rows or only NULLs the column is reported as int, and mixed values
            // fall back to nvarchar(4000). SQL Server types an expression from its operands, not
            // from the rows it returns.
            if (!any || allLong) { c.Kind = ColKind.Int; c.Size = fitsInt ? 4 : 8; }
            else if (allNumber) c.Kind = ColKind.Float;
            else if (allBlob) { c.Kind = ColKind.VarBinary; c.Size = -1; }
            else if (allDates) c.Kind = ColKind.DateTime; // e.g. MAX(a datetime column): dates are stored in this one form
            else { c.Kind = ColKind.NVarChar; c.Size = 4000; }
        }
    }
}
