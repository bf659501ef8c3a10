/*
 * Stores a compressed sales upload in the sales database, table by table, inside one transaction.
 * SaveUploadDataAsync checks the envelope, decodes the base64 Data, decompresses it and
 * deserializes a StatsResponse; its Client, Site, SalesDate and Now drive the rest. Each table
 * named pdv..., ope... or salestotals is normalized: underscores leave its name, status is forced
 * to 1, sales tables gain now, fechaventa and dayofweek, and every column takes the table prefix.
 * The table is then hashed. When datahashes already holds that hash the table is skipped;
 * otherwise the helpers below reset the now flag when asked, delete the rows it replaces,
 * bulk-insert it and upsert the hash. The decompressed JSON is then saved to disk and the
 * transaction committed.
 */
using System.Data;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using GalsaTo.Interfaces.PdvData;
using GalsaTo.Models;
using ElraTo;

namespace GalsaTo.Services.PdvData;

public partial class UploadDataService : IUploadDataService
{
    /// <summary>
    /// Answers with a string status. It is '500' for a refused envelope, an undecodable payload or
    /// a failed store. It is '200' with Msg 'Empty Dataset' when no tables came. It is '200' with
    /// Sucess set only after the commit.
    /// </summary>
    public async Task<UploadDataResponsev2> SaveUploadDataAsync(UploadDatav2 datav2)
{
    // The request context values feed only the logs, the saved file name and the reply Guid;
    // client and site are replaced by the payload's own values when it deserializes.
    var path = _contextService.Path;
    var guid = _contextService.Guid;
    var ip = _contextService.Ip;
    var method = _contextService.Method;
    var user = _contextService.User;
    var client = _publicVariables.Client;
    var site = _publicVariables.Site;

    var stopwatch = new Stopwatch();
    stopwatch.Start();

    var response = new UploadDataResponsev2
    {
        Status = "200"
    };

    // Status is compared as text, so only exactly "200" passes; a refused envelope returns before
    // anything is decoded or the database is opened.
    if (datav2.Status != "200" || datav2.Data == null)
    {
        response.Status = "500";
        response.Msg = "Upload Data is not 200 or Data is empty";
        return response;
    }

    DataSet? dataSet = null;

    // salesDate and now start from the envelope and zero, and are replaced by the payload's
    // SalesDate and Now when it deserializes; every later step uses these locals.
    var salesDate = datav2.SalesDate;
    var now = 0;
    string? json = null;

    // 1. Decompress Data
    try
    {
        var rawData = datav2.Data;
        // An invalid base64 string throws here and is reported through the catch below as a
        // decompression error, with nothing written.
        json = await SubsFuncsGeneric
            .DecompressStringV2Async(System.Convert.FromBase64String(rawData));

        // Decimal float parsing keeps amounts such as 16.08 exact instead of rounding them through
        // double, and Include keeps null values in the data.
        var statsResponse = JsonConvert.DeserializeObject<StatsResponse>(json, new JsonSerializerSettings
        {
            FloatParseHandling = FloatParseHandling.Decimal,
            NullValueHandling = NullValueHandling.Include
        });
        
        // A payload of JSON null deserializes to null, leaving dataSet null, which the check below
        // answers as an empty dataset.
        if (statsResponse != null)
        {
            dataSet = statsResponse.Data;
            salesDate = statsResponse.SalesDate;
            client = statsResponse.Client;
            site = statsResponse.Site;
            now = statsResponse.Now;
        }
        
    }
    catch (Exception ex)
    {
        _logger.LogError(ex, "Failed to decompress/deserialize data");
        response.Status = "500";
        response.Msg = $"Decompression Error: {ex.Message}";
        return response;
    }

    // No tables is not an error: the reply is 200, with no database work and no saved file.
    if (dataSet == null || dataSet.Tables.Count == 0)
    {
        response.Status = "200";
        response.Msg = "Empty Dataset";
        return response;
    }

    // Trailing semicolons are trimmed and one is added back, so the database always follows a
    // single separator. For example, "Server=x;;" becomes "Server=x;Database=BDPdv_Ventas;" when
    // PdvSalesDbName is unset.
    var connectionString = $"{_configuration["ConnectionStrings:MSSqlConnection"]?.TrimEnd(';')};";
    var salesDatabase = _configuration["PdvSalesDbName"] ?? "BDPdv_Ventas";
    connectionString += $"Database={salesDatabase};";

    await using var conn = new SqlConnection(connectionString);
    // Opening is outside the try below, so a connection failure leaves this method as an exception
    // rather than a 500 reply.
    await conn.OpenAsync();
    // One transaction covers every table's reset, delete, insert and hash, so a failure in any
    // table rolls back the tables already written.
    await using var tx = conn.BeginTransaction();

    // Holds the received name of the table being processed, before its underscores are removed, so
    // the error log can name it.
    var tableName = string.Empty;

    try
    {
        foreach (DataTable table in dataSet.Tables)
        {
            _logger.LogInformation(
                "DEBUG-OPE tabla recibida: {TableName} filas: {RowCount}",
                table?.TableName,
                table?.Rows.Count);
            _logger.LogWarning(
                "DEBUG-OPE tabla recibida: {TableName} filas: {RowCount}",
                table?.TableName,
                table?.Rows.Count);
            Console.WriteLine($"DEBUG-OPE tabla recibida: {table?.TableName} filas: {table?.Rows.Count}");
            
            // A null or empty table is skipped whole: its stored rows and its hash stay untouched.
            if (table == null || table.Rows.Count == 0) continue;

            tableName = table.TableName;

            // Only these names are stored; any other table is logged and ignored. The match is
            // case-sensitive, so "Pdvcta" is ignored.
            if (table.TableName.StartsWith("pdv") || table.TableName == "salestotals" || table.TableName.StartsWith("ope"))
            {
                if (table.TableName.Contains("_"))
                {
                    // The underscore is the prefix separator below, so it leaves the name:
                    // "pdv_cta" becomes "pdvcta" and its columns become "pdvcta_...".
                    table.TableName = table.TableName.Replace("_", "");
                }
            
                // Columns that already carry the table prefix are taken bare, so the checks below
                // find them and the prefix is not added twice.
                foreach (DataColumn col in table.Columns)
                {
                    if (col.ColumnName.StartsWith($"{table.TableName}_", StringComparison.OrdinalIgnoreCase))
                    {
                        // In table salestotals, "Salestotals_Status" becomes "status". If the
                        // table also has a bare column of that name, the rename throws and the
                        // whole upload rolls back.
                        col.ColumnName = col.ColumnName.Substring(table.TableName.Length + 1).ToLowerInvariant();
                    }
                }

                // Standardize
                if (!table.Columns.Contains("status"))
                {
                    // The default is set after Add, so rows already in the table get no value from
                    // it; the row loop below writes 1 into each row.
                    var statusCol = table.Columns.Add("status", typeof(int));
                    statusCol.DefaultValue = 1;
                }

                // Names are tested after the underscore removal. "cta" and "pag" match anywhere in
                // the name, so pdvcta and pdvpag qualify, as do salestotals and any pdvcdx table.
                var isSalesTable = table.TableName.Contains("cta") 
                                   || table.TableName.StartsWith("pdvcdx") 
                                   || table.TableName.Contains("pag")
                                   || table.TableName.StartsWith("sales");
                
                if (isSalesTable)
                {
                    // Existing columns are kept, but the row loop overwrites their values with the
                    // payload's now, sales date and weekday.
                    if (!table.Columns.Contains("now"))
                    {
                        var nowCol = table.Columns.Add("now", typeof(int));
                        nowCol.DefaultValue = now;
                    }

                    if (!table.Columns.Contains("fechaventa"))
                    {
                        var fvCol = table.Columns.Add("fechaventa", typeof(DateTime));
                        fvCol.DefaultValue = salesDate;
                    }

                    if (!table.Columns.Contains("dayofweek"))
                    {
                        var dowCol = table.Columns.Add("dayofweek", typeof(int));
                        // DayOfWeek counts from Sunday as 0 to Saturday as 6.
                        dowCol.DefaultValue = (int)salesDate.DayOfWeek;
                    }
                }
                // Every row's status is forced to 1. Now, fechaventa and dayofweek are overwritten
                // wherever those columns exist, including in non-sales tables that sent them.
                foreach (DataRow row in table.Rows)
                {
                    row["status"] = 1;
                    if (table.Columns.Contains("now"))
                    {
                        row["now"] = now;
                    }

                    if (table.Columns.Contains("fechaventa"))
                    {
                        row["fechaventa"] = salesDate;
                    }

                    if (table.Columns.Contains("dayofweek"))
                    {
                        row["dayofweek"] = (int)salesDate.DayOfWeek;
                    }
                }

                // Every bare column gets the table prefix. In salestotals, "subtotal" becomes
                // "salestotals_subtotal" and "fechaventa" becomes "salestotals_fechaventa", the
                // name DeleteOldRowsAsync looks for.
                foreach (DataColumn col in table.Columns)
                {
                    if (!col.ColumnName.StartsWith($"{table.TableName}_", StringComparison.OrdinalIgnoreCase))
                    {
                        col.ColumnName = $"{table.TableName}_{col.ColumnName}";
                    }
                    else
                    {
                        col.ColumnName = col.ColumnName.ToLowerInvariant();
                    }
                }

                // Generate Hash
                var tableSalesDateColumnName = $"{table.TableName}_salesdate";
                // This date keys both the hash row and the deletion. It is the sales date, unless
                // the table has a [table]_salesdate column whose first row holds a value.
                var tableHashDateValue = salesDate;
                if (table.Columns.Contains(tableSalesDateColumnName))
                {
                    var row = table.Rows[0];
                    if (row[tableSalesDateColumnName] != DBNull.Value)
                    {
                        tableHashDateValue = Convert.ToDateTime(row[tableSalesDateColumnName]);
                    }
                }

                // The hash covers the normalized table, forced status, now and dates included. An
                // identical re-upload of the same date therefore hashes the same and is skipped
                // below.
                var tableJson = JsonConvert.SerializeObject(table);
                var tableHash = ComputeHash(tableJson);

                var existingHash = await GetTableHashAsync(conn, tx, client, site, tableHashDateValue, table.TableName);
                // A matching hash means the stored rows already equal this table, so it is neither
                // deleted, inserted nor re-hashed.
                if (!string.IsNullOrEmpty(existingHash) && existingHash == tableHash)
                {
                    continue;
                }

                // Reset "now" flag for existing data if we are recalculating stats (now=1)
                if (isSalesTable && now == 1)
                {
                    // Doubling "]" keeps the name inside the bracket-quoted identifier.
                    var safeTableName = table.TableName.Replace("]", "]]");
                    var tablePrefix = $"{safeTableName}_";
                    // This clears the flag across the whole stored table, every date, before the
                    // new rows arrive with now = 1, so only the latest upload stays flagged.
                    var resetNowSql =
                        $"UPDATE [{safeTableName}] SET [{tablePrefix}now] = 0 WHERE [{tablePrefix}now] = 1 AND [{tablePrefix}status] = 1;";
                    await using var resetCmd = new SqlCommand(resetNowSql, conn, tx);
                    await resetCmd.ExecuteNonQueryAsync();
                }

                // Deleting before the insert makes a repeated upload of a date replace its rows
                // rather than add duplicates.
                await DeleteOldRowsAsync(conn, tx, table.TableName, tableHashDateValue);

                // Bulk Insert with Truncation
                await BulkInsertAsync(table.TableName, table, conn, tx);

                // Upsert Hash
                await UpsertTableHashAsync(conn, tx, client, site, tableHashDateValue, table.TableName, tableHash, table.Rows.Count);
            }
        }

        // The file is written before the commit, so a commit failure still leaves it on disk.
        await SaveJsonDataAsync(json, salesDate, guid, ip, method, path, user);

        await tx.CommitAsync();
        stopwatch.Stop();

        response.Status = "200";
        response.Msg = "Procesados - " + salesDate.ToString("yyyy-MM-dd");
        // Counts every table received, including skipped, empty and ignored ones.
        response.Reports = dataSet.Tables.Count;
        response.SalesDate = salesDate.ToString("yyyyMMdd");
        response.Sucess = true;
        response.Guid = guid;
        
    }
    catch (Exception ex)
    {
        // The rollback undoes every table's reset, delete, insert and hash; the fresh reply built
        // below carries no Guid, SalesDate or Reports.
        await tx.RollbackAsync();
        _logger.LogError(ex,
            "SessionID: {Guid} {ClientIp} {StatusCode} {RequestMethod} {RequestPath} User: {UserName} - SaveUploadDataAsync Error, table: {tableName}.",
            guid, ip, 500, method, path, user, tableName);

        response = new UploadDataResponsev2
        {
            Status = "500",
            Msg = ex.Message,
            Sucess = false
        };
    }

    return response;
}

    /// <summary>
    /// SHA-256 of the text, as 64 lowercase hex characters (the width of datahashes.hash).
    /// </summary>
    private static string ComputeHash(string text) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();

    /// <summary>
    /// Adds the datahashes key (client, site, sales date, table) to a command.
    /// </summary>
    private static void AddHashKey(SqlCommand cmd, int client, int site, DateTime salesDate, string tableName)
    {
        cmd.Parameters.Add("@client", SqlDbType.Int).Value = client;
        cmd.Parameters.Add("@site", SqlDbType.Int).Value = site;
        // Only the date part is sent, so a sales date at 14:30 keys the same hash row as midnight
        // of that day.
        cmd.Parameters.Add("@salesdate", SqlDbType.Date).Value = salesDate.Date;
        cmd.Parameters.Add("@tablename", SqlDbType.VarChar, 64).Value = tableName;
    }

    private static async Task<string?> GetTableHashAsync(SqlConnection conn, SqlTransaction tx, int client, int site, DateTime salesDate, string tableName)
    {
        await using var cmd = new SqlCommand("SELECT [hash] FROM datahashes WHERE client = @client AND site = @site AND salesdate = @salesdate AND tablename = @tablename;", conn, tx);
        AddHashKey(cmd, client, site, salesDate, tableName);
        // Returns null when no row exists or the hash is not text; the caller treats that as a
        // changed table.
        return await cmd.ExecuteScalarAsync() as string;
    }

    /// <summary>
    /// Deletes the rows the upload replaces: those of the sales date when the table has a
    /// [table]_fechaventa column, otherwise every row (catalog tables are sent whole).
    /// </summary>
    private static async Task DeleteOldRowsAsync(SqlConnection conn, SqlTransaction tx, string tableName, DateTime salesDate)
    {
        var safeTableName = tableName.Replace("]", "]]");
        var dateColumn = $"{tableName}_fechaventa";
        bool byDate;
        // WHERE 1 = 0 returns the column list without any rows, and the date column's name is then
        // matched without regard to case.
        await using (var probe = new SqlCommand($"SELECT * FROM [{safeTableName}] WHERE 1 = 0;", conn, tx))
        await using (var reader = await probe.ExecuteReaderAsync())
        {
            byDate = Enumerable.Range(0, reader.FieldCount).Any(i => string.Equals(reader.GetName(i), dateColumn, StringComparison.OrdinalIgnoreCase));
        }

        var sql = byDate
            ? $"DELETE FROM [{safeTableName}] WHERE [{dateColumn.Replace("]", "]]")}] = @salesdate;"
            : $"DELETE FROM [{safeTableName}];";
        await using var cmd = new SqlCommand(sql, conn, tx);
        // DateTime keeps the time part, so the dated delete matches only rows stored with exactly
        // that timestamp.
        cmd.Parameters.Add("@salesdate", SqlDbType.DateTime).Value = salesDate;
        await cmd.ExecuteNonQueryAsync();
    }

    private static async Task UpsertTableHashAsync(SqlConnection conn, SqlTransaction tx, int client, int site, DateTime salesDate, string tableName, string hash, int rowCount)
    {
        await using var update = new SqlCommand("UPDATE datahashes SET [hash] = @hash, [rowcount] = @rowcount, updatetime = @updatetime WHERE client = @client AND site = @site AND salesdate = @salesdate AND tablename = @tablename;", conn, tx);
        AddHashKey(update, client, site, salesDate, tableName);
        update.Parameters.Add("@hash", SqlDbType.VarChar, 64).Value = hash;
        update.Parameters.Add("@rowcount", SqlDbType.Int).Value = rowCount;
        update.Parameters.Add("@updatetime", SqlDbType.DateTime2).Value = DateTime.UtcNow;
        // Update first and insert only when no row matched, so a key gets its row on the first
        // upload and is updated on later ones.
        if (await update.ExecuteNonQueryAsync() > 0) return;

        await using var insert = new SqlCommand("INSERT INTO datahashes (client, site, salesdate, tablename, [hash], [rowcount], updatetime) VALUES (@client, @site, @salesdate, @tablename, @hash, @rowcount, @updatetime);", conn, tx);
        AddHashKey(insert, client, site, salesDate, tableName);
        insert.Parameters.Add("@hash", SqlDbType.VarChar, 64).Value = hash;
        insert.Parameters.Add("@rowcount", SqlDbType.Int).Value = rowCount;
        insert.Parameters.Add("@updatetime", SqlDbType.DateTime2).Value = DateTime.UtcNow;
        await insert.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Keeps the decompressed upload as &lt;RootDataPath&gt;/data/uploads/yyyyMMdd_guid.json. A failure
    /// is only logged, so it never undoes the stored sales.
    /// </summary>
    private async Task SaveJsonDataAsync(string? json, DateTime salesDate, string guid, string ip, string method, string path, string user)
    {
        // With no JSON or no RootDataPath configured, nothing is written and nothing is logged.
        if (json == null || string.IsNullOrEmpty(_publicVariables.RootDataPath)) return;
        try
        {
            var folder = Path.Combine(_publicVariables.RootDataPath, "data", "uploads");
            Directory.CreateDirectory(folder);
            // WriteAllTextAsync replaces any file of the same name, so the same date and guid keep
            // only the last upload.
            await File.WriteAllTextAsync(Path.Combine(folder, $"{salesDate:yyyyMMdd}_{guid}.json"), json);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SessionID: {Guid} {ClientIp} {StatusCode} {RequestMethod} {RequestPath} User: {UserName} - SaveJsonDataAsync", guid, ip, 500, method, path, user);
        }
    }
}
