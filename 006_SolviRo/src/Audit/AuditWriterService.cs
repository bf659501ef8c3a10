/*
 * Drains the audit queue in a hosted background loop and saves each event through
 * IAuthService.AuditLogWithPayload. Each pass waits for one event, then takes whatever else is
 * already queued, up to 200 in all, and saves that batch in a fresh DI scope. Shutdown ends the
 * loop; any other error is logged and followed by a 500 ms pause, and the events of that batch are
 * not put back on the queue.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using SolviRo.Interfaces;

namespace SolviRo.Audit;

public sealed class AuditWriterService : BackgroundService
{
    private const int MaxBatchSize = 200;

    private readonly IAuditQueue _queue;
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ILogger<AuditWriterService> _logger;

    public AuditWriterService(
        IAuditQueue queue,
        IServiceScopeFactory scopeFactory,
        ILogger<AuditWriterService> logger)
    {
        _queue = queue;
        _scopeFactory = scopeFactory;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                var firstItem = await _queue.Reader.ReadAsync(stoppingToken);
                var batch = new List<AuditEvent>(MaxBatchSize) { firstItem };

                // TryRead never waits, so with 350 events queued the first batch takes 200 and the
                // next pass takes the remaining 150.
                while (batch.Count < MaxBatchSize && _queue.Reader.TryRead(out var next))
                    batch.Add(next);

                await PersistBatchAsync(batch, stoppingToken);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error processing audit queue.");
                // If shutdown arrives during this delay, the cancellation leaves ExecuteAsync
                // directly instead of reaching the catch above.
                await Task.Delay(500, stoppingToken);
            }
        }
    }

    private async Task PersistBatchAsync(IReadOnlyCollection<AuditEvent> batch, CancellationToken cancellationToken)
    {
        // A scope per batch lets scoped services such as IAuthService be created and disposed for
        // each batch, since the hosted service itself lives as long as the application.
        using var scope = _scopeFactory.CreateScope();
        var authService = scope.ServiceProvider.GetRequiredService<IAuthService>();

        foreach (var audit in batch)
        {
            // Checked between events, so a shutdown in the middle of a batch leaves its remaining
            // events unsaved.
            cancellationToken.ThrowIfCancellationRequested();
            await authService.AuditLogWithPayload(
                audit.UserId,
                audit.Action,
                audit.EndpointTemplate,
                audit.Ip,
                audit.Success,
                audit.UserAgent,
                audit.StatusCode,
                audit.EndpointPath,
                audit.RequestBody,
                audit.RequestBodyTruncated,
                audit.ContentType,
                audit.RequestQuery,
                audit.RequestHeaders,
                audit.RouteValues,
                audit.AttemptedUsername);
        }
    }
}
