/*
 * Declares one asynchronous read returning SuperCat_Data records for a category string.
 */
using GalsaTo.Models;
using System.Collections.Generic;
namespace GalsaTo.Interfaces;

public interface ICategoriesOnlineOrders
{
    Task<List<SuperCat_Data>> ReadCategoriesAsync(string category);
}
