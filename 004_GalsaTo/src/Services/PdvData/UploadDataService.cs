/*
 * Maintains a point-of-sale sales database on SQL Server. CleanupDBPdvAsync deletes sales,
 * account, payment and hash rows older than a month cutoff in small batches, shrinks the database
 * files, and returns a summary of deleted rows. CreateBdPdvSalesUserAsync creates or updates a
 * server login and maps it to a read-only user in the sales database. Both methods read the base
 * connection string from configuration. Both take session, IP, method and path from the context
 * service for log lines, with fixed background values when no request context is present.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using GalsaTo.Classes;
using GalsaTo.Interfaces.PdvData;
using GalsaTo.Models;
using ElraTo;
using ElraTo.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;


namespace GalsaTo.Services.PdvData
{
    public partial class UploadDataService(ILogger<UploadDataService> logger, IConfiguration configuration, PublicVariables publicVariables, IContextService contextService) : IUploadDataService
    {
        /// <summary>
        /// Primary-constructor parameters are held in readonly fields that both methods read; no
        /// other state is shared between calls apart from the static cache below.
        /// </summary>
        private readonly ILogger<UploadDataService> _logger = logger;
        private readonly IConfiguration _configuration = configuration;
        private readonly PublicVariables _publicVariables = publicVariables;
        private readonly IContextService _contextService = contextService;

        /// <summary>
        /// Timeout of the start-up schema commands (CheckDatabaseSchemaAsync), in seconds.
        /// </summary>
        private const int StartupSqlCommandTimeoutSeconds = 120;

        /// <summary>
        /// Keeps rows whose sale date falls within the last monthsToKeep months; for example, 6
        /// sets the SQL cutoff to six months before the server's current time. Invalid input and a
        /// missing connection string throw, and cancellation propagates. Any other failure inside
        /// the try is logged and returned as a message string instead of thrown.
        /// </summary>
        public async Task<string> CleanupDBPdvAsync(int monthsToKeep = 6, CancellationToken cancellationToken = default)
        {
            // Obtener valores del contexto o usar BACKGROUND como fallback
            var path = _contextService.Path ?? "/api/v2/data/cleanup";
            // A fresh GUID per call keeps background runs apart in the logs when no request
            // session exists.
            var guid = _contextService.Guid ?? Guid.NewGuid().ToString();
            var ip = _contextService.Ip ?? "127.0.0.1";
            var method = _contextService.Method ?? "BACKGROUND";
            var user = _contextService.User ?? "system@localhost";
            var client = _publicVariables.Client;
            var site = _publicVariables.Site;

            // This check runs before any connection is opened. A value of 0 would set the cutoff
            // to now and delete every earlier row, and a negative value would move the cutoff into
            // the future.
            if (monthsToKeep <= 0)
            {
                _logger.LogError(
                    "SessionID: {Guid} {ClientIp} {StatusCode} {RequestMethod} {RequestPath} User: {UserName} - CleanupDBPdvAsync // {Client} {Site} - Month must be greater than zero.",
                    guid, ip, 500, method, path, user, client, site);
                throw new ArgumentException("Month must be greater than zero.");
            }

            // Trailing semicolons are trimmed and exactly one is appended, so the Database segment
            // added later forms a valid key list. A missing or empty setting yields just ";".
            var connectionString = (_configuration["ConnectionStrings:MSSqlConnection"]?.TrimEnd(';') ?? "") + ";";

            if (string.IsNullOrEmpty(connectionString) || connectionString == ";")
            {
                _logger.LogError(
                    "SessionID: {Guid} {ClientIp} {StatusCode} {RequestMethod} {RequestPath} User: {UserName} - CleanupDBPdvAsync // {Client} {Site} - Connection string is not configured.",
                    guid, ip, 500, method, path, user, client, site);
                throw new InvalidOperationException(
                    "Connection string is not configured.");
            }

            _logger.LogInformation(
                "SessionID: {Guid} {ClientIp} {StatusCode} {RequestMethod} {RequestPath} User: {UserName} - CleanupDBPdvAsync // {Client} {Site} - Starting cleanup with monthsToKeep: {MonthsToKeep}",
                guid, ip, 200, method, path, user, client, site, monthsToKeep);

            // The database is chosen here from configuration, as in CreateBdPdvSalesUserAsync.
            var salesDatabaseName = _configuration["PdvSalesDbName"] ?? "BDPdv_Ventas";
            // The sales database is selected by appending a Database keyword to the base
            // connection string.
            connectionString += $"Database={salesDatabaseName};";

            // Batch size defaults to 10000 within 1–50000. The delay is held to 0–59 because the
            // script builds an '00:00:SS' time from it; for example, 5 becomes '00:00:05'. Shrink
            // sizes are in MB, with the log target at least 1.
            var batchSize = Math.Clamp(_configuration.GetValue<int?>("PdvSalesCleanupBatchSize") ?? 10000, 1, 50000);
            var batchDelaySeconds = Math.Clamp(_configuration.GetValue<int?>("PdvSalesCleanupBatchDelaySeconds") ?? 1, 0, 59);
            var shrinkDataFreeMb = Math.Clamp(_configuration.GetValue<int?>("PdvSalesCleanupShrinkDataFreeMb") ?? 256, 0, 102400);
            var shrinkLogTargetMb = Math.Clamp(_configuration.GetValue<int?>("PdvSalesCleanupShrinkLogTargetMb") ?? 64, 1, 102400);

            // Opening happens outside the try, so a connection failure surfaces as an exception
            // rather than as the returned error string.
            await using var connection = new SqlConnection(connectionString);
            await connection.OpenAsync(cancellationToken);

            try
            {
                // Each of the four loops deletes at most @BatchSize matching rows per pass until a
                // pass removes none. After every non-empty pass it issues CHECKPOINT, then waits
                // the configured delay when that delay is above zero. Next, each data and log file
                // is shrunk. The data target is used pages × 8 KB rounded up to MB, plus the free
                // margin; for example, 12800 pages gives 100 + 256 = 356 MB. Log files go to the
                // fixed log target. File names are quote-doubled inside the dynamic DBCC text. The
                // final SELECT returns one row of counts.
                var sql = @"DECLARE @rows INT;
DECLARE @cutoffDate DATETIME = DATEADD(MONTH, @month, GETDATE());
DECLARE @delayText varchar(8) = '00:00:' + RIGHT('00' + CONVERT(varchar(2), @BatchDelaySeconds), 2);

DECLARE @deleted_cdx INT = 0, @deleted_cta INT = 0, @deleted_pag INT = 0, @deleted_hash INT = 0;

-- ================================================
-- pdvcdx
SET @rows = 1;
WHILE @rows > 0
BEGIN
    DELETE TOP (@BatchSize)
    FROM pdvcdx WITH (ROWLOCK)
    WHERE pdvcdx_fechaventa < @cutoffDate;

    SET @rows = @@ROWCOUNT;
    SET @deleted_cdx += @rows;

    IF @rows > 0
    BEGIN
        CHECKPOINT;

        IF @BatchDelaySeconds > 0
            WAITFOR DELAY @delayText;
    END
END

-- ================================================
-- pdvcta
SET @rows = 1;
WHILE @rows > 0
BEGIN
    DELETE TOP (@BatchSize)
    FROM pdvcta WITH (ROWLOCK)
    WHERE pdvcta_fechaventa < @cutoffDate;

    SET @rows = @@ROWCOUNT;
    SET @deleted_cta += @rows;

    IF @rows > 0
    BEGIN
        CHECKPOINT;

        IF @BatchDelaySeconds > 0
            WAITFOR DELAY @delayText;
    END
END

-- ================================================
-- pdvpag
SET @rows = 1;
WHILE @rows > 0
BEGIN
    DELETE TOP (@BatchSize)
    FROM pdvpag WITH (ROWLOCK)
    WHERE pdvpag_fechaventa < @cutoffDate;

    SET @rows = @@ROWCOUNT;
    SET @deleted_pag += @rows;

    IF @rows > 0
    BEGIN
        CHECKPOINT;

        IF @BatchDelaySeconds > 0
            WAITFOR DELAY @delayText;
    END
END

-- ================================================
-- datahashes
SET @rows = 1;
WHILE @rows > 0
BEGIN
    DELETE TOP (@BatchSize)
    FROM datahashes WITH (ROWLOCK)
    WHERE salesdate < @cutoffDate;

    SET @rows = @@ROWCOUNT;
    SET @deleted_hash += @rows;

    IF @rows > 0
    BEGIN
        CHECKPOINT;

        IF @BatchDelaySeconds > 0
            WAITFOR DELAY @delayText;
    END
END

CHECKPOINT;

DECLARE @fileName sysname;
DECLARE @fileType nvarchar(60);
DECLARE @targetMb int;
DECLARE @shrinkSql nvarchar(max);

DECLARE shrink_cursor CURSOR LOCAL FAST_FORWARD FOR
SELECT
    name,
    type_desc,
    CASE
        WHEN type_desc = N'LOG' THEN @ShrinkLogTargetMb
        ELSE CONVERT(int, CEILING(FILEPROPERTY(name, 'SpaceUsed') * 8.0 / 1024.0)) + @ShrinkDataFreeMb
    END AS TargetMb
FROM sys.database_files
WHERE type_desc IN (N'ROWS', N'LOG');

OPEN shrink_cursor;
FETCH NEXT FROM shrink_cursor INTO @fileName, @fileType, @targetMb;

WHILE @@FETCH_STATUS = 0
BEGIN
    SET @targetMb = CASE WHEN @targetMb < 1 THEN 1 ELSE @targetMb END;
    SET @shrinkSql =
        N'DBCC SHRINKFILE (N'''
        + REPLACE(@fileName, '''', '''''')
        + N''', '
        + CONVERT(nvarchar(20), @targetMb)
        + N') WITH NO_INFOMSGS;';

    EXEC (@shrinkSql);

    FETCH NEXT FROM shrink_cursor INTO @fileName, @fileType, @targetMb;
END

CLOSE shrink_cursor;
DEALLOCATE shrink_cursor;

-- ================================================
-- Resultado
SELECT
    @deleted_cta AS DeletedFromPdvCta,
    @deleted_cdx AS DeletedFromPdvCdx,
    @deleted_pag AS DeletedFromPdvPag,
    @deleted_hash AS DeletedFromDataHashes;";
                // A timeout of 0 removes the client-side limit, since batched deletes with delays
                // and file shrinks can run for a long time. The cancellation token is then the
                // caller's way to stop the command.
                await using var command = new SqlCommand(sql, connection)
                {
                    CommandType = CommandType.Text,
                    CommandTimeout = 0
                };
                // The value is negated so that DATEADD moves backwards; for example, monthsToKeep
                // 6 becomes -6.
                command.Parameters.AddWithValue("@month", -1 * monthsToKeep);
                command.Parameters.Add("@BatchSize", SqlDbType.Int).Value = batchSize;
                command.Parameters.Add("@BatchDelaySeconds", SqlDbType.Int).Value = batchDelaySeconds;
                command.Parameters.Add("@ShrinkDataFreeMb", SqlDbType.Int).Value = shrinkDataFreeMb;
                command.Parameters.Add("@ShrinkLogTargetMb", SqlDbType.Int).Value = shrinkLogTargetMb;
                
                // The DELETE and DBCC statements return no result sets, so the reader's first row
                // comes from the final SELECT of counts.
                await using var reader = await command.ExecuteReaderAsync(cancellationToken);
                string? result = null;

                if (await reader.ReadAsync(cancellationToken))
                {
                    // Ordinals follow the SELECT column order (pdvcta, pdvcdx, pdvpag,
                    // datahashes), not the order in which the tables were purged.
                    var deletedCta = reader.GetInt32(0);
                    var deletedCdx = reader.GetInt32(1);
                    var deletedPag = reader.GetInt32(2);
                    var deletedDataHashes = reader.GetInt32(3);

                    _logger.LogInformation(
                        "SessionID: {Guid} {ClientIp} {StatusCode} {RequestMethod} {RequestPath} User: {UserName} - CleanupDBPdvAsync // {Client} {Site} - Deleted records => pdvcta: {PdvCta}, pdvcdx: {PdvCdx}, pdvpag: {PdvPag}, datahashes: {DataHashes}",
                        guid, ip, 200, method, path, user, client, site, deletedCta, deletedCdx, deletedPag, deletedDataHashes);

                    result = $"Deleted records => pdvcta: {deletedCta}, pdvcdx: {deletedCdx}, pdvpag: {deletedPag}, datahashes: {deletedDataHashes}";
                }
                else
                {
                    _logger.LogInformation(
                        "SessionID: {Guid} {ClientIp} {StatusCode} {RequestMethod} {RequestPath} User: {UserName} - CleanupDBPdvAsync // {Client} {Site} - No outdated records were deleted.",
                        guid, ip, 200, method, path, user, client, site);
                }

                // When no result row is read, callers receive an empty string rather than null.
                return result ?? string.Empty;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so that it reaches the caller instead of being turned
                // into the error string below.
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "SessionID: {Guid} {ClientIp} {StatusCode} {RequestMethod} {RequestPath} User: {UserName} - CleanupDBPdvAsync FAILED. ExceptionType: {ExceptionType}, Message: {Message} // {Client}  {Site}",
                    guid, ip, 500, method, path, user, ex.GetType().FullName, ex.Message, client, site);

                // A failure is reported through the return value, so callers must inspect the
                // string. It carries the same session context as the log line.
                return $"SessionID: {guid} {ip} 500 {method} {path} User: {user} - CleanupDBPdvAsync // {client} {site} - {ex.Message}";
            }
        }
        
        /// <summary>
        /// Crea o actualiza un login en MSSQL con un usuario de solo lectura en BDPdv_Ventas.
        /// </summary>
        /// <param name="bdPdvUserInfo">Objeto con los datos para la creación del usuario.</param>
        public async Task<BdPdvUserCreationResponse> CreateBdPdvSalesUserAsync(BdPdvUserInfo bdPdvUserInfo)
        {
            // Obtener valores del contexto o usar BACKGROUND como fallback
            var path = _contextService.Path ?? "/api/v2/data/users";
            var guid = _contextService.Guid ?? Guid.NewGuid().ToString();
            var ip = _contextService.Ip ?? "127.0.0.1";
            var method = _contextService.Method ?? "BACKGROUND";

            // Only the user name is trimmed. The password is kept exactly as given, including any
            // spaces.
            var userName = bdPdvUserInfo.UserName?.Trim();
            var password = bdPdvUserInfo.Password;

            if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrWhiteSpace(password))
            {
                return new BdPdvUserCreationResponse
                {
                    Status = 400,
                    Success = false,
                    Message = "Username and password are required."
                };
            }

            // Limiting the name to letters, digits and underscore lets it sit inside both
            // bracketed identifiers and N'' literals in the script. For example, "pos_reader1"
            // passes, while "pos-reader" gets a 400 response.
            if (!Regex.IsMatch(userName, @"^[A-Za-z0-9_]+$"))
            {
                return new BdPdvUserCreationResponse
                {
                    Status = 400,
                    Success = false,
                    Message = "The username contains invalid characters."
                };
            }

            // Closing brackets are doubled for the bracketed identifiers, and single quotes in the
            // password are doubled for the N'' literal; for example, O'k becomes O''k.
            var safeUser = userName.Replace("]", "]]");
            var safeLogin = password.Replace("'", "''");
            // The configured database name is escaped the same way because it is placed inside
            // brackets in the USE and DEFAULT_DATABASE statements.
            var salesDb = (_configuration["PdvSalesDbName"] ?? "BDPdv_Ventas").Replace("]", "]]");

            // The script creates the login, or resets its password if the login already exists,
            // and sets its default database. It denies CONNECT in master and msdb wherever a user
            // of that name exists there. In the sales database it creates the user when absent,
            // adds it to db_datareader when it is not already a member, and denies INSERT, UPDATE,
            // DELETE and EXECUTE. Running it again for the same name therefore only changes the
            // password.
            var sqlCommand = $@"--------------------------------------------------
-- A) LOGIN a nivel servidor (crear o actualizar)
--------------------------------------------------
USE [master];

IF NOT EXISTS (SELECT 1 FROM sys.server_principals WHERE name = N'{safeUser}')
BEGIN
    -- Crear login nuevo
    CREATE LOGIN [{safeUser}]
        WITH PASSWORD = N'{safeLogin}';
END
ELSE
BEGIN
    -- Login ya existe → solo actualizar contraseña
    ALTER LOGIN [{safeUser}]
        WITH PASSWORD = N'{safeLogin}';
END

-- Base de datos por defecto
ALTER LOGIN [{safeUser}]
    WITH DEFAULT_DATABASE = [{salesDb}];

--------------------------------------------------
-- B) Restringir acceso en master y msdb
--    (si existiera un USER, se le niega CONNECT)
--------------------------------------------------
USE [master];
IF EXISTS (SELECT 1 FROM sys.database_principals WHERE name = N'{safeUser}')
BEGIN
    DENY CONNECT TO [{safeUser}];
END

USE [msdb];
IF EXISTS (SELECT 1 FROM sys.database_principals WHERE name = N'{safeUser}')
BEGIN
    DENY CONNECT TO [{safeUser}];
END

--------------------------------------------------
-- C) Usuario de solo lectura en BDPdv_Ventas
--------------------------------------------------
USE [{salesDb}];

-- Crear USER si no existe
IF NOT EXISTS (SELECT 1 FROM sys.database_principals WHERE name = N'{safeUser}')
BEGIN
    CREATE USER [{safeUser}] FOR LOGIN [{safeUser}];
END

-- Asegurar pertenencia a db_datareader (solo lectura)
IF NOT EXISTS (
    SELECT 1
    FROM sys.database_role_members drm
    JOIN sys.database_principals r
        ON drm.role_principal_id = r.principal_id
       AND r.name = 'db_datareader'
    JOIN sys.database_principals u
        ON drm.member_principal_id = u.principal_id
       AND u.name = N'{safeUser}'
)
BEGIN
    EXEC sp_addrolemember 'db_datareader', N'{safeUser}';
END

-- Blindaje extra en esta base: negar escritura y ejecución
DENY INSERT, UPDATE, DELETE, EXECUTE TO [{safeUser}];
";
            
                // No Database keyword is appended here; the script picks each database itself with
                // USE. An unconfigured connection string fails at open or execute and ends in the
                // 500 response below.
                try
                {
                    var connectionString = (_configuration["ConnectionStrings:MSSqlConnection"]?.TrimEnd(';') ?? "") + ";";
                    await using var connection = new SqlConnection(connectionString);
                    await connection.OpenAsync();

                    await using var command = new SqlCommand(sqlCommand, connection);
                    // The whole script runs as one batch without an explicit transaction. If a
                    // later statement fails, earlier steps such as creating the login may already
                    // have taken effect.
                    await command.ExecuteNonQueryAsync();

                    return new BdPdvUserCreationResponse
                    {
                        Status = 200,
                        Success = true,
                        Message = "User created successfully."
                    };
                }
                catch (Exception ex)
                {
                    // Only the user name goes to the log; the password is never written.
                    _logger.LogError(
                        ex,
                        "SessionID: {Guid} {ClientIp} {StatusCode} {RequestMethod} {RequestPath} User: {UserName} - CreateBdPdvSalesUserAsync",
                        guid, ip, 500, method, path, userName);
                    return new BdPdvUserCreationResponse
                    {
                        Status = 500,
                        Success = false,
                        Message = "Error creating the user. Check the logs for more details."
                    };
                }
        }
        
        /// <summary>
        /// Static, so a single dictionary is shared by all instances and threads. Keys are compared
        /// case-insensitively, and each value is an array of (Ordinal, MaxLen) pairs.
        /// </summary>
        private static readonly ConcurrentDictionary<string, (int Ordinal, int MaxLen)[]> _stringLenCache =
            new ConcurrentDictionary<string, (int Ordinal, int MaxLen)[]>(StringComparer.OrdinalIgnoreCase);
    }
}
