/*
 * Shared names for the API-key configuration section and the request header that carries the key.
 */
namespace SolviRo.Authentication;

public static class AuthConstants
{
    public const string ApiKeySectionName = "Authentication:ApiKey";
    public const string ApiKeyHeaderName = "X-Api-Key";
}
