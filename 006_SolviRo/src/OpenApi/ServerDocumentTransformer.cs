/*
 * Sets the document's only server URL. The host comes from the current request, or from the
 * authority of PublicUrl when there is no request host. The scheme is PreferredScheme when it has
 * text, otherwise the request scheme, or "https" when there is no request. BasePath is appended
 * exactly as given.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.OpenApi;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi;

namespace SolviRo.OpenApi;

public sealed class ServerDocumentTransformer(
    IOptions<OpenApiDocumentSettings> settings,
    IHttpContextAccessor httpContextAccessor
) : IOpenApiDocumentTransformer
{
    private readonly OpenApiDocumentSettings _settings = settings.Value;
    private readonly IHttpContextAccessor _httpContextAccessor = httpContextAccessor;

    public Task TransformAsync(OpenApiDocument document, OpenApiDocumentTransformerContext context, CancellationToken cancellationToken)
    {
        var httpContext = _httpContextAccessor.HttpContext;
        var requestScheme = httpContext?.Request.Scheme ?? "https";
        var scheme = _settings.PreferredScheme ?? requestScheme;

        var host = httpContext?.Request.Host.Value;
        if (string.IsNullOrEmpty(host) && Uri.TryCreate(_settings.PublicUrl, UriKind.Absolute, out var publicUri))
        {
            host = publicUri.Authority;
        }

        // With no host from either source, the document keeps whatever server list it already had.
        if (string.IsNullOrEmpty(host))
        {
            return Task.CompletedTask;
        }

        // A PreferredScheme made only of whitespace is ignored here.
        var schemeForServerUrl = !string.IsNullOrWhiteSpace(_settings.PreferredScheme)
            ? _settings.PreferredScheme!
            : requestScheme;

        var basePath = _settings.BasePath ?? string.Empty;

        document.Servers = new List<OpenApiServer>
        {
            new OpenApiServer
            {
                Url = $"{schemeForServerUrl}://{host}{basePath}"
            }
        };

        return Task.CompletedTask;
    }
}
