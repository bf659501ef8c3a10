using System;
using System.Collections.Generic;

namespace TestOrdersAPIv1;

// Types the converted code names but did not carry, written from their callers. Where the web API's
// side (004 GalsaTo.Models) has the same JSON shape, the property names follow it.

/// <summary>One payment of an order (004 PaymentOrder).</summary>
public class PagoOrden
{
	public string Plu { get; set; }
	public decimal UnitPrice { get; set; }
}

/// <summary>Client data of an order (004 ClientOrder).</summary>
public class ClienteOrden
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

/// <summary>An extra of an order line (004 PdvSubPlu).</summary>
public class SubPluOrder
{
	public string Description { get; set; }
	public decimal SubTotal { get; set; }
	public decimal Tax { get; set; }
	public string TaxTable { get; set; }
}

/// <summary>Reply to POST /orders as SendData reads it: the order number.</summary>
public class ResponseOrders
{
	public string order { get; set; }
}

/// <summary>Reply to an order or status change (004 OrderResponse).</summary>
public class OrdenarResponse
{
	public int Status { get; set; }
	public string Order { get; set; }
	public string Folio { get; set; }
	public DateTime Time { get; set; }
}

/// <summary>A catalogue PLU (the PLUVista columns of 004); id stays first, BuildIndex keys on column 0.</summary>
public class PluV2
{
	public string id { get; set; }
	public string nombre_largo { get; set; }
	public decimal? precio1 { get; set; }
	public string tabla_iva { get; set; }
	public string mod { get; set; }
}

/// <summary>An employee (004 Employee); Id stays first, BuildIndex keys on column 0.</summary>
public class Server
{
	public int Id { get; set; }
	public string Short_Name { get; set; }
}

/// <summary>A local order (004 LocalOrder).</summary>
public class LocalOrder
{
	public string Order { get; set; }
	public string Folio { get; set; }
	public decimal Total { get; set; }
	public DateTime Time { get; set; }
	public int OrderStatus { get; set; }
	public string OrderStatusDescription { get; set; }
	public string Server { get; set; }
	public DateTime? AcceptedTime { get; set; }
	public OrdenarNota OrderData { get; set; }
	public bool Production { get; set; }
}

/// <summary>Body of PATCH /orders/localorders/{id}/status (004 LocalOrderStatus).</summary>
public class LocalOrderStatus
{
	public string Server { get; set; }
	public int OrderStatus { get; set; }
	public OrdenarNota OrderData { get; set; }
}

/// <summary>A row of the local-order list.</summary>
public class Json3Array
{
	public string Folio { get; set; }
	public string Server { get; set; }
	public int OrderStatus { get; set; }
}

/// <summary>
/// Reply to GET /orders/localorders/{id}, the same list of one order the other readers take;
/// Details is that order's ticket.
/// </summary>
public class Json3Send : List<LocalOrder>
{
	public OrdenarNota Details => Count > 0 ? this[0].OrderData : null;
}

/// <summary>The API key as FrmTxb shows it.</summary>
public class ApiKey
{
	public string eb { get; set; }
}

/// <summary>Token data kept in SubsVars; nothing reads it yet.</summary>
public class TokenData
{
}
