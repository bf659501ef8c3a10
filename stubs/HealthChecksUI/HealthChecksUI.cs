// Stand-in for AspNetCore.HealthChecks.UI and its SQLite storage (packages not served here): polls the
// configured health endpoints, keeps the last result of each in SQLite and serves a plain status page.
using System.Net;
using HealthChecks.UI.Configuration;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Microsoft.Extensions.DependencyInjection
{
    public class HealthChecksUIBuilder(IServiceCollection services, Settings settings)
    {
        public IServiceCollection Services { get; } = services;
        internal Settings Settings { get; } = settings;
    }

    public static class HealthChecksUIServiceCollectionExtensions
    {
        public static HealthChecksUIBuilder AddHealthChecksUI(this IServiceCollection services, Action<Settings>? setup = null)
        {
            var settings = new Settings();
            setup?.Invoke(settings);
            services.AddSingleton(settings);
            services.AddHttpClient();
            services.AddHostedService<HealthChecks.UI.HealthCheckCollector>();
            return new HealthChecksUIBuilder(services, settings);
        }

        public static HealthChecksUIBuilder AddSqliteStorage(this HealthChecksUIBuilder builder, string connectionString)
        {
            builder.Settings.ConnectionString = connectionString;
            return builder;
        }
    }
}

namespace Microsoft.AspNetCore.Builder
{
    public static class HealthChecksUIApplicationBuilderExtensions
    {
        public static IApplicationBuilder UseHealthChecksUI(this IApplicationBuilder app, Action<Options>? setup = null)
        {
            var options = new Options();
            setup?.Invoke(options);
            var settings = app.ApplicationServices.GetRequiredService<Settings>();
            // The page is a plain HTML table read from SQLite on each request, unlike the package,
            // which serves a single-page app backed by its own JSON API.
            return app.Map(options.UIPath, ui => ui.Run(context => HealthChecks.UI.HealthCheckStore.WritePageAsync(context, settings)));
        }
    }
}

namespace HealthChecks.UI
{
    /// <summary>
    /// The last result of each endpoint, one row per endpoint name.
    /// </summary>
    internal static class HealthCheckStore
    {
        /// <summary>
        /// Only the latest result per endpoint name is kept, because the row is overwritten on
        /// conflict. The package also keeps a history of status changes.
        /// </summary>
        public static void Save(string connectionString, string name, string uri, string status)
        {
            using var connection = Open(connectionString);
            using var command = connection.CreateCommand();
            command.CommandText = "INSERT INTO HealthCheckExecutions (Name, Uri, Status, LastExecuted) VALUES ($name, $uri, $status, $at) " +
                                  "ON CONFLICT(Name) DO UPDATE SET Uri = $uri, Status = $status, LastExecuted = $at";
            command.Parameters.AddWithValue("$name", name);
            command.Parameters.AddWithValue("$uri", uri);
            command.Parameters.AddWithValue("$status", status);
            command.Parameters.AddWithValue("$at", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            command.ExecuteNonQuery();
        }

        public static async Task WritePageAsync(HttpContext context, Settings settings)
        {
            var rows = new System.Text.StringBuilder();
            if (settings.ConnectionString != null)
            {
                using var connection = Open(settings.ConnectionString);
                using var command = connection.CreateCommand();
                command.CommandText = "SELECT Name, Uri, Status, LastExecuted FROM HealthCheckExecutions ORDER BY Name";
                using var reader = command.ExecuteReader();
                while (reader.Read())
                    rows.Append("<tr>").Append(string.Concat(Enumerable.Range(0, 4).Select(i => "<td>" + WebUtility.HtmlEncode(reader.GetString(i)) + "</td>"))).Append("</tr>\n");
            }
            context.Response.ContentType = "text/html; charset=utf-8";
            await context.Response.WriteAsync("<!DOCTYPE html>\n<html><head><title>Health Checks status</title></head><body>\n<h1>Health Checks status</h1>\n" +
                "<table border=\"1\"><tr><th>Name</th><th>Uri</th><th>Status</th><th>Last executed</th></tr>\n" + rows + "</table>\n</body></html>\n");
        }

        private static SqliteConnection Open(string connectionString)
        {
            var connection = new SqliteConnection(connectionString);
            var folder = Path.GetDirectoryName(Path.GetFullPath(connection.DataSource));
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "CREATE TABLE IF NOT EXISTS HealthCheckExecutions (Name TEXT PRIMARY KEY, Uri TEXT, Status TEXT, LastExecuted TEXT)";
            command.ExecuteNonQuery();
            return connection;
        }
    }

    /// <summary>
    /// Polls every endpoint at the configured interval and stores the answer.
    /// </summary>
    internal sealed class HealthCheckCollector(Settings settings, IHttpClientFactory httpClientFactory, ILogger<HealthCheckCollector> logger) : BackgroundService
    {
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                await Task.Delay(TimeSpan.FromSeconds(settings.EvaluationTimeInSeconds), stoppingToken);
                foreach (var (name, uri) in settings.Endpoints)
                {
                    string status;
                    try
                    {
                        using var response = await httpClientFactory.CreateClient().GetAsync(uri, stoppingToken);
                        var body = (await response.Content.ReadAsStringAsync(stoppingToken)).Trim();
                        // The status is the raw response body when the answer is 200 or 503 and
                        // the body is 1 to 49 characters long; otherwise it is "Unhealthy (HTTP
                        // n)". The package instead reads the endpoint's JSON health report.
                        status = response.StatusCode is HttpStatusCode.OK or HttpStatusCode.ServiceUnavailable && body.Length is > 0 and < 50
                            ? body
                            : $"Unhealthy (HTTP {(int)response.StatusCode})";
                    }
                    catch (Exception ex) when (ex is not OperationCanceledException)
                    {
                        status = "Unhealthy (" + ex.Message + ")";
                    }
                    try
                    {
                        if (settings.ConnectionString != null)
                            HealthCheckStore.Save(settings.ConnectionString, name, uri, status);
                    }
                    catch (Exception ex)
                    {
                        logger.LogError(ex, "Health check result of {Name} could not be stored.", name);
                    }
                }
            }
        }
    }
}
