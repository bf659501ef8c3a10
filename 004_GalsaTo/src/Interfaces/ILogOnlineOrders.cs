/*
 * Declares one bool-returning log call whose ticket and response arguments both default to null.
 */
using GalsaTo.Models;
namespace GalsaTo.Interfaces;
public interface ILogOnlineOrders
{
    Task<bool> LogPostOrderAsync(OrderTicket orderTicket = null, OrderResponse orderResponse = null);
}
