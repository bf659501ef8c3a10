using System.Security.Cryptography;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authorization.Policy;

namespace SolviRo.Handlers
{
    /// <summary>
    /// Requirement used by SampleAuthorizationMiddlewareResultHandler to
    /// return 404 instead of 403.
    /// </summary>
    public class Show404Requirement : IAuthorizationRequirement
    {
    }
}
