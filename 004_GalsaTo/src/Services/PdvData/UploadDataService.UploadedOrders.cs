using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using GalsaTo.Interfaces.PdvData;
using GalsaTo.Models;
using System.Data;
using System.Text;

namespace GalsaTo.Services.PdvData
{
    /// <summary>
    /// Implementation of <see cref="IUploadDataService"/> for reading uploaded order and sales data
    /// from the PDV SQL Server database, with support for filtering, sorting and pagination.
    /// </summary>
    public partial class UploadDataService : IUploadDataService
    {
        /// <summary>
        /// Reads a paginated, filterable and sortable page of uploaded orders (or sales) from the PDV database.
        /// </summary>
        /// <param name="sales">When <see langword="true"/>, money/tax columns (subtotal, tax, adjustments, total, ieps)
        /// are populated from the database; otherwise they are returned as 0.</param>
        /// <param name="filterBy">Column name to filter by (case-insensitive). Unknown column names are ignored.</param>
        /// <param name="filter">Filter value. Use '%' wildcards for a LIKE match, otherwise an exact match is used.</param>
        /// <param name="sortBy">Column name to sort by (case-insensitive). Defaults to sales date when unknown.</param>
        /// <param name="desc">When <see langword="true"/>, results are sorted descending.</param>
        /// <param name="pageNumber">1-based page number to retrieve.</param>
        /// <param name="pageSize">Maximum number of records returned per page.</param>
        /// <returns>A <see cref="PaginatedResult{T}"/> containing the page of uploaded orders and the total record count.
        /// Returns <see langword="null"/> when the database query fails.</returns>
        public async Task<PaginatedResult<UploadedOrderData?>?> ReadUploadedOrdersAsync(
            bool sales = false,
            int pageNumber = 1,
            int pageSize = 100,
            string? filterBy = null,
            string? filter = null,
            string? sortBy = null,
            bool desc = false)
        {
            // Request context is read before the try block so the catch handler can log it even
            // when building or running the query throws.
            string path = _contextService.Path;
            string guid = _contextService.Guid;
            string ip = _contextService.Ip;
            string method = _contextService.Method;
            string user = _contextService.User;
            int client = _publicVariables.Client;
            int site = _publicVariables.Site;

            try
            {
                var dt = new DataTable();

                // Trailing semicolons are trimmed and exactly one is added so the Database key is
                // appended as a separate entry. A null base string gives just ";Database=...".
                string cs = string.Concat(_contextService.MsSqlConn?.TrimEnd(';'), ";");
                var csn = _contextService.PdvSalesDbName;

                cs += $"Database={csn}";

                var sb = new StringBuilder();
                // The id is a 0-based position over the filtered rows in a fixed sales date then
                // folio order, computed before OFFSET. It stays the same whatever sort or page is
                // requested.
                sb.AppendLine(@"SELECT
    ROW_NUMBER() OVER (ORDER BY pdvcta_fechaventa ASC, pdvcta_fol ASC) - 1 AS id,
    pdvcta_fol AS invoice,
    pdvcta_cta AS [order],
    pdvcta_fec AS orderdatetime,
    pdvcta_foltxt AS invoicetxt,
    pdvcta_staabi AS isopen,
    pdvcta_tpo AS salestype,");
                // When sales is false the money columns still come back as decimal zeros, so every
                // row has the same columns and deserializes into UploadedOrderData either way.
                sb.AppendLine($"    {(sales ? "pdvcta_sub" : "CAST(0.0 as decimal)")} AS subtotal,");
                sb.AppendLine($"    {(sales ? "pdvcta_iva" : "CAST(0.0 as decimal)")} AS tax,");
                sb.AppendLine($"    {(sales ? "pdvcta_dsccalc" : "CAST(0.0 as decimal)")} AS adjustments,");
                sb.AppendLine($"    {(sales ? "(pdvcta_sub + pdvcta_iva - pdvcta_dsccalc)" : "CAST(0.0 as decimal)")} AS total,");
                sb.AppendLine($"    {(sales ? "pdvcta_iepscalc" : "CAST(0.0 as decimal)")} AS ieps,");
                sb.AppendLine(@"    pdvcta_fechaventa AS salesdate,
    pdvcta_status AS status,
    pdvcta_now AS now,
    pdvcta_dayofweek AS dayofweek,
    pdvcta_uploaddate AS uploaddatetime
FROM dbo.pdvcta");

                // Map incoming filterBy (case-insensitive) to actual DB column
                string? filterByColumn = filterBy?.ToLower() switch
                {
                    "invoice" => "pdvcta_fol",
                    "order" => "pdvcta_cta",
                    "orderdatetime" => "pdvcta_fec",
                    "invoicetxt" => "pdvcta_foltxt",
                    "isopen" => "pdvcta_staabi",
                    "salestype" => "pdvcta_tpo",
                    "salesdate" => "pdvcta_fechaventa",
                    "status" => "pdvcta_status",
                    "now" => "pdvcta_now",
                    "dayofweek" => "pdvcta_dayofweek",
                    "uploaddatetime" => "pdvcta_uploaddate",
                    _ => null
                };

                // apply filter if provided and column is known
                bool useLike = filter != null && filter.Contains('%');
                // Only column names from the map above reach the SQL text, and the value is always
                // sent as @filter. This condition is repeated for the count query and for both
                // commands, so all copies must stay identical or a command will lack @filter.
                if (!string.IsNullOrWhiteSpace(filterByColumn) && filter != null)
                {
                    sb.Append(" WHERE ");
                    sb.Append(useLike ? $"{filterByColumn} LIKE @filter" : $"{filterByColumn} = @filter");
                }

                // Map incoming sortBy (case-insensitive) to result column alias
                string sortColumn = sortBy?.ToLower() switch
                {
                    "invoice" => "invoice",
                    "order" => "[order]",
                    "orderdatetime" => "orderdatetime",
                    "invoicetxt" => "invoicetxt",
                    "isopen" => "isopen",
                    "salestype" => "salestype",
                    "salesdate" => "salesdate",
                    "status" => "status",
                    "now" => "now",
                    "dayofweek" => "dayofweek",
                    "uploaddatetime" => "uploaddatetime",
                    "subtotal" => sales ? "subtotal" : "salesdate",
                    "tax" => sales ? "tax" : "salesdate",
                    "adjustments" => sales ? "adjustments" : "salesdate",
                    "total" => sales ? "total" : "salesdate",
                    "ieps" => sales ? "ieps" : "salesdate",
                    _ => "salesdate",
                };

                string order = desc ? "DESC" : "ASC";
                // The second key makes rows with equal sort values come back in a set order, so
                // pages neither overlap nor skip rows. ORDER BY can use the SELECT aliases here,
                // which is why the sort map returns aliases and [order] is bracketed.
                sb.Append($" ORDER BY {sortColumn} {order}" + (sortColumn == "invoice" ? "" : $", invoice {order}"));

                // Example: page 3 with size 20 skips 40 rows. A page number of 0 or less gives an
                // offset of 0, so the first page is returned.
                int offset = Math.Max(0, (pageNumber - 1) * pageSize);
                sb.Append(" OFFSET @offset ROWS FETCH NEXT @pageSize ROWS ONLY;");

                string sql = sb.ToString();

                // Query to count total records
                var countSql = new StringBuilder("SELECT COUNT(*) FROM dbo.pdvcta");
                if (!string.IsNullOrWhiteSpace(filterByColumn) && filter != null)
                {
                    countSql.Append(" WHERE ");
                    countSql.Append(useLike ? $"{filterByColumn} LIKE @filter" : $"{filterByColumn} = @filter");
                }
                string countSqlString = countSql.ToString();

                await using var con = new SqlConnection(cs);
                await con.OpenAsync();

                // Get total count
                int totalCount = 0;
                // The count runs as a separate statement before the page query on the same
                // connection. Rows written between the two can make TotalCount differ from what
                // the pages hold.
                await using (var countCmd = new SqlCommand(countSqlString, con))
                {
                    if (!string.IsNullOrWhiteSpace(filterByColumn) && filter != null)
                    {
                        countCmd.Parameters.AddWithValue("@filter", filter);
                    }
                    var countResult = await countCmd.ExecuteScalarAsync();
                    // COUNT(*) returns an int, so the cast matches what SQL Server sends back.
                    totalCount = (int)(countResult ?? 0);
                }

                // Get paginated data
                await using (var cmd = new SqlCommand(sql, con))
                {
                    cmd.CommandType = CommandType.Text;
                    if (!string.IsNullOrWhiteSpace(filterByColumn) && filter != null)
                    {
                        cmd.Parameters.AddWithValue("@filter", filter);
                    }
                    cmd.Parameters.AddWithValue("@offset", offset);
                    cmd.Parameters.AddWithValue("@pageSize", pageSize);
                    cmd.Parameters.AddWithValue("@pageNumber", pageNumber);

                    using var da = new SqlDataAdapter(cmd);

                    da.Fill(dt);
                }

                // The table goes through JSON so each column is matched to a model property by its
                // alias name. Renaming an alias breaks that mapping.
                string json = JsonConvert.SerializeObject(dt);

                var data = JsonConvert.DeserializeObject<List<UploadedOrderData?>>(json) ?? [];

                return new PaginatedResult<UploadedOrderData?>
                {
                    Data = data,
                    PageNumber = pageNumber,
                    PageSize = pageSize,
                    TotalCount = totalCount
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(
                    exception: ex,
                    "SessionID: {Guid} {ClientIp} {StatusCode} {RequestMethod} {RequestPath} User: {UserName}" +
                    " - ReadUploadedOrdersAsync // {Client}  {Site}",
                    guid, ip, 500, method, path, user, client, site);

                // Null signals a failure, unlike an empty Data list, which means no rows matched.
                return null;
            }
        }

        /// <summary>
        /// Reads a paginated, filterable and sortable page of uploaded sales from the PDV database.
        /// </summary>
        /// <param name="sales">When <see langword="true"/>, the amount column
        /// is populated from the database; otherwise it is returned as 0.</param>
        /// <param name="filterBy">Column name to filter by (case-insensitive). Unknown column names are ignored.</param>
        /// <param name="filter">Filter value. Use '%' wildcards for a LIKE match, otherwise an exact match is used.</param>
        /// <param name="sortBy">Column name to sort by (case-insensitive). Defaults to created-at when unknown.</param>
        /// <param name="desc">When <see langword="true"/>, results are sorted descending.</param>
        /// <param name="pageNumber">1-based page number to retrieve.</param>
        /// <param name="pageSize">Maximum number of records returned per page.</param>
        /// <returns>A <see cref="PaginatedResult{T}"/> containing the page of uploaded sales and the total record count.
        /// Returns <see langword="null"/> when the database query fails.</returns>
        public async Task<PaginatedResult<UploadedSalesData?>?> ReadUploadedSalesPaginatedWithFilterAsync(
            bool sales, string filterBy, string filter, string sortBy, bool desc, int pageNumber, int pageSize
            )
        {
            string path = _contextService.Path;
            string guid = _contextService.Guid;
            string ip = _contextService.Ip;
            string method = _contextService.Method;
            string user = _contextService.User;
            int client = _publicVariables.Client;
            int site = _publicVariables.Site;

            try
            {
                using var dt = new DataTable();

                // One trailing semicolon is kept before the Database key is appended, however many
                // the configured string ended with.
                string cs = string.Concat(_contextService.MsSqlConn?.TrimEnd(';'), ";");
                var csn = _contextService.PdvSalesDbName;

                cs += $"Database={csn}";

                var sb = new StringBuilder();
                // As with orders, the id is a 0-based position in created-at then folio order over
                // the filtered rows, independent of the requested sort.
                sb.AppendLine(@"SELECT
    ROW_NUMBER() OVER (ORDER BY pdvfp_fec ASC, pdvfp_fol ASC) - 1 AS id,
    pdvfp_fol AS invoice, 
    pdvfp_fec AS created_at, 
    pdvfp_formapago AS paymentform, 
    pdvfp_metodopago AS paymentmethod, 
    pdvfp_foliorec AS deptorfol,");
                // With sales false the amount comes back as a decimal zero, so the row shape stays
                // the same for UploadedSalesData.
                sb.AppendLine($"    {(sales ? "pdvfp_import" : "CAST(0.0 as decimal)")} AS amount,");
                sb.AppendLine(@"    pdvfp_now AS now,
    pdvfp_uploaddate AS uploaddatetime
FROM dbo.pdvfp");

                // Map incoming filterBy (case-insensitive) to actual DB column
                string? filterByColumn = filterBy?.ToLower() switch
                {
                    "invoice" => "pdvfp_fol",
                    "created_at" => "pdvfp_fec",
                    "paymentform" => "pdvfp_formapago",
                    "paymentmethod" => "pdvfp_metodopago",
                    "deptorfol" => "pdvfp_foliorec",
                    "now" => "pdvfp_now",
                    "uploaddatetime" => "pdvfp_uploaddate",
                    _ => null
                };

                // apply filter if provided and column is known
                bool useLike = filter != null && filter.Contains('%');
                // This condition appears again for the count query and for both commands. Keep the
                // copies identical so @filter is bound whenever the SQL refers to it.
                if (!string.IsNullOrWhiteSpace(filterByColumn) && filter != null)
                {
                    sb.Append(" WHERE ");
                    sb.Append(useLike ? $"{filterByColumn} LIKE @filter" : $"{filterByColumn} = @filter");
                }

                // Map incoming sortBy (case-insensitive) to result column alias
                string sortColumn = sortBy?.ToLower() switch
                {
                    "invoice" => "invoice",
                    "created_at" => "created_at",
                    "paymentform" => "paymentform",
                    "paymentmethod" => "paymentmethod",
                    "deptorfol" => "deptorfol",
                    "amount" => sales ? "amount" : "created_at",
                    "now" => "now",
                    "uploaddatetime" => "uploaddatetime",
                    _ => "created_at",
                };

                string order = desc ? "DESC" : "ASC";
                // Sorting next by invoice in the same direction breaks ties, so paging is
                // repeatable across calls.
                sb.Append($" ORDER BY {sortColumn} {order}" + (sortColumn == "invoice" ? "" : $", invoice {order}"));

                // Example: page 2 with size 50 skips 50 rows. Non-positive page numbers clamp to
                // an offset of 0.
                int offset = Math.Max(0, (pageNumber - 1) * pageSize);
                sb.Append(" OFFSET @offset ROWS FETCH NEXT @pageSize ROWS ONLY;");

                string sql = sb.ToString();

                // Query to count total records
                var countSql = new StringBuilder("SELECT COUNT(*) FROM dbo.pdvfp");
                if (!string.IsNullOrWhiteSpace(filterByColumn) && filter != null)
                {
                    countSql.Append(" WHERE ");
                    countSql.Append(useLike ? $"{filterByColumn} LIKE @filter" : $"{filterByColumn} = @filter");
                }
                string countSqlString = countSql.ToString();

                await using var con = new SqlConnection(cs);
                await con.OpenAsync();

                // Get total count
                int totalCount = 0;
                // The total is counted in a separate statement before the page is read, so
                // concurrent writes can make it disagree with the rows returned.
                await using (var countCmd = new SqlCommand(countSqlString, con))
                {
                    if (!string.IsNullOrWhiteSpace(filterByColumn) && filter != null)
                    {
                        countCmd.Parameters.AddWithValue("@filter", filter);
                    }
                    var countResult = await countCmd.ExecuteScalarAsync();
                    // Any result that is not an int, including null, leaves the total at 0.
                    totalCount = countResult is int count ? count : 0;
                }

                // Get paginated data
                await using (var cmd = new SqlCommand(sql, con))
                {
                    cmd.CommandType = CommandType.Text;
                    if (!string.IsNullOrWhiteSpace(filterByColumn) && filter != null)
                    {
                        cmd.Parameters.AddWithValue("@filter", filter);
                    }
                    cmd.Parameters.AddWithValue("@offset", offset);
                    cmd.Parameters.AddWithValue("@pageSize", pageSize);
                    cmd.Parameters.AddWithValue("@pageNumber", pageNumber);

                    using var da = new SqlDataAdapter(cmd);

                    da.Fill(dt);
                }

                // Columns reach UploadedSalesData through JSON by alias name, so the aliases in
                // the SELECT must match the model's properties.
                string json = JsonConvert.SerializeObject(dt);

                var data = JsonConvert.DeserializeObject<List<UploadedSalesData?>>(json) ?? [];

                return new PaginatedResult<UploadedSalesData?>
                {
                    Data = data,
                    PageNumber = pageNumber,
                    PageSize = pageSize,
                    TotalCount = totalCount
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(
                    exception: ex,
                    "SessionID: {Guid} {ClientIp} {StatusCode} {RequestMethod} {RequestPath} User: {UserName}" +
                    " - ReadUploadedSalesAsync // {Client}  {Site}",
                    guid, ip, 500, method, path, user, client, site);

                // Callers get null only on failure. An empty Data list means the query ran and
                // found nothing.
                return null;
            }
        }
    }
}
