/*
 * Builds the OpenAPI document's Info block from the SwaggerUI configuration section. The
 * description is the configured text followed by build-version text, which depends on whether the
 * process runs in a container and on the host environment name. Contact and license blocks are
 * emitted only when at least one of their settings has text. URIs that fail to parse become null
 * instead of breaking the document.
 */
using Microsoft.AspNetCore.OpenApi;
using Microsoft.OpenApi;
using SolviRo.Services;
using Sierra_Cloud_Pdv_Updater;

namespace SolviRo.OpenApi;

public class OpenApiMetadataTransformer(
    IConfiguration configuration,
    IWebHostEnvironment environment
) : IOpenApiDocumentTransformer
{
    private readonly IConfiguration _configuration = configuration;
    private readonly IWebHostEnvironment _environment = environment;

    public Task TransformAsync(OpenApiDocument document, OpenApiDocumentTransformerContext context, CancellationToken cancellationToken)
    {
        // Only the value "true", in any letter case, counts as running in a container; an unset
        // variable counts as not.
        var isDocker = string.Equals(
            Environment.GetEnvironmentVariable("DOTNET_RUNNING_IN_CONTAINER"),
            "true",
            StringComparison.OrdinalIgnoreCase);
        // A missing description falls back to empty so the version text is still appended.
        var info = _configuration["SwaggerUI:Description"] ?? string.Empty;
        info += new BuildVersion().GetBuildVersionText(isDocker, _environment.EnvironmentName);
        // Replaces any Info set earlier, so title and version come only from configuration.
        document.Info = new OpenApiInfo
        {
            Title = _configuration["SwaggerUI:Title"],
            Version = _configuration["SwaggerUI:Version"],
            Description = info,
            TermsOfService = Uri.TryCreate(_configuration["SwaggerUI:TermsOfServiceUri"], UriKind.RelativeOrAbsolute, out var tos) ? tos : null,
            Contact = BuildContact(),
            License = BuildLicense()
        };

        return Task.CompletedTask;
    }

    private OpenApiContact? BuildContact()
    {
        var name = _configuration["SwaggerUI:Contact:Name"];
        var url = _configuration["SwaggerUI:Contact:Url"];
        var email = _configuration["SwaggerUI:Contact:Email"];

        // Returns null when name, url and email are all null, empty or whitespace, so no empty
        // contact object is emitted.
        if (string.IsNullOrWhiteSpace(name) && string.IsNullOrWhiteSpace(url) && string.IsNullOrWhiteSpace(email))
        {
            return null;
        }

        // An unparsable URL yields a contact without Url, while name and email are kept as
        // configured.
        return new OpenApiContact
        {
            Name = name,
            Url = Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out var contactUrl) ? contactUrl : null,
            Email = email
        };
    }

    private OpenApiLicense? BuildLicense()
    {
        var name = _configuration["SwaggerUI:License:Name"];
        var url = _configuration["SwaggerUI:License:Url"];

        // Follows the same rule as the contact: both name and URL must be blank for the license to
        // be omitted.
        if (string.IsNullOrWhiteSpace(name) && string.IsNullOrWhiteSpace(url))
        {
            return null;
        }

        return new OpenApiLicense
        {
            Name = name,
            Url = Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out var licenseUrl) ? licenseUrl : null
        };
    }
}
