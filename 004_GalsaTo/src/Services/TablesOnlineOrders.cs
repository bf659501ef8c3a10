/*
 * Reads lookup tables from SQL Server (tax rates, terminals and sales types from the PDV database;
 * order types and delay traffic light ranges from the orders database) and adds, updates or
 * removes delay traffic light rows. Each method appends a Database= entry to the context's base
 * connection string and fills a DataTable through a SqlDataAdapter. It then serializes that table
 * to JSON with Json.NET and deserializes it into the model list, so the SQL column aliases are
 * what bind values to model properties. Every method catches any exception, logs it as critical
 * with the session id, ip and path from the context service, and returns null. The methods share
 * only the injected services, so they can be called in any order.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using GalsaTo.Interfaces;
using GalsaTo.Models;
using ElraTo;
using ElraTo.Interfaces;
using System.Collections.Generic;
using System.Data;

namespace GalsaTo.Services;
/// <summary>
/// The context service supplies the base connection string, both database names, and the session
/// id, ip and path written into log entries.
/// </summary>
public class TablesOnlineOrders(ILogger<TablesOnlineOrders> logger, IConfiguration configuration,
    PublicVariables publicVariables, IContextService contextService
        ) : ITablesOnlineOrders, Interfaces.PdvData.ITables
{
    private readonly ILogger<TablesOnlineOrders> _logger = logger;
    private readonly IConfiguration _configuration = configuration;
    private readonly PublicVariables _publicVariables = publicVariables;
    private readonly IContextService _contextService = contextService;
    //--------------------------------------------------------
    #region ReadTaxAsync
    public async Task<List<TaxType>> ReadTaxAsync()
    {
        // These are read before the try block so the catch block can still log them when the
        // failure happens while building or running the query.
        string path = _contextService.Path;
        string guid = _contextService.Guid;
        string ip = _contextService.Ip;

        try
        {
            DataTable dt = new();
            // Trimming every trailing ';' and then adding exactly one keeps a single separator
            // before Database=: a base of "A=1;;" or of "A=1" both become "A=1;Database=<name>".
            string connectionString = _contextService.MsSqlConn?.TrimEnd(';') + ";";
            string dbName = _contextService.PdvDbName;

            if (!string.IsNullOrEmpty(connectionString))
            {
                connectionString += "Database=" + dbName;

                // await using disposes the connection when the method's scope ends;
                // SqlDataAdapter.Fill opens and closes a closed connection by itself, so no
                // OpenAsync call is needed here.
                await using SqlConnection connection = new(connectionString);

                // The aliases id and percent are the JSON keys Json.NET binds to TaxType
                // properties, so renaming them silently leaves those properties unset; ORDER BY
                // returns the rates in key order.
                string query = "SELECT PdvIva_Cve AS id, PdvIva_Porc as 'percent' FROM PdvIva ORDER BY PdvIva_Cve ASC;";

                await using SqlCommand command = new(query, connection);
                command.CommandType = CommandType.Text;

                using var sda = new SqlDataAdapter(command);

                // Fill is synchronous, so it runs on a thread-pool thread to avoid blocking the
                // awaiting caller's thread during the database round trip.
                await Task.Run(() => sda.Fill(dt));
            }

            // Json.NET writes the DataTable as an array with one object per row; a table with no
            // rows becomes [] and so an empty list, which means null comes back only from the
            // catch block.
            string dtJson = JsonConvert.SerializeObject(dt);
            List<TaxType> response = JsonConvert.DeserializeObject<List<TaxType>>(dtJson);

            return response;
        }
        catch (Exception ex)
        {
            // The interpolation fills in only the method name; the doubled braces become the
            // structured placeholders {ex}, {guid}, {ip} and {path}, which the four trailing
            // arguments fill in that order.
            _logger.LogCritical(ex, $"{nameof(ReadTaxAsync)} - {{ex}} -- SessionID: {{guid}} ip: {{ip}} path: {{path}}",
                ex.Message, guid, ip, path);
            return null;
        }
    }
    #endregion
    //--------------------------------------------------------
    #region ReadTerminalAsync
    /// <summary>
    /// Lists the terminals of PdvPos; its columns are taken in the order of Terminal's properties
    /// (PdvPos_Cve is Id), trimmed. Returns null on failure.
    /// </summary>
    public async Task<List<Terminal>> ReadTerminalAsync()
    {
        try
        {
            DataTable dt = new();
            // The Database entry is appended here in one expression, using the same
            // single-separator trimming as the other methods.
            string connectionString = _contextService.MsSqlConn?.TrimEnd(';') + ";" + "Database=" + _contextService.PdvDbName;
            // The block closes the connection as soon as Fill completes, before the columns are
            // renamed and the rows mapped in memory.
            await using (SqlConnection connection = new(connectionString))
            {
                await using SqlCommand command = new("SELECT * FROM PdvPos ORDER BY PdvPos_Cve ASC;", connection);
                using var sda = new SqlDataAdapter(command);
                await Task.Run(() => sda.Fill(dt));
            }

            // Columns are renamed by position, so adding, removing or reordering Terminal
            // properties or PdvPos columns shifts the mapping of every later column.
            var properties = typeof(Terminal).GetProperties();
            // Math.Min keeps the loop in range: with 12 columns and 10 properties, columns 11 and
            // 12 keep their database names and Json.NET ignores them unless they match a property,
            // and with fewer columns than properties the trailing properties stay unset.
            for (int i = 0; i < Math.Min(properties.Length, dt.Columns.Count); i++)
            {
                dt.Columns[i].ColumnName = properties[i].Name;
            }

            string dtJson = JsonConvert.SerializeObject(SubsFuncsGeneric.Trim_Datatable(dt));
            // NullValueHandling.Ignore skips null cells during deserialization, so a Terminal
            // property keeps its initializer or default value instead of being assigned null.
            return JsonConvert.DeserializeObject<List<Terminal>>(dtJson, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }
        catch (Exception ex)
        {
            // No locals were captured in this method, so the session values are read from the
            // context service here.
            _logger.LogCritical(ex, $"{nameof(ReadTerminalAsync)} - {{ex}} -- SessionID: {{guid}} ip: {{ip}} path: {{path}}",
                ex.Message, _contextService.Guid, _contextService.Ip, _contextService.Path);
            return null;
        }
    }
    #endregion
    //--------------------------------------------------------
    #region ReadSalesTypeAsync
    public async Task<List<SalesType>> ReadSalesTypeAsync()
    {
        string path = _contextService.Path;
        string guid = _contextService.Guid;
        string ip = _contextService.Ip;

        try
        {
            DataTable dt = new();
            string connectionString = _contextService.MsSqlConn?.TrimEnd(';') + ";";
            string dbName = _contextService.PdvDbName;

            if (!string.IsNullOrEmpty(connectionString))
            {
                connectionString += "Database=" + dbName;

                await using SqlConnection connection = new(connectionString);

                // COALESCE turns a NULL PdvTpo_Tab into price table 1, so a sales type with no
                // table stored comes back with priceTable 1; the description is trimmed on both
                // sides by the server.
                string query =
                    "SELECT PdvTpo_Cve AS id, LTRIM(RTRIM(PdvTpo_Des)) as description, COALESCE(PdvTpo_Tab, 1) as priceTable FROM PdvTpo ORDER BY PdvTpo_Cve ASC;";

                await using SqlCommand command = new(query, connection);
                command.CommandType = CommandType.Text;

                using var sda = new SqlDataAdapter(command);

                await Task.Run(() => sda.Fill(dt));
            }

            string dtJson = JsonConvert.SerializeObject(dt);
            List<SalesType> response = JsonConvert.DeserializeObject<List<SalesType>>(dtJson);

            return response;
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, $"{nameof(ReadSalesTypeAsync)} - {{ex}} -- SessionID: {{guid}} ip: {{ip}} path: {{path}}",
                ex.Message, guid, ip, path);
            return null;
        }
    }
    #endregion
    //--------------------------------------------------------
    #region ReadOrderTypeAsync
    public async Task<List<OrderType>> ReadOrderTypeAsync()
    {
        string path = _contextService.Path;
        string guid = _contextService.Guid;
        string ip = _contextService.Ip;

        try
        {
            DataTable dt = new();
            string connectionString = _contextService.MsSqlConn?.TrimEnd(';') + ";";
            // Order types come from the orders database, unlike tax rates and sales types, which
            // use the PDV database.
            string dbName = _contextService.OrdersDbName;

            if (!string.IsNullOrEmpty(connectionString))
            {
                connectionString += "Database=" + dbName;

                await using SqlConnection connection = new(connectionString);

                // Aliasing id to itself and trimming description keeps the JSON keys fixed to what
                // OrderType is bound by.
                string query =
                    "SELECT id AS id, LTRIM(RTRIM(description)) AS description FROM ordertype ORDER BY id ASC;";

                await using SqlCommand command = new(query, connection);
                command.CommandType = CommandType.Text;

                using var sda = new SqlDataAdapter(command);

                await Task.Run(() => sda.Fill(dt));
            }

            string dtJson = JsonConvert.SerializeObject(dt);
            List<OrderType> response = JsonConvert.DeserializeObject<List<OrderType>>(dtJson);
            return response;
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, $"{nameof(ReadOrderTypeAsync)} - {{ex}} -- SessionID: {{guid}} ip: {{ip}} path: {{path}}",
                ex.Message, guid, ip, path);
            return null;
        }
    }
    #endregion
    //--------------------------------------------------------
    #region ReadDelayTrafficLightAsync
    public async Task<List<DelayTrafficLight>> ReadDelayTrafficLightAsync(string state)
    {
        string path = _contextService.Path;
        string guid = _contextService.Guid;
        string ip = _contextService.Ip;

        try
        {
            DataTable dt = new();
            // A null or empty state drops the filter and returns every row; a value such as "2"
            // adds " WHERE state = @state", so only the fixed clause text is concatenated and the
            // value itself travels as a parameter.
            string condition = String.IsNullOrEmpty(state) ? "" : " WHERE state = @state";
            string query = "SELECT state AS state, LTRIM(RTRIM(state_description)) AS state_description, range_min AS range_min, range_max AS range_max, color AS color FROM delaytrafficlight " + condition + " ORDER BY state ASC;";

            string connectionString = _contextService.MsSqlConn?.TrimEnd(';') + ";";
            string dbName = _contextService.OrdersDbName;

            if (!string.IsNullOrEmpty(connectionString))
            {
                connectionString += "Database=" + dbName;

                await using SqlConnection connection = new(connectionString);

                await using SqlCommand command = new(query, connection);
                command.CommandType = CommandType.Text;

                // The parameter is added under the same test that added @state to the query, so
                // the placeholder and its value are always present together.
                if (!String.IsNullOrEmpty(state))
                    command.Parameters.Add("@state", SqlDbType.NVarChar).Value = state;

                using var sda = new SqlDataAdapter(command);
                await Task.Run(() => sda.Fill(dt));
            }

            string dtJson = JsonConvert.SerializeObject(dt);
            // An unknown state yields an empty list, not null.
            List<DelayTrafficLight> response = JsonConvert.DeserializeObject<List<DelayTrafficLight>>(dtJson);
            return response;
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, $"{nameof(ReadDelayTrafficLightAsync)} - {{ex}} -- SessionID: {{guid}} ip: {{ip}} path: {{path}}",
                ex.Message, guid, ip, path);
            return null;
        }
    }
    #endregion
    //--------------------------------------------------------
    #region NewDelayTrafficLightAsync
    public async Task<List<DelayTrafficLight>> NewDelayTrafficLightAsync(DelayTrafficLight delayTrafficLight)
    {
        // A null delayTrafficLight fails when the first parameter is read, after the connection
        // object exists but before anything is written, so the catch block returns null.
        string path = _contextService.Path;
        string guid = _contextService.Guid;
        string ip = _contextService.Ip;

        try
        {
            string connectionString = _contextService.MsSqlConn?.TrimEnd(';') + ";";
            string dbName = _contextService.OrdersDbName;

            // The table is declared outside the branch, so when the branch does not run, the
            // method returns an empty list.
            DataTable dt = new();
            if (!string.IsNullOrEmpty(connectionString))
            {
                connectionString += "Database=" + dbName;

                await using SqlConnection connection = new(connectionString);

                // Usar MERGE para insertar/actualizar el semáforo en una sola operación
                string query =
                @"            MERGE INTO delaytrafficlight AS target
            USING (VALUES (@state, @state_description, @range_min, @range_max, @color))
                  AS source (state, state_description, range_min, range_max, color)
            ON target.state = source.state
            WHEN MATCHED THEN
                UPDATE SET
                    state_description = source.state_description,
                    range_min = source.range_min,
                    range_max = source.range_max,
                    color = source.color
            WHEN NOT MATCHED THEN
                INSERT (state, state_description, range_min, range_max, color)
                VALUES (source.state, source.state_description, source.range_min, source.range_max, source.color);";

                await using SqlCommand command = new(query, connection);
                command.CommandType = CommandType.Text;

                // State is sent as Int, matching its use as the MERGE key, while the description,
                // both ranges and the color are sent as NVarChar; the server converts them to the
                // column types.
                command.Parameters.Add("@state", SqlDbType.Int).Value = delayTrafficLight.State;
                command.Parameters.Add("@state_description", SqlDbType.NVarChar).Value = delayTrafficLight.State_Description;
                command.Parameters.Add("@range_min", SqlDbType.NVarChar).Value = delayTrafficLight.Range_Min;
                command.Parameters.Add("@range_max", SqlDbType.NVarChar).Value = delayTrafficLight.Range_Max;
                command.Parameters.Add("@color", SqlDbType.NVarChar).Value = delayTrafficLight.Color;

                // ExecuteNonQueryAsync needs an open connection, unlike Fill, so this connection
                // is opened explicitly.
                await connection.OpenAsync();
                await command.ExecuteNonQueryAsync();

                // The key is re-sent as text for the read-back query, which uses an NVarChar
                // parameter like ReadDelayTrafficLightAsync does.
                string state = delayTrafficLight.State.ToString();

                string selectQuery = "SELECT state AS state, LTRIM(RTRIM(state_description)) AS state_description, range_min AS range_min, range_max AS range_max, color AS color FROM delaytrafficlight "
                    + "WHERE state = @state ORDER BY state ASC;";

                // The read-back runs on a second connection that Fill opens and closes. The caller
                // receives the row as the database now holds it, with its description trimmed,
                // whether MERGE updated an existing state or inserted a new one.
                await using SqlConnection connection2 = new(connectionString);

                await using SqlCommand command2 = new(selectQuery, connection2);
                command2.CommandType = CommandType.Text;

                command2.Parameters.Add("@state", SqlDbType.NVarChar).Value = state;

                using var sda = new SqlDataAdapter(command2);
                await Task.Run(() => sda.Fill(dt));
            }

            string dtJson = JsonConvert.SerializeObject(dt);
            List<DelayTrafficLight> response = JsonConvert.DeserializeObject<List<DelayTrafficLight>>(dtJson);
            // For a state that is unique in the table, the list holds exactly that one row.
            return response;
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, $"{nameof(NewDelayTrafficLightAsync)} - {{ex}} -- SessionID: {{guid}} ip: {{ip}} path: {{path}}",
                ex.Message, guid, ip, path);
            return null;
        }
    }
    #endregion
    //--------------------------------------------------------
    #region RemoveDelayTrafficLightAsync
    public async Task<List<DelayTrafficLight>> RemoveDelayTrafficLightAsync(string state)
    {
        string path = _contextService.Path;
        string guid = _contextService.Guid;
        string ip = _contextService.Ip;

        try
        {
            string connectionString = _contextService.MsSqlConn?.TrimEnd(';') + ";";
            string dbName = _contextService.OrdersDbName;

            DataTable dt = new();
            if (!string.IsNullOrEmpty(connectionString))
            {
                connectionString += "Database=" + dbName;

                // The row is read before the delete so the method can return what is being
                // removed.
                string selectQuery = "SELECT state AS state, LTRIM(RTRIM(state_description)) AS state_description, range_min AS range_min, range_max AS range_max, color AS color FROM delaytrafficlight "
                    + "WHERE state = @state ORDER BY state ASC;";

                await using SqlConnection connection2 = new(connectionString);

                await using SqlCommand command2 = new(selectQuery, connection2);
                command2.CommandType = CommandType.Text;

                // A SqlParameter whose Value is null counts as not supplied and makes the command
                // fail; substituting "" lets the lookup run instead.
                command2.Parameters.Add("@state", SqlDbType.NVarChar).Value = (object)state ?? "";

                using var sda = new SqlDataAdapter(command2);
                await Task.Run(() => sda.Fill(dt));

                // The delete runs only when the lookup found a matching row, so an unknown state
                // issues no DELETE at all.
                if (dt.Rows.Count > 0)
                {
                    // The delete uses its own connection, opened explicitly because
                    // ExecuteNonQueryAsync requires an open connection.
                    await using SqlConnection connection = new(connectionString);

                    string query = $"DELETE FROM delaytrafficlight WHERE state = @state;";

                    await using SqlCommand command = new(query, connection);
                    command.CommandType = CommandType.Text;

                    command.Parameters.Add("@state", SqlDbType.NVarChar).Value = state;

                    await connection.OpenAsync();
                    await command.ExecuteNonQueryAsync();
                }
            }

            // The returned list is the snapshot taken before the delete: removing state "4"
            // returns that row even though it is now gone from the table, and an unknown state
            // returns an empty list.
            string dtJson = JsonConvert.SerializeObject(dt);
            List<DelayTrafficLight> response = JsonConvert.DeserializeObject<List<DelayTrafficLight>>(dtJson);
            return response;
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, $"{nameof(RemoveDelayTrafficLightAsync)} - {{ex}} -- SessionID: {{guid}} ip: {{ip}} path: {{path}}",
                ex.Message, guid, ip, path);
            return null;
        }
    }
    #endregion
}
