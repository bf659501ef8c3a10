/*
 * Declares one order-logging call; its ticket, response and guid arguments are all optional and
 * default to null.
 */
namespace GalsaTo.Interfaces.OnlineOrders
{
    using GalsaTo.Models;
    public interface ILog
    {
        Task<bool> LogPostOrderAsync(OrderTicket? orderTicket = null, OrderResponse? orderResponse = null, string? guid = null);

    }
}
