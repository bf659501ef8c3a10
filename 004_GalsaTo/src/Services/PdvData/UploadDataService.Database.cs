/*
 * Prepares the point-of-sale sales database on SQL Server and checks that it is reachable.
 * CheckDatabaseSchemaAsync opens one connection to the sales database and runs a fixed sequence of
 * guarded DDL statements on a single reused command: the vwPlu view, missing columns, indexes, the
 * rebuilt Numeros table, the datahashes table and the ope* tables. CheckDatabaseExists only tries
 * to open a database by name. RestoreBdAsync and CreateBdPdvVentasAsync both go through
 * ExecuteOnServerAsync, which connects without choosing a database so that it can act on one that
 * may not exist yet. Every public method logs its own exception and reports failure as false
 * instead of throwing.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using GalsaTo.Interfaces.PdvData;
using GalsaTo.Models;
using Microsoft.Data.SqlClient;
using System.Security.Cryptography;
using System.Threading;
using System;
using System.Text.Json;
using Newtonsoft.Json.Linq;
using System.Text.Json.Nodes;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Runtime.ExceptionServices;

namespace GalsaTo.Services.PdvData
{
    /// <summary>
    /// Servicio encargado de la subida de datos desde las tablas de la base de datos MSSQL full.
    /// </summary>
    public partial class UploadDataService : IUploadDataService
    {
        #region IUploadDataService Implementation

        /// <summary>
        /// Verifica y actualiza el schema de la base de ventas del PDV: crea la vista vwPlu si
        /// no existe, agrega columnas faltantes, índices y tablas auxiliares.
        /// Devuelve false si algún paso falla.
        /// </summary>
        public async Task<bool> CheckDatabaseSchemaAsync()
        {
            // Every failure, including cancellation when the three-minute token fires, lands in
            // the catch below and turns into a false result.
            try
            {
                // The token is passed to the open, the view check and the view creation; the later
                // ExecuteNonQueryAsync calls do not take it and are limited only by
                // CommandTimeout.
                using var cts = new CancellationTokenSource(TimeSpan.FromMinutes(3));
                var ct = cts.Token;

                // Get connection string
                var connectionString = _configuration["ConnectionStrings:MSSqlConnection"]?.TrimEnd(';') + ";";
                // This default must match the one in CreateBdPdvVentasAsync so that the database
                // that gets created is the one that gets upgraded.
                var dbName = _configuration["PdvSalesDbName"] ?? "BDPdv_Ventas";
                // The configured string is trimmed of trailing semicolons and gets exactly one
                // semicolon before Database is appended. For example, "Server=x;" becomes
                // "Server=x;Database=BDPdv_Ventas". A missing setting leaves
                // ";Database=BDPdv_Ventas".
                connectionString += $"Database={dbName}";

                // Creates the vwPlu view if it doesn't exist
                string viewName = "vwPlu";

                // A single open connection serves every statement below, so all of them run
                // against the same database in order.
                await using var dbConnection = new SqlConnection(connectionString);
                await dbConnection.OpenAsync(ct);

                // This command object is reused for every later step by swapping CommandText, so
                // it keeps StartupSqlCommandTimeoutSeconds as its timeout throughout.
                await using var command = new SqlCommand(
                    "SELECT COUNT(*) FROM INFORMATION_SCHEMA.VIEWS WHERE TABLE_NAME = @ViewName",
                    dbConnection)
                { CommandTimeout = StartupSqlCommandTimeoutSeconds };

                // The view name goes in as a parameter for the existence query. It is interpolated
                // only into the CREATE VIEW text, where identifiers cannot be parameters.
                command.Parameters.AddWithValue("@ViewName", viewName);
                // COUNT(*) returns a single number, and Convert.ToInt32 of 0 means the view is
                // absent. An existing view is left as it is, even if its definition differs from
                // the script.
                var result = await command.ExecuteScalarAsync(ct);

                // Si no existe el view, tenemos que crearlo
                if (Convert.ToInt32(result) == 0)
                {
                    // The view joins each pdvplu row to its pdvtbt description by pdvplu_tab. The
                    // LEFT JOIN keeps rows that have no match and gives them a NULL aTabDes. SQL
                    // Server allows ORDER BY inside a view only together with TOP, hence TOP (100)
                    // PERCENT. The aLen column is the character length of the key.
                    var createViewScript =
                    $@"CREATE VIEW [dbo].[{viewName}] AS
SELECT        TOP (100) PERCENT dbo.pdvplu.pdvplu_cve AS aCve, dbo.pdvplu.pdvplu_noml AS aNomL,
              dbo.pdvplu.pdvplu_nomc AS aNomC, dbo.pdvplu.pdvplu_tab AS aTab, dbo.pdvtbt.pdvtbt_des AS aTabDes,
              dbo.pdvplu.pdvplu_mod AS aMod, dbo.pdvplu.pdvplu_pre1 AS aPre1, dbo.pdvplu.pdvplu_pre2 AS aPre2,
              dbo.pdvplu.pdvplu_pre3 AS aPre3, dbo.pdvplu.pdvplu_pre4 AS aPre4, dbo.pdvplu.pdvplu_pre5 AS aPre5,
              dbo.pdvplu.pdvplu_pre6 AS aPre6, dbo.pdvplu.pdvplu_pre7 AS aPre7, dbo.pdvplu.pdvplu_pre8 AS aPre8,
              dbo.pdvplu.pdvplu_pre9 AS aPre9, LEN(dbo.pdvplu.pdvplu_cve) AS aLen, dbo.pdvplu.pdvplu_vec AS aVec,
              dbo.pdvplu.pdvplu_inv AS aInv, dbo.pdvplu.pdvplu_tabiva AS aTabIva, dbo.pdvplu.pdvplu_prk1 AS aPrk1,
              dbo.pdvplu.pdvplu_prk2 AS aPrk2, dbo.pdvplu.pdvplu_prk3 AS aPrk3, dbo.pdvplu.pdvplu_prk4 AS aPrk4,
              dbo.pdvplu.pdvplu_prk5 AS aPrk5, dbo.pdvplu.pdvplu_prk6 AS aPrk6, dbo.pdvplu.pdvplu_prk7 AS aPrk7,
              dbo.pdvplu.pdvplu_prk8 AS aPrk8, dbo.pdvplu.pdvplu_prk9 AS aPrk9, dbo.pdvplu.pdvplu_img AS aImg,
              dbo.pdvplu.pdvplu_canplu AS aCan, dbo.pdvplu.pdvplu_txtplu AS aTxtPlu
FROM dbo.pdvplu
LEFT OUTER JOIN dbo.pdvtbt ON dbo.pdvplu.pdvplu_tab = dbo.pdvtbt.pdvtbt_cve
ORDER BY aCve;";

                    // CREATE VIEW must be the only statement in its batch, so it runs as its own
                    // command rather than being merged into the script below.
                    await using var cmd = new SqlCommand(createViewScript, dbConnection)
                    { CommandTimeout = StartupSqlCommandTimeoutSeconds };
                    // This runs only on the first startup against a database that lacks the view.
                    await cmd.ExecuteNonQueryAsync(ct);
                }

                // pdvprm.pdvprm_svrpdvc — ruta carpeta PDV (data tables lado PDV).
                string alterPdvprmScript = @"IF NOT EXISTS (
    SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
    WHERE TABLE_NAME = 'pdvprm' AND COLUMN_NAME = 'pdvprm_svrpdvc'
)
BEGIN
    ALTER TABLE pdvprm
    ADD pdvprm_svrpdvc VARCHAR(80) NULL;
END";

                // The IF NOT EXISTS guard on INFORMATION_SCHEMA.COLUMNS makes a rerun a no-op once
                // the column exists.
                command.CommandText = alterPdvprmScript;
                await command.ExecuteNonQueryAsync();

                // 1 columna por ALTER.
                string[] pluAltersAnalyticsColumns = new[]
                {
                    "pdvplu_adi1", "pdvplu_adi2", "pdvplu_adi3", "pdvplu_adi4", "pdvplu_adi5",
                    "pdvplu_adi6", "pdvplu_adi7", "pdvplu_adi8", "pdvplu_adi9"
                };

                // Each of the nine analytics columns gets its own guarded ALTER. On a partly
                // upgraded table, only the missing ones are added, each as nullable DECIMAL(18,2),
                // so existing rows get NULL.
                foreach (var column in pluAltersAnalyticsColumns)
                {
                    // The column name is interpolated straight into the SQL. The values come only
                    // from the constant array above.
                    alterPdvprmScript = $@"
IF NOT EXISTS (
    SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
    WHERE TABLE_NAME = 'pdvplu' AND COLUMN_NAME = '{column}'
)
BEGIN
    ALTER TABLE pdvplu
    ADD {column} DECIMAL(18,2) NULL;
END
";
                    // The same command object is reused, so the earlier CommandText is simply
                    // replaced.
                    command.CommandText = alterPdvprmScript;
                    await command.ExecuteNonQueryAsync();
                }

                // Índice en pdvcta(pdvcta_fol) para acelerar búsquedas por folio sin full scan.
                // Idempotente.
                string createIndexScript = @"IF NOT EXISTS (
    SELECT 1
    FROM sys.indexes
    WHERE object_id = OBJECT_ID('dbo.pdvcta')
      AND name = 'IX_pdvcta_fol'
)
BEGIN
    CREATE NONCLUSTERED INDEX IX_pdvcta_fol ON [dbo].[pdvcta]([pdvcta_fol]);
END";
                // The guard looks up the index by name on dbo.pdvcta. An index with a different
                // name on the same column would not stop this one from being created.
                command.CommandText = createIndexScript;
                await command.ExecuteNonQueryAsync();

                // Recreate the Numeros helper table: DROP + CREATE + repopulate 1..999999.
                // Idempotent — rebuilds the table every startup.
                string recreateNumerosScript = @"IF OBJECT_ID('dbo.Numeros', 'U') IS NOT NULL
    DROP TABLE dbo.Numeros;

CREATE TABLE dbo.Numeros (
    Numero BIGINT PRIMARY KEY
);

WITH Tally AS (
    SELECT ROW_NUMBER() OVER (ORDER BY (SELECT NULL)) AS Numero
    FROM sys.all_objects a
    CROSS JOIN sys.all_objects b
)
INSERT INTO dbo.Numeros (Numero)
SELECT Numero
FROM Tally
WHERE Numero <= 999999;";
                // Unlike the guarded steps, this one drops and refills dbo.Numeros on every call,
                // so any rows added by other code are lost. The cost of inserting up to 999999
                // rows is paid at every startup. The cross join of sys.all_objects with itself
                // supplies the rows, and the WHERE clause caps the count at 999999.
                command.CommandText = recreateNumerosScript;
                await command.ExecuteNonQueryAsync();

                // dbo.datahashes — tabla de hashes por cliente, sitio, fecha de venta y tabla.
                string datahashesScript = @"IF NOT EXISTS (
    SELECT 1
    FROM sys.tables
    WHERE name = 'datahashes' AND schema_id = SCHEMA_ID('dbo')
)
BEGIN
    CREATE TABLE dbo.datahashes
    (
        [client]       INT            NOT NULL,
        [site]         INT            NOT NULL,
        [salesdate]    DATE           NOT NULL,
        [tablename]    VARCHAR(64)    NOT NULL,
        [hash]         VARCHAR(64)    NOT NULL,
        [hashtime]     FLOAT(53)      NULL,
        [rowcount]     INT            NULL,
        [databytesize] BIGINT         NULL,
        [updatetime]   DATETIME2(7)   NOT NULL
            CONSTRAINT DF_datahashes_updatetime DEFAULT SYSUTCDATETIME(),
        [syncstatus]   SMALLINT       NULL
            CONSTRAINT DF_datahashes_syncstatus DEFAULT (0),
        CONSTRAINT PK_datahashes PRIMARY KEY CLUSTERED
        (
            [client], [site], [salesdate], [tablename]
        )
    );
END;";

                // The primary key (client, site, salesdate, tablename) allows one hash row per
                // table, per sales day, per site, per client. updatetime defaults to the UTC time
                // at insert and syncstatus defaults to 0.
                command.CommandText = datahashesScript;
                await command.ExecuteNonQueryAsync();

                // Nonclustered index over (client, site, salesdate). Included columns let
                // queries stay on the index without a PK lookup.
                string datahashesIndexScript = @"IF NOT EXISTS (
    SELECT 1
    FROM sys.indexes i
    JOIN sys.tables t ON t.object_id = i.object_id
    WHERE i.name = 'IX_datahashes_client_site_date'
      AND t.name = 'datahashes'
      AND t.schema_id = SCHEMA_ID('dbo')
)
BEGIN
    CREATE NONCLUSTERED INDEX IX_datahashes_client_site_date
    ON dbo.datahashes ([client], [site], [salesdate])
    INCLUDE ([tablename], [rowcount], [databytesize], [updatetime], [syncstatus]);
END;";

                // The guard joins sys.tables so that it matches the index name only on
                // dbo.datahashes. The INCLUDE list holds every non-key column except hash and
                // hashtime.
                command.CommandText = datahashesIndexScript;
                await command.ExecuteNonQueryAsync();

                // pdvemp.pdvemp_deviceid
                string alterEmpScript = @"IF NOT EXISTS (
    SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
    WHERE TABLE_NAME = 'pdvemp' AND COLUMN_NAME = 'pdvemp_deviceid'
)
BEGIN
    ALTER TABLE pdvemp
    ADD pdvemp_deviceid VARCHAR(255) NULL;
END";

                // Adds a nullable device id to pdvemp. Existing rows get NULL.
                command.CommandText = alterEmpScript;
                await command.ExecuteNonQueryAsync();

                // pdvsku.pdvsku_pret
                string alterSkuScript = @"IF NOT EXISTS (
    SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS
    WHERE TABLE_NAME = 'pdvsku' AND COLUMN_NAME = 'pdvsku_pret'
)
BEGIN
    ALTER TABLE pdvsku
    ADD pdvsku_pret DECIMAL(18,2) NULL;
END";

                // Adds a nullable pdvsku_pret with the same precision as the pdvplu analytics
                // columns.
                command.CommandText = alterSkuScript;
                await command.ExecuteNonQueryAsync();

                // Create opebas, opecdx, operec, opestk, opegpo and opeins (and their indexes) if they don't exist
                string createOpebasScript = @"IF OBJECT_ID('dbo.opebas', 'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[opebas]
    (
        [opebas_uploaddate] DATETIME2(7) DEFAULT GETDATE() NULL,
        [opebas_status] INT DEFAULT 0 NULL,
        [opebas_cve] VARCHAR(6) NOT NULL,
        [opebas_des] VARCHAR(80) NULL,
        [opebas_uni] VARCHAR(8) NULL,
        [opebas_gpo] VARCHAR(3) NULL,
        [opebas_sel] VARCHAR(100) NULL,
        [opebas_img] VARCHAR(60) NULL,
        [opebas_pre] VARCHAR(MAX) NULL,
        [opebas_cto] DECIMAL(18,4) NULL,
        [opebas_fil] VARCHAR(1) NULL,
        [opebas_fr] DECIMAL(18,4) NULL
    );
END

IF NOT EXISTS (
    SELECT 1
    FROM sys.indexes
    WHERE object_id = OBJECT_ID('dbo.opebas')
      AND name = 'ClusteredIndex_opebas_cve'
)
BEGIN
    CREATE CLUSTERED INDEX [ClusteredIndex_opebas_cve]
    ON [dbo].[opebas] ([opebas_cve] ASC);
END

IF NOT EXISTS (
    SELECT 1
    FROM sys.indexes
    WHERE object_id = OBJECT_ID('dbo.opebas')
      AND name = 'NonClusteredIndex_opebas_cve_status'
)
BEGIN
    CREATE NONCLUSTERED INDEX [NonClusteredIndex_opebas_cve_status]
    ON [dbo].[opebas] ([opebas_cve] ASC, [opebas_status] ASC);
END

IF OBJECT_ID('dbo.opecdx', 'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[opecdx]
    (
        [opecdx_uploaddate] DATETIME2(7) DEFAULT GETDATE() NULL,
        [opecdx_status] INT DEFAULT 0 NULL,
        [opecdx_con] BIGINT NULL,
        [opecdx_cve] VARCHAR(6) NOT NULL,
        [opecdx_ins] VARCHAR(6) NULL,
        [opecdx_des] VARCHAR(80) NULL,
        [opecdx_pco] DECIMAL(18,4) NULL,
        [opecdx_uco] VARCHAR(8) NULL,
        [opecdx_pan] DECIMAL(18,4) NULL,
        [opecdx_uan] VARCHAR(8) NULL,
        [opecdx_fco] DECIMAL(18,4) NULL,
        [opecdx_vol] DECIMAL(18,4) NULL,
        [opecdx_pde] DECIMAL(18,4) NULL,
        [opecdx_ext] DECIMAL(18,4) NULL
    );
END

IF NOT EXISTS (
    SELECT 1
    FROM sys.indexes
    WHERE object_id = OBJECT_ID('dbo.opecdx')
      AND name = 'ClusteredIndex_opecdx_cve'
)
BEGIN
    CREATE CLUSTERED INDEX [ClusteredIndex_opecdx_cve]
    ON [dbo].[opecdx] ([opecdx_cve] ASC);
END

IF NOT EXISTS (
    SELECT 1
    FROM sys.indexes
    WHERE object_id = OBJECT_ID('dbo.opecdx')
      AND name = 'NonClusteredIndex_opecdx_cve_status'
)
BEGIN
    CREATE NONCLUSTERED INDEX [NonClusteredIndex_opecdx_cve_status]
    ON [dbo].[opecdx] ([opecdx_cve] ASC, [opecdx_status] ASC);
END

IF OBJECT_ID('dbo.operec', 'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[operec]
    (
        [operec_uploaddate] DATETIME2(7) DEFAULT GETDATE() NULL,
        [operec_status] INT DEFAULT 0 NULL,
        [operec_cve] VARCHAR(6) NOT NULL,
        [operec_des] VARCHAR(80) NULL,
        [operec_uni] VARCHAR(8) NULL,
        [operec_gpo] VARCHAR(3) NULL,
        [operec_sel] VARCHAR(100) NULL,
        [operec_img] VARCHAR(60) NULL,
        [operec_pre] VARCHAR(MAX) NULL,
        [operec_cto] DECIMAL(18,4) NULL,
        [operec_tip] VARCHAR(1) NULL,
        [operec_dsp] DECIMAL(18,4) NULL,
        [operec_man] DECIMAL(18,4) NULL,
        [operec_ven] DECIMAL(18,4) NULL,
        [operec_co1] DECIMAL(18,4) NULL,
        [operec_co2] DECIMAL(18,4) NULL,
        [operec_fil] VARCHAR(1) NULL
    );
END

IF NOT EXISTS (
    SELECT 1
    FROM sys.indexes
    WHERE object_id = OBJECT_ID('dbo.operec')
      AND name = 'ClusteredIndex_operec_cve'
)
BEGIN
    CREATE CLUSTERED INDEX [ClusteredIndex_operec_cve]
    ON [dbo].[operec] ([operec_cve] ASC);
END

IF NOT EXISTS (
    SELECT 1
    FROM sys.indexes
    WHERE object_id = OBJECT_ID('dbo.operec')
      AND name = 'NonClusteredIndex_operec_cve_status'
)
BEGIN
    CREATE NONCLUSTERED INDEX [NonClusteredIndex_operec_cve_status]
    ON [dbo].[operec] ([operec_cve] ASC, [operec_status] ASC);
END

IF OBJECT_ID('dbo.opestk', 'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[opestk]
    (
        [opestk_uploaddate] DATETIME2(7) DEFAULT GETDATE() NULL,
        [opestk_status] INT DEFAULT 0 NULL,
        [opestk_con] BIGINT NOT NULL,
        [opestk_gpo] VARCHAR(3) NULL,
        [opestk_ins] VARCHAR(6) NULL,
        [opestk_max] DECIMAL(18,4) NULL,
        [opestk_pes] DECIMAL(18,4) NULL
    );
END

IF NOT EXISTS (
    SELECT 1
    FROM sys.indexes
    WHERE object_id = OBJECT_ID('dbo.opestk')
      AND name = 'ClusteredIndex_opestk_con'
)
BEGIN
    CREATE CLUSTERED INDEX [ClusteredIndex_opestk_con]
    ON [dbo].[opestk] ([opestk_con] ASC);
END

IF NOT EXISTS (
    SELECT 1
    FROM sys.indexes
    WHERE object_id = OBJECT_ID('dbo.opestk')
      AND name = 'NonClusteredIndex_opestk_gpo_ins_status'
)
BEGIN
    CREATE NONCLUSTERED INDEX [NonClusteredIndex_opestk_gpo_ins_status]
    ON [dbo].[opestk] ([opestk_gpo] ASC, [opestk_ins] ASC, [opestk_status] ASC);
END

IF OBJECT_ID('dbo.opegpo', 'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[opegpo]
    (
        [opegpo_uploaddate] DATETIME2(7) DEFAULT GETDATE() NULL,
        [opegpo_status] INT DEFAULT 0 NULL,
        [opegpo_clave] VARCHAR(3) NOT NULL,
        [opegpo_desc] VARCHAR(80) NULL,
        [opegpo_ins] VARCHAR(6) NULL,
        [opegpo_can] DECIMAL(18,4) NULL,
        [opegpo_scv] VARCHAR(1) NULL
    );
END

IF NOT EXISTS (
    SELECT 1
    FROM sys.indexes
    WHERE object_id = OBJECT_ID('dbo.opegpo')
      AND name = 'ClusteredIndex_opegpo_clave'
)
BEGIN
    CREATE CLUSTERED INDEX [ClusteredIndex_opegpo_clave]
    ON [dbo].[opegpo] ([opegpo_clave] ASC);
END

IF NOT EXISTS (
    SELECT 1
    FROM sys.indexes
    WHERE object_id = OBJECT_ID('dbo.opegpo')
      AND name = 'NonClusteredIndex_opegpo_clave_status'
)
BEGIN
    CREATE NONCLUSTERED INDEX [NonClusteredIndex_opegpo_clave_status]
    ON [dbo].[opegpo] ([opegpo_clave] ASC, [opegpo_status] ASC);
END

IF OBJECT_ID('dbo.opeins', 'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[opeins]
    (
        [opeins_uploaddate] DATETIME2(7) DEFAULT GETDATE() NULL,
        [opeins_status] INT DEFAULT 0 NULL,
        [opeins_cve] VARCHAR(6) NOT NULL,
        [opeins_des] VARCHAR(80) NULL,
        [opeins_pco] DECIMAL(18,4) NULL,
        [opeins_uco] VARCHAR(8) NULL,
        [opeins_pan] DECIMAL(18,4) NULL,
        [opeins_uan] VARCHAR(8) NULL,
        [opeins_fco] DECIMAL(18,4) NULL,
        [opeins_fec] DATETIME2(7) NULL,
        [opeins_prv] VARCHAR(30) NULL,
        [opeins_upc] VARCHAR(30) NULL,
        [opeins_gpo] VARCHAR(3) NULL,
        [opeins_tip] VARCHAR(3) NULL,
        [opeins_sel] VARCHAR(100) NULL,
        [opeins_img] VARCHAR(60) NULL,
        [opeins_iva] VARCHAR(3) NULL,
        [opeins_spo] DECIMAL(18,4) NULL,
        [opeins_vcr] DECIMAL(18,4) NULL,
        [opeins_min] DECIMAL(18,4) NULL,
        [opeins_max] DECIMAL(18,4) NULL,
        [opeins_pve] DECIMAL(18,4) NULL,
        [opeins_pre] DECIMAL(18,4) NULL,
        [opeins_pes] DECIMAL(18,4) NULL,
        [opeins_pr4] DECIMAL(18,4) NULL,
        [opeins_pr5] DECIMAL(18,4) NULL,
        [opeins_pov] DECIMAL(18,4) NULL,
        [opeins_por] DECIMAL(18,4) NULL,
        [opeins_poe] DECIMAL(18,4) NULL,
        [opeins_po4] DECIMAL(18,4) NULL,
        [opeins_po5] DECIMAL(18,4) NULL,
        [opeins_ped] VARCHAR(30) NULL,
        [opeins_cd0] DECIMAL(18,4) NULL,
        [opeins_pd1] DECIMAL(18,4) NULL,
        [opeins_pd2] DECIMAL(18,4) NULL,
        [opeins_pd3] DECIMAL(18,4) NULL,
        [opeins_pd4] DECIMAL(18,4) NULL,
        [opeins_pd5] DECIMAL(18,4) NULL,
        [opeins_tca] DECIMAL(18,4) NULL,
        [opeins_catsat] VARCHAR(20) NULL,
        [opeins_unisat] VARCHAR(20) NULL
    );
END

IF NOT EXISTS (
    SELECT 1
    FROM sys.indexes
    WHERE object_id = OBJECT_ID('dbo.opeins')
      AND name = 'ClusteredIndex_opeins_cve'
)
BEGIN
    CREATE CLUSTERED INDEX [ClusteredIndex_opeins_cve]
    ON [dbo].[opeins] ([opeins_cve] ASC);
END

IF NOT EXISTS (
    SELECT 1
    FROM sys.indexes
    WHERE object_id = OBJECT_ID('dbo.opeins')
      AND name = 'NonClusteredIndex_opeins_cve_status'
)
BEGIN
    CREATE NONCLUSTERED INDEX [NonClusteredIndex_opeins_cve_status]
    ON [dbo].[opeins] ([opeins_cve] ASC, [opeins_status] ASC);
END";

                // The six tables and their twelve indexes go to the server in one batch. Each
                // CREATE is guarded by OBJECT_ID or a sys.indexes name check, so a rerun creates
                // only what is missing. Every ope* table gets a status column with default 0, an
                // upload date with default GETDATE(), and a non-unique clustered index on its key
                // column.
                command.CommandText = createOpebasScript;
                await command.ExecuteNonQueryAsync();

                // Disposal at the end of the using scope would also close the connection. The
                // explicit close finishes it before true is returned.
                await dbConnection.CloseAsync();

                // True is returned only when every statement above completed without an exception.
                return true;
            }
            catch (Exception ex)
            {
                // Cualquier fallo deja el schema a medio aplicar: se loguea como CRITICAL y se
                // devuelve false para que el caller corte el flujo.
                _logger.LogCritical(ex, "CheckDatabaseSchemaAsync");
                // Steps that had already run stay applied. A later call redoes only the unguarded
                // work, which is the Numeros rebuild, and the guards skip the rest.
                return false;
            }
        }

        /// <summary>
        /// True when the server lets this login open the database.
        /// </summary>
        public async Task<bool> CheckDatabaseExists(string database)
        {
            // Any exception during open counts as "does not exist". This covers a missing
            // database, denied access, a wrong server and a connection timeout alike.
            try
            {
                // The string is built the same way as in CheckDatabaseSchemaAsync, but the
                // database name comes from the caller.
                var connectionString = _configuration["ConnectionStrings:MSSqlConnection"]?.TrimEnd(';') + ";" + $"Database={database}";
                await using var connection = new SqlConnection(connectionString);
                // Only the open is attempted. No query runs, and disposal closes the connection
                // right away.
                await connection.OpenAsync();
                return true;
            }
            catch (Exception ex)
            {
                // A warning rather than a critical error is logged, because a missing database is
                // an expected outcome here.
                _logger.LogWarning(ex, "CheckDatabaseExists - {Database}", database);
                return false;
            }
        }

        /// <summary>
        /// Restores the database from &lt;extractPath&gt;/&lt;name&gt;.bak; false when the file is missing or the
        /// restore fails.
        /// </summary>
        public async Task<bool> RestoreBdAsync(string pdvSalesDbName, string extractPath)
        {
            // For example, extractPath "C:\tmp" and the name "BDPdv_Ventas" give
            // "C:\tmp\BDPdv_Ventas.bak".
            var backupFile = Path.Combine(extractPath, pdvSalesDbName + ".bak");
            // File.Exists checks the path from this process. RESTORE ... FROM DISK is resolved by
            // the SQL Server service, so the path must be valid on both sides.
            if (!File.Exists(backupFile))
            {
                // A missing file returns false before any connection is made.
                _logger.LogCritical("RestoreBdAsync - backup {BackupFile} not found", backupFile);
                return false;
            }

            // Doubling "]" keeps the bracketed identifier intact; "a]b" becomes "[a]]b]". The
            // backup path is bound as @file instead of being pasted into the text. WITH REPLACE
            // overwrites an existing database that has the same name.
            return await ExecuteOnServerAsync("RestoreBdAsync", $"RESTORE DATABASE [{pdvSalesDbName.Replace("]", "]]")}] FROM DISK = @file WITH REPLACE;", backupFile);
        }

        /// <summary>
        /// Creates the empty sales database named by PdvSalesDbName.
        /// </summary>
        public Task<bool> CreateBdPdvVentasAsync()
        {
            // This uses the same setting and default as the schema check, so that check later
            // upgrades this database.
            var dbName = _configuration["PdvSalesDbName"] ?? "BDPdv_Ventas";
            // CREATE DATABASE fails if the name is already taken. ExecuteOnServerAsync then logs
            // the error and returns false.
            return ExecuteOnServerAsync("CreateBdPdvVentasAsync", $"CREATE DATABASE [{dbName.Replace("]", "]]")}];", null);
        }

        /// <summary>
        /// Runs one server-level statement (no Database in the connection) with no timeout.
        /// </summary>
        private async Task<bool> ExecuteOnServerAsync(string step, string sql, string? file)
        {
            try
            {
                // No Database key is added, so the login's default database is used. This lets the
                // statement create or restore a database that is absent or about to be replaced.
                var connectionString = _configuration["ConnectionStrings:MSSqlConnection"]?.TrimEnd(';') + ";";
                await using var connection = new SqlConnection(connectionString);
                // The open is not cancellable and uses the connection string's own timeout.
                await connection.OpenAsync();
                // A CommandTimeout of 0 means no client-side limit, since restoring a large backup
                // can run for a long time.
                await using var command = new SqlCommand(sql, connection) { CommandTimeout = 0 };
                // Only RestoreBdAsync passes a file. With null, no parameter is added and the SQL
                // must not reference @file.
                if (file != null) command.Parameters.AddWithValue("@file", file);
                await command.ExecuteNonQueryAsync();
                return true;
            }
            catch (Exception ex)
            {
                // The step name passed by the caller becomes the log template argument, so the
                // entry shows which operation failed.
                _logger.LogCritical(ex, "{Step}", step);
                return false;
            }
        }
        #endregion
    }
}
