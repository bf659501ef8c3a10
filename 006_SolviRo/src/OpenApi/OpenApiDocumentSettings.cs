/*
 * Options for the document's server URL and related OpenAPI output.
 */
namespace SolviRo.OpenApi;

public class OpenApiDocumentSettings
{
    public string? BasePath { get; set; }
    public string? PublicUrl { get; set; }
    public string? PreferredScheme { get; set; }
    public Uri? TokenUrl { get; set; }
}
