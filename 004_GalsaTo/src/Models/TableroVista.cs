/*
 * Board definitions, a catalog entry, and the character codes used for board cells.
 */
namespace GalsaTo.Models;

public class TableroVista
{
    public string id { get; set; }
    public string descripcion { get; set; }
    public string cuadro_config { get; set; }
    public string cuadro_aspecto { get; set; }
}

public class TableroVistaCatalogo
{
    public string id { get; set; }
    public string descripcion { get; set; }
}

public class TableroVistaProps
{
    /// <summary>
    /// The codes overlap: '0' is both CUADRO_SENCILLO and CUADRO_DESOCUPADO, and '1' is both
    /// CUADRO_DOBLE_HORIZONTAL and CUADRO_OCUPADO. A character's meaning therefore depends on which
    /// set of codes the string being read uses.
    /// </summary>
    public const char CUADRO_SENCILLO = '0';
    public const char CUADRO_DOBLE_HORIZONTAL = '1';
    public const char CUADRO_DOBLE_VERTICAL = '2';
    public const char CUADRO_DOBLE = '3';
    public const char CUADRO_OCUPADO = '1';
    public const char CUADRO_DESOCUPADO = '0';
    public const char CUADRO_EXTENSION = 'e';
}
