/*
 * Declares inventory reads: warehouses, groups, selections, a filtered supply catalog, and two
 * per-warehouse reports over a date range, one for differences and one for existences.
 */
namespace GalsaTo.Interfaces.Ope
{
    using GalsaTo.Models;
    public interface IOpe
    {
        Task<List<Warehouse>> ReadOpeAlmAsync();

        Task<List<InventoryGroup>> ReadOpeGpoAsync();

        Task<List<InventorySelection>> ReadOpeSelAsync();

        /// <summary>
        /// Every filter is optional, but productType and classification default to 4 and 5 rather
        /// than null, so omitting them passes those values and only an explicit null passes none.
        /// </summary>
        Task<List<SupplyCatalogItem>> ReadOpeInsAsync(
            string? name = null,
            string? group = null,
            int? selection = null,
            int? productType = 4,
            int? classification = 5,
            bool withoutSatKey = false,
            bool grouping = false,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Unlike the catalog read, every argument here is required, including the cancellation
        /// token, and both a date range and a selected month are passed.
        /// </summary>
        Task<WarehouseDifference> ReadAlmDiffAsync(
            string warehouse,
            DateTime initialDate,
            DateTime finalDate,
            int selectedMonth,
            string group,
            int? selection,
            string name,
            int? productType,
            int? classification,
            string productId,
            bool grouping,
            bool annual,
            bool noMovement,
            bool onlyDifferences,
            CancellationToken cancellationToken);

        Task<WarehouseExistence> ReadAlmExistencesAsync(
            string warehouse,
            DateTime initialDate,
            DateTime finalDate,
            string group,
            int? selection,
            string name,
            int? productType,
            int? classification,
            string productId,
            bool grouping,
            bool excludeZero,
            int costMode,
            bool costFromEntries,
            CancellationToken cancellationToken);
    }
}
