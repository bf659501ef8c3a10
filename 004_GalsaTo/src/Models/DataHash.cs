/*
 * Hash of one table's data for a client, site and sales date, with optional timing, row-count and
 * size figures and a sync status.
 */
namespace GalsaTo.Models;

public class DataHash
{
    public int Client { get; set; }
    public int Site { get; set; }
    public DateTime SalesDate { get; set; }
    public string TableName { get; set; } = string.Empty;
    public string Hash { get; set; } = string.Empty;
    public double? HashTime { get; set; }
    public int? RowCount { get; set; }
    public long? DataByteSize { get; set; }
    public DateTime UpdateTime { get; set; }
    public short SyncStatus { get; set; }
}
