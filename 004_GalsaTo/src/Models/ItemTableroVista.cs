/*
 * Data shapes for a grid of buttons. ItemTableroVista holds one button's product link, captions,
 * image and font settings. ItemTableroVistaAndroid places such an item in a grid cell by row,
 * column, spans and weights. The Android form keeps the white and bold font flags as bool while
 * the item keeps them as int, so copying between the two needs a conversion.
 */
namespace GalsaTo.Models;

public class ItemTableroVista
{
    public string id { get; set; }
    public string tablero_id { get; set; }
    public string boton { get; set; }
    public string plu_id { get; set; }
    public string nombre { get; set; }
    public string img { get; set; }
    public string nombre_largo { get; set; }
    public string nombre_corto { get; set; }
    public int letra_blanca { get; set; }
    public int letra_negrita { get; set; }
    public int tamanio_letra { get; set; }
    public PLUVista plu_vista { get; set; }
    public PLUVista categoria_plu { get; set; }
    public bool imagen { get; set; }
}

public class ItemTableroVistaAndroid
{
    public int row_span { get; set; }
    public int column_span { get; set; }
    public int row { get; set; }
    public int column { get; set; }
    public string color_image { get; set; }
    public bool has_item { get; set; }
    public decimal column_weight { get; set; }
    public decimal row_weight { get; set; }
    public ItemTableroVista item_aspecto { get; set; }
    public bool letra_blanca { get; set; }
    public bool letra_negrita { get; set; }
    public int tamanio_letra { get; set; }
    public int view_type { get; set; }
}
