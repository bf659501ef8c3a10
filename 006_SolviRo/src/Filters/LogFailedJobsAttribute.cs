/*
 * Logs each Hangfire job that moves into the failed state, with its exception, job id, method name
 * and failure reason.
 */
using Hangfire.Common;
using Hangfire.States;
using Hangfire.Storage;
using Microsoft.Extensions.Logging;

namespace SolviRo.Filters
{
    /// <summary>
    /// Its constructor needs a logger, which attribute syntax cannot supply, so it must be created
    /// in code.
    /// </summary>
    public class LogFailedJobsAttribute : JobFilterAttribute, IApplyStateFilter
    {
        private readonly ILogger<LogFailedJobsAttribute> _logger;

        public LogFailedJobsAttribute(ILogger<LogFailedJobsAttribute> logger)
        {
            _logger = logger;
        }
        public void OnStateApplied(ApplyStateContext context, IWriteOnlyTransaction transaction)
        {
            // Only transitions into FailedState are logged; every other state change passes
            // silently, and a missing job method logs as null.
            if (context.NewState is FailedState failedState)
            {
                _logger.LogError(failedState.Exception,
                    "Hangfire job FAILED. JobId: {JobId}, Method: {Method}, Reason: {Reason}",
                    context.BackgroundJob.Id,
                    context.BackgroundJob.Job?.Method?.Name,
                    failedState.Reason);
            }
        }
        public void OnStateUnapplied(ApplyStateContext context, IWriteOnlyTransaction transaction)
        {
            // No action needed
        }
    }
}
