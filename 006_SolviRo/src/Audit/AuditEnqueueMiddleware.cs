/*
 * Records an audit event for each HTTP request that the configured filters do not exclude.
 * InvokeAsync first asks ShouldSkip, which checks the root path, path prefixes, HEAD, user-agent
 * fragments and NoAuditAttribute endpoint metadata. Audited requests run the rest of the pipeline
 * first, so Enqueue sees the final status code and the Audit.* values other components left in
 * HttpContext.Items. Enqueue builds an AuditEvent and hands it to IAuditQueue without waiting, so
 * saving it happens off the request path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace SolviRo.Audit;

public sealed class AuditEnqueueMiddleware : IMiddleware
{
    private readonly IAuditQueue _queue;
    private readonly IOptionsMonitor<AuditOptions> _options;
    private readonly ILogger<AuditEnqueueMiddleware> _logger;

    public AuditEnqueueMiddleware(
        IAuditQueue queue,
        IOptionsMonitor<AuditOptions> options,
        ILogger<AuditEnqueueMiddleware> logger)
    {
        _queue = queue;
        _options = options;
        _logger = logger;
    }

    public async Task InvokeAsync(HttpContext context, RequestDelegate next)
    {
        if (ShouldSkip(context))
        {
            await next(context);
            return;
        }

        try
        {
            await next(context);
            // Anything below 400 counts as success: a 302 redirect is recorded as GET_OK, while a
            // 404 is recorded as GET_FAIL.
            var success = context.Response.StatusCode < 400;
            Enqueue(context, success);
        }
        catch (Exception ex)
        {
            // The status can only be changed before headers are sent; once the response has
            // started, the event keeps whatever status already went out.
            if (!context.Response.HasStarted)
                context.Response.StatusCode = StatusCodes.Status500InternalServerError;

            // A thrown request is always recorded as a failure, even if a status below 400 was
            // already sent.
            Enqueue(context, false);
            _logger.LogError(ex, "Error processing request for auditing.");
            throw;
        }
    }

    private bool ShouldSkip(HttpContext context)
    {
        // CurrentValue is read on every request, so configuration reloads apply at once; a null
        // value falls back to the defaults, which ignore the root path and HEAD.
        var options = _options.CurrentValue ?? new AuditOptions();
        var request = context.Request;
        var path = request.Path.Value ?? string.Empty;

        if (options.IgnoreRootPath && path.Equals("/", StringComparison.Ordinal))
            return true;

        if (options.IgnorePaths is { Length: > 0 })
        {
            foreach (var ignoredPath in options.IgnorePaths)
            {
                if (string.IsNullOrWhiteSpace(ignoredPath))
                    continue;

                // A lone "/" entry is not used as a prefix, since every path starts with "/" and
                // it would exclude all requests; it only repeats the IgnoreRootPath rule.
                if (ignoredPath == "/")
                {
                    if (options.IgnoreRootPath && path.Equals("/", StringComparison.Ordinal))
                        return true;

                    continue;
                }

                // Matching is a case-insensitive prefix with no segment boundary, so an entry
                // "/health" also skips "/Healthcheck" and "/health/db".
                if (path.StartsWith(ignoredPath, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
        }

        if (options.IgnoreHead && request.Method.Equals(HttpMethods.Head, StringComparison.OrdinalIgnoreCase))
            return true;

        // This rule never skips a request with no User-Agent header; otherwise any non-blank entry
        // found anywhere in the header, ignoring case, skips it.
        var userAgent = request.Headers.UserAgent.ToString();
        if (!string.IsNullOrWhiteSpace(userAgent) &&
            options.IgnoreUserAgents.Any(ua => !string.IsNullOrWhiteSpace(ua) &&
                                              userAgent.Contains(ua, StringComparison.OrdinalIgnoreCase)))
        {
            return true;
        }

        var endpoint = context.GetEndpoint();
        return endpoint?.Metadata.GetMetadata<NoAuditAttribute>() is not null;
    }

    private void Enqueue(HttpContext context, bool success)
    {
        var endpointName = GetEndpointName(context);
        var endpointPath = context.Request.Path.Value ?? string.Empty;
        var method = context.Request.Method.ToUpperInvariant();
        var action = success ? $"{method}_OK" : $"{method}_FAIL";
        var ip = context.Connection.RemoteIpAddress?.ToString() ?? "Unknown";
        var userAgent = context.Request.Headers.UserAgent.ToString();

        // The as casts turn a value of another type into null, and a missing truncation flag
        // counts as false.
        var contentType = context.Items["Audit.ContentType"] as string;
        var requestBody = context.Items["Audit.Body"] as string;
        var requestBodyTruncated = (context.Items["Audit.Body.Truncated"] as bool?) ?? false;
        var requestQuery = context.Items["Audit.Query"] as string;
        var requestHeaders = context.Items["Audit.Headers"] as string;

        string? attemptedUsername = null;
        // A username override stored in Items wins over the signed-in identity; a blank override
        // falls back to the Name claim and then to Identity.Name.
        if (context.Items.TryGetValue("Audit.OverrideAttemptedUsername", out var overrideUsernameObj))
            attemptedUsername = overrideUsernameObj?.ToString();

        if (string.IsNullOrWhiteSpace(attemptedUsername))
            attemptedUsername = context.User.FindFirst(ClaimTypes.Name)?.Value ?? context.User.Identity?.Name;

        attemptedUsername = NormalizeUsername(attemptedUsername);

        int? userId = null;
        // The override may be an int or a numeric string: "42" gives 42, while "abc" or any other
        // type leaves it null, so the claim lookup below is tried.
        if (context.Items.TryGetValue("Audit.OverrideUserId", out var overrideUserIdObj))
        {
            if (overrideUserIdObj is int overrideUserId)
            {
                userId = overrideUserId;
            }
            else if (overrideUserIdObj is string overrideUserIdString && int.TryParse(overrideUserIdString, out var parsedOverrideUserId))
            {
                userId = parsedOverrideUserId;
            }
        }

        // On endpoints that allow anonymous access the NameIdentifier claim is not read, so only
        // an override can attach a user id there; a non-numeric claim also leaves the id null.
        var isAnonymous = context.GetEndpoint()?.Metadata.GetMetadata<IAllowAnonymous>() is not null;
        int? effectiveUserId = null;
        if (userId.HasValue)
        {
            effectiveUserId = userId;
        }
        else if (!isAnonymous)
        {
            var rawUserId = context.User.FindFirst(ClaimTypes.NameIdentifier);
            if (rawUserId is not null && int.TryParse(rawUserId.Value, out var parsedUserId))
            {
                effectiveUserId = parsedUserId;
            }
        }

        var routeValuesJson = GetRouteValuesJson(context);
        var evt = new AuditEvent(
            effectiveUserId,
            action,
            endpointName,
            endpointPath,
            ip,
            success,
            userAgent,
            context.Response.StatusCode,
            requestBody,
            requestBodyTruncated,
            contentType,
            requestQuery,
            requestHeaders,
            routeValuesJson,
            attemptedUsername,
            DateTime.UtcNow);

        // The request never waits on the queue; a rejected event is only noted at debug level.
        if (!_queue.TryEnqueue(evt))
        {
            _logger.LogDebug("Audit queue is full; dropping event for {Endpoint}.", endpointName);
        }
    }

    /// <summary>
    /// Prefers the route template, so /users/42 and /users/7 both report "/users/{id}"; a request
    /// without a route endpoint reports its raw path.
    /// </summary>
    private static string GetEndpointName(HttpContext context)
    {
        var endpoint = context.GetEndpoint() as RouteEndpoint;
        var template = endpoint?.RoutePattern?.RawText;

        if (!string.IsNullOrWhiteSpace(template))
            return template;

        return context.Request.Path.Value ?? string.Empty;
    }

    private static string? GetRouteValuesJson(HttpContext context)
    {
        if (context.Request.RouteValues is null || context.Request.RouteValues.Count == 0)
            return null;

        // Keys differing only in case collapse into one entry holding the last value; blank keys
        // are dropped and values become their ToString text, giving for example {"id":"42"}.
        var values = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
        foreach (var kvp in context.Request.RouteValues)
        {
            if (string.IsNullOrWhiteSpace(kvp.Key))
                continue;

            values[kvp.Key] = kvp.Value?.ToString();
        }

        if (values.Count == 0)
            return null;

        return JsonSerializer.Serialize(values);
    }

    /// <summary>
    /// Blank input becomes null; otherwise the name is trimmed and cut to 100 characters, so "  bob
    /// " becomes "bob".
    /// </summary>
    private static string? NormalizeUsername(string? s)
    {
        if (string.IsNullOrWhiteSpace(s))
            return null;

        s = s.Trim();
        if (s.Length > 100)
            s = s[..100];

        return s;
    }

    /// <summary>
    /// Returns null for a missing or unauthenticated principal; the ?? chain stops at the first
    /// claim present, so a present but empty value yields null instead of trying the later claims.
    /// </summary>
    private static string? TryGetUsernameFromClaims(ClaimsPrincipal? user)
    {
        if (user is null || user.Identity?.IsAuthenticated != true)
            return null;

        // dependendo do provider, isso muda
        var username =
            user.FindFirst("unique_name")?.Value ??
            user.FindFirst(ClaimTypes.Name)?.Value ??
            user.FindFirst("name")?.Value ??
            user.Identity?.Name ??
            user.FindFirst("preferred_username")?.Value ??
            user.FindFirst("username")?.Value;
        if (!string.IsNullOrWhiteSpace(username))
            return username;

        return null;
    }

}
