/*
 * Declares three asynchronous database operations, each reporting its outcome as a bool.
 */
namespace GalsaTo.Interfaces;

public interface IDbOrdersOperations
{
    Task<bool> CheckCreateBdOrdersAsync();
    Task<bool> CheckCreateBdPdvAsync();
    Task<bool> TruncatePdvCmxXAsync();
}
