using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Enterprise.Tests;

/// <summary>
/// The SQL Server stand-in (stubs/SqlServerStandIn) on a free port with a fresh data folder and the
/// sample seed, shared by the tests of the "sql" collection. Log() returns what it printed: every
/// statement that reached it, with its parameters and outcome.
/// </summary>
public sealed class SqlStandIn : IDisposable
{
    private readonly Process _process;
    private readonly List<string> _lines = [];
    private readonly string _dataFolder = Directory.CreateTempSubdirectory("sqlstandin").FullName;

    /// <summary>Server-only connection string ending with ';' (as ConnectionStrings:MSSqlConnection).</summary>
    public string ServerConnectionString { get; }

    public SqlStandIn()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        ServerConnectionString = $"Server=127.0.0.1,{port};User Id=sa;Password=x;Encrypt=False;TrustServerCertificate=True;";

        var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var a in new[] { Path.Combine(AppContext.BaseDirectory, "SqlServerStandIn.dll"), "127.0.0.1", port.ToString(), _dataFolder,
                     Path.Combine(UpdaterTests.RepoRoot(), "stubs", "SqlServerStandIn", "seed.sql") })
            psi.ArgumentList.Add(a);
        var listening = new TaskCompletionSource();
        _process = new Process { StartInfo = psi };
        _process.OutputDataReceived += (_, e) =>
        {
            if (e.Data == null) return;
            lock (_lines) _lines.Add(e.Data);
            if (e.Data.Contains("listening on")) listening.TrySetResult();
        };
        _process.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (_lines) _lines.Add(e.Data); };
        _process.Start();
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
        if (!listening.Task.Wait(TimeSpan.FromSeconds(60)))
            throw new InvalidOperationException("SQL Server stand-in did not start:\n" + Log());
    }

    public string ConnectionString(string database) => ServerConnectionString + "Database=" + database;

    /// <summary>
    /// The printed lines so far, one per line. Output arrives a moment after the answer, so it
    /// first waits (up to 5 s) until every expected fragment has been printed.
    /// </summary>
    public string Log(params string[] waitFor)
    {
        var until = DateTime.UtcNow.AddSeconds(5);
        while (true)
        {
            string text;
            lock (_lines) text = string.Join("\n", _lines);
            if (waitFor.All(text.Contains) || DateTime.UtcNow > until) return text;
            Thread.Sleep(20);
        }
    }

    public void ClearLog() { lock (_lines) _lines.Clear(); }

    public void Dispose()
    {
        try { _process.Kill(true); _process.WaitForExit(5000); } catch (InvalidOperationException) { }
        _process.Dispose();
        try { Directory.Delete(_dataFolder, true); } catch (IOException) { }
    }
}

[CollectionDefinition("sql")]
public class SqlCollection : ICollectionFixture<SqlStandIn>;
