/*
 * Sorts the document's tags alphabetically by name, ignoring case under the invariant culture, so
 * tag groups appear in a stable order. Null tag lists and lists with one tag are left as they are.
 */
using System.Globalization;
using Microsoft.AspNetCore.OpenApi;

namespace SolviRo.OpenApi;

public class OrderTagsDocumentTransformer : IOpenApiDocumentTransformer
{
    public Task TransformAsync(
        Microsoft.OpenApi.OpenApiDocument document,
        OpenApiDocumentTransformerContext context,
        CancellationToken cancellationToken)
    {
        if (document.Tags is null || document.Tags.Count <= 1)
        {
            return Task.CompletedTask;
        }

        // ToList copies the sorted result before Clear runs, because OrderBy is lazy and would
        // otherwise read from a list that has just been emptied.
        var ordered = document.Tags
            .OrderBy(tag => tag.Name, StringComparer.Create(CultureInfo.InvariantCulture, ignoreCase: true))
            .ToList();

        document.Tags.Clear();

        foreach (var tag in ordered)
        {
            document.Tags.Add(tag);
        }

        return Task.CompletedTask;
    }
}
