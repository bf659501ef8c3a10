/*
 * Reads a three-level category tree from the point-of-sale database and returns it as nested
 * objects. One batch of three queries fetches one-, two- and three-character codes, skipping any
 * code that starts with 9; the caller's prefix filters only the top level. The flat rows are
 * turned into model lists, and each lower-level list is then attached under the parent whose code
 * it starts with. On any exception, or when no top-level rows come back, the method returns null.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Data;
using GalsaTo.Interfaces.PdvData;
using GalsaTo.Models;
using ElraTo;
using ElraTo.Interfaces;
using Microsoft.Data.SqlClient;
using System.Xml;

namespace GalsaTo.Services.PdvData;

public class Categories : ICategories
{
    private readonly ILogger<Categories> _logger;
    private readonly IConfiguration _configuration;
    private readonly PublicVariables _publicVariables;
    private readonly IContextService _contextService;
    
    public Categories(
        ILogger<Categories> logger,
        IConfiguration configuration,
        PublicVariables publicVariables,
        IContextService contextService)
    {
        _logger = logger;
        _configuration = configuration;
        _publicVariables = publicVariables;
        _contextService = contextService;
    }
    
    /// <summary>
    /// Se leen las categorías de la BD
    /// </summary>
    public async Task<List<SuperCat_Data>?> ReadCategoriesAsync( string category ) {

        // These request details are read before the try block so that the catch handler can log
        // them.
        var path = _contextService.Path;
        var guid = _contextService.Guid;
        var ip = _contextService.Ip;

        try {

            var dsCat = new DataSet();
            // Trimming and re-adding the separator leaves exactly one semicolon before the
            // database name, so "Server=x;;" becomes "Server=x;Database=db".
            var conString = _contextService.MsSqlConn.TrimEnd(';') + ";";
            var dbname = _contextService.PdvDbName;

            if ( conString is null ) return null;

            conString = conString + "Database=" + dbname;

            await using var connection = new SqlConnection( conString );

            #region Consultar las categorías
            
            // The three result sets come back in this order, and the table indexes below depend on
            // it.
            var consulta = "SELECT\r\n" + //
                           "	RTRIM( [PdvPlu_Cve] ) AS supercategory,\r\n" + //
                           "	RTRIM( [PdvPlu_NomL] ) AS longname,\r\n" + //
                           "	RTRIM( [PdvPlu_NomC] ) AS shortname\r\n" + //
                           "FROM\r\n" + //
                           "	PdvPlu\r\n" + //
                           "WHERE PdvPlu_Cve Like @plu AND PdvPlu_Cve NOT LIKE '9%' AND LEN(PdvPlu_Cve) = 1;\r\n" + //
                           "SELECT\r\n" + //
                           "	RTRIM( [PdvPlu_Cve] ) AS category,\r\n" + //
                           "	RTRIM( [PdvPlu_NomL] ) AS longname,\r\n" + //
                           "	RTRIM( [PdvPlu_NomC] ) AS shortname\r\n" + //
                           "FROM\r\n" + //
                           "	PdvPlu\r\n" + //
                           "WHERE PdvPlu_Cve NOT LIKE '9%' AND LEN(PdvPlu_Cve) = 2;\r\n" + //
                           "SELECT\r\n" + //
                           "	RTRIM( [PdvPlu_Cve] ) AS subcategory,\r\n" + //
                           "	RTRIM( [PdvPlu_NomL] ) AS longname,\r\n" + //
                           "	RTRIM( [PdvPlu_NomC] ) AS shortname\r\n" + //
                           "FROM\r\n" + //
                           "	PdvPlu\r\n" + //
                           "WHERE PdvPlu_Cve NOT LIKE '9%' AND LEN(PdvPlu_Cve) = 3;";

            #endregion
            
            await using var command = new SqlCommand( consulta, connection );
            command.CommandType = CommandType.Text;
            
            using var sda = new SqlDataAdapter( command );
            // The trailing wildcard turns the argument into a prefix match on the top-level code.
            // An empty argument gives "%", which returns every one-character code not starting
            // with 9.
            command.Parameters.Add( "@plu", SqlDbType.VarChar ).Value = category + "%";

            // Fill is synchronous, so it runs on a pool thread. The adapter opens and closes the
            // connection itself.
            await Task.Run( () => sda.Fill( dsCat ) );

            if ( dsCat.Tables.Count == 0 ) {
                return null;
            }

            // Tables 0, 1 and 2 hold the one-, two- and three-character levels.
            var dtSuperCat = dsCat.Tables[0];
            var dtCat = dsCat.Tables[1];
            var dtSubCat = dsCat.Tables[2];

            // An empty top level means nothing matched the prefix, and the caller gets null rather
            // than an empty list.
            if( dtSuperCat.Rows.Count == 0 ) {
                return null;
            }
            
            // Serializing a DataTable gives an array of row objects keyed by the column aliases,
            // so the model properties must match those alias names.
            var superCat = JsonConvert.DeserializeObject<List<SuperCat_Data>>(JsonConvert.SerializeObject(dtSuperCat));
            var cat = JsonConvert.DeserializeObject<List<Cat_Data>>(JsonConvert.SerializeObject(dtCat));
            var subCat = JsonConvert.DeserializeObject<List<SubCat_Data>>(JsonConvert.SerializeObject(dtSubCat));

            foreach (var infoSuperCat in superCat)
            {
                var dataCat = new List<Cat_Data>();    
                var superCategory = infoSuperCat.SuperCategory;
                foreach (var infoCat in cat)
                {
                    var cate = infoCat.Category;
                    
                    // With a one-character parent and a two-character child, each category matches
                    // the parent sharing its first character, so "12" lands under "1".
                    if (cate.StartsWith(superCategory))
                    {
                        // Subcategories are matched by the full category code, so "123" attaches
                        // to category "12".
                        var listSubCat = subCat.Select( subcat => new{ subcat, sbc = subcat.SubCategory } )
                            .Where( a => a.sbc.StartsWith( cate ) )
                            .Select( a => a.subcat )
                            .ToList();
                        
                        infoCat.SubCategories = listSubCat;
                        dataCat.Add(infoCat);
                    }
                }

                infoSuperCat.Categories = dataCat;
            }

            JsonConvert.SerializeObject( superCat, Newtonsoft.Json.Formatting.Indented );
            
            return superCat;
        }
        catch( Exception ex ) {
            // The exception is logged with session, IP and path, and null is returned.
            _logger.LogCritical( ex, "ReadCategoriesAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, guid, ip, path );
            return null;
        }
    }
}
