/*
 * Declares one sales read by date and location, with a compressed flag.
 */
namespace GalsaTo.Interfaces.PdvData
{
    using GalsaTo.Models;
    public interface ISales
    {
        Task<SalesData> ReadSalesAsync(string salesdate, string location, bool compressed);
    }
}
