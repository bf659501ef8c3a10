namespace SolviRo.Models;

/// <summary>
/// Configuración de órdenes del kiosco (Settings.KioskOrder*).
/// </summary>
public class KioskSettingsDto
{
    /// <summary>
    /// Prefijo para órdenes generadas desde el kiosco.
    /// </summary>
    public string? KioskOrderPrefix { get; set; }

    /// <summary>
    /// Estado inicial de órdenes de kiosco.
    /// </summary>
    public string? KioskOrderStatus { get; set; }

    /// <summary>
    /// Mesero/Server por defecto para kiosco.
    /// </summary>
    public string? KioskOrderServer { get; set; }

    /// <summary>
    /// SalesType por defecto para kiosco.
    /// </summary>
    public string? KioskOrderSalesType { get; set; }

    /// <summary>
    /// POS por defecto para kiosco.
    /// </summary>
    public string? KioskOrderPos { get; set; }
}
