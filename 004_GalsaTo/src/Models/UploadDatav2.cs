/*
 * Upload payload: identifiers and status as strings, the sales date, the data itself as a single
 * string, and an attached list of Client records.
 */
namespace GalsaTo.Models
{
    public class UploadDatav2
    {
        public string Status { get; set; }
        public string Client { get; set; }
        public string Site { get; set; }
        public string SiteName { get; set; }
        public DateTime SalesDate { get; set; }
        public string Data { get; set; }
        public string Ip { get; set; }
        public string Guid { get; set; }
        public string System { get; set; }
        public List<Client> ClientData { get; set; }

    }
}
