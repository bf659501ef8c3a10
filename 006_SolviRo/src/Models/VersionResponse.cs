/*
 * Carries a status, success flag, message and version details for a named system. BuildVersionData
 * separately pairs a build version with a UTC build date.
 */
namespace SolviRo.Models
{
    public class VersionResponse
    {
        public string? Status { get; set; }
        public bool Sucess { get; set; }
        public string? Msg { get; set; }
        public string? System { get; set; }
        public string? Name { get; set; }
        public string? Version { get; set; }
        /// <summary>
        /// Date is kept as a string, unlike BuildDateUtc below, which is a DateTime.
        /// </summary>
        public string? Date { get; set; }
        public string? UpdateFile { get; set; }
    }

    public class BuildVersionData
    {
        public string? Version { get; set; }
        public DateTime BuildDateUtc { get; set; }
    }
}
