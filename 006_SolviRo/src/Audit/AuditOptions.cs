/*
 * Filter settings the middleware rereads on each request; by default the root path and HEAD
 * requests are not audited.
 */
using System;

namespace SolviRo.Audit;

public sealed class AuditOptions
{
    public string[] IgnorePaths { get; set; } = Array.Empty<string>();
    public string[] IgnoreUserAgents { get; set; } = Array.Empty<string>();
    public bool IgnoreRootPath { get; set; } = true;
    public bool IgnoreHead { get; set; } = true;
}
