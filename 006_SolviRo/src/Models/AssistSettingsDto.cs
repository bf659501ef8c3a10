namespace SolviRo.Models;

/// <summary>
/// Configuración de órdenes generadas desde Asistencias (Settings.AssistOrder*).
/// </summary>
public sealed class AssistSettingsDto
{
    /// <summary>
    /// Prefijo para órdenes creadas desde asistencia.
    /// </summary>
    public string? AssistOrderPrefix { get; set; }

    /// <summary>
    /// SalesType por defecto para órdenes de asistencia.
    /// </summary>
    public string? AssistOrderSalesType { get; set; }

    /// <summary>
    /// Estado inicial de órdenes de asistencia.
    /// </summary>
    public string? AssistOrderStatus { get; set; }

    /// <summary>
    /// Mesero/Server por defecto para órdenes de asistencia.
    /// </summary>
    public string? AssistOrderServer { get; set; }

    /// <summary>
    /// POS por defecto para órdenes de asistencia.
    /// </summary>
    public string? AssistOrderPos { get; set; }

    /// <summary>
    /// Ruta del ejecutable que se ejecuta en el servidor para procesar asistencias.
    /// </summary>
    public string? ExecutablePath { get; set; }

}
