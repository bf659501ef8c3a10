/*
 * Holds an upload's header values as plain settable properties with no logic or checks, so every
 * value is whatever the filling code assigns.
 */
using System;

namespace GalsaTo.Models
{
    /// <summary>
    /// The interface declares no members, so these values can be read only through this class type.
    /// </summary>
    public class UploadDataValues : IUploadDataValues
    {
        public int Status { get; set; }
        public string Msg { get; set; } = string.Empty;
        public int Sucess { get; set; }
        /// <summary>
        /// DateTime properties stay at DateTime.MinValue until assigned.
        /// </summary>
        public DateTime CreationDateTimeUtc { get; set; }
        public int Client { get; set; }
        public int Site { get; set; }
        public string SiteName { get; set; } = string.Empty;
        public DateTime SalesDate { get; set; }
        public int System { get; set; }
        public int Now { get; set; }
        public int ElapsedTime { get; set; }
        public int NewSalesDate { get; set; }
        public int NewSalesYear { get; set; }
        public int YearToCalculate { get; set; }
        public int IsBatch { get; set; }
        public int BatchId { get; set; }
        /// <summary>
        /// These four version strings have no initializer and stay null until set, unlike the other
        /// strings.
        /// </summary>
        public string osVersion { get; set; }
        public string netVersion { get; set; }
        public string pdvVersion { get; set; }
        public string backendPdvVersion { get; set; }
        public string GenerateReportsVersion { get; set; } = string.Empty;
        public int DataTablesCount { get; set; }
        /// <summary>
        /// This is a string, not a number, so its format is whatever is stored; it starts empty.
        /// </summary>
        public string TimeZoneOffset { get; set; } = string.Empty;
    }
}

namespace GalsaTo.Models
{
    /// <summary>
    /// Marks the upload header values; no caller reads them through the interface.
    /// </summary>
    public interface IUploadDataValues
    {
    }
}
