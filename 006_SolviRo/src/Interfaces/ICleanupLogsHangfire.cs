/*
 * Contract for periodic cleanup: running the cleanup, deleting log files, pruning audit logs, and
 * a SQL notifier call. CleanAsync defaults to batches of 10,000, daysToKeep -1, and shrink targets
 * of 16 MB for data and 2 MB for the log.
 */
using SolviRo.Services;

namespace SolviRo.Interfaces;

public interface ICleanupLogsHangfire
{
    Task<string> RunCleanup(CancellationToken cancellation = default);
    string CleanupLogFiles(string guid);

    /// <summary>
    /// Remove logs antigos de auditoria.
    /// </summary>
    Task<CleanupLogsHangfire.CleanupAuditLogResult> CleanAsync(
        int batchSize = 10_000,
        string dataFileLogicalName = "BDAuth_Pdv_Data",
        string logFileLogicalName = "BDAuth_Pdv_Log",
        int shrinkTargetMb = 16,
        int shrinkLogTargetMb = 2,
        CancellationToken cancellationToken = default,
        int daysToKeep = -1);

    string RunSqlNotifier(string pdvCloseTime = "");
}
