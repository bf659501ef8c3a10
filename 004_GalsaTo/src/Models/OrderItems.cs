using System.Collections.Generic;

namespace GalsaTo.Models;

// Item types of OrderTicket and PdvOrder, written from their callers (the order services).

/// <summary>
/// Customer of a web order; only the first one of a ticket is stored in PdvCli.
/// </summary>
public class ClientOrder
{
    public string ClientId { get; set; }
    public string Name { get; set; }
    public string Address { get; set; }
    public string Address2 { get; set; }
    public string City { get; set; }
    public string ZipCode { get; set; }
    public string Email { get; set; }
    public string Telephone { get; set; }
    public string MobilPhone { get; set; }
    public string Memo1 { get; set; }
    public string Memo2 { get; set; }
    public string Memo3 { get; set; }
    public string Memo4 { get; set; }
}

/// <summary>
/// Line of a web order; SubPlus holds its modifiers.
/// </summary>
public class PluOrder
{
    public string Plu { get; set; }
    public string Description { get; set; }
    public decimal Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal SubTotal { get; set; }
    public decimal Tax { get; set; }
    public string TaxTable { get; set; }
    public string Comments { get; set; }
    public List<SubPlus> SubPlus { get; set; }
}

/// <summary>
/// Modifier of an order line.
/// </summary>
public class SubPlus
{
    public string Plu { get; set; }
    public string Description { get; set; }
    public decimal Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal SubTotal { get; set; }
    public decimal Tax { get; set; }
    public string TaxTable { get; set; }
}

/// <summary>
/// Line of an order read back from the PDV; voided lines are left out of the totals.
/// </summary>
public class PdvPluOrder
{
    public decimal SubTotal { get; set; }
    public decimal Tax { get; set; }
    public bool IsVoided { get; set; }
    public List<PdvSubPlu> SubPlus { get; set; }
}

/// <summary>
/// Customer of an order read back from the PDV.
/// </summary>
public class PdvClientOrder : ClientOrder
{
}
