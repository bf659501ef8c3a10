namespace SolviRo.Models;

/// <summary>
/// Respuesta genérica para operaciones bulk con resultado por elemento.
/// </summary>
public record BulkResponse<T>(
    int Succeeded,
    int Failed,
    IReadOnlyList<BulkResultItem<T>> Results
);
