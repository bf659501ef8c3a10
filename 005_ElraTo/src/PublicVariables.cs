/*
 * Holds application-wide settings: connection strings, database names, client and site numbers,
 * feature flags, the app version and a process-wide API key. ContextService takes an instance by
 * injection and reads ShowIpLogs to decide whether client IPs are kept in the request context.
 */
using System;

namespace ElraTo
{
    public class PublicVariables
    {
        public string MsSqlConnectionString { get; set; }
        public string DbHangConnectionString { get; set; }
        public string SqLiteDbConnection { get; set; }
        public bool DebugMode { get; set; }
        public bool LogToDb { get; set; }
        public string Url { get; set; }
        public int CacheDuration { get; set; }
        public string RootDataPath { get; set; }
        public string ClientName { get; set; }
        public int Client { get; set; }
        public int Site { get; set; }
        public string PdvDbName { get; set; }
        public string OrdersDbName { get; set; }
        public string AssistDbName { get; set; }
        public string AuthDbName { get; set; }
        public bool PdvCmxXTableExists { get; set; }
        public DateTime? PdvSalesDate { get; set; }
        public string PdvSalesDbName { get; set; }
        /// <summary>
        /// When false, ContextService.SetContext blanks the Ip it read from the connection.
        /// </summary>
        public bool ShowIpLogs { get; set; }
        public string AppVersion { get; set; }
        public bool AssistEnabled { get; set; }
        public string MsSqlAssistConnectionString { get; set; }
        public string MsSqlOpeConnectionString { get; set; }
        public string SqlOpeLic { get; set; }

        /// <summary>
        /// Static, so a single value is shared by every PublicVariables instance, and each
        /// SetApiKey call replaces the one before it.
        /// </summary>
        private static string _apiKey;

        /// <summary>
        /// Keeps the key read at startup from table sci (CODIGO 1042).
        /// </summary>
        public static void SetApiKey(string apiKey) => _apiKey = apiKey;


    }
}
