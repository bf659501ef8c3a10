/*
 * Settles payment on an open point-of-sale account. It checks the ticket and payment PLU, draws a
 * folio from a stored procedure, finds the order's open PdvCta row and checks the cashier. It then
 * computes subtotal and tax, and in one transaction marks the account with the folio and amount
 * and moves the linked PdvCdx rows to the new account number. Three connections are opened against
 * the PDV database whose name comes from the context service. Failed checks return status 404, a
 * failed transaction returns 500 after rollback, success returns 200, and a PLU prefix outside the
 * allowed set throws ArgumentException.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GalsaTo.Interfaces.OnlineOrders;
using GalsaTo.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace GalsaTo.Services.OnlineOrders;

public partial class Orders : IOrders
{
    /// <summary>
    /// Most failures come back as an UpdatePagoResult rather than an exception, and uniqueid is
    /// only echoed back in early results and in the not-open message.
    /// </summary>
    public async Task<UpdatePagoResult> UpdatePagoEnPdvCta_v2Async(
    OrderTicket orderTicket,
    string? server,
    decimal charge,
    string paymentPlu,
    string uniqueid = "")
    {
        string folio = "";
        string folioTexto = "";
        string pdvPosOrder = "";

        if (orderTicket == null)
            return new UpdatePagoResult()
            {
                status = 404,
                msg = "El ticket no puede ser null",
                PdvCtaCta = "",
                PdvFolioProcedure = uniqueid,
                PdvCtaCon = 0
            };

        // The first two characters of the PLU pick the payment column, so shorter PLUs are
        // rejected here before Substring could throw.
        if (string.IsNullOrWhiteSpace(paymentPlu) || paymentPlu.Length < 2)
            return new UpdatePagoResult()
            {
                status = 404,
                msg = $"PLU inválido {paymentPlu}",
                PdvCtaCta = orderTicket.Order,
                PdvFolioProcedure = uniqueid,
                PdvCtaCon = 0
            };
        // Trailing semicolons are trimmed and one is added, so the Database key appends cleanly:
        // "Server=x;;" becomes "Server=x;Database=" followed by the PdvDbName value.
        var newCs = _contextService.MsSqlConn?.TrimEnd(';') + ";";
        newCs += $"Database={_contextService.PdvDbName}";

        await using var conn0 = new SqlConnection(newCs);
        // The folio is fetched before the account lookup and is reported back as PdvFolioProcedure
        // in the later results.
        await using var comm0 = new SqlCommand(@"EXEC dbo.sp_FolioSat", conn0);
        comm0.CommandType = CommandType.Text;
        await conn0.OpenAsync();
        var Folio1 = Convert.ToString(await comm0.ExecuteScalarAsync());
        await conn0.CloseAsync();
        // The text folio is zero-padded to six digits, so 42 becomes 000042, while folio keeps the
        // unpadded value.
        folioTexto = Folio1.PadLeft(6, '0');

        var strEnumPlu = paymentPlu.Substring(0, 2);
        var paymentPluField = $"PdvCta_{strEnumPlu}";

        // Only prefixes 91 to 99 are accepted, and because paymentPluField is placed into the
        // UPDATE as a column name, this set limits it to PdvCta_91 through PdvCta_99.
        var fieldsExtra = new HashSet<string>
        {
            "91","92","93","94","95","96","97","98","99"
        };

        if (fieldsExtra.Contains(strEnumPlu) == false)
        {
            throw new ArgumentException(
                $"PLU con prefijo {strEnumPlu} no corresponde a un campo permitido",
                nameof(paymentPlu));
        }

        // The order number padded to six digits is the key for finding the open account, so order
        // 123 is looked up as 000123.
        var numCtaForChildren = orderTicket.Order.PadLeft(6, '0');
        var posOrder = _configuration["LocalOrderPos"] ?? "01";
        pdvPosOrder = posOrder;
        // Obtener Server
        var cashier = _configuration["Cashier"] ?? "1001";
        var hrc = DateTime.Now.ToString("HH:mm");
        var subTotal = orderTicket.SubTotal;
        // The new account number is the table number when there is one, otherwise the padded order
        // number, and either way it is padded to six digits.
        var posOrderFolio = orderTicket.TableNumber ?? numCtaForChildren;
        posOrderFolio = posOrderFolio.PadLeft(6, '0');
        folio = Folio1;

        // Si no viene cajero, asignar el default
        if (string.IsNullOrWhiteSpace(server))
            server = cashier;

        // ====================================================
        //   UPDATE en PdvCta
        // ====================================================
        int numConsumoForChildrens = 0;

        await using var conn = new SqlConnection(newCs);
        // PdvCta_StaAbi = 0 selects an account that is still open, and the update below sets it to
        // 1, so a repeated payment for the same order finds no row and returns 404.
        await using var getConComm = new SqlCommand(@"
SELECT PdvCta_Con
FROM PdvCta
WHERE PdvCta_Pos = @Pos AND PdvCta_Cta = @Cta AND PdvCta_StaAbi = 0", conn);
        getConComm.Parameters.AddWithValue("@Pos", pdvPosOrder);
        getConComm.Parameters.AddWithValue("@Cta", numCtaForChildren);
        await conn.OpenAsync();
        await using var reader2 = await getConComm.ExecuteReaderAsync();
        if (await reader2.ReadAsync())
        {
            numConsumoForChildrens = reader2.GetInt32(0);
        }
        else
        {
            return new UpdatePagoResult()
            {
                status = 404,
                msg = $"La Orden {numCtaForChildren} folio {uniqueid} no se encuentra abierta.",
                PdvCtaCta = posOrderFolio,
                PdvFolioProcedure = Folio1,
                PdvCtaCon = numConsumoForChildrens
            };
        }

        // The cashier code is looked up in _idxEmp, and an unknown code, including the configured
        // default, returns 404 before PdvCta is changed.
        var dtEmp = await CatDataTable("emp");
        DataRow? rowSrv = null;
        if (!string.IsNullOrWhiteSpace(server))
            _idxEmp.TryGetValue(server, out rowSrv);
        if (rowSrv is null)
        {
            return new UpdatePagoResult()
            {
                status = 404,
                msg = $"Cajero {server} no encontrado.",
                PdvCtaCta = orderTicket.Order,
                PdvFolioProcedure = uniqueid,
                PdvCtaCon = numConsumoForChildrens
            };
        }

        decimal decPdvPrm_Iva = 0M;
        decimal decSubTotalCalc = 0M;
        decimal decIvaCalc = 0M;
        // The default vector is 250 zeros, so without a prm value character 37 is 0 and tax is
        // treated as included.
        string? vecPdv = Strings.StrDup(250, "0");
        var taxInc = false;

        var dtAttr = await CatDataTable("prm");
        // Every prm row is read, so when several rows hold these columns the last row's values
        // win.
        foreach (DataRow row in dtAttr.Rows)
        {
            if (row.Table.Columns.Contains("PdvPrm_Iva"))
            {
                decPdvPrm_Iva = Convert.ToDecimal(row["PdvPrm_Iva"]);
            }
            if (row.Table.Columns.Contains("PdvPrm_VecPdv"))
            {
                vecPdv = Convert.ToString(row["PdvPrm_VecPdv"]);
            }

        }
        try
        {
            // Any character 37 other than 1 means prices include tax, and a null vector also gives
            // true. A vector shorter than 38 characters throws and falls back to included.
            taxInc = vecPdv?.Substring(37, 1) != "1"; // impuesto incluido en caja
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "UpdatePagoEnPdvCta_v2Async - order: {order} - taxInc -- SessionID: {guid} ip: {ip} path: {path}", orderTicket.Order, _contextService.Guid, _contextService.Ip, _contextService.Path);
            taxInc = true;
        }
        try
        {
            if (taxInc)
            {
                // The included tax is backed out of the total: with subtotal 116 and PdvPrm_Iva
                // 16, the rate becomes 0.16, SubCalc 100 and IvaCalc 16.
                decPdvPrm_Iva = decPdvPrm_Iva / 100;
                decSubTotalCalc = subTotal / (1 + decPdvPrm_Iva);
                decIvaCalc = decSubTotalCalc * decPdvPrm_Iva;
            }
            else
            {
                // Otherwise each PLU's subtotal and tax are summed and the sum is added to
                // subTotal, so 100 with one PLU of 100 plus 16 tax becomes 216. With no PLUs, both
                // sums stay 0.
                if (orderTicket.Plus != null && orderTicket.Plus.Count > 0)
                {
                    foreach (var plu in orderTicket.Plus)
                    {
                        decSubTotalCalc += plu.SubTotal;
                        decIvaCalc += plu.Tax;
                    }
                    subTotal += decSubTotalCalc + decIvaCalc;
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "UpdatePagoEnPdvCta_v2Async - order: {order} - decPdvPrm_Iva -- SessionID: {guid} ip: {ip} path: {path}", orderTicket.Order, _contextService.Guid, _contextService.Ip, _contextService.Path);
        }

        // The charged amount is written both to PdvCta_Cre and to the chosen payment column.
        // OUTPUT returns the PdvCta_Con of each updated row for the PdvCdx step.
        string updatePagoPdvCta = @$"    UPDATE PdvCta SET
        PdvCta_Cre = @PdvCta_Cre,
        PdvCta_Cta = @PdvCta_Cta,
        PdvCta_Caj = @PdvCta_Caj,
        PdvCta_Fol = @PdvCta_Fol,
        PdvCta_Hrc = @PdvCta_Hrc,
        PdvCta_Sta = 0,
        PdvCta_StaAbi = 1,
        {paymentPluField} = @PdvCta_Cre,
        PdvCta_FolTxt = @PdvCta_FolTxt,
        PdvCta_SubCalc = @PdvCta_SubCalc,
        PdvCta_IvaCalc = @PdvCta_IvaCalc
    OUTPUT inserted.pdvcta_con
    WHERE PdvCta_Con = @PdvCta_Con";

        await using var conn2 = new SqlConnection(newCs);
        await conn2.OpenAsync();
        // The account update and the PdvCdx changes share one transaction, so a failure in either
        // rolls both back.
        await using var trans = await conn2.BeginTransactionAsync();

        try
        {
            await using var comm = new SqlCommand(updatePagoPdvCta, conn2, (SqlTransaction)trans);
            comm.Parameters.AddWithValue("@PdvCta_Con", numConsumoForChildrens);
            comm.Parameters.AddWithValue("@PdvCta_Cre", subTotal);
            comm.Parameters.AddWithValue("@PdvCta_Caj", server);
            comm.Parameters.AddWithValue("@PdvCta_Fol", folio);
            comm.Parameters.AddWithValue("@PdvCta_FolTxt", folioTexto);
            comm.Parameters.AddWithValue("@PdvCta_SubCalc", decSubTotalCalc);
            comm.Parameters.AddWithValue("@PdvCta_IvaCalc", decIvaCalc);
            comm.Parameters.AddWithValue("@PdvCta_Hrc", hrc);
            comm.Parameters.AddWithValue("@PdvCta_Pos", pdvPosOrder);
            comm.Parameters.AddWithValue("@PdvCta_Cta", posOrderFolio);
            comm.Parameters.AddWithValue("@PdvCta_CtaOld", numCtaForChildren);
            var consumptions = new List<int>();
            // The reader is closed in this block before further commands run on the same
            // connection.
            await using (var reader = await comm.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    consumptions.Add(reader.GetInt32(0));
                }
            }
            string insPagosPdvPlu = @"UPDATE PdvCdx SET PdvCdx_Cta = @numCta WHERE PdvCdx_Ptr = @PdvCdx_Ptr";
            // Each returned PdvCta_Con is used as a PdvCdx_Ptr key, moving those rows to the new
            // account number.
            foreach (var consumoPtr in consumptions)
            {
                await using var commandPlu = new SqlCommand(insPagosPdvPlu, conn2, (SqlTransaction)trans);
                commandPlu.Parameters.AddWithValue("@numCta", posOrderFolio);
                commandPlu.Parameters.AddWithValue("@PdvCdx_Ptr", consumoPtr);
                await commandPlu.ExecuteNonQueryAsync();
            }

            await trans.CommitAsync();
        }
        catch (Exception ex)
        {
            // After rollback, the exception message is returned with status 500, and conn2 is
            // disposed through await using.
            await trans.RollbackAsync();

            return new UpdatePagoResult()
            {
                status = 500,
                msg = ex.Message,
                PdvCtaCon = numConsumoForChildrens,
                PdvCtaCta = posOrderFolio,
                PdvFolioProcedure = Folio1
            };
        }
        await conn2.CloseAsync();

        return new UpdatePagoResult()
        {
            status = 200,
            msg = "",
            PdvCtaCon = numConsumoForChildrens,
            PdvCtaCta = posOrderFolio,
            PdvFolioProcedure = Folio1
        };
    }
}
