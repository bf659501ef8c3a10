using Microsoft.Data.SqlClient;

namespace GalsaTo.Classes;

/// <summary>
/// Creates the project's own databases, tables and objects when they are missing.
/// </summary>
public static class DbSchema
{
    /// <summary>
    /// Creates the database when DB_ID does not know it.
    /// </summary>
    public static async Task EnsureDatabaseAsync(string msSqlConn, string dbName)
    {
        await using var connection = new SqlConnection(msSqlConn.TrimEnd(';') + ";");
        await connection.OpenAsync();
        await EnsureObjectAsync(connection, "SELECT DB_ID(@name);", dbName, $"CREATE DATABASE [{dbName.Replace("]", "]]")}];");
    }

    public static async Task<SqlConnection> OpenAsync(string msSqlConn, string dbName)
    {
        var connection = new SqlConnection(msSqlConn.TrimEnd(';') + ";" + $"Database={dbName}");
        await connection.OpenAsync();
        return connection;
    }

    /// <summary>
    /// Runs each CREATE text whose table does not answer a row count.
    /// </summary>
    public static async Task EnsureTablesAsync(SqlConnection connection, params (string Table, string Create)[] tables)
    {
        foreach (var (table, create) in tables)
        {
            if (await ScalarAsync(connection, $"SELECT COUNT(*) FROM dbo.[{table}];", null) == null)
            {
                await ExecuteAsync(connection, create);
            }
        }
    }

    /// <summary>
    /// Runs create when the probe (which takes @name) answers NULL.
    /// </summary>
    public static async Task EnsureObjectAsync(SqlConnection connection, string probe, string name, string create)
    {
        if (await ScalarAsync(connection, probe, name) == null)
        {
            await ExecuteAsync(connection, create);
        }
    }

    public static async Task ExecuteAsync(SqlConnection connection, string sql)
    {
        await using var command = new SqlCommand(sql, connection);
        await command.ExecuteNonQueryAsync();
    }

    private static async Task<object?> ScalarAsync(SqlConnection connection, string sql, string? name)
    {
        try
        {
            await using var command = new SqlCommand(sql, connection);
            if (name != null) command.Parameters.AddWithValue("@name", name);
            var value = await command.ExecuteScalarAsync();
            return value == DBNull.Value ? null : value;
        }
        catch (SqlException)
        {
            return null;
        }
    }
}
