/*
 * Contract for authentication and account administration: credential checks, user lookup and
 * paging, activation, roles, lockout reset, passwords, refresh-token storage and revocation, user
 * creation and profile updates, and authentication audit records. The payload variant of the audit
 * call accepts the request body, query, headers and route values. Those match what a request
 * capture step collects. ReadAuditPayload returns a stored payload as text, given a compression
 * flag, the stored bytes or a legacy text value.
 */
using SolviRo.Models;
using SolviRo.Responses;

namespace SolviRo.Interfaces;

public interface IAuthService
{
    /// <summary>
    /// Returns an AuthenticateResult rather than a bool, so a failure can carry more than success
    /// or not.
    /// </summary>
    Task<AuthenticateResult> authenticate(string username, string password);
    Task<User?> GetUserById(int userId);
    Task<User?> GetUserByUsername(string username);
    /// <summary>
    /// With the defaults, this pages the first 100 users.
    /// </summary>
    Task<List<User>> GetUsers(int skip = 0, int take = 100);
    Task<bool> SetUserActive(int userId, bool isActive);
    Task<bool> SetUserRole(int userId, string role);
    Task SaveRefreshToken(int userId, string token, DateTime expires, string? createdByIp = null, Guid? replacedById = null);
    Task<RefreshToken?> GetRefreshToken(string token);
    Task<bool> RevokeRefreshToken(string token);
    Task<bool> ResetUserLockout(int userId);
    Task<bool> SetUserPassword(int userId, string newPassword);
    /// <summary>
    /// Registra evento de auditoria de autenticacao (login, logout, etc)
    /// </summary>
    Task AuditLog(int? userId, string action, string endpoint, string ip, bool success = true, string? userAgent = null, int? statusCode = null, string? endpointPath = null, string? attemptedUsername = null);
    /// <summary>
    /// Unlike AuditLog, this returns a nullable long, so callers get a value back from the stored
    /// entry or null.
    /// </summary>
    Task<long?> AuditLogWithPayload(
        int? userId,
        string action,
        string endpoint,
        string ip,
        bool success = true,
        string? userAgent = null,
        int? statusCode = null,
        string? endpointPath = null,
        string? requestBody = null,
        bool requestBodyTruncated = false,
        string? contentType = null,
        string? requestQuery = null,
        string? requestHeaders = null,
        string? routeValues = null,
        string? attemptedUsername = null);

    /// <summary>
    /// Le payload de auditoria, decomprimindo se necessario.
    /// </summary>
    string? ReadAuditPayload(bool isCompressed, byte[]? body, string? legacyBodyText);
    /// <summary>
    /// Returns an int rather than the bool that RevokeRefreshToken gives, and accepts an optional
    /// reason.
    /// </summary>
    Task<int> RevokeAllRefreshTokens(int userId, string? reason = null);
    Task<User> CreateUser(string username, string password, string role, string firstName, string lastName, string email, string phoneNumber, string? notes, string? observations = null);
    Task<bool> AnyUserExistsAsync();
    Task<bool> UserExists(string username);
    Task<bool> UpdateUserProfile(int userId, UpdateUserProfileRequest request);
    Task<bool> VerifyPassword(int userId, string password);
    /// <summary>
    /// Lee la llave de la tabla sci (CODIGO 1042).
    /// </summary>
    Task<ServiceResponse> GetApiKeyAsync();
    /// <summary>
    /// Obtiene la chave para autenticar a partir de la llave leída por GetApiKeyAsync.
    /// </summary>
    Task<ServiceResponse> ChaveparaAutenticarAsync(string apiKey);
}
