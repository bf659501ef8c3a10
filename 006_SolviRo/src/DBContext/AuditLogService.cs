using SolviRo.Interfaces;

namespace SolviRo.DBContext;

/// <summary>
/// Queries over the request audit trail; no caller uses a member yet.
/// </summary>
public class AuditLogService : IAuditLogService
{
}
