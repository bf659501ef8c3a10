using System;
using System.Collections.Generic;

namespace GalsaTo.Models;

// Filters and paged results of IOrders.ReadOrderLogsAsync and IPdv.ReadPdvOrdersAsync.

/// <summary>
/// Filter of the order log; null values do not filter. Page numbers start at 1.
/// </summary>
public class OrderLogFilter
{
    public DateTime? From { get; set; }
    public DateTime? To { get; set; }
    public string? Order { get; set; }
    public int PageNumber { get; set; } = 1;
    public int PageSize { get; set; } = 100;
}

/// <summary>
/// One page of the order log.
/// </summary>
public class OrderLogPagedResult : PaginatedResult<OrderLog>
{
}

/// <summary>
/// One page of PDV orders.
/// </summary>
public class PdvOrdersPagedResult
{
    public List<PdvOrder> Orders { get; set; } = new();
    public int Page { get; set; }
    public int PageSize { get; set; }
    public int TotalCount { get; set; }
}
