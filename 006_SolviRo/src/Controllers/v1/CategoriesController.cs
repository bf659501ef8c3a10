/*
 * Serves read-only PLU listings, every action calling _backendPdv.ReadPlusAsync with a different
 * level argument (0, 2, 1 or 3) and otherwise fixed or route-supplied strings. All four map the
 * result the same way: null becomes a 500, a non-empty list a 200 with the list, and an empty list
 * a 404. The controller carries the same "BothAuth" policy, no-cache output policy and StoreOpen
 * attribute as the other v1 controllers.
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
    /// Routes resolve under api/v1/plus; the empty template makes GetPlus answer the prefix itself.
    /// </summary>
    [Route("api/v1/plus")]
    [ApiController]
    [Authorize(Policy = "BothAuth")]
    [OutputCache(PolicyName = "NoCache")]
    [Attributes.StoreOpen]

    [ProducesResponseType(400)] //Bad Request
    [ProducesResponseType(401)] //Unauthorizesd
    [ProducesResponseType(403)] //Forbidden
    [ProducesResponseType(500)] //Internal Server Error
    [ProducesResponseType(503)] //Service unavailable

    public class CategoriesController(
    ILogger<CategoriesController> logger,
    IConfiguration configuration,
    IHttpContextAccessor httpContextAccessor,
    PublicVariables publicVariables,
    IPlus plus,
    IContextService contextService,
    ICategories categories,
    IBackendPdv backendPdv) : ControllerBase
    {
        private readonly ILogger<CategoriesController> _logger = logger;
        private readonly IConfiguration _configuration = configuration;
        private readonly IHttpContextAccessor _httpContextAccessor = httpContextAccessor;
        private readonly PublicVariables _publicVariables = publicVariables;
        private readonly IPlus _plus = plus;
        private readonly IContextService _contextService = contextService;
        private readonly ICategories _categories = categories;
        private readonly IBackendPdv _backendPdv = backendPdv;

        /// <summary>
        /// Lista de PLUs (todos los niveles)
        /// </summary>
        [HttpGet("")]
        [ProducesResponseType(typeof(List<PLUVista>), 200)]
        public async Task<IActionResult> GetPlus()
        {
            // Level 0 with an empty code matches every PLU code.
            var res = await _backendPdv.ReadPlusAsync("", 0, "", "", "0");
            // A null result is treated as a failed read and kept apart from an empty list, which
            // means the read worked but found nothing.
            if (res == null)
            {
                return StatusCode(500);
            }

            if (res.Count > 0)
            {
                // Returns the full list without paging, so the response size grows with the number
                // of matching PLUs.
                return Ok(res);
            }
            return NotFound();
        }

        /// <summary>
        /// Lista de Categorias Maestras (niveles superiores)
        /// </summary>
        [HttpGet("categories")]
        [ProducesResponseType(typeof(List<PLUVista>), 200)]
        public async Task<IActionResult> GetCategories()
        {
            // Passes level 2 with no code, quantity or filter, differing from GetPlus only in the
            // level argument.
            var res = await _backendPdv.ReadPlusAsync("", 2, "", "", "0");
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
        /// Lista de Categorias Maestras (niveles medios)
        /// </summary>
        [HttpGet("sub-categories")]
        [ProducesResponseType(typeof(List<PLUVista>), 200)]
        public async Task<IActionResult> GetSubCategories()
        {
            // Passes level 1, the only value not used by the other listing actions.
            var res = await _backendPdv.ReadPlusAsync("", 1, "", "", "0");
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
        /// Obtiene la lista de PLU de una categoria particular
        /// </summary>
        /// <param name="amount">Importe usado como filtro (opcional)</param>
        [HttpGet("categories/{category}/{amount:decimal}")]
        [ProducesResponseType(typeof(List<PLUVista>), 200)]
        public async Task<IActionResult> GetCategories(string category, decimal amount = 0)
        {
            // amount.ToString() uses the current culture, so 12.5 may reach ReadPlusAsync as
            // "12.5" or "12,5" depending on the server locale. The :decimal route constraint means
            // a non-numeric amount does not match this action at all.
            var res = await _backendPdv.ReadPlusAsync("", 3, category, amount.ToString(), "0");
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
 
    }
}
