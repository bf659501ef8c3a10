/*
 * Lookup records: a tax rate by id, a sales type with its price table, an order type, and delay
 * traffic-light states. The traffic-light range limits are kept as text, so they must be parsed
 * before they can be compared as numbers.
 */
namespace GalsaTo.Models;

public class TaxType
{
    public int Id { get; set; }
    public decimal Percent { get; set; }
}

public class SalesType
{
    public int Id { get; set; }
    public string Description { get; set; }
    public int PriceTable { get; set; }
}

public class OrderType
{
    public int Id { get; set; }
    public string Description { get; set; }
}

public class DelayTrafficLight
{
    public int State { get; set; }
    public string State_Description { get; set; }
    public string Range_Min { get; set; }
    public string Range_Max { get; set; }
    public string Color { get; set; }
}
