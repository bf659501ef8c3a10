/*
 * Result returned for a submitted order: status code, message, order, folio and time.
 */
using System;

namespace GalsaTo.Models;

public class OrderResponse
{
    public int Status { get; set; }
    public string Msg { get; set; }
    public string Order { get; set; }
    public string Folio { get; set; }
    public int Con { get; set; }
    public DateTime Time { get; set; }
}
