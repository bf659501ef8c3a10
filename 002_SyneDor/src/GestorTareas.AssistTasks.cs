/*
 * Turns scheduled-job and job-run response objects into display rows for grids, with timestamps
 * shown as local-time text and outcomes as short Spanish labels. A job row starts from a job
 * response with placeholder run texts, and ApplyLatestRun then overwrites them with one run's
 * data. A run-history row is built in one step from a single run. Both row types map a null
 * outcome to "En proceso" and a null exit code to "-".
 */
using Newtonsoft.Json;
using System.Net.Http.Json;

namespace SyneDor;

internal sealed class AssistTaskGridRow
{
    public int JobId { get; set; }
    public string JobKey { get; set; } = string.Empty;
    public string Argument { get; set; } = string.Empty;
    public string ExecutionTime { get; set; } = string.Empty;
    public bool Enabled { get; set; }

    public string LastRunText { get; set; } = "Sin ejecuciones";
    public string LastResultText { get; set; } = "-";
    public string ExitCodeText { get; set; } = "-";
    public string Message { get; set; } = string.Empty;

    /// <summary>
    /// Copies only the job's identity and schedule fields, so the four run texts keep their
    /// placeholders until ApplyLatestRun is called.
    /// </summary>
    public static AssistTaskGridRow FromDto(ScheduledExecutableJobResponse dto)
    {
        return new AssistTaskGridRow
        {
            JobId = dto.JobId,
            JobKey = dto.JobKey,
            Argument = dto.Argument,
            ExecutionTime = dto.ExecutionTime,
            Enabled = dto.Enabled,
        };
    }

    /// <summary>
    /// Overwrites all four run texts from the given run. For example, ExitCode 3 gives "3" and a
    /// null ExitCode gives "-", while a null Succeeded gives "En proceso".
    /// </summary>
    public void ApplyLatestRun(ScheduledExecutableJobRunResponse run)
    {
        LastRunText = ToLocalText(run.StartedAtUtc);
        LastResultText = run.Succeeded switch
        {
            true => "OK",
            false => "Error",
            null => "En proceso",
        };
        ExitCodeText = run.ExitCode?.ToString() ?? "-";
        Message = run.Message ?? string.Empty;
    }

    /// <summary>
    /// Any value whose Kind is not Utc, including Local, is relabelled as UTC without shifting its
    /// clock value. For example, an Unspecified 10:00 is read as 10:00 UTC and then converted to
    /// this machine's time zone before formatting.
    /// </summary>
    private static string ToLocalText(DateTime value)
    {
        var utc = value.Kind == DateTimeKind.Utc
            ? value
            : DateTime.SpecifyKind(value, DateTimeKind.Utc);
        return utc.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
    }
}

/// <summary>
/// One row per recorded run, using the same local-time formatting and result labels as the job row.
/// </summary>
internal sealed class AssistTaskRunGridRow
{
    public string StartedAtText { get; set; } = string.Empty;
    public string FinishedAtText { get; set; } = string.Empty;
    public string ResultText { get; set; } = string.Empty;
    public string ExitCodeText { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;

    public static AssistTaskRunGridRow FromDto(ScheduledExecutableJobRunResponse dto)
    {
        return new AssistTaskRunGridRow
        {
            StartedAtText = ToLocalText(dto.StartedAtUtc),
            FinishedAtText = dto.FinishedAtUtc.HasValue ? ToLocalText(dto.FinishedAtUtc.Value) : "-",
            ResultText = dto.Succeeded switch
            {
                true => "OK",
                false => "Error",
                null => "En proceso",
            },
            ExitCodeText = dto.ExitCode?.ToString() ?? "-",
            Message = dto.Message ?? string.Empty,
        };
    }

    private static string ToLocalText(DateTime value)
    {
        var utc = value.Kind == DateTimeKind.Utc
            ? value
            : DateTime.SpecifyKind(value, DateTimeKind.Utc);
        return utc.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
    }
}

/// <summary>
/// Carries only a job's editable fields; JobId and JobKey are not part of it.
/// </summary>
internal sealed class ScheduledExecutableJobRequest
{
    public string Argument { get; set; } = string.Empty;
    public string ExecutionTime { get; set; } = string.Empty;
    public bool Enabled { get; set; }
}

internal sealed class ScheduledExecutableJobResponse
{
    public int JobId { get; set; }
    public string JobKey { get; set; } = string.Empty;
    public string Argument { get; set; } = string.Empty;
    public string ExecutionTime { get; set; } = string.Empty;
    public bool Enabled { get; set; }
}

internal sealed class ScheduledExecutableJobRunResponse
{
    public long RunId { get; set; }
    public int? JobId { get; set; }
    public string JobKey { get; set; } = string.Empty;
    public string Argument { get; set; } = string.Empty;
    public DateTime StartedAtUtc { get; set; }
    public DateTime? FinishedAtUtc { get; set; }
    public int? ExitCode { get; set; }
    /// <summary>
    /// A null value here is shown as "En proceso" by both row types.
    /// </summary>
    public bool? Succeeded { get; set; }
    public string? Message { get; set; }
    public string? HangfireJobId { get; set; }
}

internal sealed class ScheduledExecutableRunNowResponse
{
    public string HangfireJobId { get; set; } = string.Empty;
}
