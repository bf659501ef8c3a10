// Stands in for SQL Server on the test/dev machine: runs the T-SQL it receives on SQLite files, one file per
// database name, after mapping a short fixed list of T-SQL spellings. What SQLite cannot run is answered empty.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStandIn;

/// <summary>The data folder: one SQLite file per database name.</summary>
sealed class Store(string dir)
{
    public string PathFor(string db) =>
        Directory.GetFiles(dir, "*.db").FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(db, StringComparison.OrdinalIgnoreCase))
        ?? Path.Combine(dir, db + ".db");

    public SqliteConnection Open(string db)
    {
        var c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = PathFor(db), Pooling = false, DefaultTimeout = 30 }.ToString());
        c.Open();
        var inv = CultureInfo.InvariantCulture;
        c.CreateFunction("len", (object s) => s is null or DBNull ? null : (object)(long)Str(s).TrimEnd(' ').Length);
        c.CreateFunction("getdate", () => Stamp(DateTime.Now), false);
        c.CreateFunction("sysutcdatetime", () => Stamp(DateTime.UtcNow), false);
        c.CreateFunction("getutcdate", () => Stamp(DateTime.UtcNow), false);
        c.CreateFunction("dateadd", (string unit, double n, object d) => d is null or DBNull ? null : Stamp(DateAdd(unit, n, DateTime.Parse(Str(d), inv))));
        // The algorithm argument is ignored, and SHA-256 of the UTF-16 text is always returned.
        // SQL Server's HASHBYTES uses the algorithm it is given.
        c.CreateFunction("hashbytes", (string alg, object s) => s is null or DBNull ? null : System.Security.Cryptography.SHA256.HashData(Encoding.Unicode.GetBytes(Str(s))));
        // The databases are the files of the data folder; objects of the current one are SQLite's own catalog.
        c.CreateFunction("db_id", (string name) => Databases().Select((n, i) => (n, i)).FirstOrDefault(x => x.n.Equals(name, StringComparison.OrdinalIgnoreCase)) is { n: not null } x ? (object)(long)(x.i + 1) : null);
        // Any schema name gives 1, unlike SQL Server's SCHEMA_ID, which gives null for a schema
        // that does not exist.
        c.CreateFunction("schema_id", (object _) => 1L);
        c.CreateFunction("object_id", (string name) => ObjectId(c, name));
        // The type argument is ignored and only tables and views are found, so the name of a
        // procedure gives null. SQL Server's OBJECT_ID filters by the given type and also finds
        // procedures.
        c.CreateFunction("object_id", (string name, string type) => ObjectId(c, name));
        c.CreateFunction("newid", () => Guid.NewGuid().ToString(), false);
        c.CreateFunction("reverse", (object s) => s is null or DBNull ? null : new string(Str(s).Reverse().ToArray()));
        // Text is always counted at two bytes per character. In SQL Server, varchar data in a
        // single-byte code page counts one byte per character.
        c.CreateFunction("datalength", (object s) => s switch { null or DBNull => null, byte[] b => (object)(long)b.Length, _ => (long)Encoding.Unicode.GetByteCount(Str(s)) }, true);
        // Here a negative length is clamped to 0 and gives an empty string, for both LEFT and
        // RIGHT below. SQL Server raises an invalid length error instead.
        c.CreateFunction("tsql_left", (object s, long n) => s is null or DBNull ? null : Str(s)[..(int)Math.Clamp(n, 0, Str(s).Length)]);
        c.CreateFunction("tsql_right", (object s, long n) => s is null or DBNull ? null : Str(s)[^(int)Math.Clamp(n, 0, Str(s).Length)..]);
        // The search here is always case-insensitive, while SQL Server's CHARINDEX follows the
        // collation.
        c.CreateFunction("charindex", (object f, object s) => CharIndex(f, s, 1));
        c.CreateFunction("charindex", (object f, object s, long start) => CharIndex(f, s, start));
        c.CreateFunction("stuff", (object s, long start, long len, object repl) =>
        {
            if (s is null or DBNull) return null;
            var t = Str(s);
            if (start < 1 || start > t.Length) return null;
            return t[..(int)(start - 1)] + (repl is null or DBNull ? "" : Str(repl)) + t[(int)Math.Min(t.Length, start - 1 + len)..];
        });
        using var cmd = c.CreateCommand();
        cmd.CommandText = "PRAGMA journal_mode=WAL";
        cmd.ExecuteNonQuery();
        return c;
    }

    /// <summary>The names of the databases: the files of the data folder.</summary>
    public string[] Databases() => Directory.GetFiles(dir, "*.db").Select(Path.GetFileNameWithoutExtension).Order(StringComparer.OrdinalIgnoreCase).ToArray();

    static object ObjectId(SqliteConnection c, string name)
    {
        if (name is null) return null;
        using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT rowid FROM main.sqlite_schema WHERE name = @n COLLATE NOCASE AND type IN ('table', 'view')";
        cmd.Parameters.AddWithValue("@n", Regex.Replace(name, @"^(\[?dbo\]?\.)|[\[\]]", "", RegexOptions.IgnoreCase));
        return cmd.ExecuteScalar();
    }

    /// <summary>A DATETIME as stored here: on SQL Server's 1/300 s steps, written to the millisecond, so that a value read
    /// back and sent again as a parameter compares equal.</summary>
    public static string Stamp(DateTime d)
    {
        var ms = Math.Round(Math.Round(d.Ticks % TimeSpan.TicksPerSecond / 10000.0 * 0.3) / 0.3);
        return new DateTime(d.Ticks - d.Ticks % TimeSpan.TicksPerSecond).AddMilliseconds(ms).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Any unit not listed, such as week or quarter, adds years. SQL Server supports those units
    /// and rejects unknown ones.
    /// </summary>
    static DateTime DateAdd(string unit, double n, DateTime d) => unit.ToLowerInvariant() switch
    {
        "ms" or "millisecond" => d.AddMilliseconds(n), "s" or "ss" or "second" => d.AddSeconds(n), "mi" or "n" or "minute" => d.AddMinutes(n),
        "hh" or "hour" => d.AddHours(n), "d" or "dd" or "day" => d.AddDays(n), "m" or "mm" or "month" => d.AddMonths((int)n), _ => d.AddYears((int)n)
    };
    static string Str(object o) => Convert.ToString(o, CultureInfo.InvariantCulture);
    static object CharIndex(object f, object s, long start) =>
        f is null or DBNull || s is null or DBNull ? null : (object)(long)(Str(s).IndexOf(Str(f), (int)Math.Clamp(start - 1, 0, Str(s).Length), StringComparison.OrdinalIgnoreCase) + 1);

    readonly Dictionary<string, string> procedures = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>The SQLite body of a stored procedure the seed defines in a database's section, or null.</summary>
    public string Procedure(string db, string name) =>
        procedures.GetValueOrDefault(db + "." + Regex.Replace(name.Replace("[", "").Replace("]", ""), @"^dbo\.", "", RegexOptions.IgnoreCase));

    /// <summary>Runs a SQLite script; lines "-- database: NAME" switch the target file; the lines after
    /// "-- procedure: NAME" (up to the next such line) are not run but kept as that procedure's body.</summary>
    public void Seed(string path)
    {
        string db = "master", proc = null;
        var sb = new StringBuilder();
        void Flush()
        {
            if (sb.ToString().Trim().Length == 0) return;
            if (proc != null) { procedures[db + "." + proc] = sb.ToString(); Console.WriteLine($"seed: {db} procedure {proc}"); sb.Clear(); return; }
            using var c = Open(db);
            using var cmd = c.CreateCommand();
            cmd.CommandText = sb.ToString();
            cmd.ExecuteNonQuery();
            Console.WriteLine($"seed: {db} <- {PathFor(db)}");
            sb.Clear();
        }
        foreach (var line in File.ReadLines(path))
        {
            var m = Regex.Match(line, @"^\s*--\s*(database|procedure):\s*(\S+)", RegexOptions.IgnoreCase);
            if (m.Success) { Flush(); if (m.Groups[1].Value.Equals("database", StringComparison.OrdinalIgnoreCase)) (db, proc) = (m.Groups[2].Value, null); else proc = m.Groups[2].Value; }
            else if (!line.TrimStart().StartsWith("--")) sb.AppendLine(line);
        }
        Flush();
    }
}

/// <summary>What one statement gave: rows, a count, an error, or an environment change to report.</summary>
sealed class Outcome
{
    public List<Col> Cols; public List<object[]> Rows; public long Count; public int CurCmd; public bool Counted = true;
    public int ErrorNumber; public string ErrorText; public Action<TdsWriter> Env;
}

/// <summary>The SQL side of one client connection: current database, transaction and prepared statements.</summary>
sealed class SqlSession(Store store, Action<string> log) : IDisposable
{
    const RegexOptions I = RegexOptions.IgnoreCase;
    const string Hint = @"(?:NOLOCK|READPAST|UPDLOCK|ROWLOCK|HOLDLOCK|PAGLOCK|TABLOCKX?|XLOCK|NOWAIT|FORCESEEK|READCOMMITTEDLOCK|INDEX\s*\(\s*\w+\s*\)|READUNCOMMITTED|READCOMMITTED|REPEATABLEREAD|SERIALIZABLE)";
    static long nextTran;
    SqliteConnection conn;
    readonly HashSet<string> attached = new(StringComparer.OrdinalIgnoreCase);
    public string Db, LoginDb, BulkTable;
    long rowCount;
    /// <summary>The query notification request of the current batch (Broker.cs).</summary>
    public (string Id, string Deploy)? Notify;
    public long TranId;
    public readonly Dictionary<int, string> Prepared = new();

    public void Use(string db)
    {
        // Changing the database disposes the SQLite connection, which rolls back an open
        // transaction. In SQL Server, USE keeps the transaction open.
        if (TranId != 0) log("   (open transaction dropped by database change)");
        conn?.Dispose();
        conn = store.Open(db);
        Db = db; TranId = 0; attached.Clear();
    }

    /// <summary>Connection reset (pooled connection reused): back to the login database, open transaction rolled back.</summary>
    public void Reset(bool keepTran)
    {
        if (TranId != 0 && !keepTran) End(false);
        if (!Db.Equals(LoginDb, StringComparison.OrdinalIgnoreCase)) { log($"connection reset: back to {LoginDb}"); Use(LoginDb); }
    }
    public void Dispose() => conn?.Dispose();
    public void Interrupt() { if (conn != null) raw.sqlite3_interrupt(conn.Handle); }

    void Exec(string sql) { using var c = conn.CreateCommand(); c.CommandText = sql; c.ExecuteNonQuery(); }

    public byte[] Begin()
    {
        // A second BEGIN TRAN does not nest, so @@TRANCOUNT, as rewritten in Translate, is only
        // ever 0 or 1; SQL Server counts nesting levels. BEGIN IMMEDIATE also holds the write lock
        // on the whole database file until COMMIT or ROLLBACK.
        if (TranId == 0) { Exec("BEGIN IMMEDIATE"); TranId = Interlocked.Increment(ref nextTran); }
        return BitConverter.GetBytes(TranId);
    }
    public byte[] End(bool commit)
    {
        var old = BitConverter.GetBytes(TranId);
        try { Exec(commit ? "COMMIT" : "ROLLBACK"); } catch (SqliteException e) { log("   " + e.Message); }
        TranId = 0;
        return old;
    }
    public void Savepoint(string name, bool rollback) => Exec((rollback ? "ROLLBACK TO " : "SAVEPOINT ") + "[" + name + "]");

    // ---------- batches ----------

    public List<Outcome> RunBatch(string text, IReadOnlyDictionary<string, object> pars)
    {
        // Hangfire.SqlServer's install script (procedural T-SQL): its tables come from the seed's Hangfire section.
        if (text.Contains("HangFire:SchemaLock")) { log($"{Db}> Hangfire install script -> not run: tables from the seed"); return [new Outcome { Counted = false }]; }
        // Bulk-copy metadata queries: the column list of the target table, without rows.
        text = Regex.Replace(text, @"EXEC\s*\(\s*N?'SELECT '\s*\+\s*@\w+\s*\+\s*N?'\s*FROM\s+([^']+)'\s*\)", "SELECT * FROM $1", I);
        text = Regex.Replace(text, @"SET\s+FMTONLY\s+ON\s*;?\s*([\s\S]*?)\s*;?\s*SET\s+FMTONLY\s+OFF", "$1 LIMIT 0;", I);
        var vars = new Dictionary<string, object>(pars);
        // EXEC of a procedure of the seed (-- procedure: NAME) runs its SQLite body in its place.
        IEnumerable<Outcome> Exec(string s)
        {
            var e = Regex.Match(s, @"^EXEC(?:UTE)?\s+([\w.\[\]]+)\s*$", I);
            if (!e.Success || store.Procedure(Db, e.Groups[1].Value) is not { } body) return [RunOne(s, vars)];
            log($"{Db}> {s}\n   -> runs its body from the seed");
            return Split(body).Select(b => RunOne(b, vars)).ToList();
        }
        var outs = Split(text).SelectMany(Exec).ToList();
        Notify = null;
        return outs;
    }

    static readonly Regex NextSelect = new(@"\G[ \t\r]*SELECT\b", I);
    static readonly Regex LineStart = new(@"\G[ \t\r]*(IF|BEGIN|DECLARE|WHILE|PRINT|RETURN|EXEC|EXECUTE|CREATE|DROP|ALTER|TRUNCATE|USE)\b", I);

    /// <summary>Splits on GO lines, ';' and lines starting a new T-SQL statement, outside quotes, brackets and
    /// comments. A CREATE/ALTER PROCEDURE (FUNCTION, TRIGGER) batch stays whole: its body is not run.</summary>
    static IEnumerable<string> Split(string batch)
    {
        foreach (var text in Regex.Split(batch, @"^\s*GO\s*$", RegexOptions.Multiline | I))
        {
            if (Regex.IsMatch(text, @"^\s*(CREATE|ALTER)\s+(OR\s+ALTER\s+)?(PROC|PROCEDURE|FUNCTION|TRIGGER)\b", I)) { yield return text.Trim(); continue; }
            var sb = new StringBuilder();
            int depth = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                depth += c == '(' ? 1 : c == ')' ? -1 : 0;
                char close = c switch { '\'' => '\'', '"' => '"', '[' => ']', _ => '\0' };
                if (close != '\0')
                {
                    int j = text.IndexOf(close, i + 1); if (j < 0) j = text.Length - 1;
                    sb.Append(text, i, j - i + 1); i = j; continue;
                }
                if (c == '-' && i + 1 < text.Length && text[i + 1] == '-') { int j = text.IndexOf('\n', i); i = (j < 0 ? text.Length : j) - 1; continue; }
                if (c == '/' && i + 1 < text.Length && text[i + 1] == '*') { int j = text.IndexOf("*/", i + 2); i = j < 0 ? text.Length : j + 1; sb.Append(' '); continue; }
                // A SELECT line after a whole SELECT (not a UNION) starts the next query (Hangfire's job and parameters).
                if (c == ';' || c == '\n' && (LineStart.IsMatch(text, i + 1) || depth == 0 && NextSelect.IsMatch(text, i + 1)
                    && Regex.IsMatch(sb.ToString(), @"^\s*SELECT\b", I) && !Regex.IsMatch(sb.ToString(), @"\b(UNION(\s+ALL)?|EXCEPT|INTERSECT)\s*$", I)))
                {
                    if (sb.ToString().Trim().Length > 0) yield return sb.ToString().Trim();
                    sb.Clear(); depth = 0; continue;
                }
                sb.Append(c);
            }
            if (sb.ToString().Trim().Length > 0) yield return sb.ToString().Trim();
        }
    }

    static readonly Regex Merge = new(@"^MERGE\s+(?:INTO\s+)?(?<t>\S+)(?:\s+WITH\s*\([^)]*\))?\s+AS\s+(?<ta>\[?\w+\]?)\s+USING\s*\((?<src>[\s\S]*?)\)\s*AS\s+(?<sa>\[?\w+\]?)\s*\((?<cols>[^)]*)\)\s+ON\s+(?<on>[\s\S]*?)\s+WHEN\s+MATCHED\s+THEN\s+UPDATE\s+SET\s+(?<set>[\s\S]*?)\s+WHEN\s+NOT\s+MATCHED\s+THEN\s+INSERT\s*\((?<icols>[^)]*)\)\s*VALUES\s*\((?<ivals>[\s\S]*)\)$", I);
    /// <summary>
    /// Statements matching this are logged and not run, and the client gets no error. SQL Server
    /// executes them. A MERGE reaches this point only when the Merge pattern above did not match
    /// its shape.
    /// </summary>
    static readonly Regex Procedural = new(@"^(SET\s+@|IF|BEGIN|END|DECLARE|EXEC|EXECUTE|PRINT|WHILE|RETURN|RAISERROR|THROW|GOTO|WAITFOR|DBCC|MERGE|GRANT|DENY|REVOKE|BACKUP|RESTORE|KILL|CREATE\s+(OR\s+ALTER\s+)?(PROC|PROCEDURE|FUNCTION|TRIGGER|TYPE|SCHEMA|USER|LOGIN|SYNONYM)|ALTER\s+(PROC|PROCEDURE|FUNCTION|TRIGGER|DATABASE|AUTHORIZATION|USER|LOGIN|INDEX)|DROP\s+(PROC|PROCEDURE|FUNCTION|TYPE|USER|LOGIN|SYNONYM))\b", I);

    Outcome RunOne(string stmt, IReadOnlyDictionary<string, object> pars)
    {
        log($"{Db}> {Regex.Replace(stmt, @"\s+", " ")}");
        var o = new Outcome { Counted = false };
        Match m;
        // Scalar variables of the batch (DECLARE @v type [= e], SET @v = e, SELECT @v = e …) are kept beside the
        // parameters; IF @@ROWCOUNT = 0 runs its statement after one that changed no row; BEGIN TRY is dropped.
        if ((m = Regex.Match(stmt, @"^BEGIN\s+TRY\s+([\s\S]+)$", I)).Success) return RunOne(m.Groups[1].Value, pars);
        if ((m = Regex.Match(stmt, @"^IF\s+@@ROWCOUNT\s*=\s*0\s+([\s\S]+)$", I)).Success)
        {
            if (rowCount == 0) return RunOne(m.Groups[1].Value, pars);
            log($"   -> not run: @@ROWCOUNT is {rowCount}");
            return o;
        }
        if (pars is Dictionary<string, object> vars && ((m = Regex.Match(stmt, @"^DECLARE\s+(@\w+)\s+(?!TABLE\b)\w+(?:\s*\([^)]*\))?(?:\s*=\s*(?<e>[\s\S]+))?$", I)).Success
            || (m = Regex.Match(stmt, @"^(?:SET|SELECT)\s+(@\w+)\s*=\s*(?<e>(?:(?!,\s*@\w+\s*=)[\s\S])+)$", I)).Success))
        {
            object v = DBNull.Value;
            if (m.Groups["e"].Success)
                try { v = Run(Translate("SELECT " + m.Groups["e"].Value, pars, out _), stmt, pars).Rows is [var row, ..] ? row[0] : DBNull.Value; }
                catch (SqliteException e) { log($"   -> not run: {e.Message}"); }
            vars[m.Groups[1].Value] = v;
            log($"   -> {m.Groups[1].Value} = {TdsWriter.Show(v)}");
            return o;
        }
        if ((m = Regex.Match(stmt, @"^USE\s+\[?([^\]\s;]+)\]?$", I)).Success)
        {
            var old = Db; Use(m.Groups[1].Value); var nv = Db;
            o.Env = w => w.EnvChange(1, nv, old);
            log($"   -> database changed to {nv}");
        }
        else if (Regex.IsMatch(stmt, @"^BEGIN\s+TRAN(SACTION)?\b", I))
        {
            var d = Begin(); o.Env = w => w.EnvChangeBin(8, d, []); log("   -> transaction begun");
        }
        else if ((m = Regex.Match(stmt, @"^(COMMIT|ROLLBACK)(\s+(TRAN|TRANSACTION|WORK)\b.*)?$", I)).Success)
        {
            bool commit = m.Groups[1].Value.Equals("COMMIT", StringComparison.OrdinalIgnoreCase);
            // Here a COMMIT or ROLLBACK with no open transaction is accepted silently. SQL Server
            // raises an error for it.
            if (TranId != 0) { var d = End(commit); o.Env = w => w.EnvChangeBin(commit ? 9 : 10, [], d); }
            log($"   -> {m.Groups[1].Value.ToLowerInvariant()}");
        }
        else if ((m = Regex.Match(stmt, @"^CREATE\s+DATABASE\s+\[?([^\]\s]+)", I)).Success)
        {
            // An existing database file is simply reopened, while SQL Server fails when the
            // database already exists.
            store.Open(m.Groups[1].Value).Dispose(); log("   -> database file ready");
        }
        else if ((m = Regex.Match(stmt, @"^INSERT\s+BULK\s+(\S+)\s*\(", I)).Success)
        {
            BulkTable = Translate(m.Groups[1].Value, pars, out _);
            log($"   -> bulk load into {BulkTable} (rows follow)");
        }
        else if ((m = Regex.Match(stmt, @"sp_tablecollations_\d+\s+N?'([^']*)'", I)).Success)
        {
            var table = Regex.Match(m.Groups[1].Value, @"\[?([^\].\[]+)\]?$").Groups[1].Value;
            return Run($"SELECT cid + 1 AS colid, name, NULL AS tds_collation_100, NULL AS collation_name FROM pragma_table_info('{table.Replace("'", "''")}')", stmt, pars);
        }
        else if ((m = Merge.Match(stmt)).Success)
        {
            // MERGE … USING (VALUES …) AS Source (cols) (Hangfire): the matched rows updated, then the others inserted.
            var (t, ta, sa, on) = (m.Groups["t"].Value, m.Groups["ta"].Value, m.Groups["sa"].Value, m.Groups["on"].Value);
            var with = $"WITH {sa}({m.Groups["cols"].Value}) AS ({m.Groups["src"].Value}) ";
            var set = Regex.Replace(m.Groups["set"].Value, $@"(^|,)\s*{Regex.Escape(ta)}\s*\.\s*", "$1 ");
            try
            {
                var up = Run(Translate($"{with}UPDATE {t} AS {ta} SET {set} FROM {sa} WHERE {on}", pars, out _), stmt, pars);
                var ins = Run(Translate($"{with}INSERT INTO {t} ({m.Groups["icols"].Value}) SELECT {m.Groups["ivals"].Value} FROM {sa} WHERE NOT EXISTS (SELECT 1 FROM {t} AS {ta} WHERE {on})", pars, out _), stmt, pars);
                ins.Count += up.Count; ins.CurCmd = 0xC3; ins.Counted = true;
                return ins;
            }
            catch (SqliteException e) { log($"   -> not run: {e.Message}"); }
        }
        else if ((m = Regex.Match(stmt, @"^WAITFOR\s*\(\s*RECEIVE\b[\s\S]*?\bFROM\s+(\[[^\]]+\]|\S+?)\s*\)\s*,\s*TIMEOUT\s+(@\w+|\d+)", I)).Success)
        {
            // SqlDependency's listener: the next query notification on the service queue (Broker.cs), or none at the timeout.
            var t = m.Groups[2].Value;
            var msg = Broker.Receive(m.Groups[1].Value, Convert.ToInt32(t.StartsWith('@') ? pars.GetValueOrDefault(t) ?? 0 : t));
            log(msg == null ? "   -> no message" : "   -> query notification delivered");
            return new Outcome { Cols = [new("message_type_name", Kind.Str), new("conversation_handle", Kind.Guid), new("message_body", Kind.Xml)], CurCmd = 0xC1,
                Rows = msg == null ? [] : [["http://schemas.microsoft.com/SQL/Notifications/QueryNotification", Guid.NewGuid(), msg]], Count = msg == null ? 0 : 1 };
        }
        else if (Procedural.IsMatch(stmt))
            log($"   -> not run: procedural T-SQL ({stmt.Split(' ', '\n', '\r', '\t')[0].ToUpperInvariant()})");
        else if (stmt.StartsWith("SET ", StringComparison.OrdinalIgnoreCase)) log("   -> not run: session setting (ignored)");
        else if (Regex.IsMatch(stmt, @"\bsys\.\w|\bsysdatabases\b|INFORMATION_SCHEMA\.|OBJECT_ID\s*\(|\bDB_ID\s*\(", I))
        {
            // Service Broker is on in every database (Broker.cs stands in for query notifications).
            if (Regex.IsMatch(stmt, @"\bis_broker_enabled\b", I))
                return new Outcome { Cols = [new("is_broker_enabled", Kind.Bit), new("service_broker_guid", Kind.Guid)], Rows = [[true, Guid.Empty]], CurCmd = 0xC1, Count = 1 };
            if (Catalog(stmt) is { } catalog)
                try { return Run(Translate(catalog, pars, out _), stmt, pars); }
                catch (SqliteException e) { log($"   -> not run: {e.Message}"); return o; }
            // A count or sum over another catalog (the Hangfire dashboard's sys.sysprocesses, sys.database_files): 0 here.
            if (Regex.IsMatch(stmt, @"^SELECT\s+(COUNT|SUM)\s*\(", I)) return Run("SELECT 0", stmt, pars);
            // Any other server catalog query gets no result set and no error, where SQL Server
            // would answer it.
            log("   -> not run: server catalog query");
        }
        else
        {
            string sql;
            try { sql = Translate(stmt, pars, out var retTable); return Run(sql, stmt, pars, retTable); }
            catch (SqliteException e) { log($"   -> not run: {e.Message}"); }
        }
        o.Counted = o.Env == null;
        return o;
    }

    // The catalog views answered here, as temporary views over SQLite's own catalog (sys_databases: the data folder's files).
    static readonly (string Pattern, string Name, string View)[] CatalogViews =
    [
        (@"(?:\[?master\]?\s*\.\s*(?:\[?dbo\]?)?\s*\.\s*)?\[?sysdatabases\]?|\bsys\.databases\b", "sys_databases", null),
        (@"\bsys\.tables\b", "sys_tables", "SELECT name, rowid AS object_id, 1 AS schema_id FROM main.sqlite_schema WHERE type = 'table'"),
        (@"\bsys\.columns\b", "sys_columns", "SELECT m.rowid AS object_id, p.name, p.cid + 1 AS column_id FROM main.sqlite_schema m JOIN pragma_table_info(m.name) p WHERE m.type IN ('table', 'view')"),
        (@"\bsys\.all_objects\b", "sys_all_objects", "SELECT name, rowid AS object_id FROM main.sqlite_schema UNION ALL SELECT name, NULL FROM pragma_function_list"),
        (@"\bINFORMATION_SCHEMA\.TABLES\b", "information_schema_tables", "SELECT 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME, CASE type WHEN 'view' THEN 'VIEW' ELSE 'BASE TABLE' END AS TABLE_TYPE FROM main.sqlite_schema WHERE type IN ('table', 'view')"),
        (@"\bINFORMATION_SCHEMA\.VIEWS\b", "information_schema_views", "SELECT 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME FROM main.sqlite_schema WHERE type = 'view'"),
        (@"\bINFORMATION_SCHEMA\.COLUMNS\b", "information_schema_columns", "SELECT 'dbo' AS TABLE_SCHEMA, m.name AS TABLE_NAME, p.name AS COLUMN_NAME, p.cid + 1 AS ORDINAL_POSITION, p.type AS DATA_TYPE FROM main.sqlite_schema m JOIN pragma_table_info(m.name) p WHERE m.type IN ('table', 'view')"),
    ];

    /// <summary>The statement over the catalog views answered here, or null when it names another catalog.</summary>
    string Catalog(string stmt)
    {
        foreach (var (pattern, name, view) in CatalogViews)
        {
            if (!Regex.IsMatch(stmt, pattern, I)) continue;
            stmt = Regex.Replace(stmt, pattern, "temp." + name, I);
            if (view != null) { Exec($"CREATE TEMP VIEW IF NOT EXISTS {name} AS {view}"); continue; }
            Exec("DROP TABLE IF EXISTS temp.sys_databases; CREATE TEMP TABLE sys_databases (name VARCHAR(128), database_id INT)");
            using var c = conn.CreateCommand();
            c.CommandText = "INSERT INTO temp.sys_databases VALUES (@n, @i)";
            foreach (var (db, i) in store.Databases().Select((db, i) => (db, i + 1)))
            {
                c.Parameters.Clear(); c.Parameters.AddWithValue("@n", db); c.Parameters.AddWithValue("@i", i); c.ExecuteNonQuery();
            }
        }
        return Regex.IsMatch(stmt, @"\bsys\.\w|INFORMATION_SCHEMA\.", I) ? null : stmt;
    }

    /// <summary>The fixed list of T-SQL spellings mapped to SQLite.</summary>
    string Translate(string sql, IReadOnlyDictionary<string, object> pars, out string retTable)
    {
        retTable = null;
        // Three-part names [Db].[dbo].[T] / Db..T: the current database drops the prefix, another one is ATTACHed.
        sql = Regex.Replace(sql, @"(?<![\w\].@#])(?:\[(?<db>[^\]]+)\]|(?<db>[A-Za-z_]\w*))\s*\.\s*(?:\[dbo\]|dbo)?\s*\.\s*(?=[\[\w])", mm =>
        {
            var db = mm.Groups["db"].Value;
            if (db.Equals(Db, StringComparison.OrdinalIgnoreCase)) return "";
            if (attached.Add(db)) { using var c = conn.CreateCommand(); c.CommandText = $"ATTACH DATABASE @f AS [{db}]"; c.Parameters.AddWithValue("@f", store.PathFor(db)); c.ExecuteNonQuery(); }
            return $"[{db}].";
        }, I);
        sql = Regex.Replace(sql, @"(?:\[(?:dbo|HangFire)\]|\b(?:dbo|HangFire))\s*\.\s*(?=[\[\w#])", "", I);
        sql = Regex.Replace(sql, @"(?<![\w\]'\[])#(\w+)", "[#$1]");
        sql = Regex.Replace(sql, @"^CREATE\s+TABLE\s+\[#", "CREATE TEMP TABLE [#", I);
        // [WITH …] SELECT … INTO #t FROM …: a temporary table made from the query.
        sql = Regex.Replace(sql, @"^((?:WITH\b[\s\S]*?\)\s*)?SELECT\s[\s\S]*?)\s+INTO\s+(\[#\w+\])\s+(FROM\b[\s\S]*)$", "CREATE TEMP TABLE $2 AS $1 $3", I);
        // DELETE alias FROM table alias JOIN …: the rows of that table the join finds.
        sql = Regex.Replace(sql, @"^DELETE\s+(?<a>\w+)\s+FROM\s+(?<t>[\w\[\].]+)\s+(?:AS\s+)?\k<a>(?<r>\s+(?:INNER\s+|LEFT\s+)?JOIN\b[\s\S]*)$",
            m => $"DELETE FROM {m.Groups["t"].Value} WHERE rowid IN (SELECT {m.Groups["a"].Value}.rowid FROM {m.Groups["t"].Value} AS {m.Groups["a"].Value}{m.Groups["r"].Value})", I);
        // WITH c AS (SELECT … FROM table …) DELETE FROM c [WHERE …]: the rows of that table the expression gives so.
        sql = Regex.Replace(sql, @"^WITH\s+(?<c>\w+)\s+AS\s*\(\s*SELECT\s+(?<s>[\s\S]*?)\s+FROM\s+(?<t>[\w\[\].]+)(?<r>[\s\S]*)\)\s*DELETE\s+(?:FROM\s+)?\k<c>(?<w>\s+WHERE\s+[\s\S]*)?$",
            m => $"DELETE FROM {m.Groups["t"].Value} WHERE rowid IN (SELECT rowid FROM (SELECT rowid, {m.Groups["s"].Value} FROM {m.Groups["t"].Value}{m.Groups["r"].Value}){m.Groups["w"].Value})", I);
        // Table hints are removed, so NOLOCK, UPDLOCK, READPAST and the like have no effect.
        // SQLite locks the whole database file instead of SQL Server's row and page locks.
        sql = Regex.Replace(sql, $@"\s+WITH\s*\(\s*{Hint}(\s*,\s*{Hint})*\s*\)", "", I);
        sql = Regex.Replace(sql, @"\bTOP\s*\(\s*100\s*\)\s*PERCENT\b", "", I);
        // OUTER APPLY of the first row of one table: a LEFT JOIN on that row's rowid.
        sql = Regex.Replace(sql, @"\bOUTER\s+APPLY\s*\(\s*SELECT\s+TOP\s*\(?\s*1\s*\)?\s+[^()]*?\s+FROM\s+(?<t>[\w.\[\]]+)\s+(?<w>WHERE\s+[^()]*?\s+ORDER\s+BY\s+[^()]*?)\s*\)\s*(?:AS\s+)?(?<a>\w+)",
            m => $"LEFT JOIN {m.Groups["t"].Value} AS {m.Groups["a"].Value} ON {m.Groups["a"].Value}.rowid = (SELECT rowid FROM {m.Groups["t"].Value} {m.Groups["w"].Value} LIMIT 1)", I);
        sql = Regex.Replace(sql, @"\bCAST\s*\(\s*([^()]+?)\s+AS\s+DATE\s*\)", "date($1)", I);
        var top = Regex.Match(sql, @"^(SELECT\s+(?:DISTINCT\s+)?)TOP\s*(?:\(\s*([^)]+?)\s*\)|(\d+))\s", I);
        if (top.Success) sql = top.Groups[1].Value + sql[top.Length..].TrimEnd() + " LIMIT " + top.Groups[2].Value + top.Groups[3].Value;
        sql = Regex.Replace(sql, @"\bOFFSET\s+(\S+)\s+ROWS?\s+FETCH\s+(?:NEXT|FIRST)\s+(\S+)\s+ROWS?\s+ONLY\b", "LIMIT $2 OFFSET $1", I);
        // SQL Server turns a quoted number compared with LEN() into a number; SQLite would compare text with integer.
        sql = Regex.Replace(sql, @"(\bLEN\s*\([^()]*\)\s*(?:<=|>=|<>|=|<|>)\s*)'(\d+)'", "$1$2", I);
        sql = Regex.Replace(sql, @"\bISNULL\s*\(", "ifnull(", I);
        sql = Regex.Replace(sql, @"\bSCOPE_IDENTITY\s*\(\s*\)|@@IDENTITY\b", "last_insert_rowid()", I);
        sql = Regex.Replace(sql, @"\b(LEFT|RIGHT)\s*\(", "tsql_$1(", I);
        sql = Regex.Replace(sql, @"@@TRANCOUNT\b", TranId != 0 ? "1" : "0", I);
        sql = Regex.Replace(sql, @"@@ROWCOUNT\b", rowCount.ToString(), I);
        sql = Regex.Replace(sql, @"(?<![\w'])N'", "'");
        sql = Regex.Replace(sql, @"^TRUNCATE\s+TABLE\s+", "DELETE FROM ", I);
        sql = Regex.Replace(sql, @"\(\s*MAX\s*\)", "(2147483647)", I);
        sql = Regex.Replace(sql, @"\bDEFAULT\s+(\w+\s*\(\s*\))", "DEFAULT ($1)", I);
        sql = Regex.Replace(sql, @"\b(?:BIG)?INT\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)\s+(?:NOT\s+NULL\s+)?PRIMARY\s+KEY\b", "INTEGER PRIMARY KEY AUTOINCREMENT", I);
        var output = Regex.Match(sql, @"\s+OUTPUT\s+((?:INSERTED|DELETED)\.[\s\S]*?)(?=\s+(?:VALUES|WHERE|FROM|SELECT|DEFAULT)\b|\s*$)", I);
        if (output.Success)
        {
            sql = sql.Remove(output.Index, output.Length).TrimEnd() + " RETURNING " + Regex.Replace(output.Groups[1].Value, @"\b(INSERTED|DELETED)\.", "", I);
        }
        // UPDATE/DELETE [TOP (n)] alias … FROM table alias [WHERE …] (Hangfire): SQLite's alias form, TOP as a rowid subquery.
        sql = Regex.Replace(sql, @"\s+OPTION\s*\((?:[^()]|\([^()]*\))*\)\s*$", "", I);
        sql = Regex.Replace(sql, @"\bDATEADD\s*\(\s*(\w+)\s*,", "dateadd('$1',", I);
        var ud = Regex.Match(sql, @"^(?<v>UPDATE|DELETE)\s+(?:TOP\s*\(\s*(?<n>[^)]+?)\s*\)\s*)?(?<a>\[?\w+\]?)\s+(?<set>SET\s+[\s\S]*?\s+)?FROM\s+(?<t>\[?\w+\]?)\s+(?:AS\s+)?\k<a>(?:\s+(?<w>WHERE\s+[\s\S]*?))?(?<r>\s+RETURNING\s+[\s\S]*)?$", I);
        if (ud.Success)
        {
            var (v, a, t, w) = (ud.Groups["v"].Value.ToUpperInvariant(), ud.Groups["a"].Value, ud.Groups["t"].Value, ud.Groups["w"].Value);
            if (ud.Groups["n"].Success) w = $"WHERE {a}.rowid IN (SELECT {a}.rowid FROM {t} AS {a} {w} LIMIT {ud.Groups["n"].Value})";
            sql = $"{(v == "DELETE" ? "DELETE FROM" : "UPDATE")} {t} AS {a} {ud.Groups["set"].Value}{w}{ud.Groups["r"].Value}";
        }
        if (output.Success) retTable = Regex.Match(sql, @"^(?:INSERT\s+INTO|UPDATE)\s+\[?([^\]\s(]+)", I).Groups[1].Value;
        foreach (var p in pars.Keys) sql = Regex.Replace(sql, Regex.Escape(p) + @"\b", p, I);
        return sql;
    }

    Outcome Run(string sql, string original, IReadOnlyDictionary<string, object> pars, string retTable = null)
    {
        var o = new Outcome();
        if (sql != Regex.Replace(original, @"\s+", " ") && sql != original) log($"   sqlite: {Regex.Replace(sql, @"\s+", " ")}");
        try
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            foreach (var (k, v) in pars) cmd.Parameters.AddWithValue(k, ToSqlite(v));
            var decl = DeclTypes(sql);
            using (var rd = cmd.ExecuteReader())
            {
                if (rd.FieldCount > 0)
                {
                    o.Rows = [];
                    while (rd.Read()) { var row = new object[rd.FieldCount]; rd.GetValues(row); o.Rows.Add(row); }
                    o.Cols = Enumerable.Range(0, rd.FieldCount).Select(i => BuildCol(rd.GetName(i), i < decl.Length ? decl[i] : null, retTable, o.Rows, i)).ToList();
                }
            }
            // After a WITH, the statement is the verb that follows the common table expressions.
            var verb = Regex.Match(sql, @"^\s*(?:WITH\b[\s\S]*?\)\s*(?=(?:INSERT|UPDATE|DELETE|SELECT)\b))?(INSERT|UPDATE|DELETE|SELECT|WITH)", I).Groups[1].Value.ToUpperInvariant();
            o.CurCmd = verb switch { "INSERT" => 0xC3, "UPDATE" => 0xC5, "DELETE" => 0xC4, "" => 0, _ => 0xC1 };
            o.Count = o.CurCmd is 0xC3 or 0xC5 or 0xC4 ? conn.Changes() : o.Rows?.Count ?? 0;
            o.Counted = o.CurCmd != 0;
            if (o.Counted) rowCount = o.Count;
            log(o.Cols != null ? $"   -> {o.Rows.Count} row(s): {string.Join(", ", o.Cols.Select(c => c.Name + " " + c.Kind))}" + (o.CurCmd == 0xC1 ? "" : $"; {o.Count} affected")
                : o.Counted ? $"   -> {o.Count} affected" : "   -> done");
            // Query notifications (Broker.cs): a SELECT sent with a request subscribes to its tables; a change fires them.
            if (Notify is { } qn && o.CurCmd == 0xC1)
            {
                Broker.Subscribe(Db, Regex.Matches(sql, @"\b(?:FROM|JOIN)\s+\[?(\w+)", I).Select(x => x.Groups[1].Value), qn.Id, qn.Deploy);
                log($"   -> query notification subscribed ({qn.Deploy})");
            }
            else if (o.CurCmd is 0xC3 or 0xC5 or 0xC4 && o.Count > 0
                && Broker.Changed(Db, Regex.Match(sql, @"^(?:INSERT\s+(?:OR\s+\w+\s+)?INTO|UPDATE|DELETE\s+FROM)\s+\[?(\w+)", I).Groups[1].Value, verb.ToLowerInvariant()) > 0)
                log("   -> query notification fired");
        }
        catch (SqliteException e) when (e.SqliteErrorCode == 19)
        {
            // Unique and primary key violations both give 2627, NOT NULL gives 515, and any other
            // constraint gives 547. SQL Server gives 2601 for a duplicate in a unique index.
            o.ErrorNumber = e.SqliteExtendedErrorCode switch { 2067 or 1555 => 2627, 1299 => 515, _ => 547 };
            o.ErrorText = e.Message; o.Counted = false; o.Cols = null;
            log($"   -> error {o.ErrorNumber}: {e.Message}");
        }
        // InvalidOperationException: "Must add values for the following parameters" (T-SQL variables of a batch not run here).
        catch (Exception e) when (e is SqliteException or InvalidOperationException) { log($"   -> not run: {e.Message}"); o = new Outcome(); }
        return o;
    }

    string[] DeclTypes(string sql)
    {
        if (raw.sqlite3_prepare_v2(conn.Handle, sql, out var stmt) != 0) { stmt.Dispose(); return []; }
        using (stmt) return Enumerable.Range(0, raw.sqlite3_column_count(stmt)).Select(i => raw.sqlite3_column_decltype(stmt, i).utf8_to_string()).ToArray();
    }

    public static object ToSqlite(object v) => v switch
    {
        bool b => b ? 1L : 0L,
        decimal d => (double)d,
        float f => (double)f,
        Guid g => g.ToString(),
        DateTime d => d.TimeOfDay == TimeSpan.Zero ? d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : Store.Stamp(d),
        null => DBNull.Value,
        _ => v
    };

    // ---------- result typing ----------

    Col BuildCol(string name, string decl, string retTable, List<object[]> rows, int i)
    {
        if (decl == null && !string.IsNullOrEmpty(retTable))
        {
            using var c = conn.CreateCommand();
            c.CommandText = "SELECT type FROM pragma_table_info(@t) WHERE name = @n COLLATE NOCASE";
            c.Parameters.AddWithValue("@t", retTable); c.Parameters.AddWithValue("@n", name);
            decl = c.ExecuteScalar() as string;
        }
        var col = new Col(name, KindOf(decl, out var p, out var s) ?? Infer(rows.Select(r => r[i])));
        if (col.Kind == Kind.Dec) { col.Prec = p; col.Scale = s; }
        while (true)
        {
            try
            {
                var conv = rows.Select(r => ConvertTo(col.Kind, r[i])).ToList();
                for (int k = 0; k < rows.Count; k++) rows[k][i] = conv[k];
                if (col.Kind == Kind.Str && conv.Any(v => v is string t && t.Length > 4000)) col.Kind = Kind.StrMax;
                if (col.Kind == Kind.Bin && conv.Any(v => v is byte[] b && b.Length > 8000)) col.Kind = Kind.BinMax;
                return col;
            }
            catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException or ArgumentException)
            {
                // A value that fails to convert widens the whole column: the smaller integer kinds
                // become bigint and anything else becomes string. SQL Server keeps the declared
                // type and fails instead.
                col.Kind = col.Kind is Kind.Int1 or Kind.Int2 or Kind.Int4 ? Kind.Int8 : Kind.Str;
            }
        }
    }

    static Kind? KindOf(string decl, out byte prec, out byte scale)
    {
        prec = 18; scale = 4;
        if (string.IsNullOrWhiteSpace(decl)) return null;
        var t = decl.Trim().ToLowerInvariant();
        var ps = Regex.Match(t, @"\(\s*(\d+)\s*(?:,\s*(\d+))?\s*\)");
        bool max = t.Contains("max") || ps.Success && long.Parse(ps.Groups[1].Value) > 8000;
        t = Regex.Replace(t, @"\s*\(.*$", "");
        if (t.Contains("char") || t.Contains("text") || t.Contains("clob") || t is "xml" or "sysname") return max || t is "text" or "ntext" or "clob" or "xml" ? Kind.StrMax : Kind.Str;
        if (t.Contains("binary") || t.Contains("blob") || t is "image" or "rowversion") return max || t is "blob" or "image" ? Kind.BinMax : Kind.Bin;
        if (t.StartsWith("datetime2") || t.StartsWith("datetimeoffset")) return Kind.DateTime2;
        if (t.Contains("datetime") || t == "timestamp") return Kind.DateTime;
        if (t == "date") return Kind.Date;
        // time columns are sent as strings rather than SQL Server's time type.
        if (t.StartsWith("time")) return Kind.Str;
        if (t.Contains("unique") || t == "guid") return Kind.Guid;
        if (t is "bigint" or "integer") return Kind.Int8;
        if (t == "smallint") return Kind.Int2;
        if (t == "tinyint") return Kind.Int1;
        if (t.Contains("int")) return Kind.Int4;
        if (t.StartsWith("bit") || t.StartsWith("bool")) return Kind.Bit;
        if (t.Contains("money")) { prec = (byte)(t == "smallmoney" ? 10 : 19); return Kind.Dec; }
        if (t.StartsWith("dec") || t.StartsWith("numeric"))
        {
            if (ps.Success) { prec = (byte)Math.Min(38, int.Parse(ps.Groups[1].Value)); scale = (byte)(ps.Groups[2].Success ? int.Parse(ps.Groups[2].Value) : 0); }
            return Kind.Dec;
        }
        if (t.StartsWith("float") || t.StartsWith("double")) return Kind.Float;
        if (t == "real") return Kind.Real;
        return null;
    }

    static Kind Infer(IEnumerable<object> values)
    {
        var vs = values.Where(v => v is not DBNull).ToList();
        if (vs.Count == 0) return Kind.Str;
        if (vs.All(v => v is long)) return vs.All(v => (long)v is >= int.MinValue and <= int.MaxValue) ? Kind.Int4 : Kind.Int8;
        if (vs.All(v => v is long or double)) return Kind.Float;
        if (vs.All(v => v is byte[])) return Kind.Bin;
        return Kind.Str;
    }

    static object ConvertTo(Kind k, object v)
    {
        if (v is DBNull) return v;
        var inv = CultureInfo.InvariantCulture;
        switch (k)
        {
            case Kind.Int1: return (long)checked((byte)AsLong(v));
            case Kind.Int2: return (long)checked((short)AsLong(v));
            case Kind.Int4: return (long)checked((int)AsLong(v));
            case Kind.Int8: return AsLong(v);
            case Kind.Bit: return v switch { string s when s.Trim() is "1" or "0" => s.Trim() == "1", string s => bool.Parse(s.Trim()), _ => Convert.ToDouble(v, inv) != 0 };
            case Kind.Dec: return v is string ds ? decimal.Parse(ds, NumberStyles.Float, inv) : Convert.ToDecimal(v, inv);
            case Kind.Float or Kind.Real: return v is string fs ? double.Parse(fs, NumberStyles.Float, inv) : Convert.ToDouble(v, inv);
            case Kind.DateTime or Kind.DateTime2 or Kind.Date: return DateTime.Parse((string)v, inv, DateTimeStyles.AllowWhiteSpaces);
            case Kind.Guid: return v is byte[] g ? new Guid(g) : Guid.Parse((string)v);
            case Kind.Bin or Kind.BinMax: return (byte[])v;
            default: return v switch { byte[] b => "0x" + Convert.ToHexString(b), double d => d.ToString("R", inv), _ => Convert.ToString(v, inv) };
        }
    }

    static long AsLong(object v) => v switch
    {
        long l => l,
        double d when d == Math.Floor(d) => checked((long)d),
        string s => long.Parse(s.Trim(), CultureInfo.InvariantCulture),
        _ => throw new FormatException()
    };

    // ---------- bulk load ----------

    public Outcome BulkInsert(List<string> names, List<object[]> rows)
    {
        var o = new Outcome { CurCmd = 0xC3 };
        if (BulkTable == null) { log("   -> not run: no INSERT BULK before the rows"); return o; }
        try
        {
            bool own = TranId == 0;
            if (own) Exec("BEGIN IMMEDIATE");
            using var cmd = conn.CreateCommand();
            cmd.CommandText = $"INSERT INTO {BulkTable} ({string.Join(", ", names.Select(n => $"[{n}]"))}) VALUES ({string.Join(", ", names.Select((_, i) => "@p" + i))})";
            foreach (var row in rows)
            {
                cmd.Parameters.Clear();
                for (int i = 0; i < names.Count; i++) cmd.Parameters.AddWithValue("@p" + i, ToSqlite(row[i]));
                o.Count += cmd.ExecuteNonQuery();
            }
            if (own) Exec("COMMIT");
            log($"   -> {o.Count} row(s) inserted into {BulkTable}");
        }
        catch (SqliteException e)
        {
            if (TranId == 0) try { Exec("ROLLBACK"); } catch (SqliteException) { }
            o.ErrorNumber = 4815; o.ErrorText = e.Message; o.Counted = false;
            log($"   -> error: {e.Message}");
        }
        BulkTable = null;
        return o;
    }
}

static class SqliteConnectionExtensions
{
    public static long Changes(this SqliteConnection c) => raw.sqlite3_changes(c.Handle);
}
