namespace SolviRo.Models;

/// <summary>
/// Parche parcial para la configuración de órdenes (Orders*).
/// </summary>
public sealed class OrdersSettingsPatchDto
{
    /// <summary>
    /// Nuevo prefijo de orden (si se provee).
    /// </summary>
    public string? OrderPrefix { get; set; }

    /// <summary>
    /// Nuevo SalesType por defecto (si se provee).
    /// </summary>
    public string? OrderSalesType { get; set; }

    /// <summary>
    /// Nuevo estado de orden por defecto (si se provee).
    /// </summary>
    public string? OrderStatus { get; set; }

    /// <summary>
    /// Nuevo mesero (Server) por defecto (si se provee).
    /// </summary>
    public string? Server { get; set; }

    /// <summary>
    /// Nuevo cajero por defecto (si se provee).
    /// </summary>
    public string? Cashier { get; set; }

    /// <summary>
    /// Nuevo POS por defecto (si se provee).
    /// </summary>
    public string? Pos { get; set; }

    /// <summary>
    /// Nuevo SalesType para impresoras remotas (si se provee).
    /// </summary>
    public string? RemotePrintersSalesType { get; set; }

    /// <summary>
    /// Nuevos estados especiales (si se proveen).
    /// </summary>
    public string? SpecialPlus { get; set; }

    /// <summary>
    /// Nuevo método de pago al registrar (si se provee).
    /// </summary>
    public string? RegisterPayment { get; set; }
}
