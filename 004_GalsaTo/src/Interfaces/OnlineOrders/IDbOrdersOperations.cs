/*
 * Declares three boolean-returning calls: two database check-and-create steps and one truncation.
 */
namespace GalsaTo.Interfaces.OnlineOrders
{
    public interface IDbOrdersOperations
    {
        Task<bool> CheckCreateBdOrdersAsync();
        Task<bool> CheckCreateBdPdvAsync();

        Task<bool> TruncatePdvCmxXAsync();
    }
}
