using Microsoft.Data.SqlClient;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using GalsaTo.Classes;
using GalsaTo.Interfaces;
using ElraTo;
using ElraTo.Interfaces;

namespace GalsaTo.Services;

/// <summary>
/// Database setup used at startup and before KDS reads and writes: the orders database (OrdersDbName)
/// and the PdvCmxX item-status table in PdvDbName.
/// </summary>
public class DbOrdersOperations(ILogger<DbOrdersOperations> logger, PublicVariables publicVariables, IContextService contextService) : IDbOrdersOperations, Interfaces.OnlineOrders.IDbOrdersOperations
{
    private readonly ILogger<DbOrdersOperations> _logger = logger;
    private readonly PublicVariables _publicVariables = publicVariables;
    private readonly IContextService _contextService = contextService;

    /// <summary>
    /// Creates the orders database and its missing tables, the id-list type, the synonyms of the PDV
    /// tables that the void outbox reads, and the stored procedures of SqlBodies.
    /// </summary>
    public async Task<bool> CheckCreateBdOrdersAsync()
    {
        try
        {
            var ordersDbName = _publicVariables.OrdersDbName ?? "BDOrders_Pdv";
            // The database is created first because OpenAsync connects to it by name.
            await DbSchema.EnsureDatabaseAsync(MsSqlConn(), ordersDbName);
            await using var connection = await DbSchema.OpenAsync(MsSqlConn(), ordersDbName);
            // The order is tables, then the id-list type, then the synonyms, then the procedures
            // that use them.
            await DbSchema.EnsureTablesAsync(connection, OrdersTables);
            // The id column is the primary key, so a list passed with the same id twice is
            // rejected.
            await DbSchema.EnsureObjectAsync(connection, "SELECT TYPE_ID(@name);", "dbo.bigintidlist", "CREATE TYPE dbo.bigintidlist AS TABLE (id BIGINT NOT NULL PRIMARY KEY);");
            foreach (var synonym in new[] { "pdvcdx", "pdvmca", "pdvemp" })
            {
                // A closing bracket in the PDV database name is doubled so the name stays one
                // bracketed identifier. For example, BD]x becomes [BD]]x].
                await DbSchema.EnsureObjectAsync(connection, "SELECT OBJECT_ID(@name);", "dbo." + synonym,
                    $"CREATE SYNONYM dbo.{synonym} FOR [{PdvDbName().Replace("]", "]]")}].dbo.{synonym};");
            }

            foreach (var body in new[]
            {
                SqlBodies.AlterPdvCdxVoidOutboxEnqueueFromPdvCdx, SqlBodies.AlterPdvCdxVoidOutbox, SqlBodies.AlterPdvCdxVoidOutboxPick,
                SqlBodies.AlterPdvCdxVoidOutboxMarkSent, SqlBodies.AlterPdvCdxVoidOutboxMarkFailed, SqlBodies.AlterPdvOrderPaymentsUpsert,
                SqlBodies.AlterPdvOrderPaymentPayloadsLog, SqlBodies.AlterPdvOrderPaymentPayloadsLinkPayment
            })
            {
                // A leading ALTER PROCEDURE, in any case and after any whitespace, becomes CREATE
                // OR ALTER PROCEDURE, so each body runs whether or not the procedure exists. A
                // body that starts any other way runs unchanged. Each body is sent as its own
                // command, which CREATE OR ALTER needs because it must start its batch.
                await DbSchema.ExecuteAsync(connection, Regex.Replace(body, @"^\s*alter\s+procedure", "CREATE OR ALTER PROCEDURE", RegexOptions.IgnoreCase));
            }

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "CheckCreateBdOrdersAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, _contextService.Guid, _contextService.Ip, _contextService.Path);
            return false;
        }
    }

    /// <summary>
    /// Tables of the orders database, with the columns its queries and stored procedures use.
    /// </summary>
    private static readonly (string, string)[] OrdersTables =
    [
        ("localorders", "CREATE TABLE dbo.localorders (id BIGINT IDENTITY(1,1) PRIMARY KEY, production BIT NULL, [order] NVARCHAR(40) NULL, " +
            "requestid NVARCHAR(60) NULL, total DECIMAL(18,4) NULL, clientid NVARCHAR(20) NULL, [server] NVARCHAR(10) NULL, " +
            "requestdate DATETIME NOT NULL DEFAULT GETDATE(), orderstatus INT NOT NULL DEFAULT 0, accepteddate DATETIME NULL, " +
            "requestbody NVARCHAR(MAX) NULL, newrequestbody NVARCHAR(MAX) NULL);"),
        ("orderlog", "CREATE TABLE dbo.orderlog (id BIGINT IDENTITY(1,1) PRIMARY KEY, [timestamp] DATETIME NOT NULL DEFAULT GETDATE(), " +
            "production INT NULL, [order] NVARCHAR(40) NULL, ordertype NVARCHAR(60) NULL, folio NVARCHAR(40) NULL, endpoint NVARCHAR(400) NULL, " +
            "requestid NVARCHAR(100) NULL, clientip NVARCHAR(64) NULL, requestbody NVARCHAR(MAX) NULL, statuscode INT NULL, " +
            "responsebody NVARCHAR(MAX) NULL, responsetimestamp DATETIME NULL);"),
        ("ordertype", "CREATE TABLE dbo.ordertype (id INT NOT NULL PRIMARY KEY, description NVARCHAR(60) NULL);"),
        ("delaytrafficlight", "CREATE TABLE dbo.delaytrafficlight (state INT NOT NULL PRIMARY KEY, state_description NVARCHAR(60) NULL, " +
            "range_min NVARCHAR(20) NULL, range_max NVARCHAR(20) NULL, color NVARCHAR(20) NULL);"),
        ("pdvcdxvoidoutbox", "CREATE TABLE dbo.pdvcdxvoidoutbox (outboxid BIGINT IDENTITY(1,1) PRIMARY KEY, keyhash CHAR(64) NOT NULL UNIQUE, " +
            "pdvcdxcve INT NULL, pdvcdxptr INT NULL, pdvcdxcta NVARCHAR(50) NULL, pdvcdxcan DECIMAL(18,4) NULL, pdvcdxuni DECIMAL(18,4) NULL, " +
            "pdvcdxsub DECIMAL(18,4) NULL, pdvcdxvod NVARCHAR(2) NULL, pdvcdxgtecanc NVARCHAR(50) NULL, pdvcdxord NVARCHAR(50) NULL, " +
            "pdvcdxhorcanc NVARCHAR(50) NULL, pdvcdxplu NVARCHAR(50) NULL, pdvcdxiva DECIMAL(18,4) NULL, pdvcdxmca NVARCHAR(50) NULL, " +
            "pdvcdxmcades NVARCHAR(255) NULL, pdvcdxnoml NVARCHAR(255) NULL, pdvcdxordname NVARCHAR(255) NULL, pdvcdxgtecancname NVARCHAR(255) NULL, " +
            "outboxstatus INT NOT NULL DEFAULT 0, attemptcount INT NOT NULL DEFAULT 0, lasterror NVARCHAR(1000) NULL, " +
            "retryafterutc DATETIME2 NULL, sentutc DATETIME2 NULL);"),
        ("pdvorderpayments", "CREATE TABLE dbo.pdvorderpayments (paymentid BIGINT IDENTITY(1,1) PRIMARY KEY, pointer INT NOT NULL, folio INT NULL, " +
            "salesdate DATE NOT NULL, [order] NVARCHAR(64) NOT NULL, terminal NVARCHAR(8) NULL, cashier NVARCHAR(64) NULL, " +
            "paymentmethodplu NVARCHAR(64) NOT NULL, amount DECIMAL(18,2) NOT NULL, tipamount DECIMAL(18,2) NOT NULL DEFAULT 0, currency CHAR(3) NULL, " +
            "ispartialpayment BIT NOT NULL DEFAULT 0, externalpaymenttransactionid NVARCHAR(128) NOT NULL, gateway NVARCHAR(32) NOT NULL, " +
            "gatewayreceipt NVARCHAR(1024) NULL, gatewaysignature NVARCHAR(256) NULL, gatewaymetadatajson NVARCHAR(MAX) NULL, " +
            "operationutc DATETIME2 NOT NULL DEFAULT SYSUTCDATETIME(), totalamount AS (amount + tipamount), isproduction BIT NOT NULL DEFAULT 0, " +
            "UNIQUE (gateway, externalpaymenttransactionid, isproduction)); " +
            "CREATE UNIQUE INDEX ux_pdvorderpayments_folio ON dbo.pdvorderpayments (folio, salesdate, isproduction) WHERE folio IS NOT NULL;"),
        ("pdvorderpaymentpayloads", "CREATE TABLE dbo.pdvorderpaymentpayloads (payloadid BIGINT IDENTITY(1,1) PRIMARY KEY, paymentid BIGINT NULL, " +
            "gateway NVARCHAR(32) NOT NULL, externalpaymenttransactionid NVARCHAR(128) NOT NULL, direction NVARCHAR(16) NOT NULL, event NVARCHAR(64) NULL, " +
            "operationutc DATETIME2 NOT NULL DEFAULT SYSUTCDATETIME(), payload NVARCHAR(MAX) NOT NULL, payloadhash VARBINARY(32) NOT NULL, " +
            "payloadbytes AS (DATALENGTH(payload)), isproduction BIT NOT NULL DEFAULT 0);")
    ];

    /// <summary>
    /// Creates PdvCmxX when it is missing; true once the table answers a count.
    /// </summary>
    public async Task<bool> CheckCreateBdPdvAsync()
    {
        // The flag lives in PublicVariables and is set only below, from a successful count. Once
        // it is true, the table is not checked again.
        if (_publicVariables.PdvCmxXTableExists)
        {
            return true;
        }

        try
        {
            await using var connection = new SqlConnection(PdvConnectionString());
            await connection.OpenAsync();
            // Any SqlException in the count reads as a missing table. If the table does exist, the
            // CREATE then fails and the catch returns false.
            if (await CountPdvCmxXAsync(connection) == null)
            {
                await using var create = new SqlCommand(
                    "CREATE TABLE dbo.PdvCmxX (PdvCmxX_Con INT NOT NULL, PdvCmxX_Sta INT NULL, PdvCmxX_NumKds VARCHAR(10) NULL, " +
                    "PdvCmxX_BumpCreatedOn DATETIME NULL, PdvCmxX_BumpLastUpdateOn DATETIME NULL, PdvCmxX_PluSalesDate DATETIME NULL);",
                    connection);
                await create.ExecuteNonQueryAsync();
            }

            // Counting again confirms the table is there before the flag is stored.
            _publicVariables.PdvCmxXTableExists = await CountPdvCmxXAsync(connection) != null;
            return _publicVariables.PdvCmxXTableExists;
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "CheckCreateBdPdvAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, _contextService.Guid, _contextService.Ip, _contextService.Path);
            return false;
        }
    }

    /// <summary>
    /// Empties PdvCmxX at the start of a new sales day.
    /// </summary>
    public async Task<bool> TruncatePdvCmxXAsync()
    {
        try
        {
            await using var connection = new SqlConnection(PdvConnectionString());
            await connection.OpenAsync();
            // The table has to exist. If it is missing, the error is logged and false is returned,
            // so CheckCreateBdPdvAsync has to run first.
            await using var command = new SqlCommand("TRUNCATE TABLE dbo.PdvCmxX;", connection);
            await command.ExecuteNonQueryAsync();
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "TruncatePdvCmxXAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, _contextService.Guid, _contextService.Ip, _contextService.Path);
            return false;
        }
    }

    /// <summary>
    /// Row count of PdvCmxX, or null when the table is missing.
    /// </summary>
    private static async Task<object?> CountPdvCmxXAsync(SqlConnection connection)
    {
        try
        {
            await using var count = new SqlCommand("SELECT COUNT(*) FROM dbo.PdvCmxX;", connection);
            var rows = await count.ExecuteScalarAsync();
            return rows == DBNull.Value ? null : rows;
        }
        catch (SqlException)
        {
            return null;
        }
    }

    /// <summary>
    /// Trailing semicolons are trimmed so exactly one separates the parts. For example, "Server=s;"
    /// gives "Server=s;Database=BDPdv".
    /// </summary>
    private string PdvConnectionString() => MsSqlConn().TrimEnd(';') + ";" + $"Database={PdvDbName()}";

    /// <summary>
    /// The request context when one was set, else the settings (startup runs without a request).
    /// </summary>
    private string MsSqlConn() => _contextService.MsSqlConn ?? _publicVariables.MsSqlConnectionString;

    /// <summary>
    /// The request context wins, then the settings, then BDPdv.
    /// </summary>
    private string PdvDbName() => _contextService.PdvDbName ?? _publicVariables.PdvDbName ?? "BDPdv";
}
