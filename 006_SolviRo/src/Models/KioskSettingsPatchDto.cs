namespace SolviRo.Models;

/// <summary>
/// Parche parcial para la configuración de órdenes del kiosco.
/// </summary>
public sealed class KioskSettingsPatchDto
{
    /// <summary>
    /// Nuevo SalesType por defecto para kiosco (si se provee).
    /// </summary>
    public string? KioskOrderSalesType { get; set; }

    /// <summary>
    /// Nuevo estado de orden por defecto para kiosco (si se provee).
    /// </summary>
    public string? KioskOrderStatus { get; set; }

    /// <summary>
    /// Nuevo prefijo de orden para kiosco (si se provee).
    /// </summary>
    public string? KioskOrderPrefix { get; set; }

    /// <summary>
    /// Nuevo mesero (Server) por defecto para kiosco (si se provee).
    /// </summary>
    public string? KioskOrderServer { get; set; }

    /// <summary>
    /// Nuevo POS por defecto para kiosco (si se provee).
    /// </summary>
    public string? KioskOrderPos { get; set; }
}
