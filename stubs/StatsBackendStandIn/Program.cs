// Stand-in for the statistics backend (StatsBackendUrl, "Servicio para envio de notificaciones") that 002 SyneDor
// checks, pings and keeps the client/site external URL on; it cannot be had here. It keeps the pings and URLs it
// receives and answers from them; a request without X-Api-Key gets 401. Usage: StatsBackendStandIn [url]
// (default http://127.0.0.1:8090).
using System.Text.Json;

var url = args.Length > 0 ? args[0] : "http://127.0.0.1:8090";
var builder = WebApplication.CreateSlimBuilder();
builder.Logging.ClearProviders();
var app = builder.Build();
var pings = new List<JsonElement>();
var urls = new Dictionary<(int, int), ClientSiteUrl>();

app.Use(async (context, next) =>
{
    Console.WriteLine($"{context.Request.Method} {context.Request.Path}{context.Request.QueryString}");
    if (string.IsNullOrEmpty(context.Request.Headers["X-Api-Key"])) context.Response.StatusCode = 401;
    else await next();
});

app.MapGet("/api/stats/status", () =>
{
    lock (pings) return Results.Json(new { status = 200, sucess = 1, msg = $"Api de Estadisticas en linea, {pings.Count} ping(s) recibidos.", creationDateTimeUtc = DateTime.UtcNow });
});

app.MapPost("/api/stats/ping", (JsonElement body) =>
{
    lock (pings) pings.Add(body.Clone());
    Console.WriteLine("   " + body.GetRawText());
    return Results.Json(new { status = 200, sucess = 1, msg = $"Datos recibidos del cliente {body.GetProperty("Client")} sucursal {body.GetProperty("Site")}." });
});

app.MapGet("/api/clientsiteurl", (int client, int site) =>
{
    lock (urls) return urls.TryGetValue((client, site), out var found) ? Results.Json(found) : Results.NotFound();
});

app.MapPost("/api/clientsiteurl", (ClientSiteUrl body) =>
{
    lock (urls) urls[(body.Client, body.Site)] = body = body with { Id = urls.TryGetValue((body.Client, body.Site), out var old) ? old.Id : urls.Count + 1 };
    Console.WriteLine($"   {body}");
    return Results.Json(body);
});

Console.WriteLine($"Statistics backend stand-in listening on {url}");
app.Run(url);

record ClientSiteUrl(int Id, int Client, int Site, string Url);
