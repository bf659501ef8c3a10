using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OutputCaching;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using GalsaTo.Interfaces.PdvData;
using GalsaTo.Models;
using ElraTo;
using ElraTo.Interfaces;
using SolviRo.Attributes;

namespace SolviRo.Controllers.v2
{
    /// <summary>
    /// API v2 para captura y consulta de datos PDV.
    /// </summary>
    [Route("api/v2/data")]
    [ApiController, ApiKeyAuthorization, Produces("application/json"), ProducesResponseType(400), ProducesResponseType(401), ProducesResponseType(403), OutputCache(PolicyName = "NoCache")]
    public class PdvSalesDataController : ControllerBase
    {
        private readonly ILogger<PdvSalesDataController> _logger;
        private readonly IConfiguration _configuration;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly PublicVariables _publicVariables;
        private readonly IContextService _contextService;
        private readonly IUploadDataService _uploadDataService;

        /// <summary>
        /// Constructor de la clase PdvSalesDataController.
        /// </summary>
        /// <param name="logger">Instancia del <see cref="ILogger{TCategoryName}"/>.</param>
        /// <param name="configuration">Instancia del <see cref="IConfiguration"/>.</param>
        /// <param name="httpContextAccessor">Instancia del <see cref="IHttpContextAccessor"/>.</param>
        /// <param name="publicVariables">Instancia del <see cref="PublicVariables"/>.</param>
        /// <param name="contextService">Instancia del <see cref="IContextService"/>.</param>
        /// <param name="uploadDataService">Instancia del <see cref="IUploadDataService"/>.</param>
        public PdvSalesDataController(
            ILogger<PdvSalesDataController> logger,
            IConfiguration configuration,
            IHttpContextAccessor httpContextAccessor,
            PublicVariables publicVariables,
            IContextService contextService,
            IUploadDataService uploadDataService)
        {
            _logger = logger;
            _configuration = configuration;
            _httpContextAccessor = httpContextAccessor;
            _publicVariables = publicVariables;
            _contextService = contextService;
            _uploadDataService = uploadDataService;
        }

        /// <summary>
        /// Captura de datos de venta PDV v2.
        /// 
        /// Ejemplo de uso:
        /// POST /api/v2/data
        /// </summary>
        [HttpPost(Name = "Captura de datos Pdv"), ProducesResponseType(typeof(UploadDataResponsev2), 200), ProducesResponseType(204), ProducesResponseType(404), ProducesResponseType(500), Consumes("application/json"), Produces("application/json")]
        public async Task<IActionResult> PostSalesAsync([FromBody] UploadDatav2 data)
        {
            // With ApiController the framework already rejects invalid bodies with its own 400
            // before this runs, so this check only returns a bare 400 if that automatic response
            // is turned off.
            if (!ModelState.IsValid)
            {
                return BadRequest();
            }

            var uploadDataResponse = await _uploadDataService.SaveUploadDataAsync(data);

            // A null result from the service is answered with 204 rather than an error, so the
            // caller cannot tell it apart from an unrecognised status.
            if (uploadDataResponse == null)
            {
                return NoContent();
            }

            // The service reports its outcome as a string status code, which is mapped here to the
            // HTTP result; any status not listed, including null, yields 204 with the body
            // dropped, so a new status value must be added here to reach the caller.
            return uploadDataResponse.Status switch
            {
                "200" => Ok(uploadDataResponse),
                "202" => Accepted(uploadDataResponse),
                "400" => BadRequest(uploadDataResponse),
                "404" => NotFound(uploadDataResponse),
                "500" => StatusCode(500, uploadDataResponse),
                _ => NoContent()
            };
        }

        /// <summary>
        /// Servicio que permite consultar las ventas pre capturadas.
        /// 
        /// Ejemplo de Uso:
        /// GET: /api/v2/data?sales=true
        /// </summary>
        [HttpGet(Name = "Consulta de Ventas Acumuladas"), ProducesResponseType(typeof(List<UploadedSalesData>), 200), Produces("application/json")]
        public async Task<IActionResult> GetSales([FromQuery] bool sales = false)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest();
            }

            // The sales flag defaults to false when absent from the query; what it selects is
            // decided by the service.
            var data = await _uploadDataService.ReadUploadedSalesAsync(sales);

            // No data is reported as 204 with an empty body rather than 200 with an empty list.
            if (data == null)
            {
                return NoContent();
            }

            return Ok(data);
        }

        /// <summary>
        /// Servicio que permite consultar las ordenes de venta pre capturadas.
        /// 
        /// Ejemplo de Uso:
        /// GET: /api/v2/data/orders?sales=true
        /// </summary>
        [HttpGet("orders", Name = "Consulta de Notas de Venta Acumuladas"), ProducesResponseType(typeof(List<UploadedOrderData>), 200), Produces("application/json")]
        public async Task<IActionResult> GetOrders([FromQuery] int pageNumber = 1, [FromQuery] int pageSize = 200, [FromQuery] bool sales = false)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest();
            }

            // Paging values are passed through unchecked; zero, negative or very large page
            // numbers and sizes reach the service as given, with 1 and 200 used only when the
            // query omits them.
            var data = await _uploadDataService.ReadUploadedOrdersAsync(sales, pageNumber, pageSize);

            if (data == null)
            {
                return NoContent();
            }

            return Ok(data);
        }

        /// <summary>
        /// Crea o actualiza el usuario de solo lectura de la base de ventas.
        /// 
        /// Ejemplo de Uso:
        /// POST: /api/v2/data/users
        /// </summary>
        [HttpPost("users", Name = "Usuario de Lectura Bd Ventas"), ProducesResponseType(typeof(BdPdvUserCreationResponse), 200), Consumes("application/json"), Produces("application/json")]
        public async Task<IActionResult> PostUserAsync([FromBody] BdPdvUserInfo bdPdvUserInfo)
        {
            // The service reports its outcome in Status (200, 400 or 500), which becomes the HTTP
            // status of the reply.
            var response = await _uploadDataService.CreateBdPdvSalesUserAsync(bdPdvUserInfo);
            return StatusCode(response.Status, response);
        }

        /// <summary>
        /// Borra los datos de venta anteriores a los meses indicados.
        /// 
        /// Ejemplo de Uso:
        /// DELETE: /api/v2/data/cleanup?monthsToKeep=6
        /// </summary>
        [HttpDelete("cleanup", Name = "Limpieza de Datos de Venta"), ProducesResponseType(typeof(string), 200), Produces("application/json")]
        public async Task<IActionResult> DeleteSalesDataAsync([FromQuery] int monthsToKeep = 6, CancellationToken cancellationToken = default)
        {
            return Ok(await _uploadDataService.CleanupDBPdvAsync(monthsToKeep, cancellationToken));
        }
    }
}
