/*
 * Holds a status, a data string, and the data's size before and after compression.
 */
namespace SolviRo.Models
{
    public class DbRecords
    {
        public string? Status { get; set; }
        public string? Data { get; set; }
        public long DataSize { get; set; }
        public long DataSizeCompressed { get; set; }
    }
}
