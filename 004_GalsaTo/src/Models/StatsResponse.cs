/*
 * Plain data classes for statistics responses, uploaded sales, orders and folio records, paged
 * results and database user creation. Only PaginatedResult has logic: its page count and
 * navigation flags are computed from the stored values on each read.
 */
using System.Data;

namespace GalsaTo.Models
{
    /// <summary>
    /// Clase que describe la respuesta de una consulta de Tendencias.
    /// </summary>
    public class StatsResponse
    {
        public int Status { get; set; }
        public int Sucess { get; set; }
        public string Msg { get; set; }
        public DateTime CreationDateTimeUtc { get; set; }
        public int Client { get; set; }
        public int Site { get; set; }
        public string SiteName { get; set; }
        public DateTime SalesDate { get; set; }
        public int System { get; set; }
        public int Now { get; set; }
        public string GenerateReportsVersion { get; set; }
        public int ElapsedTime { get; set; }
        public int NewSalesDate { get; set; }
        public int NewSalesYear { get; set; }
        public int YearToCalculate { get; set; }
        public string TimeZoneOffset { get; set; }
        public int IsBatch { get; set; }
        public int BatchId { get; set; }
        public string osVersion { get; set; }
        public string netVersion { get; set; }
        public string pdvVersion { get; set; }
        public string backendPdvVersion { get; set; }
        public double totalHashTime { get; set; }
        public long totalDataByteSize { get; set; }
        /// <summary>
        /// Carries the result tables; it stays null unless a caller assigns it.
        /// </summary>
        public DataSet Data { get; set; }
    }


    /// <summary>
    /// Sales totals for one sales date, with order counts and the times of the first and last
    /// order.
    /// </summary>
    public class UploadedSalesData
    {
        // Id es la clave primaria en SQL Server.
        public int Id { get; set; }
        // Fecha de la venta
        public DateTime SalesDate { get; set; }
        // Estado de la venta.
        public int Status { get; set; }
        // Fecha y hora de carga para el control histórico.
        public DateTime UploadDateTime { get; set; }
        public int Now { get; set; }
        public int DayOfWeek { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Tax { get; set; }
        public decimal Total { get; set; }
        public decimal Ieps { get; set; }
        public int PersonsCount { get; set; }
        public decimal PlusCount { get; set; }
        public DateTime FirstOrder { get; set; }
        public DateTime LastOrder { get; set; }
    }

    /// <summary>
    /// One order's amounts, sales type and open flag, tied to its sales date and upload time.
    /// </summary>
    public class UploadedOrderData
    {
        // Identificador único en SQL Server (clave primaria)
        public int Id { get; set; }
        public int Invoice { get; set; }
        public string Order { get; set; }
        public DateTime OrderDateTime { get; set; }
        public string InvoiceTxt { get; set; }
        public int IsOpen { get; set; }
        public string SalesType { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Tax { get; set; }
        public decimal Adjustments { get; set; }
        public decimal Total { get; set; }
        public decimal Ieps { get; set; }
        public DateTime SalesDate { get; set; }
        public int Status { get; set; }
        public int Now { get; set; }
        public int DayOfWeek { get; set; }
        public DateTime UploadDateTime { get; set; }
    }

    /// <summary>
    /// Column names keep the Pdvcta_ prefix as they stand; besides Id, only Pdvcta_Fechaventa and
    /// Pdvcta_Con are non-nullable, so every other value may be absent.
    /// </summary>
    public class UploadedDuplicatedFolio
    {
        public int Id { get; set; }
        public long? Pdvcta_Fol { get; set; }
        public DateTime Pdvcta_Fechaventa { get; set; }
        public DateTime? Pdvcta_Uploaddate { get; set; }
        public int? Pdvcta_Status { get; set; }
        public int? Pdvcta_Now { get; set; }
        public long Pdvcta_Con { get; set; }
        public DateTime? Pdvcta_Fec { get; set; }
        public string? Pdvcta_Pos { get; set; }
        public string? Pdvcta_Abr { get; set; }
        public string? Pdvcta_Caj { get; set; }
        public decimal? Pdvcta_Sub { get; set; }
        public decimal? Pdvcta_Iva { get; set; }
        public decimal? Pdvcta_Cre { get; set; }
        public decimal? Pdvcta_Pro { get; set; }
        public decimal? Pdvcta_Cam { get; set; }
        public string? Pdvcta_Loc { get; set; }
        public string? Pdvcta_Hrc { get; set; }
        public long? Pdvcta_Dia { get; set; }
        public string? Pdvcta_Nota { get; set; }
    }

    /// <summary>
    /// A missing folio with its neighbours; the previous and next folios and dates are nullable, so
    /// either side may be absent.
    /// </summary>
    public class UploadedMissingFolio
    {
        public int Id { get; set; }
        public long MissingFolio { get; set; }
        public long? PreviousFolio { get; set; }
        public DateTime? PreviousDate { get; set; }
        public long? NextFolio { get; set; }
        public DateTime? NextDate { get; set; }
    }

    public class PaginatedResult<T>
    {
        public List<T> Data { get; set; } = new();
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public int TotalCount { get; set; }
        /// <summary>
        /// Computed on each read: 45 items with PageSize 20 gives 45 / 20 = 2.25, rounded up to 3
        /// pages, and a TotalCount of 0 gives 0 pages. PageSize defaults to 0, so it must be set to
        /// a positive number before this is read.
        /// </summary>
        public int TotalPages => (int)Math.Ceiling((double)TotalCount / PageSize);
        /// <summary>
        /// Page numbers are 1-based, so page 1 reports no previous page.
        /// </summary>
        public bool HasPreviousPage => PageNumber > 1;
        /// <summary>
        /// With 3 total pages, page 2 reports a next page and page 3 does not.
        /// </summary>
        public bool HasNextPage => PageNumber < TotalPages;

        public string? SortColumn { get; set; }
        public string? SortDirection { get; set; }
        /// <summary>
        /// Filters and Links are optional and stay null unless set.
        /// </summary>
        public Dictionary<string, string>? Filters { get; set; }
        public Dictionary<string, string>? Links { get; set; }
    }

    public class BdPdvUserInfo
    {
        /// <summary>
        /// Both members are required, so an object initializer must set UserName and Password or
        /// the code does not compile.
        /// </summary>
        public required string UserName { get; set; }
        public required string Password { get; set; }
    }

    public class BdPdvUserCreationResponse
    {
        public bool Success { get; set; }
        public int Status { get; set; }
        public string? Message { get; set; }
    }
}
