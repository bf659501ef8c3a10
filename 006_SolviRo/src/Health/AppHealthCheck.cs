/*
 * Reports application health from the shared startup initialization state. A failed startup gives
 * Unhealthy with its start and completion times and last error, and a startup still in progress
 * gives Degraded. Anything else gives Healthy. The failure check runs before the readiness check,
 * so a failed state is never reported as merely running.
 */
using Microsoft.Extensions.Diagnostics.HealthChecks;
using SolviRo.Services;

namespace SolviRo.Health;

public class AppHealthCheck : IHealthCheck
{
    private readonly StartupInitializationState _startupInitializationState;

    public AppHealthCheck(StartupInitializationState startupInitializationState)
    {
        _startupInitializationState = startupInitializationState;
    }

    public Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
    {
        if (_startupInitializationState.HasFailed)
        {
            return Task.FromResult(HealthCheckResult.Unhealthy(
                "Startup initialization failed.",
                data: new Dictionary<string, object>
                {
                    ["startedAt"] = _startupInitializationState.StartedAt,
                    ["completedAt"] = _startupInitializationState.CompletedAt,
                    ["lastError"] = _startupInitializationState.LastError
                }));
        }

        if (!_startupInitializationState.IsReady)
        {
            // The Degraded data carries only the two timestamps; no lastError entry is added while
            // startup is still running.
            return Task.FromResult(HealthCheckResult.Degraded(
                "Startup initialization is still running.",
                data: new Dictionary<string, object>
                {
                    ["startedAt"] = _startupInitializationState.StartedAt,
                    ["completedAt"] = _startupInitializationState.CompletedAt
                }));
        }

        return Task.FromResult(HealthCheckResult.Healthy());
    }
}
