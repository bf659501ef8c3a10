namespace SolviRo.Application;

/// <summary>
/// Name, folders and start time of the running application, registered once at startup.
/// </summary>
public class ApplicationInfo
{
    public string ApplicationName { get; set; } = string.Empty;
    public string BaseDirectory { get; set; } = string.Empty;
    public string WebRootPath { get; set; } = string.Empty;
    public DateTime StartTime { get; set; }
}
