using Microsoft.Data.SqlClient;
using SolviRo.Interfaces;

namespace SolviRo.DBContext;

/// <summary>
/// Queries over the request audit trail; payloads are read back through IAuthService.ReadAuditPayload.
/// </summary>
public class AuditLogService(IConfiguration configuration, IAuthService authService) : IAuditLogService
{
    public async Task<string?> ReadRequestBodyAsync(long logId)
    {
        await using var connection = new SqlConnection(configuration["ConnectionStrings:MSSqlConnection"]?.TrimEnd(';') + ";" + $"Database={configuration["AuthDbName"] ?? "BDAuth_Pdv"}");
        await connection.OpenAsync();
        await using var command = new SqlCommand("SELECT IsCompressed, RequestBody, RequestBodyText FROM AuditLogPayload WHERE LogId = @logId", connection);
        command.Parameters.AddWithValue("@logId", logId);
        await using var reader = await command.ExecuteReaderAsync();
        if (!await reader.ReadAsync()) return null;
        return authService.ReadAuditPayload(reader.GetBoolean(0), reader.IsDBNull(1) ? null : (byte[])reader[1], reader.IsDBNull(2) ? null : reader.GetString(2));
    }
}
