/*
 * Inventory data shapes: groups with an optional quantity and cost, selections tied to an account,
 * and a wide supply catalog item that carries a list of selection entries. Every class only stores
 * values. Nullable numbers and dates let a missing value stay null instead of becoming zero, so
 * readers must test HasValue before doing arithmetic.
 */
namespace GalsaTo.Models
{
    /// <summary>
    /// Represents an inventory group.
    /// </summary>
    public class InventoryGroup
    {
        /// <summary>
        /// Group key.
        /// </summary>
        public string Id { set; get; }

        /// <summary>
        /// Group name.
        /// </summary>
        public string Name { set; get; }

        /// <summary>
        /// Product key.
        /// </summary>
        public string ProductId { set; get; }

        /// <summary>
        /// Quantity.
        /// </summary>
        public decimal? Quantity { set; get; }

        /// <summary>
        /// Unit cost.
        /// </summary>
        public decimal? UnitSalesCost { set; get; }
    }

    /// <summary>
    /// Represents an inventory selection.
    /// </summary>
    public class InventorySelection
    {
        /// <summary>
        /// Selection number.
        /// </summary>
        public string Id { set; get; }

        /// <summary>
        /// Selection description.
        /// </summary>
        public string Name { set; get; }

        /// <summary>
        /// Account identifier.
        /// </summary>
        public string Account { set; get; }

        /// <summary>
        /// Account description.
        /// </summary>
        public string AccountName { set; get; }
    }

    /// <summary>
    /// Catalog entry for a supply product. Its costs, units, stock limits, prices and tax keys are
    /// mostly nullable, so an unset numeric field reads as null, not 0.
    /// </summary>
    public class SupplyCatalogItem
    {
        public string ProductId { set; get; }
        public int? ProductType { set; get; }
        public string Description { set; get; }
        public decimal? PurchaseCost { set; get; }
        public string PurchaseUnit { set; get; }
        public decimal? AlternatePurchaseCost { set; get; }
        public string AlternatePurchaseUnit { set; get; }
        /// <summary>
        /// FractionFactor and ConversionFactor are only stored here, and no code in these models
        /// applies them between the purchase unit and the alternate unit.
        /// </summary>
        public decimal? FractionFactor { set; get; }
        public DateTime? LastPurchaseDate { set; get; }
        public string SupplierCode { set; get; }
        public string Upc { set; get; }
        public string Group { set; get; }
        public string GroupName { set; get; }
        public string Classification { set; get; }
        public string ClassificationName { set; get; }
        public string SelectionVector { set; get; }
        public string ImageFile { set; get; }
        public string TaxFlag { set; get; }
        public decimal? StockPortion { set; get; }
        public decimal? StockVariance { set; get; }
        /// <summary>
        /// Minimum and maximum stock are independent nullable values, and nothing here requires the
        /// minimum to be at most the maximum or either to be set.
        /// </summary>
        public decimal? MinimumStock { set; get; }
        public decimal? MaximumStock { set; get; }
        public decimal? SalePrice { set; get; }
        public decimal? AveragePrice { set; get; }
        public decimal? Weight { set; get; }
        public decimal? PriceFour { set; get; }
        public decimal? PriceFive { set; get; }
        public decimal? PortionValue { set; get; }
        public decimal? PercentageValue { set; get; }
        public decimal? ExpenseValue { set; get; }
        public decimal? PriceFourValue { set; get; }
        public decimal? PriceFiveValue { set; get; }
        public string OrderCode { set; get; }
        public decimal? CountedValue { set; get; }
        public decimal? PercentageDetail1 { set; get; }
        public decimal? PercentageDetail2 { set; get; }
        public decimal? PercentageDetail3 { set; get; }
        public decimal? PercentageDetail4 { set; get; }
        public decimal? PercentageDetail5 { set; get; }
        public decimal? ConversionFactor { set; get; }
        public string SatCatalogKey { set; get; }
        public string SatUnitKey { set; get; }
        /// <summary>
        /// The list starts empty through the collection expression, so Add works on a new instance
        /// without a null check.
        /// </summary>
        public List<SupplySelectionItem> Selections { set; get; } = [];
    }

    /// <summary>
    /// One selection entry of a catalog item: an int number plus its name, unlike
    /// InventorySelection, whose Id is a string.
    /// </summary>
    public class SupplySelectionItem
    {
        public int Selection { set; get; }
        public string SelectionName { set; get; }
    }
}
