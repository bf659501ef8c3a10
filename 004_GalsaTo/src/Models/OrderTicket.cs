/*
 * An incoming order ticket, with header amounts and identities plus lists of clients, products and
 * payments. Only Order carries [Required]. The lists have no initializer, so they stay null when
 * the input omits them rather than becoming empty.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GalsaTo.Models;

public class OrderTicket
{
    [Required]
    public string Order { get; set; }
    public string Terminal { get; set; }
    public string Server { get; set; }
    public string Cashier { get; set; }
    public decimal SubTotal { get; set; }
    public decimal Tax { get; set; }
    public decimal Credits { get; set; }
    public decimal Change { get; set; }
    public string SalesType { get; set; }
    public string PaymentTransactionId { get; set; }
    public string OrderComments { get; set; }
    public List<ClientOrder> Client { get; set; }
    public List<PluOrder> Plus { get; set; }
    public List<PaymentOrder> Payments { get; set; }
    /// <summary>
    /// When the input leaves these fields out they keep their defaults: OrderType becomes "ORDEN
    /// WEB ONLINE", OpenStatus the string "1", and Production and RouteProducts true.
    /// </summary>
    public string OrderType { get; set; } = "ORDEN WEB ONLINE";
    public string OpenStatus { get; set; } = "1";
    public string PaymentIdentifierString { get; set; }
    public string TableNumber { get; set; }
    public string OrderName { get; set; }
    public bool Production { get; set; } = true;
    public bool RouteProducts { get; set; } = true;
}

/// <summary>
/// A payment line on a ticket, identified by PLU, with a description and a unit price.
/// </summary>
public class PaymentOrder
{
    public string Plu { get; set; }
    public string Description { get; set; }
    public decimal UnitPrice { get; set; }
}
