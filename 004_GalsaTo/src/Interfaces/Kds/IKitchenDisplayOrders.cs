/*
 * Declares kitchen display operations: reading displays and their filtered orders, changing the
 * status of a whole order or of one PLU within it, and two cleanup calls returning nullable
 * counts.
 */
namespace GalsaTo.Interfaces.Kds
{
    using GalsaTo.Models;
    public interface IKitchenDisplayOrders
    {
        Task<List<KdsPrinter>> ReadKdsDisplaysAsync(string displayId);

        Task<List<KdsOrderDetail>> ReadKdsOrdersAsync(string id, string displayId, string status, string voidValue, bool? forceAll = null);

        Task<List<KdsOrderDetail>> UpdateKdsOrdersAsync(string id, KdsOrderStatus kdsOrderStatus);

        Task<List<KdsOrderDetail>> UpdateKdsOrderPluAsync(string id, string pluId, KdsOrderStatus kdsOrderStatus);

        Task<int?> CleanupCmxXAllAsync();

        Task<int?> CleanupCmxXLastAsync();
    }
}
