/*
 * Watches one SQL Server table for changes through SqlDependency and pushes the current kitchen
 * display orders to SignalR groups. Start first makes sure Service Broker is enabled on the target
 * database, then starts the dependency listener and registers the first query subscription. Each
 * change event registers a new subscription and runs the notify path. That path checks which
 * displays are connected and holds back events within 500 ms of the last send. It then reads
 * orders in a fresh DI scope, groups them by display id and sends each group to the SignalR group
 * of the same name.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;
using SolviRo.Hubs;
using System.Threading.Tasks;
using ElraTo.Interfaces;
using ElraTo;
using GalsaTo.Interfaces.Kds;

namespace SolviRo.Services
{
    /// <summary>
    /// Service responsible for monitoring SQL Server changes using SqlDependency
    /// and notifying connected SignalR clients accordingly.
    /// </summary>
    public class SqlNotifier
    {
        private readonly IHubContext<OrdersHub> _hubContext;
        private readonly IServiceScopeFactory _scopeFactory;
        private readonly string _connectionString;
        private readonly string _connectionStringMaster;
        private readonly ILogger<SqlNotifier> _logger;
        /// <summary>
        /// Static, so it is shared by every instance; holds the UTC time of the last send, and
        /// MinValue means the first event never waits.
        /// </summary>
        private static DateTime _lastNotification = DateTime.MinValue;
        private static readonly TimeSpan _minInterval = TimeSpan.FromMilliseconds(500);
        /// <summary>
        /// Three-state flag: null before any event, so the first call logs whichever state it sees;
        /// after that, messages are logged only when the connected/not-connected state flips.
        /// </summary>
        private static bool? _previousHasClients = null;
        /// <summary>
        /// 0 or 1, changed only through Interlocked.Exchange; 1 means one delayed send is already
        /// waiting out the debounce window.
        /// </summary>
        private int _pendingTrailing = 0;
        private readonly IConfiguration _configuration;

        public SqlNotifier(IHubContext<OrdersHub> hubContext, IServiceScopeFactory scopeFactory,
            IConfiguration configuration, ILogger<SqlNotifier> logger)
        {
            _hubContext = hubContext;
            _scopeFactory = scopeFactory;
            _configuration = configuration;
            // The unmodified base string, without the appended Database key;
            // EnsureServiceBrokerEnabled connects with it.
            _connectionStringMaster = configuration.GetConnectionString("MSSqlConnection");
            _connectionString = configuration.GetConnectionString("MSSqlConnection");
            // Plain concatenation, so the configured string must end with ';'. For example
            // "Server=x;" with PdvDbName unset becomes "Server=x;Database=BdPdv".
            _connectionString = _connectionString + "Database=" + (configuration["PdvDbName"] ?? "BdPdv");
            _logger = logger;
        }

        /// <summary> Starts SqlDependency and subscribes to data change notifications. </summary>
        public void Start()
        {
            // Broker setup must come before SqlDependency.Start and the subscription. Any
            // exception, including the one rethrown by EnsureServiceBrokerEnabled, is only logged
            // here, so callers never see a failed start.
            try
            {
                EnsureServiceBrokerEnabled();
                SqlDependency.Start(_connectionString); // Starts the internal notification mechanism
                SubscribeToChanges();
                _logger.LogInformation("SqlNotifier started and is watching for order changes.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to start SqlNotifier.");
            }
        }

        /// <summary> Ensures Service Broker is enabled for the specified database. </summary>
        public void EnsureServiceBrokerEnabled()
        {
            try
            {
                var builder = new SqlConnectionStringBuilder(_connectionString);
                // The target database name comes from the Database key appended in the
                // constructor.
                string dbName = builder.InitialCatalog;

                using (var conn = new SqlConnection(_connectionStringMaster))
                {
                    conn.Open();
                    var checkCmd = new SqlCommand("SELECT is_broker_enabled, service_broker_guid FROM sys.databases WHERE name = @DbName", conn);
                    checkCmd.Parameters.AddWithValue("@DbName", dbName);
                    using (var reader = checkCmd.ExecuteReader())
                    {
                        // An unknown database is logged and returns without throwing, so Start
                        // still goes on to subscribe.
                        if (!reader.Read())
                        {
                            _logger.LogError("Database {Database} not found in sys.databases.", dbName);
                            return;
                        }
                        bool isEnabled = reader.GetBoolean(0);
                        Guid brokerGuid = reader.GetGuid(1);
                        // The reader is closed before the next commands on the same connection,
                        // because a connection cannot run another command while a reader is open
                        // (without MARS).
                        reader.Close();

                        if (isEnabled)
                        {
                            _logger.LogInformation("Service Broker is already enabled for database {Database}", dbName);
                            return;
                        }

                        // ALTER DATABASE cannot take the name as a parameter, so ']' is doubled
                        // for the bracketed identifier; "a]b" becomes "[a]]b]".
                        string quotedDbName = dbName.Replace("]", "]]");

                        // Check if another database has the same Service Broker GUID and is active
                        var guidCheckCmd = new SqlCommand("SELECT name FROM sys.databases WHERE service_broker_guid = @Guid AND name <> @DbName AND is_broker_enabled = 1", conn);
                        guidCheckCmd.Parameters.AddWithValue("@Guid", brokerGuid);
                        guidCheckCmd.Parameters.AddWithValue("@DbName", dbName);
                        // ExecuteScalar returns null when no row matches; any name means another
                        // enabled database already uses this broker GUID.
                        var guidConflict = guidCheckCmd.ExecuteScalar();
                        if (guidConflict != null)
                        {
                            _logger.LogWarning("GUID conflict detected for database {Database}. Generating new Service Broker GUID...", dbName);
                            // NEW_BROKER gives the database a new broker GUID and enables the
                            // broker; ROLLBACK IMMEDIATE rolls back other sessions' open
                            // transactions on it so the ALTER is not blocked.
                            var newBrokerCmd = new SqlCommand($"ALTER DATABASE [{quotedDbName}] SET NEW_BROKER WITH ROLLBACK IMMEDIATE", conn);
                            newBrokerCmd.ExecuteNonQuery();
                            _logger.LogInformation("NEW_BROKER applied to database {Database}. Broker is now enabled.", dbName);
                        }
                        else
                        {
                            _logger.LogWarning("Service Broker is disabled for database {Database}. Enabling it...", dbName);
                            var enableBrokerCmd = new SqlCommand($"ALTER DATABASE [{quotedDbName}] SET ENABLE_BROKER WITH ROLLBACK IMMEDIATE", conn);
                            enableBrokerCmd.ExecuteNonQuery();
                            _logger.LogInformation("Service Broker enabled for database {Database}", dbName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while checking or enabling Service Broker.");
                // Rethrown so Start's catch logs the failure and skips the subscription steps.
                throw;
            }
        }

        /// <summary> Subscribes to SQL Server data change notifications for the Orders table. </summary>
        private void SubscribeToChanges()
        {
            try
            {
                // Query notifications need an explicit column list and a two-part table name, as
                // this query has.
                using (var conn = new SqlConnection(_connectionString))
                using (var cmd = new SqlCommand("SELECT PdvCmc_Cve, PdvCmc_Imp FROM dbo.PdvCmc", conn))
                {
                    var dependency = new SqlDependency(cmd);
                    // A SqlDependency fires only once. The new subscription is registered before
                    // notifying, so changes made while clients are being notified still raise an
                    // event. The handler is an async lambda, so errors from NotifyClientsAsync
                    // must be caught inside it.
                    dependency.OnChange += async (s, e) =>
                    {
                        SubscribeToChanges(); // re-subscribe after event
                        try
                        {
                            await NotifyClientsAsync();
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Error notifying clients of order changes.");
                        }
                    };

                    conn.Open();
                    // Running the command is what registers the subscription; the rows are never
                    // read and are disposed with the connection.
                    cmd.ExecuteReader(); // triggers the dependency registration
                }
            }
            catch (Exception ex)
            {
                // If registration fails, no later change events arrive until Start runs again.
                _logger.LogError(ex, "Error setting up SqlDependency.");
            }
        }

        /// <summary> Notifies all connected SignalR clients that orders have changed. </summary>
        private async Task NotifyClientsAsync()
        {
            // Reads the static registry kept by OrdersHub, not the hub context.
            var connectedDisplays = OrdersHub.GetConnectedDisplayIds().ToList();
            bool hasClients = connectedDisplays.Any();

            if (!hasClients)
            {
                if (_previousHasClients != false)
                {
                    _logger.LogInformation("🚫 No connected displays. Skipping notification and data retrieval.");
                }
                _previousHasClients = false;
                return;
            }

            if (_previousHasClients != true)
            {
                _logger.LogInformation("✅ Connected displays detected. Resuming notifications.");
            }

            _previousHasClients = true;

            // Changes within 500 ms of the last sent notification are delayed until the window
            // ends; further changes while one is already waiting are covered by that send.
            var elapsed = DateTime.UtcNow - _lastNotification;
            if (elapsed < _minInterval)
            {
                // Exchange returns the old value. Example: last send at t=0 ms; an event at 200 ms
                // sets the flag and waits 300 ms; an event at 300 ms sees 1 and is dropped. The
                // waiting call reads orders afresh, so it covers both changes.
                if (System.Threading.Interlocked.Exchange(ref _pendingTrailing, 1) == 1)
                {
                    _logger.LogInformation("⏱️ Event ignored by debounce.");
                    return;
                }
                // Waits only for the rest of the window, here 500 − 200 = 300 ms.
                await Task.Delay(_minInterval - elapsed);
                System.Threading.Interlocked.Exchange(ref _pendingTrailing, 0);
            }

            // Stamped before the orders are read, so events during the read and send are measured
            // from this point.
            _lastNotification = DateTime.UtcNow;
            _logger.LogInformation("📡 Notifying {Count} connected display(s): [{Displays}]", connectedDisplays.Count, string.Join(", ", connectedDisplays));

            using var scope = _scopeFactory.CreateScope();
            var contextService = scope.ServiceProvider.GetRequiredService<IContextService>();
            var publicVariables = scope.ServiceProvider.GetRequiredService<PublicVariables>();
            // Sets the context on the scoped service before the order reader is resolved from the
            // same scope, with a fixed local host and hub path.
            contextService.SetManualContext(
                publicVariables.MsSqlConnectionString,
                publicVariables.PdvDbName,
                publicVariables.OrdersDbName,
                publicVariables.PdvSalesDbName,
                publicVariables.AssistDbName,
                publicVariables.AuthDbName,
                publicVariables.MsSqlOpeConnectionString,
                publicVariables.SqlOpeLic,
                "127.0.0.1",
                "/orders/hub"
            );

            var readKdsOrdersService = scope.ServiceProvider.GetRequiredService<IKitchenDisplayOrders>();
            // Reads orders for every display in one call; the arguments are passed exactly as
            // shown.
            var allOrders = await readKdsOrdersService.ReadKdsOrdersAsync(null, null, "0", null, false);

            // Orders with a blank DisplayId are dropped; a null result skips sending entirely.
            var updatesByDisplay = allOrders?
                .Where(o => !string.IsNullOrWhiteSpace(o.DisplayId))
                .GroupBy(o => o.DisplayId!)
                .ToDictionary(g => g.Key, g => g.ToList());

            if (updatesByDisplay != null)
            {
                foreach (var (displayId, ordersToSend) in updatesByDisplay)
                {
                    // A display that has orders but no connected listeners is skipped, and its
                    // orders are not sent.
                    if (!OrdersHub.HasListeners(displayId))
                    {
                        _logger.LogInformation("📭 No listeners connected to display {displayId}. Skipping send.", displayId);
                        continue;
                    }

                    if (ordersToSend.Any())
                    {
                        // Sends the full order list for that display, not only the changed rows.
                        await _hubContext.Clients.Group(displayId).SendAsync("ReceiveOrders", ordersToSend);
                        _logger.LogInformation("📡 Sent {count} orders to display {displayId} via SignalR.", ordersToSend.Count, displayId);
                    }
                    else
                    {
                        _logger.LogInformation("✅ No changed orders to send to display {displayId} via SignalR.", displayId);
                    }
                }
            }
        }
    }
}
