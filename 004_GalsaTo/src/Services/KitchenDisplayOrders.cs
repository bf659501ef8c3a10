/*
 * Reads and updates kitchen display data in a point-of-sale SQL Server database: display settings
 * from PdvImp, orders with their items from PdvCmc and PdvCmx, and per-item bump state in PdvCmxX.
 * Most database methods first call CheckBDSalesDateAsync, which reads the sales date from PdvPrm
 * row '0001' and caches it in the shared PublicVariables. When that date has changed, it first
 * empties PdvCmxX through IDbOrdersOperations, then asks that service to check or create the
 * database objects. Each call builds its own connection string by appending the database name from
 * the context service. Status changes go through ChangeKdsOrderStatusAsync, which copies the order
 * status onto every item in PdvCmxX, and the update methods then reread the order. Failures are
 * logged as critical with session id, ip and path, and the methods return null or false rather
 * than throwing.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using GalsaTo.Interfaces;
using GalsaTo.Models;
using ElraTo;
using ElraTo.Interfaces;

namespace GalsaTo.Services;

/// <summary>
/// The explicit four-argument interface member below forwards to the public five-argument read, so
/// both interfaces share one implementation.
/// </summary>
public class KitchenDisplayOrders : IKitchenDisplayOrders, Interfaces.Kds.IKitchenDisplayOrders
{
    private readonly ILogger<KitchenDisplayOrders> _logger;
    private readonly IConfiguration _configuration;
    /// <summary>
    /// Shared state: CheckBDSalesDateAsync writes PdvSalesDate here, and
    /// ChangeKdsOrderPluStatusAsync reads it as the sales date stamped on PdvCmxX rows; the PdvCmxX
    /// retry path sets PdvCmxXTableExists to false.
    /// </summary>
    private readonly PublicVariables _publicVariables;
    private readonly IContextService _contextService;
    private readonly IDbOrdersOperations _dbOrdersOperations;
    // Set once ReadKdsOrdersAsync has retried after a PdvCmxX failure, so it retries only once.
    private bool _pdvCmxXRetried;

    public KitchenDisplayOrders(
        ILogger<KitchenDisplayOrders> logger,
        IConfiguration configuration,
        PublicVariables publicVariables,
        IContextService contextService,
        IDbOrdersOperations dbOrdersOperations
    )
    {
        _logger = logger;
        _configuration = configuration;
        _publicVariables = publicVariables;
        _contextService = contextService;
        _dbOrdersOperations = dbOrdersOperations;
    }

    /// <summary>
    /// Returns display settings from PdvImp rows with PdvImp_TipImp = 1: all of them when displayId
    /// is null, or only the matching one. It returns an empty list when the sales-date check fails
    /// or there is no database name, and null on any exception.
    /// </summary>
    public async Task<List<KdsPrinter>> ReadKdsDisplaysAsync(string? displayId)
    {
        List<KdsPrinter> printers = new();

        try
        {
            var bdSdRes = await CheckBDSalesDateAsync();
            if (!bdSdRes)
            {
                return printers;
            }

            // Trimming then appending one ';' leaves exactly one separator before Database=,
            // whether or not the configured string ends in ';'; "Server=x;" and "Server=x" both
            // become "Server=x;Database=<name>".
            var connString = _contextService.MsSqlConn.TrimEnd(';') + ";";
            var pdvDbName = _contextService.PdvDbName;
            if (pdvDbName == null)
            {
                return printers;
            }
            connString += $"Database={pdvDbName}";

            await using var connection = new SqlConnection(connString);
            connection.Open();

            // Format codes 0 to 4 map to 5, 6, 8, 10 and 20, and other codes pass through
            // unchanged. Characters 5 and 6 of PdvImp_Vec are the blink and sound flags. SoundFile
            // keeps only the text after the last backslash of PdvImp_Rec. For 'C:\snd\bell.wav',
            // the reversed text has its first '\' at position 9, so RIGHT takes 8 characters,
            // 'bell.wav'. The leading '\' added by CONCAT means a name with no backslash is
            // returned whole.
            const string query = @"SELECT
  CAST(PdvImp_Cve AS VARCHAR) AS DisplayId,
  RTRIM(PdvImp_Des) AS Description,
  CASE
    WHEN PdvImp_Fmt = 0 THEN 5
    WHEN PdvImp_Fmt = 1 THEN 6
    WHEN PdvImp_Fmt = 2 THEN 8
    WHEN PdvImp_Fmt = 3 THEN 10
    WHEN PdvImp_Fmt = 4 THEN 20
    ELSE PdvImp_Fmt
  END AS ScreenFormat,
  CAST(SUBSTRING(PdvImp_Vec, 5, 1) AS INT) AS EnableBlink,
  CAST(PdvImp_Min AS INT) AS BlinkMinutes,
  CAST(SUBSTRING(PdvImp_Vec, 6, 1) AS INT) AS EnableSound,
  CASE
    WHEN SUBSTRING(PdvImp_Vec, 6, 1) = '1' THEN
    RIGHT(RTRIM(PdvImp_Rec), CHARINDEX('\', REVERSE(CONCAT('\', RTRIM(PdvImp_Rec)))) - 1)
    ELSE NULL
  END AS SoundFile
FROM
  PdvImp
WHERE
  (@displayId IS NULL OR PdvImp_Cve = @displayId) AND PdvImp_TipImp = 1
ORDER BY
  PdvImp_Cve";

            await using var command = new SqlCommand(query, connection);
            // A null id is sent as DBNull, so the '@displayId IS NULL' branch is true and every
            // display row matches.
            command.Parameters.AddWithValue("@displayId", (object?)displayId ?? DBNull.Value);

            await using var reader = await command.ExecuteReaderAsync();
            while (reader.Read())
            {
                printers.Add(new KdsPrinter
                {
                    DisplayId = reader.GetString(reader.GetOrdinal("DisplayId")),
                    Description = reader.GetString(reader.GetOrdinal("Description")),
                    ScreenFormat = reader.GetInt32(reader.GetOrdinal("ScreenFormat")),
                    EnableBlink = reader.GetInt32(reader.GetOrdinal("EnableBlink")),
                    BlinkMinutes = reader.GetInt32(reader.GetOrdinal("BlinkMinutes")),
                    EnableSound = reader.GetInt32(reader.GetOrdinal("EnableSound")),
                    SoundFile = reader.IsDBNull(reader.GetOrdinal("SoundFile")) ? null : reader.GetString(reader.GetOrdinal("SoundFile"))
                });
            }
            return printers;
        }
        catch (Exception ex)
        {
            var path = _contextService.Path;
            var guid = _contextService.Guid;
            var ip = _contextService.Ip;
            _logger.LogCritical(ex, "ReadKdsDisplaysAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, guid, ip, path);
            // Null here is distinct from the empty list returned by the early exits above.
            return null;
        }
    }

    /// <summary>
    /// Each filter left null matches everything. voidValue filters item rows by their void flag:
    /// with '1', orders with no void item vanish entirely; with '0', an order with no items still
    /// appears, because its NULL name falls to the ELSE 0 branch.
    /// </summary>
    public async Task<List<KdsOrderDetail>> ReadKdsOrdersAsync(string? orderid, string? displayId, string? status, string? voidValue, bool? forceAll = null)
    {
        List<KdsOrderDetail> orders = new();
        // forceAll true drops the status filter, so orders of every status are read.
        if (forceAll == true) status = null;

        try
        {
            var bdSdRes = await CheckBDSalesDateAsync();
            if (!bdSdRes)
            {
                return orders;
            }

            var connString = _contextService.MsSqlConn.TrimEnd(';') + ";";
            var pdvDbName = _contextService.PdvDbName;
            if (pdvDbName == null)
            {
                return orders;
            }
            connString += $"Database={pdvDbName}";

            await using var connection = new SqlConnection(connString);
            await connection.OpenAsync();

            // Rows come back one per item and are sorted by order id then item, so the loop below
            // can group them by watching for a change of order id. The LEFT JOINs keep orders that
            // have no items; for those the item columns are NULL. PdvPrm's row '0001' is cross
            // joined so each row carries the current sales date.
            const string query = @"
                SELECT
                    cmc.PdvCmc_Cve AS Orderid,
                    cmc.PdvCmc_Cta AS [Order],
                    cmc.PdvCmc_Pos AS Pos,
                    cmc.PdvCmc_Imp AS DisplayId,
                    CAST(SUBSTRING(PdvImp.PdvImp_Vec, 5, 1) AS INT) AS EnableBlink,
                    CAST(PdvImp.PdvImp_Min AS INT) AS BlinkMinutes,
                    cmc.PdvCmc_Fec AS OrderDateTime,
                    cmc.PdvCmc_FecBor AS BumpDateTime,
                    CAST(cmc.PdvCmc_Sta AS INT) AS Status,
                    cmc.PdvCmc_Hor AS Hour,
                    cmc.PdvCmc_Tip AS SalesType,
                    cmc.PdvCmc_Son1 AS SoundStatus,
                    RIGHT(RTRIM(cmc.PdvCmc_Arc1), CHARINDEX('\', REVERSE(CONCAT('\', RTRIM(cmc.PdvCmc_Arc1)))) - 1) AS SoundFile,
                    RTRIM(cmc.PdvCmc_Emp) AS Employee,
                    RTRIM(cmc.PdvCmc_NomC) AS EmployeeName,
                    PdvPrm.PdvPrm_FecVta AS SalesDate,
                    cmx.PdvCmx_Con AS PluId,
                    RTRIM(cmx.PdvCmx_Plu) AS Plu,
                    RTRIM(cmx.PdvCmx_NomL) AS PluName,
                    cmx.PdvCmx_Can AS PluQty,
                    CASE
                       WHEN LEN(PdvPlu.PdvPlu_Vec) >= 47 AND SUBSTRING(PdvPlu.PdvPlu_Vec, 47, 1) = '1' THEN 1
                       WHEN PdvPlu.PdvPlu_Mod = 1 THEN 1
                       ELSE 0
                    END AS PluIsMod,
                    CASE
                       WHEN cmx.PdvCmx_NomL LIKE '%** CANCELADO **' THEN 1
                       ELSE 0
                    END AS PluIsVoid,
                    CASE
                       WHEN SUBSTRING(PdvPlu.PdvPlu_Vec, 4, 1) = '1' THEN 1
                       ELSE 0
                    END AS PluUsesOnlineInventory,
                    CASE
                       WHEN SUBSTRING(PdvPlu.PdvPlu_Vec, 4, 1) = '1' THEN PdvPlu.PdvPlu_Inv
                       ELSE 0
                    END AS PluOnlineInventory,
                    CASE
                       WHEN SUBSTRING(PdvPlu.PdvPlu_Vec, 5, 1) = '1' THEN 1
                       ELSE 0
                    END AS PluSoldOut,
                    COALESCE (PdvCmxX.PdvCmxX_Sta, 0) AS PluStatus,
                    PdvCmxX.PdvCmxX_BumpCreatedOn AS PluBumpDateTime,
                    PdvCmxX.PdvCmxX_BumpLastUpdateOn AS PluLastBumpDateTime
                FROM PdvCmc cmc
                LEFT JOIN PdvCmx cmx ON cmc.PdvCmc_Cve = cmx.PdvCmx_Cve
                LEFT JOIN PdvPlu ON cmx.PdvCmx_Plu = PdvPlu.PdvPlu_Cve
                LEFT JOIN PdvCmxX ON cmx.PdvCmx_Con = PdvCmxX.PdvCmxX_Con
                LEFT JOIN PdvImp ON cmc.PdvCmc_Imp = PdvImp.PdvImp_Cve,
                PdvPrm
                WHERE (@DisplayId IS NULL OR cmc.PdvCmc_Imp = @DisplayId)
                  AND (@Status IS NULL OR cmc.PdvCmc_Sta = @Status)
                  AND (@orderid IS NULL OR cmc.PdvCmc_Cve = @orderid)
                  AND (@PluIsVoid IS NULL OR (CASE WHEN cmx.PdvCmx_NomL LIKE '%** CANCELADO **' THEN 1 ELSE 0 END) = @PluIsVoid)
                  AND PdvPrm.PdvPrm_Cve = '0001'
                ORDER BY cmc.PdvCmc_Cve, cmx.PdvCmx_Con";
            
            // PluIsMod is 1 when character 47 of PdvPlu_Vec is '1' or PdvPlu_Mod is 1; the LEN
            // check guards shorter strings. An item counts as void when its name ends in '**
            // CANCELADO **'. Characters 4 and 5 give the online-inventory and sold-out flags.
            // PluStatus falls back to 0 when there is no PdvCmxX row, and PdvCmxX is joined on
            // item id alone.
            await using var command = new SqlCommand(query, connection);
            // Each null filter is sent as DBNull so its 'IS NULL' branch in the WHERE clause
            // matches all rows.
            command.Parameters.AddWithValue("@DisplayId", (object?)displayId ?? DBNull.Value);
            command.Parameters.AddWithValue("@Status", (object?)status ?? DBNull.Value);
            command.Parameters.AddWithValue("@orderid", (object?)orderid ?? DBNull.Value);
            command.Parameters.AddWithValue("@PluIsVoid", (object?)voidValue ?? DBNull.Value);

            await using var reader = await command.ExecuteReaderAsync();
            // Holds the order currently being filled. Rows (10,a), (10,b), (11,NULL) yield order
            // 10 with two items and order 11 with an empty Plus list.
            KdsOrderDetail? order = null;

            while (reader.Read())
            {
                // Crear una nueva orden si es diferente a la actual
                var orderId = reader.GetInt32(reader.GetOrdinal("OrderId"));
                if (order == null || order.OrderId != orderId)
                {
                    // Order-level fields come from the first row of each group. IsVoid starts at 0
                    // and is raised by the item rows that follow.
                    order = new KdsOrderDetail
                    {
                        OrderId = orderId,
                        Order = reader.GetString(reader.GetOrdinal("Order")),
                        Pos = reader.GetString(reader.GetOrdinal("Pos")),
                        DisplayId = reader.GetString(reader.GetOrdinal("DisplayId")),
                        EnableBlink = reader.GetInt32(reader.GetOrdinal("EnableBlink")),
                        BlinkMinutes = reader.GetInt32(reader.GetOrdinal("BlinkMinutes")),
                        OrderDateTime = reader.IsDBNull(reader.GetOrdinal("OrderDateTime")) ? null : reader.GetDateTime(reader.GetOrdinal("OrderDateTime")),
                        BumpDateTime = reader.IsDBNull(reader.GetOrdinal("BumpDateTime")) ? null : reader.GetDateTime(reader.GetOrdinal("BumpDateTime")),
                        Status = reader.GetInt32(reader.GetOrdinal("Status")),
                        IsVoid = 0,
                        Hour = reader.GetString(reader.GetOrdinal("Hour")),
                        SalesType = reader.GetInt32(reader.GetOrdinal("SalesType")),
                        SoundStatus = reader.GetInt32(reader.GetOrdinal("SoundStatus")),
                        SoundFile = reader.IsDBNull(reader.GetOrdinal("SoundFile")) ? null : reader.GetString(reader.GetOrdinal("SoundFile")),
                        Employee = reader.GetString(reader.GetOrdinal("Employee")),
                        EmployeeName = reader.GetString(reader.GetOrdinal("EmployeeName")),
                        SalesDate = reader.GetDateTime(reader.GetOrdinal("SalesDate")),
                        Plus = new List<KdsPluDetail>()
                    };

                    // Added once at creation; later rows of the same order change this same object
                    // through the order variable.
                    orders.Add(order); // Añadir la orden a la lista
                }

                // Añadir PLUS a la orden actual solo si existen
                if (!reader.IsDBNull(reader.GetOrdinal("PluId")))
                {
                    // PluSalesDate comes from the sales date cross-joined from PdvPrm, not from
                    // the PdvCmxX row.
                    order.Plus?.Add(new KdsPluDetail
                    {
                        PluId = reader.GetInt32(reader.GetOrdinal("PluId")),
                        Plu = reader.GetString(reader.GetOrdinal("Plu")),
                        PluName = reader.GetString(reader.GetOrdinal("PluName")),
                        PluQty = reader.GetDecimal(reader.GetOrdinal("PluQty")),
                        PluIsMod = reader.GetInt32(reader.GetOrdinal("PluIsMod")),
                        PluIsVoid = reader.GetInt32(reader.GetOrdinal("PluIsVoid")),
                        PluUsesOnlineInventory = reader.GetInt32(reader.GetOrdinal("PluUsesOnlineInventory")),
                        PluOnlineInventory = reader.GetInt32(reader.GetOrdinal("PluOnlineInventory")),
                        PluIsSoldOut = reader.GetInt32(reader.GetOrdinal("PluSoldOut")),
                        PluStatus = reader.GetInt32(reader.GetOrdinal("PluStatus")),
                        PluBumpDateTime = reader.IsDBNull(reader.GetOrdinal("PluBumpDateTime")) ? null : reader.GetDateTime(reader.GetOrdinal("PluBumpDateTime")),
                        PluLastBumpDateTime = reader.IsDBNull(reader.GetOrdinal("PluLastBumpDateTime")) ? null : reader.GetDateTime(reader.GetOrdinal("PluLastBumpDateTime")),
                        PluSalesDate = reader.GetDateTime(reader.GetOrdinal("SalesDate"))
                    });

                    // One void item marks the whole order void, and nothing in the loop sets it
                    // back to 0.
                    if(reader.GetInt32(reader.GetOrdinal("PluIsVoid")) == 1) order.IsVoid = 1;
                } 
            }

            return orders;
        }
        catch (Exception ex)
        {
            // Check if the failure is due to missing PdvCmxX table
            if (ex.Message.Contains("PdvCmxX") && !_pdvCmxXRetried)
            {
                try
                {
                    // The flag is set before the recursive call, so that call cannot retry again.
                    // It is never cleared, so later PdvCmxX failures on this instance go straight
                    // to logging.
                    _pdvCmxXRetried = true;
                    // After marking the table as missing in the shared state, the sales-date check
                    // runs again, which ends in CheckCreateBdPdvAsync. The read is repeated with
                    // the same arguments only when that check returns true.
                    _publicVariables.PdvCmxXTableExists = false;

                    var retry = await CheckBDSalesDateAsync();
                    if (retry)
                    {
                        return await ReadKdsOrdersAsync(orderid, displayId, status, voidValue, forceAll);
                    }
                }
                catch { /* fall through to default logging */ }
            }

            // Reached when the message does not mention PdvCmxX, when a retry was already made, or
            // when the retry check returned false or threw; the original exception is what gets
            // logged.
            var path = _contextService.Path;
            var guid = _contextService.Guid;
            var ip = _contextService.Ip;
            _logger.LogCritical(ex, "GetKdsOrdersAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, guid, ip, path);
            return null;
        }
    }

    /// <summary>
    /// forceAll stays null here, so the status argument filters as given.
    /// </summary>
    Task<List<KdsOrderDetail>> IKitchenDisplayOrders.ReadKdsOrdersAsync(string id, string displayId, string status, string voidValue) => ReadKdsOrdersAsync(id, displayId, status, voidValue);

    /// <summary>
    /// Empties PdvCmxX; returns the rows deleted, or null on error.
    /// </summary>
    public Task<int?> CleanupCmxXAllAsync() => CleanupCmxXAsync("CleanupCmxXAllAsync", "DELETE FROM PdvCmxX;");

    /// <summary>
    /// Deletes the PdvCmxX rows before the last one with NumKds '0'; returns the rows deleted, or
    /// null on error.
    /// </summary>
    public Task<int?> CleanupCmxXLastAsync() => CleanupCmxXAsync("CleanupCmxXLastAsync",
        "DELETE FROM PdvCmxX WHERE PdvCmxX_Con < (SELECT MAX(PdvCmxX_Con) FROM PdvCmxX WHERE PdvCmxX_NumKds = '0');");

    /// <summary>
    /// Shared body of both cleanups: step names the log entry, and the result is the row count from
    /// ExecuteNonQueryAsync, or null on error. Unlike the other methods, it does not run the
    /// sales-date check or test for a null database name first.
    /// </summary>
    private async Task<int?> CleanupCmxXAsync(string step, string sql)
    {
        try
        {
            var connString = _contextService.MsSqlConn.TrimEnd(';') + ";" + $"Database={_contextService.PdvDbName}";
            await using var connection = new SqlConnection(connString);
            await connection.OpenAsync();
            await using var command = new SqlCommand(sql, connection);
            return await command.ExecuteNonQueryAsync();
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "{step} - {ex} -- SessionID: {guid} ip: {ip} path: {path}", step, ex.Message, _contextService.Guid, _contextService.Ip, _contextService.Path);
            return null;
        }
    }

    /// <summary>
    /// Returns an empty list when kdsOrderStatus is null, when orderid is not an integer ("12a" for
    /// example), or when the status change reports false. Otherwise it returns the reread order
    /// with every other filter left null, so all of its items and any status are included.
    /// </summary>
    public async Task<List<KdsOrderDetail>?> UpdateKdsOrdersAsync(string orderid, KdsOrderStatus? kdsOrderStatus)
    {
        List<KdsOrderDetail> orders = new();
        if(kdsOrderStatus == null)
        {
            return orders;
        }
        try
        {
            if (!Int32.TryParse(orderid, out int orderId))
            {
                return orders;
            }
            var res = await ChangeKdsOrderStatusAsync(orderId, kdsOrderStatus.Status);
            if(res)
            {
                // The reread passes orderid as text; it goes to the @orderid parameter of the
                // order query.
                orders = await ReadKdsOrdersAsync(orderid, null, null, null);
            }

            return orders;
        }
        catch (Exception ex)
        {
            var path = _contextService.Path;
            var guid = _contextService.Guid;
            var ip = _contextService.Ip;
            _logger.LogCritical(ex, "UpdateKdsOrdersAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, guid, ip, path);
            return null;
        }
    }

    /// <summary>
    /// Sets the status of one item, keyed by PdvCmx_Con, then rereads the order given by orderid.
    /// orderid is not parsed here, and a non-integer pluId returns an empty list.
    /// </summary>
    public async Task<List<KdsOrderDetail>?> UpdateKdsOrderPluAsync(string orderid, string pluId, KdsOrderStatus? kdsOrderStatus)
    {
        List<KdsOrderDetail> orders = new();
        try
        {
            if (!Int32.TryParse(pluId, out int intPluId))
            {
                return orders;
            }
            List<int> lstPluId = new List<int> { intPluId };
            var res = await ChangeKdsOrderPluStatusAsync(lstPluId, kdsOrderStatus.Status);
            // ChangeKdsOrderPluStatusAsync returns null only on error, so a result of 0 (an empty
            // list, a failed check or no database name) still triggers the reread.
            if (res != null)
            {
                orders = await ReadKdsOrdersAsync(orderid, null, null, null);
            }

            return orders;
        }
        catch (Exception ex)
        {
            var path = _contextService.Path;
            var guid = _contextService.Guid;
            var ip = _contextService.Ip;
            _logger.LogCritical(ex, "UpdateKdsOrderPluAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, guid, ip, path);
            return null;
        }
    }

    /// <summary>
    /// Sets the order's status and stamps PdvCmc_FecBor with local DateTime.Now, then copies the
    /// same status to every item of the order in PdvCmxX. The result is false when the sales-date
    /// check fails, when there is no database name, when the item update returns null, or on any
    /// exception.
    /// </summary>
    public async Task<bool> ChangeKdsOrderStatusAsync(int orderid, int status)
    {
        try
        {
            var bdSdRes = await CheckBDSalesDateAsync();
            if (!bdSdRes)
            {
                return false;
            }

            var connString = _contextService.MsSqlConn.TrimEnd(';') + ";";
            var pdvDbName = _contextService.PdvDbName;
            if (pdvDbName == null)
            {
                return false;
            }
            connString += $"Database={pdvDbName}";

            await using var connection = new SqlConnection(connString);
            connection.Open();

            const string query = "UPDATE PdvCmc SET PdvCmc_Sta = @status, PdvCmc_FecBor = @bumpDateTime WHERE PdvCmc_Cve = @orderid";
            
            await using var cmdUpdateOrders = new SqlCommand(query, connection);
            cmdUpdateOrders.Parameters.AddWithValue("@orderid", orderid);
            cmdUpdateOrders.Parameters.AddWithValue("@status", status);
            cmdUpdateOrders.Parameters.AddWithValue("@bumpDateTime", DateTime.Now);

            var rowsAffected = await cmdUpdateOrders.ExecuteNonQueryAsync();
            
            if (rowsAffected > 0)
            {
                // Agregar Registros a PdvCmxX
                const string selectRelatedCommand = "SELECT PdvCmx_Con FROM PdvCmx WHERE PdvCmx_Cve = @orderid";
                // Collects the PdvCmx_Con of every item in the order; these are the keys used for
                // PdvCmxX rows.
                var lstPluId = new List<int>();
                await using var relatedCommand = new SqlCommand(selectRelatedCommand, connection);
                {
                    using var adapter = new SqlDataAdapter(relatedCommand);
                    relatedCommand.Parameters.AddWithValue("@orderid", orderid);
                    // This reader stays open on this connection, while
                    // ChangeKdsOrderPluStatusAsync opens its own, so the two commands do not share
                    // a connection.
                    await using var relatedReader = await relatedCommand.ExecuteReaderAsync();
                    while (await relatedReader.ReadAsync())
                    {
                        lstPluId.Add(relatedReader.GetInt32(0));
                    }

                    var affectedPlus = await ChangeKdsOrderPluStatusAsync(lstPluId, status);

                    // An order with no items gives an empty list; the item call returns 0 for it,
                    // so the result is still true.
                    return affectedPlus != null;
                }
            }

            return true;
        }
        catch (Exception ex)
        {
            var path = _contextService.Path;
            var guid = _contextService.Guid;
            var ip = _contextService.Ip;
            _logger.LogCritical(ex, "ChangeKdsOrderStatusAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, guid, ip, path);
            return false;
        }
    }

    /// <summary>
    /// Upserts one PdvCmxX row per item id with the given status, keyed by item id and the cached
    /// sales date. It returns 0 for an empty list, a failed sales-date check or no database name,
    /// null on error, and otherwise the MERGE row count.
    /// </summary>
    public async Task<int?> ChangeKdsOrderPluStatusAsync(List<int> lstPluId, int status)
    {
        int rowsAffected = 0;
        try
        {
            if(lstPluId.Count == 0)
            {
                return 0;
            }

            // The ids are ints, so they are written into the SQL directly, and the other columns
            // use shared parameters. For [7, 9] this gives "(7, @sta, @createdon, @lastupdateon,
            // @fecvta), (9, @sta, @createdon, @lastupdateon, @fecvta)".
            string strPluId = string.Join(", ", lstPluId.Select(con => $"({con}, @sta, @createdon, @lastupdateon, @fecvta)"));

            // Matched rows take the new status and last-update time, but BumpCreatedOn keeps its
            // first non-null value. The match includes the sales date, so the same item id on a
            // new sales date inserts a new row.
            string query = $@"MERGE INTO PdvCmxX AS target
USING (VALUES {strPluId}) AS source (PdvCmxX_Con, PdvCmxX_Sta, PdvCmxX_BumpCreatedOn, PdvCmxX_BumpLastUpdateOn, PdvCmxX_PluSalesDate)
ON target.PdvCmxX_Con = source.PdvCmxX_Con AND target.PdvCmxX_PluSalesDate = source.PdvCmxX_PluSalesDate
WHEN MATCHED THEN
    UPDATE SET
        PdvCmxX_Sta = source.PdvCmxX_Sta,
        PdvCmxX_BumpCreatedOn = CASE
                                  WHEN target.PdvCmxX_BumpCreatedOn IS NULL THEN source.PdvCmxX_BumpCreatedOn
                                  ELSE target.PdvCmxX_BumpCreatedOn
                                END,
        PdvCmxX_BumpLastUpdateOn = source.PdvCmxX_BumpLastUpdateOn,
        PdvCmxX_PluSalesDate = source.PdvCmxX_PluSalesDate
WHEN NOT MATCHED THEN
    INSERT (PdvCmxX_Con, PdvCmxX_Sta, PdvCmxX_BumpCreatedOn, PdvCmxX_BumpLastUpdateOn, PdvCmxX_PluSalesDate)
    VALUES (source.PdvCmxX_Con, source.PdvCmxX_Sta, source.PdvCmxX_BumpCreatedOn, source.PdvCmxX_BumpLastUpdateOn, source.PdvCmxX_PluSalesDate);";

            // The check runs before PdvSalesDate is read for @fecvta, so the parameter carries the
            // date just refreshed from PdvPrm.
            var bdSdRes = await CheckBDSalesDateAsync();
            if (!bdSdRes)
            {
                return 0;
            }

            var connString = _contextService.MsSqlConn.TrimEnd(';') + ";";
            var pdvDbName = _contextService.PdvDbName;
            if (pdvDbName == null)
            {
                return 0;
            }
            connString += $"Database={pdvDbName}";

            await using var connection = new SqlConnection(connString);
            await connection.OpenAsync();

            await using var cmdAffectedPlus = new SqlCommand(query, connection);
            cmdAffectedPlus.Parameters.AddWithValue("@sta", status);
            cmdAffectedPlus.Parameters.AddWithValue("@createdon", DateTime.Now);
            cmdAffectedPlus.Parameters.AddWithValue("@lastupdateon", DateTime.Now);
            cmdAffectedPlus.Parameters.AddWithValue("@fecvta", _publicVariables.PdvSalesDate);

            rowsAffected = await cmdAffectedPlus.ExecuteNonQueryAsync();
        }
        catch (Exception ex)
        {
            var path = _contextService.Path;
            var guid = _contextService.Guid;
            var ip = _contextService.Ip;
            _logger.LogCritical(ex, "ChangeKdsOrderPluStatusAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, guid, ip, path);
            return null;
        }

        return rowsAffected;
    }
    /// <summary>
    /// Returns false when there is no database name or on any exception. Otherwise the result comes
    /// from CheckCreateBdPdvAsync, which also runs when the stored date is missing.
    /// </summary>
    public async Task<bool> CheckBDSalesDateAsync()
    {
        try
        {
            var connString = _contextService.MsSqlConn.TrimEnd(';') + ";";
            var pdvDbName = _contextService.PdvDbName;
            if (pdvDbName == null)
            {
                return false;
            }
            connString += $"Database={pdvDbName}";

            await using var connection = new SqlConnection(connString);
            await connection.OpenAsync();

            const string sql = "SELECT PdvPrm_FecVta FROM PdvPrm WHERE PdvPrm_Cve = '0001';";
            await using var command = new SqlCommand(sql, connection);
            var result = await command.ExecuteScalarAsync();

            // Both a missing row (ExecuteScalarAsync gives null) and a NULL column end up as null,
            // which skips the truncate and leaves the cached date unchanged.
            DateTime? pdvPrmFecVta = result == DBNull.Value ? null : (DateTime?)result;
            if (!pdvPrmFecVta.HasValue)
            {
                return await _dbOrdersOperations.CheckCreateBdPdvAsync();
            }

            // A sales date that differs from the cached one empties PdvCmxX before the new date is
            // cached, so bump rows from the previous date are dropped.
            if (pdvPrmFecVta != _publicVariables.PdvSalesDate)
            {
                await _dbOrdersOperations.TruncatePdvCmxXAsync();
            }

            _publicVariables.PdvSalesDate = pdvPrmFecVta;
            return await _dbOrdersOperations.CheckCreateBdPdvAsync();
        }
        catch (Exception ex)
        {
            var path = _contextService.Path;
            var guid = _contextService.Guid;
            var ip = _contextService.Ip;
            _logger.LogCritical(ex, "CheckBDSalesDateAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, guid, ip, path);
            return false;
        }
    }

}
