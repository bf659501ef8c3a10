/*
 * Rewrites the OpenAPI descriptions of four query parameters (productType, classification,
 * grouping, withoutSatKey) on operations of the Inventories controller and leaves every other
 * operation untouched. TransformAsync first rules out operations that have no parameter list, are
 * not controller actions, or belong to another controller. ApplyParameter then looks up each named
 * parameter and overwrites its description with the given text plus an allowed-values suffix. A
 * parameter that an action lacks is skipped, so one transformer covers all Inventories actions.
 */
using System.Linq;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.OpenApi;
using Microsoft.OpenApi;

namespace SolviRo.OpenApi;

public sealed class InventoriesParametersOperationTransformer : IOpenApiOperationTransformer
{
    public Task TransformAsync(OpenApiOperation operation, OpenApiOperationTransformerContext context, CancellationToken cancellationToken)
    {
        if (operation.Parameters is null)
        {
            return Task.CompletedTask;
        }

        // Minimal API endpoints carry no ControllerActionDescriptor, so they are skipped here.
        if (context.Description.ActionDescriptor is not ControllerActionDescriptor actionDescriptor)
        {
            return Task.CompletedTask;
        }

        // The name check ignores case, so "inventories" also matches.
        if (!string.Equals(actionDescriptor.ControllerName, "Inventories", StringComparison.OrdinalIgnoreCase))
        {
            return Task.CompletedTask;
        }

        ApplyParameter(
            operation,
            "productType",
            "Optional product type filter. Allowed values: 0 - Store (UPC) (Tienda), 1 - Raw Material (Materia Prima), 2 - Labor (Mano de Obra), 3 - Equipment (Equipo), 4 - All (Todos). Default: 4.",
            "0, 1, 2, 3, 4");
        ApplyParameter(
            operation,
            "classification",
            "Optional classification filter. Allowed values: 0 - Food (Alimentos), 1 - Beverages (Bebidas), 2 - Cover, 3 - Store (Tienda), 4 - Other (Otros), 5 - All (Todos). Default: 5.",
            "0, 1, 2, 3, 4, 5");
        ApplyParameter(
            operation,
            "grouping",
            "When true, returns the grouped stock catalog based on OpeStk instead of the base OpeIns catalog.",
            "true, false");
        ApplyParameter(
            operation,
            "withoutSatKey",
            "When true, limits the catalog to items without a SAT catalog key.",
            "true, false");

        return Task.CompletedTask;
    }

    private static void ApplyParameter(OpenApiOperation operation, string parameterName, string description, string allowedValues)
    {
        // Parameter names are matched ignoring case, and the first match wins.
        var parameter = operation.Parameters?.FirstOrDefault(p =>
            string.Equals(p.Name, parameterName, StringComparison.OrdinalIgnoreCase));
        if (parameter is null)
        {
            return;
        }

        // The existing description is replaced, not added to. For example, "withoutSatKey" becomes
        // "When true, limits the catalog to items without a SAT catalog key. Allowed values: true,
        // false."
        var fullDescription = $"{description} Allowed values: {allowedValues}.";
        parameter.Description = fullDescription;
    }
}
