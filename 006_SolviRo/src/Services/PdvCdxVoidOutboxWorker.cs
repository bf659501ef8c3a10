using ElraTo;

namespace SolviRo.Services;

/// <summary>
/// Hosted worker that pushes voided PdvCdx lines queued in dbo.pdvcdxvoidoutbox (PdvDbName) to the PDV
/// backend.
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

    protected override Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // The outbox loop (enqueue from PdvCdx, pick, send, mark sent/failed) is not written yet.
        return Task.CompletedTask;
    }
}
