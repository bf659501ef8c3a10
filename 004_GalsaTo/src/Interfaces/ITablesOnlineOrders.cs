/*
 * Declares reads of tax, sales and order types, plus a read, an add and a removal of
 * DelayTrafficLight entries by state; every method returns a list asynchronously.
 */
using GalsaTo.Models;
using System.Collections.Generic;
namespace GalsaTo.Interfaces;

public interface ITablesOnlineOrders
{
    Task<List<TaxType>> ReadTaxAsync();
    Task<List<SalesType>> ReadSalesTypeAsync();
    Task<List<OrderType>> ReadOrderTypeAsync();
    Task<List<DelayTrafficLight>> ReadDelayTrafficLightAsync(string state);
    Task<List<DelayTrafficLight>> NewDelayTrafficLightAsync(DelayTrafficLight delayTrafficLight);
    Task<List<DelayTrafficLight>> RemoveDelayTrafficLightAsync(string state);
}
