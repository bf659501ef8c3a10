/*
 * Row shape for an upload record tied to a client and a site. It holds names, times of the last
 * update, sale and creation, the last IP and GUID, a version, an elapsed time and a time zone
 * offset kept as text. Its non-nullable strings use null!, so whatever fills the row must set
 * them.
 */
namespace SolviRo.Models
{
    public class Uploads
    {
        public int Id { get; set; }
        public int Client { get; set; }
        public int Site { get; set; }
        public string ClientName { get; set; } = null!;
        public string SiteName { get; set; } = null!;
        public int System { get; set; }
        public int Now { get; set; }
        public DateTime LastUpdate { get; set; }
        public DateTime LastSalesDate { get; set; }
        public DateTime LastCreationDate { get; set; }
        public string? LastIp { get; set; }
        public string? LastGuid { get; set; }
        public string? Version { get; set; }
        public int ElapsedTime { get; set; }
        public string TimeZoneOffset { get; set; } = null!;
    }
}
