/*
 * Point-of-sale line shapes: a sub-product with its own amounts, a text tax table defaulting to
 * "0" and a void flag, and a payment with an amount and a tip.
 */
namespace GalsaTo.Models;

public class PdvSubPlu
{
    public string Description { get; set; }
    public decimal SubTotal { get; set; }
    public decimal Tax { get; set; }
    public string TaxTable { get; set; } = "0";
    public bool IsVoided { get; set; }
}

public class PdvPaymentOrder
{
    public string Plu { get; set; }
    public string Description { get; set; }
    public decimal Amount { get; set; }
    public decimal Tip { get; set; }
}
