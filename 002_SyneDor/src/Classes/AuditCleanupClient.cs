using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace SyneDor.Classes;

/// <summary>
/// Asks the WebApi to delete old AuditLogs ("Limpiar AuditLogs" in FrmAuditConfig): POST
/// api/v1/maintenance/audit/cleanup?daysToKeep=N, waiting up to timeoutMinutes for its answer.
/// </summary>
public static class AuditCleanupClient
{
    public static async Task<string> RunCleanupAsync(int daysToKeep, int timeoutMinutes)
    {
        using var client = new HttpClient { Timeout = TimeSpan.FromMinutes(timeoutMinutes) };
        using var response = await client.SendAsync(Program.WebApiRequest(HttpMethod.Post, "api/v1/maintenance/audit/cleanup?daysToKeep=" + daysToKeep));
        var body = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException($"La WebApi respondió {(int)response.StatusCode}: {body}");
        var result = JObject.Parse(body);
        string? Count(string name) => result.GetValue(name, StringComparison.OrdinalIgnoreCase)?.ToString();
        return $"AuditLogs eliminados: {Count("AuditLogDeleted")}, payloads eliminados: {Count("PayloadDeleted")}, total de registros: {Count("TotalRowsDeleted")}.";
    }
}
