/*
 * Records one payment against an open order in the point-of-sale database and, once the order
 * counts as fully paid, closes its account with a new folio. The method reads settings, the
 * terminal row and the payment PLU from the idxPrm, idxPos and idxPlu lookups, and works out
 * pre-tax and tax totals from the order's non-voided items. Inside one SQL transaction it inserts
 * the payment row, recalculates the PdvCdx splits for the pointer, and either stamps the PdvCta
 * account or only queues a PdvImpTab row. Failures after the connection opens come back as a
 * Status 500 result instead of an exception.
 */
using System.Collections.Concurrent;
using System.Linq;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using GalsaTo.Interfaces.Cdx;
using GalsaTo.Interfaces.Ctd;
using GalsaTo.Interfaces.Pdv;
using GalsaTo.Infrastructure;
using GalsaTo.Models;

namespace GalsaTo.Services.Pdv
{
    public partial class Pdv : IPdv
    {
        /// <summary>
        /// Returns Status 200 with the folio on success, or Status 500 with a message. Exceptions
        /// raised before the connection is opened, such as a missing PLU or a PLU shorter than two
        /// characters, propagate to the caller instead.
        /// </summary>
        public async Task<PdvOrderPaymentResult> UpdatePaymentOnBdPdvAsync(PdvOrderPaymentDto dto, int pointer, PdvOrder pdvOrder)
        {
            // Strips a trailing semicolon from the base connection string so the Database clause
            // can be appended as a new key.
            var conStr = $"{_contextService.MsSqlConn?.TrimEnd(';')};Database={_contextService.PdvDbName}";

            // A null PLU on the DTO falls back to "92". Its first two characters pick the PdvCta
            // column credited when the account is closed.
            var pluPayment = dto.PaymentMethodPlu ?? "92";
            int Folio = -1;
            bool taxInclusivePayment = false;
            var prefijo = pluPayment.Substring(0, 2);
            var campoFUT = $"PdvCta_{prefijo}";
            var prefijosPermitidos = new HashSet<string> { "91", "92", "93", "94", "95", "96", "97", "98", "99" };
            // Only nine prefixes pass this check. That limits campoFUT, which is placed directly
            // into the UPDATE text, to the columns PdvCta_91 through PdvCta_99.
            if (!prefijosPermitidos.Contains(prefijo))
                return new PdvOrderPaymentResult { Status = 500, Msg = $"PLU con prefijo {prefijo} no corresponde a un campo permitido", Pointer = pointer, Order = pdvOrder.Order, Folio = Folio };

            var orden      = pdvOrder.Order;
            var sti        = dto.Terminal;
            var employee   = dto.Cashier;
            var hora       = DateTime.Now.ToString("HH:mm");
            var fechaHora  = DateTime.Now;
            // The order's subtotal plus tax is the amount that payments, net of tips, must reach
            // before a partial payment closes the account.
            var paid       = pdvOrder.SubTotal + pdvOrder.Tax;
            var descuentos = pdvOrder.Credits;
            var propina    = pdvOrder.Tips;
            var change     = pdvOrder.Change;
            var cobro      = dto.Amount;
            var tip        = dto.TipAmount;
            var nota       = 1;
            var notaFCH    = DateTime.Now.ToString("HH:mm");
            var notaCTD    = DateTime.Now;
            var notaPRF    = '1';
            var notaCP     = dto.Order;
            var accountKey = dto.Cashier;
            var modifica   = "1";
            decimal ivaRate = 0;
            decimal pdvTca = 1;

            // If the settings row or its vector field is missing, a string of 250 '0' characters
            // is used instead. That default sends the check below down the tax-inclusive branch.
            var v = idxPrm.TryGetValue("0001", out var r0001) && r0001["PdvPrm_VecPdv"] != DBNull.Value ? r0001["PdvPrm_VecPdv"].ToString() : new string('0', 250);
            // The tax rate is a percentage and falls back to 8 when the settings row or its value
            // is missing.
            ivaRate = idxPrm.TryGetValue("0001", out var h) && h["PdvPrm_Iva"] != DBNull.Value ? Convert.ToDecimal(h["PdvPrm_Iva"]) : 8;
            try
            {
                // The character at index 37 chooses the mode: "1" means tax-exclusive, and
                // anything else means tax-inclusive.
                if (v.Substring(37, 1)=="1"){
                    taxInclusivePayment = false;
                } else {
                    taxInclusivePayment = true;
                };
            }catch (Exception){
                _logger.LogWarning("UpdatePaymentOnBdPdvAsync - order: {order} - taxInc -- SessionID: {guid} ip: {ip} path: {path}",dto.Order, _contextService.Guid, _contextService.Ip, _contextService.Path);
                taxInclusivePayment = true;
            }

            decimal preSubtotalTax = 0;
            decimal preIvaTax = 0;
            // When the order has no items, preSubtotalTax and preIvaTax stay 0, and those zeros
            // are written to PdvCta.
            if (pdvOrder.Plus is { Count: > 0 })
            {
                // Voided items are skipped, but every sub-item of a kept item is added without
                // checking its own void flag.
                var orderPluNoMod = pdvOrder.Plus.Where(pl => !pl.IsVoided).ToList();
                decimal subTotal2 = 0;
                decimal subIva2 = 0;
                foreach (var plu in orderPluNoMod)
                {
                    subTotal2 += plu.SubTotal;
                    subIva2 += plu.Tax;
                    if (plu.SubPlus is { Count: > 0 })
                    {
                        subTotal2 += plu.SubPlus.Sum(sp => sp.SubTotal);
                        subIva2 += plu.SubPlus.Sum(sp => sp.Tax);
                    }
                }
                // In tax-inclusive mode the gross amount is split again at ivaRate. For example,
                // 100 subtotal + 8 tax at 8% gives 108 / 1.08 = 100 pre-tax and 100 × 0.08 = 8
                // tax. Otherwise the item sums are used as they are.
                if (taxInclusivePayment)
                {
                    preSubtotalTax = (subTotal2 + subIva2) / (1 + (ivaRate / 100m));
                    preIvaTax = preSubtotalTax * (ivaRate / 100m);
                }
                else
                {
                    preSubtotalTax = subTotal2;
                    preIvaTax = subIva2;
                }
            }

            // The terminal's sixth column becomes the PdvPag_Loc value, or "1" when the terminal
            // is unknown or the column is null.
            if (idxPos.TryGetValue(sti, out var caja) && caja != null) modifica = caja[5]?.ToString() ?? "1";

            // The exchange-rate factor defaults to 1 when it is missing.
            pdvTca = idxPrm.TryGetValue("0001", out var prow) && prow["PdvPrm_Tca"] != DBNull.Value ? Convert.ToDecimal(prow["PdvPrm_Tca"]) : 1;

            // The payment PLU must exist in the catalogue. Its second and third columns supply the
            // local and alternate names stored with the payment.
            if (!idxPlu.TryGetValue(pluPayment, out var pay) || pay == null)
                throw new Exception($"PLU {pluPayment} no encontrado en catálogo");

            var payNomLoc = pay[1]?.ToString() ?? "";
            var payNomCol = pay[2]?.ToString() ?? "";

            await using var con = new SqlConnection(conStr);
            await con.OpenAsync();
            // Every write below except the folio request runs in this transaction. The outer
            // finally closes the connection on every path, including the early returns.
            await using var tx = (SqlTransaction)await con.BeginTransactionAsync();
            try
            {
                try
                {
                    // cob receives the sum of PdvPag_Imp and pay_ the sum of PdvPag_Pro across all
                    // payments for this pointer, the new one included.
                    decimal cob = 0, pay_ = 0;
                    // The insert and the SUM run as one batch inside the transaction, so the
                    // totals already count the row just inserted.
                    await using (var incPdvPag = new SqlCommand(@"INSERT INTO PdvPag (
    PdvPag_Ptr, PdvPag_Hor, PdvPag_Fec, PdvPag_Pos, PdvPag_Cta,
    PdvPag_Not, PdvPag_StaEnv, PdvPag_Abr, PdvPag_Ord, PdvPag_Loc,
    PdvPag_Plu, PdvPag_NomL, PdvPag_NomC, PdvPag_Imp, PdvPag_Pro,
    PdvPag_Tca, PdvPag_Nota, PdvPag_Ext
)
VALUES (
    @PdvPag_Ptr, @PdvPag_Hor, @PdvPag_Fec, @PdvPag_Pos, @PdvPag_Cta,
    @PdvPag_Not, @PdvPag_StaEnv, @PdvPag_Abr, @PdvPag_Ord, @PdvPag_Loc,
    @PdvPag_Plu, @PdvPag_NomL, @PdvPag_NomC, @PdvPag_Imp, @PdvPag_Pro,
    @PdvPag_Tca, @PdvPag_Nota, @PdvPag_Ext);

SELECT SUM(PdvPag_Imp) AS imp, SUM(PdvPag_Pro) AS pro FROM PdvPag WHERE PdvPag_Ptr = @PdvPag_Ptr;", con, tx))
                    {
                        incPdvPag.Parameters.Add("@PdvPag_Ptr", System.Data.SqlDbType.Int).Value = pointer;
                        incPdvPag.Parameters.Add("@PdvPag_Hor", System.Data.SqlDbType.Char, 5).Value = notaFCH;
                        incPdvPag.Parameters.Add("@PdvPag_Fec", System.Data.SqlDbType.DateTime).Value = notaCTD;
                        incPdvPag.Parameters.Add("@PdvPag_Pos", System.Data.SqlDbType.Char, 4).Value = sti;
                        incPdvPag.Parameters.Add("@PdvPag_Cta", System.Data.SqlDbType.Char, 8).Value = notaCP;
                        incPdvPag.Parameters.Add("@PdvPag_Not", System.Data.SqlDbType.Int).Value = nota;
                        incPdvPag.Parameters.Add("@PdvPag_StaEnv", System.Data.SqlDbType.Char, 1).Value = "s";
                        incPdvPag.Parameters.Add("@PdvPag_Abr", System.Data.SqlDbType.Char, 8).Value = accountKey;
                        incPdvPag.Parameters.Add("@PdvPag_Ord", System.Data.SqlDbType.Char, 8).Value = employee;
                        incPdvPag.Parameters.Add("@PdvPag_Loc", System.Data.SqlDbType.Char, 8).Value = modifica;
                        incPdvPag.Parameters.Add("@PdvPag_Plu", System.Data.SqlDbType.Char, 16).Value = pluPayment;
                        incPdvPag.Parameters.Add("@PdvPag_NomL", System.Data.SqlDbType.NVarChar, 128).Value = payNomLoc;
                        incPdvPag.Parameters.Add("@PdvPag_NomC", System.Data.SqlDbType.NVarChar, 64).Value = payNomCol;

                        incPdvPag.Parameters.Add("@PdvPag_Nota", System.Data.SqlDbType.NVarChar, 256).Value = notaPRF.ToString();
                        var impParam = incPdvPag.Parameters.Add("@PdvPag_Imp", System.Data.SqlDbType.Decimal);
                        impParam.Precision = 18; impParam.Scale = 2;
                        // The stored amount includes the tip. For example, Amount 100 and
                        // TipAmount 10 give Imp 110, Pro 10 and Ext −110.
                        impParam.Value = dto.Amount + dto.TipAmount;

                        var proParam = incPdvPag.Parameters.Add("@PdvPag_Pro", System.Data.SqlDbType.Decimal);
                        proParam.Precision = 18; proParam.Scale = 2;
                        proParam.Value = dto.TipAmount;

                        var tcaParam = incPdvPag.Parameters.Add("@PdvPag_Tca", System.Data.SqlDbType.Decimal);
                        tcaParam.Precision = 18; tcaParam.Scale = 6;
                        tcaParam.Value = pdvTca;

                        var extParam = incPdvPag.Parameters.Add("@PdvPag_Ext", System.Data.SqlDbType.Decimal);
                        extParam.Precision = 18; extParam.Scale = 2;
                        extParam.Value = (dto.Amount + dto.TipAmount) * -1;

                        await using var reader = await incPdvPag.ExecuteReaderAsync();
                        // SUM yields NULL only when no rows match, so each NULL total is read as
                        // 0.
                        if (await reader.ReadAsync())
                        {
                            cob   = !reader.IsDBNull(0) ? reader.GetDecimal(0) : 0m;
                            pay_  = !reader.IsDBNull(1) ? reader.GetDecimal(1) : 0m;
                        }
                    }

                    // Recalculate PdvCdx subtotal/tax splits right after payment insertion.
                    await using (var recalcCmd = new SqlCommand(@"
UPDATE c
   SET c.PdvCdx_SubCalc = CASE
                              WHEN @taxInc = 1
                                  THEN (ISNULL(c.PdvCdx_Sub,0) + ISNULL(c.PdvCdx_Iva,0)) / (1 + (@ivaRate/100.0))
                              ELSE ISNULL(c.PdvCdx_Sub,0)
                          END,
       c.PdvCdx_IvaCalc = CASE
                              WHEN @taxInc = 1
                                  THEN ((ISNULL(c.PdvCdx_Sub,0) + ISNULL(c.PdvCdx_Iva,0)) / (1 + (@ivaRate/100.0))) * (@ivaRate/100.0)
                              ELSE ISNULL(c.PdvCdx_Iva,0)
                          END
FROM dbo.PdvCdx AS c
WHERE c.PdvCdx_Ptr = @pointer
  AND ISNULL(LTRIM(RTRIM(c.PdvCdx_Vod)),'') <> 'V';
", con, tx))
                    {
                        // The UPDATE repeats the C# split for each PdvCdx row of this pointer. It
                        // skips rows whose trimmed void mark is 'V' and treats null amounts as 0.
                        recalcCmd.Parameters.Add("@pointer", System.Data.SqlDbType.Int).Value = pointer;
                        recalcCmd.Parameters.Add("@taxInc", System.Data.SqlDbType.Bit).Value = taxInclusivePayment;
                        recalcCmd.Parameters.Add("@ivaRate", System.Data.SqlDbType.Decimal).Value = ivaRate;
                        // Ensure param has previsible precision/scale
                        recalcCmd.Parameters["@ivaRate"].Precision = 9;
                        recalcCmd.Parameters["@ivaRate"].Scale = 4;

                        await recalcCmd.ExecuteNonQueryAsync();
                    }

                    var openBranch = false;

                    // A partial payment starts with Folio 0 and closes the account only when
                    // payments minus tips cover the order total. For example, payments of 60 and
                    // 50 with 10 of tip give cob 110 and pay_ 10, and 100 ≥ 100 closes the
                    // account.
                    if (dto.IsPartialPayment)
                    {
                        Folio = 0;
                        if (cob - pay_ >= paid)
                            openBranch = true;
                    }else{
                        openBranch = true;
                    }
                    if (openBranch)
                    {
                        // The folio comes from sp_FolioSat on a separate connection that is not
                        // enlisted in tx. Rolling back tx therefore does not undo what the
                        // procedure does.
                        await using var folioCmdConn = new SqlConnection(conStr);
                        await using (var folioCmd = new SqlCommand("EXEC dbo.sp_FolioSat", folioCmdConn))
                        {
                            folioCmd.CommandType = System.Data.CommandType.Text;
                            await folioCmdConn.OpenAsync();
                            var scalar = await folioCmd.ExecuteScalarAsync();
                            Folio = Convert.ToInt32(scalar);
                            await folioCmdConn.CloseAsync();

                            // The folio is also stored as text padded to six digits, so 42 becomes
                            // "000042".
                            var folioCharacter = Folio.ToString().PadLeft(6, '0');

                            // The UPDATE marks the account closed, credits the whole paid amount
                            // to the PLU-prefix column, and stores the folio, tips and
                            // recalculated splits. The OUTPUT clause returns the key of each
                            // updated row.
                            await using var inspdvcta = new SqlCommand($@"    UPDATE PdvCta SET
        PdvCta_Cre = @PdvCta_Cre,
        PdvCta_Cta = @PdvCta_Cta,
        PdvCta_Caj = @PdvCta_Caj,
        PdvCta_Fol = @PdvCta_Fol,
        PdvCta_Hrc = @PdvCta_Hrc,
        PdvCta_Pro = @PdvCta_Pro,
        PdvCta_Sta = 1,
        PdvCta_StaAbi = 1,
        {campoFUT} = @PdvCta_Cre,
        PdvCta_FolTxt = @PdvCta_FolTxt,
        PdvCta_SubCalc = @PdvCta_SubCalc,
        PdvCta_IvaCalc = @PdvCta_IvaCalc
    OUTPUT inserted.pdvcta_con
    WHERE PdvCta_Con = @PdvCta_Con", con,tx);
                            inspdvcta.Parameters.AddWithValue("@PdvCta_Con", pointer);
                            inspdvcta.Parameters.AddWithValue("@PdvCta_Cre", cob);
                            inspdvcta.Parameters.AddWithValue("@PdvCta_Caj", employee);
                            inspdvcta.Parameters.AddWithValue("@PdvCta_Fol", Folio);
                            inspdvcta.Parameters.AddWithValue("@PdvCta_FolTxt", folioCharacter);
                            inspdvcta.Parameters.AddWithValue("@PdvCta_SubCalc", preSubtotalTax);
                            inspdvcta.Parameters.AddWithValue("@PdvCta_IvaCalc", preIvaTax);

                            inspdvcta.Parameters.AddWithValue("@PdvCta_Hrc", hora);
                            inspdvcta.Parameters.AddWithValue("@PdvCta_Pos", sti);
                            inspdvcta.Parameters.AddWithValue("@PdvCta_Cta", orden);
                            inspdvcta.Parameters.AddWithValue("@PdvCta_Pro", pay_);
                            // ExecuteScalar returns null when no PdvCta row matched, which maps to
                            // −1. Any key other than pointer is also treated as a failure.
                            var affected = await inspdvcta.ExecuteScalarAsync();
                            int affectedInt = affected is int ai ? ai : Convert.ToInt32(affected ?? -1);
                            if (affectedInt == -1 || affectedInt != pointer)
                            {
                                // Rolls back the payment insert and the PdvCdx recalculation, then
                                // returns the failure. The Folio already fetched is still
                                // reported.
                                await tx.RollbackAsync();
                                return new PdvOrderPaymentResult
                                {
                                    Status = 500,
                                    Msg = affectedInt == -1
                                        ? "No se actualizó ningún registro en PdvCta."
                                        : "El registro actualizado en PdvCta no coincide con el pointer esperado.",
                                    Pointer = pointer,
                                    Order = pdvOrder.Order,
                                    Folio = Folio
                                };
                            }
                        }
                        // Closing the account queues a PdvImpTabC row with status 0 and the note
                        // number for this pointer and terminal.
                        await using (var inserttab = new SqlCommand(@"INSERT INTO PdvImpTabC (
    PdvImpTabC_Ptr, PdvImpTabC_Pos, PdvImpTabC_Emp, PdvImpTabC_Sta, PdvImpTabC_Not)
VALUES (
    @PdvImpTabC_Ptr, @PdvImpTabC_Pos, @PdvImpTabC_Emp, @PdvImpTabC_Sta, @PdvImpTabC_Not);", con,tx))
                        {
                            inserttab.Parameters.Add("@PdvImpTabC_Ptr", System.Data.SqlDbType.Int);
                            inserttab.Parameters.Add("@PdvImpTabC_Pos", System.Data.SqlDbType.Char);
                            inserttab.Parameters.Add("@PdvImpTabC_Emp", System.Data.SqlDbType.Char);
                            inserttab.Parameters.Add("@PdvImpTabC_Sta", System.Data.SqlDbType.Char);
                            inserttab.Parameters.Add("@PdvImpTabC_Not", System.Data.SqlDbType.Char);

                            inserttab.Parameters["@PdvImpTabC_Ptr"].Value = pointer;
                            inserttab.Parameters["@PdvImpTabC_Pos"].Value = sti;
                            inserttab.Parameters["@PdvImpTabC_Emp"].Value = employee;
                            inserttab.Parameters["@PdvImpTabC_Sta"].Value = 0;
                            inserttab.Parameters["@PdvImpTabC_Not"].Value = nota;
                            await inserttab.ExecuteNonQueryAsync();
                        }
                    }
                    else
                    {
                        // While the account stays open, the same data goes to PdvImpTab instead of
                        // PdvImpTabC.
                        await using (var inserttab = new SqlCommand(@"INSERT INTO PdvImpTab (
    PdvImpTab_Ptr, PdvImpTab_Pos, PdvImpTab_Emp, PdvImpTab_Sta, PdvImpTab_Not)
VALUES (
    @PdvImpTab_Ptr, @PdvImpTab_Pos, @PdvImpTab_Emp, @PdvImpTab_Sta, @PdvImpTab_Not);", con,tx))
                        {
                            inserttab.Parameters.Add("@PdvImpTab_Ptr", System.Data.SqlDbType.Int);
                            inserttab.Parameters.Add("@PdvImpTab_Pos", System.Data.SqlDbType.Char);
                            inserttab.Parameters.Add("@PdvImpTab_Emp", System.Data.SqlDbType.Char);
                            inserttab.Parameters.Add("@PdvImpTab_Sta", System.Data.SqlDbType.Char);
                            inserttab.Parameters.Add("@PdvImpTab_Not", System.Data.SqlDbType.Char);

                            inserttab.Parameters["@PdvImpTab_Ptr"].Value = pointer;
                            inserttab.Parameters["@PdvImpTab_Pos"].Value = sti;
                            inserttab.Parameters["@PdvImpTab_Emp"].Value = employee;
                            inserttab.Parameters["@PdvImpTab_Sta"].Value = 0;
                            inserttab.Parameters["@PdvImpTab_Not"].Value = nota;
                            await inserttab.ExecuteNonQueryAsync();
                        }
                    }
                    // Commits only after the payment, the recalculation and the closing or
                    // queueing step have all succeeded.
                    await tx.CommitAsync();
                }
                catch (Exception ex)
                {
                    // Any error inside the transaction rolls back every write made through tx and
                    // reports the exception message. Folio may be 0, −1 or an already fetched
                    // value.
                    await tx.RollbackAsync();
                    return new PdvOrderPaymentResult {
                        Status = 500,
                        Msg = ex.Message,
                        Pointer = pointer,
                        Order = orden,
                        Folio = Folio
                    };
                }
            }
            finally
            {
                await con.CloseAsync();
            }
            // Success reports Folio as the new folio when the account was closed, 0 for a partial
            // payment that left it open.
            return new PdvOrderPaymentResult {
                Status = 200,
                Msg = "",
                Pointer = pointer,
                Order = orden,
                Folio = Folio
            };
        }
    }
}
