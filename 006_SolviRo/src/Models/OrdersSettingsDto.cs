namespace SolviRo.Models;

/// <summary>
/// Configuración para generación de órdenes desde la API (Settings.Order*).
/// </summary>
public sealed class OrdersSettingsDto
{
    /// <summary>
    /// Prefijo para folios de órdenes.
    /// </summary>
    public string? OrderPrefix { get; set; }

    /// <summary>
    /// Tipo de venta (SalesType) por defecto para nuevas órdenes.
    /// </summary>
    public string? OrderSalesType { get; set; }

    /// <summary>
    /// Estado inicial de la orden (Status).
    /// </summary>
    public string? OrderStatus { get; set; }

    /// <summary>
    /// Mesero/Server por defecto para nuevas órdenes.
    /// </summary>
    public string? Server { get; set; }

    /// <summary>
    /// Cajero por defecto para órdenes.
    /// </summary>
    public string? Cashier { get; set; }

    /// <summary>
    /// Punto de venta (POS) por defecto.
    /// </summary>
    public string? Pos { get; set; }

    /// <summary>
    /// SalesType que deben imprimirse en impresoras remotas.
    /// </summary>
    public string? RemotePrintersSalesType { get; set; }

    /// <summary>
    /// Estados que se marcan como especiales.
    /// </summary>
    public string? SpecialPlus { get; set; }

    /// <summary>
    /// Método de pago sugerido al registrar.
    /// </summary>
    public string? RegisterPayment { get; set; }
}
