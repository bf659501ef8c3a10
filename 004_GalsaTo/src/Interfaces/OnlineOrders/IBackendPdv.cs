/*
 * Declares read-only lookups: presets by tablero id and tab, PLUs by query type, a presets
 * catalog, and special PLUs; mod defaults to "0".
 */
namespace GalsaTo.Interfaces.OnlineOrders
{
    using GalsaTo.Models;
    public interface IBackendPdv
    {
        Task<List<ItemTableroVistaAndroid>> ReadPresetsAsync(string tableroId, int tab);

        Task<List<PLUVista>> ReadPlusAsync(string plu, int queryType, string categoria, string importe, string mod = "0");

        Task<List<TableroVistaCatalogo>> ReadPresetsCatalogAsync(string tableroId);

        Task<List<PLUVista>> ReadSpecialPlusAsync();

    }
}
