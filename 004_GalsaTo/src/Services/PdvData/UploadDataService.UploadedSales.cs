/*
 * Reads one page of rows from the dbo.salestotals table in the PDV sales database and returns them
 * with the total row count for the same filter. ReadUploadedSalesAsync builds a data query and a
 * count query from the caller's filter, sort and paging values. Field names are mapped through
 * fixed switch tables, so only known column names reach the SQL text, while the filter value is
 * sent as a parameter. Both queries run on one open connection, count first, and the data rows
 * become UploadedSalesData objects through a DataTable to JSON round trip. Request context values
 * are read up front so that a failure can be logged with them, after which null is returned.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using GalsaTo.Interfaces.PdvData;
using GalsaTo.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Threading.Tasks;

namespace GalsaTo.Services.PdvData
{
    public partial class UploadDataService : IUploadDataService
    {
        /// <summary>
        /// When sales is false, the money and count columns come back as zeros and cannot be
        /// filtered or sorted on. pageNumber is 1-based.
        /// </summary>
        public async Task<PaginatedResult<UploadedSalesData>> ReadUploadedSalesAsync(bool sales = false, int pageNumber = 1, int pageSize = 100,
            string? filterBy = null, string? filter = null, string? sortBy = null, bool desc = false)
        {
            #region applicationLogs variables.

            // These are captured before the try so the catch block can include them in its log
            // entry.
            var path = _contextService.Path;
            var guid = _contextService.Guid;
            var clientIp = _contextService.Ip;
            var method = _contextService.Method;
            var user = _contextService.User;
            var client = _publicVariables.Client;
            var site = _publicVariables.Site;

            #endregion

            try
            {
                // Any trailing semicolon is removed first so that exactly one separates the base
                // string from the appended Database key; for example "Server=x;" becomes
                // "Server=x;Database=...".
                var connectionString = _contextService.MsSqlConn?.TrimEnd(';') + ";" + $"Database={_contextService.PdvSalesDbName}";

                #region main query
                var dataQuerySb = new StringBuilder();
                dataQuerySb.AppendLine("SELECT");
                // The id numbers the filtered rows from 0 in ascending sales date order and is
                // computed before OFFSET. It therefore stays the row's position by date, even when
                // the page is sorted by another column or lies further into the results.
                dataQuerySb.AppendLine("ROW_NUMBER() OVER (ORDER BY salestotals.salestotals_fechaventa ASC) - 1 AS id,");
                dataQuerySb.AppendLine("salestotals.salestotals_fechaventa AS salesdate,");
                dataQuerySb.AppendLine("salestotals.salestotals_status AS status,");
                dataQuerySb.AppendLine("salestotals.salestotals_uploaddate AS uploaddatetime,");
                dataQuerySb.AppendLine("salestotals.salestotals_now AS now,");
                dataQuerySb.AppendLine("salestotals.salestotals_dayofweek AS dayofweek,");
                // Without sales, each figure is replaced by a typed zero, so the result keeps the
                // same columns and still deserializes into the same model.
                dataQuerySb.AppendLine($"    {(sales ? "salestotals.salestotals_subtotal" : "CAST(0.0 as decimal)")} AS subtotal,");
                dataQuerySb.AppendLine($"    {(sales ? "salestotals.salestotals_tax" : "CAST(0.0 as decimal)")} AS tax,");
                dataQuerySb.AppendLine($"    {(sales ? "salestotals.salestotals_totalsales" : "CAST(0.0 as decimal)")} AS total,");
                dataQuerySb.AppendLine($"    {(sales ? "salestotals.salestotals_ieps" : "CAST(0.0 as decimal)")} AS ieps,");
                dataQuerySb.AppendLine($"    {(sales ? "salestotals.salestotals_pluscount" : "CAST(0.0 as decimal)")} AS pluscount,");
                dataQuerySb.AppendLine($"    {(sales ? "salestotals.salestotals_personscount" : "CAST(0 as integer)")} AS personscount,");
                dataQuerySb.AppendLine("    salestotals.salestotals_firstorder AS firstorder,");
                dataQuerySb.AppendLine("    salestotals.salestotals_lastorder AS lastorder");
                dataQuerySb.AppendLine("FROM dbo.salestotals");

                // WHERE + ORDER BY maps
                string? filterColumn = filterBy?.ToLower() switch
                {
                    "salesdate" => "salestotals.salestotals_fechaventa",
                    "status" => "salestotals.salestotals_status",
                    "uploaddatetime" => "salestotals.salestotals_uploaddate",
                    "now" => "salestotals.salestotals_now",
                    "dayofweek" => "salestotals.salestotals_dayofweek",
                    "subtotal" => sales ? "salestotals.salestotals_subtotal" : null,
                    "tax" => sales ? "salestotals.salestotals_tax" : null,
                    "totalsales" => sales ? "salestotals.salestotals_totalsales" : null,
                    "ieps" => sales ? "salestotals.salestotals_ieps" : null,
                    "pluscount" => sales ? "salestotals.salestotals_pluscount" : null,
                    "personscount" => sales ? "salestotals.salestotals_personscount" : null,
                    "firstorder" => "salestotals.salestotals_firstorder",
                    "lastorder" => "salestotals.salestotals_lastorder",
                    _ => null
                };

                // The filter applies only when filterBy maps to a column. An unknown name, or a
                // sales-only name when sales is false, yields null and the filter value is
                // ignored. An empty filter string still adds the clause.
                if (!string.IsNullOrWhiteSpace(filterColumn) && filter != null)
                {
                    dataQuerySb.Append(" WHERE ");
                    // A filter containing % is treated as a LIKE pattern, so "A%" matches values
                    // starting with A; anything else is exact equality. The column name is
                    // inserted as text but comes only from the fixed map above, and the value is
                    // bound as @filter.
                    dataQuerySb.Append(filter.Contains('%') ? $"{filterColumn} LIKE @filter" : $"{filterColumn} = @filter");
                }

                // ORDER BY only applies to result data (not needed for count)
                string sortColumn = sortBy?.ToLower() switch
                {
                    "salesdate" => "salestotals.salestotals_fechaventa",
                    "status" => "salestotals.salestotals_status",
                    "uploaddatetime" => "salestotals.salestotals_uploaddate",
                    "now" => "salestotals.salestotals_now",
                    "dayofweek" => "salestotals.salestotals_dayofweek",
                    "subtotal" => sales ? "salestotals.salestotals_subtotal" : "salestotals.salestotals_fechaventa",
                    "tax" => sales ? "salestotals.salestotals_tax" : "salestotals.salestotals_fechaventa",
                    "totalsales" => sales ? "salestotals.salestotals_totalsales" : "salestotals.salestotals_fechaventa",
                    "ieps" => sales ? "salestotals.salestotals_ieps" : "salestotals.salestotals_fechaventa",
                    "pluscount" => sales ? "salestotals.salestotals_pluscount" : "salestotals.salestotals_fechaventa",
                    "personscount" => sales ? "salestotals.salestotals_personscount" : "salestotals.salestotals_fechaventa",
                    "firstorder" => "salestotals.salestotals_firstorder",
                    "lastorder" => "salestotals.salestotals_lastorder",
                    _ => $"salestotals.salestotals_fechaventa"
                };

                // Any unknown sortBy, or a sales-only one when sales is false, falls back to sales
                // date, so the query always has an ORDER BY.
                var sortDirection = desc ? "DESC" : "ASC";

                // SQL Server requires ORDER BY for the OFFSET/FETCH clause appended next.
                dataQuerySb.Append($" ORDER BY {sortColumn} {sortDirection}");

                // pagination params
                int offset = Math.Max(0, (pageNumber - 1) * pageSize);
                // offset is (pageNumber - 1) * pageSize, floored at 0. Page 3 with size 100 skips
                // 200 rows, while page 0 or below reads from the first row.
                dataQuerySb.Append(" OFFSET @offset ROWS FETCH NEXT @pageSize ROWS ONLY");

                var dataQueryString = dataQuerySb.ToString();
                #endregion

                #region count query

                // This uses the same FROM and WHERE as the data query but has no ORDER BY or
                // paging, so TotalCount covers every matching row, not just this page.
                var countQuerySb = new StringBuilder("SELECT COUNT(*) FROM dbo.salestotals");

                if (!string.IsNullOrWhiteSpace(filterColumn) && filter != null)
                {
                    countQuerySb.Append(" WHERE ");
                    countQuerySb.Append(filter.Contains('%') ? $"{filterColumn} LIKE @filter" : $"{filterColumn} = @filter");
                }

                var countQueryString = countQuerySb.ToString();

                #endregion


                await using var conn = new SqlConnection(connectionString);
                // One connection serves both commands, one after the other.
                await conn.OpenAsync();

                // Total count (respect filter)
                int totalCount;
                await using (var countCmd = new SqlCommand(countQueryString, conn))
                {
                    // The parameter is added under the same condition that wrote @filter into the
                    // SQL, keeping the text and parameters in step.
                    if (!string.IsNullOrWhiteSpace(filterColumn) && filter != null)
                    {
                        countCmd.Parameters.AddWithValue("@filter", filter);
                    }

                    var countObj = await countCmd.ExecuteScalarAsync();
                    // COUNT(*) yields an int, and a null result is treated as 0.
                    totalCount = (int)(countObj ?? 0);
                }

                // Page results
                var dataRes = new List<UploadedSalesData>();
                var table = new DataTable();
                await using (var command = new SqlCommand(dataQueryString, conn))
                {
                    // These bind the OFFSET and FETCH NEXT placeholders in the data query.
                    command.Parameters.AddWithValue("@offset", offset);
                    command.Parameters.AddWithValue("@pageSize", pageSize);

                    if (!string.IsNullOrWhiteSpace(filterColumn) && filter != null)
                    {
                        command.Parameters.AddWithValue("@filter", filter);
                    }

                    using var adapter = new SqlDataAdapter(command);
                    // Fill reads synchronously on the already open connection and leaves it open.
                    adapter.Fill(table);

                    var json = JsonConvert.SerializeObject(table);
                    // Serializing the DataTable gives an array of objects keyed by the column
                    // aliases, which Newtonsoft then matches to UploadedSalesData properties. A
                    // null result becomes an empty list.
                    dataRes = JsonConvert.DeserializeObject<List<UploadedSalesData>>(json) ?? new List<UploadedSalesData>();
                }

                // PageNumber and PageSize echo the caller's values, not the floored offset.
                return new PaginatedResult<UploadedSalesData>
                {
                    Data = dataRes,
                    PageNumber = pageNumber,
                    PageSize = pageSize,
                    TotalCount = totalCount
                };
            }
            catch (Exception ex)
            {
                // Every exception is logged with status 500 and the request context, then
                // swallowed.
                _logger.LogError(ex, "SessionID: {Guid} {ClientIp} {StatusCode} {RequestMethod} {RequestPath} User: {UserName} - ReadUploadedSalesAsync // {Client}  {Site}", guid, clientIp, 500, method, path, user, client, site);
            }

            // This is reached only after a caught exception, so callers get null instead of a
            // result and must check for it.
            return null;
        }
    }
}
