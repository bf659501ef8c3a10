using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OutputCaching;
using GalsaTo.Interfaces.OnlineOrders;
using GalsaTo.Models;

namespace SolviRo.Controllers.v1
{
    /// <summary>
    /// Orders, local orders and their status through IOrders. The OrderResponse status given by the
    /// service is the HTTP status of the reply; a null result is a server error.
    /// </summary>
    [Route("api/v1/orders")]
    [ApiController]
    [Authorize(Policy = "BothAuth")]
    [OutputCache(PolicyName = "NoCache")]
    [Attributes.StoreOpen]

    [ProducesResponseType(400)] //Bad Request
    [ProducesResponseType(401)] //Unauthorizesd
    [ProducesResponseType(403)] //Forbidden
    [ProducesResponseType(500)] //Internal Server Error
    [ProducesResponseType(503)] //Service unavailable

    public class OnlineOrdersController(IOrders orders) : ControllerBase
    {
        private readonly IOrders _orders = orders;

        /// <summary>
        /// Captura de Orden
        /// </summary>
        [HttpPost("", Name = "Captura de Orden")]
        [ProducesResponseType(typeof(OrderResponse), 200)]
        public async Task<IActionResult> PostOrder([FromBody] OrderTicket orderTicket)
        {
            var res = await _orders.SaveOnlineOrderAsync(orderTicket);
            if (res == null)
            {
                return StatusCode(500);
            }
            return StatusCode(res.Status, res);
        }

        /// <summary>
        /// Consulta de Ordenes Locales
        /// </summary>
        [HttpGet("localorders", Name = "Consulta de Ordenes Locales")]
        [ProducesResponseType(typeof(List<LocalOrder>), 200)]
        public async Task<IActionResult> GetLocalOrders()
        {
            var res = await _orders.ReadLocalOrderAsync();
            if (res == null)
            {
                return StatusCode(500);
            }
            return Ok(res);
        }

        /// <summary>
        /// Consulta de Orden Local por folio
        /// </summary>
        [HttpGet("localorders/{id}", Name = "Consulta de Orden Local")]
        [ProducesResponseType(typeof(List<LocalOrder>), 200)]
        public async Task<IActionResult> GetLocalOrder(string id)
        {
            var res = await _orders.ReadLocalOrderAsync(id);
            if (res == null)
            {
                return StatusCode(500);
            }
            return Ok(res);
        }

        /// <summary>
        /// Cambio de estado de Orden Local (0 Pendiente, 1 Aceptada, 2 Rechazada)
        /// </summary>
        [HttpPatch("localorders/{id}/status", Name = "Cambio de Estado de Orden Local")]
        [ProducesResponseType(typeof(OrderResponse), 200)]
        public async Task<IActionResult> PatchLocalOrderStatus(string id, [FromBody] LocalOrderStatus localOrderStatus)
        {
            // The V2 update takes the OrderData the caller sends; for status 1 the sale is
            // registered before the row changes.
            var res = await _orders.UpdateStatusLocalOrderV2Async(id, localOrderStatus);
            if (res == null)
            {
                return StatusCode(500);
            }
            return StatusCode(res.Status, res);
        }
    }
}
