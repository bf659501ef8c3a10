namespace SolviRo.Interfaces;

/// <summary>
/// Queries over the request audit trail (AuthDbName AuditLog / AuditLogPayload).
/// </summary>
public interface IAuditLogService
{
    /// <summary>
    /// The request body kept for one audit row, or null when it has none.
    /// </summary>
    Task<string?> ReadRequestBodyAsync(long logId);
}
