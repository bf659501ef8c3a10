namespace SolviRo.Interfaces;

/// <summary>
/// The audit log service that Program registers; no caller uses a member.
/// </summary>
public interface IAuditLogService
{
}
