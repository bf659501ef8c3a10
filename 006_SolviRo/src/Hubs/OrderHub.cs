/*
 * SignalR hub that admits only clients whose access_token query value matches the configured
 * Authentication:ApiKey, then lets each connection join or leave groups named by display ids.
 * Connections failing the check are aborted in OnConnectedAsync before any subscription methods
 * can matter. Group membership lives in SignalR's group store, keyed by the raw display id
 * strings.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;

namespace SolviRo.Hubs;

public class OrderHub : Hub
{
    private readonly ILogger<OrderHub> _logger;
    private readonly IConfiguration _configuration;

    public OrderHub(ILogger<OrderHub> logger, IConfiguration configuration)
    {
        _logger = logger;
        _configuration = configuration;
    }

    public override async Task OnConnectedAsync()
    {
        var httpContext = Context.GetHttpContext();
        // Without an HTTP context there is no query string to read the key from, so the connection
        // is dropped.
        if (httpContext == null)
        {
            _logger.LogWarning("Conexión sin contexto HTTP");
            Context.Abort();
            return;
        }

        // Validar API Key desde la conexión
        var accessToken = httpContext.Request.Query["access_token"].ToString();
        var configuredApiKey = _configuration.GetValue<string>("Authentication:ApiKey");
        
        // If the ApiKey setting is absent, configuredApiKey is null and any non-empty token
        // differs from it, so every connection is rejected.
        if (string.IsNullOrEmpty(accessToken) || accessToken != configuredApiKey)
        {
            _logger.LogWarning("Conexión rechazada: API Key inválida o faltante");
            Context.Abort();
            return;
        }

        _logger.LogInformation("Cliente conectado: {ConnectionId} con API Key válida", Context.ConnectionId);
        
        // Reached only after the key check passes; rejected connections return before the base
        // handler runs.
        await base.OnConnectedAsync();
    }

    public override async Task OnDisconnectedAsync(Exception? exception)
    {
        _logger.LogInformation("Cliente desconectado: {ConnectionId}", Context.ConnectionId);
        await base.OnDisconnectedAsync(exception);
    }

    // ✅ JOIN DINÁMICO: Cliente puede suscribirse/desuscribirse en tiempo real
    public async Task SubscribeToDisplay(string displayId)
    {
        // The display id is used as the group name unchanged, and a connection may belong to
        // several display groups at once.
        await Groups.AddToGroupAsync(Context.ConnectionId, displayId);
        _logger.LogInformation("Cliente {ConnectionId} suscrito al display {DisplayId}", Context.ConnectionId, displayId);
    }

    public async Task UnsubscribeFromDisplay(string displayId)
    {
        await Groups.RemoveFromGroupAsync(Context.ConnectionId, displayId);
        _logger.LogInformation("Cliente {ConnectionId} desuscrito del display {DisplayId}", Context.ConnectionId, displayId);
    }

    // ✅ CAMBIAR DE DISPLAY: Método conveniente para cambiar de display
    public async Task SwitchDisplay(string oldDisplayId, string newDisplayId)
    {
        // Removing before adding means that calling SwitchDisplay("A", "A") still leaves the
        // connection in group A; adding first would end with it removed.
        await Groups.RemoveFromGroupAsync(Context.ConnectionId, oldDisplayId);
        await Groups.AddToGroupAsync(Context.ConnectionId, newDisplayId);
        _logger.LogInformation("Cliente {ConnectionId} cambió de display {OldDisplayId} → {NewDisplayId}", 
            Context.ConnectionId, oldDisplayId, newDisplayId);
    }
}
