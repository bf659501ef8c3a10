using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using SolviRo.Attributes;

namespace SolviRo.Controllers.v1
{
	/// <summary>
	/// Endpoints de introducción - Exento de OutputCache (datos en tiempo real)
	/// </summary>
	[ApiController]
	[Route("api/v1/intro")]
	public class IntroController : ControllerBase
	{
		#region--------FAKE ENDPOINT FOR SIGR DOC

		/// <summary>
		/// Endpoint fantasma para documentar mensajes SignalR del KDS.
		/// No está implementado; solo sirve para describir el contrato en OpenAPI.
		/// </summary>
		[HttpGet("")]
		[Tags("0 - Intro")]
		public IActionResult GetSignalRDoc()
		{
			// Redirects to the same static page as the kds signalr-doc route; the empty route
			// makes the bare intro path the entry point.
			return Redirect("/test-signalr.html");
		}
		#endregion

	}
}
