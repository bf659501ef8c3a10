/*
 * Contract for managing a scheduled executable: reading and updating its definition, creating,
 * reading, updating and deleting jobs, listing a job's runs, running a job now, registering active
 * jobs, and executing a job by id. Nullable results on job-level calls give implementations a way
 * to report a missing job. The actor argument is optional on write and trigger calls.
 */
using SolviRo.Models;

namespace SolviRo.Interfaces;

public interface IAssistScheduledExecutableService
{
    Task<ScheduledExecutableDefinitionResponse> GetDefinitionAsync(CancellationToken ct = default);
    Task<ScheduledExecutableDefinitionResponse> UpdateDefinitionAsync(
        ScheduledExecutableDefinitionRequest request,
        ScheduledExecutableActor? actor = null,
        CancellationToken ct = default);
    Task<IReadOnlyList<ScheduledExecutableJobResponse>> GetJobsAsync(CancellationToken ct = default);
    Task<ScheduledExecutableJobResponse?> GetJobAsync(int jobId, CancellationToken ct = default);
    Task<ScheduledExecutableJobResponse?> CreateJobAsync(
        ScheduledExecutableJobRequest request,
        ScheduledExecutableActor? actor = null,
        CancellationToken ct = default);
    Task<ScheduledExecutableJobResponse?> UpdateJobAsync(
        int jobId,
        ScheduledExecutableJobRequest request,
        ScheduledExecutableActor? actor = null,
        CancellationToken ct = default);
    Task<bool> DeleteJobAsync(int jobId, CancellationToken ct = default);
    Task<IReadOnlyList<ScheduledExecutableJobRunResponse>?> GetRunsAsync(int jobId, CancellationToken ct = default);
    Task<string?> RunNowAsync(int jobId, ScheduledExecutableActor? actor = null, CancellationToken ct = default);

    Task RegisterActiveJobsAsync(CancellationToken ct = default);

    Task EnsureDefinitionAsync(CancellationToken ct = default);
    Task UpdateDefinitionAsync(string executablePath, CancellationToken ct = default);

    /// <summary>
    /// Unlike the other members this takes no CancellationToken. The trigger type defaults to
    /// "Scheduled" and both user fields default to null.
    /// </summary>
    Task ExecuteJobAsync(int jobId, int? triggeredByUserId = null, string? triggeredByUserName = null, string triggerType = "Scheduled");
}
