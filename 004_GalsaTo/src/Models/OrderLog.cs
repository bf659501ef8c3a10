/*
 * One logged order call: identifiers, endpoint, client address and timestamps, with the request
 * and response kept both as raw JSON and as typed objects. Production, StatusCode and
 * ResponseTimestamp are nullable, so a row can exist without them.
 */
namespace GalsaTo.Models;

using System;

public class OrderLog
{
	public long Id { get; set; }
	public DateTime Timestamp { get; set; }
	public int? Production { get; set; }
	public string Order { get; set; }
	public string OrderType { get; set; }
	public string Folio { get; set; }
	public string Endpoint { get; set; }
	public Guid RequestId { get; set; }
	public string ClientIp { get; set; }
	public int? StatusCode { get; set; }
	public DateTime? ResponseTimestamp { get; set; }
	public string RawRequestJson { get; set; }
	public string RawResponseJson { get; set; }

    public OrderTicket? RequestData { get; set; }
    public OrderResponse? ResponseData { get; set; }
}
