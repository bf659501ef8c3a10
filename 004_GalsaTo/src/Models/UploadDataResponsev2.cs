/*
 * Result data with status, message, success flag, sales date, size, site name, session guid and
 * report count.
 */
namespace GalsaTo.Models
{
    public class UploadDataResponsev2
    {
        /// <summary>
        /// Lets an instance be created first and filled property by property.
        /// </summary>
        public UploadDataResponsev2() { }

        /// <summary>
        /// Assigns the eight arguments to the matching properties in order.
        /// </summary>
        public UploadDataResponsev2(string status, string msg, bool sucess, string salesDate, int size, string siteName, string guid, int reports)
        {
            Status = status;
            Msg = msg;
            Sucess = sucess;
            SalesDate = salesDate;
            Size = size;
            SiteName = siteName;
            Guid = guid;
            Reports = reports;

        }

        public string Status { get; set; }
        public string Msg { get; set; }
        public bool Sucess { get; set; }
        public string SalesDate { get; set; }
        public int Size { get; set; }
        public string SiteName { get; set; }
        public string Guid { get; set; }
        public int Reports { get; set; }


    }
}
