/*
 * Warehouse report models: a warehouse key and name, plus two report objects, differences and
 * existences. Each report object holds its filter inputs, totals and a list of detail lines for
 * each product in one instance. No type computes anything, so callers fill in the totals and
 * details. Unset DateTime members hold DateTime.MinValue and unset numbers hold zero, so a report
 * object built without filters still has values.
 */
namespace GalsaTo.Models
{
    /// <summary>
    /// Represents a warehouse.
    /// </summary>
    public class Warehouse
    {
        /// <summary>
        /// Warehouse key.
        /// </summary>
        public string Id { set; get; }

        /// <summary>
        /// Warehouse description.
        /// </summary>
        public string Name { set; get; }
    }

    /// <summary>
    /// In the difference report, the date range, month, group, selection and product filters, the
    /// Grouping, Annual, NoMovement and OnlyDifferences flags, and the summary totals all live in
    /// one object together with the Details list.
    /// </summary>
    public class WarehouseDifference
    {
        public string WarehouseId { set; get; }
        public string WarehouseName { set; get; }
        public DateTime ReportDate { set; get; }
        public DateTime InitialDate { set; get; }
        public DateTime FinalDate { set; get; }
        public int SelectedMonth { set; get; }
        public string Group { set; get; }
        public string GroupName { set; get; }
        public bool Grouping { set; get; }
        public bool Annual { set; get; }
        /// <summary>
        /// Selection is nullable, so a report can have no selection filter, while the int product
        /// type and classification default to 0 when unset.
        /// </summary>
        public int? Selection { set; get; }
        public string SelectionName { set; get; }
        public string ProductId { set; get; }
        public string Name { set; get; }
        public int ProductType { set; get; }
        public int Classification { set; get; }
        public bool NoMovement { set; get; }
        public bool OnlyDifferences { set; get; }
        public int TotalProducts { set; get; }
        public int TotalProductsWithDifferences { set; get; }
        public decimal TotalDifferenceQuantity { set; get; }
        public decimal TotalDifferenceValue { set; get; }
        /// <summary>
        /// The list starts empty, so a report with no matching products has zero details instead of
        /// a null list.
        /// </summary>
        public List<WarehouseDifferenceDetail> Details { set; get; } = new();
    }

    public class WarehouseDifferenceDetail
    {
        public string ProductId { set; get; }
        public string ProductDescription { set; get; }
        public string Unit { set; get; }
        public decimal InitialQuantity { set; get; }
        public decimal InputQuantity { set; get; }
        public decimal OutputQuantity { set; get; }
        public decimal FinalQuantity { set; get; }
        public decimal PhysicalQuantity { set; get; }
        /// <summary>
        /// Difference quantity and value are stored as given, and these models do not derive them
        /// from the other quantities.
        /// </summary>
        public decimal DifferenceQuantity { set; get; }
        public decimal UnitCost { set; get; }
        public decimal DifferenceValue { set; get; }
    }

    public class WarehouseExistence
    {
        public string WarehouseId { set; get; }
        public string WarehouseName { set; get; }
        public DateTime ReportDate { set; get; }
        public DateTime InitialDate { set; get; }
        public DateTime FinalDate { set; get; }
        public string Group { set; get; }
        public string GroupName { set; get; }
        public bool Grouping { set; get; }
        public int? Selection { set; get; }
        public string SelectionName { set; get; }
        public int CostMode { set; get; }
        public string ProductId { set; get; }
        public string Name { set; get; }
        public int ProductType { set; get; }
        public int Classification { set; get; }
        public bool ExcludeZero { set; get; }
        public bool CostFromEntries { set; get; }
        public int TotalProducts { set; get; }
        public decimal TotalExistenceValue { set; get; }
        public List<WarehouseExistenceDetail> Details { set; get; } = new();
    }

    public class WarehouseExistenceDetail
    {
        public string ProductId { set; get; }
        public string ProductDescription { set; get; }
        public string Unit { set; get; }
        public decimal InitialQuantity { set; get; }
        public decimal InputQuantity { set; get; }
        public decimal OutputQuantity { set; get; }
        public decimal ExistenceQuantity { set; get; }
        public decimal UnitCost { set; get; }
        /// <summary>
        /// Extension is stored as set, and nothing here multiplies quantity by unit cost to produce
        /// it.
        /// </summary>
        public decimal Extension { set; get; }
    }
}
