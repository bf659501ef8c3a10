namespace GalsaTo.Models;

// PLU rows as the services select them; the property names are the SQL aliases.

/// <summary>
/// PLU of the vwPlu view (BackendPdvOnlineOrders); category is true for codes shorter than five
/// characters.
/// </summary>
public class PLUVista
{
    public string id { get; set; }
    public string nombre_largo { get; set; }
    public string nombre_corto { get; set; }
    public decimal? precio1 { get; set; }
    public decimal? precio2 { get; set; }
    public decimal? precio3 { get; set; }
    public decimal? precio4 { get; set; }
    public decimal? precio5 { get; set; }
    public decimal? precio6 { get; set; }
    public decimal? precio7 { get; set; }
    public decimal? precio8 { get; set; }
    public decimal? precio9 { get; set; }
    public string tabla_iva { get; set; }
    public string tabla_sig { get; set; }
    public string vec { get; set; }
    public string mod { get; set; }
    public string can { get; set; }
    public string txt { get; set; }
    public int? inv { get; set; }
    public bool? category { get; set; }
}

/// <summary>
/// PLU of PdvPlu with its tax rate (PlusOnlineOrders); ismodifier is 1 or 0.
/// </summary>
public class Plu_Data
{
    public string plu { get; set; }
    public string longname { get; set; }
    public string shortname { get; set; }
    public decimal price1 { get; set; }
    public decimal price2 { get; set; }
    public decimal price3 { get; set; }
    public decimal price4 { get; set; }
    public decimal price5 { get; set; }
    public decimal price6 { get; set; }
    public decimal price7 { get; set; }
    public decimal price8 { get; set; }
    public decimal price9 { get; set; }
    public int ismodifier { get; set; }
    public string modifierspreset { get; set; }
    public decimal salestax { get; set; }
}
