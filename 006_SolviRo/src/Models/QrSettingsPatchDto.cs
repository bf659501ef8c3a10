namespace SolviRo.Models;

/// <summary>
/// Parche parcial para la configuración de QR (LocalOrder*).
/// </summary>
public sealed class QrSettingsPatchDto
{
    /// <summary>
    /// Nuevo prefijo (si se provee).
    /// </summary>
    public string? LocalOrderPrefix { get; set; }

    /// <summary>
    /// Nuevo SalesType por defecto (si se provee).
    /// </summary>
    public string? LocalOrderSalesType { get; set; }

    /// <summary>
    /// Nuevo estado de orden por defecto (si se provee).
    /// </summary>
    public string? LocalOrderStatus { get; set; }

    /// <summary>
    /// Nuevo POS por defecto (si se provee).
    /// </summary>
    public string? LocalOrderPos { get; set; }
}
