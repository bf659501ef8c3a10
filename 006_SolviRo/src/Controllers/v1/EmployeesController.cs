/*
 * Exposes read-only employee queries backed by IEmployees and IOrders. The listing action passes
 * "%" to ReadEmployeesAsync and returns 404 when nothing comes back. The single-employee and
 * per-employee-order actions return 200 even for an empty result. All three map a null result to
 * 500 and run under the "BothAuth" policy with output caching disabled.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OutputCaching;
using GalsaTo.Interfaces.OnlineOrders;
using GalsaTo.Models;
using ElraTo;
using GalsaTo.Interfaces.PdvData;
using ElraTo.Interfaces;

namespace SolviRo.Controllers.v1
{
    /// <summary>
    /// Routes resolve under api/v1/employees, and the {id} segment is taken as a string with no
    /// format constraint.
    /// </summary>
    [Route("api/v1/employees")]
    [ApiController]
    [Authorize(Policy = "BothAuth")]
    [OutputCache(PolicyName = "NoCache")]
    [Attributes.StoreOpen]

    [ProducesResponseType(400)] //Bad Request
    [ProducesResponseType(401)] //Unauthorizesd
    [ProducesResponseType(403)] //Forbidden
    [ProducesResponseType(500)] //Internal Server Error
    [ProducesResponseType(503)] //Service unavailable

    public class EmployeesController(
    ILogger<EmployeesController> logger,
    IConfiguration configuration,
    IHttpContextAccessor httpContextAccessor,
    PublicVariables publicVariables,
    IPlus plus,
    IContextService contextService,
    IEmployees employees,
    IOrders orders) : ControllerBase
    {
        private readonly ILogger<EmployeesController> _logger = logger;
        private readonly IConfiguration _configuration = configuration;
        private readonly IHttpContextAccessor _httpContextAccessor = httpContextAccessor;
        private readonly PublicVariables _publicVariables = publicVariables;
        private readonly IPlus _plus = plus;
        private readonly IContextService _contextService = contextService;
        private readonly IEmployees _employees = employees;
        private readonly IOrders _orders = orders;

        /// <summary>
        /// Consulta Empleado
        /// </summary>
        [HttpGet("", Name = "Consulta Empleados")]
        [ProducesResponseType(typeof(List<Employee>), 200)]
        public async Task<IActionResult> GetEmployees()
        {
            // "%" is passed instead of an id, and an empty list becomes a 404 rather than an empty
            // 200.
            var res = await _employees.ReadEmployeesAsync("%");
            if (res == null)
            {
                return StatusCode(500);
            }

            if (res.Count > 0)
            {
                return Ok(res);
            }
            return NotFound();
        }

        /// <summary>
        /// Consulta Empleado por numero
        /// </summary>
        [HttpGet("{id}", Name = "Consulta Empleado por numero")]
        [ProducesResponseType(typeof(List<Employee>), 200)]
        public async Task<IActionResult> GetEmployee(string id)
        {
            // Unlike the listing action there is no count check, so an unknown id yields 200 with
            // whatever empty result the read returns.
            var res = await _employees.ReadEmployeesAsync(id);
            if (res == null)
            {
                return StatusCode(500);
            }
            return Ok(res);
        }
        
        /// <summary>
        /// Consulta Ordenes activas por Empleado
        /// </summary>
        [HttpGet("{id}/orders", Name = "Consulta de Ordenes Activas por Empleado")]
        [ProducesResponseType(typeof(List<Employee>), 200)]
        public async Task<IActionResult> GetEmployeeOrders(string id)
        {
            // The route id goes in as the third argument with the first two fixed at "" and "1".
            // Only null is treated as an error, so an employee with no active orders gets a 200.
            var res = await _orders.ReadLocalOrderAsync("", "1", id);
            if (res == null)
            {
                return StatusCode(500);
            }
            return Ok(res);
        }
    }
}
