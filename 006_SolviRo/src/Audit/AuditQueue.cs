/*
 * Bounded in-memory channel linking many concurrent request writers to one background reader; by
 * default a full channel discards its oldest event to admit a new one.
 */
using System.Threading.Channels;

namespace SolviRo.Audit;

public sealed class AuditQueue : IAuditQueue
{
    private readonly Channel<AuditEvent> _channel;

    public AuditQueue(int capacity = 10_000, BoundedChannelFullMode fullMode = BoundedChannelFullMode.DropOldest)
    {
        var options = new BoundedChannelOptions(capacity)
        {
            SingleReader = true,
            SingleWriter = false,
            FullMode = fullMode
        };

        _channel = Channel.CreateBounded<AuditEvent>(options);
    }

    public ChannelReader<AuditEvent> Reader => _channel.Reader;

    /// <summary>
    /// With a dropping full mode, TryWrite still returns true when the channel is full.
    /// </summary>
    public bool TryEnqueue(AuditEvent auditEvent)
    {
        return _channel.Writer.TryWrite(auditEvent);
    }
}
