/*
 * Runs scheduled maintenance against SQL Server and the local disk. RunCleanup awaits CleanAsync,
 * which runs one parameterized script that deletes matching audit rows in batches and then may
 * shrink files and rebuild indexes. It then removes old json files under RootDataPath and returns
 * the message from CleanupLogFiles. Errors from CleanAsync are logged and rethrown, so no file
 * cleanup happens after a database failure. RunSqlNotifier enables Service Broker, reads the close
 * time from PdvPrm and reschedules its own Hangfire recurring job to 15 minutes after that time,
 * passing the value it read so later runs can skip rescheduling.
 */
using Hangfire;
using Microsoft.Data.SqlClient;
using ElraTo;
using SolviRo.Interfaces;
using System.Globalization;
using System.Linq.Expressions;

namespace SolviRo.Services;

/// <summary>
/// Provides methods for cleaning up old log files.
/// </summary>
public class CleanupLogsHangfire(IConfiguration configuration, ILogger<CleanupLogsHangfire> logger, PublicVariables publicVariables, SqlNotifier serviceBrokerEnsurer) : ICleanupLogsHangfire
{
    private readonly ILogger<CleanupLogsHangfire> _logger = logger;
    private readonly IConfiguration _configuration = configuration;

    /// <summary>
    /// Cleans up old audit log rows, old json files and log files that are older than a given number of days.
    /// </summary>
    /// <param name="cancellation">A token to monitor for cancellation requests.</param>
    /// <returns>The number of cleaned files</returns>
    public async Task<string> RunCleanup(CancellationToken cancellation = default)
    {
        var guid = Guid.NewGuid().ToString();
        // A missing LogDaysHistory converts to 0, and a non-numeric value throws here before any
        // cleanup starts; this value feeds only the json cleanup, since CleanupLogFiles reads the
        // setting again.
        var days = Convert.ToInt32(_configuration["LogDaysHistory"]);

        // The batch size of 20000 overrides the 10000 default, and daysToKeep is left at -1 so
        // CleanAsync takes its retention from Audit:DaysToKeep.
        var auditLogCleanupResult = await CleanAsync(
            batchSize: 20000,
            dataFileLogicalName: "BDAuth_Pdv_Data",
            logFileLogicalName: "BDAuth_Pdv_Log",
            shrinkTargetMb: 16,
            shrinkLogTargetMb: 2,
            cancellationToken: cancellation);

        _logger.LogDebug(
            "RunCleanup - CleanAsync OK. AuditLogDeleted={AuditLogDeleted}, PayloadDeleted={PayloadDeleted}, TotalRowsDeleted={TotalRowsDeleted}",
            auditLogCleanupResult.AuditLogDeleted.ToString("N0"),
            auditLogCleanupResult.PayloadDeleted.ToString("N0"),
            auditLogCleanupResult.TotalRowsDeleted.ToString("N0"));

        // Without RootDataPath the json folders cannot be located, but log files are still cleaned
        // because CleanupLogFiles falls back to the RootDataPath setting.
        if (publicVariables.RootDataPath is null)
        {
            return CleanupLogFiles(guid);
        }

        // Clean th eold json files
        CleanupOldJson(guid, Path.Combine(publicVariables.RootDataPath, "data", "orders"), days);
        CleanupOldJson(guid, Path.Combine(publicVariables.RootDataPath, "data", "voids"), days);
        CleanupOldJson(guid, Path.Combine(publicVariables.RootDataPath, "data", "assist"), days);

        return CleanupLogFiles(guid);
    }

    /// <summary>
    /// Runs the SQL Notifier process to monitor and log database changes.
    /// </summary>
    /// <param name="pdvCloseTime">Optional parameter for the PDV close time in 'HH:mm' format. Defaults to an empty string if not provided.</param>
    /// <returns>A string indicating the result of the SQL Notifier execution.</returns>
    public string RunSqlNotifier(string pdvCloseTime = "")
    {
        // Stays empty when the read fails, when PdvPrm has no rows or when the column is null, and
        // each of those cases returns below without touching the schedule.
        string? pdvDbCloseTime = string.Empty;

        // Called outside the try, so a failure here propagates to the Hangfire job instead of
        // being logged and ignored.
        serviceBrokerEnsurer.EnsureServiceBrokerEnabled();
        try
        {
            // Read Current Close Time from PdvPrm
            var connectionString =
                _configuration["ConnectionStrings:MSSqlConnection"]!.TrimEnd(';') + ";";

            // The TrimEnd plus ";" above guarantees exactly one separator before the Database
            // keyword; the catalog defaults to BdPdv.
            var pdvDbName = _configuration["PdvDbName"] ?? "BdPdv";
            connectionString += $"Database={pdvDbName}";

            if (!string.IsNullOrWhiteSpace(connectionString))
            {
                using var conn = new SqlConnection(connectionString);
                conn.Open();

                using var readCn = new SqlCommand("SELECT * FROM PdvPrm;", conn);
                using var readerCn = readCn.ExecuteReader();

                // Only the first row of PdvPrm is read.
                if (readerCn.Read())
                {
                    // A database null becomes an empty string through DBNull.ToString, which
                    // counts as "no close time".
                    pdvDbCloseTime = readerCn["PdvPrm_HorCie"]?.ToString();
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "Error reading closing times - {ex}.", ex.Message);
        }

        if (string.IsNullOrWhiteSpace(pdvDbCloseTime))
            return "SqlNotifier started and is watching for order changes.";

        // The job is registered with the database value as its argument, so the next scheduled run
        // sees equal values and returns early until the close time in PdvPrm changes.
        if (pdvCloseTime == pdvDbCloseTime)
            return "SqlNotifier started and is watching for order changes.";

        var localTimeZone = TimeZoneInfo.Local;
        // The parse result is not checked; on failure parsedTime stays DateTime.MinValue, whose
        // time is 00:00, so the job is scheduled for 00:15.
        DateTime.TryParseExact(pdvDbCloseTime, "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedTime);
        // For example "22:30" becomes 22:45, and "23:50" becomes 00:05; only the hour and minute
        // are used afterwards, so the day rollover does not matter.
        parsedTime = parsedTime.AddMinutes(15);

        // Today's date with the shifted clock time and Unspecified kind, which ConvertTimeToUtc
        // interprets in the local zone given to it.
        var localTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, parsedTime.Hour, parsedTime.Minute, parsedTime.Second, DateTimeKind.Unspecified);
        var utcTime = TimeZoneInfo.ConvertTimeToUtc(localTime, localTimeZone);

        // Cron fields are minute then hour, for example a local 22:45 at UTC-3 gives 01:45 UTC and
        // "45 1 * * *", which matches Hangfire's default of evaluating cron in UTC.
        var cronExpression = $"{utcTime.Minute} {utcTime.Hour} * * *";
        var recurringJobId = "EnsureBrokerDb";

        // AddOrUpdate with the fixed id replaces the existing schedule and argument instead of
        // adding a second job.
        RecurringJob.AddOrUpdate<ICleanupLogsHangfire>(recurringJobId, service => service.RunSqlNotifier(pdvDbCloseTime), cronExpression);
        _logger.LogInformation("Updated recurring job {recurringJobId} every day at {time}, Cron Expression: {cronExpression}", recurringJobId, $"{parsedTime.Hour:#00}:{parsedTime.Minute:#00}", cronExpression);

        return "SqlNotifier started and is watching for order changes.";
    }

    /// <summary>
    /// Deletes files in the Logs folder whose last write is before midnight today minus
    /// LogDaysHistory days, and returns the count as text.
    /// </summary>
    public string CleanupLogFiles(string guid)
    {
        var filesCleaned = 0;
        // Fixed loopback value written into the structured log fields, since this runs from a
        // background job with no request.
        var ipa = "127.0.0.1";

        try
        {
            // Read inside the try, so a bad setting is logged here and the method returns "Cleaned
            // 0 files." instead of throwing.
            var days = Convert.ToInt32(_configuration["LogDaysHistory"]);
            // The folder the web API writes its logs to (Program.cs).
            var logsDir = Path.Combine(publicVariables.RootDataPath ?? _configuration["RootDataPath"] ?? "", "Logs");
            // Throws when the folder does not exist; the outer catch logs it and the method still
            // returns a zero count. Only the top level is listed.
            var files = Directory.GetFiles(logsDir);
            _logger.LogDebug("SessionID: {Guid} {ClientIP} {StatusCode} {RequestMethod} / User: {UserName} - CleanupLogFiles - deleting files older than {Days} days in {Dir}", guid, ipa, 100, "UPDATE", "anonymous@pos.example", days, logsDir);
            foreach (var file in files)
            {
                var fileInfo = new FileInfo(file);
                // The cutoff is a date at midnight, for example days = 7 on the 10th gives the 3rd
                // at 00:00; with days = 0 every file last written before today is deleted.
                if (fileInfo.LastWriteTime < DateTime.Today.AddDays(days * -1))
                {
                    try
                    {
                        // A failure on one file is logged and the loop continues, and that file is
                        // not counted.
                        fileInfo.Delete();
                        filesCleaned = filesCleaned + 1;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogCritical(ex, "SessionID: {Guid} {ClientIP} {StatusCode} {RequestMethod} / User: {UserName} - CleanupLogFiles - error deleting file {FileName}", guid, ipa, 500, "UPDATE", "anonymous@pos.example", fileInfo.Name);
                    }
                }
            }

            _logger.LogDebug("SessionID: {Guid} {ClientIP} {StatusCode} {RequestMethod} / User: {UserName} - CleanupLogFiles - cleaned {Count} files", guid, ipa, 100, "UPDATE", "anonymous@pos.example", filesCleaned);
        }
        catch (Exception ex)
        {
            // Reports the count reached before the failure; files already deleted stay deleted.
            _logger.LogCritical(ex, "SessionID: {Guid} {ClientIP} {StatusCode} {RequestMethod} / User: {UserName} - CleanupLogFiles - cleaned {Count} files", guid, ipa, 100, "UPDATE", "anonymous@pos.example", filesCleaned);
        }

        return "Cleaned " + filesCleaned + " files.";
    }

    /// <summary>
    /// Deletes top-level *.json files in one folder whose last write is older than the given number
    /// of days; all failures are logged, not thrown.
    /// </summary>
    public void CleanupOldJson(string guid, string folder, int days)
    {
        var ipa = "127.0.0.1";

        try
        {
            var deletedCount = 0;

            // A missing folder is not an error, so a data subfolder that was never created is
            // skipped quietly.
            if (!Directory.Exists(folder))
            {
                return;
            }

            _logger.LogDebug("SessionID: {Guid} {ClientIP} {StatusCode} {RequestMethod} / User: {UserName} - CleanupOldJson - Deleting files older than {Days} days in {Dir}", guid, ipa, 100, "UPDATE", "anonymous@pos.example", days, folder);
            // Unlike CleanupLogFiles this cutoff keeps the current time of day, for example 7 days
            // before 14:00 on the 10th is 14:00 on the 3rd.
            var limitDate = DateTime.Now.AddDays(-days);
            var files = Directory.GetFiles(folder, "*.json");

            foreach (var file in files)
            {
                var lastWrite = File.GetLastWriteTime(file);
                if (lastWrite < limitDate)
                {
                    try
                    {
                        File.Delete(file);
                        deletedCount++;
                    }
                    catch (Exception ex)
                    {
                        // Logs and keeps going, so one locked file does not stop the rest of the
                        // folder.
                        _logger.LogCritical(ex, "SessionID: {Guid} {ClientIP} {StatusCode} {RequestMethod} / User: {UserName} - CleanupOldJson - Error deleting file {fileName} - {ex}", guid, ipa, 500, "UPDATE", "anonymous@pos.example", file, ex.Message);
                    }
                }
            }

            _logger.LogDebug("SessionID: {Guid} {ClientIP} {StatusCode} {RequestMethod} / User: {UserName} - CleanupOldJson - Complete deletion of {count} json files from folder {folder}", guid, ipa, 100, "UPDATE", "anonymous@pos.example", deletedCount, folder);
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "SessionID: {Guid} {ClientIP} {StatusCode} {RequestMethod} / User: {UserName} - CleanupOldJson - Error deleting files - {ex}", guid, ipa, 500, "UPDATE", "anonymous@pos.example", ex.Message);
        }
    }

    /// <summary>
    /// Deletes Data and log for old requests.
    /// </summary>
    public async Task<CleanupAuditLogResult> CleanAsync(
    int batchSize = 10000,
    string dataFileLogicalName = "BDAuth_Pdv_Data",
    string logFileLogicalName = "BDAuth_Pdv_Log",
    int shrinkTargetMb = 16,
    int shrinkLogTargetMb = 2,
    CancellationToken cancellationToken = default, int daysToKeep = -1)
    {
        // Timed so every exit path, including cancellation and errors, can log the elapsed
        // milliseconds.
        var sw = System.Diagnostics.Stopwatch.StartNew();

        var configuredDaysToKeep = _configuration["Audit:DaysToKeep"];
        // A non-negative argument wins; otherwise Audit:DaysToKeep is parsed, and a missing or
        // non-numeric setting falls back to 1.
        var effectiveDaysToKeep = daysToKeep >= 0
            ? daysToKeep
            : int.TryParse(configuredDaysToKeep, out var configuredValue)
                ? configuredValue
                : 1; // days to keep - set to 0 for all

        // With the ternary above, this is reached only when Audit:DaysToKeep is configured as a
        // negative number.
        if (effectiveDaysToKeep < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(daysToKeep), "Los días a conservar deben ser cero o mayor.");
        }

        // Used only for the log messages; the script computes the same date itself from
        // @DaysToKeep. For example 30 days on 2 March gives 31 January at 00:00 UTC, and 0 gives
        // null, meaning rows of every age.
        DateTime? cleanupBeforeUtc = effectiveDaysToKeep > 0
            ? DateTime.UtcNow.Date.AddDays(-effectiveDaysToKeep)
            : null;

        _logger.LogInformation(
            "Iniciando limpieza de AuditLogs. BatchSize={BatchSize}, DaysToKeep={DaysToKeep}, CleanupBeforeUtc={CleanupBeforeUtc}, DataFile={DataFileLogicalName}, LogFile={LogFileLogicalName}, ShrinkTargetMb={ShrinkTargetMb}, ShrinkLogTargetMb={ShrinkLogTargetMb}",
            batchSize,
            effectiveDaysToKeep,
            cleanupBeforeUtc?.ToString("O") ?? "ALL",
            dataFileLogicalName,
            logFileLogicalName,
            shrinkTargetMb,
            shrinkLogTargetMb);

        var auditIgnorePaths = GetAuditIgnorePaths();

        // Without configured paths no row would match, so the method returns zeros without
        // connecting, and no shrink or index rebuild runs either.
        if (auditIgnorePaths.Length == 0)
        {
            return new CleanupAuditLogResult(0, 0, 0);
        }

        _logger.LogInformation(
            "Limpieza de AuditLogs usará Audit:IgnorePaths. Endpoints={AuditIgnorePaths}",
            string.Join(", ", auditIgnorePaths));

        // Builds only parameter names for the VALUES list, for example two paths give
        // "(@AuditIgnorePath0),(@AuditIgnorePath1)"; the path text itself is bound as parameters
        // below.
        var auditIgnorePathParameters = string.Join(
            ",",
            auditIgnorePaths.Select((_, index) => $"(@AuditIgnorePath{index})"));

        // Paths are trimmed and given a leading slash, "/" marks the root, and blanks are dropped.
        // Each loop fills #LogsToDelete with up to @BatchSize old matching ids and deletes payload
        // rows then audit rows in one transaction. "/api/x" matches EndpointPath "/api/x" or
        // "/api/x/...", with or without the slash, and Endpoint only without it. Each committed
        // batch stays deleted if a later step fails. File sizes come in 8 KB pages, hence * 8.0 /
        // 1024. The totals go to the three output parameters.
        var sql = $"""
        SET NOCOUNT ON;
        SET XACT_ABORT ON;

        DECLARE @Rows int = 1;

        DECLARE @PayloadDeleted int = 0;
        DECLARE @AuditLogDeleted int = 0;
        DECLARE @CleanupBeforeUtc datetime2(7) =
            CASE
                WHEN @DaysToKeep = 0 THEN NULL
                ELSE DATEADD(day, -@DaysToKeep, CONVERT(date, SYSUTCDATETIME()))
            END;

        DECLARE @TotalPayloadDeleted int = 0;
        DECLARE @TotalAuditLogDeleted int = 0;
        DECLARE @TotalRowsDeleted int = 0;

        DECLARE @CleanupPaths TABLE
        (
            PathValue nvarchar(500) NOT NULL PRIMARY KEY,
            PathNoSlash nvarchar(500) NOT NULL,
            IsRoot bit NOT NULL
        );

        INSERT INTO @CleanupPaths (PathValue, PathNoSlash, IsRoot)
        SELECT DISTINCT
            NormalizedPath,
            CASE WHEN NormalizedPath = N'/' THEN N'' ELSE SUBSTRING(NormalizedPath, 2, 500) END,
            CASE WHEN NormalizedPath = N'/' THEN CONVERT(bit, 1) ELSE CONVERT(bit, 0) END
        FROM (VALUES {auditIgnorePathParameters}) v(PathRaw)
        CROSS APPLY
        (
            SELECT TrimmedPath = LTRIM(RTRIM(PathRaw))
        ) t
        CROSS APPLY
        (
            SELECT NormalizedPath =
                CASE
                    WHEN TrimmedPath = N'' THEN N''
                    WHEN TrimmedPath = N'/' THEN N'/'
                    WHEN LEFT(TrimmedPath, 1) = N'/' THEN TrimmedPath
                    ELSE N'/' + TrimmedPath
                END
        ) n
        WHERE NormalizedPath <> N'';

        IF OBJECT_ID('tempdb..#LogsToDelete') IS NOT NULL
            DROP TABLE #LogsToDelete;

        CREATE TABLE #LogsToDelete
        (
            LogId bigint NOT NULL PRIMARY KEY
        );

        WHILE @Rows > 0
        BEGIN
            DELETE FROM #LogsToDelete;

            INSERT INTO #LogsToDelete (LogId)
            SELECT TOP (@BatchSize)
                LogId
            FROM dbo.AuditLog
            WHERE
                (@DaysToKeep = 0 OR CreatedAtUtc < @CleanupBeforeUtc)
                AND EXISTS (
                SELECT 1
                FROM @CleanupPaths p
                WHERE
                    (p.IsRoot = 1 AND (EndpointPath = N'/' OR Endpoint = N'/'))
                    OR
                    (
                        p.IsRoot = 0
                        AND
                        (
                            EndpointPath = p.PathValue
                            OR EndpointPath LIKE p.PathValue + N'/%'
                            OR EndpointPath = p.PathNoSlash
                            OR EndpointPath LIKE p.PathNoSlash + N'/%'
                            OR Endpoint = p.PathNoSlash
                            OR Endpoint LIKE p.PathNoSlash + N'/%'
                        )
                    )
            )
            ORDER BY LogId;

            SET @Rows = @@ROWCOUNT;

            IF @Rows = 0
                BREAK;

            BEGIN TRY
                BEGIN TRANSACTION;

                DELETE p
                FROM dbo.AuditLogPayload p
                INNER JOIN #LogsToDelete d
                    ON d.LogId = p.LogId;

                SET @PayloadDeleted = @@ROWCOUNT;

                DELETE l
                FROM dbo.AuditLog l
                INNER JOIN #LogsToDelete d
                    ON d.LogId = l.LogId;

                SET @AuditLogDeleted = @@ROWCOUNT;

                SET @TotalPayloadDeleted = @TotalPayloadDeleted + @PayloadDeleted;
                SET @TotalAuditLogDeleted = @TotalAuditLogDeleted + @AuditLogDeleted;
                SET @TotalRowsDeleted = @TotalRowsDeleted + @PayloadDeleted + @AuditLogDeleted;

                COMMIT TRANSACTION;
            END TRY
            BEGIN CATCH
                IF @@TRANCOUNT > 0
                    ROLLBACK TRANSACTION;

                THROW;
            END CATCH;
        END;

        DROP TABLE #LogsToDelete;

        DECLARE @ShrinkSql nvarchar(max);

        DECLARE @DataFileSizeMb int = 0;
        DECLARE @DataFileUsedMb int = 0;
        DECLARE @DataFileFreeMb int = 0;

        DECLARE @LogFileSizeMb int = 0;

        /*
            Tamaño actual y espacio usado del archivo DATA.
        */
        SELECT
            @DataFileSizeMb = CAST(size * 8.0 / 1024 AS int),
            @DataFileUsedMb = CAST(FILEPROPERTY(name, 'SpaceUsed') * 8.0 / 1024 AS int)
        FROM sys.database_files
        WHERE name = @DataFileLogicalName
          AND type_desc = 'ROWS';

        SET @DataFileFreeMb = @DataFileSizeMb - @DataFileUsedMb;

        IF @DataFileSizeMb = 0 RAISERROR('No se encontró el archivo DATA lógico indicado.', 16, 1);

        /*
            Tamaño actual del archivo LOG.
        */

        SELECT
            @LogFileSizeMb = CAST(size * 8.0 / 1024 AS int)
        FROM sys.database_files
        WHERE name = @LogFileLogicalName
          AND type_desc = 'LOG';

        IF @LogFileSizeMb = 0 RAISERROR('No se encontró el archivo LOG lógico indicado.', 16, 1);

        /*
            Shrink DATA solo si:
            - El archivo mide más de 512 MB
            - Tiene más de 256 MB libres internamente
        */
        IF @DataFileSizeMb > 512 AND @DataFileFreeMb > 256
        BEGIN
            SET @ShrinkSql =
                N'DBCC SHRINKFILE (N'''
                + REPLACE(@DataFileLogicalName, '''', '''''')
                + N''', '
                + CAST(@ShrinkTargetMb AS nvarchar(20))
                + N');';

            EXEC (@ShrinkSql);
        END;

        /*
            En SIMPLE, CHECKPOINT ayuda a liberar espacio reutilizable del log.
        */
        CHECKPOINT;

        /*
            Shrink LOG solo si mide más de 256 MB.
        */
        IF @LogFileSizeMb > 256
        BEGIN
            SET @ShrinkSql =
                N'DBCC SHRINKFILE (N'''
                + REPLACE(@LogFileLogicalName, '''', '''''')
                + N''', '
                + CAST(@ShrinkLogTargetMb AS nvarchar(20))
                + N');';

            EXEC (@ShrinkSql);
        END;

        /*
            Rebuild solo si hubo shrink o si se borraron muchas filas.
        */
        IF
            (@DataFileSizeMb > 512 AND @DataFileFreeMb > 256)
            OR @LogFileSizeMb > 256
            OR @TotalRowsDeleted >= 10000
        BEGIN
            ALTER INDEX ALL ON dbo.AuditLog REBUILD;
            ALTER INDEX ALL ON dbo.AuditLogPayload REBUILD;

            EXEC sp_updatestats;
        END;

        SET @AuditLogDeletedOutput = @TotalAuditLogDeleted;
        SET @PayloadDeletedOutput = @TotalPayloadDeleted;
        SET @TotalRowsDeletedOutput = @TotalRowsDeleted;
        """;

        try
        {
            // The server comes from MSSqlConnection, but the catalog is replaced below, so this
            // works against the auth database rather than the one named in the string.
            var connectionString = _configuration.GetConnectionString("MSSqlConnection");
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                throw new InvalidOperationException("No se encontró ConnectionStrings:MSSqlConnection.");
            }

            var connectionStringBuilder = new SqlConnectionStringBuilder(connectionString)
            {
                InitialCatalog = _configuration["AuthDbName"] ?? "BDAuth_Pdv",
            };

            await using var connection = new SqlConnection(connectionStringBuilder.ConnectionString);
            await connection.OpenAsync(cancellationToken);

            _logger.LogInformation(
                "Conexión abierta contra base de datos para limpieza de AuditLogs.");

            // A timeout of 0 lets the batched deletes, shrinks and index rebuilds run without a
            // command time limit; the token is the only way to stop it.
            await using var command = new SqlCommand(sql, connection)
            {
                CommandType = System.Data.CommandType.Text,
                CommandTimeout = 0,
            };

            // Each name must match a variable the script uses without declaring it; a missing one
            // makes the whole batch fail.
            command.Parameters.Add("@BatchSize", System.Data.SqlDbType.Int).Value = batchSize;
            command.Parameters.Add("@DataFileLogicalName", System.Data.SqlDbType.NVarChar, 128).Value = dataFileLogicalName;
            command.Parameters.Add("@ShrinkTargetMb", System.Data.SqlDbType.Int).Value = shrinkTargetMb;
            command.Parameters.Add("@LogFileLogicalName", System.Data.SqlDbType.NVarChar, 128).Value = logFileLogicalName;
            command.Parameters.Add("@ShrinkLogTargetMb", System.Data.SqlDbType.Int).Value = shrinkLogTargetMb;
            command.Parameters.Add("@DaysToKeep", System.Data.SqlDbType.Int).Value = effectiveDaysToKeep;
            // One parameter per path, with the same index as the names built into the VALUES list,
            // capped at 500 characters like the script's table variable.
            for (var index = 0; index < auditIgnorePaths.Length; index++)
            {
                command.Parameters
                    .Add($"@AuditIgnorePath{index}", System.Data.SqlDbType.NVarChar, 500)
                    .Value = auditIgnorePaths[index];
            }

            // The script assigns these three parameters at its end, and they are read after
            // ExecuteNonQueryAsync completes.
            var auditLogDeletedOutput = command.Parameters.Add("@AuditLogDeletedOutput", System.Data.SqlDbType.Int);
            auditLogDeletedOutput.Direction = System.Data.ParameterDirection.Output;

            var payloadDeletedOutput = command.Parameters.Add("@PayloadDeletedOutput", System.Data.SqlDbType.Int);
            payloadDeletedOutput.Direction = System.Data.ParameterDirection.Output;

            var totalRowsDeletedOutput = command.Parameters.Add("@TotalRowsDeletedOutput", System.Data.SqlDbType.Int);
            totalRowsDeletedOutput.Direction = System.Data.ParameterDirection.Output;

            await command.ExecuteNonQueryAsync(cancellationToken);

            // TotalRowsDeleted is the sum of the other two, as accumulated per batch in the
            // script.
            var result = new CleanupAuditLogResult(
                AuditLogDeleted: Convert.ToInt32(auditLogDeletedOutput.Value),
                PayloadDeleted: Convert.ToInt32(payloadDeletedOutput.Value),
                TotalRowsDeleted: Convert.ToInt32(totalRowsDeletedOutput.Value));

            sw.Stop();

            _logger.LogInformation(
                "Limpieza de AuditLogs finalizada. DaysToKeep={DaysToKeep}, CleanupBeforeUtc={CleanupBeforeUtc}, AuditLogDeleted={AuditLogDeleted}, PayloadDeleted={PayloadDeleted}, TotalRowsDeleted={TotalRowsDeleted}, ElapsedMs={ElapsedMs}",
                effectiveDaysToKeep,
                cleanupBeforeUtc?.ToString("O") ?? "ALL",
                result.AuditLogDeleted.ToString("N0"),
                result.PayloadDeleted.ToString("N0"),
                result.TotalRowsDeleted.ToString("N0"),
                sw.ElapsedMilliseconds);

            return result;
        }
        catch (OperationCanceledException)
        {
            sw.Stop();

            _logger.LogWarning(
                "Limpieza de AuditLogs cancelada. ElapsedMs={ElapsedMs}",
                sw.ElapsedMilliseconds);

            throw;
        }
        catch (SqlException ex)
        {
            sw.Stop();

            _logger.LogError(
                ex,
                "Error SQL durante limpieza de AuditLogs. BatchSize={BatchSize}, DaysToKeep={DaysToKeep}, CleanupBeforeUtc={CleanupBeforeUtc}, DataFile={DataFileLogicalName}, LogFile={LogFileLogicalName}, ShrinkTargetMb={ShrinkTargetMb}, ShrinkLogTargetMb={ShrinkLogTargetMb}, ElapsedMs={ElapsedMs}",
                batchSize,
                effectiveDaysToKeep,
                cleanupBeforeUtc?.ToString("O") ?? "ALL",
                dataFileLogicalName,
                logFileLogicalName,
                shrinkTargetMb,
                shrinkLogTargetMb,
                sw.ElapsedMilliseconds);

            throw;
        }
        catch (Exception ex)
        {
            sw.Stop();

            _logger.LogError(
                ex,
                "Error inesperado durante limpieza de AuditLogs. ElapsedMs={ElapsedMs}",
                sw.ElapsedMilliseconds);

            throw;
        }
    }

    /// <summary>
    /// Reads Audit:IgnorePaths, drops blank entries, trims the rest and removes case-insensitive
    /// duplicates keeping the first, for example [" /health ", "/HEALTH", ""] becomes ["/health"].
    /// "health" and "/health" both survive here and collapse only after the script adds the leading
    /// slash. A missing section yields an empty array.
    /// </summary>
    private string[] GetAuditIgnorePaths()
    {
        var configuredPaths = _configuration
            .GetSection("Audit:IgnorePaths")
            .Get<string[]>() ?? [];
        
        var paths = configuredPaths
            .Where(path => !string.IsNullOrWhiteSpace(path))
            .Select(path => path.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();

        if (paths.Length == 0)
        {
            _logger.LogWarning(
                "No se encontraron rutas en Audit:IgnorePaths para limpiar AuditLogs.");
        }

        return paths;
    }

    /// <summary>
    /// Row counts produced by one CleanAsync run, read from the script's output parameters.
    /// </summary>
    public sealed record CleanupAuditLogResult(
        int AuditLogDeleted,
        int PayloadDeleted,
        int TotalRowsDeleted);

}
