namespace GalsaTo.Interfaces.PdvData
{
    using GalsaTo.Models;
    public interface IPlus
    {
        /// <summary>
        /// lee el listado de plus
        /// </summary>
        /// <param name="plu">id del plu</param>
        Task<List<Plu_Data>> ReadPlusAsync(string plu);
        /// <summary>
        /// lee el stock de plu
        /// </summary>
        /// <param name="pluId">id del plu</param>
        /// <param name="onlineinventory">%, T, F</param>
        /// <param name="soldout">%, T, F</param>
        Task<List<PluStockData>> ReadPluStockAsync(string pluId, string onlineinventory, string soldout);

        /// <summary>
        /// Returns a list rather than a single item, so callers get the stock rows back after the
        /// edit.
        /// </summary>
        Task<List<PluStockData>> EditPluStockAsync(string plu, PluStockData pluStockData);
    }
}
