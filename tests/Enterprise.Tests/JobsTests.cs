/*
 * Runs the web API's background work inside the host built by the shared WebApi fixture. Each test
 * checks an effect outside the code: files on disk, statements in the SQL log, a SignalR message,
 * or an HTTP request to a local listener. Every test first awaits StartedAsync so that startup
 * initialization has finished. Jobs are then triggered or enqueued through Hangfire, and
 * SucceededAsync polls job storage until the job's state is Succeeded. Script writes small shell
 * scripts that the jobs execute, and WaitForFileAsync polls for the file such a script writes.
 */
using System.Net;
using System.Text.Json;
using GalsaTo.Interfaces.PdvData;
using GalsaTo.Models;
using Hangfire;
using Hangfire.Storage;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SolviRo.Interfaces;
using SolviRo.Models;
using SolviRo.Services;
using Xunit;

namespace Enterprise.Tests;

/// <summary>
/// The web API's background work as Program wires it: Hangfire jobs on the SQL Server stand-in (run by its
/// server, resolved from DI), the OrdersHub push of SqlNotifier, and the void-outbox worker.
/// </summary>
[Collection("web")]
public class JobsTests(WebApi web)
{
    private async Task<StartupInitializationState> StartedAsync()
    {
        // The wait is bounded at 60 seconds. If IsReady is false afterwards, the test fails with
        // LastError as its message.
        var state = web.Services.GetRequiredService<StartupInitializationState>();
        await state.WaitForInitializationCompletionAsync(new CancellationTokenSource(TimeSpan.FromSeconds(60)).Token);
        Assert.True(state.IsReady, state.LastError);
        return state;
    }

    /// <summary>Waits until Hangfire's server has run the job to Succeeded.</summary>
    private async Task SucceededAsync(string jobId)
    {
        // A storage connection reads job state directly, without going through the job server.
        using var connection = web.Services.GetRequiredService<JobStorage>().GetConnection();
        StateData? state = null;
        // Polls every 200 ms for up to 30 s. Any other state, such as Failed, keeps the loop
        // going, so a failed job shows up only at the timeout, with its last state, reason and
        // data in the message.
        for (var until = DateTime.UtcNow.AddSeconds(30); DateTime.UtcNow < until; await Task.Delay(200))
            if ((state = connection.GetStateData(jobId))?.Name == "Succeeded") return;
        Assert.Fail($"job {jobId}: {state?.Name} {state?.Reason} {string.Join(", ", state?.Data ?? new Dictionary<string, string>())}");
    }

    private static string Script(string path, string body)
    {
        // The shebang line plus the execute bit let the file run as a process on Unix whatever its
        // name, which is how setup.exe below can be a script.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
        File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        return path;
    }

    private static async Task<string> WaitForFileAsync(string path)
    {
        // Polls every 100 ms for up to 30 s. If the file never appears, ReadAllText throws
        // FileNotFoundException and the test fails.
        for (var until = DateTime.UtcNow.AddSeconds(30); !File.Exists(path) && DateTime.UtcNow < until;) await Task.Delay(100);
        return File.ReadAllText(path).Trim();
    }

    [Fact]
    public async Task Startup_registers_the_recurring_jobs_and_each_runs_from_hangfire()
    {
        await StartedAsync();
        using var connection = web.Services.GetRequiredService<JobStorage>().GetConnection();
        // Subset requires both ids to be among the registered recurring jobs; other ids may also
        // exist.
        Assert.Subset(connection.GetRecurringJobs().Select(j => j.Id).ToHashSet(), new HashSet<string> { "CleanupLogsHangfire", "EnsureBrokerDb" });
        // TriggerJob, which returns the id of the new run, is declared on IRecurringJobManagerV2,
        // so the registered manager is cast to it.
        var manager = (IRecurringJobManagerV2)web.Services.GetRequiredService<IRecurringJobManager>();
        // Log files in the folder the web API writes them to: older than LogDaysHistory (7) and recent.
        string oldLog = Path.Combine(web.Root, "Logs", "webapi_20200101.log"), newLog = Path.Combine(web.Root, "Logs", "webapi_today.log");
        Directory.CreateDirectory(Path.GetDirectoryName(oldLog)!);
        File.WriteAllText(oldLog, "old");
        // Eight days back is one day past the history limit, so cleanup must delete this file
        // while keeping today's.
        File.SetLastWriteTime(oldLog, DateTime.Today.AddDays(-8));
        File.WriteAllText(newLog, "new");
        // Cleared so that the fragments checked below come from these runs.
        web.Sql.ClearLog();

        // Each trigger is awaited to Succeeded before the next, so the two jobs run one after the
        // other.
        await SucceededAsync(manager.TriggerJob("CleanupLogsHangfire"));
        await SucceededAsync(manager.TriggerJob("EnsureBrokerDb"));

        // Waits until a PdvPrm statement has been printed. Then it looks for lines prefixed with
        // the BDAuth_Pdv database and for the is_broker_enabled check.
        var log = web.Sql.Log("FROM PdvPrm");
        Assert.Contains("BDAuth_Pdv> ", log);
        Assert.Contains("is_broker_enabled", log);
        // Only the old log file is gone.
        Assert.Equal((false, true), (File.Exists(oldLog), File.Exists(newLog)));
    }

    [Fact]
    public async Task Sales_cleanup_and_update_jobs_run_from_hangfire()
    {
        await StartedAsync();
        var updates = Path.Combine(web.Root, "Updates");
        // setup.exe in Updates is a shell script that writes installed.txt, so any launch of it
        // leaves a visible trace.
        Script(Path.Combine(updates, "setup.exe"), $"echo installed > '{Path.Combine(updates, "installed.txt")}'");
        var app = Directory.CreateDirectory(Path.Combine(web.Root, "app")).FullName;
        // The settings beside the updater give the same root as RootDataPath, with a trailing
        // slash.
        File.WriteAllText(Path.Combine(app, "appsettings.json"), $$"""{ "RootDataPath": "{{web.Root}}/" }""");
        // UpdaterFile, a static of UpdateApp, points at a script that execs the updater dll with
        // whatever arguments it receives.
        UpdateApp.UpdaterFile = Script(Path.Combine(app, "Updater", "updater.sh"), $"exec dotnet '{Path.Combine(AppContext.BaseDirectory, "SierraCloudPdvUpdater.dll")}' \"$@\"");
        var jobs = web.Services.GetRequiredService<IBackgroundJobClient>();
        web.Sql.ClearLog();

        // Enqueueing by interface lets Hangfire's server resolve IUploadDataService from DI when
        // it runs the job.
        await SucceededAsync(jobs.Enqueue<IUploadDataService>(s => s.CleanupDBPdvAsync(6, CancellationToken.None)));
        await SucceededAsync(jobs.Enqueue<IUpdateApp>(s => s.CheckUpdate(false, false)));

        // The cleanup reached the sales database.
        Assert.Contains("BDPdv_Ventas> ", web.Sql.Log("BDPdv_Ventas> "));
        // installed.txt is written only by the setup.exe script, so its content proves the update
        // chain launched it.
        Assert.Equal("installed", await WaitForFileAsync(Path.Combine(updates, "installed.txt")));
    }

    [Fact]
    public async Task An_assist_executable_job_is_scheduled_and_its_run_is_recorded()
    {
        await StartedAsync();
        var output = Path.Combine(web.Root, "assist-out.txt");
        // A scope is created because the service is resolved from a scoped provider here.
        using var scope = web.Services.CreateScope();
        var assist = scope.ServiceProvider.GetRequiredService<IAssistScheduledExecutableService>();
        // The service's executable becomes a script that writes its first argument to the output
        // file.
        await assist.UpdateDefinitionAsync(Script(Path.Combine(web.Root, "assist.sh"), $"echo \"$1\" > '{output}'"));

        // JobKey is the recurring job id the service registers with Hangfire. JobId is the key
        // used to read the recorded runs.
        var job = await assist.CreateJobAsync(new ScheduledExecutableJobRequest { Argument = "nightly", ExecutionTime = "03:00" });
        using var connection = web.Services.GetRequiredService<JobStorage>().GetConnection();
        Assert.Contains(job!.JobKey, connection.GetRecurringJobs().Select(j => j.Id));
        // Triggering runs the job now instead of waiting for its scheduled time.
        await SucceededAsync(((IRecurringJobManagerV2)web.Services.GetRequiredService<IRecurringJobManager>()).TriggerJob(job.JobKey));

        // The argument reached the script as $1.
        Assert.Equal("nightly", await WaitForFileAsync(output));
        var run = Assert.Single((await assist.GetRunsAsync(job.JobId))!);
        Assert.True(run.Succeeded);
        // The run is recorded with trigger type Scheduled even though it was triggered by hand,
        // and with exit code 0.
        Assert.Equal(("Scheduled", 0), (run.TriggerType, run.ExitCode));
    }

    [Fact]
    public async Task A_kitchen_order_change_is_pushed_to_the_display_subscribers()
    {
        var state = await StartedAsync();
        // Also waits for the SqlDependency side, so the insert below happens only after it reports
        // ready.
        await state.WaitForSqlDependencyReadyAsync(new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token);
        var server = web.Server;
        // The hub connection goes through the test server's handler instead of a socket, with the
        // API key passed as access_token in the query.
        await using var hub = new HubConnectionBuilder()
            .WithUrl($"{server.BaseAddress}orders/hub?access_token={WebApi.Key}", o => o.HttpMessageHandlerFactory = _ => server.CreateHandler())
            .Build();
        // The two completion sources catch the first and second pushes. Later pushes are dropped,
        // because TrySetResult on an already completed source returns false.
        var received = new TaskCompletionSource<List<KdsOrderDetail>>();
        var second = new TaskCompletionSource<List<KdsOrderDetail>>();
        hub.On<List<KdsOrderDetail>>("ReceiveOrders", orders => { if (!received.TrySetResult(orders)) second.TrySetResult(orders); });
        await hub.StartAsync();
        await hub.InvokeAsync("SubscribeToDisplay", "1");

        await using var pdv = new SqlConnection(web.Sql.ConnectionString("BDPdv"));
        await pdv.OpenAsync();
        // A local function that inserts one PdvCmc row straight into the database, outside the
        // API, so only the change notification can carry it to the hub.
        Task Order(int id) => new SqlCommand("INSERT INTO PdvCmc (PdvCmc_Cve, PdvCmc_Cta, PdvCmc_Pos, PdvCmc_Imp, PdvCmc_Fec, PdvCmc_Sta, PdvCmc_Hor, PdvCmc_Tip, PdvCmc_Son1, " +
            $"PdvCmc_Arc1, PdvCmc_Emp, PdvCmc_NomC) VALUES ({id}, '40', '01', '1', GETDATE(), 0, '14:00', 1, 0, 'C:\\Sonidos\\campana.wav', '1070', 'JUAN')", pdv).ExecuteNonQueryAsync();
        await Order(77);

        var orders = await received.Task.WaitAsync(TimeSpan.FromSeconds(30));
        Assert.Contains(orders, o => o.OrderId == 77 && o.DisplayId == "1");
        // After subscribing to display "1", every pushed order belongs to that display.
        Assert.All(orders, o => Assert.Equal("1", o.DisplayId));
        // A change right after a push is sent once the half-second window ends.
        await Order(78);
        // The second push must contain the order inserted after the first push.
        Assert.Contains(await second.Task.WaitAsync(TimeSpan.FromSeconds(30)), o => o.OrderId == 78);
    }

    [Fact]
    public async Task The_outbox_worker_sends_a_voided_line_and_marks_it_sent()
    {
        await StartedAsync();
        // Port 0 lets the OS choose a free port. The probe is stopped so that HttpListener can
        // take that port.
        var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        using var backend = new HttpListener();
        backend.Prefixes.Add(url);
        backend.Start();
        // A line voided at the PDV; the worker's enqueue procedure queues it.
        await using (var pdv = new SqlConnection(web.Sql.ConnectionString("BDPdv")))
        {
            await pdv.OpenAsync();
            // The asserted cancel name and reason description are not in this row, so the worker
            // reads them from other data in the database.
            await new SqlCommand("INSERT INTO dbo.PdvCdx (PdvCdx_Ptr, PdvCdx_Cta, PdvCdx_Plu, PdvCdx_Vod, PdvCdx_HorCanc, PdvCdx_NomL, PdvCdx_GteCanc, PdvCdx_Mca) " +
                "VALUES (12, '15', '11101', 'V', '13:40', 'TACO DE BISTEC', '1071', '1')", pdv).ExecuteNonQueryAsync();
        }
        // The configuration is changed after startup, so the test relies on the worker reading
        // PdvBackendUrl and EnableSendVoids at run time. The finally block restores them.
        var config = web.Services.GetRequiredService<IConfiguration>();
        var backendUrl = config["PdvBackendUrl"];
        config["PdvBackendUrl"] = url;
        config["EnableSendVoids"] = "true";
        try
        {
            // Waits up to 30 s for the worker's first request.
            var context = await backend.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(30));
            var body = JsonDocument.Parse(context.Request.InputStream).RootElement;
            // Closing the response answers the worker with the default status of 200 and an empty
            // body.
            context.Response.Close();

            Assert.Equal("/api/notification/send", context.Request.Url!.AbsolutePath);
            var line = Assert.Single(body.EnumerateArray());
            Assert.Equal(("11101", "V", "MARIA LOPEZ", "ERROR DE CAPTURA"), (line.GetProperty("pdvcdxplu").GetString(), line.GetProperty("pdvcdxvod").GetString(),
                line.GetProperty("pdvcdxgtecancname").GetString(), line.GetProperty("pdvcdxmcades").GetString()));
            // keyhash must be exactly 64 lowercase hexadecimal digits.
            Assert.Matches("^[0-9a-f]{64}$", line.GetProperty("keyhash").GetString());
            // The outbox id that was sent must then appear in the mark-sent procedure call, whose
            // @ids parameter is logged as a table holding only that id.
            var ids = "@ids = '[" + line.GetProperty("outboxid").GetInt64() + "]' (table)";
            Assert.Contains(ids, web.Sql.Log("RPC dbo.pdvcdxvoidoutbox_marksent", ids));
        }
        finally
        {
            config["PdvBackendUrl"] = backendUrl;
            // EnableSendVoids is set back to false rather than to its earlier value.
            config["EnableSendVoids"] = "false";
        }
    }
}
