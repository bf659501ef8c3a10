/*
 * Builds the per-request context: SetContext reads trace id, path, IP and method from the live
 * HTTP request, connection strings and database names from configuration, and identity from the
 * user's claims. SetManualContext fills the same properties for work with no request. All values
 * are kept in the instance's properties, so callers read them only after one of the two setters
 * has run.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using ElraTo.Interfaces;

namespace ElraTo.Services
{
    public class ContextService(IHttpContextAccessor httpContextAccessor, ILogger<ContextService> logger, IConfiguration configuration, PublicVariables publicVariables) : IContextService
    {
        private readonly IHttpContextAccessor _httpContextAccessor = httpContextAccessor;
        private readonly ILogger<ContextService> _logger = logger;
        private readonly IConfiguration _configuration = configuration;
        private readonly PublicVariables _publicVariables = publicVariables;

        public string Guid { get; set; }
        public string Path { get; set; }
        public string Ip { get; set; }
        public string Method { get; set; }
        public string User { get; set; }
        public string Role { get; set; }
        public int Userid { get; set; }

        public string MsSqlConn { get; set; }
        public string PdvDbName { get; set; }
        public string OrdersDbName { get; set; }
        public string PdvSalesDbName { get; set; }
        public string AssistDbName { get; set; }
        public string AuthDbName { get; set; }
        public string MsSqlOpeConn { get; set; }
        public string SqlOpeLic { get; set; }
        public void SetContext()
        {
            // HttpContext is used without a null check, so SetContext must run inside a request;
            // work with no request uses SetManualContext.
            Guid = _httpContextAccessor.HttpContext.TraceIdentifier;
            Path = _httpContextAccessor.HttpContext.Request.Path + _httpContextAccessor.HttpContext.Request.QueryString;
            Ip = _httpContextAccessor.HttpContext.Connection.RemoteIpAddress?.MapToIPv4()?.ToString();
            Method = _httpContextAccessor.HttpContext.Request.Method;
            // These anonymous defaults stay in place when the request has no claims, because of
            // the early return below.
            User = "anonymous@email.com";
            Role = "users";
            Userid = 0;

            MsSqlConn = _configuration.GetConnectionString("MSSqlConnection");
            MsSqlConn = _configuration["ConnectionStrings:MSSqlConnection"];
            PdvDbName = _configuration["PdvDbName"];
            OrdersDbName = _configuration["OrdersDbName"];
            PdvSalesDbName = _configuration["PdvSalesDbName"];
            AssistDbName = _configuration["AssistDbName"];
            AuthDbName = _configuration["AuthDbName"];
            MsSqlOpeConn = _configuration["ConnectionStrings:MSSqlOpeConnection"];
            // Only SqlOpeLic falls back to an empty string. The other configuration values stay
            // null when their keys are missing.
            SqlOpeLic = _configuration["Ope:OpeLic"] ?? "";


            if (!_publicVariables.ShowIpLogs)
            {
                Ip = string.Empty;
            }

            try
            {
                // With no claims the method returns here, leaving User, Role and Userid at their
                // anonymous defaults.
                if (!_httpContextAccessor.HttpContext.User.Claims.Any()) return;

                // Once any claim exists, a missing Name or Role claim sets the value to null, not
                // back to the default.
                User = _httpContextAccessor.HttpContext.User.Claims.FirstOrDefault(c => c.Type == System.Security.Claims.ClaimTypes.Name)?.Value;
                Role = _httpContextAccessor.HttpContext.User.Claims.FirstOrDefault(c => c.Type == System.Security.Claims.ClaimTypes.Role)?.Value;
                // A missing userid claim passes null, which Convert.ToInt32 turns into 0. A value
                // such as "abc" throws FormatException, which is caught below; User and Role keep
                // the values set above, and Userid stays 0.
                Userid = Convert.ToInt32(_httpContextAccessor.HttpContext.User.Claims.FirstOrDefault(c => c.Type == "userid")?.Value);
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "Error SetContext {Guid}", Guid);
            }

        }

        /// <summary>
        /// Fills the context for background work with fixed system identity values. Userid -1 tells
        /// it apart from the anonymous 0 set by SetContext.
        /// </summary>
        public void SetManualContext(
            string msSqlConn,
            string pdvDbName,
            string ordersDbName,
            string salesDbName,
            string assistDbName,
            string authDbName,
            string msSqlOpeConn,
            string sqlOpeLic,
            string ip = "127.0.0.1",
            string path = "/background",
            string guid = null)
        {
            // When the caller gives no guid, a new one is made, so log entries from each
            // background run can still be grouped.
            Guid = guid ?? System.Guid.NewGuid().ToString();
            Path = path;
            Ip = ip; // IP por defecto segura
            Method = "BACKGROUND";
            User = "system@localhost";
            Role = "system";
            Userid = -1; // ID de sistema

            MsSqlConn = msSqlConn;
            PdvDbName = pdvDbName;
            OrdersDbName = ordersDbName;
            PdvSalesDbName = salesDbName;
            AssistDbName = assistDbName;
            AuthDbName = authDbName;
            MsSqlOpeConn = msSqlOpeConn;
            SqlOpeLic = sqlOpeLic;
        }


    }
}
