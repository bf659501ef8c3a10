namespace SolviRo.Models;

/// <summary>
/// Parche parcial para la configuración de órdenes de asistencia.
/// </summary>
public sealed class AssistSettingsPatchDto
{
    /// <summary>
    /// Nuevo prefijo (si se provee).
    /// </summary>
    public string? AssistOrderPrefix { get; set; }

    /// <summary>
    /// Nuevo SalesType por defecto (si se provee).
    /// </summary>
    public string? AssistOrderSalesType { get; set; }

    /// <summary>
    /// Nuevo estado de orden por defecto (si se provee).
    /// </summary>
    public string? AssistOrderStatus { get; set; }

    /// <summary>
    /// Nuevo mesero (Server) por defecto (si se provee).
    /// </summary>
    public string? AssistOrderServer { get; set; }

    /// <summary>
    /// Nuevo POS por defecto (si se provee).
    /// </summary>
    public string? AssistOrderPos { get; set; }

    /// <summary>
    /// Nueva ruta del ejecutable (si se provee).
    /// </summary>
    public string? ExecutablePath { get; set; }
}
