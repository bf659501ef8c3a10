/*
 * Paging and search criteria for listing point-of-sale orders. The setters clamp Page and
 * PageSize, so a filter never asks for a page below 1 or more than 100 rows.
 */
namespace GalsaTo.Models;

using System.ComponentModel;

public class PdvOrdersFilter
{
    private int _page = 1;
    private const int MaxPageSize = 100;
    private int _pageSize = 100;

    [Description("Página solicitada.")]
    public int Page
    {
        get => _page;
        set => _page = value < 1 ? 1 : value;
    }

    [Description("Número de registros por página (máximo 100).")]
    public int PageSize
    {
        get => _pageSize;
        // Zero or negative values fall back to the maximum, not to 1. For example, 0 gives 100,
        // 250 gives 100, and 40 stays 40.
        set => _pageSize = value < 1 ? MaxPageSize : (value > MaxPageSize ? MaxPageSize : value);
    }

    [Description("Consecutivo de la orden.")]
    public string Pointer { get; set; }

    [Description("Número de cuenta u orden.")]
    public string Order { get; set; }

    [Description("Tipo de venta.")]
    public int? OrderType { get; set; }

    [Description("Folio de la orden.")]
    public string Folio { get; set; }

    [Description("Estado de las órdenes (Abiertas = 0 / Cerradas = 1 / Todas = en blanco).")]
    public int? OpenStatus { get; set; }
}
