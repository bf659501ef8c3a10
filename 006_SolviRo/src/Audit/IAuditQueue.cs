/*
 * Contract for queuing audit events: an enqueue that reports success, plus a channel reader for
 * consumers.
 */
using System.Threading.Channels;

namespace SolviRo.Audit;

public interface IAuditQueue
{
    bool TryEnqueue(AuditEvent auditEvent);

    ChannelReader<AuditEvent> Reader { get; }
}
