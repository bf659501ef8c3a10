/*
 * Signs users in against the Users table of the AUTH database and keeps their profiles, refresh
 * tokens and audit log there, also reading an API key from the PDV database. authenticate reads
 * the user with the hash, checks active and lockout state, verifies the password, and either
 * raises the failure count or resets it. Audit rows go into AuditLog, with an optional
 * gzip-compressed AuditLogPayload row that ReadAuditPayload turns back into text. Every query
 * binds its values as @p0, @p1, … through Command and opens a fresh connection via OpenAsync.
 */
using System.Data.SqlTypes;
using System.IO.Compression;
using System.Text;
using Microsoft.Data.SqlClient;
using SolviRo.Authentication;
using SolviRo.Extensions;
using SolviRo.Interfaces;
using SolviRo.Models;
using SolviRo.Responses;

namespace SolviRo.Services;

/// <summary>
/// Users, refresh tokens and the audit trail in the AUTH database (AuthDbName, tables created by
/// DbAuthOperations). Passwords are stored as salted hashes of SimpleHashExtensions.
/// </summary>
public class AuthService(IConfiguration configuration, ILogger<AuthService> logger) : IAuthService
{
    /// <summary>
    /// Passed to both ComputeHash and VerifyHash; stored hashes only verify with the algorithm that
    /// made them.
    /// </summary>
    private const string HashAlgorithm = "SHA512";
    private const int MaxFailedLogins = 5;
    private const int LockoutMinutes = 15;
    /// <summary>
    /// Order matters: MapUser reads these by ordinals 0 to 11 and ReadUserAsync reads PasswordHash
    /// as ordinal 12.
    /// </summary>
    private const string UserColumns = "UserId, Username, Role, FirstName, LastName, Email, PhoneNumber, Notes, Observations, IsActive, FailedLoginCount, LockoutEndUtc";

    private readonly IConfiguration _configuration = configuration;
    private readonly ILogger<AuthService> _logger = logger;

    public async Task<AuthenticateResult> authenticate(string username, string password)
    {
        (User User, string Hash)? found;
        try
        {
            // Only the read is guarded; a database failure here becomes InfrastructureUnavailable
            // instead of an exception.
            found = await ReadUserAsync("Username = @p0", username);
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "authenticate - {ex}", ex.Message);
            return new AuthenticateResult { UsernameAttempted = username, FailReason = AuthFailReason.InfrastructureUnavailable };
        }

        // Unwraps the nullable tuple; no row means NotFound.
        if (found is not { } f)
            return new AuthenticateResult { UsernameAttempted = username, FailReason = AuthFailReason.NotFound };
        if (!f.User.IsActive)
            return new AuthenticateResult { UsernameAttempted = username, UserId = f.User.UserId, FailReason = AuthFailReason.Inactive };
        // A null LockoutEndUtc compares false, so the account is not locked. The password is not
        // checked while locked, so the count does not grow during a lockout.
        if (f.User.LockoutEndUtc > DateTime.UtcNow)
            return new AuthenticateResult { UsernameAttempted = username, UserId = f.User.UserId, FailReason = AuthFailReason.Locked };

        // Example: at FailedLoginCount 4 a wrong password makes it 5, sets a 15-minute lockout and
        // returns BadPassword. Only a successful sign-in resets the count, so after the lockout
        // ends one more wrong password locks again.
        if (!SimpleHashExtensions.VerifyHash(password, HashAlgorithm, f.Hash))
        {
            // The failure that reaches MaxFailedLogins locks the account for LockoutMinutes.
            await ExecuteAsync("UPDATE Users SET FailedLoginCount = FailedLoginCount + 1, LockoutEndUtc = CASE WHEN FailedLoginCount + 1 >= @p1 THEN @p2 ELSE LockoutEndUtc END WHERE UserId = @p0",
                f.User.UserId, MaxFailedLogins, DateTime.UtcNow.AddMinutes(LockoutMinutes));
            return new AuthenticateResult { UsernameAttempted = username, UserId = f.User.UserId, FailReason = AuthFailReason.BadPassword };
        }

        // A correct password clears the count and any lockout before the user is returned.
        await ResetUserLockout(f.User.UserId);
        return new AuthenticateResult { User = f.User, UsernameAttempted = username, UserId = f.User.UserId, FailReason = AuthFailReason.None };
    }

    /// <summary>
    /// Null when no user has this id.
    /// </summary>
    public async Task<User?> GetUserById(int userId) => (await ReadUserAsync("UserId = @p0", userId))?.User;

    public async Task<User?> GetUserByUsername(string username) => (await ReadUserAsync("Username = @p0", username))?.User;

    public async Task<List<User>> GetUsers(int skip = 0, int take = 100)
    {
        var users = new List<User>();
        await using var connection = await OpenAsync();
        // Pages by UserId; the defaults return the first 100 users.
        await using var command = Command(connection, $"SELECT {UserColumns} FROM Users ORDER BY UserId OFFSET @p0 ROWS FETCH NEXT @p1 ROWS ONLY", skip, take);
        await using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync()) users.Add(MapUser(reader));
        return users;
    }

    /// <summary>
    /// False when no user has this id.
    /// </summary>
    public async Task<bool> SetUserActive(int userId, bool isActive)
        => await ExecuteAsync("UPDATE Users SET IsActive = @p1, UpdatedAtUtc = SYSUTCDATETIME() WHERE UserId = @p0", userId, isActive) > 0;

    public async Task<bool> SetUserRole(int userId, string role)
        => await ExecuteAsync("UPDATE Users SET Role = @p1, UpdatedAtUtc = SYSUTCDATETIME() WHERE UserId = @p0", userId, role) > 0;

    /// <summary>
    /// Each token row gets a new Guid key.
    /// </summary>
    public async Task SaveRefreshToken(int userId, string token, DateTime expires, string? createdByIp = null, Guid? replacedById = null)
        => await ExecuteAsync("INSERT INTO RefreshTokens (RefreshTokenId, UserId, Token, ExpiresAtUtc, CreatedByIp, ReplacedById) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
            Guid.NewGuid(), userId, token, expires, createdByIp, replacedById);

    public async Task<RefreshToken?> GetRefreshToken(string token)
    {
        await using var connection = await OpenAsync();
        await using var command = Command(connection, "SELECT RefreshTokenId, UserId, ExpiresAtUtc, RevokedAtUtc FROM RefreshTokens WHERE Token = @p0", token);
        await using var reader = await command.ExecuteReaderAsync();
        // Null for an unknown token. Expiry and revocation are returned, not checked, so the
        // caller decides validity.
        if (!await reader.ReadAsync()) return null;
        return new RefreshToken
        {
            RefreshTokenId = reader.GetGuid(0),
            UserId = Convert.ToInt32(reader.GetValue(1)),
            ExpiresAtUtc = reader.GetDateTime(2),
            RevokedAtUtc = reader.IsDBNull(3) ? null : reader.GetDateTime(3)
        };
    }

    /// <summary>
    /// Only an unrevoked token is changed, so the first revocation time is kept and a second call
    /// returns false.
    /// </summary>
    public async Task<bool> RevokeRefreshToken(string token)
        => await ExecuteAsync("UPDATE RefreshTokens SET RevokedAtUtc = SYSUTCDATETIME() WHERE Token = @p0 AND RevokedAtUtc IS NULL", token) > 0;

    /// <summary>
    /// Also used by authenticate after a correct password.
    /// </summary>
    public async Task<bool> ResetUserLockout(int userId)
        => await ExecuteAsync("UPDATE Users SET FailedLoginCount = 0, LockoutEndUtc = NULL WHERE UserId = @p0", userId) > 0;

    /// <summary>
    /// Stores a new hash; the lockout counters and refresh tokens are left as they are.
    /// </summary>
    public async Task<bool> SetUserPassword(int userId, string newPassword)
        => await ExecuteAsync("UPDATE Users SET PasswordHash = @p1, UpdatedAtUtc = SYSUTCDATETIME() WHERE UserId = @p0",
            userId, SimpleHashExtensions.ComputeHash(newPassword, HashAlgorithm, null!)) > 0;

    /// <summary>
    /// Passes no request data, so AuditLogWithPayload writes no payload row.
    /// </summary>
    public async Task AuditLog(int? userId, string action, string endpoint, string ip, bool success = true, string? userAgent = null, int? statusCode = null, string? endpointPath = null, string? attemptedUsername = null)
        => await AuditLogWithPayload(userId, action, endpoint, ip, success, userAgent, statusCode, endpointPath, attemptedUsername: attemptedUsername);

    /// <summary>
    /// The payload row is written only when the request left something to keep; the body is stored
    /// gzip-compressed.
    /// </summary>
    public async Task<long?> AuditLogWithPayload(int? userId, string action, string endpoint, string ip, bool success = true, string? userAgent = null,
        int? statusCode = null, string? endpointPath = null, string? requestBody = null, bool requestBodyTruncated = false, string? contentType = null,
        string? requestQuery = null, string? requestHeaders = null, string? routeValues = null, string? attemptedUsername = null)
    {
        await using var connection = await OpenAsync();
        await using var command = Command(connection,
            "INSERT INTO AuditLog (UserId, [Action], Endpoint, EndpointPath, Ip, Success, UserAgent, StatusCode, AttemptedUsername) OUTPUT INSERTED.LogId " +
            "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
            userId, action, endpoint, endpointPath, ip, success, userAgent, statusCode, attemptedUsername);
        // OUTPUT INSERTED.LogId makes ExecuteScalarAsync return the new row's id, which links the
        // payload row.
        var logId = Convert.ToInt64(await command.ExecuteScalarAsync());

        if (requestBody != null || requestQuery != null || requestHeaders != null || routeValues != null)
        {
            byte[]? body = null;
            if (requestBody != null)
            {
                using var buffer = new MemoryStream();
                // The inner using closes the GZipStream before ToArray so the gzip trailer is in
                // the buffer; MemoryStream.ToArray still works after the stream is closed.
                using (var gzip = new GZipStream(buffer, CompressionLevel.Fastest)) gzip.Write(Encoding.UTF8.GetBytes(requestBody));
                body = buffer.ToArray();
            }

            // A typed SqlBinary.Null is sent for a missing body instead of the untyped DBNull that
            // Command would use. IsCompressed is true exactly when a body was written.
            await using var payload = Command(connection,
                "INSERT INTO AuditLogPayload (LogId, ContentType, IsCompressed, RequestBody, RequestBodyTruncated, RequestQuery, RequestHeaders, RouteValues) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                logId, contentType, body != null, (object?)body ?? SqlBinary.Null, requestBodyTruncated, requestQuery, requestHeaders, routeValues);
            await payload.ExecuteNonQueryAsync();
        }

        // The id is returned whether or not a payload row was written.
        return logId;
    }

    public string? ReadAuditPayload(bool isCompressed, byte[]? body, string? legacyBodyText)
    {
        // Reverses AuditLogWithPayload: no bytes means the older text column is used.
        if (body == null) return legacyBodyText;
        // Bytes stored without compression are plain UTF-8.
        if (!isCompressed) return Encoding.UTF8.GetString(body);
        using var gzip = new GZipStream(new MemoryStream(body), CompressionMode.Decompress);
        using var reader = new StreamReader(gzip, Encoding.UTF8);
        return reader.ReadToEnd();
    }

    /// <summary>
    /// Returns how many tokens were revoked; tokens already revoked keep their time and reason.
    /// </summary>
    public Task<int> RevokeAllRefreshTokens(int userId, string? reason = null)
        => ExecuteAsync("UPDATE RefreshTokens SET RevokedAtUtc = SYSUTCDATETIME(), RevokedReason = @p1 WHERE UserId = @p0 AND RevokedAtUtc IS NULL", userId, reason);

    /// <summary>
    /// Null when the row could not be written (the startup seed stops on it).
    /// </summary>
    public async Task<User> CreateUser(string username, string password, string role, string firstName, string lastName, string email, string phoneNumber, string? notes, string? observations = null)
    {
        try
        {
            await using var connection = await OpenAsync();
            await using var command = Command(connection,
                "INSERT INTO Users (Username, PasswordHash, Role, FirstName, LastName, Email, PhoneNumber, Notes, Observations) OUTPUT INSERTED.UserId " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                username, SimpleHashExtensions.ComputeHash(password, HashAlgorithm, null!), role, firstName, lastName, email, phoneNumber, notes, observations);
            // Built from the arguments, not read back, so IsActive, FailedLoginCount and
            // LockoutEndUtc hold the class defaults.
            return new User
            {
                UserId = Convert.ToInt32(await command.ExecuteScalarAsync()),
                Username = username,
                Role = role,
                FirstName = firstName,
                LastName = lastName,
                Email = email,
                PhoneNumber = phoneNumber,
                Notes = notes,
                Observations = observations
            };
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "CreateUser - {Username} {ex}", username, ex.Message);
            return null!;
        }
    }

    /// <summary>
    /// True once any user row exists, active or not.
    /// </summary>
    public async Task<bool> AnyUserExistsAsync() => Convert.ToInt32(await ScalarAsync("SELECT COUNT(*) FROM Users")) > 0;

    /// <summary>
    /// Counts users with exactly this username.
    /// </summary>
    public async Task<bool> UserExists(string username) => Convert.ToInt32(await ScalarAsync("SELECT COUNT(*) FROM Users WHERE Username = @p0", username)) > 0;

    /// <summary>
    /// Null fields of the request leave the stored value as it is.
    /// </summary>
    public async Task<bool> UpdateUserProfile(int userId, UpdateUserProfileRequest request)
        => await ExecuteAsync("UPDATE Users SET FirstName = COALESCE(@p1, FirstName), LastName = COALESCE(@p2, LastName), Email = COALESCE(@p3, Email), " +
            "PhoneNumber = COALESCE(@p4, PhoneNumber), Notes = COALESCE(@p5, Notes), Observations = COALESCE(@p6, Observations), UpdatedAtUtc = SYSUTCDATETIME() WHERE UserId = @p0",
            userId, request.FirstName, request.LastName, request.Email, request.PhoneNumber, request.Notes, request.Observations) > 0;

    /// <summary>
    /// False for an unknown user or a NULL hash, since the scalar is then not a string.
    /// </summary>
    public async Task<bool> VerifyPassword(int userId, string password)
        => await ScalarAsync("SELECT PasswordHash FROM Users WHERE UserId = @p0", userId) is string hash
           && SimpleHashExtensions.VerifyHash(password, HashAlgorithm, hash);

    /// <summary>
    /// The key of table sci (CODIGO 1042, column VALOR) in the PDV database; when it has none or
    /// cannot be read, the configured Authentication:ApiKey.
    /// </summary>
    public async Task<ServiceResponse> GetApiKeyAsync()
    {
        string? key = null;
        try
        {
            // Any trailing ';' is trimmed before Database= is added; "Server=x;" becomes
            // "Server=x;Database=BDPdv" when PdvDbName is not set.
            var connectionString = _configuration["ConnectionStrings:MSSqlConnection"]?.TrimEnd(';') + ";" + $"Database={_configuration["PdvDbName"] ?? "BDPdv"}";
            await using var connection = new SqlConnection(connectionString);
            await connection.OpenAsync();
            await using var command = Command(connection, "SELECT TOP (1) VALOR FROM sci WHERE CODIGO = @p0", "1042");
            // Trimmed, so a blank value counts as missing.
            key = (await command.ExecuteScalarAsync() as string)?.Trim();
        }
        catch (Exception ex)
        {
            // A read failure is only logged as a warning; the configured key is used instead.
            _logger.LogWarning(ex, "GetApiKeyAsync - {ex}", ex.Message);
        }

        // A null or empty key from the database falls back to configuration, which may also be
        // null.
        return new ServiceResponse { Message = string.IsNullOrEmpty(key) ? _configuration[AuthConstants.ApiKeySectionName] : key };
    }

    /// <summary>
    /// The key callers authenticate with is the key read by GetApiKeyAsync, as it is stored.
    /// </summary>
    public Task<ServiceResponse> ChaveparaAutenticarAsync(string apiKey)
        => Task.FromResult(new ServiceResponse { Message = string.IsNullOrWhiteSpace(apiKey) ? null : apiKey });

    private async Task<(User User, string Hash)?> ReadUserAsync(string where, object key)
    {
        await using var connection = await OpenAsync();
        await using var command = Command(connection, $"SELECT {UserColumns}, PasswordHash FROM Users WHERE {where}", key);
        await using var reader = await command.ExecuteReaderAsync();
        if (!await reader.ReadAsync()) return null;
        // PasswordHash follows the twelve UserColumns, hence ordinal 12.
        return (MapUser(reader), reader.GetString(12));
    }

    /// <summary>
    /// Nullable text columns are checked with IsDBNull because GetString throws on NULL.
    /// </summary>
    private static User MapUser(SqlDataReader reader) => new()
    {
        UserId = Convert.ToInt32(reader.GetValue(0)),
        Username = reader.GetString(1),
        Role = reader.GetString(2),
        FirstName = reader.IsDBNull(3) ? null : reader.GetString(3),
        LastName = reader.IsDBNull(4) ? null : reader.GetString(4),
        Email = reader.IsDBNull(5) ? null : reader.GetString(5),
        PhoneNumber = reader.IsDBNull(6) ? null : reader.GetString(6),
        Notes = reader.IsDBNull(7) ? null : reader.GetString(7),
        Observations = reader.IsDBNull(8) ? null : reader.GetString(8),
        IsActive = reader.GetBoolean(9),
        FailedLoginCount = Convert.ToInt32(reader.GetValue(10)),
        LockoutEndUtc = reader.IsDBNull(11) ? null : reader.GetDateTime(11)
    };

    private async Task<SqlConnection> OpenAsync()
    {
        // Same connection-string construction as GetApiKeyAsync, defaulting the database to
        // BDAuth_Pdv. The caller owns and disposes the returned open connection.
        var connection = new SqlConnection(_configuration["ConnectionStrings:MSSqlConnection"]?.TrimEnd(';') + ";" + $"Database={_configuration["AuthDbName"] ?? "BDAuth_Pdv"}");
        await connection.OpenAsync();
        return connection;
    }

    /// <summary>
    /// A command whose values are the parameters @p0, @p1, … in order (null as DBNull).
    /// </summary>
    private static SqlCommand Command(SqlConnection connection, string sql, params object?[] values)
    {
        var command = new SqlCommand(sql, connection);
        // Example: Command(c, sql, 7, null) binds @p0 = 7 and @p1 = DBNull.Value.
        for (var i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
        return command;
    }

    /// <summary>
    /// Opens and closes its own connection per call and returns the rows affected, which the bool
    /// members compare with zero.
    /// </summary>
    private async Task<int> ExecuteAsync(string sql, params object?[] values)
    {
        await using var connection = await OpenAsync();
        await using var command = Command(connection, sql, values);
        return await command.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Null when the query returns no row.
    /// </summary>
    private async Task<object?> ScalarAsync(string sql, params object?[] values)
    {
        await using var connection = await OpenAsync();
        await using var command = Command(connection, sql, values);
        return await command.ExecuteScalarAsync();
    }
}
