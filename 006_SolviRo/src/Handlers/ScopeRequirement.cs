/*
 * Holds the issuer and scope a scope check compares against; passing null for either throws
 * ArgumentNullException when constructed.
 */
using Microsoft.AspNetCore.Authorization;

namespace SolviRo.Handlers
{
    public class ScopeRequirement : IAuthorizationRequirement
    {
        public ScopeRequirement(string issuer, string scope)
        {
            Issuer = issuer ?? throw new ArgumentNullException(nameof(issuer));
            Scope = scope ?? throw new ArgumentNullException(nameof(scope));
        }

        public string Issuer { get; }
        public string Scope { get; }
    }
}
