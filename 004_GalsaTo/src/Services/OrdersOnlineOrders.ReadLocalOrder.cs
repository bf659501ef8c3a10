/*
 * Builds and runs a filtered query over the localorders table and returns the rows as LocalOrder
 * models. The query can be narrowed to one order status, one server and one order id. Each row
 * gets a Spanish status description, and its two dates are converted to local time. When a single
 * id is requested, the stored request body JSON is also parsed into an OrderTicket and attached to
 * the first result. Errors are logged with the session context and yield null, while a query with
 * no rows yields an empty list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace GalsaTo.Services;

/// <summary>
/// Service class for managing online orders.
/// </summary>
public partial class OrdersOnlineOrders : Interfaces.IOrdersOnlineOrders
{
    /// <summary>
    /// Reads the local order asynchronously based on the specified order status and server.
    /// </summary>
    /// <param name="orderStatus">The order status to filter the orders. Use "all" to retrieve all orders.</param>
    /// <param name="server">The server to filter the orders. Use "all" to retrieve orders from all servers.</param>
    /// <param name="uniqueid">A unique identifier of a single order.</param>
    /// <returns>A list of LocalOrder objects, or null on error.</returns>
    public async Task<List<Models.LocalOrder>?> ReadLocalOrderAsync(string uniqueid = "", string orderStatus = "all", string server = "all")
    {
        // Returned only when the query finds no rows; a non-empty result returns earlier from
        // inside the using blocks.
        List<Models.LocalOrder> records = [];

        try
        {
            // Lowercasing makes both filters case-insensitive, so "Queued" or "ALL" behave like
            // their lowercase forms.
            orderStatus = orderStatus.ToLower();
            server = server.ToLower();

            bool filterByServer = server != "all";

            // Status code 99 is treated as another way of asking for no status filter.
            if (orderStatus == "99")
            {
                orderStatus = "all";
            }

            // Word and digit forms map to the stored integer code, so "accepted" and "1" both
            // become 1. Any other text, including "all", becomes -1.
            int orderStatusValue = orderStatus switch
            {
                "queued" or "0" => 0,
                "accepted" or "1" => 1,
                "rejected" or "2" => 2,
                _ => -1
            };

            // The WHERE text is built step by step so the server condition starts with WHERE or
            // AND depending on whether a status condition came first.
            string whereClause = string.Empty;
            if (orderStatus != "all")
            {
                whereClause = " WHERE orderstatus = @orderstatus ";
            }

            if (filterByServer)
            {
                if (string.IsNullOrEmpty(whereClause))
                {
                    whereClause = " WHERE server = @server ";
                }
                else
                {
                    whereClause += " AND server = @server ";
                }
            }

            // The request body column is selected only for single-order reads, and the row
            // handling below reads it only under the same uniqueid test, so the two checks must
            // stay in step.
            string requestBody = "";
            if (uniqueid != "")
            {
                requestBody = ", COALESCE(requestbody, '') AS requestbody ";
            }

            // The empty orderstatusdescription column is a placeholder filled per row after the
            // fill; the aliases (folio, time, acceptedtime) are the names the JSON round trip maps
            // onto LocalOrder.
            string sqlCommand = $"SELECT id AS folio, production, [order], requestdate AS time, orderstatus, '' AS orderstatusdescription, total, [server], accepteddate AS acceptedtime {requestBody} FROM localorders ";
            sqlCommand += whereClause;

            string uniqueIdWhere = string.Empty;
            if (uniqueid != "")
            {
                // Example: status "all", server "all" and uniqueid "42" give WHERE id = @uniqueid;
                // when another filter is present the id test is appended with AND.
                uniqueIdWhere = string.IsNullOrEmpty(whereClause) ? " WHERE id = @uniqueid " : " AND id = @uniqueid ";
            }

            sqlCommand += uniqueIdWhere;

            sqlCommand += " ORDER BY requestdate ASC;";

            DataTable dt = new DataTable();
            // A uniqueid that is not a number leaves uniqueidLong at 0, and that is the value sent
            // for @uniqueid.
            long.TryParse(uniqueid, out long uniqueidLong);
            // The configured connection string is trimmed to exactly one trailing semicolon before
            // the database name is appended; the name defaults to BDOrders_Pdv when OrdersDbName
            // is not set.
            string connString = _configuration["ConnectionStrings:MSSqlConnection"].TrimEnd(';') + ";";
            connString += $"Database={_configuration["OrdersDbName"] ?? "BDOrders_Pdv"};";
            await using (var connection = new SqlConnection(connString))
            {
                await using (var command = new SqlCommand(sqlCommand, connection))
                {
                    command.CommandType = CommandType.Text;
                    // @orderstatus is added whenever any WHERE text exists, including the
                    // server-only case, so it can be supplied without appearing in the query.
                    if (!string.IsNullOrEmpty(whereClause))
                    {
                        command.Parameters.Add("@orderstatus", SqlDbType.Int);
                        command.Parameters["@orderstatus"].Value = orderStatusValue;
                    }
                    if (!string.IsNullOrEmpty(uniqueIdWhere))
                    {
                        command.Parameters.Add("@uniqueid", SqlDbType.BigInt);
                        command.Parameters["@uniqueid"].Value = uniqueidLong;
                    }
                    if (filterByServer)
                    {
                        command.Parameters.Add("@server", SqlDbType.VarChar);
                        command.Parameters["@server"].Value = server;
                    }
                    using (SqlDataAdapter sda = new SqlDataAdapter(command))
                    {
                        // SqlDataAdapter.Fill is synchronous and opens and closes the connection
                        // itself, so it runs on the thread pool.
                        await Task.Run(() => sda.Fill(dt));

                        if (dt.Rows.Count > 0)
                        {
                            foreach (DataRow dr in dt.Rows)
                            {
                                // The direct cast requires a non-null integer orderstatus; a NULL
                                // value throws and the read ends in the catch block.
                                int orderStatTmp = (int)dr["orderstatus"];
                                string orderStatusDescriptionRow = orderStatTmp switch
                                {
                                    0 => "Pendiente",
                                    1 => "Asignada",
                                    2 => "Rechazada",
                                    _ => "No Disponible"
                                };
                                dr["orderstatusdescription"] = orderStatusDescriptionRow;
                                //change all datetime fields to local time
                                if (dr["time"] != DBNull.Value)
                                {
                                    var controlTime = (DateTime)dr["time"];
                                    // SQL Server datetimes come back with Kind Unspecified, which
                                    // ToLocalTime treats as UTC, so stored times are taken to be
                                    // UTC.
                                    dr["time"] = controlTime.ToLocalTime();
                                }

                                if (dr["acceptedtime"] != DBNull.Value)
                                {
                                    var controlTime = (DateTime)dr["acceptedtime"];
                                    dr["acceptedtime"] = controlTime.ToLocalTime();
                                }
                            }

                            #pragma warning disable CRRSP02
                            Models.OrderTicket orderData = new Models.OrderTicket();
                            // The DataTable is serialised to a JSON array of row objects and read
                            // back as LocalOrder models, with properties matched by column name.
                            var itemRaw = JsonConvert.DeserializeObject<List<Models.LocalOrder>>(JsonConvert.SerializeObject(dt));
                            if (itemRaw != null && itemRaw.Count > 0 && uniqueid != "")
                            {
                                // Row 0 of the table and item 0 of the list are the same record,
                                // because the JSON round trip keeps row order.
                                var requestBodyString = dt.Rows[0]["requestbody"].ToString();
                                if (!string.IsNullOrEmpty(requestBodyString))
                                {
                                    // A non-empty body that is not valid JSON throws here, and the
                                    // whole read then returns null through the catch block.
                                    orderData = JsonConvert.DeserializeObject<Models.OrderTicket>(requestBodyString);
                                    itemRaw[0].OrderData = orderData;
                                }
                            }
                            return itemRaw;
                            #pragma warning restore CRRSP02
                        }


                    }
                }
            }
        }
        catch (Exception msgEx)
        {
            // Callers see null instead of an exception; the log entry carries the session id,
            // client IP and request path.
            _logger.LogCritical(msgEx, "ReadLocalOrderAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}", msgEx.Message, _contextService.Guid, _contextService.Ip, _contextService.Path);
            return null;
        }

        return records;
    }
}
