namespace SolviRo.Interfaces;

/// <summary>
/// Queries over the request audit trail (AuthDbName AuditLog / AuditLogPayload).
/// </summary>
public interface IAuditLogService
{
}
