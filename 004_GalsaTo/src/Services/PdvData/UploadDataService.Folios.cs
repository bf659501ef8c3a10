/*
 * Builds and runs paged SQL Server reads over the dbo.pdvcta table in the PDV sales database:
 * folios that appear in more than one row, folio numbers absent from the uploaded range, and the
 * rows for a single folio. Each method appends a Database clause to the context connection string
 * and turns optional filter and sort names into column names, through a fixed list, an array of
 * result columns or an identifier check. Each then runs a COUNT query with the same WHERE text and
 * the page query on one open connection, and maps the filled DataTable to models through a JSON
 * round trip. Request details from the context service are read only for the error log; on any
 * exception a method logs and returns null.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GalsaTo.Interfaces;
using GalsaTo.Interfaces.PdvData;
using GalsaTo.Models;
using ElraTo;


namespace GalsaTo.Services.PdvData
{
  public partial class UploadDataService : IUploadDataService
  {
      /// <summary>
      /// Lists the uploaded folios that exist in more than one pdvcta row (duplicated folios),
      /// restricted to the configured PDV sales database and paginated.
      /// </summary>
      public async Task<PaginatedResult<UploadedDuplicatedFolio>> ReadUploadedFoliosDuplicatesAsync(int pageNumber = 1, int pageSize = 100, string? filterBy = null, string? filter = null, string? sortBy = null, bool desc = false)
      {
          // These request and tenant values are read before the try and are used only by the error
          // log in the catch block.
          var requestPath = _contextService.Path;
          var sessionGuid = _contextService.Guid;
          var clientIp = _contextService.Ip;
          var requestMethod = _contextService.Method;
          var userName = _contextService.User;
          var client = _publicVariables.Client;
          var site = _publicVariables.Site;
          try
          {
              // Ensures a single ';' terminator before the Database clause.
              var strConn = _contextService.MsSqlConn?.TrimEnd(';') + ";";
              strConn += $"Database={_contextService.PdvSalesDbName}";
              DataTable dt = new DataTable();
              StringBuilder stringBuilder = new StringBuilder();
              // The inner query keeps folio values other than NULL and 0 that occur in more than
              // one row, and the join back returns every row of each such folio. Id numbers the
              // returned rows by folio, then sales date, after any WHERE filter, whatever sort is
              // chosen.
              stringBuilder.AppendLine(@"SELECT
    ROW_NUMBER() OVER (ORDER BY c.pdvcta_fol ASC, c.pdvcta_fechaventa ASC) AS Id,
    c.pdvcta_fol,
    c.pdvcta_fechaventa,
    c.pdvcta_uploaddate,
    c.pdvcta_status,
    c.pdvcta_now,
    c.pdvcta_con,
    c.pdvcta_fec,
    c.pdvcta_pos,
    c.pdvcta_abr,
    c.pdvcta_caj,
    c.pdvcta_sub,
    c.pdvcta_iva,
    c.pdvcta_cre,
    c.pdvcta_pro,
    c.pdvcta_cam,
    c.pdvcta_loc,
    c.pdvcta_hrc,
    c.pdvcta_dia,
    c.pdvcta_nota
FROM dbo.pdvcta c
INNER JOIN (
    SELECT pdvcta_fol
    FROM dbo.pdvcta
    WHERE pdvcta_fol IS NOT NULL AND pdvcta_fol <> 0
    GROUP BY pdvcta_fol
    HAVING COUNT(*) > 1
) dup ON c.pdvcta_fol = dup.pdvcta_fol");

              // Only names in this list reach the SQL text, matched case-insensitively and
              // prefixed with the c alias; a null or unknown filterBy gives null, and the query
              // then runs unfiltered.
              var filterColumn = filterBy?.ToLower() switch
              {
                  "pdvcta_fol"         => "c.pdvcta_fol",
                  "pdvcta_fechaventa"  => "c.pdvcta_fechaventa",
                  "pdvcta_uploaddate"  => "c.pdvcta_uploaddate",
                  "pdvcta_status"      => "c.pdvcta_status",
                  "pdvcta_now"         => "c.pdvcta_now",
                  "pdvcta_con"         => "c.pdvcta_con",
                  "pdvcta_fec"         => "c.pdvcta_fec",
                  "pdvcta_pos"         => "c.pdvcta_pos",
                  "pdvcta_abr"         => "c.pdvcta_abr",
                  "pdvcta_caj"         => "c.pdvcta_caj",
                  "pdvcta_sub"         => "c.pdvcta_sub",
                  "pdvcta_iva"         => "c.pdvcta_iva",
                  "pdvcta_cre"         => "c.pdvcta_cre",
                  "pdvcta_pro"         => "c.pdvcta_pro",
                  "pdvcta_cam"         => "c.pdvcta_cam",
                  "pdvcta_loc"         => "c.pdvcta_loc",
                  "pdvcta_hrc"         => "c.pdvcta_hrc",
                  "pdvcta_dia"         => "c.pdvcta_dia",
                  "pdvcta_nota"        => "c.pdvcta_nota",
                  _                    => null,
              };

              // A filter containing '%' switches to LIKE, so "12%" is a pattern while "12" needs
              // an exact match. The WHERE follows the join, so it narrows the returned rows but
              // not which folios count as duplicated.
              bool useLike = filter?.Contains('%') == true;
              if (!string.IsNullOrWhiteSpace(filterColumn) && filter != null)
              {
                  stringBuilder.Append(" WHERE ");
                  stringBuilder.Append(useLike ? $"{filterColumn} LIKE @filter" : $"{filterColumn} = @filter");
              }

              // A null or unknown sortBy falls back to the folio column, so the ORDER BY that
              // OFFSET/FETCH requires is always present.
              var sortColumn = sortBy?.ToLower() switch
              {
                  "pdvcta_fol"         => "c.pdvcta_fol",
                  "pdvcta_fechaventa"  => "c.pdvcta_fechaventa",
                  "pdvcta_uploaddate"  => "c.pdvcta_uploaddate",
                  "pdvcta_status"      => "c.pdvcta_status",
                  "pdvcta_now"         => "c.pdvcta_now",
                  "pdvcta_con"         => "c.pdvcta_con",
                  "pdvcta_fec"         => "c.pdvcta_fec",
                  "pdvcta_pos"         => "c.pdvcta_pos",
                  "pdvcta_abr"         => "c.pdvcta_abr",
                  "pdvcta_caj"         => "c.pdvcta_caj",
                  "pdvcta_sub"         => "c.pdvcta_sub",
                  "pdvcta_iva"         => "c.pdvcta_iva",
                  "pdvcta_cre"         => "c.pdvcta_cre",
                  "pdvcta_pro"         => "c.pdvcta_pro",
                  "pdvcta_cam"         => "c.pdvcta_cam",
                  "pdvcta_loc"         => "c.pdvcta_loc",
                  "pdvcta_hrc"         => "c.pdvcta_hrc",
                  "pdvcta_dia"         => "c.pdvcta_dia",
                  "pdvcta_nota"        => "c.pdvcta_nota",
                  _                    => "c.pdvcta_fol",
              };

              var orderDir = desc ? "DESC" : "ASC";
              // The sales date is added as a tie-breaker in the same direction unless it is
              // already the sort key; for example, sortBy "pdvcta_status" with desc gives "ORDER
              // BY c.pdvcta_status DESC, c.pdvcta_fechaventa DESC".
              stringBuilder.Append($" ORDER BY {sortColumn} {orderDir}" + (sortColumn == "c.pdvcta_fechaventa" ? "" : $", c.pdvcta_fechaventa {orderDir}"));

              // Pages are 1-based. Page 3 of size 100 skips 200 rows, while page 0 gives -100,
              // which is clamped to 0 and returns the first page.
              var offsetRows = Math.Max(0, (pageNumber - 1) * pageSize);

              stringBuilder.Append(" OFFSET @offset ROWS FETCH NEXT @pageSize ROWS ONLY;");

              var strQuery = stringBuilder.ToString();
              // The count repeats the duplicate join and, below, the same WHERE text, so
              // TotalCount covers the whole filtered set without paging.
              var countSql = new StringBuilder("SELECT COUNT(*) FROM dbo.pdvcta c\r\nINNER JOIN (\r\n    SELECT pdvcta_fol\r\n    FROM dbo.pdvcta\r\n    WHERE pdvcta_fol IS NOT NULL AND pdvcta_fol <> 0\r\n    GROUP BY pdvcta_fol\r\n    HAVING COUNT(*) > 1\r\n) dup ON c.pdvcta_fol = dup.pdvcta_fol");
              if (!string.IsNullOrWhiteSpace(filterColumn) && filter != null)
              {
                  countSql.Append(" WHERE ");
                  countSql.Append(useLike ? $"{filterColumn} LIKE @filter" : $"{filterColumn} = @filter");
              }
              var countQuery = countSql.ToString();
              await using SqlConnection dbConnection = new SqlConnection(strConn);
              await dbConnection.OpenAsync();

              int totalCount;
              await using (SqlCommand countCmd = new SqlCommand(countQuery, dbConnection))
              {
                  // @filter is bound under the same condition that wrote it into the SQL text; if
                  // the two conditions differ, the command refers to an undeclared variable and
                  // fails.
                  if (!string.IsNullOrWhiteSpace(filterColumn) && filter != null)
                      countCmd.Parameters.AddWithValue("@filter", filter);
                  var raw = await countCmd.ExecuteScalarAsync();
                  // COUNT(*) always returns one int row; the null check covers only the no-row
                  // case of ExecuteScalar.
                  totalCount = raw != null ? (int)raw : 0;
              }

              await using SqlCommand cmd = new SqlCommand(strQuery, dbConnection);
              cmd.Parameters.AddWithValue("@offset", offsetRows);
              cmd.Parameters.AddWithValue("@pageSize", pageSize);
              if (!string.IsNullOrWhiteSpace(filterColumn) && filter != null)
                  cmd.Parameters.AddWithValue("@filter", filter);

              using var dataAdapter = new SqlDataAdapter(cmd);
              // Fill runs on the connection that is already open and leaves it open for the rest
              // of the using scope.
              dataAdapter.Fill(dt);
              // The DataTable is serialized to a JSON array of row objects and read back, so model
              // properties bind by column name, and columns without a matching property are
              // dropped.
              var result = JsonConvert.DeserializeObject<List<UploadedDuplicatedFolio>>(JsonConvert.SerializeObject(dt));
              return new PaginatedResult<UploadedDuplicatedFolio>
              {
                  Data = result,
                  PageNumber = pageNumber,
                  PageSize = pageSize,
                  TotalCount = totalCount,
              };
          }
          catch (Exception ex)
          {
              _logger.LogError(
                  ex,
                  "SessionID: {Guid} {ClientIp} {StatusCode} {RequestMethod} {RequestPath} User: {UserName} - ReadUploadedFoliosDuplicatesAsync // {Client}  {Site}",
                  sessionGuid, clientIp, 500, requestMethod,
                  requestPath, userName, client, site
              );
              // Callers get null rather than an exception for any failure, from connecting to
              // mapping; the log entry records status 500 with the request details.
              return null;
          }
      }

      /// <summary>
      /// Lists the folios missing between the lowest and highest uploaded pdvcta folio (taken from
      /// dbo.Numeros), each with the nearest uploaded folio and sales date on either side, paginated.
      /// filterBy and sortBy name one of the result columns.
      /// </summary>
      public async Task<PaginatedResult<UploadedMissingFolio>> ReadUploadedFoliosMissingAsync(int pageNumber = 1, int pageSize = 100, string? filterBy = null, string? filter = null, string? sortBy = null, bool desc = false)
      {
          // These lower-case result column names are the only ones accepted for filterBy and
          // sortBy, and the only identifiers placed into the SQL text.
          string[] columns = ["id", "missingfolio", "previousfolio", "previousdate", "nextfolio", "nextdate"];
          try
          {
              var strConn = _contextService.MsSqlConn?.TrimEnd(';') + ";" + $"Database={_contextService.PdvSalesDbName}";
              // r holds the lowest and highest positive folio. q takes each dbo.Numeros value in
              // that range that has no pdvcta row, and the two OUTER APPLYs pick the nearest lower
              // and higher uploaded folio with their dates. With folios 10, 11 and 14, it yields
              // 12 and 13, both with previous 11 and next 14. An empty table gives NULL bounds,
              // BETWEEN then matches nothing, and the count is 0.
              const string missingCte = @"WITH r AS (
    SELECT MIN(pdvcta_fol) AS mn, MAX(pdvcta_fol) AS mx FROM dbo.pdvcta WHERE pdvcta_fol > 0
), q AS (
    SELECT ROW_NUMBER() OVER (ORDER BY n.Numero) AS id, n.Numero AS missingfolio,
        p.pdvcta_fol AS previousfolio, p.pdvcta_fechaventa AS previousdate,
        x.pdvcta_fol AS nextfolio, x.pdvcta_fechaventa AS nextdate
    FROM dbo.Numeros n CROSS JOIN r
    OUTER APPLY (SELECT TOP (1) pdvcta_fol, pdvcta_fechaventa FROM dbo.pdvcta WHERE pdvcta_fol < n.Numero ORDER BY pdvcta_fol DESC) p
    OUTER APPLY (SELECT TOP (1) pdvcta_fol, pdvcta_fechaventa FROM dbo.pdvcta WHERE pdvcta_fol > n.Numero ORDER BY pdvcta_fol ASC) x
    WHERE n.Numero BETWEEN r.mn AND r.mx
      AND NOT EXISTS (SELECT 1 FROM dbo.pdvcta c WHERE c.pdvcta_fol = n.Numero)
)
";
              // filterBy is compared lower-cased; a null or unlisted name leaves filterColumn
              // null, which makes where empty.
              var filterColumn = columns.Contains(filterBy?.ToLower()) ? filterBy!.ToLower() : null;
              // where is reused verbatim by the count and page queries, and whether it is empty
              // also decides whether @filter is bound.
              var where = filterColumn != null && filter != null
                  ? (filter.Contains('%') ? $" WHERE {filterColumn} LIKE @filter" : $" WHERE {filterColumn} = @filter")
                  : "";
              // Without a valid sortBy, rows are ordered by the missing folio number itself.
              var sortColumn = columns.Contains(sortBy?.ToLower()) ? sortBy!.ToLower() : "missingfolio";
              var orderDir = desc ? "DESC" : "ASC";

              await using var dbConnection = new SqlConnection(strConn);
              await dbConnection.OpenAsync();

              int totalCount;
              await using (var countCmd = new SqlCommand(missingCte + "SELECT COUNT(*) FROM q" + where, dbConnection))
              {
                  if (where != "") countCmd.Parameters.AddWithValue("@filter", filter);
                  // Convert.ToInt32 turns the scalar into an int, and ?? 0 covers a null result.
                  totalCount = Convert.ToInt32(await countCmd.ExecuteScalarAsync() ?? 0);
              }

              var dt = new DataTable();
              // ORDER BY applies to the outer select, so id keeps the missing-folio numbering
              // whichever sort column is chosen.
              await using var cmd = new SqlCommand(missingCte + $"SELECT * FROM q{where} ORDER BY {sortColumn} {orderDir} OFFSET @offset ROWS FETCH NEXT @pageSize ROWS ONLY;", dbConnection);
              // This uses the same 1-based offset as the other methods: page 2 of size 50 skips 50
              // rows, and pages below 1 start at 0.
              cmd.Parameters.AddWithValue("@offset", Math.Max(0, (pageNumber - 1) * pageSize));
              cmd.Parameters.AddWithValue("@pageSize", pageSize);
              if (where != "") cmd.Parameters.AddWithValue("@filter", filter);
              using var dataAdapter = new SqlDataAdapter(cmd);
              dataAdapter.Fill(dt);
              return new PaginatedResult<UploadedMissingFolio>
              {
                  Data = JsonConvert.DeserializeObject<List<UploadedMissingFolio>>(JsonConvert.SerializeObject(dt)) ?? [],
                  PageNumber = pageNumber,
                  PageSize = pageSize,
                  TotalCount = totalCount,
              };
          }
          catch (Exception ex)
          {
              _logger.LogError(ex, "SessionID: {Guid} {ClientIp} {StatusCode} {RequestMethod} {RequestPath} User: {UserName} - ReadUploadedFoliosMissingAsync // {Client}  {Site}",
                  _contextService.Guid, _contextService.Ip, 500, _contextService.Method, _contextService.Path, _contextService.User, _publicVariables.Client, _publicVariables.Site);
              // As in the other methods, any failure is logged with status 500 and surfaces to the
              // caller only as null.
              return null;
          }
      }

      /// <summary>
      /// Lists the uploaded pdvcta bitacora rows for a specific folio, restricted to the
      /// configured PDV sales database and paginated.
      /// </summary>
      public async Task<PaginatedResult<UploadedOrderData>> ReadUploadedSalesAndOrdersByFolioAsync(string folio, bool sales, string filterBy, string filter, string sortBy, bool desc, int pageNumber, int pageSize)
      {
          var requestPath = _contextService.Path;
          var sessionGuid = _contextService.Guid;
          var clientIp = _contextService.Ip;
          var requestMethod = _contextService.Method;
          var userName = _contextService.User;
          var client = _publicVariables.Client;
          var site = _publicVariables.Site;
          try
          {
              // Ensures a single ';' terminator before the Database clause.
              var strConn = _contextService.MsSqlConn?.TrimEnd(';') + ";";
              strConn += $"Database={_contextService.PdvSalesDbName}";              DataTable dt = new DataTable();
              StringBuilder stringBuilder = new StringBuilder();
              // The base WHERE restricts every row to @folio, so the optional filter below is
              // joined with AND rather than starting a new WHERE.
              stringBuilder.AppendLine(@"SELECT 
    c.pdvcta_autoinc,
    c.pdvcta_fol,
    c.pdvcta_fechaventa,
    c.pdvcta_uploaddate,
    c.pdvcta_status,
    c.pdvcta_now,
    c.pdvcta_con,
    c.pdvcta_fmp,
    c.pdvcta_fec,
    c.pdvcta_fecf,
    c.pdvcta_pos,
    c.pdvcta_abr,
    c.pdvcta_caj,
    c.pdvcta_sub,
    c.pdvcta_iva,
    c.pdvcta_cre,
    c.pdvcta_cli,
    c.pdvcta_pro,    
    c.pdvcta_cam,
    c.pdvcta_loc,
    c.pdvcta_hrc,
    c.pdvcta_dia,
    c.pdvcta_supflag,
    c.pdvcta_sup,
    c.pdvcta_nota,
    c.pdvcta_box,
    c.pdvcta_equi,
    c.pdvcta_typecambio
 FROM dbo.pdvcta c WHERE c.pdvcta_fol = @folio
");

              // A null filterBy defaults to pdvcta_fol. A name that is not a bare identifier is
              // discarded, which removes the filter entirely.
              var filterColumn = filterBy ?? "pdvcta_fol";
              if (!IsPlainColumnName(filterColumn))
                  filterColumn = null;

              bool useLike = filter?.Contains('%') == true;
              if (!string.IsNullOrWhiteSpace(filterColumn) && filter != null)
              {
                  stringBuilder.Append(" AND ");
                  // Casting to VARCHAR(8000) lets the string filter compare against a column of
                  // any type, so numeric and date columns are matched by their converted text.
                  stringBuilder.Append(useLike ? $"CAST({filterColumn} AS VARCHAR(8000)) LIKE @filter" : $"CAST({filterColumn} AS VARCHAR(8000)) = @filter");
              }

              // The grid's "id" maps to pdvcta_autoinc, as do null and non-identifier names. There
              // is no list of allowed columns here, so any identifier that passes
              // IsPlainColumnName is placed in ORDER BY.
              var sortColumn = sortBy ?? "pdvcta_autoinc";
              if (sortColumn.Equals("id", StringComparison.OrdinalIgnoreCase))
                  sortColumn = "pdvcta_autoinc";
              if (!IsPlainColumnName(sortColumn))
                  sortColumn = "pdvcta_autoinc";

              var orderDir = desc ? "DESC" : "ASC";
              // Unlike the duplicates query, no secondary sort column is added, so ties keep
              // whatever order SQL Server returns.
              stringBuilder.Append($" ORDER BY {sortColumn} {orderDir} ");

              var offsetRows = Math.Max(0, (pageNumber - 1) * pageSize);

              stringBuilder.Append(" OFFSET @offset ROWS FETCH NEXT @pageSize ROWS ONLY;");

              var strQuery = stringBuilder.ToString();
              var countSql = new StringBuilder("SELECT COUNT(*) FROM dbo.pdvcta c WHERE c.pdvcta_fol = @folio");
              if (!string.IsNullOrWhiteSpace(filterColumn) && filter != null)
              {
                  countSql.Append(" AND ");
                  countSql.Append(useLike ? $"CAST({filterColumn} AS VARCHAR(8000)) LIKE @filter" : $"CAST({filterColumn} AS VARCHAR(8000)) = @filter");
              }
              var countQuery = countSql.ToString();
              await using SqlConnection dbConnection = new SqlConnection(strConn);
              await dbConnection.OpenAsync();

              int totalCount;
              await using (SqlCommand countCmd = new SqlCommand(countQuery, dbConnection))
              {
                  if (!string.IsNullOrWhiteSpace(filterColumn) && filter != null)
                      countCmd.Parameters.AddWithValue("@filter", filter);
                  // @folio is bound as the caller's string, and both commands need it because it
                  // appears in the base WHERE of each.
                  countCmd.Parameters.AddWithValue("@folio", folio);
                  var raw = await countCmd.ExecuteScalarAsync();
                  // COUNT(*) returns one int row, so the 0 fallback applies only if ExecuteScalar
                  // returns no row at all.
                  totalCount = raw != null ? (int)raw : 0;
              }

              await using SqlCommand cmd = new SqlCommand(strQuery, dbConnection);
              cmd.Parameters.AddWithValue("@offset", offsetRows);
              cmd.Parameters.AddWithValue("@pageSize", pageSize);
              cmd.Parameters.AddWithValue("@folio", folio);
              if (!string.IsNullOrWhiteSpace(filterColumn) && filter != null)
                  cmd.Parameters.AddWithValue("@filter", filter);

              using var dataAdapter = new SqlDataAdapter(cmd);
              dataAdapter.Fill(dt);
              var result = JsonConvert.DeserializeObject<List<UploadedOrderData>>(JsonConvert.SerializeObject(dt));
              return new PaginatedResult<UploadedOrderData>
              {
                  Data = result,
                  PageNumber = pageNumber,
                  PageSize = pageSize,
                  TotalCount = totalCount,
              };
          }
          catch (Exception ex)
          {
              _logger.LogError(
                  ex,
                  "SessionID: {Guid} {ClientIp} {StatusCode} {RequestMethod} {RequestPath} User: {UserName} - ReadUploadedSalesAndOrdersByFolioAsync // {Client}  {Site}",
                  sessionGuid, clientIp, 500, requestMethod,
                  requestPath, userName, client, site
              );
              // Returns null after logging, so callers must check for null before reading Data or
              // TotalCount.
              return null;
          }
      }

      /// <summary>
      /// Returns true only for a non-blank name made of letters, digits and underscores that does
      /// not start with a digit: "pdvcta_fol" passes, while "c.pdvcta_fol" (dot) and "1col" fail. A
      /// null or whitespace name returns false before the regex runs.
      /// </summary>
      private static bool IsPlainColumnName(string name) =>
          !string.IsNullOrWhiteSpace(name) && Regex.IsMatch(name, @"^[A-Za-z_][A-Za-z0-9_]*$");
  }
}
