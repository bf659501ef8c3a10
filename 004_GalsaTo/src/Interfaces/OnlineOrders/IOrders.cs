/*
 * Declares online order operations: paged log reads with CSV and XML export of a log list, saving
 * an incoming ticket, and reading, updating, paying and removing local orders, with two
 * status-update variants.
 */
namespace GalsaTo.Interfaces.OnlineOrders
{
    using GalsaTo.Models;
    public interface IOrders
    {
        Task<OrderLogPagedResult> ReadOrderLogsAsync(OrderLogFilter filter);
        string GenerateOrdersLogCsv(List<OrderLog> logs);
        string GenerateXml(List<OrderLog> logs);

        Task<OrderResponse> SaveOnlineOrderAsync(OrderTicket orderTicket);

        /// <summary>
        /// All three filters have defaults, so a call with no arguments passes an empty id and
        /// "all" for both status and server.
        /// </summary>
        Task<List<LocalOrder>> ReadLocalOrderAsync(string uniqueid = "", string orderStatus = "all", string server = "all");

        Task<OrderResponse> UpdateStatusLocalOrderAsync(string uniqueid, LocalOrderStatus localOrderStatus);

        Task<OrderResponse> UpdateStatusLocalOrderV2Async(string uniqueid, LocalOrderStatus localOrderStatus);

        Task<OrderResponse> SavePaymentOrderOnlineAsync(string uniqueid, string serverStr, string paymentPlu);

        Task<List<LocalOrder>> RemoveLocalOrderAsync(string uniqueid);

    }
}
