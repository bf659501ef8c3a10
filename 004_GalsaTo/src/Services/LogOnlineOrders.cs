/*
 * Records each online-order request and its response in the orderlog table, one row per request
 * id. LogPostOrderAsync turns the ticket and response it is given into SQL parameters, using
 * DBNull for any part that is missing. It then runs an upsert keyed on the request id. A call with
 * only the ticket inserts the row, and a later call with the response for the same id fills in its
 * result columns. The request id, endpoint path and client IP come from the shared context
 * service, and failures are logged and returned as false instead of thrown.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using GalsaTo.Interfaces;
using GalsaTo.Models;
using ElraTo;
using ElraTo.Interfaces;

namespace GalsaTo.Services
{
    /// <summary>
    /// Serves both ILogOnlineOrders and the OnlineOrders ILog interface. Calls through
    /// ILogOnlineOrders reach the public method via the explicit forwarder at the end, which passes
    /// no guid.
    /// </summary>
    public class LogOnlineOrders(ILogger<LogOnlineOrders> logger, IConfiguration configuration, PublicVariables publicVariables, IContextService contextService) : ILogOnlineOrders, Interfaces.OnlineOrders.ILog
    {
        private readonly ILogger<LogOnlineOrders> _logger = logger;
        private readonly IConfiguration _configuration = configuration;
        private readonly PublicVariables _publicVariables = publicVariables;
        private readonly IContextService _contextService = contextService;

        /// <summary>
        /// Registra en la base de datos el proceso de creación del ticket
        /// </summary>
        /// <param name="orderTicket"> Datos de la orden </param>
        /// <param name="orderResponse"> Datos de respuesta: código de http status, folio, fecha </param>
        /// <param name="guid"> Id de la petición; sin él se usa el del contexto </param>
        /// <returns> true si el registro se guardó, false si ocurrió un error </returns>
        public async Task<bool> LogPostOrderAsync(OrderTicket? orderTicket = null, OrderResponse? orderResponse = null, string? guid = null)
        {
            var bolR = false;
            var path = _contextService.Path;
            // An explicit guid lets a caller write under a given request id. Otherwise the context
            // id ties the ticket call and the response call of the same request to one row.
            guid ??= _contextService.Guid;
            var ip = _contextService.Ip;
            try
            {
                // Every column starts as DBNull so that an absent ticket or response stores NULL.
                // Production defaults to 0 and becomes 1 only for a production ticket.
                object _production = 0,
                    _requestbody = DBNull.Value,
                    _responsebody = DBNull.Value,
                    _order = DBNull.Value,
                    _ordertype = DBNull.Value,
                    _folio = DBNull.Value,
                    _statuscode = DBNull.Value,
                    _responsetimestamp = DBNull.Value;

                if (orderTicket is not null)
                {
                    // The whole ticket is stored as compact JSON with no indentation.
                    _requestbody = JsonConvert.SerializeObject(orderTicket, Formatting.None);
                    _order = orderTicket.Order;
                    _ordertype = orderTicket.OrderType;

                    if (orderTicket.Production) { _production = 1; }
                }

                if (orderResponse is not null)
                {
                    _responsebody = JsonConvert.SerializeObject(orderResponse, Formatting.None);
                    _statuscode = orderResponse.Status;
                    _folio = orderResponse.Folio;
                    // ToUniversalTime treats a Local or Unspecified time as local time before
                    // converting, so the stored timestamp is UTC.
                    _responsetimestamp = orderResponse.Time.ToUniversalTime();
                }

                // The null-forgiving operator means a missing setting throws here, and the catch
                // block turns that into a false result. Trimming the trailing semicolon and adding
                // one keeps the appended key separate, so "Server=x;" and "Server=x" both become
                // "Server=x;Database=BDOrders_Pdv;".
                var connectionString = $"{_configuration["ConnectionStrings:MSSqlConnection"]!.TrimEnd(';')};";
                connectionString += $"Database={_configuration["OrdersDbName"] ?? "BDOrders_Pdv"};";

                await using (var connection = new SqlConnection(connectionString))
                {
                    await connection.OpenAsync();

                    // When the requestid already exists, only folio, statuscode, responsebody and
                    // responsetimestamp are overwritten. The production flag, order, type,
                    // endpoint, IP and request body keep their first-inserted values. If the
                    // response is logged before the ticket, the row is inserted with NULL request
                    // columns, and the later ticket call leaves them NULL.
                    var query = @"            MERGE INTO [dbo].[orderlog] AS target
            USING (SELECT
                       @production AS production,
                       @requestid AS requestid,
                       @order AS [order],
                       @ordertype AS [ordertype],
                       @folio AS [folio],
                       @endpoint AS [endpoint],
                       @clientip AS [clientip],
                       @requestbody AS [requestbody],
                       @statuscode AS [statuscode],
                       @responsebody AS [responsebody],
                       @responsetimestamp AS [responsetimestamp]) AS source
            ON target.requestid = source.requestid
            WHEN MATCHED THEN
                UPDATE SET
                    target.folio = source.folio,
                    target.statuscode = source.statuscode,
                    target.responsebody = source.responsebody,
                    target.responsetimestamp = source.responsetimestamp
            WHEN NOT MATCHED THEN
                INSERT ([production], [order], [ordertype], [folio], [endpoint], [requestid], [clientip], [requestbody], [statuscode], [responsebody], [responsetimestamp])
                VALUES (source.[production], source.[order], source.[ordertype], source.[folio], source.[endpoint], source.[requestid], source.[clientip], source.[requestbody], source.[statuscode], source.[responsebody], source.[responsetimestamp]);";

                    await using (var command = new SqlCommand(query, connection))
                    {
                        command.Parameters.AddWithValue("@production", _production);
                        command.Parameters.AddWithValue("@requestid", guid);
                        command.Parameters.AddWithValue("@order", _order);
                        command.Parameters.AddWithValue("@ordertype", _ordertype);
                        command.Parameters.AddWithValue("@folio", _folio);
                        command.Parameters.AddWithValue("@endpoint", path);
                        command.Parameters.AddWithValue("@clientip", ip);
                        command.Parameters.AddWithValue("@requestbody", _requestbody);
                        command.Parameters.AddWithValue("@statuscode", _statuscode);
                        command.Parameters.AddWithValue("@responsebody", _responsebody);
                        command.Parameters.AddWithValue("@responsetimestamp", _responsetimestamp);

                        await command.ExecuteNonQueryAsync();
                    }
                }

                bolR = true;
            }
            catch (Exception ex)
            {
                // orderTicket?.Order lets the log line be written even when no ticket was passed.
                _logger.LogCritical(ex, "SaveOrderLogAsync - {order} {ex} -- SessionID: {guid} ip: {ip} path: {path}", orderTicket?.Order, ex.Message, guid, ip, path);
                return false;
            }

            return bolR;
        }

        /// <summary>
        /// Always uses the context's request id, because the guid argument is left null.
        /// </summary>
        Task<bool> ILogOnlineOrders.LogPostOrderAsync(OrderTicket orderTicket, OrderResponse orderResponse) => LogPostOrderAsync(orderTicket, orderResponse);
    }
}
