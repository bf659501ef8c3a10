using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using SolviRo.Interfaces;
using SolviRo.Services;
using Xunit;

namespace Enterprise.Tests;

/// <summary>006 startup initialization, the startup key and the request audit trail, through the real Program.</summary>
[Collection("web")]
public class StartupAuditTests(WebApi web)
{
    private static async Task ReadyAsync(IServiceProvider services)
    {
        var state = services.GetRequiredService<StartupInitializationState>();
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(90));
        await state.WaitForInitializationCompletionAsync(cts.Token);
        Assert.True(state.IsReady, state.LastError);
    }

    [Fact]
    public async Task Startup_reads_the_key_checks_the_databases_seeds_the_users_in_order_and_marks_ready()
    {
        web.Sql.ClearLog();
        // A second host of the same Program, with the seed on and an AUTH database of its own.
        using var app = web.WithWebHostBuilder(b => b.UseSetting("AuthSeed:Enabled", "true").UseSetting("AuthDbName", "BDAuth_Startup"));
        await ReadyAsync(app.Services);

        var log = web.Sql.Log();
        int At(string fragment)
        {
            var i = log.IndexOf(fragment, StringComparison.Ordinal);
            Assert.True(i >= 0, fragment + " did not reach the stand-in");
            return i;
        }
        string[] steps =
        [
            "@p0 = '1042'", "FROM sci WHERE CODIGO = @p0", "FROM dbo.[orderlog]", "CREATE OR ALTER PROCEDURE dbo.pdvorderpayments_upsert",
            "SELECT COUNT(*) FROM dbo.PdvCmxX", "CREATE DATABASE [BDAuth_Startup]", "CREATE TABLE dbo.Users", "@p0 = 'adminuser'", "INSERT INTO Users",
            "@p1 = 'SEED_ADMIN_OK'", "SELECT TOP (1) PdvPrm_HorCie FROM PdvPrm"
        ];
        Assert.Equal(steps.Select(At).Order(), steps.Select(At));
        // The stored password is the salted SHA-512 hash (96 bytes in base64), never the password itself.
        Assert.Matches(@"@p1 = '[A-Za-z0-9+/]{128}' \(nvarchar\)", log);
        Assert.DoesNotContain("@p1 = '<ADMIN_SEED_PASSWORD>'", log);

        using var scope = app.Services.CreateScope();
        var auth = scope.ServiceProvider.GetRequiredService<IAuthService>();
        Assert.True((await auth.authenticate("adminuser", "<ADMIN_SEED_PASSWORD>")).Succeeded);
    }

    [Fact]
    public async Task A_request_leaves_an_audit_row_with_its_payload()
    {
        await ReadyAsync(web.Services);
        web.Sql.ClearLog();

        var response = await web.Api().GetAsync("/api/v1/employees/1071?page=7");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The writer drains the queue in the background (earlier requests' rows may come first).
        const string payload = @"(?s)@p5 = '\?page=7'.*""id"":""1071"".*INSERT INTO AuditLogPayload";
        var log = "";
        for (var until = DateTime.UtcNow.AddSeconds(10); !Regex.IsMatch(log = web.Sql.Log(), payload) && DateTime.UtcNow < until;) await Task.Delay(50);
        Assert.Matches(@"(?s)@p1 = 'GET_OK'.*@p2 = 'api/v1/employees/\{id\}'.*@p3 = '/api/v1/employees/1071'.*@p5 = True.*@p7 = 200 .*@p8 = 'apikeyuser'.*INSERT INTO AuditLog \(", log);
        Assert.Matches(payload, log);
    }

    [Fact]
    public async Task A_json_body_cut_at_the_capture_limit_is_stored_with_its_secrets_masked()
    {
        await ReadyAsync(web.Services);
        var json = JsonSerializer.Serialize(new { password = "MUY-SECRETO", pad = new string('x', 250_000) });

        var response = await web.Api().PostAsync("/api/v1/maintenance/audit/cleanup?daysToKeep=30", new StringContent(json, Encoding.UTF8, "application/json"));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        await using var auth = new SqlConnection(web.Sql.ConnectionString("BDAuth_Pdv"));
        await auth.OpenAsync();
        byte[]? body = null;
        for (var until = DateTime.UtcNow.AddSeconds(10); body == null && DateTime.UtcNow < until; await Task.Delay(50))
        {
            await using var read = new SqlCommand("SELECT RequestBody FROM AuditLogPayload WHERE RequestQuery = @query", auth);
            read.Parameters.AddWithValue("@query", "?daysToKeep=30");
            body = await read.ExecuteScalarAsync() as byte[];
        }
        using var scope = web.Services.CreateScope();
        var stored = scope.ServiceProvider.GetRequiredService<IAuthService>().ReadAuditPayload(true, body, null);
        Assert.StartsWith("{\"raw\":", stored);
        Assert.DoesNotContain("MUY-SECRETO", stored);
    }
}
