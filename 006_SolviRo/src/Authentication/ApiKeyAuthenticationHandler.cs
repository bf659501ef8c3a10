using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;

namespace SolviRo.Authentication;

public class ApiKeyAuthenticationOptions : AuthenticationSchemeOptions
{
}

public static class ApiKeyAuthenticationExtensions
{
    /// <summary>
    /// Adds the "ApiKey" scheme that the "Smart" policy scheme forwards to.
    /// </summary>
    public static AuthenticationBuilder AddApiKey(this AuthenticationBuilder builder, Action<ApiKeyAuthenticationOptions> configureOptions)
        => builder.AddScheme<ApiKeyAuthenticationOptions, ApiKeyAuthenticationHandler>("ApiKey", configureOptions);
}

/// <summary>
/// Reads the key from the X-Api-Key header, else from a non-JWT Bearer token, else from the
/// access_token query value, and accepts it when it equals Authentication:ApiKey. The caller
/// becomes "apikeyuser" with the admin role.
/// </summary>
public class ApiKeyAuthenticationHandler(
    IOptionsMonitor<ApiKeyAuthenticationOptions> options,
    ILoggerFactory logger,
    UrlEncoder encoder,
    IConfiguration configuration) : AuthenticationHandler<ApiKeyAuthenticationOptions>(options, logger, encoder)
{
    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        string? apiKey = Request.Headers[AuthConstants.ApiKeyHeaderName];

        var authorization = Request.Headers.Authorization.ToString();
        if (string.IsNullOrEmpty(apiKey) && authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            apiKey = authorization["Bearer ".Length..].Trim();

        if (string.IsNullOrEmpty(apiKey))
            apiKey = Request.Query["access_token"];

        if (string.IsNullOrEmpty(apiKey))
            return Task.FromResult(AuthenticateResult.NoResult());

        var configuredApiKey = configuration.GetValue<string>(AuthConstants.ApiKeySectionName);
        if (string.IsNullOrEmpty(configuredApiKey) || apiKey != configuredApiKey)
            return Task.FromResult(AuthenticateResult.Fail("Invalid API Key"));

        var identity = new ClaimsIdentity(
        [
            new Claim(ClaimTypes.Name, "apikeyuser"),
            new Claim(ClaimTypes.Role, "admin")
        ], Scheme.Name);

        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), Scheme.Name)));
    }
}
