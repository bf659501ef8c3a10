/*
 * Registers two security schemes in the document components: HTTP bearer authentication with JWTs,
 * and an API key sent in the X-Api-Key header. The fixed keys "Bearer" and "ApiKey" overwrite any
 * schemes already stored under those names.
 */
using Microsoft.AspNetCore.OpenApi;
using Microsoft.OpenApi;
using Microsoft.Extensions.Options;

namespace SolviRo.OpenApi;

public sealed class SecurityDocumentTransformer(
    IOptions<OpenApiDocumentSettings> settings
) : IOpenApiDocumentTransformer
{
    private readonly OpenApiDocumentSettings _settings = settings.Value;

    public Task TransformAsync(OpenApiDocument document, OpenApiDocumentTransformerContext context, CancellationToken cancellationToken)
    {
        // Creates the components and the scheme dictionary when they are missing, so the indexed
        // assignments below work on a document that starts without them.
        document.Components ??= new OpenApiComponents();
        document.Components.SecuritySchemes ??=
            new Dictionary<string, IOpenApiSecurityScheme>();

        document.Components.SecuritySchemes["Bearer"] = new OpenApiSecurityScheme
        {
            Type = SecuritySchemeType.Http,
            Scheme = "bearer",
            BearerFormat = "JWT",
            Description = "Token JWT para acceder a los endpoints protegidos (Authorization: Bearer)."
        };

        document.Components.SecuritySchemes["ApiKey"] = new OpenApiSecurityScheme
        {
            Type = SecuritySchemeType.ApiKey,
            In = ParameterLocation.Header,
            Name = "X-Api-Key",
            Description = "API key para acceder a los endpoints protegidos."
        };

        return Task.CompletedTask;
    }
}
