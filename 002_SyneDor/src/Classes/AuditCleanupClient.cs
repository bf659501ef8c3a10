namespace SyneDor.Classes;

/// <summary>
/// Asks the WebApi to delete old AuditLogs ("Limpiar AuditLogs" in FrmAuditConfig). The WebApi has no cleanup
/// route yet, so the call reports that instead of answering.
/// </summary>
public static class AuditCleanupClient
{
    public static Task<string> RunCleanupAsync(int daysToKeep, int timeoutMinutes) =>
        throw new NotImplementedException("La WebApi aún no ofrece la limpieza de AuditLogs.");
}
