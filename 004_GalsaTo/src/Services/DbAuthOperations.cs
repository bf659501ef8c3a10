using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using GalsaTo.Classes;
using GalsaTo.Interfaces;

namespace GalsaTo.Services;

/// <summary>
/// Creates the AUTH database (AuthDbName) and its tables: users, refresh tokens and the request audit
/// trail (AuditLog and its AuditLogPayload rows).
/// </summary>
public class DbAuthOperations(ILogger<DbAuthOperations> logger, IConfiguration configuration) : IDbAuthOperations
{
    private readonly ILogger<DbAuthOperations> _logger = logger;
    private readonly IConfiguration _configuration = configuration;

    /// <summary>
    /// Any failure is logged and returns false. Nothing is rethrown to the caller.
    /// </summary>
    public async Task<bool> CheckCreateBdAuthAsync()
    {
        try
        {
            var msSqlConn = _configuration["ConnectionStrings:MSSqlConnection"] ?? "";
            var authDbName = _configuration["AuthDbName"] ?? "BDAuth_Pdv";
            // The database has to exist before OpenAsync can connect to it.
            await DbSchema.EnsureDatabaseAsync(msSqlConn, authDbName);
            await using var connection = await DbSchema.OpenAsync(msSqlConn, authDbName);
            // No foreign keys are declared. RefreshTokens.UserId and AuditLogPayload.LogId point
            // to their rows by value only, so deleting a user or a log row leaves those rows in
            // place. Username and Token are UNIQUE, so a duplicate insert fails. Default
            // timestamps come from SYSUTCDATETIME and are in UTC.
            await DbSchema.EnsureTablesAsync(connection,
                ("Users", "CREATE TABLE dbo.Users (UserId INT IDENTITY(1,1) PRIMARY KEY, Username NVARCHAR(100) NOT NULL UNIQUE, " +
                    "PasswordHash NVARCHAR(256) NOT NULL, Role NVARCHAR(50) NOT NULL, FirstName NVARCHAR(100) NULL, LastName NVARCHAR(100) NULL, " +
                    "Email NVARCHAR(256) NULL, PhoneNumber NVARCHAR(50) NULL, Notes NVARCHAR(500) NULL, Observations NVARCHAR(MAX) NULL, " +
                    "IsActive BIT NOT NULL DEFAULT 1, FailedLoginCount INT NOT NULL DEFAULT 0, LockoutEndUtc DATETIME2 NULL, " +
                    "CreatedAtUtc DATETIME2 NOT NULL DEFAULT SYSUTCDATETIME(), UpdatedAtUtc DATETIME2 NULL);"),
                ("RefreshTokens", "CREATE TABLE dbo.RefreshTokens (RefreshTokenId UNIQUEIDENTIFIER NOT NULL PRIMARY KEY, UserId INT NOT NULL, " +
                    "Token NVARCHAR(200) NOT NULL UNIQUE, ExpiresAtUtc DATETIME2 NOT NULL, CreatedAtUtc DATETIME2 NOT NULL DEFAULT SYSUTCDATETIME(), " +
                    "CreatedByIp NVARCHAR(64) NULL, ReplacedById UNIQUEIDENTIFIER NULL, RevokedAtUtc DATETIME2 NULL, RevokedReason NVARCHAR(200) NULL);"),
                ("AuditLog", "CREATE TABLE dbo.AuditLog (LogId BIGINT IDENTITY(1,1) PRIMARY KEY, UserId INT NULL, [Action] NVARCHAR(50) NOT NULL, " +
                    "Endpoint NVARCHAR(400) NULL, EndpointPath NVARCHAR(400) NULL, Ip NVARCHAR(64) NULL, Success BIT NOT NULL, " +
                    "UserAgent NVARCHAR(512) NULL, StatusCode INT NULL, AttemptedUsername NVARCHAR(100) NULL, " +
                    "CreatedAtUtc DATETIME2 NOT NULL DEFAULT SYSUTCDATETIME());"),
                ("AuditLogPayload", "CREATE TABLE dbo.AuditLogPayload (PayloadId BIGINT IDENTITY(1,1) PRIMARY KEY, LogId BIGINT NOT NULL, " +
                    "ContentType NVARCHAR(200) NULL, IsCompressed BIT NOT NULL DEFAULT 0, RequestBody VARBINARY(MAX) NULL, RequestBodyText NVARCHAR(MAX) NULL, " +
                    "RequestBodyTruncated BIT NOT NULL DEFAULT 0, RequestQuery NVARCHAR(MAX) NULL, RequestHeaders NVARCHAR(MAX) NULL, " +
                    "RouteValues NVARCHAR(MAX) NULL, CreatedAtUtc DATETIME2 NOT NULL DEFAULT SYSUTCDATETIME());"));
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "CheckCreateBdAuthAsync - {ex}", ex.Message);
            return false;
        }
    }
}
