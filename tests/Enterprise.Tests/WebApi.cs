using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace Enterprise.Tests;

/// <summary>
/// The web API (006) as Program wires it, on a test server, with its own SQL Server stand-in. The
/// settings that Program reads before building the host come in as environment variables. The PDV
/// backend stand-in (stubs/PdvBackendStandIn) answers at PdvBackendUrl.
/// </summary>
public sealed class WebApi : WebApplicationFactory<Program>
{
    public const string Key = "test-api-key";
    public SqlStandIn Sql { get; } = new();
    public string Root { get; } = Directory.CreateTempSubdirectory("webapi").FullName;
    private readonly Process _backend;

    public WebApi()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _backend = Process.Start("dotnet", [Path.Combine(AppContext.BaseDirectory, "PdvBackendStandIn.dll"), $"http://127.0.0.1:{port}"]);
        for (var until = DateTime.UtcNow.AddSeconds(30); ; Thread.Sleep(100))
            try { using var _ = new TcpClient("127.0.0.1", port); break; }
            catch (SocketException) when (DateTime.UtcNow < until) { }
        foreach (var (name, value) in new[]
        {
            ("ConnectionStrings__MSSqlConnection", Sql.ServerConnectionString),
            ("ConnectionStrings__MSSqlOpeConnection", Sql.ServerConnectionString),
            ("ConnectionStrings__FiscoCloudConnection", Sql.ConnectionString("Hangfire")),
            ("Authentication__ApiKey", Key),
            ("RootDataPath", Root + "/"),
            ("PdvBackendUrl", $"http://127.0.0.1:{port}"),
        })
            Environment.SetEnvironmentVariable(name, value);
    }

    /// <summary>A client that sends the API key and does not follow redirects.</summary>
    public HttpClient Api()
    {
        var client = CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        client.DefaultRequestHeaders.Add("X-Api-Key", Key);
        return client;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        Sql.Dispose();
        try { _backend.Kill(true); _backend.WaitForExit(5000); } catch (InvalidOperationException) { }
        _backend.Dispose();
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }
}

[CollectionDefinition("web")]
public class WebCollection : ICollectionFixture<WebApi>;
