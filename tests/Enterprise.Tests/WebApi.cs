using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace Enterprise.Tests;

/// <summary>
/// The web API (006) as Program wires it, on a test server, with its own SQL Server stand-in. The
/// settings that Program reads before building the host come in as environment variables.
/// </summary>
public sealed class WebApi : WebApplicationFactory<Program>
{
    public const string Key = "test-api-key";
    public SqlStandIn Sql { get; } = new();
    public string Root { get; } = Directory.CreateTempSubdirectory("webapi").FullName;

    public WebApi()
    {
        foreach (var (name, value) in new[]
        {
            ("ConnectionStrings__MSSqlConnection", Sql.ServerConnectionString),
            ("ConnectionStrings__MSSqlOpeConnection", Sql.ServerConnectionString),
            ("ConnectionStrings__FiscoCloudConnection", Sql.ConnectionString("Hangfire")),
            ("Authentication__ApiKey", Key),
            ("RootDataPath", Root + "/"),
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
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }
}

[CollectionDefinition("web")]
public class WebCollection : ICollectionFixture<WebApi>;
