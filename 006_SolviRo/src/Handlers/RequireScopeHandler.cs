using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;

namespace SolviRo.Handlers
{
    public class RequireScopeHandler : AuthorizationHandler<ScopeRequirement>
    {
        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, ScopeRequirement requirement)
        {
            // Look for the role claim, if any, from the requirement's issuer.
            var roleClaim = context.User.FindFirst(
                c => (c.Type == ClaimTypes.Role) &&
                c.Issuer == requirement.Issuer) ??
                null;

            // Returning without calling Succeed leaves the requirement unmet. Authorization can
            // then only pass if another handler succeeds it.
            if ((roleClaim is null) ||
                string.IsNullOrWhiteSpace(roleClaim.Value))
            {
                return Task.CompletedTask;
            }

            // The role claim's value is a space-delimited list of scopes assigned to the client.
            if (roleClaim.Value.Split(' ').Any(s => s == requirement.Scope))
            {
                context.Succeed(requirement);
            }

            return Task.CompletedTask;
        }
    }
}
