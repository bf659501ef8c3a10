/*
 * Declares a Plu_Data read by PLU, plus a read and an edit of PluStockData, with the read filtered
 * by inventory and sold-out arguments.
 */
using GalsaTo.Models;
using System.Collections.Generic;
namespace GalsaTo.Interfaces;
public interface IPlusOnlineOrders
{
    Task<List<Plu_Data>> ReadPlusAsync(string plu);
    Task<List<PluStockData>> ReadPluStockAsync(string pluId, string onlineinventory, string soldout);
    Task<List<PluStockData>> EditPluStockAsync(string plu, PluStockData pluStockData);
}
