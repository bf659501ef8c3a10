using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OutputCaching;
using Microsoft.Extensions.Options;
using GalsaTo.Models;

namespace SolviRo.Controllers.v1
{
    /// <summary>
    /// The store hours as configured (the same StoreHoursOptions the StoreHours middleware gates
    /// [StoreOpen] routes with).
    /// </summary>
    [Route("api/v1/store")]
    [ApiController]
    [Authorize(Policy = "BothAuth")]
    [OutputCache(PolicyName = "NoCache")]

    [ProducesResponseType(401)] //Unauthorizesd
    [ProducesResponseType(403)] //Forbidden

    public class StoreController(IOptionsSnapshot<StoreHoursOptions> storeHours) : ControllerBase
    {
        /// <summary>
        /// Horarios de la tienda
        /// </summary>
        [HttpGet("", Name = "Horarios de Tienda")]
        [ProducesResponseType(typeof(StoreHoursOptions), 200)]
        public IActionResult GetStoreHours() => Ok(storeHours.Value);
    }
}
