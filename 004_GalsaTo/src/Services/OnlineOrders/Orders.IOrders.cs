using System.Data;
using System.Text;
using System.Xml.Serialization;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using GalsaTo.Interfaces.OnlineOrders;
using GalsaTo.Models;

namespace GalsaTo.Services.OnlineOrders;

// The IOrders members that OrdersOnlineOrders does not have: the order log reads and exports, and
// the payment of a local order (through UpdatePagoEnPdvCta_v2Async).
public partial class Orders : IOrders
{
    /// <summary>
    /// A null parameter switches its condition off. From is inclusive and To is exclusive, so one
    /// day is read with From at its midnight and To at the next midnight.
    /// </summary>
    private const string OrderLogWhere = " WHERE (@from IS NULL OR [timestamp] >= @from) AND (@to IS NULL OR [timestamp] < @to) AND (@order IS NULL OR [order] = @order)";

    /// <summary>
    /// One page of orderlog, newest first; null on any error.
    /// </summary>
    public async Task<OrderLogPagedResult> ReadOrderLogsAsync(OrderLogFilter filter)
    {
        try
        {
            // A missing connection string throws on TrimEnd and ends in the catch, which returns
            // null.
            var connectionString = $"{_configuration["ConnectionStrings:MSSqlConnection"]!.TrimEnd(';')};";
            connectionString += $"Database={_configuration["OrdersDbName"] ?? "BDOrders_Pdv"};";
            await using var connection = new SqlConnection(connectionString);
            await connection.OpenAsync();

            void AddFilter(SqlCommand cmd)
            {
                cmd.Parameters.Add("@from", SqlDbType.DateTime2).Value = (object?)filter.From ?? DBNull.Value;
                cmd.Parameters.Add("@to", SqlDbType.DateTime2).Value = (object?)filter.To ?? DBNull.Value;
                cmd.Parameters.Add("@order", SqlDbType.NVarChar).Value = (object?)filter.Order ?? DBNull.Value;
            }

            // The count uses the same filter as the page query, so TotalCount matches what paging
            // can reach.
            await using var countCmd = new SqlCommand("SELECT COUNT(*) FROM orderlog" + OrderLogWhere, connection);
            AddFilter(countCmd);
            var totalCount = Convert.ToInt32(await countCmd.ExecuteScalarAsync() ?? 0);

            var dt = new DataTable();
            await using var cmd = new SqlCommand("SELECT id, [timestamp], production, [order], ordertype, folio, endpoint, requestid, clientip, statuscode, responsetimestamp, requestbody AS rawrequestjson, responsebody AS rawresponsejson FROM orderlog"
                + OrderLogWhere + " ORDER BY id DESC OFFSET @offset ROWS FETCH NEXT @pageSize ROWS ONLY;", connection);
            AddFilter(cmd);
            // Page 3 with a size of 100 skips 200 rows, and page 0 or below clamps to 0. A
            // PageSize of 0 makes FETCH fail, and the method then returns null.
            cmd.Parameters.AddWithValue("@offset", Math.Max(0, (filter.PageNumber - 1) * filter.PageSize));
            cmd.Parameters.AddWithValue("@pageSize", filter.PageSize);
            using (var sda = new SqlDataAdapter(cmd))
            {
                sda.Fill(dt);
            }

            return new OrderLogPagedResult
            {
                Data = JsonConvert.DeserializeObject<List<OrderLog>>(JsonConvert.SerializeObject(dt)) ?? [],
                PageNumber = filter.PageNumber,
                PageSize = filter.PageSize,
                TotalCount = totalCount
            };
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "ReadOrderLogsAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, _contextService.Guid, _contextService.Ip, _contextService.Path);
            // On failure, callers get null rather than an empty page.
            return null!;
        }
    }

    /// <summary>
    /// The log rows as CSV (header first, without the raw JSON bodies).
    /// </summary>
    public string GenerateOrdersLogCsv(List<OrderLog> logs)
    {
        static string Field(object? value)
        {
            // Invariant culture keeps the decimal separator a dot whatever the server culture.
            var text = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) ?? "";
            // Only fields containing a comma, a quote or a line break are quoted, with inner
            // quotes doubled. For example, a"b becomes "a""b".
            return text.IndexOfAny([',', '"', '\r', '\n']) >= 0 ? "\"" + text.Replace("\"", "\"\"") + "\"" : text;
        }

        var csv = new StringBuilder("Id,Timestamp,Production,Order,OrderType,Folio,Endpoint,RequestId,ClientIp,StatusCode,ResponseTimestamp\r\n");
        foreach (var log in logs)
        {
            // The "o" format writes dates in round-trip ISO 8601 form, and a null
            // ResponseTimestamp gives an empty field.
            csv.AppendJoin(',', new object?[] { log.Id, log.Timestamp.ToString("o"), log.Production, log.Order, log.OrderType, log.Folio, log.Endpoint, log.RequestId, log.ClientIp, log.StatusCode, log.ResponseTimestamp?.ToString("o") }.Select(Field));
            csv.Append("\r\n");
        }
        return csv.ToString();
    }

    /// <summary>
    /// The log rows as XML (ArrayOfOrderLog).
    /// </summary>
    public string GenerateXml(List<OrderLog> logs)
    {
        using var writer = new StringWriter();
        new XmlSerializer(typeof(List<OrderLog>)).Serialize(writer, logs);
        return writer.ToString();
    }

    /// <summary>
    /// Pays the open PDV account of a local order with the given payment PLU and closes it.
    /// </summary>
    public async Task<OrderResponse> SavePaymentOrderOnlineAsync(string uniqueid, string serverStr, string paymentPlu)
    {
        try
        {
            var orderTicket = await ReadLocalOrderTicketAsync(uniqueid);
            if (orderTicket == null)
            {
                return new OrderResponse { Status = 404, Msg = "Orden con folio " + uniqueid + " no se encuentra", Order = "", Folio = uniqueid, Time = DateTime.Now };
            }

            // The charge passed is the ticket SubTotal plus Tax.
            var result = await UpdatePagoEnPdvCta_v2Async(orderTicket, serverStr, orderTicket.SubTotal + orderTicket.Tax, paymentPlu, uniqueid);
            return new OrderResponse { Status = result.status, Msg = result.msg, Order = orderTicket.Order, Folio = result.PdvFolioProcedure, Con = result.PdvCtaCon ?? 0, Time = DateTime.Now };
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "SavePaymentOrderOnlineAsync - {uniqueId} {ex} -- SessionID: {guid} ip: {ip} path: {path}", uniqueid, ex.Message, _contextService.Guid, _contextService.Ip, _contextService.Path);
            return new OrderResponse { Status = 500, Msg = "Error al registrar el pago.", Order = "", Folio = uniqueid, Time = DateTime.Now };
        }
    }
}
