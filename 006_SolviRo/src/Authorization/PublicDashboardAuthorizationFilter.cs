using Hangfire.Dashboard;

namespace SolviRo.Authorization;

/// <summary>
/// Hangfire dashboard filter: open to any caller the API's own authentication accepted (API key or
/// JWT sent in the header), closed to everyone else.
/// </summary>
public class PublicDashboardAuthorizationFilter : IDashboardAuthorizationFilter
{
    public bool Authorize(DashboardContext context)
        => context.GetHttpContext().User.Identity?.IsAuthenticated == true;
}
