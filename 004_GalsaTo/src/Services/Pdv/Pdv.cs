/*
 * Records a payment against a point-of-sale order identified by a pointer, and reports rejections
 * as a response with a status code and message instead of throwing. It fills in a missing cashier,
 * terminal, payment PLU and currency, loads four catalogs, logs the request on a separate
 * connection, and then opens one transaction on the orders database. When both a gateway and an
 * external transaction id are given, it takes a lock keyed by them and reserves the payment, and
 * it may return a ready response at that point. Otherwise it checks the catalogs, the order and
 * the amount, writes the payment through UpdatePaymentOnBdPdvAsync, records it, commits, and fills
 * in the response from a fresh read of the order.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using GalsaTo.Interfaces.Auth;
using GalsaTo.Interfaces.Pdv;
using GalsaTo.Models;

namespace GalsaTo.Services.Pdv;

public partial class Pdv : IPdv
{
    public async Task<PdvOrderPaymentResponse> SavePaymentOrderAsync(PdvOrderPaymentEntry dto, Guid pointer)
    {
        // A null entry is rejected before any catalog or database work, so nothing is written to
        // the payload log for it.
        if (dto == null)
        {
            _logger.LogWarning("SavePaymentOrderAsync - pdvOrderPaymentEntry is null.");
            return new PdvOrderPaymentResponse
            {
                Status = 400,
                Msg = "Error al registrar el pago: El objeto de pago es nulo."
            };
        }

        // The sales date is read once and passed to every rejection, reservation and finalization
        // below, so all of them use the same business day.
        var salesDate = await GetPdvCurrentSalesDateAsync();

        // The values after ?? apply only when the configuration key itself is missing; for
        // example, Terminal falls back to "01" when there is no "Pos" setting.
        dto.Cashier = UseOr(dto.Cashier, _configuration["Cashier"] ?? "");
        dto.Terminal = UseOr(dto.Terminal, _configuration["Pos"] ?? "01");
        dto.PaymentMethodPlu = UseOr(dto.PaymentMethodPlu, _configuration["DefaultPaymentPlu"] ?? "92201");
        dto.Currency = UseOr(dto.Currency, "MXN");

        var pluIndex = await _catalogs.GetIndexAsync(CatalogName.Plu);
        var empIndex = await _catalogs.GetIndexAsync(CatalogName.Emp);
        var posIndex = await _catalogs.GetIndexAsync(CatalogName.Pos);
        var prmIndex = await _catalogs.GetIndexAsync(CatalogName.Prm);

        // If any catalog is empty, the call is rejected with 500; no connection is open yet, so
        // null is passed for the connection and transaction.
        if (pluIndex.Count == 0 || empIndex.Count == 0 || posIndex.Count == 0 || prmIndex.Count == 0)
        {
            return await RejectAndLogAsync(null, null, dto, 500, "Error al registrar el pago: No se pudieron cargar los catálogos necesarios.", salesDate);
        }

        // Trimming a trailing semicolon before appending the Database setting keeps the string
        // from containing ";;".
        var ordersConnString = _contextService.MsSqlConn.TrimEnd(';') + ";Database=" + _contextService.OrdersDbName;

        // The request is logged in its own short transaction, so that record stays even if the
        // main transaction is rolled back later; a failure here only writes an error log.
        try
        {
            await using var connLog = new SqlConnection(ordersConnString);
            await connLog.OpenAsync();
            await using var txLog = (SqlTransaction)await connLog.BeginTransactionAsync();
            await LogPayloadAsync(connLog, txLog, dto, "request", "pdv.payment.request", payload: dto, orderPaymentInId: null);
            await txLog.CommitAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to log request payload.");
            // continuar, la idempotency responde igual
        }

        await using var conn = new SqlConnection(ordersConnString);
        await conn.OpenAsync();

        // Every check, reservation, finalization and payload link below shares this transaction,
        // and early exits pass it to RejectAndLogAsync.
        await using var tx = (SqlTransaction)await conn.BeginTransactionAsync();

        long? orderPaymentInId = null;

        // PAGO
        if (!string.IsNullOrWhiteSpace(dto.ExternalPaymentTransactionId) && !string.IsNullOrWhiteSpace(dto.Gateway))
        {
            // The lock key combines the gateway and the external id, for example "payment:G|T" for
            // gateway G and id T, and it is taken inside tx before the reservation.
            await ExecAppLockAsync(conn, tx, $"payment:{dto.Gateway}|{dto.ExternalPaymentTransactionId}");
            var (reservedPaymentInId, isSuccessPaymentResponse, pdvOrderPaymentResponse) = await ReservePaymentAsync(conn, tx, dto, salesDate, pointer, dto.IsProduction);

            // A true flag means the reservation already produced the final response, so the
            // transaction is committed with no further checks and that response is returned
            // unchanged.
            if (isSuccessPaymentResponse)
            {
                await tx.CommitAsync();

                try
                {
                    await using var connLog = new SqlConnection(ordersConnString);
                    await connLog.OpenAsync();
                    await using var txLog = (SqlTransaction)await connLog.BeginTransactionAsync();
                    await LogPayloadAsync(connLog, txLog, dto, "response", "pdv.payment.registered", payload: pdvOrderPaymentResponse, orderPaymentInId: reservedPaymentInId);
                    await txLog.CommitAsync();
                }
                catch
                {
                    // no afectar la respuesta de negocio
                }

                return pdvOrderPaymentResponse;
            }

            // The reserved row id is kept so the payment is finalized on that row instead of being
            // upserted as a new one.
            orderPaymentInId = reservedPaymentInId;
        }

        // This check runs after the reservation, so for gateway payments the reserved row already
        // exists inside tx when the rejection is issued.
        if (dto.Amount <= 0)
        {
            return await RejectAndLogAsync(conn, tx, dto, 400, "Error al registrar el pago: El campo 'Amount' debe ser mayor que cero.", salesDate);
        }

        var (okCashier, msgCashier) = EnsureInCatalog(empIndex, dto.Cashier, "cashier");
        if (!okCashier)
            return await RejectAndLogAsync(conn, tx, dto, 404, msgCashier, salesDate);

        var (okPos, msgPos) = EnsureInCatalog(posIndex, dto.Terminal, "terminal");
        if (!okPos)
            return await RejectAndLogAsync(conn, tx, dto, 404, msgPos, salesDate);

        var (okPrm, msgPrm) = EnsureInCatalog(pluIndex, dto.PaymentMethodPlu, "paymentMethodPlu");
        if (!okPrm)
            return await RejectAndLogAsync(conn, tx, dto, 404, msgPrm, salesDate);

        var orders = await ReadPdvOrdersAsync(new() { Pointer = pointer.ToString() });

        // The order is matched by Pointer; the order number in dto is compared against it only
        // after the closed-order check.
        var order = orders?.Orders?.FirstOrDefault(o => o.Pointer == pointer);

        if (order == null)
        {
            return await RejectAndLogAsync(conn, tx, dto, 404, $"Error al registrar el pago: No se encontró la orden {dto.Order} con pointer {pointer}.", salesDate);
        }

        // An OpenStatus of "1" is treated as a closed order, so it takes no further payments.
        if (order.OpenStatus == "1")
        {
            return await RejectAndLogAsync(conn, tx, dto, 400, $"Error al registrar el pago: La orden {dto.Order} ya está cerrada.", salesDate);
        }

        if (!string.Equals(order.Order, dto.Order, StringComparison.OrdinalIgnoreCase))
        {
            return await RejectAndLogAsync(conn, tx, dto, 400, "Error al registrar el pago: Order y pointer no coinciden.", salesDate);
        }

        if (!dto.IsPartialPayment)
        {
            // The outstanding balance is SubTotal + Tax - Credits. For example, 100 + 16 - 20 =
            // 96, so a full payment must be exactly 96: 95 gets the "less than" message and 97
            // gets the "different" one.
            if (dto.Amount < (order.SubTotal + order.Tax - order.Credits))
            {
                return await RejectAndLogAsync(conn, tx, dto, 400, $"Error al registrar el pago: El monto del pago ({dto.Amount}) es menor al total pendiente de la orden ({order.SubTotal + order.Tax - order.Credits}) y no se indicó que es un pago parcial.", salesDate);
            }
            if (dto.Amount != (order.SubTotal + order.Tax - order.Credits))
            {
                return await RejectAndLogAsync(conn, tx, dto, 400, $"Error al registrar el pago: El monto del pago ({dto.Amount}) es distinto al total pendiente ({order.SubTotal + order.Tax - order.Credits}).", salesDate);
            }
        }
        else
        {
            var amount = dto.Amount;
            var total = order.SubTotal + order.Tax - order.Credits;
            // A partial payment may be any positive amount up to the outstanding balance; with 96
            // outstanding, 50 passes and 97 is rejected.
            if (dto.Amount > (order.SubTotal + order.Tax - order.Credits))
            {
                return await RejectAndLogAsync(conn, tx, dto, 400, $"Error al registrar el pago: El monto del pago ({dto.Amount}) es mayor al total pendiente ({order.SubTotal + order.Tax - order.Credits}).", salesDate);
            }
        }

        // The payment is written through this call without the open connection or transaction, and
        // its Folio becomes the folio recorded below.
        var pdvOrderPaymentResult = await UpdatePaymentOnBdPdvAsync(order, dto, pointer, prmIndex, posIndex, pluIndex);

        if (pdvOrderPaymentResult == null)
        {
            // The rejection is logged without tx, and then tx is rolled back, which discards any
            // reservation made earlier in it.
            var result = await RejectAndLogAsync(null, null, dto, 500, "Error al registrar el pago: Error Indefinido en UpdatePaymentOnBdPdvAsync", salesDate);
            await tx.RollbackAsync();
            return result;
        }

        if (pdvOrderPaymentResult.Status != 200)
        {
            var result = await RejectAndLogAsync(null, null, dto, pdvOrderPaymentResult.Status, $"Error al registrar el pago: {pdvOrderPaymentResult.Msg}", salesDate);
            await tx.RollbackAsync();
            return result;
        }

        var pdvOrdersRes = pdvOrderPaymentResult.Folio;
        // PAGO

        PdvOrderPaymentResponse response;

        // A reserved gateway payment is finalized with the folio, and its response is built here;
        // otherwise UpsertPaymentAsync writes the row and returns both its id and the response.
        if (orderPaymentInId != null)
        {
            await FinalizePaymentAsync(conn, tx, (long)orderPaymentInId, pdvOrdersRes, dto, salesDate);

            response = new PdvOrderPaymentResponse
            {
                Status = 200,
                Msg = "Pago registrado.",
                Order = dto.Order,
                Folio = pdvOrdersRes,
                IsPartialPayment = dto.IsPartialPayment,
                SalesDate = salesDate,
                OperationUtc = DateTime.UtcNow,
                ExternalPaymentTransactionId = dto.ExternalPaymentTransactionId,
                Gateway = dto.Gateway
            };

            // Payload links are written in the same transaction as the payment row, so they are
            // committed or discarded together with it.
            await LinkPayloadsAsync(conn, tx, dto, (long)orderPaymentInId);
        }
        else
        {
            var (pario, resp) = await UpsertPaymentAsync(conn, tx, dto, salesDate, pdvOrdersRes, pointer);
            response = resp;
            await LinkPayloadsAsync(conn, tx, dto, pario);
        }

        // The commit happens before the re-read, so the refreshed order is read only after this
        // payment has been stored.
        await tx.CommitAsync();

        var ordersAfterPayment = await ReadPdvOrdersAsync(new() { Pointer = pointer.ToString() });

        var orderAfterPaymentRead = ordersAfterPayment?.Orders?.FirstOrDefault(o => o.Pointer == pointer);

        // If the order can no longer be found after payment, the response is filled in from the
        // order that was read before the payment.
        if (orderAfterPaymentRead == null)
        {
            EnrichSuccessResponseFromPre(response, order, dto);
        }
        else
        {
            EnrichSuccessResponseFromPost(response, orderAfterPaymentRead, dto);
        }

        // Like the request log, the response log uses its own connection and transaction after the
        // commit, and a failure here does not change the returned response.
        try
        {
            await using var connLog = new SqlConnection(ordersConnString);
            await connLog.OpenAsync();
            await using var txLog = (SqlTransaction)await connLog.BeginTransactionAsync();
            await LogPayloadAsync(connLog, txLog, dto, "response", "pdv.payment.registered", payload: response, orderPaymentInId: orderPaymentInId);
            await txLog.CommitAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "No se pudo loguear la respuesta post-pago.");
            // no afectar la respuesta de negocio
        }

        return response;
    }
}
