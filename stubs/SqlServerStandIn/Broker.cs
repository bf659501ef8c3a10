// Stands in for SQL Server's query notifications over Service Broker (what SqlDependency uses): a SELECT sent with a
// notification request subscribes to the tables it reads; the first change to one of them queues a QueryNotification
// message on the subscriber's service queue, which WAITFOR (RECEIVE …) hands out.
using System.Collections.Concurrent;
using System.Security;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

static class Broker
{
    sealed record Sub(string Db, string Table, string Id, string Queue);
    static readonly List<Sub> Subs = [];
    static readonly ConcurrentDictionary<string, BlockingCollection<string>> Queues = new(StringComparer.OrdinalIgnoreCase);

    static BlockingCollection<string> Queue(string name) => Queues.GetOrAdd(name.Trim('[', ']'), _ => new());

    /// <summary>deploy is the request's Service="NAME";Local Database="DB"; the service's queue has the same name.</summary>
    public static void Subscribe(string db, IEnumerable<string> tables, string id, string deploy)
    {
        var queue = Regex.Match(deploy, @"service=""?([^"";]+)", RegexOptions.IgnoreCase).Groups[1].Value;
        lock (Subs) Subs.AddRange(tables.Select(t => new Sub(db, t, id, queue)));
    }

    /// <summary>Fires (once) every subscription on the table; returns how many.</summary>
    public static int Changed(string db, string table, string info)
    {
        List<Sub> hit;
        lock (Subs)
        {
            hit = Subs.Where(s => s.Db.Equals(db, StringComparison.OrdinalIgnoreCase) && s.Table.Equals(table, StringComparison.OrdinalIgnoreCase)).DistinctBy(s => s.Id).ToList();
            Subs.RemoveAll(s => hit.Any(h => h.Id == s.Id));
        }
        foreach (var s in hit)
            Queue(s.Queue).Add($"<qn:QueryNotification xmlns:qn=\"http://schemas.microsoft.com/SQL/Notifications/QueryNotification\" id=\"1\" type=\"change\" " +
                $"source=\"data\" info=\"{info}\"><qn:Message>{SecurityElement.Escape(s.Id)}</qn:Message></qn:QueryNotification>");
        return hit.Count;
    }

    public static string Receive(string queue, int timeoutMs) => Queue(queue).TryTake(out var m, Math.Max(timeoutMs, 0)) ? m : null;
}
