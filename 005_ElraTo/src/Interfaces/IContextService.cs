/*
 * Contract for a per-call context that holds request identity (trace id, path, IP, HTTP method,
 * user, role, user id) and the SQL Server connection strings and database names that callers use.
 * SetContext fills it from the current HTTP request, and SetManualContext fills it from explicit
 * values.
 */
namespace ElraTo.Interfaces
{
    public interface IContextService
    {
        void SetContext();
        string Guid { get; set; }

        string Path { get; set; }
        string Ip { get; set; }
        string Method { get; set; }

        string User { get; set; }
        string Role { get; set; }
        int Userid { get; set; }
        string MsSqlConn { get; set; }
        string PdvDbName { get; set; }
        string OrdersDbName { get; set; }
        string PdvSalesDbName { get; set; }
        string AssistDbName { get; set; }
        string AuthDbName { get; set; }
        string MsSqlOpeConn { get; set; }
        string SqlOpeLic { get; set; }
        /// <summary>
        /// All values are passed in except ip, path and guid, which have defaults; in
        /// ContextService a null guid makes a new one.
        /// </summary>
        void SetManualContext(string msSqlConn, string pdvDbName, string ordersDbName, string salesDbName, string assistDbName, string authDbName, string msSqlOpeConn, string sqlOpeLic, string ip = "127.0.0.1", string path = "/background", string guid = null);
    }
}
