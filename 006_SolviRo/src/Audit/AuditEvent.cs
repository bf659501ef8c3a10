/*
 * Snapshot of one audited request, built by the middleware and saved field by field by the writer
 * service; nullable fields may be absent.
 */
using System;

namespace SolviRo.Audit;

public sealed record AuditEvent(
    int? UserId,
    string Action,
    string EndpointTemplate,
    string EndpointPath,
    string Ip,
    bool Success,
    string UserAgent,
    int StatusCode,
    string? RequestBody,
    bool RequestBodyTruncated,
    string? ContentType,
    string? RequestQuery,
    string? RequestHeaders,
    string? RouteValues,
    string? AttemptedUsername,
    DateTime CreatedAtUtc);
