using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OutputCaching;
using ElraTo;

namespace SolviRo.Controllers.v1
{
    /// <summary>
    /// The "api" prefix plus each action's template gives api/notification/send and
    /// api/cuenta/getAllCuentaByMesa/{mesaNum}, which match the paths built for the remote backend.
    /// </summary>
    [Route("api")]
    [ApiController]
    [Authorize(Policy = "BothAuth")]
    [OutputCache(PolicyName = "NoCache")]
    [Attributes.StoreOpen]

    [ProducesResponseType(400)] //Bad Request
    [ProducesResponseType(401)] //Unauthorizesd
    [ProducesResponseType(403)] //Forbidden
    [ProducesResponseType(500)] //Internal Server Error
    [ProducesResponseType(503)] //Service unavailable

    public class BackendController : ControllerBase
    {
        private readonly ILogger<OnlineOrdersController> _logger;
        private readonly IConfiguration _configuration;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly PublicVariables _publicVariables;
        private readonly HttpClient _httpClient;
        public BackendController(ILogger<OnlineOrdersController> logger, IConfiguration configuration, IHttpContextAccessor httpContextAccessor, PublicVariables publicVariables, HttpClient httpClient)
        {
            _logger = logger;
            _configuration = configuration;
            _httpContextAccessor = httpContextAccessor;
            _publicVariables = publicVariables;
            _httpClient = httpClient;
        }

        /// <summary>
        /// Envia notificaciones 
        /// </summary>
        /// <returns>Respuesta del servicio remoto</returns>
        [HttpPost("notification/send", Name = "Envio de Notificaciones")]
        [Produces("application/json")]

        public async Task<IActionResult> PostNotificationsSend([FromBody] System.Text.Json.JsonElement jsonBody)
        {
            var pdvBackendUrl = _configuration["PdvBackendUrl"] ?? "http://localhost:8080";
            pdvBackendUrl = pdvBackendUrl.TrimEnd('/');
            // The incoming JSON element is re-serialized with ToString and sent as UTF-8
            // application/json, so the backend receives the same JSON value, not the caller's raw
            // bytes.
            var url = $"{pdvBackendUrl}/api/notification/send";
            // Preparar el contenido de la solicitud
            var content = new StringContent(jsonBody.ToString(), Encoding.UTF8, "application/json");
            
            // Only HttpRequestException is turned into a 500 here; other exceptions from the call,
            // such as a cancelled or timed-out request, propagate to the framework.
            try
            {
                // Realizar la solicitud POST
                var response = await _httpClient.PostAsync(url, content);
                
                // Obtener el contenido de la respuesta
                var responseContent = await response.Content.ReadAsStringAsync();
                
                // Copiar encabezados de la respuesta, excluyendo los restringidos
                foreach (var header in response.Headers)
                {
                    // A header is copied only if it is not hop-by-hop and not already on the
                    // outgoing response, so values set earlier in the pipeline win. Multiple
                    // values are joined with commas, e.g. ["a","b"] becomes "a,b".
                    if (!IsRestrictedHeader(header.Key) && 
                        !HttpContext.Response.Headers.ContainsKey(header.Key))
                    {
                        HttpContext.Response.Headers[header.Key] = string.Join(",", header.Value);
                    }
                }
                
                // HttpClient keeps entity headers such as Content-Type in the separate content
                // header collection, so they need their own pass.
                foreach (var header in response.Content.Headers)
                {
                    if (!IsRestrictedHeader(header.Key) && 
                        !HttpContext.Response.Headers.ContainsKey(header.Key))
                    {
                        HttpContext.Response.Headers[header.Key] = string.Join(",", header.Value);
                    }
                }
                
                // Tratar de deserializar el contenido como JSON
                try
                {
                    // Intentar deserializar como JSON
                    var jsonObject = System.Text.Json.JsonSerializer.Deserialize<System.Text.Json.JsonElement>(responseContent);
                    // The upstream status is passed through unchanged, so a backend 404 with a
                    // JSON body reaches the caller as a 404 with that body. An empty body makes
                    // Deserialize throw JsonException, which lands in the { content = "" } branch.
                    return StatusCode((int)response.StatusCode, jsonObject);
                }
                catch (JsonException)
                {
                    // Si falla la deserialización, devolver el contenido como un string
                    return StatusCode((int)response.StatusCode, 
                        new {
                            content = responseContent
                        });
                }
            }
            catch (HttpRequestException ex)
            {
                // Manejar errores de la solicitud HTTP
                return StatusCode(500, new { 
                    error = "Error al comunicarse con el endpoint remoto (00)", 
                    details = ex.Message 
                });
            }
        }
        
        /// <summary>
        /// Proxy para obtener la orden por mesa
        /// </summary>
        /// <returns>Ordenes activas</returns>
        [HttpGet("cuenta/getAllCuentaByMesa/{mesaNum}", Name = "Cuentas por mesa")]
        [Produces("application/json")]

        public async Task<IActionResult> GetOrderByTable(string mesaNum)
        {
            // Same base-address rule as the notification action: configured value or localhost
            // fallback, with trailing slashes removed.
            var pdvBackendUrl = _configuration["PdvBackendUrl"] ?? "http://localhost:8080";
            pdvBackendUrl = pdvBackendUrl.TrimEnd('/');
            // mesaNum is escaped as a single path segment; dot segments are not accepted.
            var mesaSegment = Uri.EscapeDataString(mesaNum ?? string.Empty);
            // EscapeDataString leaves dots unescaped, so "." and ".." survive encoding and would
            // be read as dot segments in the target URL. Input like "a/b" becomes "a%2Fb" and
            // stays one segment.
            if (mesaSegment == "." || mesaSegment == "..")
            {
                // Returns an empty 400 without contacting the backend.
                return BadRequest();
            }
            var url = $"{pdvBackendUrl}/api/cuenta/getAllCuentaByMesa/{mesaSegment}";
            
            try
            {
                // Realizar la solicitud GET
                var response = await _httpClient.GetAsync(url);
                
                // Obtener el contenido de la respuesta
                var responseContent = await response.Content.ReadAsStringAsync();
                
                // Copiar encabezados de la respuesta, excluyendo los restringidos
                foreach (var header in response.Headers)
                {
                    if (!IsRestrictedHeader(header.Key) && 
                        !HttpContext.Response.Headers.ContainsKey(header.Key))
                    {
                        HttpContext.Response.Headers[header.Key] = string.Join(",", header.Value);
                    }
                }
                
                foreach (var header in response.Content.Headers)
                {
                    if (!IsRestrictedHeader(header.Key) && 
                        !HttpContext.Response.Headers.ContainsKey(header.Key))
                    {
                        HttpContext.Response.Headers[header.Key] = string.Join(",", header.Value);
                    }
                }
                
                // Tratar de deserializar el contenido como JSON
                try
                {
                    // Intentar deserializar como JSON
                    var jsonObject = System.Text.Json.JsonSerializer.Deserialize<System.Text.Json.JsonElement>(responseContent);
                    return StatusCode((int)response.StatusCode, jsonObject);
                }
                catch (JsonException)
                {
                    // Si falla la deserialización, devolver el contenido como un string
                    return StatusCode((int)response.StatusCode, 
                        new {
                            content = responseContent
                            });
                }
            }
            catch (HttpRequestException ex)
            {
                // Manejar errores de la solicitud HTTP
                return StatusCode(500, new { 
                    error = "Error al comunicarse con el endpoint remoto (01)", 
                    details = ex.Message 
                });
            }
        }

        /// <summary>
        /// Names the hop-by-hop headers that describe a single connection and so must not be
        /// forwarded. Content-Length is also kept out because the body is re-serialized and its
        /// length may differ from the upstream one.
        /// </summary>
        private static bool IsRestrictedHeader(string headerName)
        {
            var excludedHeaders = new[] { 
                "Transfer-Encoding", 
                "Content-Length", 
                "Connection", 
                "Keep-Alive", 
                "Proxy-Authenticate", 
                "Proxy-Authorization", 
                "TE", 
                "Trailer", 
                "Upgrade" 
            };
            // The match ignores case, so "content-length" or "te" from the backend are excluded
            // the same as their listed spellings.
            return excludedHeaders.Contains(headerName, StringComparer.OrdinalIgnoreCase);
        }
    }
}
