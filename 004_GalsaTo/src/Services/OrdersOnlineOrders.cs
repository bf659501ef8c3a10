/*
 * Handles online orders against SQL Server. SaveOnlineOrderAsync upserts the buyer into PdvCli for
 * production web orders and then hands the ticket to InsertOrder. The two status updaters change a
 * localorders row's status, server and accepted date, and for status 1 they also send the stored
 * ticket through InsertOrder. Employee codes are checked against _idxEmp right after
 * CatDataTable("emp") runs, so that call must come before each lookup. Handled failures come back
 * as OrderResponse objects with 400, 404 or 500 statuses, except that SaveOnlineOrderAsync returns
 * null after a caught exception and V2 passes a failed InsertOrder response through unchanged.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using GalsaTo.Interfaces;
using GalsaTo.Models;
using ElraTo;
using ElraTo.Interfaces;

namespace GalsaTo.Services;
public partial class OrdersOnlineOrders : IOrdersOnlineOrders
{
    private protected readonly ILogger<OrdersOnlineOrders> _logger;
    private protected readonly IConfiguration _configuration;
    private readonly PublicVariables _publicVariables;
    private protected readonly IContextService _contextService;
    private readonly IDbOrdersOperations _dbOrdersOperations;
    /// <summary>
    /// The three indexes map string keys to DataRow and are nullable; the constructor does not fill
    /// them, so each stays null until something assigns it.
    /// </summary>
    private protected Dictionary<string, DataRow>? _idxPlu;
    private protected Dictionary<string, DataRow>? _idxPos;
    /// <summary>
    /// Looked up by the server code in both status updaters, right after CatDataTable("emp") runs.
    /// </summary>
    private protected Dictionary<string, DataRow>? _idxEmp;

    public OrdersOnlineOrders(ILogger<OrdersOnlineOrders> logger, IConfiguration configuration, PublicVariables publicVariables, IContextService contextService, IDbOrdersOperations dbOrdersOperations)
    {
        _logger = logger;
        _configuration = configuration;
        _publicVariables = publicVariables;
        _contextService = contextService;
        _dbOrdersOperations = dbOrdersOperations;
    }
    /// <summary>
    /// Only a ticket whose OrderType is "ORDEN WEB ONLINE" in any letter case and whose Production
    /// flag is set must carry client data. Every other ticket skips the client step and goes
    /// straight to InsertOrder, whose response becomes the result.
    /// </summary>
    public async Task<OrderResponse?> SaveOnlineOrderAsync(OrderTicket orderTicket)
    {
        // Starts at 500, so the client-upsert failure branch below returns a 500 without setting
        // Status itself.
        OrderResponse? orderResponse = new() { Status = 500, Time = DateTime.Now };
        try
        {
            if (string.Equals(orderTicket.OrderType, "ORDEN WEB ONLINE", StringComparison.OrdinalIgnoreCase) && orderTicket.Production)
            {
                // Only the first entry of Client is upserted and later entries are ignored. A null
                // or empty list ends with 400 before any insert.
                if (orderTicket.Client != null && orderTicket.Client.Count > 0)
                {
                    if (!await InsertUpdateClient(orderTicket.Client[0]))
                    {
                        orderResponse.Msg = "Error al capturar/actualizar cliente";
                        orderResponse.Time = DateTime.Now;
                        return orderResponse;
                    }
                }
                else
                {
                    orderResponse.Status = 400;
                    orderResponse.Msg = "No se proporcionaron datos del cliente";
                    orderResponse.Time = DateTime.Now;
                    return orderResponse;
                }

            }
            // The true flag asks InsertOrder to also insert a new local order.
            // UpdateStatus calls pass false or the default.
            orderResponse = await InsertOrder(orderTicket, true);
        }
        catch (Exception exs)
        {
            // The result is null rather than an error response, so callers of this method must
            // handle a null result.
            _logger.LogCritical(exs, "SaveOnlineOrderAsync - {order} {ex} -- SessionID: {guid} ip: {ip} path: {path}", orderTicket.Order, exs.Message, _contextService.Guid, _contextService.Ip, _contextService.Path);
            return null;
        }
        return orderResponse;
    }

    /// <summary>
    /// The row is updated first and the ticket is read only afterwards. For status 1 a missing
    /// ticket therefore yields 400 while the row already holds the new status and server. Status 1
    /// returns InsertOrder's response, and other statuses return a 200 built here.
    /// </summary>
    public async Task<OrderResponse?> UpdateStatusLocalOrderAsync(string uniqueid, LocalOrderStatus localOrderStatus)
    {
        try
        {
            var orderstatus = localOrderStatus.OrderStatus;
            var server = localOrderStatus.Server;
            // accepteddate is taken in UTC, while the Time values in the responses use local time.
            DateTime accepteddate = DateTime.UtcNow;
            // This must run before the lookup below, which reads _idxEmp. A null or unknown server
            // returns 400 before any database write.
            await CatDataTable("emp");
            if (server == null || !_idxEmp.TryGetValue(server, out _))
            {
                OrderResponse? orderResponseWarn = new()
                {
                    Order = "",
                    Folio = uniqueid,
                    Time = DateTime.Now,
                    Msg = "Empleado " + server + " no se encuentra",
                    Status = 400
                };
                _logger.LogWarning("UpdateStatusLocalOrderAsync - {order} {msg} -- SessionID: {guid} ip: {ip} path: {path}", uniqueid, orderResponseWarn.Msg, _contextService.Guid, _contextService.Ip, _contextService.Path);

                return orderResponseWarn;
            }

            // The TryParse result is ignored. A non-numeric uniqueid leaves uniqueIdLong at 0, so
            // the UPDATE targets id 0, and if no row has that id the 404 branch answers.
            long.TryParse(uniqueid, out long uniqueIdLong);

            // All trailing semicolons are trimmed and exactly one is added back before the
            // database name. For example, "Server=s;;" becomes "Server=s;Database=BDOrders_Pdv;"
            // when OrdersDbName is unset. A missing MSSqlConnection throws at TrimEnd and ends in
            // the 500 response.
            string conn = _configuration["ConnectionStrings:MSSqlConnection"]!.TrimEnd(';') + ";";
            conn += "Database=" + (_configuration["OrdersDbName"] ?? "BDOrders_Pdv") + ";";
            await using (SqlConnection connection = new SqlConnection(conn))
            {
                await connection.OpenAsync();
                await using (SqlCommand command = new(
                "UPDATE localorders SET orderstatus = @orderstatus, [server] = @server, accepteddate = @accepteddate WHERE id = @uniqueid ", connection))
                {
                    command.Parameters.Add("@orderstatus", SqlDbType.Int);
                    command.Parameters["@orderstatus"].Value = orderstatus;

                    command.Parameters.Add("@server", SqlDbType.NVarChar);
                    command.Parameters["@server"].Value = server;

                    command.Parameters.Add("@accepteddate", SqlDbType.DateTime2);
                    command.Parameters["@accepteddate"].Value = accepteddate;

                    command.Parameters.Add("@uniqueid", SqlDbType.BigInt);
                    command.Parameters["@uniqueid"].Value = uniqueIdLong;
                    // ExecuteNonQueryAsync returns the affected row count, and 0 means no
                    // localorders row has this id.
                    int response = await command.ExecuteNonQueryAsync();
                    if (response > 0)
                    {
                        var localOrderTicket = await ReadLocalOrderTicketAsync(uniqueid);
                        // Status 1 copies the assigned server onto the stored ticket and sends it
                        // through InsertOrder with insertNewLocalOrderPdv left false; the
                        // localorders row itself was already updated above.
                        if (orderstatus == 1)
                        {
                            if (localOrderTicket != null)
                            {
                                localOrderTicket.Server = server;
                                return await InsertOrder(localOrderTicket);
                            }
                            else
                            {
                                OrderResponse? orderResponseError = new()
                                {
                                    Status = 400,
                                    Msg = "No existe cuenta con folio " + uniqueid,
                                    Order = "",
                                    Folio = uniqueid,
                                    Time = DateTime.Now
                                };
                                return orderResponseError;
                            }
                        }
                        else
                        {
                            var order = localOrderTicket?.Order;
                            // Maps the status to a label for the message. Status 1 never reaches
                            // this switch, and any code other than 0 or 2 reads "No Disponible".
                            var resp = orderstatus switch
                            {
                                0 => "Pendiente",
                                2 => "Rechazada",
                                _ => "No Disponible",
                            };
                            OrderResponse? orderResponseOk = new()
                            {
                                Status = 200,
                                Msg = "Cuenta asignada a " + server + ", con estado " + resp,
                                Order = order,
                                Folio = uniqueid,
                                Time = DateTime.Now
                            };
                            return orderResponseOk;
                        }
                    }
                    else
                    {
                        OrderResponse? orderResponseError1 = new()
                        {
                            Status = 404,
                            Msg = "No se encontro orden",
                            Order = "",
                            Folio = uniqueid,
                            Time = DateTime.Now
                        };
                        return orderResponseError1;
                    }
                }
            }
        }
        catch (Exception exs)
        {
            _logger.LogCritical(exs, "UpdateStatusLocalOrderAsync - {uniqueId} {localorderstatus} {ex} -- SessionID: {guid} ip: {ip} path: {path}", uniqueid, localOrderStatus, exs.Message, _contextService.Guid, _contextService.Ip, _contextService.Path);
            return new OrderResponse()
            {
                Status = 500,
                Msg = "Error al cambiar estado a orden.",
                Order = "",
                Folio = uniqueid,
                Time = DateTime.Now
            };
        }
    }

    /// <summary>
    /// Unlike the first version, this reads the ticket before writing and lets the caller replace
    /// it through OrderData. It also inserts the sale before the status update and stores the
    /// replacement JSON in newrequestbody. For status 1 the UPDATE runs only after InsertOrder
    /// returns 200, and the employee check comes after that insert, so an unknown server is
    /// reported once the sale has been inserted.
    /// </summary>
    public async Task<OrderResponse?> UpdateStatusLocalOrderV2Async(string uniqueid, LocalOrderStatus localOrderStatus)
    {
        try
        {
            var orderstatus = localOrderStatus.OrderStatus;
            var server = localOrderStatus.Server;
            DateTime accepteddate = DateTime.UtcNow;
            bool orderOk = true;
            // Stays DBNull unless OrderData is supplied, so the UPDATE writes NULL to
            // newrequestbody when no replacement ticket is sent.
            object newRequestBody = DBNull.Value;


            // The stored ticket must exist even when OrderData will replace it. A missing row ends
            // here with 400, and nothing is written.
            OrderTicket? orderTicket = await ReadLocalOrderTicketAsync(uniqueid);
            if (orderTicket == null)
            {
                OrderResponse? orderResponseWarn = new()
                {
                    Order = "",
                    Folio = uniqueid,
                    Time = DateTime.Now,
                    Msg = "Orden con folio " + uniqueid + " no se encuentra",
                    Status = 400
                };
                _logger.LogWarning("UpdateStatusLocalOrderV2Async - {order} {msg} -- SessionID: {guid} ip: {ip} path: {path}", uniqueid, orderResponseWarn.Msg, _contextService.Guid, _contextService.Ip, _contextService.Path);

                return orderResponseWarn;
            }
            if (localOrderStatus.OrderData != null)
            {
                orderTicket = localOrderStatus.OrderData;
                // Formatting.None gives compact single-line JSON. The stored text and the ticket
                // later passed to InsertOrder are the same object.
                newRequestBody = JsonConvert.SerializeObject(orderTicket, Formatting.None);
            }

            if (orderstatus == 1)
            {
                // orderOk turns false only for status 1 and goes back to true after a 200 from
                // InsertOrder. Any other result, including null, is returned to the caller as is.
                orderOk = false;
                if (orderTicket != null)
                {
                    orderTicket.Server = server;
                    // Passes false so InsertOrder does not add another local order; the existing
                    // row is updated further down.
                    var responseOt = await InsertOrder(orderTicket, false);
                    if (responseOt != null && responseOt.Status == 200)
                    {
                        orderOk = true;
                    }
                    else
                    {
                        return responseOt;
                    }
                }
            }

            // Read after any OrderData replacement, so the response reports the replacement's
            // Order value.
            string? order = orderTicket?.Order;

            if (orderOk)
            {
                // For status 1 this employee check runs after InsertOrder has already succeeded.
                // For other statuses it runs before any write.
                await CatDataTable("emp");
                if (server == null || !_idxEmp.TryGetValue(server, out _))
                {
                    OrderResponse? orderResponseWarn = new()
                    {
                        Order = "",
                        Folio = uniqueid,
                        Time = DateTime.Now,
                        Msg = "Empleado " + server + " no se encuentra",
                        Status = 400
                    };
                    _logger.LogWarning("UpdateStatusLocalOrderV2Async - {order} {msg} -- SessionID: {guid} ip: {ip} path: {path}", uniqueid, orderResponseWarn.Msg, _contextService.Guid, _contextService.Ip, _contextService.Path);

                    return orderResponseWarn;
                }

                // As in the first version, a non-numeric uniqueid becomes 0 and the UPDATE then
                // targets id 0.
                long.TryParse(uniqueid, out long uniqueIdLong);
                string query = "UPDATE localorders SET orderstatus = @orderstatus, [server] = @server, accepteddate = @accepteddate, [newrequestbody] = @newrequestbody WHERE id = @uniqueid ";

                string conn = _configuration["ConnectionStrings:MSSqlConnection"]!.TrimEnd(';') + ";";
                conn += "Database=" + (_configuration["OrdersDbName"] ?? "BDOrders_Pdv") + ";";
                await using (SqlConnection connection = new SqlConnection(conn))
                {
                    await connection.OpenAsync();
                    await using (SqlCommand command = new(query, connection))
                    {
                        command.Parameters.Add("@orderstatus", SqlDbType.Int);
                        command.Parameters["@orderstatus"].Value = orderstatus;

                        command.Parameters.Add("@server", SqlDbType.NVarChar);
                        command.Parameters["@server"].Value = server;

                        command.Parameters.Add("@accepteddate", SqlDbType.DateTime2);
                        command.Parameters["@accepteddate"].Value = accepteddate;
                        command.Parameters.Add("@uniqueid", SqlDbType.BigInt);
                        command.Parameters["@uniqueid"].Value = uniqueIdLong;
                        // Sent as NVarChar with no size given. The value is either the serialized
                        // replacement ticket or DBNull.
                        command.Parameters.Add("@newrequestbody", SqlDbType.NVarChar);
                        command.Parameters["@newrequestbody"].Value = newRequestBody;

                        int response = await command.ExecuteNonQueryAsync();
                        if (response > 0)
                        {
                            // Unlike the first version, status 1 is labelled "Aceptada" here, and
                            // any code other than 0, 1 or 2 reads "No Disponible".
                            var resp = orderstatus switch
                            {
                                0 => "Pendiente",
                                2 => "Rechazada",
                                1 => "Aceptada",
                                _ => "No Disponible",
                            };
                            OrderResponse? orderResponseOk = new()
                            {
                                Status = 200,
                                Msg = "Cuenta asignada a " + server + ", con estado " + resp,
                                Order = order,
                                Folio = uniqueid,
                                Time = DateTime.Now
                            };
                            return orderResponseOk;
                        }
                        else
                        {
                            // With status 1 this 404 can follow an InsertOrder that has already
                            // run, because the insert happens before the UPDATE.
                            OrderResponse? orderResponseError1 = new()
                            {
                                Status = 404,
                                Msg = "No se encontro orden",
                                Order = "",
                                Folio = uniqueid,
                                Time = DateTime.Now
                            };
                            return orderResponseError1;
                        }
                    }
                }
            }
            OrderResponse? orderResponseInsertError = new()
            {
                Order = "",
                Folio = uniqueid,
                Time = DateTime.Now,
                Msg = "Error al registrar orden",
                Status = 500
            };
            _logger.LogWarning("UpdateStatusLocalOrderV2Async - {order} {msg} -- SessionID: {guid} ip: {ip} path: {path}", uniqueid, orderResponseInsertError.Msg, _contextService.Guid, _contextService.Ip, _contextService.Path);

            return orderResponseInsertError;
        }
        catch (Exception exs)
        {
            _logger.LogCritical(exs, "UpdateStatusLocalOrderV2Async - {uniqueId} {localorderstatus} {ex} -- SessionID: {guid} ip: {ip} path: {path}", uniqueid, localOrderStatus, exs.Message, _contextService.Guid, _contextService.Ip, _contextService.Path);
            return new OrderResponse()
            {
                Status = 500,
                Msg = "Error al cambiar estado a orden.",
                Order = "",
                Folio = uniqueid,
                Time = DateTime.Now
            };
        }
    }

    /// <summary>
    /// Thin pass-through to the sale insert of OrdersOnlineOrders.InsertOrder.cs; Orders overrides
    /// it with its fuller copy. insertNewLocalOrderPdv defaults to false.
    /// </summary>
    private protected virtual async Task<OrderResponse?> InsertOrder(OrderTicket orderTicket, bool insertNewLocalOrderPdv = false)
    {
        // The arguments are swapped on purpose: (bool, OrderTicket) selects the other InsertOrder
        // overload, so this call does not recurse into itself.
        var response = await InsertOrder(insertNewLocalOrderPdv, orderTicket);
        return response;
    }
    /// <summary>
    /// Upserts one client into PdvCli in the point-of-sale database named by IContextService, keyed
    /// by the padded ClientId. It returns true on success, and false for null input or any
    /// exception, the latter after a critical log.
    /// </summary>
    private async Task<bool> InsertUpdateClient(ClientOrder clientOrder)
    {
        bool response = false;
        // Fixed value for PdvCli_Vec. Together with staCre, fecAlt and the three MaxCre zeros it
        // reaches only newly inserted rows, because the MATCHED branch leaves those columns
        // unchanged.
        string vec = "0000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000";
        string staCre = "0";
        // Local time, used only as the creation date of a newly inserted client.
        DateTime fecAlt = DateTime.Now;
        // Stays empty when ClientId is null, so every client sent without an id merges onto the
        // same key.
        string cve = string.Empty;
        // Null fields are sent as empty strings, except Lin1 to Lin4, which become NULL when null
        // or empty.
        string? clienteName = string.Empty;
        string? clientedom = string.Empty;
        string? clientecol = string.Empty;
        string? clientecity = string.Empty;
        string? clientecp = string.Empty;
        string? clienteemail = string.Empty;
        string? clientetel = string.Empty;
        string? clientecel = string.Empty;
        string? lin1 = string.Empty;
        string? lin2 = string.Empty;
        string? lin3 = string.Empty;
        string? lin4 = string.Empty;

        try
        {
            if (clientOrder == null)
                return false;
            if (clientOrder.ClientId != null)
            {
                // Right-padded to 12 characters, so "A1" becomes "A1" followed by ten spaces.
                // Longer ids are left as they are.
                cve = clientOrder.ClientId.PadRight(12, ' ');
            }
            if (clientOrder.Name != null)
            {
                clienteName = clientOrder.Name;
            }
            if (clientOrder.Address != null)
            {
                clientedom = clientOrder.Address;
            }
            if (clientOrder.Address2 != null)
            {
                clientecol = clientOrder.Address2;
            }
            if (clientOrder.City != null)
            {
                clientecity = clientOrder.City;
            }
            if (clientOrder.ZipCode != null)
            {
                clientecp = clientOrder.ZipCode;
            }
            if (clientOrder.Email != null)
            {
                clienteemail = clientOrder.Email;
            }
            if (clientOrder.MobilPhone != null)
            {
                clientecel = clientOrder.MobilPhone;
            }
            if (clientOrder.Telephone != null)
            {
                clientetel = clientOrder.Telephone;
            }
            if (clientOrder.Memo1 != null)
            {
                lin1 = clientOrder.Memo1;
            }
            if (clientOrder.Memo2 != null)
            {
                lin2 = clientOrder.Memo2;
            }
            if (clientOrder.Memo3 != null)
            {
                lin3 = clientOrder.Memo3;
            }
            if (clientOrder.Memo4 != null)
            {
                lin4 = clientOrder.Memo4;
            }

            // Unlike the orders connection, this one comes from IContextService. A null MsSqlConn
            // yields just ";" before the database part, and no semicolon follows the database
            // name: "Server=s" becomes "Server=s;Database=" plus PdvDbName.
            string conn2 = _contextService.MsSqlConn?.TrimEnd(';') + ";";
            var dbName = _contextService.PdvDbName;
            conn2 += "Database=" + dbName;
            await using SqlConnection connection = new SqlConnection(conn2);
            await using (SqlCommand comm = new())
            {
                comm.Connection = connection;
                comm.CommandType = CommandType.Text;

                // HOLDLOCK keeps the key range locked for the whole MERGE, so two concurrent calls
                // for the same new key cannot both take the NOT MATCHED branch and insert twice.
                comm.CommandText =
$@"MERGE PdvCli With (HOLDLOCK) As T
Using (VALUES(@Cve, @Nom, @Dom, @Col, @Ciu, @Cp, @Email, @Tel, @Cel, @Vec, @FecAlt, @Lin1, @Lin2, @Lin3, @Lin4, @StaCre, @MaxCreDia, @MaxCreMes, @MaxCreAno )) AS U (PdvCli_Cve, PdvCli_Nom, PdvCli_Dom, PdvCli_Col,
              PdvCli_Ciu, PdvCli_Cp, PdvCli_Email, PdvCli_Tel, PdvCli_Cel, PdvCli_Vec, PdvCli_FecAlt, PdvCli_Lin1, PdvCli_Lin2, PdvCli_Lin3, PdvCli_Lin4, PdvCli_StaCre, PdvCli_MaxCreDia, PdvCli_MaxCreMes, PdvCli_MaxCreAno)
    ON U.PdvCli_Cve = T.PdvCli_Cve
WHEN MATCHED THEN
    UPDATE SET T.PdvCli_Nom = U.PdvCli_Nom, T.PdvCli_Dom = U.PdvCli_Dom, T.PdvCli_Col = U.PdvCli_Col, T.PdvCli_Ciu = U.PdvCli_Ciu, T.PdvCli_Cp = U.PdvCli_Cp,
               T.PdvCli_Email = U.PdvCli_Email, T.PdvCli_Tel = U.PdvCli_Tel, T.PdvCli_Cel = U.PdvCli_Cel, T.PdvCli_Lin1 = U.PdvCli_Lin1, T.PdvCli_Lin2 = U.PdvCli_Lin2,
               T.PdvCli_Lin3 = U.PdvCli_Lin3, T.PdvCli_Lin4 = U.PdvCli_Lin4
WHEN Not MATCHED THEN
    INSERT (PdvCli_Cve, PdvCli_Nom, PdvCli_Dom, PdvCli_Col, PdvCli_Ciu, PdvCli_Cp, PdvCli_Email, PdvCli_Tel, PdvCli_Cel, PdvCli_Vec, PdvCli_FecAlt, PdvCli_Lin1,
            PdvCli_Lin2, PdvCli_Lin3, PdvCli_Lin4, PdvCli_StaCre, PdvCli_MaxCreDia, PdvCli_MaxCreMes, PdvCli_MaxCreAno)
    VALUES (U.PdvCli_Cve, U.PdvCli_Nom, U.PdvCli_Dom, U.PdvCli_Col, U.PdvCli_Ciu, U.PdvCli_Cp, U.PdvCli_Email, U.PdvCli_Tel, U.PdvCli_Cel, U.PdvCli_Vec, U.PdvCli_FecAlt,
            U.PdvCli_Lin1, U.PdvCli_Lin2, U.PdvCli_Lin3, U.PdvCli_Lin4, U.PdvCli_StaCre, U.PdvCli_MaxCreDia, U.PdvCli_MaxCreMes, U.PdvCli_MaxCreAno);";

                // The key goes in as Char with its trailing spaces, and the ON clause compares it
                // with PdvCli_Cve.
                comm.Parameters.Add("@Cve", SqlDbType.Char).Value = cve;
                comm.Parameters.Add("@Nom", SqlDbType.Text).Value = clienteName;
                comm.Parameters.Add("@Dom", SqlDbType.Text).Value = clientedom;
                comm.Parameters.Add("@Col", SqlDbType.Text).Value = clientecol;
                comm.Parameters.Add("@Ciu", SqlDbType.Text).Value = clientecity;
                comm.Parameters.Add("@Cp", SqlDbType.Text).Value = clientecp;
                comm.Parameters.Add("@Email", SqlDbType.Text).Value = clienteemail;
                comm.Parameters.Add("@Tel", SqlDbType.Text).Value = clientetel;
                comm.Parameters.Add("@Cel", SqlDbType.Text).Value = clientecel;
                comm.Parameters.Add("@Vec", SqlDbType.Text).Value = vec;
                comm.Parameters.Add("@FecAlt", SqlDbType.DateTime).Value = fecAlt;
                comm.Parameters.Add("@StaCre", SqlDbType.Text).Value = staCre;
                // The three Decimal zeros fill the MaxCre columns and are used only by the INSERT
                // branch.
                comm.Parameters.Add("@MaxCreDia", SqlDbType.Decimal).Value = 0;
                comm.Parameters.Add("@MaxCreMes", SqlDbType.Decimal).Value = 0;
                comm.Parameters.Add("@MaxCreAno", SqlDbType.Decimal).Value = 0;


                // Empty memo lines are sent as NULL, so on update a blank memo clears the stored
                // line instead of writing an empty string.
                if (string.IsNullOrEmpty(lin1))
                {
                    comm.Parameters.Add("@Lin1", SqlDbType.Text).Value = DBNull.Value;
                }
                else
                {
                    comm.Parameters.Add("@Lin1", SqlDbType.Text).Value = lin1;
                }
                if (string.IsNullOrEmpty(lin2))
                {
                    comm.Parameters.Add("@Lin2", SqlDbType.Text).Value = DBNull.Value;
                }
                else
                {
                    comm.Parameters.Add("@Lin2", SqlDbType.Text).Value = lin2;
                }
                if (string.IsNullOrEmpty(lin3))
                {
                    comm.Parameters.Add("@Lin3", SqlDbType.Text).Value = DBNull.Value;
                }
                else
                {
                    comm.Parameters.Add("@Lin3", SqlDbType.Text).Value = lin3;
                }
                if (string.IsNullOrEmpty(lin4))
                {
                    comm.Parameters.Add("@Lin4", SqlDbType.Text).Value = DBNull.Value;
                }
                else
                {
                    comm.Parameters.Add("@Lin4", SqlDbType.Text).Value = lin4;
                }

                // The connection opens only after the command is fully built. The statement then
                // runs synchronously, and its affected-row count is not checked, so any run that
                // does not throw returns true.
                await connection.OpenAsync();
                comm.ExecuteNonQuery();
                response = true;
            }
        }
        catch (Exception exs)
        {
            _logger.LogCritical(exs, "InsertUpdateClient - {clientId} {ex} -- SessionID: {guid} ip: {ip} path: {path}", clientOrder.ClientId, exs.Message, _contextService.Guid, _contextService.Ip, _contextService.Path);
            return false;
        }

        return response;
    }
}
