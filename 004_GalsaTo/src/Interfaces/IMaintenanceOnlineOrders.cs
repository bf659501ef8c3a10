/*
 * Declares a single parameterless asynchronous operation that returns a bool.
 */
namespace GalsaTo.Interfaces;

public interface IMaintenanceOnlineOrders
{
    Task<bool> ReadBDPdvAsync();
}
