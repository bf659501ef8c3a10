using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using GalsaTo.Interfaces;
using ElraTo;
using ElraTo.Interfaces;

namespace GalsaTo.Services;

/// <summary>
/// Database setup used before KDS reads and writes: the PdvCmxX item-status table in PdvDbName.
/// </summary>
public class DbOrdersOperations(ILogger<DbOrdersOperations> logger, PublicVariables publicVariables, IContextService contextService) : IDbOrdersOperations
{
    private readonly ILogger<DbOrdersOperations> _logger = logger;
    private readonly PublicVariables _publicVariables = publicVariables;
    private readonly IContextService _contextService = contextService;

    /// <summary>
    /// The orders database is created and checked by the startup initialization, not written yet.
    /// </summary>
    public Task<bool> CheckCreateBdOrdersAsync() => throw new NotImplementedException();

    /// <summary>
    /// Creates PdvCmxX when it is missing; true once the table answers a count.
    /// </summary>
    public async Task<bool> CheckCreateBdPdvAsync()
    {
        if (_publicVariables.PdvCmxXTableExists)
        {
            return true;
        }

        try
        {
            await using var connection = new SqlConnection(PdvConnectionString());
            await connection.OpenAsync();
            if (await CountPdvCmxXAsync(connection) == null)
            {
                await using var create = new SqlCommand(
                    "CREATE TABLE dbo.PdvCmxX (PdvCmxX_Con INT NOT NULL, PdvCmxX_Sta INT NULL, PdvCmxX_NumKds VARCHAR(10) NULL, " +
                    "PdvCmxX_BumpCreatedOn DATETIME NULL, PdvCmxX_BumpLastUpdateOn DATETIME NULL, PdvCmxX_PluSalesDate DATETIME NULL);",
                    connection);
                await create.ExecuteNonQueryAsync();
            }

            _publicVariables.PdvCmxXTableExists = await CountPdvCmxXAsync(connection) != null;
            return _publicVariables.PdvCmxXTableExists;
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "CheckCreateBdPdvAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, _contextService.Guid, _contextService.Ip, _contextService.Path);
            return false;
        }
    }

    /// <summary>
    /// Empties PdvCmxX at the start of a new sales day.
    /// </summary>
    public async Task<bool> TruncatePdvCmxXAsync()
    {
        try
        {
            await using var connection = new SqlConnection(PdvConnectionString());
            await connection.OpenAsync();
            await using var command = new SqlCommand("TRUNCATE TABLE dbo.PdvCmxX;", connection);
            await command.ExecuteNonQueryAsync();
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "TruncatePdvCmxXAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, _contextService.Guid, _contextService.Ip, _contextService.Path);
            return false;
        }
    }

    /// <summary>
    /// Row count of PdvCmxX, or null when the table is missing.
    /// </summary>
    private static async Task<object?> CountPdvCmxXAsync(SqlConnection connection)
    {
        try
        {
            await using var count = new SqlCommand("SELECT COUNT(*) FROM dbo.PdvCmxX;", connection);
            var rows = await count.ExecuteScalarAsync();
            return rows == DBNull.Value ? null : rows;
        }
        catch (SqlException)
        {
            return null;
        }
    }

    private string PdvConnectionString() => _contextService.MsSqlConn.TrimEnd(';') + ";" + $"Database={_contextService.PdvDbName}";
}
