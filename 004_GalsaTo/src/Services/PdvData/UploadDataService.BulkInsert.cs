/*
 * Copies a DataTable into the SQL Server table named by the DataTable (first overload) or by
 * tableName (second), using SqlBulkCopy. Before copying, it finds the character limit of each
 * string column that maps to a varchar, nvarchar, char or nchar column. Those limits are read from
 * sys.columns once per database, table and column layout, then kept as ordinal and length pairs in
 * _stringLenCache, which both overloads share. Rows are fed through a TruncatingDataReader built
 * over dt.CreateDataReader() and a map from ordinal to length. One overload opens its own
 * connections, logs failures and returns false; the other uses the caller's connection and
 * transaction and lets exceptions propagate.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using System.Data;
using GalsaTo.Classes;
using GalsaTo.Interfaces.PdvData;

namespace GalsaTo.Services.PdvData;

public partial class UploadDataService : IUploadDataService
{
    /// <summary>
    /// Builds the connection string from the base connection with trailing semicolons trimmed, then
    /// appends the sales database. Returns true once the copy finishes, or false after logging if
    /// either the lookup or the copy throws.
    /// </summary>
    public async Task<bool> BulkInsertAsync(DataTable dt, string guid, string ip, string method, string path, string user)
    {
        var tableName = dt.TableName;
        var baseCs = _contextService.MsSqlConn?.TrimEnd(';');
        var cs = baseCs + ";Database=" + _contextService.PdvSalesDbName;
        // The cache key is database plus table name plus the DataTable column layout; the lookup runs
        // once per key, and later calls with the same layout reuse its ordinals.
        var cacheKey = _contextService.PdvSalesDbName + "." + tableName + "|" + string.Join(",", dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName + ":" + c.DataType.Name));

        if (!_stringLenCache.TryGetValue(cacheKey, out var lenPairs))
        {
            var list = new List<(int, int)>();
            try
            {
                await using var infoConn = new SqlConnection(cs);
                await infoConn.OpenAsync().ConfigureAwait(false);
                await using var cmd = infoConn.CreateCommand();
                // If the table does not exist, OBJECT_ID yields null and no rows come back, so an
                // empty array is cached and no column gets a limit.
                cmd.CommandText = @"SELECT c.name, t.name AS type_name, c.max_length
FROM sys.columns c
JOIN sys.types t ON t.user_type_id = c.user_type_id
WHERE c.object_id = OBJECT_ID(@tbl);";
                cmd.Parameters.AddWithValue("@tbl", tableName);

                var lenMap = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                await using (var rdr = await cmd.ExecuteReaderAsync().ConfigureAwait(false))
                {
                    while (await rdr.ReadAsync().ConfigureAwait(false))
                    {
                        var colName = rdr.GetString(0);
                        var typeName = rdr.GetString(1);
                        var maxLenEncoded = rdr.GetInt16(2);
                        // max_length is in bytes and is -1 for (max) types. nvarchar and nchar use
                        // two bytes per character, so nvarchar(50) reports 100 and becomes 50,
                        // while varchar(50) stays 50 and nvarchar(max) stays -1.
                        int maxChars = typeName is "nvarchar" or "nchar"
                            ? (maxLenEncoded < 0 ? -1 : maxLenEncoded / 2)
                            : (maxLenEncoded < 0 ? -1 : maxLenEncoded);
                        if (typeName is "varchar" or "nvarchar" or "char" or "nchar")
                            lenMap[colName] = maxChars;
                    }

                    // Names match without regard to case through lenMap's comparer. Only DataTable
                    // columns typed as string are kept, each under its ordinal in dt.
                    foreach (DataColumn dtCol in dt.Columns)
                    {
                        if (dtCol.DataType == typeof(string) && lenMap.TryGetValue(dtCol.ColumnName, out var ml))
                            list.Add((dtCol.Ordinal, ml));
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,"SessionID: {Guid} {ClientIp} {StatusCode} {RequestMethod} {RequestPath} User: {UserName} - BulkInsertAsync // Datatable: {DataTable}", guid, ip, 500, method, path, user, dt.TableName);
                return false;
            }

            // The cache is written only after a successful lookup, so after a failure the next
            // call queries again.
            lenPairs = list.ToArray();
            _stringLenCache[cacheKey] = lenPairs;
        }

        // A fresh map keyed by ordinal is built on each call from the cached pairs and handed to
        // the wrapping reader.
        var lenPairsMap = new Dictionary<int, int>();
        foreach (var (ordinal, maxLen) in lenPairs)
            lenPairsMap[ordinal] = maxLen;

        try
        {
            // Conexión dedicada fuera de la transacción ambiental.
            await using var ambientConn = new SqlConnection(cs);
            await ambientConn.OpenAsync().ConfigureAwait(false);

            // TableLock takes a bulk update lock on the destination table. KeepNulls writes DBNull
            // as null instead of applying column defaults.
            var options = SqlBulkCopyOptions.TableLock | SqlBulkCopyOptions.KeepNulls;
            // Null means no external transaction is used. BatchSize sends rows 50,000 at a time,
            // and a BulkCopyTimeout of 0 removes the time limit.
            using var bulk = new SqlBulkCopy(ambientConn, options, null)
            {
                DestinationTableName = tableName,
                BatchSize = 50_000,
                BulkCopyTimeout = 0
            };

            // Columns are mapped by name, so their order in dt need not match the table, but a
            // name the table lacks makes the copy throw.
            foreach (DataColumn c in dt.Columns)
                bulk.ColumnMappings.Add(c.ColumnName, c.ColumnName);

            await using var reader = dt.CreateDataReader();
            using var truncating = new TruncatingDataReader(reader, lenPairsMap);
            await bulk.WriteToServerAsync(truncating).ConfigureAwait(false);

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SessionID: {Guid} {ClientIp} {StatusCode} {RequestMethod} {RequestPath} User: {UserName} - BulkInsertAsync // Datatable: {DataTable}", guid, ip, 500, method, path, user, dt.TableName);
            return false;
        }
    }

    /// <summary>
    /// Runs the same lookup and copy on the caller's open connection and transaction, so the rows
    /// commit or roll back with the caller's work. The cache key uses connection.Database.
    /// </summary>
    public async Task BulkInsertAsync(string tableName, DataTable dt, SqlConnection connection, SqlTransaction transaction)
    {
        var cacheKey = connection.Database + "." + tableName + "|" + string.Join(",", dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName + ":" + c.DataType.Name));

        if (!_stringLenCache.TryGetValue(cacheKey, out var lenPairs))
        {
            var list = new List<(int, int)>();
            var cmd = connection.CreateCommand();
            // SqlClient rejects a command on a connection with a pending local transaction unless
            // the command carries that transaction.
            cmd.Transaction = transaction;
            cmd.CommandText = @"SELECT c.name, t.name AS type_name, c.max_length
FROM sys.columns c
JOIN sys.types t ON t.user_type_id = c.user_type_id
WHERE c.object_id = OBJECT_ID(@tbl);";
            cmd.Parameters.AddWithValue("@tbl", tableName);

            await using (var rdr = await cmd.ExecuteReaderAsync())
            {
                while (await rdr.ReadAsync())
                {
                    var colName = rdr.GetString(0);
                    var typeName = rdr.GetString(1);
                    var maxLenEncoded = rdr.GetInt16(2);
                    int maxChars = typeName is "nvarchar" or "nchar"
                        ? (maxLenEncoded < 0 ? -1 : maxLenEncoded / 2)
                        : (maxLenEncoded < 0 ? -1 : maxLenEncoded);
                    // Unlike the other overload, this one checks the DataTable column while each
                    // metadata row is read, rather than in a separate pass afterwards.
                    if (typeName is "varchar" or "nvarchar" or "char" or "nchar"
                        && dt.Columns.Contains(colName))
                    {
                        var dtCol = dt.Columns[colName];
                        if (dtCol != null && dtCol.DataType == typeof(string))
                            list.Add((dtCol.Ordinal, maxChars));
                    }
                }
            }
            lenPairs = list.ToArray();
            _stringLenCache[cacheKey] = lenPairs;
        }

        var lenMap = new Dictionary<int, int>();
        foreach (var (ordinal, maxLen) in lenPairs) lenMap[ordinal] = maxLen;

        // No TableLock is requested here, unlike the overload that opens its own connection.
        var options = SqlBulkCopyOptions.KeepNulls;
        using var bulk = new SqlBulkCopy(connection, options, transaction)
        {
            DestinationTableName = tableName,
            BatchSize = 50_000,
            BulkCopyTimeout = 0
        };

        foreach (DataColumn c in dt.Columns)
            bulk.ColumnMappings.Add(c.ColumnName, c.ColumnName);

        await using var reader = dt.CreateDataReader();
        using var truncating = new TruncatingDataReader(reader, lenMap);
        await bulk.WriteToServerAsync(truncating);
    }
}
