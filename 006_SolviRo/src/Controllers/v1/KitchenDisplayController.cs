using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OutputCaching;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using GalsaTo.Interfaces.Kds;
using GalsaTo.Models;
using ElraTo;
using ElraTo.Interfaces;
using SolviRo.Attributes;

namespace SolviRo.Controllers.v1
{
	/// <summary>
	/// All endpoints require the "BothAuth" policy and default to the "NoCache" output policy; an
	/// action-level OutputCache attribute overrides it, as on the unfiltered displays list.
	/// </summary>
	[Route("api/v1/kds")]
	[ApiController]
	[Authorize(Policy = "BothAuth")]
	[OutputCache(PolicyName = "NoCache")]
	[ProducesResponseType(400)]
	[ProducesResponseType(401)]
	[ProducesResponseType(403)]
	[ProducesResponseType(500)]
	[ProducesResponseType(503)]
	[DynamicApiGroup("Kds")]
	public class KitchenDisplayController : ControllerBase
	{
		private readonly ILogger<KitchenDisplayController> _logger;
		private readonly IConfiguration _configuration;
		private readonly IHttpContextAccessor _httpContextAccessor;
		private readonly PublicVariables _publicVariables;
		private readonly IContextService _contextService;
		private readonly IKitchenDisplayOrders _kitchenDisplayOrders;

		public KitchenDisplayController(
			ILogger<KitchenDisplayController> logger,
			IConfiguration configuration,
			IHttpContextAccessor httpContextAccessor,
			PublicVariables publicVariables,
			IContextService contextService,
			IKitchenDisplayOrders kitchenDisplayOrders)
		{
			this._logger = logger;
			this._configuration = configuration;
			this._httpContextAccessor = httpContextAccessor;
			this._publicVariables = publicVariables;
			this._contextService = contextService;
			this._kitchenDisplayOrders = kitchenDisplayOrders;
		}

		/// <summary>
		/// Endpoint fantasma para documentar mensajes SignalR del KDS.
		/// No está implementado; solo sirve para describir el contrato en OpenAPI.
		/// </summary>
		[HttpGet("signalr-doc")]
		[ProducesResponseType(204)]
		public IActionResult GetSignalRDoc()
		{
			// Answers with a 302 redirect to a static page, not the 204 declared above; the action
			// only exists so the SignalR message contract shows up in the OpenAPI document.
			return Redirect("/test-signalr.html");
		}
		/// <summary>
		/// Obtiene los displays KDS disponibles agrupados por displayId.
		/// </summary>
		/// <returns>Lista de displays KDS.</returns>
		[HttpGet("displays")]
		[OutputCache(PolicyName = "OutputCacheWithAuthPolicy")]
		[ProducesResponseType(typeof(List<KdsPrinter>), 200)]
		public async Task<IActionResult> GetKdsDisplaysAsync()
		{
			// A null result from the service is treated as a failure and mapped to 500, while an
			// empty list still returns 200.
			var items = await _kitchenDisplayOrders.ReadKdsDisplaysAsync(null);
			if (items == null)
			{
				return StatusCode(500);
			}

			return Ok(items);
		}

		/// <summary>
		/// Obtiene los displays KDS disponibles agrupados por displayId.
		/// Si displayId viene, filtra por ese displayId.
		/// </summary>
		/// <param name="displayId">Id de display para filtrar.</param>
		/// <returns>Lista de displays KDS.</returns>
		[HttpGet("displays/{displayId}")]
		[ProducesResponseType(typeof(List<KdsPrinter>), 200)]
		public async Task<IActionResult> GetKdsDisplaysAsync(string displayId)
		{
			// Unlike the unfiltered overload, this route has no action-level cache policy, so the
			// class "NoCache" policy applies and each call reaches the service.
			var items = await _kitchenDisplayOrders.ReadKdsDisplaysAsync(displayId: displayId);
			if(items == null)
			{
				return StatusCode(500);
			}

			return Ok(items);
		}
		
		/// <summary>
		/// Obtiene los pedidos KDS con estado pendiente (0).
		/// </summary>
		/// <param name="displayId">KdsDisplayId para filtrar.</param>
		/// <param name="status">
		/// - 0 = Pendientes
		/// - 1 = En preparación
		/// - 2 = Listos para retirar
		/// - -9 = Despachado (mesero se llevó el pedido)
		/// Default: 0
		/// </param>
		/// <param name="voids">Estado de anulación.</param>
		/// <returns>Lista de PLUs del KDS con información del pedido.</returns>
		[HttpGet("orders")]
		[ProducesResponseType(typeof(List<KdsOrderDetail>), 200)]
		public async Task<IActionResult> GetKdsOrdersAsync(
			[FromQuery] string displayId = null,
			[FromQuery] string status = "0",
			[FromQuery] string voids = null,
			[FromQuery] bool? forceAll = null)
		{
			// Query values are passed through as strings without parsing, so a non-numeric status
			// or voids value is not rejected here. When omitted, status is "0" and forceAll is
			// null.
			var items = await _kitchenDisplayOrders.ReadKdsOrdersAsync(id: null, displayId: displayId, status: status, voidValue: voids, forceAll: forceAll);
			if (items == null)
			{
				return StatusCode(500);
			}

			return Ok(items);
		}

		/// <summary>
		/// Obtiene la comanda KDS de mesas tipo POS-WEB - MESAS
		/// </summary>
		/// <param name="orderid"></param>
		/// <returns></returns>
		[HttpGet("orders/{orderid}")]
		[ProducesResponseType(typeof(List<KdsOrderDetail>), 200)]
		public async Task<IActionResult> GetKdsOrdersByIdAsync(
			string orderid
			)
		{
			// Reuses the list query keyed only by order id, so the response is a list even for a
			// single order.
			var items = await _kitchenDisplayOrders.ReadKdsOrdersAsync(id: orderid, displayId: null, status: null, voidValue: null);
			if (items == null)
			{
				return StatusCode(500);
			}
			return Ok(items);
		}

		/// <summary>
		/// Actualiza el estado de un pedido KDS.
		/// </summary>
		/// <param name="orderid">Id del pedido.</param>
		/// <param name="kdsOrderStatus">Datos de actualización.</param>
		/// <returns>Resultado de la operación.</returns>
		/// <remarks>
		/// Estados válidos:
		/// - 0 = Pendiente (recién creado)
		/// - 1 = En preparación (cocinando)
		/// - 2 = Listo (esperando retiro)
		/// - -1 = Anulado (cancelado)
		/// - -9 = Despachado (mesero se llevó el pedido)
		/// </remarks>
		[HttpPatch("orders/{orderid}")]
		[HttpPut("orders/{orderid}")]
		[ProducesResponseType(typeof(List<KdsOrderDetail>), 200)]
		[ProducesResponseType(204)]
		[ProducesResponseType(404)]
		[ProducesResponseType(500)]
		[Consumes(typeof(KdsOrderStatus), "application/json")]
		[ProducesResponseType(typeof(List<KdsOrderDetail>), 200)]
		public async Task<IActionResult> PatchKdsOrderAsync(
			[FromRoute] string orderid,
			[FromBody] KdsOrderStatus kdsOrderStatus
		)
		{
			// With ApiController, invalid models normally get an automatic 400 before the action
			// runs; this check returns a 400 with an empty body if that automatic response is
			// turned off.
			if (!ModelState.IsValid)
			{
				return BadRequest();
			}

			// The same action serves both PATCH and PUT, so both verbs behave identically.
			var items = await _kitchenDisplayOrders.UpdateKdsOrdersAsync(
				id: orderid,
				kdsOrderStatus: kdsOrderStatus
			);

			// Null from the update means failure and gives 500.
			if (items == null)
			{
				return StatusCode(500);
			}

			return Ok(items);
		}

		/// <summary>
		/// Actualiza el estado de un PLU específico dentro de un pedido KDS.
		/// </summary>
		/// <param name="orderid">Id del pedido.</param>
		/// <param name="pluId">Id del PLU.</param>
		/// <param name="kdsOrderStatus">Datos de actualización.</param>
		/// <returns>Resultado de la operación.</returns>
		/// <remarks>
		/// Estados válidos:
		/// - 0 = Pendiente (recién creado)
		/// - 1 = En preparación (cocinando)
		/// - 2 = Listo (esperando retiro)
		/// - -1 = Anulado (cancelado)
		/// - -9 = Despachado (mesero se llevó el pedido)
		/// </remarks>
		[HttpPatch("orders/{orderid}/plu/{pluId}")]
		[HttpPut("orders/{orderid}/plu/{pluId}")]
		[ProducesResponseType(typeof(List<KdsOrderDetail>), 200)]
		[ProducesResponseType(204)]
		[ProducesResponseType(404)]
		[ProducesResponseType(500)]
		[Consumes(typeof(KdsOrderStatus), "application/json")]
		public async Task<IActionResult> PatchKdsOrderPluAsync(
			[FromRoute] string orderid,
			[FromRoute] string pluId,
			[FromBody] KdsOrderStatus kdsOrderStatus
		)
		{
			if (!ModelState.IsValid)
			{
				return BadRequest();
			}

			// Changes the status of one PLU inside the order; the order id and PLU id both come
			// from the route.
			var items = await _kitchenDisplayOrders.UpdateKdsOrderPluAsync(
				id: orderid,
				pluId: pluId,
				kdsOrderStatus: kdsOrderStatus
			);

			if (items == null)
			{
				return StatusCode(500);
			}

			return Ok(items);
		}

		/// <summary>
		/// Elimina todos los registros de la tabla PdvCmxX.
		/// Endpoint de depuración para limpiar el historial de mensajes KDS.
		/// </summary>
		/// <returns>Resultado de la operación con el número de registros eliminados.</returns>
		[HttpDelete("cleanup/all")]
		[ProducesResponseType(200)]
		[ProducesResponseType(500)]
		public async Task<IActionResult> DeleteKdsCmxXAllAsync()
		{
			// The result is nullable: null means the cleanup failed and gives 500, while 0 means
			// nothing was deleted and still gives 200.
			int? result = await _kitchenDisplayOrders.CleanupCmxXAllAsync();

			if (result == null)
				return StatusCode(500);

			// Deletes every row of PdvCmxX with no filter and no confirmation step.
			return Ok(new { Mensaje = "Tabla PdvCmxX inicializada.", RegistrosEliminados = result });
		}

		/// <summary>
		/// Elimina los registros de la tabla PdvCmxX que son anteriores al último con NumKds = '0'.
		/// Endpoint de depuración para limpiar el historial de mensajes KDS.
		/// </summary>
		/// <returns>Resultado de la operación con el número de registros eliminados.</returns>
		[HttpDelete("cleanup/last")]
		[ProducesResponseType(200)]
		[ProducesResponseType(500)]
		public async Task<IActionResult> DeleteKdsCmxXLastAsync()
		{
			// Keeps the most recent row with NumKds '0' and the rows after it, and deletes the
			// earlier ones; the response message is the same as for the full cleanup.
			int? result = await _kitchenDisplayOrders.CleanupCmxXLastAsync();

			if (result == null)
				return StatusCode(500);

			return Ok(new { Mensaje = "Tabla PdvCmxX inicializada.", RegistrosEliminados = result });
		}
	}
}
