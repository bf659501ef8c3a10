/*
 * Serves four fixed catalog tables from SQL Server through an in-memory cache, plus lookup
 * dictionaries built over them. GetCatalogAsync maps the enum to a table name, builds a hashed key
 * and, on a miss, reads the whole table with ReadTableAsync and caches the processed result.
 * GetIndexAsync caches a dictionary built from that cached table, and InvalidateCatalog removes
 * entries so the next call reloads. Keys and the connection both come from the current context's
 * connection string and database name, so each data source keeps its own entries, and read
 * failures are logged and returned as empty results.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Data;
using System.Security.Cryptography;
using System.Text;
using ElraTo.Interfaces;
using GalsaTo.Interfaces;
using GalsaTo.Models;

namespace GalsaTo.Classes
{
    public class CatalogService : ICatalogService
    {
        private readonly ILogger<CatalogService> _logger;
        private readonly IContextService _ctx;
        private readonly IMemoryCache _cache;
        private readonly IConfiguration _config;

        /// <summary>
        /// Expiry windows and the SQL timeout are read once here; a later configuration change does
        /// not affect an existing instance.
        /// </summary>
        private readonly TimeSpan _absExp;
        private readonly TimeSpan _slidingExp;
        private readonly int _sqlTimeoutSeconds;
        /// <summary>
        /// When false, every caller receives the same cached DataTable instance, so a caller that
        /// edits it changes what later callers see until the entry expires.
        /// </summary>
        private readonly bool _returnDataTableCopy;

        public CatalogService(
            ILogger<CatalogService> logger,
            IContextService ctx,
            IMemoryCache cache,
            IConfiguration config)
        {
            _logger = logger;
            _ctx = ctx;
            _cache = cache;
            _config = config;

            // Missing keys fall back to 10 and 2 minutes: an entry untouched for 2 minutes is
            // evicted, and even a constantly read entry is dropped 10 minutes after creation.
            _absExp = TimeSpan.FromMinutes(_config.GetValue<int?>("Catalogs:Cache:AbsoluteMinutes") ?? 10);
            _slidingExp = TimeSpan.FromMinutes(_config.GetValue<int?>("Catalogs:Cache:SlidingMinutes") ?? 2);
            _sqlTimeoutSeconds = _config.GetValue<int?>("Catalogs:Sql:CommandTimeoutSeconds") ?? 30;
            _returnDataTableCopy = _config.GetValue<bool?>("Catalogs:ReturnDataTableCopy") ?? false;
        }

        public async Task<DataTable> GetCatalogAsync(CatalogName name, CancellationToken ct = default)
        {
            // The switch runs before the try block, so an unknown enum value reaches the caller as
            // an exception instead of being logged and turned into an empty table; the other two
            // methods behave the same way.
            string table = name switch
            {
                CatalogName.Plu => "PdvPlu",
                CatalogName.Emp => "PdvEmp",
                CatalogName.Pos => "PdvPos",
                CatalogName.Prm => "PdvPrm",
                _ => throw new ArgumentOutOfRangeException(nameof(name))
            };

            string key = BuildCatalogKey(table);

            try
            {
                // The factory runs only on a miss and captures the first caller's token; what gets
                // cached is the Trim_Datatable result, not the raw table.
                var cachedTable = await _cache.GetOrCreateAsync(key, async entry =>
                {
                    entry.AbsoluteExpirationRelativeToNow = _absExp;
                    entry.SlidingExpiration = _slidingExp;
                    entry.Priority = CacheItemPriority.High; // catálogos críticos

                    var dt = await ReadTableAsync(table, ct);
                    return SubsFuncsGeneric.Trim_Datatable(dt);
                });

                // Copy duplicates structure and rows, isolating the caller from the cached
                // instance at the cost of a full copy on every call.
                return _returnDataTableCopy ? cachedTable.Copy() : cachedTable;
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex,
                    "GetCatalogAsync({Table}) {Msg} -- SessionID:{Guid} ip:{Ip} path:{Path}",
                    table, ex.Message, _ctx.Guid, _ctx.Ip, _ctx.Path);

                // Any failure, including cancellation through ct, ends here with a table that has
                // no columns, which GetIndexAsync checks for.
                return new DataTable();
            }
        }

        public async Task<Dictionary<string, DataRow>> GetIndexAsync(
            CatalogName name,
            int keyColumnIndex = 0,
            CancellationToken ct = default)
        {
            string table = name switch
            {
                CatalogName.Plu => "PdvPlu",
                CatalogName.Emp => "PdvEmp",
                CatalogName.Pos => "PdvPos",
                CatalogName.Prm => "PdvPrm",
                _ => throw new ArgumentOutOfRangeException(nameof(name))
            };

            // idx se versiona en más de una dimensión:
            // - CatalogName
            // - Column Index
            // - Data Source
            // - DB Name
            string key = BuildCatalogKey($"{table}:idx:{keyColumnIndex}");

            try
            {
                var index = await _cache.GetOrCreateAsync(key, async entry =>
                {
                    entry.AbsoluteExpirationRelativeToNow = _absExp;
                    entry.SlidingExpiration = _slidingExp;
                    entry.Priority = CacheItemPriority.Normal;

                    // Goes through the table cache, so building an index reuses a cached table
                    // instead of querying again.
                    var dt = await GetCatalogAsync(name, ct);
                    // A table with no columns means the load failed; throwing sends control to the
                    // catch instead of returning, and caching, an index built from it for the
                    // whole expiry window.
                    if (dt.Columns.Count == 0)
                        throw new InvalidOperationException($"Catalog {table} could not be loaded.");
                    return SubsFuncsGeneric.BuildIndex(dt, keyColumnIndex);
                });

                return index ?? new Dictionary<string, DataRow>();
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex,
                    "GetIndexAsync({Table}) {Msg} -- SessionID:{Guid} ip:{Ip} path:{Path}",
                    table, ex.Message, _ctx.Guid, _ctx.Ip, _ctx.Path);

                return new Dictionary<string, DataRow>();
            }
        }

        public void InvalidateCatalog(CatalogName name, int? keyColumnIndex = null)
        {
            string table = name switch
            {
                CatalogName.Plu => "PdvPlu",
                CatalogName.Emp => "PdvEmp",
                CatalogName.Pos => "PdvPos",
                CatalogName.Prm => "PdvPrm",
                _ => throw new ArgumentOutOfRangeException(nameof(name))
            };

            // The base table key is always removed, but index keys are per column, so only the one
            // named by keyColumnIndex is dropped and other indexes keep serving rows from the old
            // table until they expire.
            _cache.Remove(BuildCatalogKey(table));

            if (keyColumnIndex.HasValue)
            {
                _cache.Remove(BuildCatalogKey($"{table}:idx:{keyColumnIndex.Value}"));
            }
        }

        /* ==========================
         *   PRIVATE HELPERS
         * ========================== */

        private async Task<DataTable> ReadTableAsync(string table, CancellationToken ct)
        {
            // Tablas internas del sistema:
            // mantenemos query simple para no requerir lógica extra.
            string sql = "SELECT * FROM " + table;

            // Trailing semicolons are trimmed so exactly one separates the appended part:
            // "Server=s;" becomes "Server=s;Database=" followed by PdvDbName, and a null MsSqlConn
            // leaves only the Database part.
            string connStr = (_ctx.MsSqlConn?.TrimEnd(';') ?? string.Empty)
                           + ";Database=" + _ctx.PdvDbName;

            var dt = new DataTable();
            await using var conn = new SqlConnection(connStr);
            await conn.OpenAsync(ct);

            await using var cmd = new SqlCommand(sql, conn)
            {
                CommandTimeout = _sqlTimeoutSeconds
            };

            await using var reader = await cmd.ExecuteReaderAsync(ct);
            // Load reads every row into dt before the await using declarations dispose reader,
            // command and connection in reverse order.
            dt.Load(reader);

            return dt;
        }

        private string BuildCatalogKey(string keyPart)
        {
            // The connection string and database name enter the key only through the hash, so the
            // same table under another data source or database gets its own key.
            string fingerprint = $"{_ctx.MsSqlConn}|{_ctx.PdvDbName}|{keyPart}";

            using var sha = SHA256.Create();
            var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(fingerprint));
            // Keeps the first 12 of the 64 uppercase hex characters of the SHA-256 digest, so
            // every key is "cat:" followed by 12 hex digits.
            string shortHash = Convert.ToHexString(hash).Substring(0, 12);

            return "cat:" + shortHash;
        }
    }
}
