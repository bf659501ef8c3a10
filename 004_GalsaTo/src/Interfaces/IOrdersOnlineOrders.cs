/*
 * Declares saving an OrderTicket for an OrderResponse, reading LocalOrder lists filtered by unique
 * id, status and server (the last two default to "all"), two status-update variants, and removal
 * by unique id.
 */
using GalsaTo.Models;
using System.Collections.Generic;

namespace GalsaTo.Interfaces;
public interface IOrdersOnlineOrders
{
    Task<OrderResponse> SaveOnlineOrderAsync(OrderTicket orderTicket);
    Task<List<LocalOrder>> ReadLocalOrderAsync(string uniqueid = "", string orderStatus = "all", string server = "all");
    Task<OrderResponse> UpdateStatusLocalOrderAsync(string uniqueid, LocalOrderStatus localOrderStatus);
    Task<OrderResponse> UpdateStatusLocalOrderV2Async(string uniqueid, LocalOrderStatus localOrderStatus);
    Task<List<LocalOrder>> RemoveLocalOrderAsync(string uniqueid);
}
