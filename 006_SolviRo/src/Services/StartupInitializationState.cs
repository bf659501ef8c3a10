/*
 * Shared, lock-guarded record of startup progress. The initialization service marks it started,
 * ready or failed, and MarkSqlDependencyReady flags the SQL dependency separately. Waiters poll
 * the flags once per second until a terminal state is reached.
 */
namespace SolviRo.Services;

public sealed class StartupInitializationState
{
    private readonly object _sync = new();

    public DateTimeOffset StartedAt { get; private set; } = DateTimeOffset.UtcNow;

    public DateTimeOffset? CompletedAt { get; private set; }

    public bool IsReady { get; private set; }

    public bool HasFailed { get; private set; }

    public bool IsSqlDependencyReady { get; private set; }

    public string? LastError { get; private set; }

    public void MarkStarted()
    {
        lock (_sync)
        {
            if (StartedAt == default)
            {
                StartedAt = DateTimeOffset.UtcNow;
            }
        }
    }

    /// <summary>
    /// Clears any earlier failure and error, and MarkFailed clears readiness, so whichever of the
    /// two is called last decides the state.
    /// </summary>
    public void MarkReady()
    {
        lock (_sync)
        {
            IsReady = true;
            HasFailed = false;
            CompletedAt = DateTimeOffset.UtcNow;
            LastError = null;
        }
    }

    public void MarkFailed(Exception ex)
    {
        lock (_sync)
        {
            IsReady = false;
            HasFailed = true;
            CompletedAt = DateTimeOffset.UtcNow;
            LastError = ex.ToString();
        }
    }

    public void MarkSqlDependencyReady()
    {
        lock (_sync)
        {
            IsSqlDependencyReady = true;
        }
    }

    /// <summary>
    /// Returns once the state is ready or failed. If the token is cancelled during a delay,
    /// Task.Delay throws OperationCanceledException; if it was cancelled before the check, the
    /// method returns normally.
    /// </summary>
    public async Task WaitForInitializationCompletionAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            if (IsReady || HasFailed)
            {
                return;
            }

            await Task.Delay(TimeSpan.FromSeconds(1), cancellationToken);
        }
    }

    /// <summary>
    /// Also returns on failure, so waiters are released when startup failed before the SQL
    /// dependency was marked.
    /// </summary>
    public async Task WaitForSqlDependencyReadyAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            if (IsSqlDependencyReady || HasFailed)
            {
                return;
            }

            await Task.Delay(TimeSpan.FromSeconds(1), cancellationToken);
        }
    }
}
