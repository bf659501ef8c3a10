using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Timeouts;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OutputCaching;
using SolviRo.Interfaces;
using SolviRo.Services;

namespace SolviRo.Controllers.v1
{
    /// <summary>
    /// Maintenance tasks run on request; they may take long, so they run under the
    /// "LongMaintenance" request timeout (Audit:CleanupTimeoutMinutes).
    /// </summary>
    [Route("api/v1/maintenance")]
    [ApiController]
    [Authorize(Policy = "BothAuth")]
    [OutputCache(PolicyName = "NoCache")]

    [ProducesResponseType(400)] //Bad Request
    [ProducesResponseType(401)] //Unauthorizesd
    [ProducesResponseType(403)] //Forbidden
    [ProducesResponseType(500)] //Internal Server Error

    public class MaintenanceController(ICleanupLogsHangfire cleanupLogsHangfire) : ControllerBase
    {
        /// <summary>
        /// Limpieza de AuditLogs: 0 días borra todos los de las rutas ignoradas (Audit:IgnorePaths);
        /// sin daysToKeep vale Audit:DaysToKeep.
        /// </summary>
        [HttpPost("audit/cleanup", Name = "Limpieza de AuditLogs")]
        [RequestTimeout("LongMaintenance")]
        [ProducesResponseType(typeof(CleanupLogsHangfire.CleanupAuditLogResult), 200)]
        public async Task<IActionResult> PostAuditCleanup([FromQuery] int daysToKeep = -1, CancellationToken cancellationToken = default)
        {
            return Ok(await cleanupLogsHangfire.CleanAsync(cancellationToken: cancellationToken, daysToKeep: daysToKeep));
        }
    }
}
