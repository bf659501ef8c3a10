namespace SolviRo.Models;

/// <summary>
/// Parche combinado para actualizar configuraciones de Orders, QR y Kiosk en una sola operación.
/// </summary>
public sealed class SettingsAllPatchDto
{
    /// <summary>
    /// Parche de configuración base de órdenes.
    /// </summary>
    public OrdersSettingsPatchDto? Orders { get; set; }

    /// <summary>
    /// Parche de configuración para órdenes de QR.
    /// </summary>
    public QrSettingsPatchDto? Qr { get; set; }

    /// <summary>
    /// Parche de configuración para órdenes de kiosco.
    /// </summary>
    public KioskSettingsPatchDto? Kiosk { get; set; }

    /// <summary>
    /// Parche de configuración para órdenes de asistencia.
    /// </summary>
    public AssistSettingsPatchDto? Assist { get; set; }
}
