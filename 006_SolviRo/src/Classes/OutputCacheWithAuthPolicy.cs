using Microsoft.AspNetCore.OutputCaching;

namespace SolviRo.Classes;

/// <summary>
/// Output cache policy for authenticated GET/HEAD endpoints: unlike the default policy it also caches
/// requests that carry credentials, keeping one entry per caller (API key, bearer token or access_token),
/// so a cached answer is only replayed to the caller that sent the same credential.
/// </summary>
public sealed class OutputCacheWithAuthPolicy : IOutputCachePolicy
{
    public static readonly OutputCacheWithAuthPolicy Instance = new();

    private OutputCacheWithAuthPolicy() { }

    ValueTask IOutputCachePolicy.CacheRequestAsync(OutputCacheContext context, CancellationToken cancellation)
    {
        var request = context.HttpContext.Request;
        var attempt = HttpMethods.IsGet(request.Method) || HttpMethods.IsHead(request.Method);

        context.EnableOutputCaching = true;
        context.AllowCacheLookup = attempt;
        context.AllowCacheStorage = attempt;
        context.AllowLocking = true;
        context.CacheVaryByRules.QueryKeys = "*";
        context.CacheVaryByRules.VaryByValues["caller"] =
            request.Headers["X-Api-Key"] + "|" + request.Headers.Authorization + "|" + request.Query["access_token"];

        return ValueTask.CompletedTask;
    }

    ValueTask IOutputCachePolicy.ServeFromCacheAsync(OutputCacheContext context, CancellationToken cancellation)
        => ValueTask.CompletedTask;

    ValueTask IOutputCachePolicy.ServeResponseAsync(OutputCacheContext context, CancellationToken cancellation)
    {
        var response = context.HttpContext.Response;
        if (response.StatusCode != StatusCodes.Status200OK || response.Headers.SetCookie.Count > 0)
            context.AllowCacheStorage = false;

        return ValueTask.CompletedTask;
    }
}
