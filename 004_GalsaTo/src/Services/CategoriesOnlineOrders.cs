/*
 * Loads a three-level category tree from the PdvPlu table of the point-of-sale database named by
 * the request context. One query returns three result sets split by code length. The first holds
 * one-character codes filtered by the caller's prefix; the second and third hold all two- and
 * three-character codes, and each set skips codes starting with 9. The rows become model lists
 * through a JSON round trip and are nested by code prefix. Any failure is logged with the session,
 * IP and path, and the method returns null.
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
    public class CategoriesOnlineOrders : ICategoriesOnlineOrders, Interfaces.PdvData.ICategories
    {
        private readonly ILogger<CategoriesOnlineOrders> _logger;
        private readonly IConfiguration _configuration;
        private readonly PublicVariables _publicVariables;
        private readonly IContextService _contextService;

        // Constructor con inyección de ILogger y IConfiguration
        public CategoriesOnlineOrders(ILogger<CategoriesOnlineOrders> logger, IConfiguration configuration, PublicVariables publicVariables, IContextService contextService)
        {
            _logger = logger;
            _configuration = configuration;
			_publicVariables = publicVariables;
			_contextService = contextService;
		}

		

		/// <summary>
		/// Returns null when Fill yields no tables, when no top-level code matches or when an
		/// exception is caught; otherwise each top-level item carries its child lists.
		/// </summary>
		public async Task<List<SuperCat_Data>> ReadCategoriesAsync(string category)
		{
			var path = _contextService.Path;
			var guid = _contextService.Guid;
			var ip = _contextService.Ip;
			try
			{
				DataSet? dsCat = new DataSet();

				var connectionString = _contextService.MsSqlConn;
				// Trailing semicolons are collapsed to one so the appended Database key stays a
				// separate pair: "Server=s;;" becomes "Server=s;Database=Pdv" when pdvDbName is
				// Pdv.
				connectionString = connectionString.TrimEnd(';') + ";";

				var pdvDbName = _contextService.PdvDbName;

				if (connectionString != null)
				{
					connectionString = connectionString + "Database=" + pdvDbName;
                    await using var connection = new SqlConnection(connectionString);
                    await using var command = new SqlCommand(@"SELECT
	RTRIM( [PdvPlu_Cve] ) AS supercategory,
	RTRIM( [PdvPlu_NomL] ) AS longname,
	RTRIM( [PdvPlu_NomC] ) AS shortname
FROM
	PdvPlu
WHERE PdvPlu_Cve Like @plu AND PdvPlu_Cve NOT LIKE '9%' AND LEN(PdvPlu_Cve) = 1;
SELECT
	RTRIM( [PdvPlu_Cve] ) AS category,
	RTRIM( [PdvPlu_NomL] ) AS longname,
	RTRIM( [PdvPlu_NomC] ) AS shortname
FROM
	PdvPlu
WHERE PdvPlu_Cve NOT LIKE '9%' AND LEN(PdvPlu_Cve) = 2;
SELECT
	RTRIM( [PdvPlu_Cve] ) AS subcategory,
	RTRIM( [PdvPlu_NomL] ) AS longname,
	RTRIM( [PdvPlu_NomC] ) AS shortname
FROM
	PdvPlu
WHERE PdvPlu_Cve NOT LIKE '9%' AND LEN(PdvPlu_Cve) = 3;", connection);
					command.CommandType = CommandType.Text;
					using (var sda = new SqlDataAdapter(command))
					{
						// Paso los parametros al DataAdapter
						command.Parameters.Add("@plu", SqlDbType.VarChar);
						// The trailing % makes this a prefix match. With category "1", only code
						// "1" passes the length-one filter, while an empty category matches every
						// one-character code.
						command.Parameters["@plu"].Value = category + "%";
						// Fill is synchronous, so it runs on a thread-pool thread; the adapter
						// opens and closes the connection itself.
						await Task.Run(() => sda.Fill(dsCat));

						if (dsCat.Tables.Count == 0)
						{
							return null;
						}
						// Fill stores the result sets in query order, so these indexes follow the
						// three SELECT statements.
						var dt = dsCat.Tables[0];
						var dtcat = dsCat.Tables[1];
						var dtsub = dsCat.Tables[2];


						if (dt.Rows.Count == 0)
						{
							return null;
						}
						// Serializing a DataTable yields an array of objects keyed by column
						// alias, so the aliases are what the model properties bind to.
						var jsonResult1 = JsonConvert.SerializeObject(dt);
						var resSuper = JsonConvert.DeserializeObject<List<SuperCat_Data>>(jsonResult1);
						var jsonResult2 = JsonConvert.SerializeObject(dtcat);
						var resCat = JsonConvert.DeserializeObject<List<Cat_Data>>(jsonResult2);
						var jsonResult3 = JsonConvert.SerializeObject(dtsub);
						var resSub = JsonConvert.DeserializeObject<List<SubCat_Data>>(jsonResult3);
						foreach (SuperCat_Data super in resSuper)
						{
							List<Cat_Data> cats = [];
							var key = super.SuperCategory;

							foreach (Cat_Data cat in resCat)
							{
								var catKey = cat.Category;
								// Nesting is by string prefix: top-level "1" takes category "12",
								// which takes subcategory "123". A child whose prefix matches no
								// parent is left out.
								if (catKey.StartsWith(key))
								{
									List<SubCat_Data> subcats = resSub.Select(subcat => new { subcat, subcat.SubCategory })
																	  .Where(aux => aux.SubCategory.StartsWith(catKey))
																	  .Select(aux => aux.subcat)
																	  .ToList();

									cat.SubCategories = subcats;
									cats.Add(cat);
								}
							}
                            super.Categories = cats;

                        }

                        return resSuper;
                    }
				}
				return null;
			}
			catch (Exception ex)
			{
				_logger.LogCritical(ex, "ReadCategoriesAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, guid, ip, path);
				return null;
			}
		}
	}
}
