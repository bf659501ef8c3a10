/*
 * Declares the sales upload service: saving an uploaded batch, paged reads of uploaded sales,
 * orders, and duplicated or missing folios, plus database maintenance for cleanup, user creation,
 * existence and schema checks, restore and creation.
 */
namespace GalsaTo.Interfaces.PdvData
{
    using GalsaTo.Models;
    public interface IUploadDataService
    {
        Task<UploadDataResponsev2> SaveUploadDataAsync(UploadDatav2 datav2);

        /// <summary>
        /// The four paged reads share one shape: page 1 of 100 rows by default, an optional filter
        /// field and value, an optional sort field, and ascending order unless desc is true.
        /// </summary>
        Task<PaginatedResult<UploadedSalesData>> ReadUploadedSalesAsync(
            bool sales = false,
            int pageNumber = 1, int pageSize = 100,
            string? filterBy = null, string? filter = null,
            string? sortBy = null, bool desc = false);

        Task<PaginatedResult<UploadedOrderData>> ReadUploadedOrdersAsync(bool sales = false,
                                                                 int pageNumber = 1, int pageSize = 100,
                                                                 string? filterBy = null, string? filter = null,
                                                                 string? sortBy = null, bool desc = false);

        Task<PaginatedResult<UploadedDuplicatedFolio>> ReadUploadedFoliosDuplicatesAsync(
            int pageNumber = 1, int pageSize = 100,
            string? filterBy = null, string? filter = null,
            string? sortBy = null, bool desc = false);

        Task<PaginatedResult<UploadedMissingFolio>> ReadUploadedFoliosMissingAsync(
            int pageNumber = 1, int pageSize = 100,
            string? filterBy = null, string? filter = null,
            string? sortBy = null, bool desc = false);

        /// <summary>
        /// Keeps six months by default and reports its outcome as a string; it is one of only two
        /// methods here accepting a cancellation token.
        /// </summary>
        Task<string> CleanupDBPdvAsync(int monthsToKeep = 6, CancellationToken cancellationToken = default);

        Task<BdPdvUserCreationResponse> CreateBdPdvSalesUserAsync(BdPdvUserInfo bdPdvUserInfo);

        Task<bool> CheckDatabaseExists(string database);

        Task<bool> RestoreBdAsync(string pdvSalesDbName, string extractPath);

        Task<bool> CreateBdPdvVentasAsync();

        Task<bool> CheckDatabaseSchemaAsync();
    }
}
