/*
 * Turns one incoming order ticket into point-of-sale records in SQL Server: an account header in
 * PdvCta, item, modifier and comment lines in PdvCdx, payment lines in PdvPag and, when routing is
 * on, kitchen rows in PdvCdxTab and PdvCtaTab. InsertOrder first checks the ticket against the
 * product and employee indexes filled alongside CatDataTable. It then derives sales type, web
 * status, waiter, terminal, display name and totals from the order type and configuration keys.
 * Cardex and payment rows point at the identity returned by the PdvCta insert, so the header must
 * be written before them. Most failures return a 400 or 500 OrderResponse with a Spanish message,
 * and success returns 200 with the account number as Folio.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using GalsaTo.Interfaces.OnlineOrders;
using GalsaTo.Models;
using System.Linq;
using Microsoft.VisualBasic;
using ElraTo;
using ElraTo.Interfaces;

namespace GalsaTo.Services.OnlineOrders
{
    /// <summary>
    /// The new-generation orders service: the local-order members come from OrdersOnlineOrders, and
    /// every sale insert reaches InsertOrder below.
    /// </summary>
    public partial class Orders(ILogger<OrdersOnlineOrders> logger, IConfiguration configuration, PublicVariables publicVariables, IContextService contextService, GalsaTo.Interfaces.IDbOrdersOperations dbOrdersOperations)
        : OrdersOnlineOrders(logger, configuration, publicVariables, contextService, dbOrdersOperations), IOrders
    {
        /// <summary>
        /// Builds and writes one account for orderTicket and returns an OrderResponse whose Status
        /// is 200, 400 or 500. Validation failures (blank order number, no items, unknown waiter,
        /// cashier or payment PLU, stock exceeded) return 400 before any row is inserted, although
        /// the folio procedures may already have run. Failures in the PdvCta, PdvCdx or PdvPag
        /// stage return 500 at that stage. The steps run in a fixed order: lookups and
        /// configuration, validation, folios, header, lines, payments, then kitchen rows. Only an
        /// ORDEN WEB LOCAL ticket with insertNewLocalOrderPdv set hands the whole flow to
        /// InsertNewLocalOrderAsync instead.
        /// </summary>
        private protected override async Task<OrderResponse?> InsertOrder(OrderTicket orderTicket, bool insertNewLocalOrderPdv = false)
        {
            // Starts as a 500 with an empty Folio that echoes the order number. Only the success
            // block near the end of the outer try sets 200 on this object, so every early return
            // reports a failure unless it changes Status itself.
            var responseOrder = new OrderResponse
            {
                Status = 500,
                Time = DateTime.Now,
                Folio = "",
                Order = orderTicket.Order
            };

            // The outer try turns any exception that no inner catch handles into a 500 with a
            // generic message. One example is the FormatException from a configuration number or
            // boolean that does not parse.
            try
            {
                // Marks ORDEN WEB LOCAL tickets, matched exactly and case-sensitively here, unlike
                // the other type checks. The flag decides whether client rows are read, how the
                // account number is built, and which status, sales type and display name apply.
                bool isLocalOrder = false;
                // Trims every trailing semicolon and then adds exactly one before appending the
                // point-of-sale database. For example, 'Server=s;;' with PdvDbName 'pdv' becomes
                // 'Server=s;Database=pdv'. Every SqlConnection in the method uses this string.
                string? msSqlConn = _contextService.MsSqlConn?.TrimEnd(';') + ";";
                string? database = _contextService.PdvDbName;
                msSqlConn += $"Database={database}";

                // test_Env takes the ticket's Production flag. The sp_FolioCta call and the
                // PdvCta, PdvCdx, PdvPag, sp_FolioCmd and kitchen inserts all run only when it is
                // true. sp_FolioSat is not behind this check.
                bool test_Env = orderTicket.Production;
                var orderNumber = orderTicket.Order;

                // A null, empty or whitespace order number is rejected with 400 before any
                // catalogue load or database work.
                if (string.IsNullOrWhiteSpace(orderNumber))
                {
                    responseOrder.Msg = "Error en Datos, order no es valido!";
                    responseOrder.Status = 400;
                    _logger.LogWarning("Error on order data, order is not valid - order: {order} - {msg} -- SessionID: {guid} ip: {ip} path: {path}",
                        orderTicket.Order, responseOrder.Msg, _contextService.Guid, _contextService.Ip, _contextService.Path);
                    return responseOrder;
                }

                // ORDEN LOCAL WEB
                if (orderTicket.OrderType == "ORDEN WEB LOCAL")
                {
                    // Local web orders continue through the common path below unless the caller
                    // asked for the separate local-PDV insert.
                    isLocalOrder = true;

                    if (insertNewLocalOrderPdv)
                    {
                        // Returns the other routine's response unchanged. None of the validation,
                        // folio or insert steps below run in this case.
                        return await InsertNewLocalOrderAsync(orderTicket);
                    }
                }

                // plusList is read before the marker items are appended further down. It serves
                // only as a null-or-empty guard for the item loops, which iterate orderTicket.Plus
                // itself.
                var plusList = orderTicket.Plus;

                // Pagos
                DataTable payDataTable = orderTicket.Payments == null ? new DataTable() : ListOfToDatatable(orderTicket.Payments);
                // For local orders the client table stays empty. clientId then stays an empty
                // string, and the display name is taken from the first client's Name instead.
                var clientDataTable = new DataTable();
                if (!isLocalOrder)
                {
                    var client = orderTicket.Client;
                    // A null client list is replaced by an empty list, so the conversion always
                    // receives a list.
                    clientDataTable = ListOfToDatatable(client ?? new List<ClientOrder>());
                }

                // Acceso a datos
                await CatDataTable("plu"); // Productos
                // The product, employee and terminal loads here, together with the plu load just
                // above, are awaited without keeping their results. The _idxPlu, _idxEmp and
                // _idxPos lookups are read only after them. Only the general parameters table is
                // kept, as prm.
                await CatDataTable("emp"); // Empleados
                await CatDataTable("pos"); // Cajas
                // Parametros de la terminal, nombre de la terminal
                var prm = await CatDataTable("prm"); // Parametros generales

                #region Captura de Os
                // datosTerminal later supplies PdvPrm_Iva, PdvPrm_VecPdv and PdvPrm_Tca.
                DataTable datosTerminal = prm;
                // fecha and fechaString are taken once and used on the header, every cardex line
                // and every payment line. All rows of one account therefore share the same date
                // and HH:mm value, even if the inserts cross a minute boundary.
                var fecha = DateTime.Now;
                string fechaString = fecha.ToString("HH:mm");
                // These configured defaults give way to ticket values when the ticket carries
                // Server, Cashier or Terminal. They also give way to per-origin settings for
                // kiosk, local, Assist and Voila orders.
                string pos_id = _configuration["Pos"] ?? "01"; // No de terminal
                string serverId = _configuration["Server"] ?? ""; // Clave empleado que atiende.
                string cashierId = _configuration["Cashier"] ?? ""; // Clave empleado cajero
                string prefix = _configuration["OrderPrefix"] ?? "";
                string prefixLocal = _configuration["LocalOrderPrefix"] ?? "";
                string remotePrintersSalesType = _configuration["RemotePrintersSalesType"] ?? "3";

                // Convert.ToBoolean and Convert.ToInt32 throw on text that is not a boolean or an
                // integer, which the outer catch reports as 500. A missing key falls back to the
                // literal default shown.
                bool paymentsId = Convert.ToBoolean(_configuration["PaymentsId"] ?? "true");
                bool registerPayment = Convert.ToBoolean(_configuration["RegisterPayment"] ?? "false");
                // OrderSalesType and OrderStatus are the fallbacks used by any order type that has
                // no origin-specific setting of its own, such as ORDEN WEB ONLINE.
                int orderSalesType = Convert.ToInt32(_configuration["OrderSalesType"] ?? "1");
                int orderStatus = Convert.ToInt32(_configuration["OrderStatus"] ?? "1");
                int localOrderStatus = Convert.ToInt32(_configuration["LocalOrderStatus"] ?? "4");
                int localOrderSalesType = Convert.ToInt32(_configuration["LocalOrderSalesType"] ?? "1");

                // Kiosk, Assist and Voila orders each have their own display prefix, status,
                // default waiter and sales type. These are chosen below by comparing OrderType
                // case-insensitively.
                string prefixKiosk = _configuration["KioskOrderPrefix"] ?? "";
                int kioskOrderStatus = Convert.ToInt32(_configuration["KioskOrderStatus"] ?? "5");
                string kioskOrderServer = _configuration["KioskOrderServer"] ?? "";
                int kioskSalesType = Convert.ToInt32(_configuration["KioskOrderSalesType"] ?? "1");

                // Assist
                string prefixAssist = _configuration["AssistOrderPrefix"] ?? "";
                int assistOrderStatus = Convert.ToInt32(_configuration["AssistOrderStatus"] ?? "5");
                string assistOrderServer = _configuration["AssistOrderServer"] ?? "";
                int assistSalesType = Convert.ToInt32(_configuration["AssistOrderSalesType"] ?? "1");

                // Voila
                string prefixVoila = _configuration["VoilaOrderPrefix"] ?? "";
                int voilaOrderStatus = Convert.ToInt32(_configuration["VoilaOrderStatus"] ?? "5");
                string voilaOrderServer = _configuration["VoilaOrderServer"] ?? "";
                int voilaSalesType = Convert.ToInt32(_configuration["VoilaOrderSalesType"] ?? "1");

                // Terminales para los kds
                string posIdForKiosk = _configuration["KioskOrderPos"] ?? "01"; // No de terminal
                // Per-origin terminal numbers. One of these replaces pos_id according to
                // OrderType, and a non-blank Terminal on the ticket overrides all of them.
                string posIdForLocal = _configuration["LocalOrderPos"] ?? "01"; // No de terminal
                string posIdForAssist = _configuration["AssistOrderPos"] ?? "01"; // No de terminal
                string posIdForVoila = _configuration["VoilaOrderPos"] ?? "01"; // No de terminal

                string vxt_SalesType = _configuration["VxtSalesType"] ?? "0";
                // Applies only to ORDEN WEB EN SITIO tickets whose routing ends up off. It
                // overrides the kiosk status set earlier.
                int kioskNoRouteOrderStatus = Convert.ToInt32(_configuration["KioskNoRoutingOrderStatus"] ?? "6");

                // =============================================================================================
                // Routing local
                // ON  => siempre routear (KdsStatus = 1)
                // OFF => nunca routear  (KdsStatus = 2)
                // (Client) => respeta lo que mande la orden (orderTicket.RouteProducts)
                // =============================================================================================
                bool route_Products = orderTicket.RouteProducts;
                // stationId_Order is stored as PdvCdx_StaEnv and PdvPag_StaEnv on every line and
                // is never reassigned.
                string stationId_Order = "s";

                // The mode is trimmed and lower-cased, so ' ON ' and 'on' both force routing. An
                // unknown value falls back to the ticket's RouteProducts, exactly like 'client'.
                // The result decides whether the sp_FolioCmd, PdvCdxTab and PdvCtaTab stage runs.
                var routingMode = (_configuration["RoutingMode"] ?? "Client").Trim().ToLowerInvariant();

                route_Products = routingMode switch
                {
                    "client" => orderTicket.RouteProducts,
                    "on" => true,
                    "off" => false,
                    _ => orderTicket.RouteProducts
                };

                // =============================================================================================

                string stationId_Station = "8";
                // stationId_Station, declared just above with '8', is replaced by column 4 of the
                // waiter's employee row once the waiter is validated. It is stored as PdvCta_Cla.
                string clientId = string.Empty;
                string clientName = string.Empty;
                string horaCierre = string.Empty;
                string namePrint = string.Empty;
                string auto_Account = "";
                // cta_Abierta is always reassigned from OpenStatus before use. terminalName keeps
                // '1' only when pos_id is not found in _idxPos.
                string cta_Abierta = "1";
                string terminalName = "1";
                int sales = 0;
                int con = 0;
                int consec = 0;
                // folio_Account keeps '000000' unless payments are registered, in which case
                // sp_FolioSat supplies the number. It is written only to PdvCta_FolTxt, a column
                // listed only when payments are registered.
                string folio_Account = "000000";
                decimal decPdvPrm_Iva = 0;
                decimal decPayment1 = 0;
                decimal decPayment2 = 0;
                decimal decPayment3 = 0;
                decimal decPayment4 = 0;
                decimal decPayment5 = 0;
                decimal decPayment6 = 0;
                decimal decPayment7 = 0;
                decimal decPayment8 = 0;
                decimal decPayment9 = 0;
                // The payment loop fills slots 1 to 9, matching payment PLU prefixes 91 to 99 and
                // the columns PdvCta_91 to PdvCta_99.
                decimal[] payPlus = new decimal[11];
                var now = DateTime.Now;
                // Day of the month as a number, e.g. '07' becomes 7. It is stored in PdvCta_Dia.
                int day = Convert.ToInt32(now.ToString("dd"));
                decimal subTotalCalc = 0;
                decimal ivaCalc = 0;
                decimal propina = 0;
                #endregion

                // =============================================================================================
                // TIPO DE VENTA
                // origen por defecto (negocio normal)
                // =============================================================================================

                if (orderTicket.SalesType != null)
                {
                    // An explicit SalesType wins over every configured default. Text that does not
                    // parse leaves sales at 0, because TryParse writes 0 when it fails.
                    int.TryParse(orderTicket.SalesType, out sales);
                }
                else
                {
                    // Without an explicit SalesType, the default OrderSalesType is replaced by the
                    // local, kiosk, Assist or Voila setting for those order types. Only one of
                    // these branches can match, since OrderType holds a single value.
                    sales = orderSalesType;

                    if (isLocalOrder)
                    {
                        sales = localOrderSalesType;
                    }

                    if (string.Equals(orderTicket.OrderType, "ORDEN WEB EN SITIO", StringComparison.OrdinalIgnoreCase))
                    {
                        sales = kioskSalesType;
                    }

                    if (string.Equals(orderTicket.OrderType, "ORDEN ASSIST", StringComparison.OrdinalIgnoreCase))
                    {
                        sales = assistSalesType;
                    }

                    if (string.Equals(orderTicket.OrderType, "ORDEN VOILA VOICE", StringComparison.OrdinalIgnoreCase))
                    {
                        sales = voilaSalesType;
                    }
                }
                // =============================================================================================
                int con_status_web = orderStatus;
                // The web status starts from OrderStatus and is overridden in this order: local,
                // kiosk, Assist, Voila, and finally kiosk-without-routing. A later match therefore
                // replaces an earlier one.
                if (isLocalOrder)
                {
                    con_status_web = localOrderStatus;
                }

                if (string.Equals(orderTicket.OrderType, "ORDEN WEB EN SITIO", StringComparison.OrdinalIgnoreCase))
                {
                    con_status_web = kioskOrderStatus;
                }


                // The sales type is stored as text only when the first client has a non-blank
                // telephone, e.g. sales 2 with a phone gives '2'. Otherwise it is '0', and Assist
                // and Voila orders always end with '0'.
                vxt_SalesType = "0";
                if (orderTicket.Client is { Count: > 0 } && !string.IsNullOrWhiteSpace(orderTicket.Client![0].Telephone))
                {
                    vxt_SalesType = sales.ToString();
                }

                if (string.Equals(orderTicket.OrderType, "ORDEN ASSIST", StringComparison.OrdinalIgnoreCase))
                {
                    vxt_SalesType = "0";
                    con_status_web = assistOrderStatus;
                }

                if (string.Equals(orderTicket.OrderType, "ORDEN VOILA VOICE", StringComparison.OrdinalIgnoreCase))
                {
                    vxt_SalesType = "0";
                    con_status_web = voilaOrderStatus;
                }

                // This check runs after the kiosk status assignment. A kiosk order that will not
                // be routed to the kitchen display therefore ends with the no-routing status
                // instead.
                if ("ORDEN WEB EN SITIO".Equals(orderTicket.OrderType, StringComparison.OrdinalIgnoreCase) && route_Products == false)
                {
                    con_status_web = kioskNoRouteOrderStatus; // No va al KDS
                }

                // vecPdv defaults to 250 '0' characters and is replaced by PdvPrm_VecPdv when that
                // column exists. The character at index 37 decides whether prices include tax.
                string vecPdv = Strings.StrDup(250, "0");
                bool taxInc = false;
                int progressComplete = 0;

                // Orders with no items stop with 400 here. This happens after the sales-type and
                // status work but before the waiter checks and any folio procedure.
                if (orderTicket.Plus == null || orderTicket.Plus.Count == 0)
                {
                    responseOrder.Msg = "Cuenta sin PLUS!";
                    responseOrder.Status = 400;
                    _logger.LogWarning("InsertOrder - order: {order} - {msg} -- SessionID: {guid} ip: {ip} path: {path}",
                        orderTicket.Order, responseOrder.Msg, _contextService.Guid, _contextService.Ip, _contextService.Path);
                    return responseOrder;
                }

                // Each origin resolves its waiter the same way. The ticket's Server wins over the
                // configured default, the key must exist in _idxEmp or the order stops with 400,
                // and column 4 of the employee row becomes the station code.
                if (string.Equals(orderTicket.OrderType, "ORDEN WEB EN SITIO", StringComparison.OrdinalIgnoreCase))
                {
                    // reglas para WebKiosk
                    if (orderTicket.Server != null)
                    {
                        kioskOrderServer = orderTicket.Server;
                    }

                    if (kioskOrderServer == null || !_idxEmp.TryGetValue(kioskOrderServer, out var empRow))
                    {
                        responseOrder.Msg = "Empleado Mesero p/Kiosko " + serverId + " no se encuentra";
                        responseOrder.Status = 400;
                        _logger.LogWarning("InsertOrder - order: {order} - {msg} -- SessionID: {guid} ip: {ip} path: {path}",
                            orderTicket.Order, responseOrder.Msg, _contextService.Guid, _contextService.Ip, _contextService.Path);
                        return responseOrder;
                    }

                    if (_idxEmp.TryGetValue(kioskOrderServer, out empRow))
                    {
                        stationId_Station = empRow?[4].ToString(); // clave de la estacion del empleado.
                    }

                    // serverId feeds PdvCta_Abr, PdvCdx_Abr and PdvCdx_Ord, PdvPag_Abr and
                    // PdvCtaTab_Emp. The kiosk waiter therefore appears as the waiter on all of
                    // those rows. Assist and Voila copy their waiter the same way below.
                    serverId = kioskOrderServer;
                }
                else if (string.Equals(orderTicket.OrderType, "ORDEN ASSIST", StringComparison.OrdinalIgnoreCase))
                {
                    if (orderTicket.Server != null)
                    {
                        assistOrderServer = orderTicket.Server;
                    }

                    if (assistOrderServer == null || !_idxEmp.TryGetValue(assistOrderServer, out var empRow1))
                    {
                        responseOrder.Msg = "Empleado Mesero p/Assist " + serverId + " no se encuentra";
                        responseOrder.Status = 400;
                        _logger.LogWarning("InsertOrder - order: {order} - {msg} -- SessionID: {guid} ip: {ip} path: {path}",
                            orderTicket.Order, responseOrder.Msg, _contextService.Guid, _contextService.Ip, _contextService.Path);
                        return responseOrder;
                    }

                    if (_idxEmp.TryGetValue(assistOrderServer, out empRow1))
                    {
                        stationId_Station = empRow1?[4].ToString(); // clave de la estacion del empleado.
                    }

                    serverId = assistOrderServer;
                }
                else if (string.Equals(orderTicket.OrderType, "ORDEN VOILA VOICE", StringComparison.OrdinalIgnoreCase))
                {
                    if (orderTicket.Server != null)
                    {
                        voilaOrderServer = orderTicket.Server;
                    }

                    if (voilaOrderServer == null || !_idxEmp.TryGetValue(voilaOrderServer, out var empRow1))
                    {
                        responseOrder.Msg = "Empleado Mesero p/Voila " + serverId + " no se encuentra";
                        responseOrder.Status = 400;
                        _logger.LogWarning("InsertOrder - order: {order} - {msg} -- SessionID: {guid} ip: {ip} path: {path}",
                            orderTicket.Order, responseOrder.Msg, _contextService.Guid, _contextService.Ip, _contextService.Path);
                        return responseOrder;
                    }

                    if (_idxEmp.TryGetValue(voilaOrderServer, out empRow1))
                    {
                        stationId_Station = empRow1?[4].ToString(); // clave de la estacion del empleado.
                    }

                    serverId = voilaOrderServer;
                }
                else
                {
                    // All remaining order types, including ORDEN WEB ONLINE and ORDEN WEB LOCAL,
                    // use the ticket's Server or the Server configuration key directly.
                    if (orderTicket.Server != null)
                    {
                        serverId = orderTicket.Server;
                    }

                    // An unknown waiter rejects the order before any folio is drawn, so no account
                    // number is consumed for it.
                    if (serverId == null || !_idxEmp.TryGetValue(serverId, out var empRow2))
                    {
                        responseOrder.Msg = "Empleado Mesero " + serverId + " no se encuentra";
                        responseOrder.Status = 400;
                        _logger.LogWarning("InsertOrder - order: {order} - {msg} -- SessionID: {guid} ip: {ip} path: {path}",
                            orderTicket.Order, responseOrder.Msg, _contextService.Guid, _contextService.Ip, _contextService.Path);
                        return responseOrder;
                    }

                    if (_idxEmp.TryGetValue(serverId, out empRow2))
                    {
                        stationId_Station = empRow2?[4].ToString(); // clave de la estacion del empleado.
                    }
                }

                //CONSULTAR PAGOS PRE_CALCULADOS
                if (payDataTable.Rows.Count > 0)
                {
                    // Any payment row turns payment registration on, even when RegisterPayment is
                    // false. That in turn enables the cashier check, sp_FolioSat, the extra PdvCta
                    // columns, the PdvPag inserts and the non-zero calculated tax columns.
                    registerPayment = true;
                }

                if (registerPayment)
                {
                    // Registrar pagos en plus
                    foreach (DataRow _row in payDataTable.Rows)
                    {
                        // Payment PLUs are all checked before anything is written, so one unknown
                        // PLU rejects the whole order with 400. A row without a Plu column is
                        // checked with an empty id.
                        var id = "";
                        if (_row.Table.Columns.Contains("Plu"))
                        {
                            id = Convert.ToString(_row["Plu"]);
                        }

                        if (id == null || !_idxPlu.TryGetValue(id, out _))
                        {
                            responseOrder.Msg = "Plu Pago " + id + " no se encuentra";
                            responseOrder.Status = 400;
                            _logger.LogWarning("InsertOrder - order: {order} - {msg} -- SessionID: {guid} ip: {ip} path: {path}",
                                orderTicket.Order, responseOrder.Msg, _contextService.Guid, _contextService.Ip, _contextService.Path);
                            return responseOrder;
                        }
                    }

                    // The cashier comes from the ticket when given, otherwise from the Cashier
                    // key, and must exist in _idxEmp. It is stored as PdvCta_Caj and as PdvPag_Ord
                    // on every payment line.
                    if (orderTicket.Cashier != null)
                    {
                        cashierId = orderTicket.Cashier;
                    }

                    if (cashierId == null || !_idxEmp.TryGetValue(cashierId, out _))
                    {
                        responseOrder.Msg = "Empleado Cajero " + cashierId + " no se encuentra";
                        responseOrder.Status = 400;
                        _logger.LogWarning("InsertOrder - order: {order} - {msg} -- SessionID: {guid} ip: {ip} path: {path}",
                            orderTicket.Order, responseOrder.Msg, _contextService.Guid, _contextService.Ip, _contextService.Path);
                        return responseOrder;
                    }

                    //CONSECUTIVO DE LAS CUENTA
                    await using var objConn = new SqlConnection(msSqlConn);
                    // sp_FolioSat runs whenever payments are registered, with or without test_Env.
                    // Its integer result is left-padded to six digits, e.g. 123 becomes '000123'.
                    await using var objCmd_folio = new SqlCommand("EXEC dbo.sp_FolioSat", objConn);
                    objCmd_folio.CommandType = CommandType.Text;

                    await objConn.OpenAsync();
                    var result = await objCmd_folio.ExecuteScalarAsync();
                    // consec is set back to 0 further down, so PdvCta_Fol receives 0. Only
                    // folio_Account carries this number into the header.
                    consec = (int)(result ?? 0);
                    folio_Account = consec.ToString().PadLeft(6, '0');
                }

                // CONSECUTIVO DE LAS CUENTAS
                if (!isLocalOrder)
                {
                    try
                    {
                        // When test_Env is true, the account number comes from sp_FolioCta, except
                        // for Assist orders. When it is false, a random number from 1 to 999999 is
                        // padded to six digits, e.g. 4821 gives '004821', and none of the later
                        // inserts run.
                        if (test_Env)
                        {
                            // Assist orders reuse their own order number as the account number,
                            // exactly as received and without padding or truncation.
                            if (string.Equals(orderTicket.OrderType, "ORDEN ASSIST", StringComparison.OrdinalIgnoreCase))
                            {
                                auto_Account = orderTicket.Order;
                            }
                            else
                            {
                                // The scalar is converted to text and left-padded, e.g. 57 gives
                                // '000057'. PadLeft never shortens, so a longer result keeps all
                                // its digits.
                                await using var objConn1 = new SqlConnection(msSqlConn);
                                await using var objCmd = new SqlCommand("EXEC dbo.sp_FolioCta", objConn1);
                                objCmd.CommandType = CommandType.Text;

                                await objConn1.OpenAsync();
                                auto_Account = Convert.ToString(objCmd.ExecuteScalar());
                                auto_Account = auto_Account?.PadLeft(6, '0');
                            }
                        }
                        else
                        {
                            var numberOrder = new Random();
                            int number_order = numberOrder.Next(1, 1000000);
                            auto_Account = Convert.ToString(number_order).PadLeft(6, '0');
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure while generating the account number stops with 500. By this
                        // point no PdvCta, PdvCdx or PdvPag row has been written.
                        responseOrder.Msg = "Error al generar autocuenta";
                        responseOrder.Status = 500;
                        _logger.LogCritical(ex, "InsertOrder - order: {order} - {msg} - {ex}-- SessionID: {guid} ip: {ip} path: {path}",
                            orderTicket.Order, responseOrder.Msg, ex.Message, _contextService.Guid, _contextService.Ip, _contextService.Path);
                        return responseOrder;
                    }
                }
                else
                {
                    // Local orders take the account number from their order number: '42' pads to
                    // '000042', and '1234567' keeps only its last six characters, '234567'.
                    auto_Account = orderNumber.PadLeft(6, '0');
                    auto_Account = auto_Account[^6..]; // Últimos 6 dígitos
                }

                // If several client rows carry ClientId, the last row's value is kept. clientId is
                // stored in PdvCta_Cli and PdvCtaTab_Cli and forms the default display name.
                foreach (DataRow plu_row in clientDataTable.Rows)
                {
                    if (plu_row.Table.Columns.Contains("ClientId"))
                    {
                        clientId = Convert.ToString(plu_row["ClientId"]);
                    }
                }

                // The first client's Name is used, with 'Anonimo' when it is blank. clientName
                // stays empty when there is no client at all.
                if (orderTicket.Client != null && orderTicket.Client.Count > 0)
                {
                    if (string.IsNullOrWhiteSpace(orderTicket.Client[0].Name))
                    {
                        clientName = "Anonimo";
                    }
                    else
                    {
                        clientName = orderTicket.Client[0].Name;
                    }
                }

                // Nombre para mostrar en comanda
                if (!isLocalOrder)
                {
                    // The display name is built by precedence. Non-local orders start from prefix
                    // plus client id, e.g. 'WEB' and 'C12' give 'WEB C12'. Local orders start from
                    // the client name. Kiosk, Assist and Voila then override it, and any non-blank
                    // OrderName overrides everything.
                    namePrint = prefix + " " + clientId;
                }
                else
                {
                    namePrint = clientName;
                }

                // Web en sitio solo se imprime el nombre
                if (string.Equals(orderTicket.OrderType, "ORDEN WEB EN SITIO", StringComparison.OrdinalIgnoreCase))
                {
                    namePrint = prefixKiosk + " " + clientName;
                }

                if (string.Equals(orderTicket.OrderType, "ORDEN ASSIST", StringComparison.OrdinalIgnoreCase))
                {
                    namePrint = orderTicket.OrderName;
                }

                if (string.Equals(orderTicket.OrderType, "ORDEN VOILA VOICE", StringComparison.OrdinalIgnoreCase))
                {
                    namePrint = prefixVoila + " " + clientName;
                }

                // consecuencia del nombre del cliente
                if (!string.IsNullOrWhiteSpace(orderTicket.OrderName))
                {
                    // Runs last, so a non-blank OrderName beats every origin-specific name above.
                    namePrint = orderTicket.OrderName;
                }

                // Asegurar rango de la longitud soportado por pdv - vxt
                namePrint = (!string.IsNullOrEmpty(namePrint) && namePrint.Length > 40)
                    ? namePrint.Substring(0, 40)
                    : (namePrint ?? string.Empty);

                // The name is cut to 40 characters first and trimmed second, so the stored
                // PdvCta_NomCta is never longer than 40 and may be shorter.
                namePrint = namePrint.Trim();


                // The terminal number follows OrderType. ORDEN WEB ONLINE keeps the configured Pos
                // but upper-cased, and a non-blank ticket Terminal, applied last, overrides every
                // rule.
                if (string.Equals(orderTicket.OrderType, "ORDEN WEB EN SITIO", StringComparison.OrdinalIgnoreCase))
                {
                    pos_id = posIdForKiosk;
                }
                if (string.Equals(orderTicket.OrderType, "ORDEN WEB ONLINE", StringComparison.OrdinalIgnoreCase))
                {
                    pos_id = pos_id.ToUpper();
                }
                if (string.Equals(orderTicket.OrderType, "ORDEN WEB LOCAL", StringComparison.OrdinalIgnoreCase))
                {
                    pos_id = posIdForLocal;
                }

                if (string.Equals(orderTicket.OrderType, "ORDEN ASSIST", StringComparison.OrdinalIgnoreCase))
                {
                    pos_id = posIdForAssist;
                }

                if (string.Equals(orderTicket.OrderType, "ORDEN VOILA VOICE", StringComparison.OrdinalIgnoreCase))
                {
                    pos_id = posIdForVoila;
                }

                // Nombre de la terminal 
                if (!string.IsNullOrWhiteSpace(orderTicket.Terminal))
                {
                    pos_id = orderTicket.Terminal;
                }

                // terminalName is column 5 of the terminal row. It is stored as the Loc value on
                // the header, every cardex line and every payment line.
                if (_idxPos != null && _idxPos.TryGetValue(pos_id, out var posRow))
                {
                    terminalName = posRow?[5].ToString();
                }

                now = DateTime.Now;
                horaCierre = now.ToString("HH:mm");
                // horaCierre is used only for PdvCta_Hrc, which is written only with payments. An
                // OpenStatus of '1' stores '0' in the StaAbi columns, and any other value stores
                // '1'.
                cta_Abierta = orderTicket.OpenStatus == "1" ? "0" : "1";

                // The stock check runs before any insert and before the marker items are appended.
                // When flag 3 of the product's function string is '1', the quantity may not exceed
                // column 15: for example, 3 requested against 2 in stock returns 400.
                if (plusList != null && plusList.Count > 0)
                {
                    foreach (var plus in orderTicket.Plus)
                    {
                        var plu = plus.Plu ?? "";
                        decimal cantidad = plus.Quantity;
                        int existencias = 0;
                        string funcionesPlu = Strings.StrDup(200, "0");

                        // A PLU missing from _idxPlu keeps an all-'0' function string and zero
                        // stock, so flag 3 is '0' and the stock rule does not apply to it.
                        if (_idxPlu.TryGetValue(plu, out var pluEntry) && pluEntry is not null)
                        {
                            funcionesPlu = (pluEntry[14] as string)!;
                            existencias = (int)pluEntry[15]!;
                        }

                        if (funcionesPlu[3] == '1' && cantidad > existencias)
                        {
                            responseOrder.Msg = "Plu " + plu + " excede cantidad en inventario en linea, " + cantidad + " vs " + existencias;
                            responseOrder.Status = 400;
                            _logger.LogWarning("InsertOrder - order: {order} - {msg} -- SessionID: {guid} ip: {ip} path: {path}",
                                orderTicket.Order, responseOrder.Msg, _contextService.Guid, _contextService.Ip, _contextService.Path);
                            return responseOrder;
                        }
                    }
                }

                decimal sub_Total = 0;
                decimal iva_Total = 0;
                decimal cre = 0;
                decimal cam = 0;
                // Credit and change come from the ticket but are zeroed again further down when
                // payments are not registered.
                cre = orderTicket.Credits;
                cam = orderTicket.Change;
                // Every payment amount is cleared again here. Only the branch below, which sums
                // the payment table, can set them for this order.
                consec = 0;
                propina = 0;
                decPayment1 = 0;
                decPayment2 = 0;
                decPayment3 = 0;
                decPayment4 = 0;
                decPayment5 = 0;
                decPayment6 = 0;
                decPayment7 = 0;
                decPayment8 = 0;
                decPayment9 = 0;

                //AGREGAR PLU DE DESCRIPCIONES
                var pluDescripciones = new PluOrder
                {
                    Plu = "88992",
                    Quantity = 999996,
                    UnitPrice = 0,
                    SubTotal = 0,
                    Tax = 0,
                    TaxTable = "0",
                };
                // Marker item 88992 with quantity 999996 is appended to every order that reaches
                // this point. The cardex loop turns it into a text line naming the order origin,
                // or skips it when no text applies. Its zero SubTotal and Tax leave the totals
                // unchanged.
                orderTicket.Plus.Add(pluDescripciones);

                // Local and kiosk orders get neither the payment-folio markers nor the payment
                // totals. Their PdvCta_91 to PdvCta_99 stay 0 even when PdvPag rows are written
                // for them.
                if (!isLocalOrder && !string.Equals(orderTicket.OrderType, "ORDEN WEB EN SITIO", StringComparison.OrdinalIgnoreCase))
                {
                    // Agregar PLU de Folio Pago
                    if (paymentsId)
                    {
                        // Quantities 999998 and 999999 mark the payment-folio label line and the
                        // transaction-id line that the cardex switch recognises.
                        pluDescripciones = new PluOrder
                        {
                            Plu = "88992",
                            Quantity = 999998,
                            UnitPrice = 0,
                            SubTotal = 0,
                            Tax = 0,
                            TaxTable = "0",
                        };
                        orderTicket.Plus.Add(pluDescripciones);

                        pluDescripciones = new PluOrder
                        {
                            Plu = "88992",
                            Quantity = 999999,
                            UnitPrice = 0,
                            SubTotal = 0,
                            Tax = 0,
                            TaxTable = "0",
                        };
                        orderTicket.Plus.Add(pluDescripciones);
                    }

                    if (payDataTable.Rows.Count > 0)
                    {
                        // For each n from 1 to 9, sums UnitPrice over payment rows whose PLU
                        // starts with '9' followed by n. For example, rows 9101 for 50 and 9105
                        // for 30 give payPlus[1] = 80.
                        for (int i_pay = 1; i_pay <= 9; i_pay++)
                        {
                            var expression = $"Sum(UnitPrice)";
                            var filterExpression = "PLU like '9" + i_pay + "%'";
                            var result = payDataTable.Compute(expression, filterExpression);
                            // Compute returns DBNull when no row matches the filter, which leaves
                            // that slot at 0.
                            if (result is not DBNull)
                            {
                                payPlus[i_pay] += Convert.ToDecimal(result);
                            }
                            else
                            {
                                payPlus[i_pay] += 0;
                            }
                        }

                        // Registrar decimales de pagos
                        decPayment1 = payPlus[1];
                        decPayment2 = payPlus[2];
                        decPayment3 = payPlus[3];
                        decPayment4 = payPlus[4];
                        decPayment5 = payPlus[5];
                        decPayment6 = payPlus[6];
                        decPayment7 = payPlus[7];
                        decPayment8 = payPlus[8];
                        decPayment9 = payPlus[9];
                    }
                }

                // Capturar Plus en calculo de cuenta
                sub_Total += orderTicket.Plus.Sum(plus => plus.SubTotal);
                // Totals are the top-level SubTotal and Tax plus those of every sub-item. The
                // marker items contribute zero.
                iva_Total += orderTicket.Plus.Sum(plus => plus.Tax);

                foreach (var plus in orderTicket.Plus)
                {
                    var subPlus = plus.SubPlus;

                    // Sub-items are added to both totals. The tax-excluded branch below sums only
                    // top-level items.
                    if (subPlus != null && subPlus.Count > 0)
                    {
                        sub_Total += plus.SubPlus!.Sum(plus => plus.SubTotal);
                    }

                    subPlus = plus.SubPlus;
                    if (subPlus != null && subPlus.Count > 0)
                    {
                        iva_Total += plus.SubPlus!.Sum(plus => plus.Tax);
                    }
                }

                // decPdvPrm_Tca is written only to PdvPag_Tca on payment lines.
                decPdvPrm_Iva = 0;
                subTotalCalc = 0;
                ivaCalc = 0;
                decimal decPdvPrm_Tca = 0;

                // If the parameter table has several rows, the last row's values win. Missing
                // columns leave rate 0, vecPdv all zeros and Tca 0.
                foreach (DataRow row_prm in datosTerminal.Rows)
                {
                    if (row_prm.Table.Columns.Contains("PdvPrm_Iva"))
                    {
                        decPdvPrm_Iva = Convert.ToDecimal(row_prm["PdvPrm_Iva"]);
                    }

                    if (row_prm.Table.Columns.Contains("PdvPrm_VecPdv"))
                    {
                        vecPdv = Convert.ToString(row_prm["PdvPrm_VecPdv"])!;
                    }

                    if (row_prm.Table.Columns.Contains("PdvPrm_Tca"))
                    {
                        decPdvPrm_Tca = Convert.ToDecimal(row_prm["PdvPrm_Tca"]);
                    }
                }

                try
                {
                    // A '1' at index 37 means tax is not included in prices. Any other character,
                    // or a string too short to reach index 37, falls back to tax-included.
                    taxInc = (vecPdv.Substring(37, 1) != "1");
                }
                catch (Exception)
                {
                    _logger.LogWarning("InsertOrder - order: {order} - taxInc -- SessionID: {guid} ip: {ip} path: {path}",
                        orderTicket.Order, _contextService.Guid, _contextService.Ip, _contextService.Path);
                    taxInc = true;
                }

                try
                {
                    // With tax-included prices, the net amount is backed out of the gross. For
                    // example, 100 plus 16 tax at a rate of 16 uses 0.16, so subTotalCalc = 116 /
                    // 1.16 = 100 and ivaCalc = 16. The rate stays a fraction afterwards because
                    // the cardex lines reuse it.
                    if (taxInc) // Precios Impuesto Incluido SI/NO
                    {
                        decPdvPrm_Iva /= 100;
                        subTotalCalc = (sub_Total + iva_Total) / (1 + decPdvPrm_Iva); // Calcular sub total
                        ivaCalc = subTotalCalc * decPdvPrm_Iva; // Calcular iva
                    }
                    else
                    {
                        // With tax-excluded prices, the calculated columns are the plain sums of
                        // top-level SubTotal and Tax.
                        decPdvPrm_Iva /= 100;
                        foreach (var plus in orderTicket.Plus)
                        {
                            subTotalCalc += plus.SubTotal;
                            ivaCalc += plus.Tax;
                        }
                        sub_Total += subTotalCalc + ivaCalc;
                    }
                }
                catch (Exception)
                {
                    _logger.LogWarning("InsertOrder - order: {order} - decPdvPrm_Iva -- SessionID: {guid} ip: {ip} path: {path}",
                        orderTicket.Order, _contextService.Guid, _contextService.Ip, _contextService.Path);
                }

                // Sin registro de pagos no importan los pagos
                if (!registerPayment)
                {
                    // Without payment registration, every payment amount, credit, change, tip, and
                    // calculated subtotal and tax goes into the header as zero. The cardex loop
                    // zeroes its per-line calculated values the same way.
                    cre = 0;
                    cam = 0;
                    consec = 0;
                    propina = 0;
                    decPayment1 = 0;
                    decPayment2 = 0;
                    decPayment3 = 0;
                    decPayment4 = 0;
                    decPayment5 = 0;
                    decPayment6 = 0;
                    decPayment7 = 0;
                    decPayment8 = 0;
                    decPayment9 = 0;
                    subTotalCalc = 0;
                    ivaCalc = 0;
                }

                // INFORMACION DE TIPO DE VENTA

                // Detectar la versión correcta de PDV
                var pdvVersion = await ReadBDVersion();

                // pdvVersion, read from the database just above, controls the schema: version 46
                // and above add calculated IEPS and discount columns to PdvCta and an IEPS column
                // to PdvCdx. Column and value lists always grow together, so they stay aligned.
                try
                {
                    string strPdvCuentaTabRegAdd = string.Empty;
                    string strPdvCuentaTabValues = string.Empty;

                    if (pdvVersion >= 46)
                    {
                        strPdvCuentaTabRegAdd = ", PdvCta_IepsCalc, PdvCta_DscCalc";
                        strPdvCuentaTabValues = ", @PdvCta_IepsCalc, @PdvCta_DscCalc";
                    }

                    // The cashier, closing-time and payment-folio columns are listed only when
                    // payments are registered, matching the three parameters added in the same
                    // case.
                    if (registerPayment)
                    {
                        strPdvCuentaTabRegAdd += ", PdvCta_Caj, PdvCta_Hrc, PdvCta_FolTxt";
                        strPdvCuentaTabValues += ", @PdvCta_Caj, @PdvCta_Hrc, @PdvCta_FolTxt";
                    }

                    // The INSERT ends with SELECT SCOPE_IDENTITY(), so ExecuteScalar returns the
                    // new PdvCta identity. Every cardex and payment line then uses it as its
                    // pointer.
                    var strPdvCuentaTab = "INSERT INTO PdvCta (PdvCta_Hor, PdvCta_Fec, PdvCta_Pos, PdvCta_Cta, PdvCta_Per, PdvCta_Not, PdvCta_Abr, " +
                                          "PdvCta_Cla, PdvCta_Cli, PdvCta_Sub, PdvCta_Iva, PdvCta_Cre, PdvCta_Cam, PdvCta_Fol, PdvCta_Loc, PdvCta_Sta, PdvCta_Env, " +
                                          "PdvCta_NomCta, PdvCta_NumImp, PdvCta_TipVxt, PdvCta_StaAbi, PdvCta_Pro, PdvCta_91, PdvCta_92, PdvCta_93, PdvCta_94, PdvCta_95, PdvCta_96, " +
                                          "PdvCta_97, PdvCta_98, PdvCta_99, PdvCta_Dia, PdvCta_Tip, PdvCta_Hom, PdvCta_Fwd, PdvCta_Nota, PdvCta_StaEsEfe, PdvCta_SubCalc, " +
                                          "PdvCta_IvaCalc, PdvCta_StaWeb" + strPdvCuentaTabRegAdd + ")  " +
                                          "VALUES (@PdvCta_Hor, @PdvCta_Fec, @PdvCta_Pos, @PdvCta_Cta, @PdvCta_Per, @PdvCta_Not, @PdvCta_Abr, @PdvCta_Cla, @PdvCta_Cli, @PdvCta_Sub, @PdvCta_Iva," +
                                          "@PdvCta_Cre, @PdvCta_Cam, @PdvCta_Fol, @PdvCta_Loc, @PdvCta_Sta, @PdvCta_Env, @PdvCta_NomCta, @PdvCta_NumImp, @PdvCta_TipVxt, @PdvCta_StaAbi, @PdvCta_Pro, @PdvCta_91, " +
                                          "@PdvCta_92, @PdvCta_93, @PdvCta_94, @PdvCta_95, @PdvCta_96, @PdvCta_97, @PdvCta_98, @PdvCta_99,  @PdvCta_Dia, " +
                                          "@PdvCta_Tip, @PdvCta_Hom, @PdvCta_Fwd, @PdvCta_Nota, @PdvCta_StaEsEfe, @PdvCta_SubCalc, @PdvCta_IvaCalc, @PdvCta_StaWeb" + strPdvCuentaTabValues + "); " +
                                          "SELECT SCOPE_IDENTITY() ;";

                    // When test_Env is false, no header is written and con stays 0. Con is
                    // returned with that value.
                    if (test_Env)
                    {
                        await using var objConn = new SqlConnection(msSqlConn);
                        await using var pdvCtaCmd = new SqlCommand();
                        pdvCtaCmd.Connection = objConn;
                        pdvCtaCmd.CommandType = CommandType.Text;
                        pdvCtaCmd.CommandText = strPdvCuentaTab;
                        pdvCtaCmd.Parameters.Add("@PdvCta_Hor", SqlDbType.Char).Value = fechaString;
                        pdvCtaCmd.Parameters.Add("@PdvCta_Fec", SqlDbType.DateTime).Value = fecha;
                        pdvCtaCmd.Parameters.Add("@PdvCta_Pos", SqlDbType.Char).Value = pos_id;
                        pdvCtaCmd.Parameters.Add("@PdvCta_Cta", SqlDbType.Char).Value = auto_Account;
                        pdvCtaCmd.Parameters.Add("@PdvCta_Per", SqlDbType.Int).Value = 1;
                        pdvCtaCmd.Parameters.Add("@PdvCta_Not", SqlDbType.Int).Value = 1;
                        pdvCtaCmd.Parameters.Add("@PdvCta_Abr", SqlDbType.Char).Value = serverId;
                        pdvCtaCmd.Parameters.Add("@PdvCta_Cla", SqlDbType.Char).Value = stationId_Station;
                        pdvCtaCmd.Parameters.Add("@PdvCta_Cli", SqlDbType.Char).Value = clientId;
                        pdvCtaCmd.Parameters.Add("@PdvCta_Sub", SqlDbType.Decimal).Value = sub_Total;
                        pdvCtaCmd.Parameters.Add("@PdvCta_Iva", SqlDbType.Decimal).Value = iva_Total;
                        pdvCtaCmd.Parameters.Add("@PdvCta_Cre", SqlDbType.Decimal).Value = cre;
                        pdvCtaCmd.Parameters.Add("@PdvCta_Cam", SqlDbType.Decimal).Value = cam;
                        pdvCtaCmd.Parameters.Add("@PdvCta_Fol", SqlDbType.Int).Value = consec;
                        pdvCtaCmd.Parameters.Add("@PdvCta_Loc", SqlDbType.Char).Value = terminalName;
                        pdvCtaCmd.Parameters.Add("@PdvCta_Sta", SqlDbType.Char).Value = "0";
                        pdvCtaCmd.Parameters.Add("@PdvCta_Env", SqlDbType.Int).Value = 1;
                        pdvCtaCmd.Parameters.Add("@PdvCta_NomCta", SqlDbType.Char).Value = namePrint;
                        pdvCtaCmd.Parameters.Add("@PdvCta_NumImp", SqlDbType.Int).Value = "0";
                        pdvCtaCmd.Parameters.Add("@PdvCta_TipVxt", SqlDbType.Char).Value = vxt_SalesType;
                        pdvCtaCmd.Parameters.Add("@PdvCta_StaAbi", SqlDbType.Char).Value = cta_Abierta;
                        pdvCtaCmd.Parameters.Add("@PdvCta_Pro", SqlDbType.Decimal).Value = propina;
                        pdvCtaCmd.Parameters.Add("@PdvCta_91", SqlDbType.Decimal).Value = decPayment1;
                        pdvCtaCmd.Parameters.Add("@PdvCta_92", SqlDbType.Decimal).Value = decPayment2;
                        pdvCtaCmd.Parameters.Add("@PdvCta_93", SqlDbType.Decimal).Value = decPayment3;
                        pdvCtaCmd.Parameters.Add("@PdvCta_94", SqlDbType.Decimal).Value = decPayment4;
                        pdvCtaCmd.Parameters.Add("@PdvCta_95", SqlDbType.Decimal).Value = decPayment5;
                        pdvCtaCmd.Parameters.Add("@PdvCta_96", SqlDbType.Decimal).Value = decPayment6;
                        pdvCtaCmd.Parameters.Add("@PdvCta_97", SqlDbType.Decimal).Value = decPayment7;
                        pdvCtaCmd.Parameters.Add("@PdvCta_98", SqlDbType.Decimal).Value = decPayment8;
                        pdvCtaCmd.Parameters.Add("@PdvCta_99", SqlDbType.Decimal).Value = decPayment9;
                        pdvCtaCmd.Parameters.Add("@PdvCta_Dia", SqlDbType.Int).Value = day;
                        pdvCtaCmd.Parameters.Add("@PdvCta_Tip", SqlDbType.Int).Value = sales;
                        pdvCtaCmd.Parameters.Add("@PdvCta_Hom", SqlDbType.Int).Value = 1;
                        pdvCtaCmd.Parameters.Add("@PdvCta_Fwd", SqlDbType.Char).Value = "0";
                        pdvCtaCmd.Parameters.Add("@PdvCta_Nota", SqlDbType.Char).Value = "1";
                        pdvCtaCmd.Parameters.Add("@PdvCta_StaEsEfe", SqlDbType.Char).Value = "0";
                        pdvCtaCmd.Parameters.Add("@PdvCta_NumPro", SqlDbType.Char).Value = "";
                        pdvCtaCmd.Parameters.Add("@PdvCta_SubCalc", SqlDbType.Decimal).Value = subTotalCalc;
                        pdvCtaCmd.Parameters.Add("@PdvCta_IvaCalc", SqlDbType.Decimal).Value = ivaCalc;
                        // Carries the web status chosen above, e.g. the kiosk no-routing status
                        // for a kiosk order that will not be routed.
                        pdvCtaCmd.Parameters.Add("@PdvCta_StaWeb", SqlDbType.Int).Value = con_status_web;
                        if (registerPayment)
                        {
                            pdvCtaCmd.Parameters.Add("@PdvCta_FolTxt", SqlDbType.Char).Value = folio_Account;
                            pdvCtaCmd.Parameters.Add("@PdvCta_Hrc", SqlDbType.Char).Value = horaCierre;
                            pdvCtaCmd.Parameters.Add("@PdvCta_Caj", SqlDbType.Char).Value = cashierId;
                        }

                        if (pdvVersion >= 46)
                        {
                            // PdvCta_SalCer, PdvCta_PagCer, PdvCta_SalPun, PdvCta_StaMan, PdvCta_IepsCalc
                            pdvCtaCmd.Parameters.Add("@PdvCta_SalCer", SqlDbType.Decimal).Value = 0; // @PdvCta_SalCer
                            pdvCtaCmd.Parameters.Add("@PdvCta_PagCer", SqlDbType.Decimal).Value = 0; // @PdvCta_PagCer
                            pdvCtaCmd.Parameters.Add("@PdvCta_SalPun", SqlDbType.Decimal).Value = 0; // @PdvCta_SalPun
                            pdvCtaCmd.Parameters.Add("@PdvCta_StaMan", SqlDbType.Int).Value = 0; // @PdvCta_StaMan
                            pdvCtaCmd.Parameters.Add("@PdvCta_IepsCalc", SqlDbType.Decimal).Value = 0; // @PdvCta_IepsCalc
                            pdvCtaCmd.Parameters.Add("@PdvCta_DscCalc", SqlDbType.Decimal).Value = 0; // @PdvCta_DscCalc
                        }

                        await objConn.OpenAsync();
                        // SCOPE_IDENTITY returns a numeric value, which Convert.ToInt32 turns into
                        // the int pointer con.
                        con = Convert.ToInt32(pdvCtaCmd.ExecuteScalar());
                        pdvCtaCmd.Parameters.Clear();
                    }
                }
                catch (Exception ex)
                {
                    // A failure writing the header stops with 500 before any line, payment or
                    // kitchen row is inserted.
                    responseOrder.Msg = "Error al capturar cuenta";
                    responseOrder.Status = 500;
                    _logger.LogCritical(ex, "InsertOrder 0 - order: {order} - {msg} - {ex} -- SessionID: {guid} ip: {ip} path: {path}",
                        orderTicket.Order, responseOrder.Msg, ex.Message, _contextService.Guid, _contextService.Ip, _contextService.Path);
                    return responseOrder;
                }


                // FIN DE INFORMACION DE TIPO DE VENTA
                // INFORMACION DE LOS PLUS A CARDEX
                try
                {
                    string strPdvCdxTab;

                    string pdvCdxIeps = string.Empty;
                    string pdvCdxValuesIeps = string.Empty;

                    // The IEPS column and value are added as a pair, so the statement works with
                    // both database versions.
                    if (pdvVersion >= 46)
                    {
                        pdvCdxIeps = ", PdvCdx_IepsCalc";
                        pdvCdxValuesIeps = ", @PdvCdx_IepsCalc";
                    }

                    // One statement text serves products, modifiers, product comments, marker
                    // lines and the order comment; only the parameter values differ.
                    strPdvCdxTab = "INSERT INTO PdvCdx (PdvCdx_Ptr, PdvCdx_Hor, PdvCdx_Fec, PdvCdx_Pos, PdvCdx_Cta, PdvCdx_Not, PdvCdx_StaEnv, PdvCdx_Can, PdvCdx_Uni, PdvCdx_Sub, PdvCdx_Vod, " +
                                   "PdvCdx_GteCanc,PdvCdx_HorCanc, PdvCdx_Plu, PdvCdx_Iva, PdvCdx_Abr, PdvCdx_Ord, PdvCdx_Loc, PdvCdx_Mca, Pdvcdx_Reo, PdvCdx_NomL, PdvCdx_NomC, PdvCdx_VodImp," +
                                   "PdvCdx_StaAbi, PdvCdx_Fwd,PdvCdx_Bono, PdvCdx_StaCort, PdvCdx_TabIva, PdvCdx_SubCalc, PdvCdx_IvaCalc, PdvCdx_DscCalc, PdvCdx_DscPlu, PdvCdx_AutDsc" + pdvCdxIeps + ")" +

                                   "VALUES (@PdvCdx_Ptr, @PdvCdx_Hor, @PdvCdx_Fec, @PdvCdx_Pos, @PdvCdx_Cta, @PdvCdx_Not, @PdvCdx_StaEnv, @PdvCdx_Can, @PdvCdx_Uni, @PdvCdx_Sub, @PdvCdx_Vod, " +
                                   "@PdvCdx_GteCanc,@PdvCdx_HorCanc, @PdvCdx_Plu, @PdvCdx_Iva, @PdvCdx_Abr, @PdvCdx_Ord, @PdvCdx_Loc, @PdvCdx_Mca, @PdvCdx_Reo, @PdvCdx_NomL, @PdvCdx_NomC, @PdvCdx_VodImp, @PdvCdx_StaAbi," +
                                   "@PdvCdx_Fwd, @PdvCdx_Bono, @PdvCdx_StaCort, @PdvCdx_TabIva, @PdvCdx_SubCalc, @PdvCdx_IvaCalc, @PdvCdx_DscCalc, @PdvCdx_DscPlu, @PdvCdx_AutDsc" + pdvCdxValuesIeps + ");";

                    if (test_Env)
                    {
                        // All cardex rows share one open connection and one SqlCommand.
                        // Parameters.Clear after each execute is needed because adding the same
                        // names again would make the next execute fail.
                        await using var objConn = new SqlConnection(msSqlConn);
                        await using var objCmd = new SqlCommand();

                        await objConn.OpenAsync();

                        // Iterates orderTicket.Plus, which now also holds the 88992 marker items
                        // appended above.
                        if (plusList != null && plusList.Count > 0)
                        {
                            foreach (var plus in orderTicket.Plus)
                            {
                                string plu = plus.Plu ?? "";
                                decimal cant = plus.Quantity;
                                decimal uni_Pr = plus.UnitPrice;
                                decimal importe = plus.SubTotal;
                                decimal iva = plus.Tax;
                                string tabIva = plus.TaxTable!;
                                string comments = plus.Description!;
                                decimal zero = 0;

                                if (cant != zero)
                                {
                                    uni_Pr += zero / cant;
                                }

                                // Each line's calculated net and tax use the same back-out as the
                                // header. For example, importe 50 with iva 8 at rate 0.16 gives
                                // subTotCord = 58 / 1.16 = 50 and ivaCord = 8. Both become 0 when
                                // payments are not registered.
                                decimal subTotCord = (importe + iva) / (1 + decPdvPrm_Iva);
                                decimal ivaCord = subTotCord * decPdvPrm_Iva;
                                if (!registerPayment)
                                {
                                    ivaCord = 0;
                                    subTotCord = 0;
                                }

                                // The long name is column 1 and the second name column 2 of the
                                // product row. A PLU not in _idxPlu gets empty names and an
                                // all-'0' function string.
                                string prod_Name = plu != null && _idxPlu.TryGetValue(plu, out var pluRow) ? Convert.ToString(pluRow?[1])! : "";
                                string name2 = plu != null && _idxPlu.TryGetValue(plu, out pluRow) ? Convert.ToString(pluRow?[2])! : "";
                                string funcionesPlu = plu != null && _idxPlu.TryGetValue(plu, out pluRow) ? Convert.ToString(pluRow?[14])! : Strings.StrDup(200, "0");

                                // The second name replaces the long name when the long name
                                // contains ';', starts with '888', or any of function flags 21,
                                // 29, 39 or 40 is '1'. Flag 101 is checked only when the function
                                // string is longer than 100 characters.
                                if (funcionesPlu != null && funcionesPlu.Length > 100)
                                {
                                    if (prod_Name != null && (prod_Name.Contains(';') ||
                                                              funcionesPlu[21] == '1' ||
                                                              funcionesPlu[29] == '1' ||
                                                              funcionesPlu[39] == '1' ||
                                                              funcionesPlu[40] == '1' ||
                                                              funcionesPlu[101] == '1' ||
                                                              prod_Name.StartsWith("888")))
                                    {
                                        prod_Name = name2;
                                    }
                                }
                                else if (funcionesPlu != null && prod_Name != null)
                                {
                                    if (prod_Name.Contains(';') ||
                                        funcionesPlu[21] == '1' ||
                                        funcionesPlu[29] == '1' ||
                                        funcionesPlu[39] == '1' ||
                                        funcionesPlu[40] == '1' ||
                                        prod_Name.StartsWith("888"))
                                    {
                                        prod_Name = name2;
                                    }
                                }

                                // A non-blank item description replaces both names. PdvCdx_NomL
                                // and the 40-character PdvCdx_NomC then show the ticket's text
                                // instead of the catalogue names.
                                if (!string.IsNullOrWhiteSpace(comments))
                                {
                                    prod_Name = comments;
                                    name2 = comments;
                                }

                                // Insert stays true for real products. Marker lines set it to
                                // false, so their PdvCdx_NomC is written as NULL.
                                bool Insert = true;

                                // Comentarios de producto
                                string comments2 = Strings.StrDup(200, "0");

                                // comments2 is the product's function string again. Its flag 3
                                // decides whether online stock is updated after this line's
                                // insert.
                                if (_idxPlu.TryGetValue(plu, out pluRow) && pluRow is not null)
                                {
                                    comments2 = (pluRow[14] as string)!;
                                }

                                // comments1 is the origin text for the 999996 marker. For example,
                                // prefix 'WEB' and order 'A1' give '*Orden WEB: A1 - ' plus the
                                // payment identifier on online orders. Assist and unlisted types
                                // leave it empty.
                                string comments1 = string.Empty;
                                if (string.Equals(orderTicket.OrderType, "ORDEN WEB EN SITIO", StringComparison.OrdinalIgnoreCase))
                                {
                                    comments1 = "*Orden " + prefixKiosk + ": " + orderTicket.Order;
                                }
                                else if (string.Equals(orderTicket.OrderType, "ORDEN WEB ONLINE", StringComparison.OrdinalIgnoreCase))
                                {
                                    comments1 = "*Orden " + prefix + ": " + orderTicket.Order + " - " + orderTicket.PaymentIdentifierString;
                                }
                                else if (string.Equals(orderTicket.OrderType, "ORDEN WEB LOCAL", StringComparison.OrdinalIgnoreCase))
                                {
                                    if (orderTicket.PaymentIdentifierString != null)
                                        comments1 = "*Orden " + prefixLocal + ": " + orderTicket.Order + " - " + orderTicket.PaymentIdentifierString;
                                    else
                                        comments1 = "*Orden " + prefixLocal + ": " + orderTicket.Order + " - " + orderTicket.PaymentIdentifierString;
                                }
                                else if (string.Equals(orderTicket.OrderType, "ORDEN VOILA VOICE", StringComparison.OrdinalIgnoreCase))
                                {
                                    comments1 = "*Orden " + prefixVoila + ": " + orderTicket.Order;
                                }

                                // Marker lines become zero-amount text rows. Quantity 999996 uses
                                // the origin text, 999998 the label '*Folio Pago:', 999999 an
                                // asterisk plus PaymentTransactionId, and any other quantity the
                                // product name.
                                if (plu == "88992")
                                {
                                    switch (cant)
                                    {
                                        case 999996:
                                            break;
                                        case 999998:
                                            comments1 = "*Folio Pago:";
                                            break;
                                        case 999999:
                                            comments1 = "*" + orderTicket.PaymentTransactionId;
                                            break;
                                        default:
                                            comments1 = prod_Name;
                                            break;
                                    }

                                    // The marker text becomes the long name, and every amount and
                                    // the tax table are cleared, so the row carries text only.
                                    prod_Name = comments1;
                                    cant = 0;
                                    iva = 0;
                                    ivaCord = 0;
                                    importe = 0;
                                    subTotCord = 0;
                                    uni_Pr = 0;
                                    tabIva = "0";

                                    // A blank marker text skips the row entirely, so an Assist
                                    // order, which has no origin text, writes no 999996 line.
                                    Insert = false;
                                    if (string.IsNullOrWhiteSpace(prod_Name))
                                    {
                                        continue;
                                    }
                                }

                                objCmd.Connection = objConn;
                                objCmd.CommandType = CommandType.Text;
                                objCmd.CommandText = strPdvCdxTab;
                                // PdvCdx_Ptr links each line to the header identity. Lines and
                                // header share the test_Env check, so lines are never written
                                // without a header.
                                objCmd.Parameters.Add("@PdvCdx_Ptr", SqlDbType.Int).Value = con;
                                objCmd.Parameters.Add("@PdvCdx_Hor", SqlDbType.Char).Value = fechaString;
                                objCmd.Parameters.Add("@PdvCdx_Fec", SqlDbType.DateTime).Value = fecha;
                                objCmd.Parameters.Add("@PdvCdx_Pos", SqlDbType.Char).Value = pos_id;
                                objCmd.Parameters.Add("@PdvCdx_Cta", SqlDbType.Char).Value = auto_Account;
                                objCmd.Parameters.Add("@PdvCdx_Not", SqlDbType.Int).Value = 1;
                                objCmd.Parameters.Add("@PdvCdx_StaEnv", SqlDbType.Char).Value = stationId_Order;
                                objCmd.Parameters.Add("@PdvCdx_Can", SqlDbType.Decimal).Value = cant;
                                objCmd.Parameters.Add("@PdvCdx_Uni", SqlDbType.Decimal).Value = uni_Pr;
                                objCmd.Parameters.Add("@PdvCdx_Sub", SqlDbType.Decimal).Value = importe;
                                objCmd.Parameters.Add("@PdvCdx_Vod", SqlDbType.Char).Value = ".";
                                objCmd.Parameters.Add("@PdvCdx_GteCanc", SqlDbType.Char).Value = ".";
                                objCmd.Parameters.Add("@PdvCdx_HorCanc", SqlDbType.Char).Value = ".";
                                objCmd.Parameters.Add("@PdvCdx_Plu", SqlDbType.Char).Value = plu;
                                objCmd.Parameters.Add("@PdvCdx_Iva", SqlDbType.Decimal).Value = iva;
                                objCmd.Parameters.Add("@PdvCdx_Abr", SqlDbType.Char).Value = serverId;
                                objCmd.Parameters.Add("@PdvCdx_Ord", SqlDbType.Char).Value = serverId;
                                objCmd.Parameters.Add("@PdvCdx_Loc", SqlDbType.Char).Value = terminalName;
                                objCmd.Parameters.Add("@PdvCdx_Mca", SqlDbType.Char).Value = ".";
                                objCmd.Parameters.Add("@Pdvcdx_Reo", SqlDbType.Char).Value = "1";
                                objCmd.Parameters.Add("@PdvCdx_NomL", SqlDbType.Text).Value = prod_Name;
                                objCmd.Parameters.Add("@PdvCdx_VodImp", SqlDbType.Char).Value = "0";
                                objCmd.Parameters.Add("@PdvCdx_StaAbi", SqlDbType.Char).Value = cta_Abierta;
                                objCmd.Parameters.Add("@PdvCdx_Fwd", SqlDbType.Char).Value = "0";
                                objCmd.Parameters.Add("@PdvCdx_Bono", SqlDbType.Decimal).Value = 0;
                                objCmd.Parameters.Add("@PdvCdx_StaCort", SqlDbType.Char).Value = "0";
                                objCmd.Parameters.Add("@PdvCdx_TabIva", SqlDbType.Char).Value = tabIva;
                                objCmd.Parameters.Add("@PdvCdx_SubCalc", SqlDbType.Decimal).Value = subTotCord;
                                objCmd.Parameters.Add("@PdvCdx_IvaCalc", SqlDbType.Decimal).Value = ivaCord;
                                objCmd.Parameters.Add("@PdvCdx_DscCalc", SqlDbType.Decimal).Value = 0;
                                objCmd.Parameters.Add("@PdvCdx_DscPlu", SqlDbType.Int).Value = 0;
                                objCmd.Parameters.Add("@PdvCdx_AutDsc", SqlDbType.Char).Value = DBNull.Value;
                                // NomC is the second name cut to 40 characters, e.g. a
                                // 52-character description keeps only its first 40.
                                string commentes_Path;
                                if (string.IsNullOrEmpty(name2) || name2.Length <= 40)
                                {
                                    commentes_Path = name2 ?? string.Empty;
                                }
                                else
                                {
                                    commentes_Path = name2.Substring(0, 40);
                                }

                                // Real products store the short name in NomC, while marker lines
                                // store NULL there.
                                if (Insert)
                                {
                                    objCmd.Parameters.Add("@PdvCdx_NomC", SqlDbType.Text).Value = commentes_Path;
                                }
                                else
                                {
                                    objCmd.Parameters.Add("@PdvCdx_NomC", SqlDbType.Text).Value = DBNull.Value;
                                }

                                if (pdvVersion >= 46)
                                {
                                    objCmd.Parameters.Add("@PdvCdx_IepsCalc", SqlDbType.Decimal).Value = 0;
                                }

                                // Each line is a separate command and no transaction is used here.
                                // A failure partway through leaves earlier lines of this order in
                                // the table when the catch returns 500.
                                objCmd.ExecuteNonQuery();
                                objCmd.Parameters.Clear();

                                // When flag 3 is '1', UpdatePluInv adjusts the product's online
                                // stock by the line quantity after the line is inserted. A false
                                // result stops the order with 500.
                                if (comments2?.Substring(3, 1) == "1")
                                {
                                    bool itemRealUpdated = await UpdatePluInv(plu, cant);
                                    if (itemRealUpdated == false)
                                    {
                                        responseOrder.Msg = "Error al actualizar inventario en linea de plu " + plu + " " + cant.ToString();
                                        responseOrder.Status = 500;
                                        _logger.LogCritical("InsertOrder 1 - order: {order} - {msg} -- SessionID: {guid} ip: {ip} path: {path}",
                                            orderTicket.Order, responseOrder.Msg, _contextService.Guid, _contextService.Ip, _contextService.Path);
                                        return responseOrder;
                                    }
                                }

                                // Modifier lines are written right after their product. Their
                                // amounts come from the modifier itself, and they go through
                                // neither the stock check nor the inventory update.
                                if (plus.SubPlus != null && plus.SubPlus.Count > 0)
                                {
                                    foreach (var subPlus in plus.SubPlus)
                                    {
                                        // A blank modifier PLU is stored as 88990, the same code
                                        // used for comment lines.
                                        plu = subPlus.Plu;
                                        if (string.IsNullOrWhiteSpace(plu))
                                        {
                                            plu = "88990";
                                        }

                                        comments = subPlus.Description;
                                        if (!string.IsNullOrWhiteSpace(comments))
                                        {
                                            prod_Name = comments;
                                            name2 = comments;
                                        }
                                        else
                                        {
                                            prod_Name = _idxPlu.TryGetValue(plu, out pluRow) ? Convert.ToString(pluRow?[1])! : string.Empty;
                                            name2 = _idxPlu.TryGetValue(plu, out pluRow) ? Convert.ToString(pluRow?[2])! : string.Empty;
                                        }

                                        // Names are indented by three spaces so modifiers print
                                        // under their product. The 40-character cut then counts
                                        // those spaces.
                                        name2 = "   " + name2;
                                        prod_Name = "   " + prod_Name;

                                        cant = subPlus.Quantity;
                                        uni_Pr = subPlus.UnitPrice;
                                        importe = subPlus.SubTotal;
                                        iva = subPlus.Tax;
                                        tabIva = subPlus.TaxTable ?? "0";
                                        // Same back-out as the product line, applied to the
                                        // modifier's own amount and tax.
                                        subTotCord = (importe + iva) / (1 + decPdvPrm_Iva);
                                        ivaCord = subTotCord * decPdvPrm_Iva;
                                        if (!registerPayment)
                                        {
                                            ivaCord = 0;
                                            subTotCord = 0;
                                        }

                                        string commentes_Path2;
                                        if (string.IsNullOrEmpty(name2) || name2.Length <= 40)
                                        {
                                            commentes_Path2 = name2 ?? string.Empty;
                                        }
                                        else
                                        {
                                            commentes_Path2 = name2.Substring(0, 40);
                                        }

                                        string commentes_Path1 = commentes_Path2;
                                        objCmd.Connection = objConn;
                                        objCmd.CommandType = CommandType.Text;
                                        objCmd.CommandText = strPdvCdxTab;
                                        objCmd.Parameters.Add("@PdvCdx_Ptr", SqlDbType.Int).Value = con;
                                        objCmd.Parameters.Add("@PdvCdx_Hor", SqlDbType.Char).Value = fechaString;
                                        objCmd.Parameters.Add("@PdvCdx_Fec", SqlDbType.DateTime).Value = fecha;
                                        objCmd.Parameters.Add("@PdvCdx_Pos", SqlDbType.Char).Value = pos_id;
                                        objCmd.Parameters.Add("@PdvCdx_Cta", SqlDbType.Char).Value = auto_Account;
                                        objCmd.Parameters.Add("@PdvCdx_Not", SqlDbType.Int).Value = 1;
                                        objCmd.Parameters.Add("@PdvCdx_StaEnv", SqlDbType.Char).Value = stationId_Order;
                                        objCmd.Parameters.Add("@PdvCdx_Can", SqlDbType.Decimal).Value = cant;
                                        objCmd.Parameters.Add("@PdvCdx_Uni", SqlDbType.Decimal).Value = uni_Pr;
                                        objCmd.Parameters.Add("@PdvCdx_Sub", SqlDbType.Decimal).Value = importe;
                                        objCmd.Parameters.Add("@PdvCdx_Vod", SqlDbType.Char).Value = ".";
                                        objCmd.Parameters.Add("@PdvCdx_GteCanc", SqlDbType.Char).Value = ".";
                                        objCmd.Parameters.Add("@PdvCdx_HorCanc", SqlDbType.Char).Value = ".";
                                        objCmd.Parameters.Add("@PdvCdx_Plu", SqlDbType.Char).Value = plu;
                                        objCmd.Parameters.Add("@PdvCdx_Iva", SqlDbType.Decimal).Value = iva;
                                        objCmd.Parameters.Add("@PdvCdx_Abr", SqlDbType.Char).Value = serverId;
                                        objCmd.Parameters.Add("@PdvCdx_Ord", SqlDbType.Char).Value = serverId;
                                        objCmd.Parameters.Add("@PdvCdx_Loc", SqlDbType.Char).Value = terminalName;
                                        objCmd.Parameters.Add("@PdvCdx_Mca", SqlDbType.Char).Value = ".";
                                        objCmd.Parameters.Add("@Pdvcdx_Reo", SqlDbType.Char).Value = "1";
                                        objCmd.Parameters.Add("@PdvCdx_NomL", SqlDbType.Text).Value = prod_Name;
                                        objCmd.Parameters.Add("@PdvCdx_NomC", SqlDbType.Text).Value = commentes_Path1;
                                        objCmd.Parameters.Add("@PdvCdx_VodImp", SqlDbType.Char).Value = "0";
                                        objCmd.Parameters.Add("@PdvCdx_StaAbi", SqlDbType.Char).Value = cta_Abierta;
                                        objCmd.Parameters.Add("@PdvCdx_Fwd", SqlDbType.Char).Value = "0";
                                        objCmd.Parameters.Add("@PdvCdx_Bono", SqlDbType.Decimal).Value = 0;
                                        objCmd.Parameters.Add("@PdvCdx_StaCort", SqlDbType.Char).Value = "0";
                                        objCmd.Parameters.Add("@PdvCdx_TabIva", SqlDbType.Char).Value = tabIva;
                                        objCmd.Parameters.Add("@PdvCdx_SubCalc", SqlDbType.Decimal).Value = subTotCord;
                                        objCmd.Parameters.Add("@PdvCdx_IvaCalc", SqlDbType.Decimal).Value = ivaCord;
                                        objCmd.Parameters.Add("@PdvCdx_DscCalc", SqlDbType.Decimal).Value = 0;
                                        objCmd.Parameters.Add("@PdvCdx_DscPlu", SqlDbType.Int).Value = 0;
                                        objCmd.Parameters.Add("@PdvCdx_AutDsc", SqlDbType.Char).Value = DBNull.Value;
                                        if (pdvVersion >= 46)
                                        {
                                            objCmd.Parameters.Add("@PdvCdx_IepsCalc", SqlDbType.Decimal).Value = 0;
                                        }

                                        objCmd.ExecuteNonQuery();
                                        objCmd.Parameters.Clear();
                                    }
                                }

                                // Comentario de producto
                                if (plus.Comments != null && plus.Comments != "")
                                {
                                    // A product comment becomes a zero-amount 88990 line, indented
                                    // by three spaces and written after that product's modifiers.
                                    plu = "88990";
                                    name2 = "   " + plus.Comments;
                                    prod_Name = "   " + plus.Comments;
                                    string commentes_Path3;
                                    if (string.IsNullOrEmpty(name2) || name2.Length <= 40)
                                    {
                                        commentes_Path3 = name2 ?? string.Empty;
                                    }
                                    else
                                    {
                                        commentes_Path3 = name2.Substring(0, 40);
                                    }

                                    objCmd.Connection = objConn;
                                    objCmd.CommandType = CommandType.Text;
                                    objCmd.CommandText = strPdvCdxTab;
                                    objCmd.Parameters.Add("@PdvCdx_Ptr", SqlDbType.Int).Value = con;
                                    objCmd.Parameters.Add("@PdvCdx_Hor", SqlDbType.Char).Value = fechaString;
                                    objCmd.Parameters.Add("@PdvCdx_Fec", SqlDbType.DateTime).Value = fecha;
                                    objCmd.Parameters.Add("@PdvCdx_Pos", SqlDbType.Char).Value = pos_id;
                                    objCmd.Parameters.Add("@PdvCdx_Cta", SqlDbType.Char).Value = auto_Account;
                                    objCmd.Parameters.Add("@PdvCdx_Not", SqlDbType.Int).Value = 1;
                                    objCmd.Parameters.Add("@PdvCdx_StaEnv", SqlDbType.Char).Value = stationId_Order;
                                    objCmd.Parameters.Add("@PdvCdx_Can", SqlDbType.Decimal).Value = 0;
                                    objCmd.Parameters.Add("@PdvCdx_Uni", SqlDbType.Decimal).Value = 0;
                                    objCmd.Parameters.Add("@PdvCdx_Sub", SqlDbType.Decimal).Value = 0;
                                    objCmd.Parameters.Add("@PdvCdx_Vod", SqlDbType.Char).Value = ".";
                                    objCmd.Parameters.Add("@PdvCdx_GteCanc", SqlDbType.Char).Value = ".";
                                    objCmd.Parameters.Add("@PdvCdx_HorCanc", SqlDbType.Char).Value = ".";
                                    objCmd.Parameters.Add("@PdvCdx_Plu", SqlDbType.Char).Value = plu;
                                    objCmd.Parameters.Add("@PdvCdx_Iva", SqlDbType.Decimal).Value = 0;
                                    objCmd.Parameters.Add("@PdvCdx_Abr", SqlDbType.Char).Value = serverId;
                                    objCmd.Parameters.Add("@PdvCdx_Ord", SqlDbType.Char).Value = serverId;
                                    objCmd.Parameters.Add("@PdvCdx_Loc", SqlDbType.Char).Value = terminalName;
                                    objCmd.Parameters.Add("@PdvCdx_Mca", SqlDbType.Char).Value = ".";
                                    objCmd.Parameters.Add("@Pdvcdx_Reo", SqlDbType.Char).Value = "1";
                                    objCmd.Parameters.Add("@PdvCdx_NomL", SqlDbType.Text).Value = prod_Name;
                                    objCmd.Parameters.Add("@PdvCdx_NomC", SqlDbType.Text).Value = commentes_Path3;
                                    objCmd.Parameters.Add("@PdvCdx_VodImp", SqlDbType.Char).Value = "0";
                                    objCmd.Parameters.Add("@PdvCdx_StaAbi", SqlDbType.Char).Value = cta_Abierta;
                                    objCmd.Parameters.Add("@PdvCdx_Fwd", SqlDbType.Char).Value = "0";
                                    objCmd.Parameters.Add("@PdvCdx_Bono", SqlDbType.Decimal).Value = 0;
                                    objCmd.Parameters.Add("@PdvCdx_StaCort", SqlDbType.Char).Value = "0";
                                    objCmd.Parameters.Add("@PdvCdx_TabIva", SqlDbType.Char).Value = "0";
                                    objCmd.Parameters.Add("@PdvCdx_SubCalc", SqlDbType.Decimal).Value = 0;
                                    objCmd.Parameters.Add("@PdvCdx_IvaCalc", SqlDbType.Decimal).Value = 0;
                                    objCmd.Parameters.Add("@PdvCdx_DscCalc", SqlDbType.Decimal).Value = 0;
                                    objCmd.Parameters.Add("@PdvCdx_DscPlu", SqlDbType.Int).Value = 0;
                                    objCmd.Parameters.Add("@PdvCdx_AutDsc", SqlDbType.Char).Value = DBNull.Value;
                                    if (pdvVersion >= 46)
                                    {
                                        objCmd.Parameters.Add("@PdvCdx_IepsCalc", SqlDbType.Decimal).Value = 0;
                                    }

                                    objCmd.ExecuteNonQuery();
                                    objCmd.Parameters.Clear();
                                }
                            }
                        }

                        // The order comment is written once, after all items, as a zero-amount
                        // 88990 line. NomL carries the full indented text and NomC only its first
                        // 40 characters.
                        if (!string.IsNullOrEmpty(orderTicket.OrderComments))
                        {
                            var plu = "88990";
                            var prod_Name = "   " + orderTicket.OrderComments;
                            var name2 = "   " + orderTicket.OrderComments;
                            string commentes_Path;
                            if (string.IsNullOrEmpty(prod_Name) || prod_Name.Length <= 40)
                            {
                                commentes_Path = prod_Name ?? string.Empty;
                            }
                            else
                            {
                                commentes_Path = prod_Name.Substring(0, 40);
                            }

                            string commentes_Path1 = commentes_Path;
                            objCmd.Connection = objConn;
                            objCmd.CommandType = CommandType.Text;
                            objCmd.CommandText = strPdvCdxTab;
                            objCmd.Parameters.Add("@PdvCdx_Ptr", SqlDbType.Int).Value = con;
                            objCmd.Parameters.Add("@PdvCdx_Hor", SqlDbType.Char).Value = fechaString;
                            objCmd.Parameters.Add("@PdvCdx_Fec", SqlDbType.DateTime).Value = fecha;
                            objCmd.Parameters.Add("@PdvCdx_Pos", SqlDbType.Char).Value = pos_id;
                            objCmd.Parameters.Add("@PdvCdx_Cta", SqlDbType.Char).Value = auto_Account;
                            objCmd.Parameters.Add("@PdvCdx_Not", SqlDbType.Int).Value = 1;
                            objCmd.Parameters.Add("@PdvCdx_StaEnv", SqlDbType.Char).Value = stationId_Order;
                            objCmd.Parameters.Add("@PdvCdx_Can", SqlDbType.Decimal).Value = 0;
                            objCmd.Parameters.Add("@PdvCdx_Uni", SqlDbType.Decimal).Value = 0;
                            objCmd.Parameters.Add("@PdvCdx_Sub", SqlDbType.Decimal).Value = 0;
                            objCmd.Parameters.Add("@PdvCdx_Vod", SqlDbType.Char).Value = ".";
                            objCmd.Parameters.Add("@PdvCdx_GteCanc", SqlDbType.Char).Value = ".";
                            objCmd.Parameters.Add("@PdvCdx_HorCanc", SqlDbType.Char).Value = ".";
                            objCmd.Parameters.Add("@PdvCdx_Plu", SqlDbType.Char).Value = plu;
                            objCmd.Parameters.Add("@PdvCdx_Iva", SqlDbType.Decimal).Value = 0;
                            objCmd.Parameters.Add("@PdvCdx_Abr", SqlDbType.Char).Value = serverId;
                            objCmd.Parameters.Add("@PdvCdx_Ord", SqlDbType.Char).Value = serverId;
                            objCmd.Parameters.Add("@PdvCdx_Loc", SqlDbType.Char).Value = terminalName;
                            objCmd.Parameters.Add("@PdvCdx_Mca", SqlDbType.Char).Value = ".";
                            objCmd.Parameters.Add("@Pdvcdx_Reo", SqlDbType.Char).Value = "1";
                            objCmd.Parameters.Add("@PdvCdx_NomL", SqlDbType.Text).Value = name2;
                            objCmd.Parameters.Add("@PdvCdx_NomC", SqlDbType.Text).Value = commentes_Path1;
                            objCmd.Parameters.Add("@PdvCdx_VodImp", SqlDbType.Char).Value = "0";
                            objCmd.Parameters.Add("@PdvCdx_StaAbi", SqlDbType.Char).Value = cta_Abierta;
                            objCmd.Parameters.Add("@PdvCdx_Fwd", SqlDbType.Char).Value = "0";
                            objCmd.Parameters.Add("@PdvCdx_Bono", SqlDbType.Decimal).Value = 0;
                            objCmd.Parameters.Add("@PdvCdx_StaCort", SqlDbType.Char).Value = "0";
                            objCmd.Parameters.Add("@PdvCdx_TabIva", SqlDbType.Char).Value = "0";
                            objCmd.Parameters.Add("@PdvCdx_SubCalc", SqlDbType.Decimal).Value = 0;
                            objCmd.Parameters.Add("@PdvCdx_IvaCalc", SqlDbType.Decimal).Value = 0;
                            objCmd.Parameters.Add("@PdvCdx_DscCalc", SqlDbType.Decimal).Value = 0;
                            objCmd.Parameters.Add("@PdvCdx_DscPlu", SqlDbType.Int).Value = 0;
                            objCmd.Parameters.Add("@PdvCdx_AutDsc", SqlDbType.Char).Value = DBNull.Value;
                            if (pdvVersion >= 46)
                            {
                                objCmd.Parameters.Add("@PdvCdx_IepsCalc", SqlDbType.Decimal).Value = 0;
                            }

                            objCmd.ExecuteNonQuery();
                            objCmd.Parameters.Clear();
                        }

                        await objConn.CloseAsync();
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in the cardex stage stops with 500 after the header has
                    // already been inserted. That includes the inventory update, missing product
                    // data and database errors.
                    responseOrder.Msg = "Error al capturar cardex";
                    responseOrder.Status = 500;
                    _logger.LogCritical(ex, "InsertOrder 2 - order: {order} - {msg} - {ex} -- SessionID: {guid} ip: {ip} path: {path}",
                        orderTicket.Order, responseOrder.Msg, ex.Message, _contextService.Guid, _contextService.Ip, _contextService.Path);
                    return responseOrder;
                }

                // FIN INFORMACION DE LOS PLUS A CARDEX

                // INFORMACION DE LOS PAGOS

                if (registerPayment)
                {
                    // Payment lines are written only when payments are registered and test_Env is
                    // true. Each row of the payment table becomes one PdvPag line pointing at the
                    // header.
                    try
                    {
                        if (test_Env)
                        {
                            await using var objConn = new SqlConnection(msSqlConn);
                            await using var objCmd = new SqlCommand();

                            await objConn.OpenAsync();
                            // Amount is declared outside the loop, so a row without a UnitPrice
                            // column reuses the previous row's amount.
                            decimal Amount = 0;

                            for (int i = 0; i < payDataTable.Rows.Count; i++)
                            {
                                DataRow row_pay = payDataTable.Rows[i];
                                var plu = "";
                                if (row_pay.Table.Columns.Contains("Plu"))
                                {
                                    plu = Convert.ToString(row_pay["Plu"]);
                                }

                                if (row_pay.Table.Columns.Contains("UnitPrice"))
                                {
                                    Amount = Convert.ToDecimal(row_pay["UnitPrice"]);
                                }

                                // Names come from columns 1 and 2 of the product row. The
                                // validation above has already ensured every payment PLU is in
                                // _idxPlu.
                                string nameKey = plu != null && _idxPlu.TryGetValue(plu, out var pLuEntryRow) ? Convert.ToString(pLuEntryRow?[1])! : string.Empty;
                                string name2 = plu != null && _idxPlu.TryGetValue(plu, out pLuEntryRow) ? Convert.ToString(pLuEntryRow?[2])! : string.Empty;
                                objCmd.Connection = objConn;
                                objCmd.CommandType = CommandType.Text;
                                objCmd.CommandText = "INSERT INTO PdvPag (PdvPag_Ptr, PdvPag_Hor, PdvPag_Fec, PdvPag_Pos, PdvPag_Cta, PdvPag_Not, PdvPag_StaEnv, PdvPag_Abr, PdvPag_Ord, PdvPag_Loc, PdvPag_Plu, PdvPag_NomL,\r\n" + "PdvPag_NomC, PdvPag_Imp, PdvPag_Pro, PdvPag_Tca, PdvPag_Nota, PdvPag_Ext)\r\n" + "VALUES (@PdvPag_Ptr, @PdvPag_Hor, @PdvPag_Fec, @PdvPag_Pos, @PdvPag_Cta, @PdvPag_Not, @PdvPag_StaEnv, @PdvPag_Abr, @PdvPag_Ord, @PdvPag_Loc, @PdvPag_Plu, @PdvPag_NomL,\r\n" + "@PdvPag_NomC, @PdvPag_Imp, @PdvPag_Pro, @PdvPag_Tca, @PdvPag_Nota, @PdvPag_Ext);";
                                objCmd.Parameters.Add("@PdvPag_Ptr", SqlDbType.Int).Value = con;
                                objCmd.Parameters.Add("@PdvPag_Hor", SqlDbType.Char).Value = fechaString;
                                objCmd.Parameters.Add("@PdvPag_Fec", SqlDbType.DateTime).Value = fecha;
                                objCmd.Parameters.Add("@PdvPag_Pos", SqlDbType.Char).Value = pos_id;
                                objCmd.Parameters.Add("@PdvPag_Cta", SqlDbType.Char).Value = auto_Account;
                                objCmd.Parameters.Add("@PdvPag_Not", SqlDbType.Int).Value = 1;
                                objCmd.Parameters.Add("@PdvPag_StaEnv", SqlDbType.Char).Value = stationId_Order;
                                objCmd.Parameters.Add("@PdvPag_Abr", SqlDbType.Char).Value = serverId;
                                // PdvPag_Ord holds the cashier, while PdvPag_Abr holds the waiter.
                                objCmd.Parameters.Add("@PdvPag_Ord", SqlDbType.Char).Value = cashierId;
                                objCmd.Parameters.Add("@PdvPag_Loc", SqlDbType.Char).Value = terminalName;
                                objCmd.Parameters.Add("@PdvPag_Plu", SqlDbType.Char).Value = plu;
                                objCmd.Parameters.Add("@PdvPag_NomL", SqlDbType.Char).Value = nameKey;
                                objCmd.Parameters.Add("@PdvPag_NomC", SqlDbType.Char).Value = name2;
                                objCmd.Parameters.Add("@PdvPag_Imp", SqlDbType.Decimal).Value = Amount;
                                objCmd.Parameters.Add("@PdvPag_Pro", SqlDbType.Decimal).Value = 0;
                                // Every payment line gets the same Tca value taken from the
                                // parameter table.
                                objCmd.Parameters.Add("@PdvPag_Tca", SqlDbType.Decimal).Value = decPdvPrm_Tca;
                                objCmd.Parameters.Add("@PdvPag_Nota", SqlDbType.Char).Value = "1";
                                // The negated amount is formatted with two decimals in the current
                                // culture, e.g. 150 gives '-150.00' where the decimal separator is
                                // a dot.
                                objCmd.Parameters.Add("@PdvPag_Ext", SqlDbType.Char).Value = (Amount * (-1)).ToString("N2");
                                objCmd.ExecuteNonQuery();
                                objCmd.Parameters.Clear();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        responseOrder.Msg = "Error al capturar pagos";
                        responseOrder.Status = 500;
                        _logger.LogCritical(ex, "InsertOrder 3 - {order} - {msg} - {ex} -- SessionID: {guid} ip: {ip} path: {path}",
                            orderTicket.Order, responseOrder.Msg, ex.Message, _contextService.Guid, _contextService.Ip, _contextService.Path);
                        return responseOrder;
                    }
                }

                // FIN INFORMACION DE LOS PAGOS

                // GENERACION DE FOLIO COMANDA
                if (route_Products)
                {
                    // progressComplete becomes 1 here and is replaced by the sp_FolioCmd result
                    // when test_Env is true. It keys both the kitchen lines and their header row.
                    progressComplete += 1;

                    // INSERTAR COMANDAS
                    // Generar folio de la comanda
                    string strPdvComCmdTab;
                    try
                    {
                        // The kitchen folio is drawn only for routed orders, after the header,
                        // lines and payments already exist.
                        strPdvComCmdTab = "EXEC dbo.sp_FolioCmd";

                        if (test_Env)
                        {
                            await using var objConn = new SqlConnection(msSqlConn);
                            await using var objCmd_folio = new SqlCommand(strPdvComCmdTab, objConn);
                            objCmd_folio.CommandType = CommandType.Text;

                            await objConn.OpenAsync();
                            progressComplete = Convert.ToInt32(objCmd_folio.ExecuteScalar());
                            await objConn.CloseAsync();
                        }
                    }
                    catch (Exception)
                    {
                        // A failure drawing the kitchen folio stops with 500, but the account rows
                        // written earlier stay in place.
                        responseOrder.Msg = "Error al generar folioCmd";
                        responseOrder.Status = 500;
                        _logger.LogCritical("InsertOrder - order: {order} - {msg} -- SessionID: {guid} ip: {ip} path: {path}",
                            orderTicket.Order, responseOrder.Msg, _contextService.Guid, _contextService.Ip, _contextService.Path);
                        return responseOrder;
                    }

                    // ---------------------------------------------------------------
                    // Generar comanda de los productos
                    // ---------------------------------------------------------------
                    try
                    {
                        // Kitchen lines go to PdvCdxTab over one connection. Each row gets a new
                        // command, which is disposed when its loop iteration ends.
                        if (test_Env)
                        {
                            // ==================================================
                            // Genera la comanda directamente en la DB
                            // ==================================================

                            await using var objConn = new SqlConnection(msSqlConn);

                            await objConn.OpenAsync();

                            // Only the key, PLU, quantity text and name vary; Vod and Not are
                            // fixed in the statement.
                            const string strRegComanda = "INSERT INTO PdvCdxTab (PdvCdxTab_Cve, PdvCdxTab_Plu, PdvCdxTab_Can, PdvCdxTab_NomL, PdvCdxTab_Vod, PdvCdxTab_Not) " +
                                                         "VALUES (@Cve, @Plu, @Can, @NomL, '.', '1')";

                            if (plusList != null && plusList.Count > 0)
                            {
                                foreach (var plus in orderTicket.Plus)
                                {
                                    string? plu = plus.Plu;
                                    string? comments = plus.Description;

                                    // Marker and comment lines are left out of the kitchen ticket.
                                    // Product comments and the order comment are added explicitly
                                    // below instead.
                                    if (plu == "88992" || plu == "88990") continue; // Salta las iteraciones en donde se tiene el consecutivo de la cuenta

                                    var producto = plus.Quantity;

                                    // Comentarios de producto
                                    string headComanda = plu != null && _idxPlu.TryGetValue(plu, out var pluRow) ? Convert.ToString(pluRow?[1])! : "";
                                    // The heading follows the same rules as the cardex line: the
                                    // catalogue long name, the second name when the flags or the
                                    // name pattern call for it, and the ticket description when
                                    // present.
                                    string name2 = plu != null && _idxPlu.TryGetValue(plu, out pluRow) ? Convert.ToString(pluRow?[2])! : "";
                                    string? funcionesPlu = plu != null && _idxPlu.TryGetValue(plu, out pluRow) ? pluRow?[14].ToString() : Strings.StrDup(200, "0");

                                    if (funcionesPlu != null && funcionesPlu.Length > 100)
                                    {
                                        if (headComanda != null && (headComanda.Contains(';') ||
                                                                    funcionesPlu[21] == '1' ||
                                                                    funcionesPlu[29] == '1' ||
                                                                    funcionesPlu[39] == '1' ||
                                                                    funcionesPlu[40] == '1' ||
                                                                    funcionesPlu[101] == '1' ||
                                                                    headComanda.StartsWith("888")))
                                        {
                                            headComanda = name2;
                                        }
                                    }
                                    else if (funcionesPlu != null && headComanda != null)
                                    {
                                        if (headComanda.Contains(';') ||
                                            funcionesPlu[21] == '1' ||
                                            funcionesPlu[29] == '1' ||
                                            funcionesPlu[39] == '1' ||
                                            funcionesPlu[40] == '1' ||
                                            headComanda.StartsWith("888"))
                                        {
                                            headComanda = name2;
                                        }
                                    }

                                    // A non-blank description wins over both catalogue names, as
                                    // on the cardex line.
                                    if (!string.IsNullOrWhiteSpace(comments))
                                    {
                                        headComanda = comments;
                                    }

                                    // Asegurar rango de la longitud soportado por pdv - vxt
                                    if (!string.IsNullOrWhiteSpace(headComanda) && headComanda.Length > 150)
                                    {
                                        // Kitchen names are cut to 150 characters, longer than the
                                        // 40-character cardex short name.
                                        headComanda = headComanda.Substring(0, 150);
                                    }

                                    await using var objCmd1 = new SqlCommand(strRegComanda, objConn);
                                    objCmd1.Parameters.AddWithValue("@Cve", progressComplete);
                                    objCmd1.Parameters.AddWithValue("@Plu", plu ?? string.Empty);
                                    // The quantity is rounded with Math.Round's default to-even
                                    // rule and sent as text, so 1.5 gives '2' and 2.5 also gives
                                    // '2'.
                                    objCmd1.Parameters.AddWithValue("@Can", ((int)Math.Round(producto)).ToString());
                                    objCmd1.Parameters.AddWithValue("@NomL", headComanda ?? string.Empty);
                                    await objCmd1.ExecuteNonQueryAsync();

                                    // Modificaciones de productos
                                    if (plus.SubPlus != null && plus.SubPlus.Count > 0)
                                    {
                                        // Each modifier becomes a kitchen line under its product.
                                        // A blank modifier PLU becomes 88990, and the name is the
                                        // description or the catalogue names.
                                        foreach (SubPlus modifiers in plus.SubPlus)
                                        {
                                            plu = modifiers.Plu;
                                            if (string.IsNullOrWhiteSpace(plu))
                                            {
                                                plu = "88990";
                                            }

                                            comments = modifiers.Description;
                                            if (!string.IsNullOrWhiteSpace(comments))
                                            {
                                                headComanda = comments;
                                                name2 = comments;
                                            }
                                            else
                                            {
                                                headComanda = _idxPlu.TryGetValue(plu, out pluRow) ? Convert.ToString(pluRow?[1])! : string.Empty;
                                                name2 = _idxPlu.TryGetValue(plu, out pluRow) ? Convert.ToString(pluRow?[2])! : string.Empty;
                                            }

                                            // Assist orders mark modifiers with '**', while other
                                            // orders indent them by three spaces.
                                            if (string.Equals(orderTicket.OrderType, "ORDEN ASSIST", StringComparison.OrdinalIgnoreCase))
                                            {
                                                name2 = "**" + name2;
                                                headComanda = "**" + headComanda;
                                            }
                                            else
                                            {
                                                name2 = "   " + name2;
                                                headComanda = "   " + headComanda;
                                            }

                                            // Asegurar rango de la longitud soportado por pdv - vxt
                                            if (!string.IsNullOrWhiteSpace(headComanda) && headComanda.Length > 150)
                                            {
                                                headComanda = headComanda.Substring(0, 150);
                                            }

                                            // The modifier quantity is formatted with no decimal
                                            // places before it is stored.
                                            var producto1 = modifiers.Quantity;
                                            await using var objCmd2 = new SqlCommand(strRegComanda, objConn);
                                            objCmd2.Parameters.AddWithValue("@Cve", progressComplete);
                                            objCmd2.Parameters.AddWithValue("@Plu", plu);
                                            objCmd2.Parameters.AddWithValue("@Can", producto1.ToString("0"));
                                            objCmd2.Parameters.AddWithValue("@NomL", headComanda);
                                            await objCmd2.ExecuteNonQueryAsync();
                                        }
                                    }

                                    // Comentario de producto
                                    if (plus.Comments != null && plus.Comments != "")
                                    {
                                        // The product comment follows its modifiers as an 88990
                                        // row with quantity '0'.
                                        plu = "88990";
                                        headComanda = "   " + plus.Comments;

                                        // Asegurar rango de la longitud soportado por pdv - vxt
                                        if (!string.IsNullOrWhiteSpace(headComanda) && headComanda.Length > 150)
                                        {
                                            headComanda = headComanda.Substring(0, 150);
                                        }

                                        await using var objCmd2 = new SqlCommand(strRegComanda, objConn);
                                        objCmd2.Parameters.AddWithValue("@Cve", progressComplete);
                                        objCmd2.Parameters.AddWithValue("@Plu", plu);
                                        objCmd2.Parameters.AddWithValue("@Can", "0");
                                        objCmd2.Parameters.AddWithValue("@NomL", headComanda);
                                        await objCmd2.ExecuteNonQueryAsync();
                                    }

                                    // Comentario de la orden
                                    if (orderTicket.OrderComments == null || orderTicket.OrderComments == "")
                                    {
                                        // This check sits inside the product loop. When
                                        // OrderComments is set, the order comment row is written
                                        // after each product's rows, all with the same key.
                                        continue;
                                    }

                                    plu = "88990";
                                    headComanda = "   " + orderTicket.OrderComments;

                                    // Asegurar rango de la longitud soportado por pdv - vxt
                                    if (!string.IsNullOrWhiteSpace(headComanda) && headComanda.Length > 150)
                                    {
                                        headComanda = headComanda.Substring(0, 150);
                                    }

                                    await using var objCmd3 = new SqlCommand(strRegComanda, objConn);
                                    objCmd3.Parameters.AddWithValue("@Cve", progressComplete);
                                    objCmd3.Parameters.AddWithValue("@Plu", plu);
                                    objCmd3.Parameters.AddWithValue("@Can", "0");
                                    objCmd3.Parameters.AddWithValue("@NomL", headComanda);
                                    await objCmd3.ExecuteNonQueryAsync();
                                }
                            }

                            await objConn.CloseAsync();
                        }
                    }
                    catch (Exception er)
                    {
                        // Failures writing kitchen lines are only logged. Execution continues to
                        // the kitchen header, and the final block still sets 200, replacing this
                        // message.
                        responseOrder.Msg = "Error al insertar PdvCdxTab";
                        responseOrder.Status = 500;
                        _logger.LogWarning(er, "InsertOrder - order: {order} - {msg} -- SessionID: {guid} ip: {ip} path: {path}",
                            orderTicket.Order, responseOrder.Msg, _contextService.Guid, _contextService.Ip, _contextService.Path);
                    }

                    // ---------------------------------------------------------------
                    // Fin de Generar comanda de los productos
                    // ---------------------------------------------------------------

                    // ---------------------------------------------------------------
                    // Registrar orden en tabla para comanda
                    // ---------------------------------------------------------------
                    try
                    {
                        // PdvCtaTab gets one kitchen header row per call, keyed by the same
                        // progressComplete as its lines. It carries the account number, waiter,
                        // terminal, sales type, client id and the configured remote-printer sales
                        // type.
                        string strPdvCtaTabCab;
                        strPdvCtaTabCab =
                            "INSERT INTO PdvCtaTab (PdvCtaTab_Cve, PdvCtaTab_Cta, PdvCtaTab_Emp, PdvCtaTab_Per, PdvCtaTab_Not, PdvCtaTab_Pos, PdvCtaTab_Tip, " +
                            "PdvCtaTab_Sta, PdvCtaTab_Cli, PdvCtaTab_Vta)" +
                            "VALUES (@Cve, @Cta, @Emp, '1', '1', @Pos, @Tip, '0', @Cli, @Vta);SELECT SCOPE_IDENTITY();";

                        // Inside a routed order the header is written after the lines, on its own
                        // connection.
                        if (test_Env)
                        {
                            await using var objConn = new SqlConnection(msSqlConn);
                            await using var objCmd = new SqlCommand(strPdvCtaTabCab, objConn);
                            objCmd.Parameters.AddWithValue("@Cve", progressComplete);
                            objCmd.Parameters.AddWithValue("@Cta", auto_Account ?? string.Empty);
                            objCmd.Parameters.AddWithValue("@Emp", serverId ?? string.Empty);
                            objCmd.Parameters.AddWithValue("@Pos", pos_id ?? string.Empty);
                            objCmd.Parameters.AddWithValue("@Tip", sales.ToString());
                            objCmd.Parameters.AddWithValue("@Cli", clientId ?? string.Empty);
                            // PdvCtaTab_Vta takes RemotePrintersSalesType as text, defaulting to
                            // '3', independent of the sales type computed above.
                            objCmd.Parameters.AddWithValue("@Vta", remotePrintersSalesType);
                            await objConn.OpenAsync();

                            // PdvCtaTab_Vta
                            await objCmd.ExecuteNonQueryAsync();
                            await objConn.CloseAsync();
                        }
                    }
                    catch (Exception er)
                    {
                        // As with the lines, a header failure is logged and then overwritten by
                        // the success result below.
                        responseOrder.Msg = "Error al insertar PdvCtaTab";
                        responseOrder.Status = 500;
                        _logger.LogWarning(er, "InsertOrder - order: {order} - {msg} -- SessionID: {guid} ip: {ip} path: {path}",
                            orderTicket.Order, responseOrder.Msg, _contextService.Guid, _contextService.Ip, _contextService.Path);
                    }
                }

                // Success reports the header identity as Con and the account number as Folio. Con
                // is 0 when test_Env was false.
                responseOrder.Con = con;
                responseOrder.Folio = auto_Account;
                responseOrder.Msg = "Cuenta registrada correctamente";
                responseOrder.Status = 200;
                _logger.LogInformation("InsertOrder - order: {order} - {msg} -- SessionID: {guid} ip: {ip} path: {path}",
                    orderTicket.Order, responseOrder.Msg, _contextService.Guid, _contextService.Ip, _contextService.Path);
                return responseOrder;
            }
            catch (Exception e)
            {
                // Any exception not caught by a stage-specific catch ends here with 500.
                _logger.LogCritical(e, "InsertOrder - order: {order} - {ex} -- SessionID: {guid} ip: {ip} path: {path}",
                    orderTicket.Order, e.Message, _contextService.Guid, _contextService.Ip, _contextService.Path);
                responseOrder.Msg = "Error al capturar orden";
                responseOrder.Status = 500;
                return responseOrder;
            }
        }
    }
}
