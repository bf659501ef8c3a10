/*
 * Keeps one executable definition, its daily jobs and a log of each run in the Assist SQL Server
 * database, creating the three tables on first use. Creating, updating or deleting a job rewrites
 * its row and then adds, updates or removes the Hangfire recurring job under the row's JobKey.
 * RunNowAsync enqueues a one-off Hangfire call to ExecuteJobAsync. Each firing reloads the job and
 * the definition, starts the executable and writes a run row before and after. Every database call
 * opens its own connection through OpenAsync and binds values through Command.
 */
using System.Diagnostics;
using Hangfire;
using Microsoft.Data.SqlClient;
using ElraTo;
using GalsaTo.Classes;
using SolviRo.Interfaces;
using SolviRo.Models;

namespace SolviRo.Services;

/// <summary>
/// Scheduled executables of Assist (AssistDbName): one definition (the executable, Assist:ExecutablePath at first),
/// jobs that run it with an argument every day at ExecutionTime (Hangfire recurring job JobKey), and one row per run.
/// </summary>
public class AssistScheduledExecutableService(PublicVariables publicVariables, IConfiguration configuration,
    ILogger<AssistScheduledExecutableService> logger) : IAssistScheduledExecutableService
{
    /// <summary>
    /// Key of the single definition row; every definition query filters on it.
    /// </summary>
    private const string DefinitionKey = "assist-executable";

    /// <summary>
    /// Pairs of table name and CREATE TABLE statement handed to DbSchema.EnsureTablesAsync. No
    /// foreign keys are declared, so run rows keep their JobId after the job row is deleted.
    /// </summary>
    private static readonly (string, string)[] Tables =
    [
        ("ScheduledExecutableDefinition", "CREATE TABLE dbo.ScheduledExecutableDefinition (DefinitionId INT IDENTITY(1,1) PRIMARY KEY, " +
            "DefinitionKey NVARCHAR(50) NOT NULL UNIQUE, DisplayName NVARCHAR(100) NOT NULL, ExecutablePath NVARCHAR(400) NOT NULL, " +
            "TimeoutSeconds INT NOT NULL, Enabled BIT NOT NULL, CreatedAtUtc DATETIME2 NOT NULL DEFAULT SYSUTCDATETIME(), UpdatedAtUtc DATETIME2 NULL, " +
            "UpdatedByUserId INT NULL, UpdatedByUserName NVARCHAR(100) NULL);"),
        ("ScheduledExecutableJob", "CREATE TABLE dbo.ScheduledExecutableJob (JobId INT IDENTITY(1,1) PRIMARY KEY, JobKey NVARCHAR(100) NOT NULL DEFAULT '', " +
            "Argument NVARCHAR(400) NOT NULL, ExecutionTime NVARCHAR(5) NOT NULL, Enabled BIT NOT NULL, CreatedAtUtc DATETIME2 NOT NULL DEFAULT SYSUTCDATETIME(), " +
            "UpdatedAtUtc DATETIME2 NULL, CreatedByUserId INT NULL, CreatedByUserName NVARCHAR(100) NULL, UpdatedByUserId INT NULL, UpdatedByUserName NVARCHAR(100) NULL);"),
        ("ScheduledExecutableJobRun", "CREATE TABLE dbo.ScheduledExecutableJobRun (RunId BIGINT IDENTITY(1,1) PRIMARY KEY, JobId INT NULL, JobKey NVARCHAR(100) NOT NULL, " +
            "Argument NVARCHAR(400) NOT NULL, TriggerType NVARCHAR(20) NOT NULL, StartedAtUtc DATETIME2 NOT NULL, FinishedAtUtc DATETIME2 NULL, ExitCode INT NULL, " +
            "Succeeded BIT NULL, Message NVARCHAR(MAX) NULL, HangfireJobId NVARCHAR(50) NULL, TriggeredByUserId INT NULL, TriggeredByUserName NVARCHAR(100) NULL);")
    ];

    /// <summary>
    /// Idempotent: callers run it before reading or writing the definition, so the row exists even
    /// on an empty database.
    /// </summary>
    public async Task EnsureDefinitionAsync(CancellationToken ct = default)
    {
        await using var connection = await OpenAsync();
        await DbSchema.EnsureTablesAsync(connection, Tables);
        // The definition row is inserted only when no row has this key, with a 300-second timeout
        // and the configured path, or an empty path when Assist:ExecutablePath is missing.
        if (await QueryAsync(connection, "SELECT DefinitionId FROM dbo.ScheduledExecutableDefinition WHERE DefinitionKey = @key;", r => r.GetValue(0), ("@key", DefinitionKey)) is [])
            await ExecuteAsync(connection, "INSERT INTO dbo.ScheduledExecutableDefinition (DefinitionKey, DisplayName, ExecutablePath, TimeoutSeconds, Enabled) " +
                "VALUES (@key, @name, @path, @timeout, 1);", ("@key", DefinitionKey), ("@name", "Assist"), ("@path", configuration["Assist:ExecutablePath"] ?? ""), ("@timeout", 300));
    }

    public async Task<ScheduledExecutableDefinitionResponse> GetDefinitionAsync(CancellationToken ct = default)
    {
        await EnsureDefinitionAsync(ct);
        await using var connection = await OpenAsync();
        // Indexing [0] relies on the row inserted by EnsureDefinitionAsync just above.
        return (await QueryAsync(connection, "SELECT * FROM dbo.ScheduledExecutableDefinition WHERE DefinitionKey = @key;", r => new ScheduledExecutableDefinitionResponse
        {
            DefinitionId = Convert.ToInt32(r["DefinitionId"]), DefinitionKey = (string)r["DefinitionKey"], DisplayName = (string)r["DisplayName"],
            ExecutablePath = (string)r["ExecutablePath"], TimeoutSeconds = r.GetInt32(r.GetOrdinal("TimeoutSeconds")), Enabled = (bool)r["Enabled"],
            CreatedAtUtc = (DateTime)r["CreatedAtUtc"], UpdatedAtUtc = r["UpdatedAtUtc"] as DateTime?, UpdatedByUserId = r["UpdatedByUserId"] as int?,
            UpdatedByUserName = r["UpdatedByUserName"] as string
        }, ("@key", DefinitionKey)))[0];
    }

    public async Task<ScheduledExecutableDefinitionResponse> UpdateDefinitionAsync(ScheduledExecutableDefinitionRequest request, ScheduledExecutableActor? actor = null, CancellationToken ct = default)
    {
        await EnsureDefinitionAsync(ct);
        // ExecutablePath is always overwritten; a null TimeoutSeconds or Enabled keeps the stored
        // value through ISNULL. A null actor writes NULL into both UpdatedBy columns.
        await using (var connection = await OpenAsync())
            await ExecuteAsync(connection, "UPDATE dbo.ScheduledExecutableDefinition SET ExecutablePath = @path, TimeoutSeconds = ISNULL(@timeout, TimeoutSeconds), " +
                "Enabled = ISNULL(@enabled, Enabled), UpdatedAtUtc = SYSUTCDATETIME(), UpdatedByUserId = @userId, UpdatedByUserName = @userName WHERE DefinitionKey = @key;",
                ("@path", request.ExecutablePath), ("@timeout", request.TimeoutSeconds), ("@enabled", request.Enabled), ("@userId", actor?.UserId),
                ("@userName", actor?.UserName), ("@key", DefinitionKey));
        // Reads the row back so the caller gets the stored timestamps and kept values.
        return await GetDefinitionAsync(ct);
    }

    /// <summary>
    /// Changes only the path: timeout and Enabled are passed as null and therefore kept, and the
    /// UpdatedBy columns are cleared.
    /// </summary>
    public async Task UpdateDefinitionAsync(string executablePath, CancellationToken ct = default) =>
        await UpdateDefinitionAsync(new ScheduledExecutableDefinitionRequest { ExecutablePath = executablePath }, null, ct);

    public async Task<IReadOnlyList<ScheduledExecutableJobResponse>> GetJobsAsync(CancellationToken ct = default)
    {
        await using var connection = await OpenAsync();
        // Returns every job, enabled or not, in creation order.
        return await QueryAsync(connection, "SELECT * FROM dbo.ScheduledExecutableJob ORDER BY JobId;", ReadJob);
    }

    public async Task<ScheduledExecutableJobResponse?> GetJobAsync(int jobId, CancellationToken ct = default)
    {
        await using var connection = await OpenAsync();
        // Null when no row has this id.
        return (await QueryAsync(connection, "SELECT * FROM dbo.ScheduledExecutableJob WHERE JobId = @id;", ReadJob, ("@id", jobId))).FirstOrDefault();
    }

    public async Task<ScheduledExecutableJobResponse?> CreateJobAsync(ScheduledExecutableJobRequest request, ScheduledExecutableActor? actor = null, CancellationToken ct = default)
    {
        await EnsureDefinitionAsync(ct);
        int jobId;
        await using (var connection = await OpenAsync())
        {
            // OUTPUT INSERTED.JobId returns the new identity in the same statement; JobKey is
            // inserted as the column default and filled in by the next statement.
            jobId = (await QueryAsync(connection, "INSERT INTO dbo.ScheduledExecutableJob (Argument, ExecutionTime, Enabled, CreatedByUserId, CreatedByUserName) " +
                "OUTPUT INSERTED.JobId VALUES (@argument, @time, @enabled, @userId, @userName);", r => Convert.ToInt32(r.GetValue(0)), ("@argument", request.Argument),
                ("@time", request.ExecutionTime), ("@enabled", request.Enabled), ("@userId", actor?.UserId), ("@userName", actor?.UserName)))[0];
            // The key is built from the id, which exists only after the insert; JobId 7 gets
            // "assist-executable-7".
            await ExecuteAsync(connection, "UPDATE dbo.ScheduledExecutableJob SET JobKey = @key WHERE JobId = @id;", ("@key", "assist-executable-" + jobId), ("@id", jobId));
        }
        // Registering at once makes an enabled job fire from its first ExecutionTime without a
        // restart.
        return await RegisterAsync(await GetJobAsync(jobId, ct));
    }

    public async Task<ScheduledExecutableJobResponse?> UpdateJobAsync(int jobId, ScheduledExecutableJobRequest request, ScheduledExecutableActor? actor = null, CancellationToken ct = default)
    {
        await using (var connection = await OpenAsync())
            await ExecuteAsync(connection, "UPDATE dbo.ScheduledExecutableJob SET Argument = @argument, ExecutionTime = @time, Enabled = @enabled, " +
                "UpdatedAtUtc = SYSUTCDATETIME(), UpdatedByUserId = @userId, UpdatedByUserName = @userName WHERE JobId = @id;", ("@argument", request.Argument),
                ("@time", request.ExecutionTime), ("@enabled", request.Enabled), ("@userId", actor?.UserId), ("@userName", actor?.UserName), ("@id", jobId));
        // For an unknown id the UPDATE touches no row, GetJobAsync returns null and the caller
        // gets null. JobKey is unchanged, so AddOrUpdate replaces the schedule already registered
        // under it.
        return await RegisterAsync(await GetJobAsync(jobId, ct));
    }

    public async Task<bool> DeleteJobAsync(int jobId, CancellationToken ct = default)
    {
        var job = await GetJobAsync(jobId, ct);
        if (job == null) return false;
        // The schedule is removed before the row, while JobKey can still be read.
        RecurringJob.RemoveIfExists(job.JobKey);
        await using var connection = await OpenAsync();
        // False when the row had already gone between the read and the delete.
        return await ExecuteAsync(connection, "DELETE FROM dbo.ScheduledExecutableJob WHERE JobId = @id;", ("@id", jobId)) > 0;
    }

    public async Task<IReadOnlyList<ScheduledExecutableJobRunResponse>?> GetRunsAsync(int jobId, CancellationToken ct = default)
    {
        // Null tells an unknown job apart from a job that has no runs yet.
        if (await GetJobAsync(jobId, ct) == null) return null;
        await using var connection = await OpenAsync();
        // Newest run first.
        return await QueryAsync(connection, "SELECT * FROM dbo.ScheduledExecutableJobRun WHERE JobId = @id ORDER BY RunId DESC;", r => new ScheduledExecutableJobRunResponse
        {
            RunId = Convert.ToInt64(r["RunId"]), JobId = r["JobId"] is DBNull ? null : Convert.ToInt32(r["JobId"]), JobKey = (string)r["JobKey"], Argument = (string)r["Argument"],
            TriggerType = (string)r["TriggerType"], StartedAtUtc = (DateTime)r["StartedAtUtc"], FinishedAtUtc = r["FinishedAtUtc"] as DateTime?,
            ExitCode = r["ExitCode"] as int?, Succeeded = r["Succeeded"] as bool?, Message = r["Message"] as string, HangfireJobId = r["HangfireJobId"] as string,
            TriggeredByUserId = r["TriggeredByUserId"] as int?, TriggeredByUserName = r["TriggeredByUserName"] as string
        }, ("@id", jobId));
    }

    /// <summary>
    /// Returns the Hangfire background job id, or null when the job does not exist.
    /// </summary>
    public async Task<string?> RunNowAsync(int jobId, ScheduledExecutableActor? actor = null, CancellationToken ct = default)
    {
        if (await GetJobAsync(jobId, ct) == null) return null;
        // The actor is unpacked with ternaries because a C# expression tree cannot contain the ?.
        // operator. The run is recorded with trigger type "Manual".
        return BackgroundJob.Enqueue<IAssistScheduledExecutableService>(s => s.ExecuteJobAsync(jobId, actor == null ? null : actor.UserId, actor == null ? null : actor.UserName, "Manual"));
    }

    public async Task RegisterActiveJobsAsync(CancellationToken ct = default)
    {
        await EnsureDefinitionAsync(ct);
        // Every job passes through RegisterAsync, so disabled ones are removed from Hangfire
        // rather than skipped.
        foreach (var job in await GetJobsAsync(ct)) await RegisterAsync(job);
    }

    /// <summary>
    /// Runs the definition's executable with the job's argument, up to TimeoutSeconds, and records the run: exit code
    /// 0 is success; a timeout kills the process.
    /// </summary>
    public async Task ExecuteJobAsync(int jobId, int? triggeredByUserId = null, string? triggeredByUserName = null, string triggerType = "Scheduled")
    {
        // A deleted job fails the call before any run row is written.
        var job = await GetJobAsync(jobId) ?? throw new InvalidOperationException($"Scheduled executable job {jobId} not found.");
        var definition = await GetDefinitionAsync();
        long runId;
        // The run row is written before the process starts, so a run that never finishes still
        // shows its start time with no finish.
        await using (var connection = await OpenAsync())
            runId = Convert.ToInt64((await QueryAsync(connection, "INSERT INTO dbo.ScheduledExecutableJobRun (JobId, JobKey, Argument, TriggerType, StartedAtUtc, " +
                "TriggeredByUserId, TriggeredByUserName) OUTPUT INSERTED.RunId VALUES (@id, @key, @argument, @trigger, SYSUTCDATETIME(), @userId, @userName);",
                r => r.GetValue(0), ("@id", jobId), ("@key", job.JobKey), ("@argument", job.Argument), ("@trigger", triggerType),
                ("@userId", triggeredByUserId), ("@userName", triggeredByUserName)))[0]);

        // Stays null on timeout or start failure, which makes Succeeded false below.
        int? exitCode = null;
        string message;
        try
        {
            // The executable path and argument come from the database at run time, so edits apply
            // to the next firing without re-registering.
            using var process = Process.Start(new ProcessStartInfo(definition.ExecutablePath, job.Argument) { UseShellExecute = false })!;
            // Example: TimeoutSeconds 300 cancels the wait after five minutes.
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(definition.TimeoutSeconds));
            try
            {
                // ExitCode is read only after the wait completes; reading it earlier would throw.
                await process.WaitForExitAsync(timeout.Token);
                exitCode = process.ExitCode;
                message = $"Exit code {exitCode}.";
            }
            catch (OperationCanceledException)
            {
                // Kill(true) also ends the child processes the executable started.
                process.Kill(true);
                message = $"Timeout after {definition.TimeoutSeconds} s.";
            }
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            // The exception message becomes the run's message; any other exception type leaves the
            // call with the run row unfinished.
            message = ex.Message;
        }

        // Logged for every outcome before the run row is closed.
        logger.LogInformation("Scheduled executable job {JobId} ({Trigger}): {Message}", jobId, triggerType, message);
        // Succeeded is exitCode == 0, false for a null exit code, so timeouts and start failures
        // are recorded as failed.
        await using (var connection = await OpenAsync())
            await ExecuteAsync(connection, "UPDATE dbo.ScheduledExecutableJobRun SET FinishedAtUtc = SYSUTCDATETIME(), ExitCode = @exit, Succeeded = @ok, Message = @message " +
                "WHERE RunId = @run;", ("@exit", exitCode), ("@ok", exitCode == 0), ("@message", message), ("@run", runId));
    }

    /// <summary>
    /// An enabled job becomes the recurring job JobKey, daily at ExecutionTime (server local time, as a UTC cron); a
    /// disabled one is removed.
    /// </summary>
    private Task<ScheduledExecutableJobResponse?> RegisterAsync(ScheduledExecutableJobResponse? job)
    {
        // A null job passes through, letting CreateJobAsync and UpdateJobAsync return null for a
        // missing row.
        if (job == null) return Task.FromResult(job);
        // A disabled job and an ExecutionTime that is not exactly two-digit hours and minutes such
        // as "07:05" both remove the schedule instead of throwing.
        if (!job.Enabled || !TimeSpan.TryParseExact(job.ExecutionTime, @"hh\:mm", System.Globalization.CultureInfo.InvariantCulture, out var time))
        {
            RecurringJob.RemoveIfExists(job.JobKey);
            return Task.FromResult<ScheduledExecutableJobResponse?>(job);
        }
        // The local time is converted with today's offset. Example: "02:30" on a server at UTC-3
        // becomes 05:30 UTC and the cron "30 5 * * *".
        var utc = TimeZoneInfo.ConvertTimeToUtc(DateTime.Today.Add(time), TimeZoneInfo.Local);
        // The id is copied so the stored call carries only the number; each firing reloads the
        // current row through ExecuteJobAsync.
        var jobId = job.JobId;
        // Trigger type "Scheduled" and no user distinguish these runs from RunNowAsync's.
        RecurringJob.AddOrUpdate<IAssistScheduledExecutableService>(job.JobKey, s => s.ExecuteJobAsync(jobId, null, null, "Scheduled"), $"{utc.Minute} {utc.Hour} * * *");
        return Task.FromResult<ScheduledExecutableJobResponse?>(job);
    }

    /// <summary>
    /// Columns are read by name; nullable ones become null through as when the value is DBNull.
    /// </summary>
    private static ScheduledExecutableJobResponse ReadJob(SqlDataReader r) => new()
    {
        JobId = Convert.ToInt32(r["JobId"]), JobKey = (string)r["JobKey"], Argument = (string)r["Argument"], ExecutionTime = (string)r["ExecutionTime"],
        Enabled = (bool)r["Enabled"], CreatedAtUtc = (DateTime)r["CreatedAtUtc"], UpdatedAtUtc = r["UpdatedAtUtc"] as DateTime?,
        CreatedByUserId = r["CreatedByUserId"] as int?, CreatedByUserName = r["CreatedByUserName"] as string,
        UpdatedByUserId = r["UpdatedByUserId"] as int?, UpdatedByUserName = r["UpdatedByUserName"] as string
    };

    /// <summary>
    /// Falls back to an empty connection string and to the database name BDAssist_Pdv when the
    /// settings are null.
    /// </summary>
    private Task<SqlConnection> OpenAsync() =>
        DbSchema.OpenAsync(publicVariables.MsSqlConnectionString ?? "", publicVariables.AssistDbName ?? "BDAssist_Pdv");

    /// <summary>
    /// Reads every row into a list, calling read once per row.
    /// </summary>
    private static async Task<List<T>> QueryAsync<T>(SqlConnection connection, string sql, Func<SqlDataReader, T> read, params (string, object?)[] parameters)
    {
        await using var command = Command(connection, sql, parameters);
        await using var reader = await command.ExecuteReaderAsync();
        var rows = new List<T>();
        while (await reader.ReadAsync()) rows.Add(read(reader));
        return rows;
    }

    /// <summary>
    /// Returns the number of rows affected.
    /// </summary>
    private static async Task<int> ExecuteAsync(SqlConnection connection, string sql, params (string, object?)[] parameters)
    {
        await using var command = Command(connection, sql, parameters);
        return await command.ExecuteNonQueryAsync();
    }

    private static SqlCommand Command(SqlConnection connection, string sql, (string Name, object? Value)[] parameters)
    {
        var command = new SqlCommand(sql, connection);
        // A null value becomes DBNull.Value because an ADO.NET parameter whose Value is null is
        // treated as not supplied.
        foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value ?? DBNull.Value);
        return command;
    }
}
