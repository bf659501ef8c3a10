/*
 * Lets an endpoint run only when its X-Api-Key header equals, with case-sensitive ordinal
 * comparison, the Authentication:ApiKey setting; otherwise it returns an unauthorized result.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using SolviRo.Models;

namespace SolviRo.Authentication;

public class ApiKeyEndpointFilter : IEndpointFilter
{
    private readonly IConfiguration _configuration;

    public ApiKeyEndpointFilter(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    public async ValueTask<object?> InvokeAsync(EndpointFilterInvocationContext context, EndpointFilterDelegate next)
    {
        if (!context.HttpContext.Request.Headers.TryGetValue("X-Api-Key", out var extractedApiKey))
            return new UnauthorizedHttpObjectResult("API Key missing");

        var validApiKey = _configuration.GetValue<string>("Authentication:ApiKey");

        // A header sent several times converts to its comma-joined values and so does not match a
        // single key.
        if (!validApiKey!.Equals((string?)extractedApiKey))
            return new UnauthorizedHttpObjectResult("Invalid API Key");

        return await next(context);
    }
}
