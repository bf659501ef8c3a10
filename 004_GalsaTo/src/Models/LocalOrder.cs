/*
 * Order records kept locally. LocalOrder pairs an order's folio, total, status and server with an
 * optional ticket and acceptance time. LocalOrderStatus carries a status update for one server.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json.Linq;

namespace GalsaTo.Models;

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
    public OrderTicket? OrderData { get; set; }
    public bool Production { get; set; } = true;
}

public class LocalOrderStatus
{
	/// <summary>
	/// Server is enforced twice: the required modifier forces object initializers to set it, and
	/// [Required] rejects null or empty text when validation runs.
	/// </summary>
	[Required]
	public required string Server { get; set; }
    public int OrderStatus { get; set; } = 1;
	public OrderTicket? OrderData { get; set; }
}
