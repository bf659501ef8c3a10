// Stands in for SQL Server on the test/dev machine: listens on TCP, speaks enough TDS 7.4 (no TLS) for
// Microsoft.Data.SqlClient and Mono's System.Data.SqlClient, and hands the SQL to SQLite files in a data folder.
// Usage: SqlServerStandIn [host=127.0.0.1] [port=1433] [dataFolder=./sqldata] [seed.sql]
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

static class Program
{
    static readonly object Gate = new();
    public static void Log(int spid, string s) { lock (Gate) Console.WriteLine($"[{spid}] {s}"); }

    static async Task Main(string[] args)
    {
        var host = args.Length > 0 ? args[0] : "127.0.0.1";
        var port = args.Length > 1 ? int.Parse(args[1]) : 1433;
        var dir = Path.GetFullPath(args.Length > 2 ? args[2] : "./sqldata");
        Directory.CreateDirectory(dir);
        var store = new Store(dir);
        if (args.Length > 3) store.Seed(args[3]);
        var listener = new TcpListener(IPAddress.Parse(host), port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in listening on {host}:{port}, data in {dir}");
        int spid = 50;
        while (true)
        {
            var client = await listener.AcceptTcpClientAsync();
            var s = new Session(client, store, Interlocked.Increment(ref spid));
            _ = Task.Run(s.RunAsync);
        }
    }
}

/// <summary>One client connection: reads TDS messages and answers each one.</summary>
sealed class Session(TcpClient client, Store store, int spid)
{
    NetworkStream net;
    int packetSize = 4096;
    SqlSession sql;
    void Log(string s) => Program.Log(spid, s);

    public async Task RunAsync()
    {
        try
        {
            net = client.GetStream();
            var pending = ReadMessageAsync();
            while (await pending is var (type, status, data) && data != null)
            {
                var w = new TdsWriter();
                var work = Task.Run(() => Handle(w, type, status, data));
                // Nothing but an attention can arrive while a request runs: it interrupts the SQLite statement.
                pending = ReadMessageAsync();
                bool attention = await Task.WhenAny(work, pending) == pending && pending.Result.Item1 == 0x06;
                if (attention) sql?.Interrupt();
                await work;
                if (attention) { Log("attention: statement interrupted"); w.Done(0xFD, 0x20, 0, 0); pending = ReadMessageAsync(); }
                await w.SendAsync(net, type == 0x10 ? 4096 : packetSize, spid: (byte)spid);
                if (type == 0x10) packetSize = Math.Clamp(loginPacketSize, 512, 32767);
            }
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
        catch (Exception e) { Log("connection error: " + e); }
        finally { sql?.Dispose(); client.Dispose(); Log("disconnected"); }
    }

    void Handle(TdsWriter w, byte type, byte status, byte[] data)
    {
        try
        {
            if ((status & 0x18) != 0 && sql != null) { sql.Reset((status & 0x10) != 0); w.EnvChangeBin(18, [], []); }
            Dispatch(w, type, data);
        }
        catch (Exception e) when (e is SqliteException or NotSupportedException) { Log("   -> error: " + e.Message); w.Error(50000, e.Message); w.Done(0xFD, 0x02, 0, 0); }
    }

    void Dispatch(TdsWriter w, byte type, byte[] data)
    {
        switch (type)
        {
            case 0x12: PreLogin(w); break;
            case 0x10: Login(w, data); break;
            case 0x01: Batch(w, data); break;
            case 0x03: Rpc(w, data); break;
            case 0x0E: Transaction(w, data); break;
            case 0x07: Bulk(w, data); break;
            case 0x06: Log("attention"); w.Done(0xFD, 0x20, 0, 0); break;
            default: Log($"packet type 0x{type:X2} not handled"); w.Done(0xFD, 0x02, 0, 0); break;
        }
    }

    async Task<(byte, byte, byte[])> ReadMessageAsync()
    {
        var ms = new MemoryStream();
        var head = new byte[8];
        byte type = 0, status = 0;
        for (bool first = true; ; first = false)
        {
            try { await net.ReadExactlyAsync(head); } catch (EndOfStreamException) { return (0, 0, null); }
            if (first) { type = head[0]; status = head[1]; }
            var body = new byte[BinaryPrimitives.ReadUInt16BigEndian(head.AsSpan(2)) - 8];
            await net.ReadExactlyAsync(body);
            ms.Write(body);
            if ((head[1] & 0x01) != 0) return (type, status, ms.ToArray());
        }
    }

    static void PreLogin(TdsWriter w)
    {
        // Options VERSION, ENCRYPTION (2 = ENCRYPT_NOT_SUP), INSTOPT, MARS (off), then TERMINATOR.
        (byte Token, byte[] Data)[] opts = [(0, [16, 0, 0x10, 0x00, 0, 0]), (1, [2]), (2, [0]), (4, [0])];
        int off = opts.Length * 5 + 1;
        foreach (var (t, d) in opts) { w.U8(t); w.U8(off >> 8); w.U8(off); w.U8(0); w.U8(d.Length); off += d.Length; }
        w.U8(0xFF);
        foreach (var (_, d) in opts) w.Bytes(d);
    }

    int loginPacketSize;
    void Login(TdsWriter w, byte[] d)
    {
        string Field(int pos) => Encoding.Unicode.GetString(d, BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(pos)), BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(pos + 2)) * 2);
        loginPacketSize = BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(8));
        if (loginPacketSize == 0) loginPacketSize = 4096;
        var db = Field(68);
        if (db.Length == 0) db = "master";
        // The password in the login record is never read, so any user name logs in, where SQL
        // Server rejects wrong credentials with a login failure.
        sql = new SqlSession(store, Log) { LoginDb = db };
        sql.Use(db);
        Log($"login user={Field(40)} app={Field(48)} host={Field(36)} database={db} packet={loginPacketSize}");
        w.EnvChange(1, db, "master");
        w.EnvChangeBin(7, TdsWriter.Collation, []);
        w.LoginAck();
        w.EnvChange(4, Math.Clamp(loginPacketSize, 512, 32767).ToString(), "4096");
        w.Done(0xFD, 0, 0, 0);
    }

    void Batch(TdsWriter w, byte[] d)
    {
        var r = new TdsReader(d);
        sql.Notify = r.AllHeaders();
        var text = r.UStr((d.Length - r.P) / 2);
        Emit(w, sql.RunBatch(text, new Dictionary<string, object>()), false);
    }

    static void Emit(TdsWriter w, List<Outcome> outs, bool inProc)
    {
        for (int i = 0; i < outs.Count; i++)
        {
            var o = outs[i];
            o.Env?.Invoke(w);
            if (o.ErrorNumber != 0) w.Error(o.ErrorNumber, o.ErrorText);
            if (o.Cols != null) { w.ColMetadata(o.Cols); foreach (var row in o.Rows) w.Row(o.Cols, row); }
            int status = (inProc || i < outs.Count - 1 ? 0x01 : 0) | (o.Counted ? 0x10 : 0) | (o.ErrorNumber != 0 ? 0x02 : 0);
            w.Done(inProc ? (byte)0xFF : (byte)0xFD, status, o.CurCmd, o.Count);
        }
        if (outs.Count == 0 && !inProc) w.Done(0xFD, 0, 0, 0);
    }

    sealed record Param(string Name, byte Status, TypeInfo Type, object Value);
    static int nextHandle;

    void Rpc(TdsWriter w, byte[] d)
    {
        var r = new TdsReader(d);
        sql.Notify = r.AllHeaders();
        while (!r.End)
        {
            var nameLen = r.U16();
            var proc = nameLen == 0xFFFF
                ? r.U16() switch { 10 => "sp_executesql", 11 => "sp_prepare", 12 => "sp_execute", 13 => "sp_prepexec", 15 => "sp_unprepare", var id => $"procid {id}" }
                : r.UStr(nameLen);
            r.U16();
            var ps = new List<Param>();
            while (!r.End && r.Peek is not (0x80 or 0xFF or 0xFE))
            {
                var name = r.BVarChar();
                var st = r.U8();
                var t = TypeInfo.Read(r);
                ps.Add(new Param(name, st, t, t.ReadValue(r)));
            }
            bool more = !r.End;
            if (more) r.U8();
            RunRpc(w, proc, ps, more);
        }
    }

    void RunRpc(TdsWriter w, string proc, List<Param> ps, bool more)
    {
        string stmt = null; int skip = 0, handle = 0;
        switch (proc.ToLowerInvariant().Replace("dbo.", "").Replace("[", "").Replace("]", ""))
        {
            case "sp_executesql": stmt = ps[0].Value as string; skip = 2; break;
            case "sp_prepexec" or "sp_prepare":
                handle = Interlocked.Increment(ref nextHandle);
                sql.Prepared[handle] = ps[2].Value as string;
                if (proc == "sp_prepexec") stmt = sql.Prepared[handle];
                skip = proc == "sp_prepare" ? ps.Count : 3; break;
            case "sp_execute": sql.Prepared.TryGetValue((int)(long)ps[0].Value, out stmt); skip = 1; break;
            case "sp_unprepare": skip = ps.Count; break;
        }
        var user = ps.Skip(skip).ToList();
        Log($"{sql.Db}> RPC {proc}" + (stmt == null && skip == 0 ? "" : $" ({user.Count} parameter(s))"));
        foreach (var p in user) Log($"   {p.Name} = {TdsWriter.Show(p.Value)} ({p.Type.Name}{((p.Status & 1) != 0 ? " output" : "")})");
        // A procedure of the seed (-- procedure: NAME) runs its SQLite body with the call's parameters.
        var body = stmt == null && skip == 0 ? store.Procedure(sql.Db, proc) : null;
        if (body != null) { Log("   -> runs its body from the seed"); stmt = body; }
        var outs = stmt != null ? sql.RunBatch(stmt, user.Where(p => p.Name.Length > 0).GroupBy(p => p.Name).ToDictionary(g => g.Key, g => g.First().Value)) : [];
        // An unknown procedure succeeds here with no result and return status 0, where SQL Server
        // fails the call with an error that the procedure cannot be found.
        if (stmt == null && skip == 0 && body == null) Log($"   -> not run: stored procedure {proc} (no such procedure here), return status 0");
        Emit(w, outs, true);
        // The return status is always 0 here, where SQL Server sends the value that the procedure
        // returns.
        w.ReturnStatus(0);
        // Output parameters come back NULL outside the three cases below, where SQL Server sends
        // back the values that the statement assigned to them.
        for (int i = 0; i < ps.Count; i++)
        {
            var p = ps[i];
            if ((p.Status & 1) == 0) continue;
            if (handle != 0 && i == 0) w.ReturnValue(i, p.Name, p.Type, x => { x.U8(4); x.I32(handle); });
            // An int the batch sets (SET @p = …) is a counter of its procedural part, which is not run here: 0, as over no data.
            else if (p.Type is { Type: 0x26, Len: 4 } && stmt != null && System.Text.RegularExpressions.Regex.IsMatch(stmt, @"\bSET\s+" + p.Name + @"\s*=", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                w.ReturnValue(i, p.Name, p.Type, x => { x.U8(4); x.I32(0); });
            // BEGIN DIALOG (SqlDependency's set-up) hands back a new conversation handle.
            else if (p.Type.Type == 0x24 && stmt?.Contains("BEGIN DIALOG", StringComparison.OrdinalIgnoreCase) == true)
                w.ReturnValue(i, p.Name, p.Type, x => { x.U8(16); x.Bytes(Guid.NewGuid().ToByteArray()); });
            else w.ReturnValue(i, p.Name, p.Type, p.Type.WriteNull);
        }
        w.Done(0xFE, more ? 0x01 : 0, 0, 0);
    }

    void Transaction(TdsWriter w, byte[] d)
    {
        var r = new TdsReader(d);
        r.SkipAllHeaders();
        int type = r.U16();
        string Name() => r.End ? "" : Encoding.Unicode.GetString(r.Bytes(r.U8()));
        switch (type)
        {
            case 5:
                var desc = sql.Begin(); Log($"{sql.Db}> begin transaction"); w.EnvChangeBin(8, desc, []); break;
            case 7 or 8:
                var name = Name();
                int flags = r.End ? 0 : r.U8();
                if (type == 8 && name.Length > 0) { sql.Savepoint(name, true); Log($"{sql.Db}> rollback to savepoint {name}"); break; }
                var old = sql.End(type == 7);
                Log($"{sql.Db}> {(type == 7 ? "commit" : "rollback")} transaction");
                w.EnvChangeBin(type == 7 ? 9 : 10, [], old);
                if ((flags & 1) != 0) { w.EnvChangeBin(8, sql.Begin(), []); Log("   -> new transaction begun"); }
                break;
            case 9:
                var sp = Name(); sql.Savepoint(sp, false); Log($"{sql.Db}> save transaction {sp}"); break;
            // Other transaction manager requests, such as enlisting in a distributed transaction,
            // get only a DONE token here and change nothing, where SQL Server would act on them.
            default: Log($"transaction manager request {type} acknowledged"); break;
        }
        w.Done(0xFD, 0, 0, 0);
    }

    void Bulk(TdsWriter w, byte[] d)
    {
        var r = new TdsReader(d);
        var cols = new List<(string Name, TypeInfo Type)>();
        var rows = new List<object[]>();
        if (r.U8() == 0x81)
        {
            int n = r.U16();
            for (int i = 0; i < n; i++)
            {
                r.U32(); r.U16();
                var t = TypeInfo.Read(r);
                if (t.Type is 0x22 or 0x23 or 0x63) for (int parts = r.U8(); parts > 0; parts--) r.USVarChar();
                cols.Add((r.BVarChar(), t));
            }
            while (!r.End && r.Peek == 0xD1)
            {
                r.U8();
                rows.Add(cols.Select(c => c.Type.ReadValue(r)).ToArray());
            }
        }
        Log($"{sql.Db}> bulk load rows: {rows.Count} x ({string.Join(", ", cols.Select(c => c.Name + " " + c.Type.Name))})");
        foreach (var row in rows.Take(5)) Log("   " + string.Join(", ", row.Select(TdsWriter.Show)));
        Emit(w, [sql.BulkInsert(cols.Select(c => c.Name).ToList(), rows)], false);
    }
}
