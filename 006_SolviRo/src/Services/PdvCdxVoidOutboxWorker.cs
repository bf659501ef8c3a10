/*
 * Runs a background loop that, every 5 seconds while EnableSendVoids is true, makes one pass
 * through SendBatchAsync and then waits. Each pass opens its own connection to the orders database
 * and runs four steps in a fixed order: an enqueue procedure, a pick procedure, one JSON POST to
 * the PDV backend, and a mark procedure. The outboxid values returned by the pick link each picked
 * line to the mark call that records the outcome. ExecuteAsync logs any failed pass, so the next
 * pass still runs.
 */
using System.Data;
using System.Net.Http.Json;
using Microsoft.Data.SqlClient;
using ElraTo;

namespace SolviRo.Services;

/// <summary>
/// Hosted worker that pushes voided PdvCdx lines queued in dbo.pdvcdxvoidoutbox (OrdersDbName, beside the
/// procedures of GalsaTo.Classes.SqlBodies) to the PDV backend, while EnableSendVoids (SyneDor) is on.
/// </summary>
public class PdvCdxVoidOutboxWorker(
    IHttpClientFactory httpClientFactory,
    IConfiguration configuration,
    ILogger<PdvCdxVoidOutboxWorker> logger,
    PublicVariables publicVariables) : BackgroundService
{
    private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;
    private readonly IConfiguration _configuration = configuration;
    private readonly ILogger<PdvCdxVoidOutboxWorker> _logger = logger;
    private readonly PublicVariables _publicVariables = publicVariables;
    private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(5);

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                // The setting is read on every pass rather than once at start-up. While it is off,
                // the loop only waits and opens no connection.
                if (_configuration.GetValue<bool>("EnableSendVoids"))
                    await SendBatchAsync(stoppingToken);
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested) { break; }
            catch (Exception ex)
            {
                // Any other failure of a pass, such as a SQL error or a failed mark call, is only
                // logged. The loop then goes on to the delay and the next pass.
                _logger.LogError(ex, "PdvCdxVoidOutboxWorker - {Message}", ex.Message);
            }

            // The wait follows every pass, whether it failed or not. A cancellation during the
            // wait ends the loop.
            try { await Task.Delay(PollInterval, stoppingToken); } catch (OperationCanceledException) { break; }
        }
    }

    /// <summary>
    /// One pass: voided PdvCdx lines into the outbox, up to 200 pending lines picked (status 3), sent in one POST,
    /// then marked sent (1) or failed (2, retry after 1, 2, 4, 8, 16 then 30 minutes).
    /// </summary>
    private async Task SendBatchAsync(CancellationToken ct)
    {
        // The trailing ';' is trimmed so that the appended Database part stays one entry. For
        // example, "Server=s;" becomes "Server=s;Database=BDOrders_Pdv" when OrdersDbName is null.
        await using var connection = new SqlConnection((_publicVariables.MsSqlConnectionString ?? "").TrimEnd(';') + ";Database=" + (_publicVariables.OrdersDbName ?? "BDOrders_Pdv"));
        await connection.OpenAsync(ct);

        await using (var enqueue = new SqlCommand("dbo.pdvcdxvoidoutbox_enqueue_from_pdvcdx", connection) { CommandType = CommandType.StoredProcedure })
        {
            // Up to 500 lines can enter the outbox per pass, but only 200 are picked. A larger
            // backlog therefore drains over several passes, 5 s apart.
            enqueue.Parameters.AddWithValue("@maxrows", 500);
            enqueue.Parameters.Add(new SqlParameter("@inserted", SqlDbType.Int) { Direction = ParameterDirection.Output });
            await enqueue.ExecuteNonQueryAsync(ct);
        }

        var lines = new List<Dictionary<string, object?>>();
        await using (var pick = new SqlCommand("dbo.pdvcdxvoidoutbox_pick", connection) { CommandType = CommandType.StoredProcedure })
        {
            pick.Parameters.AddWithValue("@batchsize", 200);
            await using var reader = await pick.ExecuteReaderAsync(ct);
            while (await reader.ReadAsync(ct))
                lines.Add(Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, i => reader.IsDBNull(i) ? null : reader.GetValue(i)));
        }
        // When nothing is picked, there is no HTTP call and no mark call.
        if (lines.Count == 0) return;

        string? error = null;
        try
        {
            var url = (_configuration["PdvBackendUrl"] ?? "http://localhost:8080").TrimEnd('/') + "/api/notification/send";
            using var response = await _httpClientFactory.CreateClient().PostAsJsonAsync(url, lines, ct);
            if (!response.IsSuccessStatusCode) error = $"{(int)response.StatusCode} {response.ReasonPhrase}";
        }
        catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException && !ct.IsCancellationRequested)
        {
            // Only a transport failure or a timeout counts as a send error; a timeout is a
            // cancellation while the pass's token is not cancelled. A stop request propagates out
            // instead, so the picked lines are not marked in that pass.
            error = ex.Message;
        }

        var ids = new DataTable();
        ids.Columns.Add("id", typeof(long));
        // The pick must return an outboxid column. Its values, converted to bigint, fill the
        // table-valued @ids that the mark procedure receives.
        foreach (var line in lines) ids.Rows.Add(Convert.ToInt64(line["outboxid"]));
        await using var mark = new SqlCommand(error == null ? "dbo.pdvcdxvoidoutbox_marksent" : "dbo.pdvcdxvoidoutbox_markfailed", connection) { CommandType = CommandType.StoredProcedure };
        mark.Parameters.Add(new SqlParameter("@ids", SqlDbType.Structured) { TypeName = "dbo.bigintidlist", Value = ids });
        // @err carries either the HTTP status and reason, such as "503 Service Unavailable", or
        // the exception message.
        if (error != null) mark.Parameters.AddWithValue("@err", error);
        await mark.ExecuteNonQueryAsync(ct);

        if (error == null) _logger.LogInformation("PdvCdxVoidOutboxWorker - sent {Count} voided line(s)", lines.Count);
        else _logger.LogWarning("PdvCdxVoidOutboxWorker - {Count} voided line(s) failed: {Error}", lines.Count, error);
    }
}
