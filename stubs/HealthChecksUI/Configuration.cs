// Stand-in for the configuration types of AspNetCore.HealthChecks.UI (package not served here).
namespace HealthChecks.UI.Configuration;

/// <summary>
/// What the poller watches: named health endpoints and the polling interval.
/// </summary>
public class Settings
{
    internal List<(string Name, string Uri)> Endpoints { get; } = new();
    internal int EvaluationTimeInSeconds { get; private set; } = 10;
    internal string? ConnectionString { get; set; }

    public Settings AddHealthCheckEndpoint(string name, string uri)
    {
        Endpoints.Add((name, uri));
        return this;
    }

    public Settings SetEvaluationTimeInSeconds(int seconds)
    {
        EvaluationTimeInSeconds = seconds;
        return this;
    }
}

/// <summary>
/// Where the status page is served.
/// </summary>
public class Options
{
    public string UIPath { get; set; } = "/healthchecks-ui";
    public bool UseRelativeApiPath { get; set; } = true;
}
