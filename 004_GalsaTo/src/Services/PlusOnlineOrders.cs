/*
 * Reads and updates product (PLU) records in the point-of-sale database chosen by the request
 * context, using plain ADO.NET queries against PdvPlu. The two read methods fill a DataTable and
 * map it to models through a JSON round trip. One read matches codes by prefix and adds prices, a
 * modifier flag and the sales tax from PdvIva. The other returns online-stock values with optional
 * filters. The edit method changes the stock quantity and the single-character flags at positions
 * 4 and 5 of PdvPlu_Vec and returns the stored result, while any failure in these methods is
 * logged with the session context and reported as null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using GalsaTo.Interfaces;
using GalsaTo.Models;
using ElraTo;
using ElraTo.Interfaces;

namespace GalsaTo.Services;

public class PlusOnlineOrders : IPlusOnlineOrders, Interfaces.PdvData.IPlus
{
    private readonly ILogger<PlusOnlineOrders> _logger;
    private readonly IConfiguration _configuration;
    private readonly PublicVariables _publicVariables;
    /// <summary>
    /// Supplies the per-request connection string and database name, plus the session id, IP and
    /// path written to the logs.
    /// </summary>
    private readonly IContextService _contextService;

    public PlusOnlineOrders(ILogger<PlusOnlineOrders> logger, IConfiguration configuration, PublicVariables publicVariables, IContextService contextService)
    {
        _logger = logger;
        _configuration = configuration;
        _publicVariables = publicVariables;
        _contextService = contextService;
    }

    public async Task<List<Plu_Data>?> ReadPlusAsync(string plu)
    {
        try
        {
            DataTable dt = new DataTable();
            // The base connection string is trimmed to one trailing semicolon and the context's
            // database name is appended, so each call targets the database of the current request.
            string connString = _contextService.MsSqlConn.TrimEnd(';') + ";";
            var dbName = _contextService.PdvDbName;
            connString += "Database=" + dbName;

            // SUBSTRING positions are 1-based. The modifier flag is 1 when PdvPlu_Mod is '1' or
            // when character 26 or 47 of PdvPlu_Vec is '1'. The LEFT JOIN keeps products that have
            // no tax row, and COALESCE reports their tax as 0.
            string sqlCommand = @"SELECT
	RTRIM( [PdvPlu_Cve] ) AS plu,
	RTRIM( [PdvPlu_NomL] ) AS longname,
	RTRIM( [PdvPlu_NomC] ) AS shortname,
	PdvPlu.PdvPlu_Pre1 AS price1,
	CASE
	   WHEN PdvPlu.PdvPlu_Mod = '1' OR SUBSTRING(PdvPlu.PdvPlu_Vec, 26, 1) = '1' OR SUBSTRING(PdvPlu.PdvPlu_Vec, 47, 1) = '1' THEN 1
       ELSE 0
    END AS ismodifier,
	PdvPlu.PdvPlu_Tab AS modifierspreset,
	PdvPlu.PdvPlu_Pre2 AS price2,
	PdvPlu.PdvPlu_Pre3 AS price3,
	PdvPlu.PdvPlu_Pre4 AS price4,
	PdvPlu.PdvPlu_Pre5 AS price5,
	PdvPlu.PdvPlu_Pre6 AS price6,
	PdvPlu.PdvPlu_Pre7 AS price7,
	PdvPlu.PdvPlu_Pre8 AS price8,
	PdvPlu.PdvPlu_Pre9 AS price9,
	COALESCE ( PdvIva.PdvIva_Porc, 0 ) AS salestax
FROM
	dbo.PdvPlu LEFT JOIN dbo.PdvIva ON PdvPlu.PdvPlu_TabIva = PdvIva.PdvIva_Cve
WHERE PdvPlu_Cve Like @plu AND PdvPlu_Cve NOT LIKE '9%';";
            await using (var connection = new SqlConnection(connString))
            {
                await using (var command = new SqlCommand(sqlCommand, connection))
                {
                    command.CommandType = CommandType.Text;
                    using (SqlDataAdapter sda = new SqlDataAdapter(command))
                    {
                        command.Parameters.Add("@plu", SqlDbType.VarChar);
                        // The trailing % turns the argument into a prefix match, so "12" matches
                        // codes such as "12" and "12345". Codes beginning with 9 are always
                        // excluded by the query.
                        command.Parameters["@plu"].Value = plu + "%";
                        await Task.Run(() => sda.Fill(dt));
                    }
                }
            }

            // The column aliases in the query are the names matched to Plu_Data properties during
            // the JSON round trip.
            var result = JsonConvert.DeserializeObject<List<Plu_Data>>(JsonConvert.SerializeObject(dt));
            return result;
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "ReadPlusAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, _contextService.Guid, _contextService.Ip, _contextService.Path);
            return null;
        }
    }

    public async Task<List<PluStockData>?> ReadPluStockAsync(string? pluId, string? onlineinventory, string? soldout)
    {
        try
        {
            DataTable dt = new DataTable();
            string connString = _contextService.MsSqlConn.TrimEnd(';') + ";";
            var dbName = _contextService.PdvDbName;
            connString += "Database=" + dbName;

            // Each filter is optional because a NULL parameter makes its OR branch true. Only
            // five-character codes not starting with 9 are returned. UsesOnlineInventory and
            // IsSoldOut are the characters at positions 4 and 5 of PdvPlu_Vec.
            string sqlCommand = @"SELECT
	RTRIM( [PdvPlu_Cve] ) AS Plu,
	SUBSTRING(PdvPlu_Vec, 4, 1) AS UsesOnlineInventory,
    PdvPlu.PdvPlu_Inv AS OnlineInventory,
    SUBSTRING(PdvPlu.PdvPlu_Vec, 5, 1) AS IsSoldOut
FROM
	PdvPlu
WHERE (@plu IS NULL OR PdvPlu_Cve = @plu) AND PdvPlu_Cve NOT LIKE '9%' AND LEN(PdvPlu_Cve) = 5 AND
      (@onlineinventory IS NULL OR SUBSTRING(PdvPlu_Vec,4,1) = @onlineinventory) AND
      (@soldout IS NULL OR SUBSTRING(PdvPlu_Vec,5,1) = @soldout);";

            await using (var connection = new SqlConnection(connString))
            {
                await using (var command = new SqlCommand(sqlCommand, connection))
                {
                    command.CommandType = CommandType.Text;
                    using (SqlDataAdapter sda = new SqlDataAdapter(command))
                    {
                        // Null arguments are sent as DBNull so that the matching filter in the
                        // query is switched off.
                        command.Parameters.AddWithValue("@plu", pluId ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@onlineinventory", onlineinventory ?? (object)DBNull.Value);
                        command.Parameters.AddWithValue("@soldout", soldout ?? (object)DBNull.Value);
                        await Task.Run(() => sda.Fill(dt));
                    }
                }
            }

            var result = JsonConvert.DeserializeObject<List<PluStockData>>(JsonConvert.SerializeObject(dt));
            return result;
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "ReadPlusAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, _contextService.Guid, _contextService.Ip, _contextService.Path);
            return null;
        }
    }

    public async Task<List<PluStockData>?> EditPluStockAsync(string pluId, PluStockData pluStockData)
    {
        // This stub, holding only the requested code, is what callers get back when nothing is
        // updated or when the UPDATE matches no row.
        var pluStock = new PluStockData { Plu = pluId };
        var pluStocks = new List<PluStockData> { pluStock };

        int? usesOnlineInventory = null;
        int? isSoldOut = null;
        int? onlineInventory = null;
        List<string> updates = new List<string>();
        // The code in the body must equal pluId; a mismatch or a null code returns the stub
        // without touching the database.
        if (pluStockData.Plu != pluId || pluStockData.Plu == null) return pluStocks;
        if (pluStockData.OnlineInventory != null)
        {
            onlineInventory = pluStockData.OnlineInventory;
            updates.Add("PdvPlu_Inv = @onlineInventory");
        }

        if (pluStockData.UsesOnlineInventory != null)
        {
            usesOnlineInventory = pluStockData.UsesOnlineInventory;
        }

        if (pluStockData.IsSoldOut != null)
        {
            isSoldOut = pluStockData.IsSoldOut;
        }

        // STUFF replaces one character at a 1-based position, and nesting sets both flags in one
        // statement. Example: with usesOnlineInventory 1 and isSoldOut 0, a PdvPlu_Vec of
        // "abcdefg" becomes "abc10fg".
        if (usesOnlineInventory != null && isSoldOut != null)
        {
            updates.Add("PdvPlu_Vec = STUFF(STUFF(PdvPlu_Vec, 4, 1, @usesOnlineInventory), 5, 1, @isSoldOut)");
        }
        else if (usesOnlineInventory != null)
        {
            updates.Add("PdvPlu_Vec = STUFF(PdvPlu_Vec, 4, 1, @usesOnlineInventory)");
        }
        else if (isSoldOut != null)
        {
            updates.Add("PdvPlu_Vec = STUFF(PdvPlu_Vec, 5, 1, @isSoldOut)");
        }

        // With neither a quantity nor a flag supplied there is nothing to set, so the stub is
        // returned.
        if (!updates.Any()) return pluStocks;
        string connString = _contextService.MsSqlConn.TrimEnd(';') + ";";
        var dbName = _contextService.PdvDbName;
        if (dbName == null) return null;
        connString += "Database=" + dbName;

        try
        {
            await using var connection = new SqlConnection(connString);
            connection.Open();

            // The OUTPUT clause returns the row as stored after the update, so the response
            // reflects the database rather than echoing the request.
            string sqlCommand = $@"UPDATE PdvPlu
SET {string.Join(", ", updates)}
OUTPUT
    INSERTED.PdvPlu_Cve AS Plu,
    INSERTED.PdvPlu_Inv AS OnlineInventory,
    SUBSTRING(INSERTED.PdvPlu_Vec, 4, 1) AS UsesOnlineInventory,
    SUBSTRING(INSERTED.PdvPlu_Vec, 5, 1) AS IsSoldOut
WHERE PdvPlu_Cve = @plu";
            await using var command = new SqlCommand(sqlCommand, connection);
            command.Parameters.AddWithValue("@plu", pluId);
            if (onlineInventory != null) command.Parameters.AddWithValue("@onlineInventory", onlineInventory);
            if (usesOnlineInventory != null) command.Parameters.AddWithValue("@usesOnlineInventory", usesOnlineInventory);
            if (isSoldOut != null) command.Parameters.AddWithValue("@isSoldOut", isSoldOut);
            await using var reader = await command.ExecuteReaderAsync();
            // Only the first output row is read; when no row has this code, the stub keeps just
            // the requested code.
            if (await reader.ReadAsync())
            {
                pluStock.Plu = reader["Plu"]?.ToString();
                // "as int?" yields null when the column is NULL or not an int. The flag characters
                // are parsed back to integers and become null when they are not digits.
                pluStock.OnlineInventory = reader["OnlineInventory"] as int?;
                pluStock.UsesOnlineInventory = int.TryParse(reader["UsesOnlineInventory"]?.ToString(), out var useOnInvInt) ? useOnInvInt : null;
                pluStock.IsSoldOut = int.TryParse(reader["IsSoldOut"]?.ToString(), out var soldOutInt) ? soldOutInt : null;
            }

            var result = new List<PluStockData> { pluStock };
            return result;
        }
        catch (Exception ex)
        {
            var path = _contextService.Path;
            var guid = _contextService.Guid;
            var ip = _contextService.Ip;
            // The failure is logged with the session id, IP and path taken from the context, and
            // the caller receives null.
            _logger.LogCritical(ex, "EditPluStockAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, guid, ip, path);
            return null;
        }
    }
}
