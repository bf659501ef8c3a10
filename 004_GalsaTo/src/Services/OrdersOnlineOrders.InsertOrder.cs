/*
 * Turns an incoming web order ticket into point-of-sale records. It validates the ticket against
 * the cached employee, PLU and position catalogs, picks or generates an account folio, works out
 * totals and tax, then writes an account header, its detail rows, optional payments and two
 * command tables. Control runs top to bottom: validation, value preparation, then one database
 * stage per table, each opening its own connection. The header identity pdvNumPro and the folios
 * pdvFol and pdvFolCmd tie later rows to that header. Failures up to the folio-command stage
 * return at once with a 400 or 500 status, while success returns 200 with the folio. When the
 * ticket's Production flag is false, the folio and insert stages are skipped; remote orders then
 * get a random folio and local orders a folio cut from their Order text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using GalsaTo.Models;
using Microsoft.Data.SqlClient;
using GalsaTo.Interfaces;
using Microsoft.Extensions.Logging;

namespace GalsaTo.Services
{
    public partial class OrdersOnlineOrders : IOrdersOnlineOrders
    {
        /// <summary>
        /// insertNewLocalOrderPdv only matters for tickets whose OrderType is "ORDEN WEB LOCAL".
        /// True hands the whole ticket to InsertNewLocalOrderAsync and returns that result, while
        /// false keeps the ticket here and treats it as a local order. The OrderResponse built in
        /// this method carries the ticket's Order text, and its Folio stays empty unless execution
        /// reaches the success step at the end.
        /// </summary>
        public async Task<OrderResponse> InsertOrder(bool insertNewLocalOrderPdv, OrderTicket orderTicket)
        {
            // Status starts at 500, so a path that returns this object without setting its own
            // status reports failure. Time is stamped once, at entry, not when the order is
            // complete.
            OrderResponse orderResponse = new()
            {
                Status = 500,
                Time = DateTime.Now,
                Folio = "",
                Order = orderTicket.Order
            };
            // Catches anything the stage-specific handlers below do not, such as a FormatException
            // from converting a configuration value. It turns that into a 500 with the generic
            // "Error al capturar orden" message.
            try
            {
                #region Inicio Variables
                bool production = orderTicket.Production;
                // Builds the connection string by dropping trailing semicolons, adding exactly
                // one, then appending the database name. Example: "Server=s;;" with PdvDbName
                // "pdv" becomes "Server=s;Database=pdv". A null MsSqlConn gives ";Database=pdv".
                string constr = _contextService.MsSqlConn?.TrimEnd(';') + ";";
                string dbName = _contextService.PdvDbName;
                constr += "Database=" + dbName;
                bool isLocalOrder = false;
                string order = orderTicket.Order;
                // An empty or null Order is rejected with 400 before anything else is read. Later
                // steps derive values from this text: the local-order folio and the 999996 detail
                // label.
                if (string.IsNullOrEmpty(order))
                {
                    orderResponse.Msg = "Error en Datos, order no es valido!";
                    orderResponse.Status = 400;

                    // Each log entry carries the order text, the message and the session id, IP
                    // and path from _contextService, so a rejected request can be traced to its
                    // caller.
                    _logger.LogWarning("Error on order data, order is not valid - {order} {msg} -- SessionID: {guid} ip: {ip} path: {path}", orderTicket.Order, orderResponse.Msg, _contextService.Guid, _contextService.Ip, _contextService.Path);
                    return orderResponse;
                }

                // The comparison is exact and case-sensitive. A local ticket skips the client
                // list, uses the local type, status and prefix settings, and takes its folio from
                // the Order text instead of from sp_FolioCta.
                if (orderTicket.OrderType == "ORDEN WEB LOCAL")
                {
                    isLocalOrder = true;
                    if (insertNewLocalOrderPdv)
                    {
                        // The delegated result is returned unchanged, so none of the validation,
                        // totals or inserts in this method run in that case.
                        return await InsertNewLocalOrderAsync(orderTicket);
                    }
                }

                // Without payments the table has no columns. The payment-PLU checks then find no
                // rows, the Compute block below is skipped and every PdvCta_9x total stays 0.
                DataTable plusTicket = orderTicket.Payments == null ? new DataTable() :  ListOfToDatatable<PaymentOrder>(orderTicket.Payments);
                // Empty defaults keep the client loop further down harmless for local orders,
                // which never fill these.
                List<ClientOrder> clients = [];
                DataTable dtClients = new();
                // Only remote orders carry client data. Local ones leave dtClients empty, so
                // pdvCli stays empty and the account name is just the local prefix.
                if (!isLocalOrder)
                {
                    clients = orderTicket.Client;
                    dtClients = ListOfToDatatable<ClientOrder>(clients);
                }


                // These three results are discarded. The calls run before the first lookup in
                // _idxPlu, _idxEmp and _idxPos below, and only the prm result is kept and read.
                await CatDataTable("plu");
                await CatDataTable("emp");
                await CatDataTable("pos");

                // Datos para insertar en la cuenta
                DataTable dtParams = await CatDataTable("prm");
                DateTime fechaHoy = DateTime.Now;
                // The HH:mm time is taken once and reused for the header and for every detail and
                // payment row. All rows of one account therefore share it, even if the inserts run
                // past a minute boundary.
                string pdvHor = fechaHoy.ToString("HH:mm");
                // Configuration defaults apply only when a key is absent; present values are used
                // as they stand. Ticket Server and Cashier values replace pdvAbr and pdvCaj
                // further down.
                string pdvPos = _configuration["Pos"] ?? "01";
                string pdvAbr = _configuration["Server"] ?? "";
                string pdvCaj = _configuration["Cashier"] ?? "";
                // The two prefixes are joined with the client id to form the account name.
                // RemotePrintersSalesType is written only to PdvCtaTab_Vta.
                string orderPref = _configuration["OrderPrefix"] ?? "";
                string localOrderPref = _configuration["LocalOrderPrefix"] ?? "";
                string remotePrintersSalesType = _configuration["RemotePrintersSalesType"] ?? "3";
                // Convert.ToBoolean and Convert.ToInt32 throw on text such as "yes" or "1.5". That
                // ends the request in the outer catch with status 500.
                bool paymentsId = Convert.ToBoolean(_configuration["PaymentsId"] ?? "true");
                // RegisterPayment, false by default, controls the cashier and payment-PLU checks,
                // the payment totals, the extra header columns, the per-line recalculated amounts
                // and the whole PdvPag stage.
                bool registerPayment = Convert.ToBoolean(_configuration["RegisterPayment"] ?? "false");

                int orderSalesType = Convert.ToInt32(_configuration["OrderSalesType"] ?? "1");
                int orderStatus = Convert.ToInt32(_configuration["OrderStatus"] ?? "1");
                int localOrderType = Convert.ToInt32(_configuration["LocalOrderType"] ?? "1");
                int localOrderStatus = Convert.ToInt32(_configuration["LocalOrderStatus"] ?? "4");
                // Fixed header values. pdvCla is later replaced by the waiter's catalog value, and
                // pdvLoc by the position's value when that lookup succeeds.
                int pdvPer = 1, pdvNot = 1;
                string pdvCla = "8";
                string pdvFol = "";
                string pdvCli = String.Empty;
                string pdvLoc = "1";
                string pdvHrc = string.Empty;
                string pdvSta = "0";
                int pdvEnv = 1;
                // pdvSta, pdvEnv and pdvNumImp hold fixed values for PdvCta_Sta, PdvCta_Env and
                // PdvCta_NumImp. pdvNumImp is a string sent through an Int parameter.
                string pdvNumImp = "0";
                string pdvNomCta = string.Empty;
                string pdvStaAbi = "1";
                // pdvNumPro receives the new header identity and links every later detail and
                // payment row to that header. It stays empty in non-production runs.
                string pdvNumPro = "";
                int pdvFol2 = 0;
                // pdvFolTxt keeps this value and is written only when RegisterPayment adds the
                // PdvCta_FolTxt column.
                string pdvFolTxt = "000000";

                // Slots 1 to 9 hold the summed payments whose PLU starts with 91 to 99. Slots 0
                // and 10 are never filled.
                decimal[] pdvPag = new decimal[11];
                DateTime fechaAhora = DateTime.Now;
                // Day of month as an integer. The 7th formats as "07" and converts to 7.
                int pdvDia = Convert.ToInt32(fechaAhora.ToString("dd"));

                int pdvTip = 0;
                // A non-numeric SalesType leaves pdvTip at 0, because int.TryParse writes 0 when
                // it fails. Only a null SalesType falls back to OrderSalesType, default 1, and
                // local orders override both cases below.
                if (orderTicket.SalesType != null)
                { 
                    int.TryParse(orderTicket.SalesType.ToString(), out pdvTip);
                }
                else
                {
                    pdvTip = orderSalesType;
                }

                // pdvTipVxt is the text form written to PdvCta_TipVxt. pdvTip goes to PdvCta_Tip
                // and PdvCtaTab_Tip.
                string pdvTipVxt = pdvTip.ToString();
                int pdvStaWeb = orderStatus;

                // Local orders ignore the ticket's sales type. Both type fields become
                // LocalOrderType (default 1), and the web status becomes LocalOrderStatus (default
                // 4) instead of OrderStatus (default 1).
                if (isLocalOrder)
                {
                    pdvTipVxt = localOrderType.ToString();
                    pdvTip = localOrderType;
                    pdvStaWeb = localOrderStatus;
                }

                // Caracteristicas del Plu de Servicio
                int pdvServ = 1;
                // These fixed values feed PdvCta_Hom, Fwd, Nota and StaEsEfe. pdvServNota is also
                // written to every PdvPag_Nota.
                string pdvServFwd = "0";
                string pdvServNota = "1";
                string pdvServEsEfe = "0";
                string pdvServNumPro = "";
                // The 250-character default keeps the index-37 read below in range when the prm
                // table has no PdvPrm_VecPdv column.
                string pdvVecPdv = new string('0', 250);
                // pdvNota is written to PdvCtaTab_Sta. pdvPro is only ever set to 0 in this
                // method.
                string pdvNota = "0";
                int pdvFolCmd = 0;
                decimal pdvPro = 0;

                #endregion

                #region Datos generales

                // An order with no lines is rejected with 400. Later steps rely on Plus being
                // non-null, such as appending the 88992 lines and summing the totals.
                if (orderTicket.Plus == null || orderTicket.Plus.Count == 0)
                {
                    orderResponse.Msg = "Cuenta sin PLUS!";
                    orderResponse.Status = 400;

                    _logger.LogWarning("InsertOrder - {order} {msg} -- SessionID: {guid} ip: {ip} path: {path}", orderTicket.Order, orderResponse.Msg, _contextService.Guid, _contextService.Ip, _contextService.Path);
                    return orderResponse;
                }

                // A ticket Server overrides the configured waiter. The code must exist in _idxEmp
                // or the order is rejected with 400, naming the missing code in the message.
                if (orderTicket.Server != null) { pdvAbr = orderTicket.Server; }
                if (pdvAbr == null || !_idxEmp.TryGetValue(pdvAbr, out DataRow? empServ))
                {
                    orderResponse.Msg = "Empleado Mesero " + pdvAbr + " no se encuentra";
                    orderResponse.Status = 400;

                    _logger.LogWarning("InsertOrder - {order} {msg} -- SessionID: {guid} ip: {ip} path: {path}", orderTicket.Order, orderResponse.Msg, _contextService.Guid, _contextService.Ip, _contextService.Path);
                    return orderResponse;
                }

                if (_idxEmp.TryGetValue(pdvAbr, out empServ))
                {
                    // Column 4 of the employee row becomes pdvCla, which is written to PdvCta_Cla.
                    // The second lookup repeats the first with the same key.
                    string? servMesero = empServ?[4].ToString();
                    pdvCla = servMesero!;
                }

                // With RegisterPayment on, every payment row's PLU must exist in _idxPlu, and the
                // cashier (the ticket Cashier, else the configured one) must exist in _idxEmp. The
                // first miss returns 400 before any insert.
                if (registerPayment)
                {
                    foreach (DataRow row in plusTicket.Rows)
                    {
                        string pluPag = string.Empty;

                        // Payment rows in a table without a Plu column are looked up with an empty
                        // key.
                        pluPag = row.Table.Columns.Contains("Plu") ? Convert.ToString(row["Plu"])! : string.Empty;
                        if (pluPag == null || !_idxPlu.TryGetValue(pluPag, out DataRow? plu))
                        {
                            orderResponse.Msg = "Plu Pago " + pluPag + " no se encuentra";
                            orderResponse.Status = 400;

                            _logger.LogWarning("InsertOrder - {order} {msg} -- SessionID: {guid} ip: {ip} path: {path}", orderTicket.Order, orderResponse.Msg, _contextService.Guid, _contextService.Ip, _contextService.Path);
                            return orderResponse;
                        }
                    }

                    if (orderTicket.Cashier != null) { pdvCaj = orderTicket.Cashier; }
                    // The cashier code ends up in PdvPag_Ord on every payment row and in
                    // PdvCta_Caj on the header.
                    if (pdvCaj == null || !_idxEmp.TryGetValue(pdvCaj, out DataRow? empCaj))
                    {
                        orderResponse.Msg = "Empleado Cajero " + pdvCaj + " no se encuentra";
                        orderResponse.Status = 400;

                        _logger.LogWarning("InsertOrder - {order} {msg} -- SessionID: {guid} ip: {ip} path: {path}", orderTicket.Order, orderResponse.Msg, _contextService.Guid, _contextService.Ip, _contextService.Path);
                        return orderResponse;
                    }

                    if (_idxEmp.TryGetValue(pdvCaj, out empCaj))
                    {
                        string? merloCaj = empCaj?[4].ToString();
                    }
                }



                #endregion



                // Remote orders get a new account folio from sp_FolioCta, left-padded to six
                // digits, so 123 becomes "000123". Values longer than six characters keep their
                // length.
                if (!isLocalOrder)
                {
                    try
                    {
                        if (production)
                        {
                            // The connection is opened only for sp_FolioCta and closed when the
                            // await using block ends. The command is disposed in finally even if
                            // the call throws.
                            await using (SqlConnection conn = new(constr))
                            {
                                SqlCommand? newFolio = null;

                                try
                                {
                                    newFolio = new SqlCommand("EXEC dbo.sp_FolioCta", conn);

                                    newFolio.CommandType = CommandType.Text;
                                    await conn.OpenAsync();
                                    // ExecuteScalar returns the first column of the first row. A
                                    // null or DBNull result converts to an empty string, which
                                    // pads to "000000".
                                    pdvFol = Convert.ToString(newFolio.ExecuteScalar())!;
                                    string folio = pdvFol!.PadLeft(6, '0');
                                    pdvFol = folio;
                                }
                                finally
                                {
                                    if (newFolio is not null)
                                    {
                                        await newFolio.DisposeAsync();
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A new Random per call picks a value from 1 to 999999, because the
                            // upper bound of Next is exclusive; it is padded like a real folio.
                            int folioPrueba = new Random().Next(1, 1000000);
                            pdvFol = Convert.ToString(folioPrueba).PadLeft(6, '0');
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure here returns 500 before the header is written.
                        orderResponse.Msg = "Error al generar autocuenta";
                        orderResponse.Status = 500;

                        _logger.LogCritical(ex, "InsertOrder - {order} {msg} - {ex}-- SessionID: {guid} ip: {ip} path: {path}", orderTicket.Order, orderResponse.Msg, ex.Message, _contextService.Guid, _contextService.Ip, _contextService.Path);
                        return orderResponse;
                    }
                }
                else
                {
                    // Local orders use the last six characters of Order as the folio, after
                    // left-padding with zeros. Example: "42" becomes "000042", and "WEB1234567"
                    // becomes "234567".
                    pdvFol = order.PadLeft(6, '0');

                    string folio = pdvFol;
                    pdvFol = folio.Substring(folio!.Length - 6, 6);                                         
                }

                // Obtiene el Id de Cliente;
                foreach (DataRow row in dtClients.Rows)
                {
                    // When several client rows exist, the last row's ClientId wins. Rows in a
                    // table without that column leave pdvCli empty.
                    if (row.Table.Columns.Contains("ClientId")) { pdvCli = Convert.ToString(row["ClientId"])!; };
                }

                // The account name is the prefix, a space and the client id, then trimmed.
                // Example: prefix "P" and client "123" give "P 123"; an empty client gives "P".
                if (!isLocalOrder)
                {
                    pdvNomCta = orderPref + " " + pdvCli;
                }
                else
                {
                    pdvNomCta = localOrderPref + " " + pdvCli;
                }
                pdvNomCta = pdvNomCta.Trim();


                // If the configured Pos is not in _idxPos, pdvLoc keeps "1". Otherwise it takes
                // column 5 of the position row, and it is written to the header and to every
                // detail and payment row.
                if (_idxPos.TryGetValue(pdvPos, out DataRow? pos))
                {
                    string? posStaImp = pos?[5].ToString();
                    pdvLoc = posStaImp!;
                }

                // pdvHrc is taken after validation and folio generation, so it can differ from
                // pdvHor taken at the start. It is written only when RegisterPayment adds the
                // PdvCta_Hrc column.
                fechaAhora = DateTime.Now;
                pdvHrc = fechaAhora.ToString("HH:mm");

                // Only an OpenStatus of exactly "1" makes pdvStaAbi "0". Any other value,
                // including null, keeps "1", which goes to the header and every detail row.
                if (orderTicket.OpenStatus == "1")
                {
                    pdvStaAbi = "0";
                }

                #region Verificar inventrio
                // The inventory check runs before the header is written. A line is tested only
                // when its catalog row has '1' at index 3 of column 14; then a quantity above
                // column 15 rejects the order with 400. Example: 5 against 3 fails, and 3 against
                // 3 passes. Lines missing from the catalog use a string of zeros and skip the
                // check.
                if (orderTicket.Plus != null && orderTicket.Plus.Count > 0)
                {
                    foreach(PluOrder plu in orderTicket.Plus)
                    {
                        // A line without a PLU is checked under an empty key.
                        string pdvCdxPlu = plu.Plu ?? "";
                        decimal pdvCdxCan = plu.Quantity;
                        int pdvPluFmtExx = 0;
                        string pdvPluFmtXxx = new string('0', 200);

                        if (_idxPlu.TryGetValue(pdvCdxPlu, out DataRow? pluCatalog))
                        {
                            if (pluCatalog != null)
                            {
                                // Column 14 is read as the flag string and column 15 as the online
                                // inventory count. The cast requires column 15 to hold an Int32.
                                pdvPluFmtXxx = (pluCatalog[14] as string)!;
                                pdvPluFmtExx = (int)pluCatalog[15];
                            }

                        }
                        if (pdvPluFmtXxx.Substring(3, 1) == "1" && pdvCdxCan > pdvPluFmtExx)
                        {
                            orderResponse.Msg = "Plu " + pdvCdxPlu + " excede cantidad en inventario en linea, " + pdvCdxCan.ToString() + " vs " + pdvPluFmtExx.ToString();
                            orderResponse.Status = 400;

                            _logger.LogWarning("InsertOrder - {order} {msg} -- SessionID: {guid} ip: {ip} path: {path}", orderTicket.Order, orderResponse.Msg, _contextService.Guid, _contextService.Ip, _contextService.Path);
                            return orderResponse;
                        }
                    }
                }
                #endregion

                // Datos para insertar en la cuenta despues de calcular la cuenta
                decimal pdvSub = 0, pdvIva = 0, pdvCre = 0, pdvCam = 0;
                // The nine pdvPag fields mirror pdvPag[1..9], so they can all be zeroed together
                // when payments are not registered.
                decimal pdvPag1 = 0, pdvPag2 = 0, pdvPag3 = 0, pdvPag4 = 0, pdvPag5 = 0, pdvPag6 = 0, pdvPag7 = 0, pdvPag8 = 0, pdvPag9 = 0;
                // Pagos
                pdvCre = orderTicket.Credits;
                // Credits and change come straight from the ticket. They survive only when
                // RegisterPayment is on; otherwise they are zeroed below.
                pdvCam = orderTicket.Change;
                pdvFol2 = 0;
                pdvPro = 0;

                #region Tipo 9X        
                // Remote orders get extra 88992 lines appended: quantity 999996 always, and 999998
                // and 999999 when PaymentsId is on. They carry no amounts. The detail stage turns
                // them into text rows and the command stage skips them.
                if (!isLocalOrder)
                {
                    GalsaTo.Models.PluOrder servOrder = new()
                    {
                        Plu = "88992",
                        Quantity = 999996,
                        UnitPrice = 0,
                        SubTotal = 0,
                        Tax = 0,
                        TaxTable = "0"
                    };
                    // Adding here changes the list inside the ticket object the caller passed in,
                    // so a second call with the same ticket would append these lines again.
                    orderTicket.Plus.Add(servOrder);
                    if (paymentsId)
                    {
                        servOrder = new()
                        {
                            Plu = "88992",
                            Quantity = 999998,
                            UnitPrice = 0,
                            SubTotal = 0,
                            Tax = 0,
                            TaxTable = "0"
                        };
                        orderTicket.Plus.Add(servOrder);

                        servOrder = new()
                        {
                            Plu = "88992",
                            Quantity = 999999,
                            UnitPrice = 0,
                            SubTotal = 0,
                            Tax = 0,
                            TaxTable = "0"
                        };
                        orderTicket.Plus.Add(servOrder);
                    }


                    // The sums run only when the payment table has both Plu and UnitPrice columns.
                    // For each n from 1 to 9, Compute adds UnitPrice over rows whose PLU matches
                    // '9n%'. Example: rows 9105 at 50 and 9120 at 20 give pdvPag[1] = 70. With no
                    // match Compute returns DBNull, and the slot stays unchanged.
                    if (plusTicket.Columns.Contains("Plu") && plusTicket.Columns.Contains("UnitPrice"))
                    for (int tipo9X = 1; tipo9X <= 9; tipo9X++)
                    {
                        object computedValue = plusTicket.Compute("Sum(UnitPrice)", "PLU like '9" + tipo9X + "%'");

                        if (computedValue is DBNull)
                        {
                            pdvPag[tipo9X] = pdvPag[tipo9X] + 0;
                        }
                        else
                        {
                            // Convertir el resultado a decimal si es necesario
                            pdvPag[tipo9X] = pdvPag[tipo9X] + Convert.ToDecimal(computedValue);
                        }
                    }

                    // Aqui sacamos el final de los montos parciales de pagos calculados arriba
                    pdvPag1 = pdvPag[1];
                    // The slots map one to one onto PdvCta_91 through PdvCta_99.
                    pdvPag2 = pdvPag[2];
                    pdvPag3 = pdvPag[3];
                    pdvPag4 = pdvPag[4];
                    pdvPag5 = pdvPag[5];
                    pdvPag6 = pdvPag[6];
                    pdvPag7 = pdvPag[7];
                    pdvPag8 = pdvPag[8];
                    pdvPag9 = pdvPag[9];
                }
                #endregion   

                // Calculamos el costo total de lo consumido
                pdvSub = orderTicket.Plus.Sum(plus => plus.SubTotal);
                // Subtotal and tax are summed over all lines, including the zero-value 88992
                // lines, and then each line's SubPlus amounts are added. Example: a 100 + 16 line
                // with a 10 + 1.6 extra gives pdvSub 110 and pdvIva 17.6.
                pdvIva = orderTicket.Plus.Sum(plus => plus.Tax);
                foreach (PluOrder plu in orderTicket.Plus)
                {
                    if (plu.SubPlus != null && plu.SubPlus.Count > 0)
                    {
                        // The two sums test SubPlus separately. Lines without extras add nothing.
                        pdvSub = pdvSub + plu.SubPlus.Sum(plus => plus.SubTotal);
                    }
                    if (plu.SubPlus != null && plu.SubPlus.Count > 0)
                    {
                        pdvIva = pdvIva + plu.SubPlus.Sum(plus => plus.Tax);
                    }
                }

                #region Calculo IVA
                // Obtenemos el IVA de la tabla pdvPrm
                decimal pdvServIva = 0, pdvSubCalc = 0, pdvIvaCalc = 0, pdvTca = 0;
                decimal pdvPrmIva;
                string? vecpdv;
                decimal pdvTaxInc;

                // If prm has several rows, the last row's values win. A missing column leaves
                // pdvServIva at 0, the vector at 250 zeros and pdvTca at 0.
                foreach (DataRow row in dtParams.Rows)
                {
                    // PdvPrm_Iva is treated as a percentage, since it is divided by 100 below.
                    // PdvPrm_Tca ends up in every PdvPag_Tca.
                    if (row.Table.Columns.Contains("PdvPrm_Iva")) { pdvPrmIva = Convert.ToDecimal(row["PdvPrm_Iva"]); pdvServIva = pdvPrmIva; }
                    if (row.Table.Columns.Contains("PdvPrm_VecPdv")) { vecpdv = Convert.ToString(row["PdvPrm_VecPdv"]); pdvVecPdv = vecpdv!; }
                    if (row.Table.Columns.Contains("PdvPrm_Tca")) { pdvPrmIva = Convert.ToDecimal(row["PdvPrm_Tca"]); pdvTca = pdvPrmIva; }
                }

                try
                {
                    // Reads the character at index 37 of the vector. A vector shorter than 38
                    // characters throws ArgumentOutOfRangeException, which is only logged, and
                    // processing goes on.
                    if (pdvVecPdv.Substring(37, 1) != "1")
                    {
                        pdvTaxInc = 0.0m;
                    }
                    else
                    {
                        pdvTaxInc = 1.0m;
                    }
                }
                catch (Exception)
                {
                    _logger.LogWarning("InsertOrder - {order} taxInc -- SessionID: {guid} ip: {ip} path: {path}", orderTicket.Order, _contextService.Guid, _contextService.Ip, _contextService.Path);
                }

                try
                {
                    // The percentage becomes a fraction, and the base and tax are split back out
                    // of the tax-inclusive total. Example: IVA 16, pdvSub 100 and pdvIva 16 give
                    // 0.16, pdvSubCalc 116 / 1.16 = 100 and pdvIvaCalc 16. With IVA 0, the whole
                    // 116 is the base and the tax is 0.
                    pdvServIva /= 100;

                    // A zero divisor, which comes from an IVA of -100, throws. The exception is
                    // only logged and pdvSubCalc and pdvIvaCalc stay 0.
                    pdvSubCalc = (pdvSub + pdvIva) / (1 + pdvServIva);
                    pdvIvaCalc = pdvSubCalc * pdvServIva;
                }
                catch (Exception)
                {
                    _logger.LogWarning("InsertOrder - {order} decPdvPrm_Iva -- SessionID: {guid} ip: {ip} path: {path}", orderTicket.Order, _contextService.Guid, _contextService.Ip, _contextService.Path);
                }
                #endregion
                // Without RegisterPayment the header carries no payment totals, credits, change or
                // recalculated base and tax. Only pdvSub and pdvIva keep their values.
                if (!registerPayment)
                {
                    pdvCre = 0;
                    pdvCam = 0;
                    pdvFol2 = 0;
                    pdvPro = 0;
                    pdvPag1 = 0;
                    pdvPag2 = 0;
                    pdvPag3 = 0;
                    pdvPag4 = 0;
                    pdvPag5 = 0;
                    pdvPag6 = 0;
                    pdvPag7 = 0;
                    pdvPag8 = 0;
                    pdvPag9 = 0;
                    pdvSubCalc = 0;
                    pdvIvaCalc = 0;
                }

                // The schema version decides the column lists. Version 46 and above adds the IEPS
                // and discount columns, which this method always writes as 0.
                int versionBD = await ReadBDVersion();

                #region PdvCta
                try
                {
                    // Column names and value placeholders start empty and are built under the same
                    // conditions, so they always match each other.
                    string newFieldsOnP46Name = string.Empty;
                    string newFieldsOnP46Value = string.Empty;

                    if (versionBD >= 46)
                    {
                        newFieldsOnP46Name = ", PdvCta_IepsCalc, PdvCta_DscCalc";
                        newFieldsOnP46Value = ", @PdvCta_IepsCalc, @PdvCta_DscCalc";
                    }

                    // Cashier, close-time and text-folio columns are added only when
                    // RegisterPayment is on. The parameters added further down follow the same two
                    // conditions, so columns and parameters stay in step.
                    if (registerPayment)
                    {
                        newFieldsOnP46Name += ", PdvCta_Caj, PdvCta_Hrc, PdvCta_FolTxt";
                        newFieldsOnP46Value += ", @PdvCta_Caj, @PdvCta_Hrc, @PdvCta_FolTxt";
                    }

                    // SELECT SCOPE_IDENTITY() after the insert returns the new header's identity.
                    // ExecuteScalar hands it back as pdvNumPro, and every detail and payment row
                    // stores it as its Ptr.
                    string qryCta = "INSERT INTO PdvCta (PdvCta_Hor, PdvCta_Fec, PdvCta_Pos, PdvCta_Cta, PdvCta_Per, PdvCta_Not, PdvCta_Abr, PdvCta_Cla, PdvCta_Cli, PdvCta_Sub, PdvCta_Iva, PdvCta_Cre, PdvCta_Cam, PdvCta_Fol, PdvCta_Loc, PdvCta_Sta, PdvCta_Env, PdvCta_NomCta, PdvCta_NumImp, PdvCta_TipVxt, PdvCta_StaAbi, PdvCta_Pro, PdvCta_91, PdvCta_92, PdvCta_93, PdvCta_94, PdvCta_95, PdvCta_96, PdvCta_97, PdvCta_98, PdvCta_99, PdvCta_Dia, PdvCta_Tip, PdvCta_Hom, PdvCta_Fwd, PdvCta_Nota, PdvCta_StaEsEfe, PdvCta_SubCalc, PdvCta_IvaCalc, PdvCta_StaWeb" + newFieldsOnP46Name + ")  VALUES (@PdvCta_Hor, @PdvCta_Fec, @PdvCta_Pos, @PdvCta_Cta, @PdvCta_Per, @PdvCta_Not, @PdvCta_Abr, @PdvCta_Cla, @PdvCta_Cli, @PdvCta_Sub, @PdvCta_Iva,@PdvCta_Cre, @PdvCta_Cam, @PdvCta_Fol, @PdvCta_Loc, @PdvCta_Sta, @PdvCta_Env, @PdvCta_NomCta, @PdvCta_NumImp, @PdvCta_TipVxt, @PdvCta_StaAbi, @PdvCta_Pro, @PdvCta_91, @PdvCta_92, @PdvCta_93, @PdvCta_94, @PdvCta_95, @PdvCta_96, @PdvCta_97, @PdvCta_98, @PdvCta_99,  @PdvCta_Dia, @PdvCta_Tip, @PdvCta_Hom, @PdvCta_Fwd, @PdvCta_Nota, @PdvCta_StaEsEfe, @PdvCta_SubCalc, @PdvCta_IvaCalc, @PdvCta_StaWeb" + newFieldsOnP46Value + "); SELECT SCOPE_IDENTITY() ;";

                    // In non-production runs nothing is inserted and pdvNumPro stays empty.
                    if (production)
                    {
                        await using (SqlConnection conn = new(constr))
                        {
                            SqlCommand? insertCta = null;

                            try
                            {
                                insertCta = new SqlCommand();

                                insertCta.Connection = conn;
                                insertCta.CommandType = CommandType.Text;
                                insertCta.CommandText = qryCta;

                                // Char and Decimal parameters are added without size, precision or
                                // scale, so SqlClient infers them from the values.
                                insertCta.Parameters.Add("@PdvCta_Hor", SqlDbType.Char).Value = pdvHor;
                                insertCta.Parameters.Add("@PdvCta_Fec", SqlDbType.DateTime).Value = fechaHoy;
                                insertCta.Parameters.Add("@PdvCta_Pos", SqlDbType.Char).Value = pdvPos;
                                // PdvCta_Cta carries the six-character folio. PdvCta_Fol gets
                                // pdvFol2, which stays 0.
                                insertCta.Parameters.Add("@PdvCta_Cta", SqlDbType.Char).Value = pdvFol;

                                insertCta.Parameters.Add("@PdvCta_Per", SqlDbType.Int).Value = pdvPer;
                                insertCta.Parameters.Add("@PdvCta_Not", SqlDbType.Int).Value = pdvNot;
                                insertCta.Parameters.Add("@PdvCta_Abr", SqlDbType.Char).Value = pdvAbr;
                                insertCta.Parameters.Add("@PdvCta_Cla", SqlDbType.Char).Value = pdvCla;
                                insertCta.Parameters.Add("@PdvCta_Cli", SqlDbType.Char).Value = pdvCli;

                                insertCta.Parameters.Add("@PdvCta_Sub", SqlDbType.Decimal).Value = pdvSub;
                                insertCta.Parameters.Add("@PdvCta_Iva", SqlDbType.Decimal).Value = pdvIva;
                                insertCta.Parameters.Add("@PdvCta_Cre", SqlDbType.Decimal).Value = pdvCre;
                                insertCta.Parameters.Add("@PdvCta_Cam", SqlDbType.Decimal).Value = pdvCam;
                                insertCta.Parameters.Add("@PdvCta_Fol", SqlDbType.Int).Value = pdvFol2;

                                insertCta.Parameters.Add("@PdvCta_Loc", SqlDbType.Char).Value = pdvLoc;
                                insertCta.Parameters.Add("@PdvCta_Sta", SqlDbType.Char).Value = pdvSta;
                                insertCta.Parameters.Add("@PdvCta_Env", SqlDbType.Int).Value = pdvEnv;
                                insertCta.Parameters.Add("@PdvCta_NomCta", SqlDbType.Char).Value = pdvNomCta;
                                insertCta.Parameters.Add("@PdvCta_NumImp", SqlDbType.Int).Value = pdvNumImp;

                                insertCta.Parameters.Add("@PdvCta_TipVxt", SqlDbType.Char).Value = pdvTipVxt;
                                insertCta.Parameters.Add("@PdvCta_StaAbi", SqlDbType.Char).Value = pdvStaAbi;
                                insertCta.Parameters.Add("@PdvCta_Pro", SqlDbType.Decimal).Value = pdvPro;
                                insertCta.Parameters.Add("@PdvCta_91", SqlDbType.Decimal).Value = pdvPag1;
                                insertCta.Parameters.Add("@PdvCta_92", SqlDbType.Decimal).Value = pdvPag2;

                                insertCta.Parameters.Add("@PdvCta_93", SqlDbType.Decimal).Value = pdvPag3;
                                insertCta.Parameters.Add("@PdvCta_94", SqlDbType.Decimal).Value = pdvPag4;
                                insertCta.Parameters.Add("@PdvCta_95", SqlDbType.Decimal).Value = pdvPag5;
                                insertCta.Parameters.Add("@PdvCta_96", SqlDbType.Decimal).Value = pdvPag6;
                                insertCta.Parameters.Add("@PdvCta_97", SqlDbType.Decimal).Value = pdvPag7;

                                insertCta.Parameters.Add("@PdvCta_98", SqlDbType.Decimal).Value = pdvPag8;
                                insertCta.Parameters.Add("@PdvCta_99", SqlDbType.Decimal).Value = pdvPag9;
                                // PdvCta_Tip is the integer type and PdvCta_TipVxt its text form;
                                // for local orders both come from LocalOrderType.
                                insertCta.Parameters.Add("@PdvCta_Dia", SqlDbType.Int).Value = pdvDia;
                                insertCta.Parameters.Add("@PdvCta_Tip", SqlDbType.Int).Value = pdvTip;
                                insertCta.Parameters.Add("@PdvCta_Hom", SqlDbType.Int).Value = pdvServ;

                                insertCta.Parameters.Add("@PdvCta_Fwd", SqlDbType.Char).Value = pdvServFwd;
                                insertCta.Parameters.Add("@PdvCta_Nota", SqlDbType.Char).Value = pdvServNota;
                                insertCta.Parameters.Add("@PdvCta_StaEsEfe", SqlDbType.Char).Value = pdvServEsEfe;
                                insertCta.Parameters.Add("@PdvCta_NumPro", SqlDbType.Char).Value = pdvServNumPro;
                                insertCta.Parameters.Add("@PdvCta_SubCalc", SqlDbType.Decimal).Value = pdvSubCalc;

                                insertCta.Parameters.Add("@PdvCta_IvaCalc", SqlDbType.Decimal).Value = pdvIvaCalc;
                                // PdvCta_StaWeb holds OrderStatus for remote orders and
                                // LocalOrderStatus for local ones.
                                insertCta.Parameters.Add("@PdvCta_StaWeb", SqlDbType.Int).Value = pdvStaWeb;
                                if (registerPayment)
                                {
                                    insertCta.Parameters.Add("@PdvCta_FolTxt", SqlDbType.Char).Value = pdvFolTxt;
                                    insertCta.Parameters.Add("@PdvCta_Hrc", SqlDbType.Char).Value = pdvHrc;
                                    insertCta.Parameters.Add("@PdvCta_Caj", SqlDbType.Char).Value = pdvCaj;
                                }

                                if (versionBD >= 46)
                                {
                                    // The version 46 columns are always written as 0 here.
                                    insertCta.Parameters.Add("@PdvCta_IepsCalc", SqlDbType.Decimal).Value = 0M;
                                    insertCta.Parameters.Add("@PdvCta_DscCalc", SqlDbType.Decimal).Value = 0M;
                                }

                                // Ejecutamos la inserción en la cabecera y recuperamos el campo NCta de la cuenta que acabamos de insertar en la tabla PdvCta
                                await conn.OpenAsync();
                                pdvNumPro = Convert.ToString(insertCta.ExecuteScalar())!;
                                // The parameters are cleared after the scalar call, and the
                                // command is disposed in finally whether or not the insert
                                // succeeded.
                                insertCta.Parameters.Clear();
                            }
                            finally
                            {
                                if (insertCta is not null)
                                {
                                    await insertCta.DisposeAsync();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    orderResponse.Msg = "Error al capturar cuenta";
                    orderResponse.Status = 500;

                    // The numbers 0 to 3 after "InsertOrder" in these critical logs mark the
                    // header, inventory update, detail and payment stages, so the failing stage
                    // can be told apart.
                    _logger.LogCritical(ex, "InsertOrder 0 - {order} {msg} - {ex} -- SessionID: {guid} ip: {ip} path: {path}", orderTicket.Order, orderResponse.Msg, ex.Message, _contextService.Guid, _contextService.Ip, _contextService.Path);
                    return orderResponse;
                }

                #endregion

                #region PdvCdx                
                // Detail stage. One command and one open connection serve every row. Each row's
                // parameters are added, executed and then cleared, because adding the same names
                // again without Clear would duplicate them.
                try
                {
                    string newFieldsOnP46Name = string.Empty;
                    string newFieldsOnP46Value = string.Empty;

                    if (versionBD >= 46)
                    {
                        newFieldsOnP46Name = ", PdvCdx_IepsCalc";
                        newFieldsOnP46Value = ", @PdvCdx_IepsCalc";
                    }

                    // Columns and placeholders pair up by name, so the parameters below may be
                    // added in any order.
                    string qCdx = "INSERT INTO PdvCdx (PdvCdx_Ptr, PdvCdx_Hor, PdvCdx_Fec, PdvCdx_Pos, PdvCdx_Cta, PdvCdx_Not, PdvCdx_StaEnv, PdvCdx_Can, PdvCdx_Uni, PdvCdx_Sub, PdvCdx_Vod, PdvCdx_GteCanc,PdvCdx_HorCanc, PdvCdx_Plu, PdvCdx_Iva, PdvCdx_Abr, PdvCdx_Ord, PdvCdx_Loc, PdvCdx_Mca, Pdvcdx_Reo, PdvCdx_NomL, PdvCdx_NomC, PdvCdx_VodImp,PdvCdx_StaAbi, PdvCdx_Fwd,PdvCdx_Bono, PdvCdx_StaCort, PdvCdx_TabIva, PdvCdx_SubCalc, PdvCdx_IvaCalc, PdvCdx_DscCalc, PdvCdx_DscPlu, PdvCdx_AutDsc" + newFieldsOnP46Name + ")VALUES (@PdvCdx_Ptr, @PdvCdx_Hor, @PdvCdx_Fec, @PdvCdx_Pos, @PdvCdx_Cta, @PdvCdx_Not, @PdvCdx_StaEnv, @PdvCdx_Can, @PdvCdx_Uni, @PdvCdx_Sub, @PdvCdx_Vod, @PdvCdx_GteCanc,@PdvCdx_HorCanc, @PdvCdx_Plu, @PdvCdx_Iva, @PdvCdx_Abr, @PdvCdx_Ord, @PdvCdx_Loc, @PdvCdx_Mca, @PdvCdx_Reo, @PdvCdx_NomL, @PdvCdx_NomC, @PdvCdx_VodImp, @PdvCdx_StaAbi,@PdvCdx_Fwd, @PdvCdx_Bono, @PdvCdx_StaCort, @PdvCdx_TabIva, @PdvCdx_SubCalc, @PdvCdx_IvaCalc, @PdvCdx_DscCalc, @PdvCdx_DscPlu, @PdvCdx_AutDsc" + newFieldsOnP46Value + ");";

                    if (production)
                    {
                        await using (SqlConnection conn = new(constr))
                        {
                            SqlCommand? insertCardex = null;

                            try
                            {
                                insertCardex = new SqlCommand();

                                insertCardex.Connection = conn;
                                insertCardex.CommandType = CommandType.Text;
                                insertCardex.CommandText = qCdx;

                                // The connection is opened once before the loop and stays open for
                                // the whole loop, including during the UpdatePluInv calls.
                                await conn.OpenAsync();
                                // Insert Detalle
                                if (orderTicket.Plus != null && orderTicket.Plus.Count > 0)
                                {
                                    foreach (PluOrder plus in orderTicket.Plus)
                                    {
                                        // Values are copied into locals, so the 88992 branch and
                                        // the extras can change them without touching the ticket
                                        // line.
                                        string pdvCdxPlu = plus.Plu ?? "";
                                        decimal pdvCdxCan = plus.Quantity;
                                        decimal pdvCdxPreTx = plus.UnitPrice;
                                        decimal pdvCdxSub = plus.SubTotal;
                                        decimal pdvCdxIva = plus.Tax;
                                        string? pdvCdxTva = plus.TaxTable;
                                        string? pdvCdxNomL = plus.Description;
                                        string pdvCdxNomC;
                                        decimal pdvCdxSubCalc, pdvCdxIvaCalc;
                                        string pdvSpName, pdvPluUtilita, pdvPluFmtXxx;
                                        string? pdvCdxVod;
                                        bool producto;

                                        decimal subPlusTax = 0.0M;
                                        decimal subPlusSubTotal = 0.0M;

                                        // Extras are folded into the main line. Their subtotals
                                        // and taxes are added to the line's amounts, and their
                                        // subtotal spread over the quantity is added to the unit
                                        // price. Example: 2 units at 50 with a 10 extra give a
                                        // unit price of 55 and a subtotal of 110.
                                        if (plus.SubPlus != null && plus.SubPlus.Count > 0)
                                        {
                                            foreach (SubPlus subplus in plus.SubPlus)
                                            {
                                                subPlusSubTotal = subPlusSubTotal + subplus.SubTotal;
                                                subPlusTax = subPlusTax + subplus.Tax;
                                                pdvCdxSub = pdvCdxSub + subplus.SubTotal;
                                                pdvCdxIva = pdvCdxIva + subplus.Tax;
                                            }
                                        }

                                        // A zero quantity skips the spread, which keeps the
                                        // division from throwing.
                                        if (pdvCdxCan != 0)
                                        {
                                            pdvCdxPreTx = pdvCdxPreTx + (subPlusSubTotal / pdvCdxCan);
                                        }

                                        // Same tax-inclusive split as for the header, per line,
                                        // using the already divided pdvServIva. It is zeroed when
                                        // RegisterPayment is off.
                                        pdvCdxSubCalc = (pdvCdxSub + pdvCdxIva) / (1 + pdvServIva);
                                        pdvCdxIvaCalc = pdvCdxSubCalc * pdvServIva;

                                        if (!registerPayment)
                                        {
                                            pdvCdxSubCalc = 0;
                                            pdvCdxIvaCalc = 0;
                                        }


                                        // Catalog column 1 is the default name, column 2 the
                                        // fallback name and column 14 the flag string. A PLU
                                        // missing from _idxPlu gives empty names and 200 zeros.
                                        if (!_idxPlu.TryGetValue(pdvCdxPlu, out DataRow? pdvDRSp))
                                        {
                                            pdvSpName = string.Empty;

                                        }
                                        else
                                        {
                                            pdvSpName = pdvDRSp?[1].ToString()!;
                                        }

                                        if (!_idxPlu.TryGetValue(pdvCdxPlu, out DataRow? pdvDRUti))
                                        {
                                            pdvPluUtilita = string.Empty;
                                        }
                                        else
                                        {
                                            pdvPluUtilita = pdvDRUti?[2].ToString()!;
                                        }

                                        if (!_idxPlu.TryGetValue(pdvCdxPlu, out DataRow? pdvDrFmt))
                                        {
                                            pdvPluFmtXxx = new string('0', 200);
                                        }
                                        else
                                        {
                                            pdvPluFmtXxx = pdvDrFmt?[14]!.ToString()!;
                                        }

                                        // The column 2 name replaces the column 1 name when that
                                        // name contains ';' or starts with "888", or when the flag
                                        // string has '1' at index 21, 29, 39 or 40. Flag strings
                                        // longer than 100 characters also check index 101. A
                                        // ticket Description then overrides whatever was chosen.
                                        if (pdvPluFmtXxx != null && pdvPluFmtXxx.Length > 100)
                                        {
                                            if (pdvSpName != null)
                                            {
                                                if (pdvSpName.Contains(';') ||
                                                    pdvPluFmtXxx.Substring(21, 1) == "1" ||
                                                    pdvPluFmtXxx.Substring(29, 1) == "1" ||
                                                    pdvPluFmtXxx.Substring(39, 1) == "1" ||
                                                    pdvPluFmtXxx.Substring(40, 1) == "1" ||
                                                    pdvPluFmtXxx.Substring(101, 1) == "1" ||
                                                    pdvSpName.StartsWith("888"))
                                                {
                                                    pdvSpName = pdvPluUtilita;
                                                }
                                            }
                                        }
                                        else if (pdvPluFmtXxx != null && pdvSpName != null)
                                        {
                                            if (pdvSpName.Contains(';') ||
                                                pdvPluFmtXxx.Substring(21, 1) == "1" ||
                                                pdvPluFmtXxx.Substring(29, 1) == "1" ||
                                                pdvPluFmtXxx.Substring(39, 1) == "1" ||
                                                pdvPluFmtXxx.Substring(40, 1) == "1" ||
                                                pdvSpName.StartsWith("888"))
                                            {
                                                pdvSpName = pdvPluUtilita;
                                            }
                                        }

                                        if (!string.IsNullOrEmpty(pdvCdxNomL))
                                        {
                                            pdvSpName = pdvCdxNomL;
                                        }

                                        producto = true;
                                        pdvCdxVod = new string('0', 200);

                                        // Column 14 is read again as pdvCdxVod. After the row is
                                        // written, it decides whether online inventory must be
                                        // updated.
                                        if (_idxPlu.TryGetValue(pdvCdxPlu, out DataRow? drPlu) && drPlu != null)
                                        {
                                            pdvCdxVod = drPlu[14] as string;
                                        }

                                        // Esto es para que se inserte o no
                                        if (pdvCdxPlu == "88992") 
                                        {  
                                            // The appended 88992 lines become zero-amount text
                                            // rows. 999996 shows the web order number, 999998 a
                                            // fixed label and 999999 the payment transaction id.
                                            // Any other quantity keeps the name chosen above. All
                                            // amounts and the tax table are zeroed, and NomC is
                                            // written as NULL.
                                            switch(pdvCdxCan)
                                            {
                                                case 999996:
                                                    {
                                                        pdvSpName = "*Orden Web: " + orderTicket.Order;
                                                        break;
                                                    }
                                                case 999998:
                                                    {
                                                        pdvSpName = "*Folio Pago:";
                                                        break;
                                                    }
                                                case 999999:
                                                    {
                                                        pdvSpName = "*" + orderTicket.PaymentTransactionId;
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        break;
                                                    }

                                            }

                                            pdvCdxCan = 0;
                                            pdvCdxIva = 0; 
                                            pdvCdxIvaCalc = 0; pdvCdxSub = 0; pdvCdxSubCalc = 0;
                                            pdvCdxPreTx = 0;
                                            pdvCdxTva = "0";
                                            producto = false;
                                        }

                                        // Insertamos cada uno de los registros del detalle de la cuenta en la tabla PdvCdx
                                        insertCardex.Parameters.Add("@PdvCdx_Ptr", SqlDbType.Int).Value = pdvNumPro;
                                        insertCardex.Parameters.Add("@PdvCdx_Hor", SqlDbType.Char).Value = pdvHor;
                                        insertCardex.Parameters.Add("@PdvCdx_Fec", SqlDbType.DateTime).Value = fechaHoy;
                                        insertCardex.Parameters.Add("@PdvCdx_Pos", SqlDbType.Char).Value = pdvPos;
                                        // Every row of the account carries the same folio,
                                        // position, time and note number pdvNot (1), which groups
                                        // the rows with their header.
                                        insertCardex.Parameters.Add("@PdvCdx_Cta", SqlDbType.Char).Value = pdvFol;
                                        insertCardex.Parameters.Add("@PdvCdx_Not", SqlDbType.Int).Value = pdvNot;
                                        insertCardex.Parameters.Add("@PdvCdx_StaEnv", SqlDbType.Char).Value = "s";
                                        insertCardex.Parameters.Add("@PdvCdx_Can", SqlDbType.Decimal).Value = pdvCdxCan;
                                        insertCardex.Parameters.Add("@PdvCdx_Uni", SqlDbType.Decimal).Value = pdvCdxPreTx;
                                        insertCardex.Parameters.Add("@PdvCdx_Sub", SqlDbType.Decimal).Value = pdvCdxSub;
                                        insertCardex.Parameters.Add("@PdvCdx_Vod", SqlDbType.Char).Value = ".";
                                        insertCardex.Parameters.Add("@PdvCdx_GteCanc", SqlDbType.Char).Value = ".";
                                        insertCardex.Parameters.Add("@PdvCdx_HorCanc", SqlDbType.Char).Value = ".";
                                        insertCardex.Parameters.Add("@PdvCdx_Plu", SqlDbType.Char).Value = pdvCdxPlu;
                                        insertCardex.Parameters.Add("@PdvCdx_Iva", SqlDbType.Decimal).Value = pdvCdxIva;
                                        insertCardex.Parameters.Add("@PdvCdx_Abr", SqlDbType.Char).Value = pdvAbr;
                                        // Abr and Ord both take the waiter code on detail rows.
                                        // StaEnv is "s", and Vod, GteCanc, HorCanc and Mca hold
                                        // ".".
                                        insertCardex.Parameters.Add("@PdvCdx_Ord", SqlDbType.Char).Value = pdvAbr;
                                        insertCardex.Parameters.Add("@PdvCdx_Loc", SqlDbType.Char).Value = pdvLoc;
                                        insertCardex.Parameters.Add("@PdvCdx_Mca", SqlDbType.Char).Value = ".";
                                        insertCardex.Parameters.Add("@Pdvcdx_Reo", SqlDbType.Char).Value = "1";
                                        insertCardex.Parameters.Add("@PdvCdx_NomL", SqlDbType.Text).Value = pdvSpName;
                                        insertCardex.Parameters.Add("@PdvCdx_VodImp", SqlDbType.Char).Value = "0";
                                        insertCardex.Parameters.Add("@PdvCdx_StaAbi", SqlDbType.Char).Value = pdvStaAbi;
                                        insertCardex.Parameters.Add("@PdvCdx_Fwd", SqlDbType.Char).Value = "0";
                                        insertCardex.Parameters.Add("@PdvCdx_Bono", SqlDbType.Decimal).Value = 0;
                                        insertCardex.Parameters.Add("@PdvCdx_StaCort", SqlDbType.Char).Value = "0";
                                        // TabIva is the line's TaxTable from the ticket, or "0"
                                        // for 88992 rows.
                                        insertCardex.Parameters.Add("@PdvCdx_TabIva", SqlDbType.Char).Value = pdvCdxTva;
                                        insertCardex.Parameters.Add("@PdvCdx_SubCalc", SqlDbType.Decimal).Value = pdvCdxSubCalc;
                                        insertCardex.Parameters.Add("@PdvCdx_IvaCalc", SqlDbType.Decimal).Value = pdvCdxIvaCalc;
                                        insertCardex.Parameters.Add("@PdvCdx_DscCalc", SqlDbType.Decimal).Value = 0;
                                        insertCardex.Parameters.Add("@PdvCdx_DscPlu", SqlDbType.Int).Value = 0;
                                        // AutDsc is written as NULL on every detail row.
                                        insertCardex.Parameters.Add("@PdvCdx_AutDsc", SqlDbType.Char).Value = DBNull.Value;

                                        // Product rows store the column 2 name in NomC; 88992 rows
                                        // store NULL.
                                        if (producto)
                                        {
                                            insertCardex.Parameters.Add("@PdvCdx_NomC", SqlDbType.Text).Value = pdvPluUtilita;
                                        }
                                        else
                                        {
                                            insertCardex.Parameters.Add("@PdvCdx_NomC", SqlDbType.Text).Value = DBNull.Value;
                                        }

                                        if (versionBD >= 46)
                                        {
                                            insertCardex.Parameters.Add("@PdvCdx_IepsCalc", SqlDbType.Decimal).Value = 0M;
                                        }

                                        insertCardex.ExecuteNonQuery();
                                        insertCardex.Parameters.Clear();

                                        // Only lines whose flag string has '1' at index 3 update
                                        // online inventory, after their row is written. A false
                                        // result returns 500, and the header and rows already
                                        // inserted remain.
                                        if (pdvCdxVod?.Substring(3, 1) == "1")
                                        {
                                            // Actualiza inventario en linea
                                            bool resUpPlu;
                                            resUpPlu = await UpdatePluInv(pdvCdxPlu, pdvCdxCan);
                                            if (!resUpPlu)
                                            {
                                                orderResponse.Msg = "Error al actualizar inventario en linea de plu " + pdvCdxPlu + " " + pdvCdxCan.ToString();
                                                orderResponse.Status = 500;

                                                _logger.LogCritical("InsertOrder 1 - {order} {msg} -- SessionID: {guid} ip: {ip} path: {path}", orderTicket.Order, orderResponse.Msg, _contextService.Guid, _contextService.Ip, _contextService.Path);
                                                return orderResponse;
                                            }
                                        }

                                        // Each extra is written as its own 88990 row with zero
                                        // amounts. The description is indented by three spaces in
                                        // both name columns, and the row copies the parent line's
                                        // tax table.
                                        if (plus.SubPlus != null && plus.SubPlus.Count > 0)
                                        {
                                            foreach (SubPlus subplus in plus.SubPlus)
                                            {
                                                pdvCdxPlu = "88990";
                                                pdvCdxNomC = "   " + subplus.Description;
                                                pdvCdxNomL = "   " + subplus.Description;
                                                insertCardex.Parameters.Add("@PdvCdx_Ptr", SqlDbType.Int).Value = pdvNumPro;
                                                insertCardex.Parameters.Add("@PdvCdx_Hor", SqlDbType.Char).Value = pdvHor;
                                                insertCardex.Parameters.Add("@PdvCdx_Fec", SqlDbType.DateTime).Value = fechaHoy;
                                                insertCardex.Parameters.Add("@PdvCdx_Pos", SqlDbType.Char).Value = pdvPos;
                                                insertCardex.Parameters.Add("@PdvCdx_Cta", SqlDbType.Char).Value = pdvFol;
                                                insertCardex.Parameters.Add("@PdvCdx_Not", SqlDbType.Int).Value = pdvNot;
                                                insertCardex.Parameters.Add("@PdvCdx_StaEnv", SqlDbType.Char).Value = "s";
                                                // Extras are descriptive only here. Their amounts
                                                // were already folded into the parent row, so every
                                                // quantity and amount on these rows is 0.
                                                insertCardex.Parameters.Add("@PdvCdx_Can", SqlDbType.Decimal).Value = 0M;
                                                insertCardex.Parameters.Add("@PdvCdx_Uni", SqlDbType.Decimal).Value = 0M;
                                                insertCardex.Parameters.Add("@PdvCdx_Sub", SqlDbType.Decimal).Value = 0M;
                                                insertCardex.Parameters.Add("@PdvCdx_Vod", SqlDbType.Char).Value = ".";
                                                insertCardex.Parameters.Add("@PdvCdx_GteCanc", SqlDbType.Char).Value = ".";
                                                insertCardex.Parameters.Add("@PdvCdx_HorCanc", SqlDbType.Char).Value = ".";
                                                insertCardex.Parameters.Add("@PdvCdx_Plu", SqlDbType.Char).Value = pdvCdxPlu;
                                                insertCardex.Parameters.Add("@PdvCdx_Iva", SqlDbType.Decimal).Value = 0M;
                                                insertCardex.Parameters.Add("@PdvCdx_Abr", SqlDbType.Char).Value = pdvAbr;
                                                insertCardex.Parameters.Add("@PdvCdx_Ord", SqlDbType.Char).Value = pdvAbr;
                                                insertCardex.Parameters.Add("@PdvCdx_Loc", SqlDbType.Char).Value = pdvLoc;
                                                insertCardex.Parameters.Add("@PdvCdx_Mca", SqlDbType.Char).Value = ".";
                                                insertCardex.Parameters.Add("@Pdvcdx_Reo", SqlDbType.Char).Value = "1";
                                                insertCardex.Parameters.Add("@PdvCdx_NomL", SqlDbType.Text).Value = pdvCdxNomL;
                                                insertCardex.Parameters.Add("@PdvCdx_NomC", SqlDbType.Text).Value = pdvCdxNomC;
                                                insertCardex.Parameters.Add("@PdvCdx_VodImp", SqlDbType.Char).Value = "0";
                                                insertCardex.Parameters.Add("@PdvCdx_StaAbi", SqlDbType.Char).Value = pdvStaAbi;
                                                insertCardex.Parameters.Add("@PdvCdx_Fwd", SqlDbType.Char).Value = "0";
                                                insertCardex.Parameters.Add("@PdvCdx_Bono", SqlDbType.Decimal).Value = 0M;
                                                insertCardex.Parameters.Add("@PdvCdx_StaCort", SqlDbType.Char).Value = "0";
                                                insertCardex.Parameters.Add("@PdvCdx_TabIva", SqlDbType.Char).Value = pdvCdxTva;
                                                insertCardex.Parameters.Add("@PdvCdx_SubCalc", SqlDbType.Decimal).Value = 0M;
                                                insertCardex.Parameters.Add("@PdvCdx_IvaCalc", SqlDbType.Decimal).Value = 0M;
                                                insertCardex.Parameters.Add("@PdvCdx_DscCalc", SqlDbType.Decimal).Value = 0M;
                                                insertCardex.Parameters.Add("@PdvCdx_DscPlu", SqlDbType.Int).Value = 0;
                                                insertCardex.Parameters.Add("@PdvCdx_AutDsc", SqlDbType.Char).Value = DBNull.Value;

                                                if (versionBD >= 46)
                                                {
                                                    insertCardex.Parameters.Add("@PdvCdx_IepsCalc", SqlDbType.Decimal).Value = 0M;
                                                }

                                                insertCardex.ExecuteNonQuery();

                                                insertCardex.Parameters.Clear();
                                            }
                                        }

                                        // A line comment becomes one more 88990 row with zero
                                        // amounts and tax table "0", written after the line's
                                        // extras.
                                        if (!string.IsNullOrEmpty(plus.Comments))
                                        {
                                            pdvCdxPlu = "88990";
                                            pdvCdxNomC = "   " + plus.Comments;
                                            pdvCdxNomL = "   " + plus.Comments;
                                            insertCardex.Parameters.Add("@PdvCdx_Ptr", SqlDbType.Int).Value = pdvNumPro;
                                            insertCardex.Parameters.Add("@PdvCdx_Hor", SqlDbType.Char).Value = pdvHor;
                                            insertCardex.Parameters.Add("@PdvCdx_Fec", SqlDbType.DateTime).Value = fechaHoy;
                                            insertCardex.Parameters.Add("@PdvCdx_Pos", SqlDbType.Char).Value = pdvPos;
                                            insertCardex.Parameters.Add("@PdvCdx_Cta", SqlDbType.Char).Value = pdvFol;
                                            insertCardex.Parameters.Add("@PdvCdx_Not", SqlDbType.Int).Value = pdvNot;
                                            insertCardex.Parameters.Add("@PdvCdx_StaEnv", SqlDbType.Char).Value = "s";
                                            insertCardex.Parameters.Add("@PdvCdx_Can", SqlDbType.Decimal).Value = 0M;
                                            insertCardex.Parameters.Add("@PdvCdx_Uni", SqlDbType.Decimal).Value = 0M;
                                            insertCardex.Parameters.Add("@PdvCdx_Sub", SqlDbType.Decimal).Value = 0M;
                                            insertCardex.Parameters.Add("@PdvCdx_Vod", SqlDbType.Char).Value = ".";
                                            insertCardex.Parameters.Add("@PdvCdx_GteCanc", SqlDbType.Char).Value = ".";
                                            insertCardex.Parameters.Add("@PdvCdx_HorCanc", SqlDbType.Char).Value = ".";
                                            insertCardex.Parameters.Add("@PdvCdx_Plu", SqlDbType.Char).Value = pdvCdxPlu;
                                            insertCardex.Parameters.Add("@PdvCdx_Iva", SqlDbType.Decimal).Value = 0M;
                                            insertCardex.Parameters.Add("@PdvCdx_Abr", SqlDbType.Char).Value = pdvAbr;
                                            insertCardex.Parameters.Add("@PdvCdx_Ord", SqlDbType.Char).Value = pdvAbr;
                                            insertCardex.Parameters.Add("@PdvCdx_Loc", SqlDbType.Char).Value = pdvLoc;
                                            insertCardex.Parameters.Add("@PdvCdx_Mca", SqlDbType.Char).Value = ".";
                                            insertCardex.Parameters.Add("@Pdvcdx_Reo", SqlDbType.Char).Value = "1";
                                            insertCardex.Parameters.Add("@PdvCdx_NomL", SqlDbType.Text).Value = pdvCdxNomL;
                                            insertCardex.Parameters.Add("@PdvCdx_NomC", SqlDbType.Text).Value = pdvCdxNomC;
                                            insertCardex.Parameters.Add("@PdvCdx_VodImp", SqlDbType.Char).Value = "0";
                                            insertCardex.Parameters.Add("@PdvCdx_StaAbi", SqlDbType.Char).Value = pdvStaAbi;
                                            insertCardex.Parameters.Add("@PdvCdx_Fwd", SqlDbType.Char).Value = "0";
                                            insertCardex.Parameters.Add("@PdvCdx_Bono", SqlDbType.Decimal).Value = 0M;
                                            insertCardex.Parameters.Add("@PdvCdx_StaCort", SqlDbType.Char).Value = "0";
                                            insertCardex.Parameters.Add("@PdvCdx_TabIva", SqlDbType.Char).Value = "0";
                                            insertCardex.Parameters.Add("@PdvCdx_SubCalc", SqlDbType.Decimal).Value = 0M;
                                            insertCardex.Parameters.Add("@PdvCdx_IvaCalc", SqlDbType.Decimal).Value = 0M;
                                            insertCardex.Parameters.Add("@PdvCdx_DscCalc", SqlDbType.Decimal).Value = 0M;
                                            insertCardex.Parameters.Add("@PdvCdx_DscPlu", SqlDbType.Int).Value = 0;
                                            insertCardex.Parameters.Add("@PdvCdx_AutDsc", SqlDbType.Char).Value = DBNull.Value;

                                            if (versionBD >= 46)
                                            {
                                                insertCardex.Parameters.Add("@PdvCdx_IepsCalc", SqlDbType.Decimal).Value = 0M;
                                            }

                                            insertCardex.ExecuteNonQuery();
                                            insertCardex.Parameters.Clear();
                                        }

                                        // The order-wide comment is repeated after every line
                                        // except the 88992 ones, so an order with three product
                                        // lines gets three copies.
                                        if (plus.Plu != "88992" && !string.IsNullOrEmpty(orderTicket.OrderComments))
                                        {
                                            pdvCdxPlu = "88990";
                                            pdvCdxNomC = "   " + orderTicket.OrderComments;
                                            pdvCdxNomL = "   " + orderTicket.OrderComments;
                                            insertCardex.Parameters.Add("@PdvCdx_Ptr", SqlDbType.Int).Value = pdvNumPro;
                                            insertCardex.Parameters.Add("@PdvCdx_Hor", SqlDbType.Char).Value = pdvHor;
                                            insertCardex.Parameters.Add("@PdvCdx_Fec", SqlDbType.DateTime).Value = fechaHoy;
                                            insertCardex.Parameters.Add("@PdvCdx_Pos", SqlDbType.Char).Value = pdvPos;
                                            insertCardex.Parameters.Add("@PdvCdx_Cta", SqlDbType.Char).Value = pdvFol;
                                            insertCardex.Parameters.Add("@PdvCdx_Not", SqlDbType.Int).Value = pdvNot;
                                            insertCardex.Parameters.Add("@PdvCdx_StaEnv", SqlDbType.Char).Value = "s";
                                            insertCardex.Parameters.Add("@PdvCdx_Can", SqlDbType.Decimal).Value = 0M;
                                            insertCardex.Parameters.Add("@PdvCdx_Uni", SqlDbType.Decimal).Value = 0M;
                                            insertCardex.Parameters.Add("@PdvCdx_Sub", SqlDbType.Decimal).Value = 0M;
                                            insertCardex.Parameters.Add("@PdvCdx_Vod", SqlDbType.Char).Value = ".";
                                            insertCardex.Parameters.Add("@PdvCdx_GteCanc", SqlDbType.Char).Value = ".";
                                            insertCardex.Parameters.Add("@PdvCdx_HorCanc", SqlDbType.Char).Value = ".";
                                            insertCardex.Parameters.Add("@PdvCdx_Plu", SqlDbType.Char).Value = pdvCdxPlu;
                                            insertCardex.Parameters.Add("@PdvCdx_Iva", SqlDbType.Decimal).Value = 0M;
                                            insertCardex.Parameters.Add("@PdvCdx_Abr", SqlDbType.Char).Value = pdvAbr;
                                            insertCardex.Parameters.Add("@PdvCdx_Ord", SqlDbType.Char).Value = pdvAbr;
                                            insertCardex.Parameters.Add("@PdvCdx_Loc", SqlDbType.Char).Value = pdvLoc;
                                            insertCardex.Parameters.Add("@PdvCdx_Mca", SqlDbType.Char).Value = ".";
                                            insertCardex.Parameters.Add("@Pdvcdx_Reo", SqlDbType.Char).Value = "1";
                                            insertCardex.Parameters.Add("@PdvCdx_NomL", SqlDbType.Text).Value = pdvCdxNomL;
                                            insertCardex.Parameters.Add("@PdvCdx_NomC", SqlDbType.Text).Value = pdvCdxNomC;
                                            insertCardex.Parameters.Add("@PdvCdx_VodImp", SqlDbType.Char).Value = "0";
                                            insertCardex.Parameters.Add("@PdvCdx_StaAbi", SqlDbType.Char).Value = pdvStaAbi;
                                            insertCardex.Parameters.Add("@PdvCdx_Fwd", SqlDbType.Char).Value = "0";
                                            insertCardex.Parameters.Add("@PdvCdx_Bono", SqlDbType.Decimal).Value = 0M;
                                            insertCardex.Parameters.Add("@PdvCdx_StaCort", SqlDbType.Char).Value = "0";
                                            insertCardex.Parameters.Add("@PdvCdx_TabIva", SqlDbType.Char).Value = "0";
                                            insertCardex.Parameters.Add("@PdvCdx_SubCalc", SqlDbType.Decimal).Value = 0M;
                                            insertCardex.Parameters.Add("@PdvCdx_IvaCalc", SqlDbType.Decimal).Value = 0M;
                                            insertCardex.Parameters.Add("@PdvCdx_DscCalc", SqlDbType.Decimal).Value = 0M;
                                            insertCardex.Parameters.Add("@PdvCdx_DscPlu", SqlDbType.Int).Value = 0;
                                            insertCardex.Parameters.Add("@PdvCdx_AutDsc", SqlDbType.Char).Value = DBNull.Value;

                                            if (versionBD >= 46)
                                            {
                                                insertCardex.Parameters.Add("@PdvCdx_IepsCalc", SqlDbType.Decimal).Value = 0M;
                                            }

                                            insertCardex.ExecuteNonQuery();
                                            insertCardex.Parameters.Clear();
                                        }
                                    }
                                }
                                // The explicit close comes before the finally block disposes the
                                // command. The await using then disposes the connection.
                                await conn.CloseAsync();
                            }
                            finally
                            {
                                if (insertCardex is not null)
                                {
                                    await insertCardex.DisposeAsync();
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // A detail failure returns 500 but keeps the header and any rows already
                    // written. Each stage opens its own connection with no shared transaction, so
                    // statements from earlier stages are already committed.
                    orderResponse.Msg = "Error al capturar cardex";
                    orderResponse.Status = 500;

                    _logger.LogCritical(ex, "InsertOrder 2 - {order} {msg} - {ex} -- SessionID: {guid} ip: {ip} path: {path}", orderTicket.Order, orderResponse.Msg, ex.Message, _contextService.Guid, _contextService.Ip, _contextService.Path);
                    return orderResponse;
                }

                #endregion

                #region PdvPag
                // Payment stage, run only with RegisterPayment. It writes one PdvPag row per
                // payment row, linked to the header by pdvNumPro and pdvFol.
                if (registerPayment)
                {
                    try
                    {
                        // The SQL text contains line breaks, which SQL Server treats as
                        // whitespace.
                        string qPag = "\r\nINSERT INTO PdvPag (PdvPag_Ptr, PdvPag_Hor, PdvPag_Fec, PdvPag_Pos, PdvPag_Cta, PdvPag_Not, PdvPag_StaEnv, PdvPag_Abr, PdvPag_Ord, PdvPag_Loc, PdvPag_Plu, PdvPag_NomL,\r\nPdvPag_NomC, PdvPag_Imp, PdvPag_Pro, PdvPag_Tca, PdvPag_Nota, PdvPag_Ext)\r\nVALUES (@PdvPag_Ptr, @PdvPag_Hor, @PdvPag_Fec, @PdvPag_Pos, @PdvPag_Cta, @PdvPag_Not, @PdvPag_StaEnv, @PdvPag_Abr, @PdvPag_Ord, @PdvPag_Loc, @PdvPag_Plu, @PdvPag_NomL,\r\n@PdvPag_NomC, @PdvPag_Imp, @PdvPag_Pro, @PdvPag_Tca, @PdvPag_Nota, @PdvPag_Ext);\r\n";

                        if (production)
                        {
                            await using (SqlConnection conn = new(constr))
                            {
                                SqlCommand? insertPag = null;

                                try
                                {
                                    // One command object is reused for every payment row. Its
                                    // connection, type and text are reassigned on each pass, and
                                    // its parameters are cleared after each insert.
                                    insertPag = new SqlCommand();

                                    await conn.OpenAsync();
                                    // The amount lives outside the loop. Every row belongs to the
                                    // same table, so a table without a UnitPrice column leaves
                                    // every amount at 0.
                                    decimal pdvPagImp = 0;

                                    // Insert Pagos
                                    foreach (DataRow dr in plusTicket.Rows)
                                    {
                                        string pluPag = string.Empty;
                                        string nomLPag = string.Empty;
                                        string cveHijo = string.Empty;

                                        if (dr.Table.Columns.Contains("Plu")) { pluPag = Convert.ToString(dr["Plu"])!; }
                                        if (dr.Table.Columns.Contains("UnitPrice")) { pdvPagImp = Convert.ToDecimal(dr["UnitPrice"]); }

                                        // Names come from catalog columns 1 and 2, as in the
                                        // detail stage. An unknown PLU gives empty names.
                                        if (!_idxPlu.TryGetValue(pluPag, out DataRow? pdvDrSp)) // Si no encuentra el plu sigue
                                        {
                                            nomLPag = string.Empty;
                                        }
                                        else
                                        {
                                            nomLPag = pdvDrSp?[1].ToString()!;
                                        }

                                        if (!_idxPlu.TryGetValue(pluPag, out DataRow? pdvDrUti))
                                        {
                                            cveHijo = string.Empty;
                                        }
                                        else
                                        {
                                            cveHijo = pdvDrUti?[2].ToString()!;
                                        }

                                        insertPag.Connection = conn;
                                        insertPag.CommandType = CommandType.Text;
                                        insertPag.CommandText = qPag;

                                        insertPag.Parameters.Add("@PdvPag_Ptr", SqlDbType.Int).Value = pdvNumPro;
                                        insertPag.Parameters.Add("@PdvPag_Hor", SqlDbType.Char).Value = pdvHor;
                                        insertPag.Parameters.Add("@PdvPag_Fec", SqlDbType.DateTime).Value = fechaHoy;
                                        insertPag.Parameters.Add("@PdvPag_Pos", SqlDbType.Char).Value = pdvPos;
                                        insertPag.Parameters.Add("@PdvPag_Cta", SqlDbType.Char).Value = pdvFol;
                                        insertPag.Parameters.Add("@PdvPag_Not", SqlDbType.Int).Value = pdvNot;
                                        insertPag.Parameters.Add("@PdvPag_StaEnv", SqlDbType.Char).Value = "s";
                                        insertPag.Parameters.Add("@PdvPag_Abr", SqlDbType.Char).Value = pdvAbr;
                                        // PdvPag_Abr gets the waiter and PdvPag_Ord the cashier,
                                        // unlike detail rows, where both hold the waiter.
                                        insertPag.Parameters.Add("@PdvPag_Ord", SqlDbType.Char).Value = pdvCaj;
                                        insertPag.Parameters.Add("@PdvPag_Loc", SqlDbType.Char).Value = pdvLoc;

                                        insertPag.Parameters.Add("@PdvPag_Plu", SqlDbType.Char).Value = pluPag;
                                        insertPag.Parameters.Add("@PdvPag_NomL", SqlDbType.Char).Value = nomLPag;
                                        insertPag.Parameters.Add("@PdvPag_NomC", SqlDbType.Char).Value = cveHijo;
                                        insertPag.Parameters.Add("@PdvPag_Imp", SqlDbType.Decimal).Value = pdvPagImp;
                                        // PdvPag_Pro is always 0. PdvPag_Tca is the value read
                                        // from PdvPrm_Tca, or 0 when that column is absent.
                                        insertPag.Parameters.Add("@PdvPag_Pro", SqlDbType.Decimal).Value = 0;
                                        insertPag.Parameters.Add("@PdvPag_Tca", SqlDbType.Decimal).Value = pdvTca;
                                        insertPag.Parameters.Add("@PdvPag_Nota", SqlDbType.Char).Value = pdvServNota;
                                        // Ext stores the negated amount as text with two decimals
                                        // in the current culture's number format. Under en-US,
                                        // 150.5 becomes "-150.50" and 1234.5 becomes "-1,234.50".
                                        insertPag.Parameters.Add("@PdvPag_Ext", SqlDbType.Char).Value = (pdvPagImp * -1).ToString("N2");

                                        insertPag.ExecuteNonQuery();
                                        insertPag.Parameters.Clear();
                                    }
                                }
                                finally
                                {
                                    if (insertPag is not null)
                                    {
                                        await insertPag.DisposeAsync();
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        orderResponse.Msg = "Error al capturar pagos";
                        orderResponse.Status = 500;

                        _logger.LogCritical(ex, "InsertOrder 3 - {order} {msg} - {ex} -- SessionID: {guid} ip: {ip} path: {path}", orderTicket.Order, orderResponse.Msg, ex.Message, _contextService.Guid, _contextService.Ip, _contextService.Path);
                        return orderResponse;
                    }
                }

                // Starts the command folio at 1. In production sp_FolioCmd replaces it, so only
                // non-production runs keep 1.
                pdvFolCmd = pdvFolCmd + 1;
                #endregion

                #region FoleCmd
                // A folio-command failure returns 500 after the header, details and payments have
                // already been written.
                try
                {
                    string qFoleCmd = "EXEC dbo.sp_FolioCmd";

                    if (production)
                    {
                        await using (SqlConnection conn = new(constr))
                        {
                            SqlCommand? newFolioCmd = null;

                            try
                            {
                                newFolioCmd = new SqlCommand(qFoleCmd, conn);

                                newFolioCmd.CommandType = CommandType.Text;
                                await conn.OpenAsync();
                                // Convert.ToInt32 turns a null result into 0.
                                pdvFolCmd = Convert.ToInt32(newFolioCmd.ExecuteScalar());
                                await conn.CloseAsync();
                            }
                            finally
                            {
                                if (newFolioCmd is not null)
                                {
                                    await newFolioCmd.DisposeAsync();
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // The exception is not passed to the logger here, so only the message text is
                    // recorded.
                    orderResponse.Msg = "Error al generar folioCmd";
                    orderResponse.Status = 500;

                    _logger.LogCritical("InsertOrder - {order} {msg} -- SessionID: {guid} ip: {ip} path: {path}", orderTicket.Order, orderResponse.Msg, _contextService.Guid, _contextService.Ip, _contextService.Path);
                    return orderResponse;
                }
                #endregion

                #region PdvCdxTab
                // Command-table stage. PdvCdxTab gets the order's items under pdvFolCmd. Unlike
                // the earlier stages, a failure here is only logged as a warning; the method goes
                // on, and the success step at the end replaces this 500 with 200.
                try //Actualizar control de comandas
                {
                    if (production)
                    {
                        await using (SqlConnection conn = new(constr))
                        {
                            // All command rows share this connection. Each row gets a new
                            // SqlCommand, which its await using disposes.
                            string qFoleCmdTab = "INSERT INTO PdvCdxTab (PdvCdxTab_Cve, PdvCdxTab_Plu, PdvCdxTab_Can, PdvCdxTab_NomL, PdvCdxTab_Vod, PdvCdxTab_Not) VALUES (@Cve, @Plu, @Can, @NomL, '.', @Not)";

                            await conn.OpenAsync();
                            if (orderTicket.Plus != null && orderTicket.Plus.Count > 0)
                            {
                                foreach (PluOrder plus in orderTicket.Plus)
                                {
                                    // The appended 88992 lines and any 88990 lines in the ticket
                                    // are left out, so only products, with their extras and
                                    // comments, appear.
                                    if (plus.Plu == "88992" || plus.Plu == "88990")
                                    {
                                        continue;
                                    }

                                    string? pdvCdxTabPluServ = plus.Plu;
                                    string? pdvCdxTabDescServ = plus.Description;
                                    decimal pdvCdxCabCanServ = plus.Quantity;

                                    // Same name rules as in the detail stage, from catalog columns
                                    // 1, 2 and 14. A null or unknown PLU gives empty names and a
                                    // zero flag string.
                                    string? pdvCdxTabNomLServ = pdvCdxTabPluServ != null && _idxPlu.TryGetValue(pdvCdxTabPluServ, out DataRow? drPlu) ? Convert.ToString(drPlu?[1]) : "";
                                    string? pdvCdxTabUtilitaServ = pdvCdxTabPluServ != null && _idxPlu.TryGetValue(pdvCdxTabPluServ, out drPlu) ? Convert.ToString(drPlu?[2]) : "";
                                    string? pdvCdxTabFmtXxxServ = pdvCdxTabPluServ == null || !_idxPlu.TryGetValue(pdvCdxTabPluServ, out drPlu) ? new string('0', 200) : drPlu?[14].ToString();

                                    if (pdvCdxTabFmtXxxServ != null && pdvCdxTabFmtXxxServ.Length > 100)
                                    {
                                        if (pdvCdxTabNomLServ != null)
                                        {
                                            if (pdvCdxTabNomLServ.Contains(';') ||
                                                pdvCdxTabFmtXxxServ.Substring(21, 1) == "1" ||
                                                pdvCdxTabFmtXxxServ.Substring(29, 1) == "1" ||
                                                pdvCdxTabFmtXxxServ.Substring(39, 1) == "1" ||
                                                pdvCdxTabFmtXxxServ.Substring(40, 1) == "1" ||
                                                pdvCdxTabFmtXxxServ.Substring(101, 1) == "1" ||
                                                pdvCdxTabNomLServ.StartsWith("888"))
                                            {
                                                pdvCdxTabNomLServ = pdvCdxTabUtilitaServ;
                                            }
                                        }
                                    }
                                    else if (pdvCdxTabFmtXxxServ != null && pdvCdxTabNomLServ != null)
                                    {
                                        if (pdvCdxTabNomLServ.Contains(';') ||
                                            pdvCdxTabFmtXxxServ.Substring(21, 1) == "1" ||
                                            pdvCdxTabFmtXxxServ.Substring(29, 1) == "1" ||
                                            pdvCdxTabFmtXxxServ.Substring(39, 1) == "1" ||
                                            pdvCdxTabFmtXxxServ.Substring(40, 1) == "1" ||
                                            pdvCdxTabNomLServ.StartsWith("888"))
                                        {
                                            pdvCdxTabNomLServ = pdvCdxTabUtilitaServ;
                                        }
                                    }

                                    // A ticket Description wins over both catalog names, as in the
                                    // detail stage.
                                    if (!string.IsNullOrEmpty(pdvCdxTabDescServ))
                                    {
                                        pdvCdxTabNomLServ = pdvCdxTabDescServ;
                                    }

                                    // Quantity is rounded to the nearest integer, with ties going
                                    // to the even value, and sent as text: 2.4 gives "2", 2.5
                                    // gives "2" and 3.5 gives "4".
                                    int iCan = (int)Math.Round(pdvCdxCabCanServ);
                                    await using (SqlCommand insertCdxTab = new(qFoleCmdTab, conn))
                                    {
                                        // Every row of this order carries pdvFolCmd as Cve, which
                                        // is the key it shares with the PdvCtaTab row below.
                                        insertCdxTab.Parameters.Add("@Cve", SqlDbType.Int).Value = pdvFolCmd;
                                        insertCdxTab.Parameters.Add("@Plu", SqlDbType.VarChar).Value = pdvCdxTabPluServ ?? "";
                                        insertCdxTab.Parameters.Add("@Can", SqlDbType.VarChar).Value = iCan.ToString();
                                        insertCdxTab.Parameters.Add("@NomL", SqlDbType.VarChar).Value = pdvCdxTabNomLServ ?? "";
                                        insertCdxTab.Parameters.Add("@Not", SqlDbType.VarChar).Value = pdvNot.ToString();
                                        await insertCdxTab.ExecuteNonQueryAsync();

                                        // Extras and the line comment follow as 88990 rows with
                                        // quantity "0" and text indented by three spaces.
                                        if (plus.SubPlus != null && plus.SubPlus.Count > 0)
                                        {
                                            foreach (SubPlus subplus in plus.SubPlus)
                                            {
                                                pdvCdxTabPluServ = "88990";
                                                pdvCdxTabNomLServ = "   " + subplus.Description;
                                                await using (SqlCommand insertCdxTab2 = new(qFoleCmdTab, conn))
                                                {
                                                    insertCdxTab2.Parameters.Add("@Cve", SqlDbType.Int).Value = pdvFolCmd;
                                                    insertCdxTab2.Parameters.Add("@Plu", SqlDbType.VarChar).Value = pdvCdxTabPluServ;
                                                    insertCdxTab2.Parameters.Add("@Can", SqlDbType.VarChar).Value = "0";
                                                    insertCdxTab2.Parameters.Add("@NomL", SqlDbType.VarChar).Value = pdvCdxTabNomLServ;
                                                    insertCdxTab2.Parameters.Add("@Not", SqlDbType.VarChar).Value = pdvNot.ToString();
                                                    await insertCdxTab2.ExecuteNonQueryAsync();
                                                }
                                            }
                                        }

                                        if (!string.IsNullOrEmpty(plus.Comments))
                                        {
                                            pdvCdxTabPluServ = "88990";
                                            pdvCdxTabNomLServ = "   " + plus.Comments;
                                            await using (SqlCommand insertCdxTab3 = new(qFoleCmdTab, conn))
                                            {
                                                insertCdxTab3.Parameters.Add("@Cve", SqlDbType.Int).Value = pdvFolCmd;
                                                insertCdxTab3.Parameters.Add("@Plu", SqlDbType.VarChar).Value = pdvCdxTabPluServ;
                                                insertCdxTab3.Parameters.Add("@Can", SqlDbType.VarChar).Value = "0";
                                                insertCdxTab3.Parameters.Add("@NomL", SqlDbType.VarChar).Value = pdvCdxTabNomLServ;
                                                insertCdxTab3.Parameters.Add("@Not", SqlDbType.VarChar).Value = pdvNot.ToString();
                                                await insertCdxTab3.ExecuteNonQueryAsync();
                                            }
                                        }

                                        // The order comment is inserted once after each product
                                        // line, as in the detail stage. An empty comment skips
                                        // straight to the next line.
                                        if (string.IsNullOrEmpty(orderTicket.OrderComments))
                                        {
                                            continue;
                                        }

                                        pdvCdxTabPluServ = "88990";
                                        pdvCdxTabNomLServ = "   " + orderTicket.OrderComments;
                                        await using (SqlCommand insertCdxTab4 = new(qFoleCmdTab, conn))
                                        {
                                            insertCdxTab4.Parameters.Add("@Cve", SqlDbType.Int).Value = pdvFolCmd;
                                            insertCdxTab4.Parameters.Add("@Plu", SqlDbType.VarChar).Value = pdvCdxTabPluServ;
                                            insertCdxTab4.Parameters.Add("@Can", SqlDbType.VarChar).Value = "0";
                                            insertCdxTab4.Parameters.Add("@NomL", SqlDbType.VarChar).Value = pdvCdxTabNomLServ;
                                            insertCdxTab4.Parameters.Add("@Not", SqlDbType.VarChar).Value = pdvNot.ToString();
                                            await insertCdxTab4.ExecuteNonQueryAsync();
                                        }
                                    }
                                }
                            }
                            await conn.CloseAsync();
                        }
                    }
                }
                catch (Exception)
                {
                    orderResponse.Msg = "Error al insertar PdvCdxTab";
                    orderResponse.Status = 500;

                    // Logged as a warning without the exception object.
                    _logger.LogWarning("InsertOrder - {order} {msg} -- SessionID: {guid} ip: {ip} path: {path}", orderTicket.Order, orderResponse.Msg, _contextService.Guid, _contextService.Ip, _contextService.Path);
                }

                #endregion

                #region FolioCmdTab
                // Command header. One PdvCtaTab row ties pdvFolCmd to the account folio, waiter,
                // position, type and client. Sta comes from pdvNota "0" and Vta from
                // RemotePrintersSalesType, default "3". As with PdvCdxTab, a failure is only
                // logged and the order still reports success.
                try
                {
                    string qFoleCmdTab = "INSERT INTO PdvCtaTab (PdvCtaTab_Cve, PdvCtaTab_Cta, PdvCtaTab_Emp, PdvCtaTab_Per, PdvCtaTab_Not, PdvCtaTab_Pos, PdvCtaTab_Tip, PdvCtaTab_Sta, PdvCtaTab_Cli, PdvCtaTab_Vta)" +
                                         "VALUES (@Cve, @Cta, @Emp, @Per, @Not, @Pos, @Tip, @Sta, @Cli, @Vta);" +
                                         "SELECT SCOPE_IDENTITY();";

                    if (production)
                    {
                        await using (SqlConnection conn = new(constr))
                        {
                            await using (SqlCommand insertCtaTab = new(qFoleCmdTab, conn))
                            {
                                insertCtaTab.Parameters.Add("@Cve", SqlDbType.Int).Value = pdvFolCmd;
                                insertCtaTab.Parameters.Add("@Cta", SqlDbType.VarChar).Value = pdvFol ?? "";
                                insertCtaTab.Parameters.Add("@Emp", SqlDbType.VarChar).Value = pdvAbr ?? "";
                                // Per, Not and Tip are sent as strings through VarChar parameters.
                                // Cta is the six-character account folio.
                                insertCtaTab.Parameters.Add("@Per", SqlDbType.VarChar).Value = pdvPer.ToString();
                                insertCtaTab.Parameters.Add("@Not", SqlDbType.VarChar).Value = pdvNot.ToString();
                                insertCtaTab.Parameters.Add("@Pos", SqlDbType.VarChar).Value = pdvPos ?? "";
                                insertCtaTab.Parameters.Add("@Tip", SqlDbType.VarChar).Value = pdvTip.ToString();
                                insertCtaTab.Parameters.Add("@Sta", SqlDbType.VarChar).Value = pdvNota;
                                insertCtaTab.Parameters.Add("@Cli", SqlDbType.VarChar).Value = pdvCli ?? "";
                                insertCtaTab.Parameters.Add("@Vta", SqlDbType.VarChar).Value = remotePrintersSalesType ?? "";

                                // The connection opens only after all parameters are set, and
                                // closes before the using blocks dispose it.
                                await conn.OpenAsync();
                                await insertCtaTab.ExecuteNonQueryAsync();
                                await conn.CloseAsync();
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    orderResponse.Msg = "Error al insertar PdvCtaTab";
                    orderResponse.Status = 500;

                    _logger.LogWarning("InsertOrder - {order} {msg} -- SessionID: {guid} ip: {ip} path: {path}", orderTicket.Order, orderResponse.Msg, _contextService.Guid, _contextService.Ip, _contextService.Path);
                }
                #endregion

                // Success is reported whenever execution reaches this point, including runs with
                // Production false, where nothing was written. Folio is the padded account folio.
                orderResponse.Folio = pdvFol;
                orderResponse.Msg = "Cuenta registrada correctamente";
                orderResponse.Status = 200;

                _logger.LogInformation("InsertOrder - {order} {msg} -- SessionID: {guid} ip: {ip} path: {path}", orderTicket.Order, orderResponse.Msg, _contextService.Guid, _contextService.Ip, _contextService.Path);
            }
            catch (Exception ex)
            {
                // Errors not handled by a stage land here with the generic message. Rows written
                // by stages that already ran remain.
                _logger.LogCritical(ex, "InsertOrder - {order} {ex} -- SessionID: {guid} ip: {ip} path: {path}", orderTicket.Order, ex.Message, _contextService.Guid, _contextService.Ip, _contextService.Path);
                orderResponse.Msg = "Error al capturar orden";
                orderResponse.Status = 500;
                return orderResponse;
            }

            // Reached after the success step or the swallowed command-table failures. Every
            // earlier failure leaves through its own return.
            return orderResponse;
        }
    }
}
