/*
 * Declares reads of tax, sales type, order type and terminal tables, plus read, add and remove
 * calls for delay traffic lights, each returning a list.
 */
namespace GalsaTo.Interfaces.PdvData
{
    using GalsaTo.Models;
    public interface ITables
    {
        Task<List<TaxType>> ReadTaxAsync();

        Task<List<SalesType>> ReadSalesTypeAsync();

        Task<List<OrderType>> ReadOrderTypeAsync();

        Task<List<Terminal>> ReadTerminalAsync();

        Task<List<DelayTrafficLight>> ReadDelayTrafficLightAsync(string state);

        Task<List<DelayTrafficLight>> NewDelayTrafficLightAsync(DelayTrafficLight delayTrafficLight);

        Task<List<DelayTrafficLight>> RemoveDelayTrafficLightAsync(string state);
    }
}
