/*
 * Runs once as a hosted background service that prepares the databases and schedules jobs before
 * the host counts as ready. ExecuteAsync resolves its services from one scope, then in a fixed
 * order checks or restores the sales database, validates its schema, creates the orders, PDV and
 * auth databases, optionally seeds users and Assist jobs, and finally registers the Hangfire
 * recurring jobs. Every step goes through RunStepAsync, which logs start, end or failure and
 * rethrows, so any exception skips all later steps. The outcome lands in the shared
 * StartupInitializationState: MarkReady on success, or MarkFailed followed by stopping the
 * application.
 */
using System.Linq.Expressions;
using Hangfire;
using Microsoft.Data.SqlClient;
using GalsaTo.Interfaces;
using GalsaTo.Interfaces.ASSIST;
using GalsaTo.Interfaces.OnlineOrders;
using GalsaTo.Interfaces.PdvData;
using ElraTo;
using SolviRo.Classes;
using SolviRo.Classes.VarsSubsFunc;
using SolviRo.Interfaces;

namespace SolviRo.Services;

public sealed class StartupInitializationService : BackgroundService
{
    /// <summary>
    /// Seconds allowed for the closing-time query command in RegisterRecurringJobsAsync.
    /// </summary>
    private const int StartupSqlCommandTimeoutSeconds = 120;

    private readonly IServiceScopeFactory _scopeFactory;
    private readonly IConfiguration _configuration;
    private readonly ILogger<StartupInitializationService> _logger;
    private readonly IHostApplicationLifetime _applicationLifetime;
    private readonly StartupInitializationState _state;

    public StartupInitializationService(
        IServiceScopeFactory scopeFactory,
        IConfiguration configuration,
        ILogger<StartupInitializationService> logger,
        IHostApplicationLifetime applicationLifetime,
        StartupInitializationState state)
    {
        _scopeFactory = scopeFactory;
        _configuration = configuration;
        _logger = logger;
        _applicationLifetime = applicationLifetime;
        _state = state;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _state.MarkStarted();
        _logger.LogInformation("START Startup initialization background workflow");

        try
        {
            // Every service resolved below belongs to this scope and is disposed when the try
            // block ends. The Hangfire jobs registered later name only interface types, not these
            // instances.
            using var scope = _scopeFactory.CreateScope();
            var dataService = scope.ServiceProvider.GetRequiredService<IUploadDataService>();
            var ordersOps = scope.ServiceProvider.GetRequiredService<GalsaTo.Interfaces.IDbOrdersOperations>();
            var authOps = scope.ServiceProvider.GetRequiredService<IDbAuthOperations>();
            var authService = scope.ServiceProvider.GetRequiredService<IAuthService>();
            var assistOps = scope.ServiceProvider.GetRequiredService<IDbAssistOperations>();
            var scheduledExecutableService = scope.ServiceProvider.GetRequiredService<IAssistScheduledExecutableService>();
            // Falls back to a fixed database name and extract folder when the configuration keys
            // are absent.
            var pdvSalesDbName = _configuration["PdvSalesDbName"] ?? "BDPdv_Ventas";
            var extractPath = _configuration["DbPath"] ?? @"C:\BrareLin\Svc";
            // GetValue<bool> yields false for a missing key, so the Assist database, seed user and
            // jobs are off unless configured.
            var assistEnabled = _configuration.GetValue<bool>("Assist:Enabled");
            var assistExecutablePath = _configuration["Assist:ExecutablePath"];

            // Restore runs only when the sales database is missing. A false restore result throws,
            // which the general catch turns into a failed state and an application stop.
            var pdvSalesExists = await RunStepAsync("CheckDatabaseExists", () => dataService.CheckDatabaseExists(pdvSalesDbName));
            if (!pdvSalesExists)
            {
                var restored = await RunStepAsync("RestoreBdAsync", () => dataService.RestoreBdAsync(pdvSalesDbName, extractPath));
                if (!restored)
                {
                    throw new InvalidOperationException($"No se pudo restaurar la base {pdvSalesDbName}.");
                }
            }

            // Schema validation runs whether or not a restore just happened. A false result aborts
            // startup the same way.
            var schemaValidated = await RunStepAsync("CheckDatabaseSchemaAsync", () => dataService.CheckDatabaseSchemaAsync());
            if (!schemaValidated)
            {
                throw new InvalidOperationException($"La base {pdvSalesDbName} no pasó la validación de esquema.");
            }

            await RunStepAsync("CheckCreateBdOrdersAsync", () => ordersOps.CheckCreateBdOrdersAsync());
            await RunStepAsync("CheckCreateBdPdvAsync", () => ordersOps.CheckCreateBdPdvAsync());
            // A false auth schema result skips seeding but does not fail startup.
            var authSchemaValidated = await RunStepAsync("CheckCreateBdAuthAsync", () => authOps.CheckCreateBdAuthAsync());
            if (authSchemaValidated)
            {
                await RunStepAsync("AuthSeed", () => RunAuthSeedAsync(authService, assistEnabled));
            }

            if (assistEnabled)
            {
                await RunStepAsync("CheckCreateBdAssistAsync", () => assistOps.CheckCreateBdAssistAsync(true));

                // A missing or nonexistent executable path only logs a warning. The active Assist
                // jobs are still registered.
                if (string.IsNullOrWhiteSpace(assistExecutablePath))
                {
                    _logger.LogWarning("Assist:ExecutablePath is empty. Scheduled executable jobs will fail until configured.");
                }
                else if (!File.Exists(assistExecutablePath))
                {
                    _logger.LogWarning("Assist:ExecutablePath does not exist: {ExecutablePath}", assistExecutablePath);
                }

                await RunStepAsync("RegisterActiveJobsAsync", () => scheduledExecutableService.RegisterActiveJobsAsync(stoppingToken));
            }

            await RunStepAsync("RegisterRecurringJobs", () => RegisterRecurringJobsAsync(stoppingToken));
            // Reached only when every earlier step completed without throwing.
            _state.MarkReady();

            _logger.LogInformation("END Startup initialization background workflow");
        }
        catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
        {
            // Only cancellation caused by host shutdown lands here. The state is marked neither
            // ready nor failed, so waiters keep polling until their own token is cancelled.
            _logger.LogInformation("Startup initialization cancelled.");
        }
        catch (Exception ex)
        {
            // Any other exception also lands here, including an OperationCanceledException from
            // the 30-second connection token while the host is still running. That exception is
            // logged twice: once by RunStepAsync and once here.
            _state.MarkFailed(ex);
            _logger.LogCritical(ex, "FAILED Startup initialization background workflow");
            _applicationLifetime.StopApplication();
        }
    }

    /// <summary>
    /// Wraps a step that returns a bool. It logs the result and rethrows any exception unchanged,
    /// so ExecuteAsync sees the original error.
    /// </summary>
    private async Task<bool> RunStepAsync(string stepName, Func<Task<bool>> action)
    {
        _logger.LogInformation("START Startup step {StepName}", stepName);

        try
        {
            var result = await action();
            _logger.LogInformation("END Startup step {StepName} Result={Result}", stepName, result);
            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "FAILED Startup step {StepName}", stepName);
            throw;
        }
    }

    /// <summary>
    /// Same logging and rethrow wrapper for steps that return no value.
    /// </summary>
    private async Task RunStepAsync(string stepName, Func<Task> action)
    {
        _logger.LogInformation("START Startup step {StepName}", stepName);

        try
        {
            await action();
            _logger.LogInformation("END Startup step {StepName}", stepName);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "FAILED Startup step {StepName}", stepName);
            throw;
        }
    }

    /// <summary>
    /// Does nothing unless AuthSeed:Enabled is true. It seeds the admin and api-key users, and adds
    /// the Assist user only when Assist is enabled. The api-key password is generated on every run
    /// but is used only if that user is created.
    /// </summary>
    private async Task RunAuthSeedAsync(IAuthService authService, bool assistEnabled)
    {
        var authSeedEnabled = _configuration.GetValue<bool>("AuthSeed:Enabled");
        if (!authSeedEnabled)
        {
            _logger.LogInformation("AuthSeed disabled. Skipping.");
            return;
        }

        await EnsureSeedUserAsync(authService, "adminuser", "<ADMIN_SEED_PASSWORD>", "admin", "adminuser", string.Empty, "Usuario administrador");
        await EnsureSeedUserAsync(authService, "apikeyuser", PasswordGenerator.Generate(20), "admin", "apikeyuser", string.Empty, "Usuario api-key");
        if (assistEnabled)
        {
            await EnsureSeedUserAsync(authService, "assistauto", "<ASSIST_SEED_PASSWORD>", "user", "assist", "auto", "Usuario auto assist");
        }
    }

    /// <summary>
    /// Leaves an existing user untouched, so rerunning startup never resets a seeded password. If
    /// CreateUser returns null, the throw aborts the whole startup through ExecuteAsync.
    /// </summary>
    private async Task EnsureSeedUserAsync(
        IAuthService authService,
        string username,
        string password,
        string role,
        string firstName,
        string lastName,
        string notes)
    {
        var exists = await authService.UserExists(username);
        if (exists)
        {
            _logger.LogInformation("AuthSeed skipped: user '{Username}' already exists.", username);
            _logger.LogWarning("AuthSeed enabled. After first run, disable AuthSeed and remove AuthSeed:Password from environment.");
            return;
        }

        var user = await authService.CreateUser(username, password, role, firstName, lastName, "soporte@pdv.example", "5550100000", notes);
        if (user == null)
        {
            throw new InvalidOperationException($"AuthSeed failed to create initial user '{username}'.");
        }

        _logger.LogWarning(
            "AuthSeed created initial user '{Username}' with role '{Role}'. CHANGE THE PASSWORD ASAP.",
            username,
            role);
        _logger.LogWarning("User '{Username}' was created with its initial password.", username);

        // Writes an audit entry with the same SEED_ADMIN_OK action for every user created here,
        // whatever its role.
        await authService.AuditLog(
            userId: user.UserId,
            action: "SEED_ADMIN_OK",
            endpoint: "StartupSeed",
            ip: "server");
    }

    /// <summary>
    /// Each job is added or updated under a fixed id, so a restart replaces the existing schedule
    /// rather than adding a second one. Every local time passes through ParseTime and is converted
    /// to a UTC cron by BuildDailyUtcCron.
    /// </summary>
    private async Task RegisterRecurringJobsAsync(CancellationToken stoppingToken)
    {
        var logsCleanupJobName = _configuration["Hangfire:LogsCleanupJobName"] ?? "CleanupLogsHangfire";
        var logsCleanupTime = _configuration["Hangfire:LogsCleanupTime"] ?? "01:00";
        var autoUpdateEnabled = _configuration.GetValue<bool>("AutoUpdate");
        var pdvSalesCleanupEnabled = _configuration.GetValue<bool>("PdvSalesCleanupEnabled");
        // Number of months of sales data the cleanup keeps; defaults to 6 when unset.
        var pdvSalesCleanupMonthsToKeep = _configuration.GetValue("PdvSalesMonthsToKeep", 6);
        var pdvSalesCleanupTime = _configuration["PdvSalesCleanupTime"] ?? "01:45";
        var pdvDbCloseTime = _configuration["PdvDbCloseTime"] ?? "06:00";
        var pdvDbName = _configuration["PdvDbName"] ?? "BDPdv";
        // The trailing semicolons are trimmed so that appending ";Database=..." later does not
        // produce an empty ";;" segment.
        var sqlConnectionString = _configuration.GetConnectionString("MSSqlConnection")?.TrimEnd(';');
        var serverTimeZone = TimeZoneInfo.Local;

        var cleanupLocalTime = ParseTime(logsCleanupTime, "01:00");
        var cleanupCronExpression = BuildDailyUtcCron(cleanupLocalTime, serverTimeZone);
        RecurringJob.AddOrUpdate<ICleanupLogsHangfire>(
            logsCleanupJobName,
            service => service.RunCleanup(CancellationToken.None),
            cleanupCronExpression);

        _logger.LogInformation(
            "Added recurring job {RecurringJobId} every day at {Time}, Cron Expression: {CronExpression}",
            logsCleanupJobName,
            cleanupLocalTime.ToString(@"hh\:mm"),
            cleanupCronExpression);

        if (autoUpdateEnabled)
        {
            // Runs 30 minutes after the log cleanup. Only the Hours and Minutes of the sum are
            // used, so a cleanup at 23:45 gives 1.00:15 and a daily run at 00:15.
            var updateLocalTime = cleanupLocalTime.Add(TimeSpan.FromMinutes(30));
            var updateCronExpression = BuildDailyUtcCron(updateLocalTime, serverTimeZone);
            RecurringJob.AddOrUpdate<IUpdateApp>("UpdateApp", service => service.CheckUpdate(false, false), updateCronExpression);

            _logger.LogInformation(
                "Added recurring job {RecurringJobId} every day at {Time}, Cron Expression: {CronExpression}",
                "UpdateApp",
                updateLocalTime.ToString(@"hh\:mm"),
                updateCronExpression);
        }

        if (pdvSalesCleanupEnabled)
        {
            var pdvSalesCleanupLocalTime = ParseTime(pdvSalesCleanupTime, "01:45");
            var pdvSalesCleanupCronExpression = BuildDailyUtcCron(pdvSalesCleanupLocalTime, serverTimeZone);
            const string jobName = "CleanupPdvSales";
            RecurringJob.AddOrUpdate<IUploadDataService>(
                jobName,
                service => service.CleanupDBPdvAsync(pdvSalesCleanupMonthsToKeep, CancellationToken.None),
                pdvSalesCleanupCronExpression);

            _logger.LogInformation(
                "Added recurring job {RecurringJobId} every day at {Time}, Cron Expression: {CronExpression}",
                jobName,
                pdvSalesCleanupLocalTime.ToString(@"hh\:mm"),
                pdvSalesCleanupCronExpression);
        }

        // With a connection string present, the closing time stored in PdvPrm overrides the
        // configured PdvDbCloseTime. A null or blank database value keeps the configured one.
        if (!string.IsNullOrWhiteSpace(sqlConnectionString))
        {
            using var connectionCts = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken);
            // This linked token cancels at shutdown or 30 seconds after this point, and it covers
            // both the open and the query.
            connectionCts.CancelAfter(TimeSpan.FromSeconds(30));

            await using var connection = new SqlConnection($"{sqlConnectionString};Database={pdvDbName}");
            await connection.OpenAsync(connectionCts.Token);
            await using var cmd = new SqlCommand("SELECT TOP (1) PdvPrm_HorCie FROM PdvPrm;", connection);
            // The command timeout applies on its own terms, but the 30-second token above still
            // bounds the open and the query together.
            cmd.CommandTimeout = StartupSqlCommandTimeoutSeconds;

            var result = await cmd.ExecuteScalarAsync(connectionCts.Token);
            var rawValue = result?.ToString();
            if (!string.IsNullOrWhiteSpace(rawValue))
            {
                pdvDbCloseTime = rawValue;
            }
        }

        // Scheduled 15 minutes after the closing time, for example 06:00 gives 06:15. An
        // unparsable closing time schedules at 06:15 from the fallback, while the job still
        // receives the raw string.
        var ensureBrokerDbLocalTime = ParseTime(pdvDbCloseTime, "06:00"). Add(TimeSpan.FromMinutes(15));
        var ensureBrokerDbCronExpression = BuildDailyUtcCron(ensureBrokerDbLocalTime, serverTimeZone);
        const string ensureBrokerDbName = "EnsureBrokerDb";
        // Registered on every startup, unlike the optional update and sales-cleanup jobs.
        RecurringJob.AddOrUpdate<ICleanupLogsHangfire>(
            ensureBrokerDbName,
            service => service.RunSqlNotifier(pdvDbCloseTime),
            ensureBrokerDbCronExpression);

        _logger.LogInformation(
                "Added recurring job {RecurringJobId} every day at {Time}, Cron Expression: {CronExpression}",
                ensureBrokerDbName,
                ensureBrokerDbLocalTime.ToString(@"hh\:mm"),
                ensureBrokerDbCronExpression);
    }

    /// <summary>
    /// Accepts only the exact two-part hh:mm form in the invariant culture. Null or any other text,
    /// such as a value with seconds, yields the fallback. The fallback must itself match the
    /// format, or ParseExact throws.
    /// </summary>
    private static TimeSpan ParseTime(string? value, string fallback)
    {
        if (TimeSpan.TryParseExact(value, @"hh\:mm", System.Globalization.CultureInfo.InvariantCulture, out var parsed))
        {
            return parsed;
        }

        return TimeSpan.ParseExact(fallback, @"hh\:mm", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Converts today's local wall-clock time to UTC and emits a daily "minute hour * * *" cron.
    /// For example, 01:00 on a server at UTC-6 gives "0 7 * * *". The offset used is the one in
    /// force today, so the cron stays fixed if the local offset later changes. A local time that
    /// does not exist that day makes ConvertTimeToUtc throw ArgumentException.
    /// </summary>
    private static string BuildDailyUtcCron(TimeSpan localTime, TimeZoneInfo serverTimeZone)
    {
        var today = DateTime.Now;
        var localDateTime = new DateTime(today.Year, today.Month, today.Day, localTime.Hours, localTime.Minutes, 0, DateTimeKind.Unspecified);
        var utcDateTime = TimeZoneInfo.ConvertTimeToUtc(localDateTime, serverTimeZone);

        return $"{utcDateTime.Minute} {utcDateTime.Hour} * * *";
    }
}
