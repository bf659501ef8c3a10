/*
 * Checks that the point-of-sale database named in the context can be read by loading every row of
 * its PdvPlu table into a DataTable. The server connection string and the database name both come
 * from the context service, and any failure is logged as critical and returned as false.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using GalsaTo.Interfaces;
using ElraTo;
using ElraTo.Interfaces;
using System.Data;

namespace GalsaTo.Services;

public class MaintenanceOnlineOrders(ILogger<MaintenanceOnlineOrders> logger, IConfiguration configuration, PublicVariables publicVariables, IContextService contextService) : IMaintenanceOnlineOrders, IMaintenance
{
    private readonly ILogger<MaintenanceOnlineOrders> _logger = logger;
    private readonly IConfiguration _configuration = configuration;
    private readonly PublicVariables _publicVariables = publicVariables;
    private readonly IContextService _contextService = contextService;

    public async Task<bool> ReadBDPdvAsync()
    {
        var bolR = false;
        var path = _contextService.Path;
        var guid = _contextService.Guid;
        var ip = _contextService.Ip;
        try
        {
            var dt = new DataTable();

            // Trimming the trailing semicolon and adding one lets the Database key be appended
            // cleanly whether or not the configured string already ends in a semicolon.
            var connectionString = $"{_contextService.MsSqlConn.TrimEnd(';')};";
            var pdvDb = _contextService.PdvDbName;
            if (connectionString is not null)
            {
                connectionString += $"Database={pdvDb}";

                await using (var connection = new SqlConnection(connectionString))
                {
                    await using (var command = new SqlCommand("SELECT * FROM PdvPlu;", connection))
                    {
                        command.CommandType = CommandType.Text;
                        using (SqlDataAdapter sda = new(command))
                        {
                            // SqlDataAdapter.Fill is synchronous and opens and closes the
                            // connection itself, so it runs on a thread-pool task. bolR becomes
                            // true only if Fill returns without throwing.
                            await Task.Run(() => sda.Fill(dt));
                            bolR = true;
                        }
                    }
                }
            }

        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "MaintenanceOnlineOrders - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, guid, ip, path);
            bolR = false;
        }

        return bolR;
    }
}
