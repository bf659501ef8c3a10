/*
 * Groups each controller by the lowercased last segment of its namespace, e.g.
 * SolviRo.Controllers.V1 becomes v1.
 */
using Microsoft.AspNetCore.Mvc.ApplicationModels;

namespace SolviRo.Handlers
{
    public class SwaggerGroupByVersion : IControllerModelConvention
    {
        public void Apply(ControllerModel controller)
        {
            string nspace = controller.ControllerType.Namespace!;
            string version = nspace.Split('.').Last().ToLower();

            controller.ApiExplorer.GroupName = version;
        }

    }
}
