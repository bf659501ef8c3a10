/*
 * A three-level product catalog tree running from super category to categories to subcategories,
 * each level with long and short names, plus online stock data per PLU.
 */
using System.Collections.Generic;

namespace GalsaTo.Models;

public class SuperCat_Data
{
    public string SuperCategory { get; set; }
    public string LongName { get; set; }
    public string ShortName { get; set; }
    public List<Cat_Data> Categories { get; set; }
}

public class Cat_Data
{
    public string Category { get; set; }
    public string LongName { get; set; }
    public string ShortName { get; set; }
    public List<SubCat_Data> SubCategories { get; set; }
}

public class SubCat_Data
{
    public string SubCategory { get; set; }
    public string LongName { get; set; }
    public string ShortName { get; set; }
}

public class PluStockData
{
	public required string Plu { get; set; }
    /// <summary>
    /// These are nullable ints, so null stays distinct from 0 and readers must handle both.
    /// </summary>
    public int? UsesOnlineInventory { get; set; }
    public int? OnlineInventory { get; set; }
    public int? IsSoldOut { get; set; }
}
