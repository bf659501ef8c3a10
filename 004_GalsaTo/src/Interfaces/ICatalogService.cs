using System.Data;
using GalsaTo.Models;

namespace GalsaTo.Interfaces;

/// <summary>
/// Servicio centralizado de catálogos.
/// </summary>
public interface ICatalogService
{
    /// <summary>Carga el catálogo completo como DataTable dinámico.</summary>
    Task<DataTable> GetCatalogAsync(CatalogName name, CancellationToken ct = default);

    /// <summary>
    /// Índice de las filas del catálogo por el valor de la columna indicada.
    /// </summary>
    Task<Dictionary<string, DataRow>> GetIndexAsync(
        CatalogName name, int keyColumnIndex = 0, CancellationToken ct = default);
}
