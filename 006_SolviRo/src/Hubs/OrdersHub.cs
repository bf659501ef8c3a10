/*
 * SignalR hub that admits a connection only when its access_token query value matches the
 * configured Authentication:ApiKey, and lets connected clients join, leave or switch named display
 * groups. Besides SignalR's own groups, it keeps a process-wide static map from display id to the
 * set of connection ids subscribed to it. HasListeners and GetConnectedDisplayIds let other code
 * ask that map whether a display has anyone listening. Each set is changed only under a lock on
 * itself, and a set that becomes empty is taken out of the map. Disconnection sweeps the
 * connection out of every set.
 */
using System.Collections.Concurrent;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.Http;

namespace SolviRo.Hubs
{
    public class OrdersHub : Hub
    {
        private readonly ILogger<OrdersHub> _logger;
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Static because SignalR creates a new hub instance for each invocation, so per-instance
        /// state would not survive between calls. Keys are display ids; values are the connection
        /// ids subscribed to them.
        /// </summary>
        private static readonly ConcurrentDictionary<string, HashSet<string>> _displayGroups = new();

        public OrdersHub(ILogger<OrdersHub> logger, IConfiguration configuration)
        {
            _logger = logger;
            _configuration = configuration;
        }

        public override async Task OnConnectedAsync()
        {
            var httpContext = Context.GetHttpContext();
            // Without an HTTP context there is no query string to read the key from, so the
            // connection is aborted before base.OnConnectedAsync runs.
            if (httpContext == null)
            {
                _logger.LogWarning("Connection rejected: missing HTTP context. ConnectionId: {ConnectionId}", Context.ConnectionId);
                Context.Abort();
                return;
            }

            var apiKey = httpContext.Request.Query["access_token"].ToString();
            var configuredApiKey = _configuration.GetValue<string>("Authentication:ApiKey");
            var remoteIp = httpContext.Connection.RemoteIpAddress?.ToString();
            var userAgent = httpContext.Request.Headers["User-Agent"].ToString();
            var traceId = httpContext.TraceIdentifier;

            // A blank token is rejected outright, and the comparison is ordinal and
            // case-sensitive. If no key is configured, configuredApiKey is null and every
            // non-blank token fails too.
            if (string.IsNullOrWhiteSpace(apiKey) || apiKey != configuredApiKey)
            {
                _logger.LogWarning(
                    "Connection rejected: invalid or missing API Key. IP: {ClientIp}, TraceId: {TraceId}, UA: {UserAgent}, ConnectionId: {ConnectionId}",
                    remoteIp, traceId, userAgent, Context.ConnectionId);

                Context.Abort();
                return;
            }

            _logger.LogInformation(
                "Client connected. IP: {ClientIp}, TraceId: {TraceId}, UA: {UserAgent}, ConnectionId: {ConnectionId}",
                remoteIp, traceId, userAgent, Context.ConnectionId);

            // Reached only by connections that passed both checks above.
            await base.OnConnectedAsync();
        }

        public override async Task OnDisconnectedAsync(Exception? exception)
        {
            // Removes the connection from every display set that holds it, each under its lock.
            foreach (var group in _displayGroups)
            {
                lock (group.Value)
                {
                    if (group.Value.Remove(Context.ConnectionId))
                    {
                        // Dropping an emptied set keeps a display with no remaining subscribers
                        // from lingering in GetConnectedDisplayIds.
                        if (group.Value.Count == 0)
                            _displayGroups.TryRemove(group.Key, out _);
                    }
                }
            }

            // The HTTP context may be absent at disconnect, so each logged field is read with
            // null-conditional access and logged as null when missing.
            var httpContext = Context.GetHttpContext();
            var remoteIp = httpContext?.Connection.RemoteIpAddress?.ToString();
            var userAgent = httpContext?.Request.Headers["User-Agent"].ToString();
            var traceId = httpContext?.TraceIdentifier;

            _logger.LogInformation(
                "Client disconnected. IP: {ClientIp}, TraceId: {TraceId}, UA: {UserAgent}, ConnectionId: {ConnectionId}, Reason: {Reason}",
                remoteIp, traceId, userAgent, Context.ConnectionId, exception?.Message ?? "Normal closure");

            await base.OnDisconnectedAsync(exception);
        }

        public async Task SubscribeToDisplay(string displayId)
        {
            await Groups.AddToGroupAsync(Context.ConnectionId, displayId);
            // A display id not yet in the map gets a fresh set holding this connection. An
            // existing id gets the connection added under that set's lock. Adding the same
            // connection twice leaves one entry, since HashSet ignores duplicates.
            _displayGroups.AddOrUpdate(displayId, new HashSet<string> { Context.ConnectionId }, (_, set) =>
            {
                lock (set)
                {
                    set.Add(Context.ConnectionId);
                    return set;
                }
            });
            var httpContext = Context.GetHttpContext();
            var remoteIp = httpContext?.Connection.RemoteIpAddress?.ToString() ?? "unknown";
            var userAgent = httpContext?.Request.Headers["User-Agent"].FirstOrDefault() ?? "unknown";
            // With no HTTP context, a newly generated GUID is logged as the trace id, so that
            // value matches no request.
            var traceId = httpContext?.TraceIdentifier ?? Guid.NewGuid().ToString();

            await Groups.AddToGroupAsync(Context.ConnectionId, displayId);
            _logger.LogInformation(
                "Subscribed to display {DisplayId} at {Time}. IP: {ClientIp}, TraceId: {TraceId}, UA: {UserAgent}, ConnectionId: {ConnectionId}",
                displayId, DateTime.UtcNow, remoteIp, traceId, userAgent, Context.ConnectionId);
        }

        public async Task UnsubscribeFromDisplay(string displayId)
        {
            await Groups.RemoveFromGroupAsync(Context.ConnectionId, displayId);

            // An unknown display id leaves the map untouched; the SignalR group removal above has
            // already run regardless.
            if (_displayGroups.TryGetValue(displayId, out var set))
            {
                lock (set)
                {
                    set.Remove(Context.ConnectionId);
                    if (set.Count == 0)
                        _displayGroups.TryRemove(displayId, out _);
                }
            }
            var httpContext = Context.GetHttpContext();
            var remoteIp = httpContext?.Connection.RemoteIpAddress?.ToString() ?? "unknown";
            var userAgent = httpContext?.Request.Headers["User-Agent"].FirstOrDefault() ?? "unknown";
            var traceId = httpContext?.TraceIdentifier ?? Guid.NewGuid().ToString();

            await Groups.RemoveFromGroupAsync(Context.ConnectionId, displayId);
            _logger.LogInformation(
                "Unsubscribed from display {DisplayId} at {Time}. IP: {ClientIp}, TraceId: {TraceId}, UA: {UserAgent}, ConnectionId: {ConnectionId}",
                displayId, DateTime.UtcNow, remoteIp, traceId, userAgent, Context.ConnectionId);
        }

        /// <summary>
        /// Moves the connection between displays in both SignalR's groups and the static map. The
        /// old set is updated and possibly dropped before the new one is added to. With
        /// oldDisplayId equal to newDisplayId, the connection is removed and then added back, so it
        /// ends up subscribed.
        /// </summary>
        public async Task SwitchDisplay(string oldDisplayId, string newDisplayId)
        {
            await Groups.RemoveFromGroupAsync(Context.ConnectionId, oldDisplayId);
            await Groups.AddToGroupAsync(Context.ConnectionId, newDisplayId);

            if (_displayGroups.TryGetValue(oldDisplayId, out var set))
            {
                lock (set)
                {
                    set.Remove(Context.ConnectionId);
                    if (set.Count == 0)
                        _displayGroups.TryRemove(oldDisplayId, out _);
                }
            }
            _displayGroups.AddOrUpdate(newDisplayId, new HashSet<string> { Context.ConnectionId }, (_, set) =>
            {
                lock (set)
                {
                    set.Add(Context.ConnectionId);
                    return set;
                }
            });

            var httpContext = Context.GetHttpContext();
            var remoteIp = httpContext?.Connection.RemoteIpAddress?.ToString() ?? "unknown";
            var userAgent = httpContext?.Request.Headers["User-Agent"].FirstOrDefault() ?? "unknown";
            var traceId = httpContext?.TraceIdentifier ?? Guid.NewGuid().ToString();

            await Groups.RemoveFromGroupAsync(Context.ConnectionId, oldDisplayId);
            await Groups.AddToGroupAsync(Context.ConnectionId, newDisplayId);
            _logger.LogInformation(
                "Switched from display {OldDisplayId} to {NewDisplayId} at {Time}. IP: {ClientIp}, TraceId: {TraceId}, UA: {UserAgent}, ConnectionId: {ConnectionId}",
                oldDisplayId, newDisplayId, DateTime.UtcNow, remoteIp, traceId, userAgent, Context.ConnectionId);
        }

        /// <summary>
        /// Gives false for an unknown display id and true only when the display's set holds at
        /// least one connection.
        /// </summary>
        public static bool HasListeners(string displayId)
            => _displayGroups.TryGetValue(displayId, out var set) && set.Count > 0;

        /// <summary>
        /// Lists the display ids that currently have an entry in the static map, meaning ones whose
        /// subscriber set has not been emptied and removed.
        /// </summary>
        public static IEnumerable<string> GetConnectedDisplayIds() => _displayGroups.Keys;
    }
}
