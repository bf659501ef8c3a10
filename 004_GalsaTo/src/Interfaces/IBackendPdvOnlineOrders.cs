/*
 * Declares four asynchronous reads that return lists of preset items, PLU views or catalog
 * presets, selected by board id, tab or PLU criteria.
 */
using GalsaTo.Models;
using System.Collections.Generic;
namespace GalsaTo.Interfaces;
public interface IBackendPdvOnlineOrders
{
    Task<List<ItemTableroVistaAndroid>> ReadPresetsAsync(string tableroId, int tab);
    Task<List<PLUVista>> ReadPlusAsync(string plu, int queryType, string categoria, string importe, string mod = "0");
    Task<List<TableroVistaCatalogo>> ReadPresetsCatalogAsync(string tableroId);
    Task<List<PLUVista>> ReadSpecialPlusAsync();
}
