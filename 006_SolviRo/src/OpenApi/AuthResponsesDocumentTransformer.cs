using Microsoft.AspNetCore.OpenApi;
using Microsoft.OpenApi;

namespace SolviRo.OpenApi;

/// <summary>
/// Every operation sits behind the API key / JWT sign-in, so each one gets the 401 and 403
/// answers it can give, unless it already declares them.
/// </summary>
public sealed class AuthResponsesDocumentTransformer : IOpenApiDocumentTransformer
{
    public Task TransformAsync(OpenApiDocument document, OpenApiDocumentTransformerContext context, CancellationToken cancellationToken)
    {
        foreach (var operation in document.Paths.Values.SelectMany(p => p.Operations?.Values ?? Enumerable.Empty<OpenApiOperation>()))
        {
            operation.Responses ??= new OpenApiResponses();
            operation.Responses.TryAdd("401", new OpenApiResponse { Description = "Unauthorized" });
            operation.Responses.TryAdd("403", new OpenApiResponse { Description = "Forbidden" });
        }

        return Task.CompletedTask;
    }
}
