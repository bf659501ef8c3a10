namespace SolviRo.Models;

/// <summary>
/// Configuración de órdenes generadas desde el QR (Settings.LocalOrder*).
/// </summary>
public sealed class QrSettingsDto
{
    /// <summary>
    /// Prefijo para órdenes creadas desde QR.
    /// </summary>
    public string? LocalOrderPrefix { get; set; }

    /// <summary>
    /// SalesType por defecto para órdenes creadas desde QR.
    /// </summary>
    public string? LocalOrderSalesType { get; set; }

    /// <summary>
    /// Estado de la orden para órdenes creadas desde QR.
    /// </summary>
    public string? LocalOrderStatus { get; set; }

    /// <summary>
    /// POS por defecto para órdenes creadas desde QR.
    /// </summary>
    public string? LocalOrderPos { get; set; }
}
