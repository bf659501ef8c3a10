/*
 * Declares a KdsPrinter read by display id, a KdsOrderDetail read filtered by display, status and
 * void value, and status updates for a whole order or for one PLU in it.
 */
using GalsaTo.Models;
using System.Collections.Generic;

namespace GalsaTo.Interfaces;
public interface IKitchenDisplayOrders
{
    Task<List<KdsPrinter>> ReadKdsDisplaysAsync(string displayId);
    Task<List<KdsOrderDetail>> ReadKdsOrdersAsync(string id, string displayId, string status, string voidValue);
    Task<List<KdsOrderDetail>> UpdateKdsOrdersAsync(string id, KdsOrderStatus kdsOrderStatus);
    Task<List<KdsOrderDetail>> UpdateKdsOrderPluAsync(string id, string pluId, KdsOrderStatus kdsOrderStatus);
}
