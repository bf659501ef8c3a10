using SolviRo.Interfaces;

namespace SolviRo.DBContext;

/// <summary>
/// The audit log service that Program registers; no caller uses a member.
/// </summary>
public class AuditLogService : IAuditLogService
{
}
