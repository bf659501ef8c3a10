using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OutputCaching;
using GalsaTo.Interfaces.PdvData;
using GalsaTo.Models;

namespace SolviRo.Controllers.v1
{
    /// <summary>
    /// Lookup tables through ITables: sales types, order types and tax rates. A null result is a
    /// server error.
    /// </summary>
    [Route("api/v1/tables")]
    [ApiController]
    [Authorize(Policy = "BothAuth")]
    [OutputCache(PolicyName = "NoCache")]
    [Attributes.StoreOpen]

    [ProducesResponseType(400)] //Bad Request
    [ProducesResponseType(401)] //Unauthorizesd
    [ProducesResponseType(403)] //Forbidden
    [ProducesResponseType(500)] //Internal Server Error
    [ProducesResponseType(503)] //Service unavailable

    public class TablesController(ITables tables) : ControllerBase
    {
        private readonly ITables _tables = tables;

        /// <summary>
        /// Tipos de Venta
        /// </summary>
        [HttpGet("salestype", Name = "Tipos de Venta")]
        [ProducesResponseType(typeof(List<SalesType>), 200)]
        public async Task<IActionResult> GetSalesType()
        {
            var res = await _tables.ReadSalesTypeAsync();
            return res == null ? StatusCode(500) : Ok(res);
        }

        /// <summary>
        /// Tipos de Orden
        /// </summary>
        [HttpGet("ordertype", Name = "Tipos de Orden")]
        [ProducesResponseType(typeof(List<OrderType>), 200)]
        public async Task<IActionResult> GetOrderType()
        {
            var res = await _tables.ReadOrderTypeAsync();
            return res == null ? StatusCode(500) : Ok(res);
        }

        /// <summary>
        /// Tablas de IVA
        /// </summary>
        [HttpGet("tax", Name = "Tablas de Iva")]
        [ProducesResponseType(typeof(List<TaxType>), 200)]
        public async Task<IActionResult> GetTax()
        {
            var res = await _tables.ReadTaxAsync();
            return res == null ? StatusCode(500) : Ok(res);
        }
    }
}
