/*
 * Calls the context service's SetContext before each action the filter runs on; nothing is done
 * after the action.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using ElraTo.Interfaces;

namespace SolviRo.Filters
{
    public class SetContextFilter : IActionFilter
    {
        private readonly IContextService _contextService;
        public SetContextFilter(IContextService contextService)
        {
            _contextService = contextService;
        }

        public void OnActionExecuting(ActionExecutingContext context)
        {
            _contextService.SetContext();
        }
        public void OnActionExecuted(ActionExecutedContext context) { }
    }
}
