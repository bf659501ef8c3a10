// Stand-in for the PDV backend (PdvBackendUrl) that SolviRo's BackendController forwards to; it cannot be
// had here. It keeps every notification it receives and answers the accounts of a table from them: the
// notifications whose "mesa" value is that table. Usage: PdvBackendStandIn [url] (default http://127.0.0.1:8080).
using System.Text.Json;

var url = args.Length > 0 ? args[0] : "http://127.0.0.1:8080";
var builder = WebApplication.CreateSlimBuilder();
builder.Logging.ClearProviders();
var app = builder.Build();
var received = new List<JsonElement>();

app.MapPost("/api/notification/send", (JsonElement body) =>
{
    lock (received) received.Add(body.Clone());
    Console.WriteLine($"POST /api/notification/send {body.GetRawText()}");
    return Results.Json(new { status = "received", count = received.Count });
});

app.MapGet("/api/cuenta/getAllCuentaByMesa/{mesa}", (string mesa) =>
{
    List<JsonElement> cuentas;
    lock (received)
        cuentas = received.Where(n => n.ValueKind == JsonValueKind.Object && n.EnumerateObject()
            .Any(p => p.NameEquals("mesa") && (p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText()) == mesa)).ToList();
    Console.WriteLine($"GET /api/cuenta/getAllCuentaByMesa/{mesa} -> {cuentas.Count}");
    return Results.Json(cuentas);
});

Console.WriteLine($"PDV backend stand-in listening on {url}");
app.Run(url);
