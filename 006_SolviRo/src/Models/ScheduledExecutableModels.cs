/*
 * Data shapes for scheduled executable jobs: responses describing a job, a run, a definition and a
 * run-now result, a request to create or change a definition, and a record naming who acted. Times
 * carry a Utc suffix. The updated and finished values are nullable, so a record not yet updated or
 * finished holds null there. Non-nullable strings start as empty rather than null.
 */
using System.ComponentModel.DataAnnotations;

namespace SolviRo.Models;

public class ScheduledExecutableJobResponse
{
    public int JobId { get; set; }
    public string JobKey { get; set; } = string.Empty;
    public string Argument { get; set; } = string.Empty;
    public string ExecutionTime { get; set; } = string.Empty;
    public bool Enabled { get; set; }
    public DateTime CreatedAtUtc { get; set; }
    public DateTime? UpdatedAtUtc { get; set; }
    public int? CreatedByUserId { get; set; }
    public string? CreatedByUserName { get; set; }
    public int? UpdatedByUserId { get; set; }
    public string? UpdatedByUserName { get; set; }
}

public class ScheduledExecutableJobRunResponse
{
    public long RunId { get; set; }
    /// <summary>
    /// JobId is nullable, so a run can be recorded without a job id, while JobKey and Argument
    /// default to empty strings.
    /// </summary>
    public int? JobId { get; set; }
    public string JobKey { get; set; } = string.Empty;
    public string Argument { get; set; } = string.Empty;
    public string TriggerType { get; set; } = string.Empty;
    public DateTime StartedAtUtc { get; set; }
    public DateTime? FinishedAtUtc { get; set; }
    public int? ExitCode { get; set; }
    /// <summary>
    /// Succeeded is nullable here, unlike the job's plain Enabled flag, so a run can hold no
    /// outcome.
    /// </summary>
    public bool? Succeeded { get; set; }
    public string? Message { get; set; }
    public string? HangfireJobId { get; set; }
    public int? TriggeredByUserId { get; set; }
    public string? TriggeredByUserName { get; set; }
}

public class ScheduledExecutableRunNowResponse
{
    public string HangfireJobId { get; set; } = string.Empty;
}

public class ScheduledExecutableDefinitionResponse
{
    public int DefinitionId { get; set; }
    public string DefinitionKey { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string ExecutablePath { get; set; } = string.Empty;
    public int TimeoutSeconds { get; set; }
    public bool Enabled { get; set; }
    public DateTime CreatedAtUtc { get; set; }
    public DateTime? UpdatedAtUtc { get; set; }
    public int? UpdatedByUserId { get; set; }
    public string? UpdatedByUserName { get; set; }
}

/// <summary>
/// Only ExecutablePath is marked Required. TimeoutSeconds and Enabled are nullable, so a value left
/// out of the request arrives as null.
/// </summary>
public class ScheduledExecutableDefinitionRequest
{
    [Required]
    public string ExecutablePath { get; set; } = null!;

    public int? TimeoutSeconds { get; set; }
    public bool? Enabled { get; set; }
}

/// <summary>
/// Positional record in which UserId may be null while UserName is declared non-nullable.
/// </summary>
public sealed record ScheduledExecutableActor(int? UserId, string UserName);
