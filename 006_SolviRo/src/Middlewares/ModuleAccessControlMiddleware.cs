/*
 * Blocks requests to optional API modules that configuration has switched off. A path under
 * /api/v1/assist or /api/v1/kds gets a 403 with a JSON message when its Enabled flag is false.
 * Every other request passes on unchanged.
 */
namespace SolviRo.Middlewares
{
    public class ModuleAccessControlMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly IConfiguration _config;

        public ModuleAccessControlMiddleware(RequestDelegate next, IConfiguration config)
        {
            _next = next;
            _config = config;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            // Mapa de prefijos de endpoint -> clave de configuración booleana
            var endpointToConfig = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "/api/v1/assist", "Assist:Enabled" },
                { "/api/v1/kds", "Kds:Enabled" },
            };

            foreach (var (endpoint, configKey) in endpointToConfig)
            {
                // StartsWithSegments matches whole path segments, so /api/v1/kds/orders is caught
                // but /api/v1/kdsx is not.
                if (context.Request.Path.StartsWithSegments(endpoint, StringComparison.OrdinalIgnoreCase))
                {
                    // A missing key reads as false, so a module is blocked unless its flag is set
                    // to true.
                    bool isEnabled = _config.GetValue<bool>(configKey);
                    if (!isEnabled)
                    {
                        context.Response.StatusCode = 403;
                        context.Response.ContentType = "application/json";
                        // The prefix from the map, not the actual request path, is placed in the
                        // message text.
                        await context.Response.WriteAsync($"{{\"message\":\"La opción '{endpoint}' está deshabilitada.\"}}");
                        return;
                    }
                }
            }

            await _next.Invoke(context);
        }
    }
}
