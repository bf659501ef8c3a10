namespace GalsaTo;

/// <summary>
/// Enumerations of the PDV back end, written from their callers (BackendPdvOnlineOrders).
/// </summary>
public static class Enums
{
    /// <summary>
    /// Query kinds of GetPluAsync: 0 PLU prefix, 1 mid level, 2 top level, 3 PLUs of a category with
    /// a minimum price, 4 modifiers (forced when mod is "1").
    /// </summary>
    public enum SqlPLUQueryType
    {
        PLU = 0,
        Pluc = 1,
        Deptos = 2,
        PlusConFiltros = 3,
        Mods = 4
    }

    /// <summary>
    /// How a preset board button is drawn (view_type of ItemTableroVistaAndroid).
    /// </summary>
    public enum ItemTableroVistaViewType
    {
        TextWithImage,
        Text,
        Image,
        OnlyImage,
        Blanco,
        NoData
    }
}
