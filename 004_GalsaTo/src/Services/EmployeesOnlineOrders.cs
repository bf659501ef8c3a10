/*
 * Reads employee records from the point-of-sale database named in the request context, filtered by
 * a LIKE pattern on the employee code, and returns them as Employee models; any failure is logged
 * with the session, IP and path, and null is returned.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using GalsaTo.Interfaces;
using GalsaTo.Models;
using ElraTo;
using ElraTo.Interfaces;

namespace GalsaTo.Services
{
	public class EmployeesOnlineOrders : IEmployeesOnlineOrders, Interfaces.PdvData.IEmployees
	{
		/// <summary>
		/// Employee records are read from the vwEmp view in the database chosen by the
		/// connection.
		/// </summary>
		private readonly ILogger<PlusOnlineOrders> _logger;
		private readonly IConfiguration _configuration;
		private readonly PublicVariables _publicVariables;
		private readonly IContextService _contextService;

		// Constructor con inyección de ILogger y IConfiguration
		public EmployeesOnlineOrders(ILogger<PlusOnlineOrders> logger, IConfiguration configuration, PublicVariables publicVariables, IContextService contextService)
		{
			_logger = logger;
			_configuration = configuration;
			_publicVariables = publicVariables;
			_contextService = contextService;
		}
		/// <summary>
		/// The default "%" matches every code. The id is bound as a parameter but used as a LIKE
		/// pattern, so a caller may pass wildcards such as "1%".
		/// </summary>
		public async Task<List<Employee>> ReadEmployeesAsync(string id = "%")
		{
			var path = _contextService.Path;
			var guid = _contextService.Guid;
			var ip = _contextService.Ip;

			try
			{
				// If the connection branch is skipped, the table stays empty and the method
				// returns an empty list rather than null.
				DataTable? dt = new DataTable();

				var connectionString = _contextService.MsSqlConn;
				connectionString = connectionString.TrimEnd(';') + ";";

				var pdvDbName = _contextService.PdvDbName;

				if (connectionString != null)
				{
					connectionString = connectionString + "Database=" + pdvDbName;
					await using var connection = new SqlConnection(connectionString);
					await using var command = new SqlCommand(@"SELECT
    LTRIM( RTRIM( [aCve] ) ) AS id,
    LTRIM( RTRIM( [aNomL] ) ) AS long_name,
    LTRIM( RTRIM( [aNomC] ) ) AS short_name,
    [aAut] AS [authorization],
    LTRIM( RTRIM( [aPsw] ) ) AS password,
    LTRIM( RTRIM( [aEmail] ) ) AS email,
    CAST( [aSta] AS INT ) AS [status],
    CAST( [aTur] AS INT ) AS on_duty,
    [aVec] AS vec,
    [aVecEmpPos] AS vec_pmp_pos,
    [aMaxCta] AS max_orders
FROM
    [dbo].[vwEmp]
WHERE
    [aCve] LIKE @emp;", connection);

					command.CommandType = CommandType.Text;
					using (var sda = new SqlDataAdapter(command))
					{
						// Paso los parametros al DataAdapter
						command.Parameters.Add("@emp", SqlDbType.VarChar);
						command.Parameters["@emp"].Value = id;
						// Fill is synchronous, so it runs on a thread-pool thread; the adapter
						// opens and closes the connection itself.
						await Task.Run(() => sda.Fill(dt));
					}
				}

				// se retorna el resultado generico de la base de datos
				var jsonResult = JsonConvert.SerializeObject(dt);
				// Rows become objects keyed by the column aliases, such as id, long_name and
				// status, which the Employee properties must match to be filled; the TRIM calls
				// and INT casts hand those values over as plain strings and numbers.
				var res = JsonConvert.DeserializeObject<List<Employee>>(jsonResult);
				return res;
			}
			catch (Exception ex)
			{
				_logger.LogCritical(ex, "ReadEmployeesAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, guid, ip, path);
				return null;
			}
		}
	}
}
