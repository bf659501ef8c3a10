namespace SolviRo.Models;

/// <summary>
/// Registro de resultado por elemento para operaciones bulk (create/update/delete).
/// </summary>
public record BulkResultItem<T>(
    int Index,            // índice en el lote original (0-based)
    int? Id,              // id resultante (en create/update)
    int Status,           // código HTTP por item (201, 200, 204, 404, 409, 500)
    string? Message,      // detalle opcional
    T? Payload            // opcional: datos del recurso devueltos
);
