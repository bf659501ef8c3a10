/*
 * An order as held in the point-of-sale system, keyed by Pointer and Order. It carries totals
 * including tips, an open status, and the external payment transaction ids linked to it. Its lists
 * start null.
 */
namespace GalsaTo.Models;

using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;

public class PdvOrder
{
    /// <summary>
    /// [Required] on a non-nullable int always passes, because the value can never be null; a
    /// missing Pointer arrives as 0 without failing validation.
    /// </summary>
    [Required]
    public int Pointer { get; set; }

    [Required]
    public string Order { get; set; }

    public string Terminal { get; set; }
    public string Server { get; set; }
    public string Cashier { get; set; }
    public decimal SubTotal { get; set; }
    public decimal Tax { get; set; }
    public decimal Credits { get; set; }
    public decimal Change { get; set; }
    public decimal Tips { get; set; }
    public string SalesType { get; set; }
    public string OpenStatus { get; set; }
    public bool Production { get; set; } = true;

    public List<string> ExternalPaymentTransactionIds { get; set; }
    public List<PdvClientOrder> Client { get; set; }
    public List<PdvPluOrder> Plus { get; set; }
    public List<PdvPaymentOrder> Payments { get; set; }

    
    public int Folio { get; set; }
    public string OrderName { get; set; }
}
