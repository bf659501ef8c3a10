using Microsoft.AspNetCore.Authorization;

namespace SolviRo.Attributes;

/// <summary>
/// [Authorize] bound to the ApiKey scheme: only a valid API key gets through.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
public class ApiKeyAuthorizationAttribute : AuthorizeAttribute
{
    public ApiKeyAuthorizationAttribute()
    {
        AuthenticationSchemes = "ApiKey";
    }
}
