namespace GalsaTo.Models;

/// <summary>
/// Status and msg are public fields, not properties, and default to 200 and empty, so a result
/// counts as success unless changed.
/// </summary>
public class UpdatePagoResult
{
    public int status = 200;
    public string msg = string.Empty;
    public int? PdvCtaCon { get; set; }
    public string PdvCtaCta { get; set; }
    public string PdvFolioProcedure { get; set; }
}

/// <summary>
/// IsPartialPayment defaults to false here, the opposite of PdvOrderPaymentEntry.
/// </summary>
public class PaymentEntry
{
    public string Cashier { get; set; }                 // Cajero que registra el pago
    public string PaymentMethodPlu { get; set; }        // PLU o código del método de pago
    public decimal TotalPaymentAmount { get; set; }     // Monto total del pago
    public bool IsPartialPayment { get; set; } = false; // Si es true, es un pago parcial
}
