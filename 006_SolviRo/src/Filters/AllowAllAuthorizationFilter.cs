using Hangfire.Dashboard;

namespace SolviRo.Filters
{
    public class AllowAllAuthorizationFilter : IDashboardAuthorizationFilter
    {
        public bool Authorize(DashboardContext context)
        {
            // Every dashboard request is authorized; the context is never inspected.
            return true;//allow all access to the dashboard
        }
    }
}
