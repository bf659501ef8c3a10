/*
 * Reads PLU records and button boards (tableros) from a SQL Server database whose connection
 * string and database name come from the per-request context service. Three private queries each
 * return a DataTable: GetPluAsync for PLUs, GetItemTableros_TableroIdAsync for the buttons of one
 * board and GetTablerosAsync for board headers. On a database error they log and hand back their
 * table instead of throwing. The public Read methods turn those tables into model lists, either by
 * a JSON round trip or, in ReadPresetsAsync, by joining buttons to PLUs and laying them on a grid
 * of 10 rows by 5 columns per tab through CreateCuadro and its helpers. The public methods log and
 * return null when anything throws.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.VisualBasic.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GalsaTo.Interfaces;
using GalsaTo.Models;
using ElraTo;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using static GalsaTo.Enums;

namespace GalsaTo.Services
{
    /// <summary>
    /// Keeps no per-request values in fields. Every query reads the connection string, the database
    /// name and the logging context (path, session guid, ip) from _contextService at call time.
    /// </summary>
    public class BackendPdvOnlineOrders: IBackendPdvOnlineOrders, Interfaces.OnlineOrders.IBackendPdv
    {
        private readonly ILogger<BackendPdvOnlineOrders> _logger;
        /// <summary>
        /// Read only for the comma-separated SpecialPlus key in ReadSpecialPlusAsync.
        /// </summary>
        private readonly IConfiguration _configuration;
        private readonly PublicVariables _publicVariables;
        private readonly ElraTo.Interfaces.IContextService _contextService;

        public BackendPdvOnlineOrders( ILogger<BackendPdvOnlineOrders> logger, IConfiguration configuration, PublicVariables publicVariables, ElraTo.Interfaces.IContextService contextService )
        {
            _logger = logger;
            _configuration = configuration;
            _publicVariables = publicVariables;
            _contextService = contextService;
        }

        /// <summary>
        /// Runs GetPluAsync with sorting on and maps the DataTable to PLUVista objects through a
        /// Newtonsoft JSON round trip. The round trip serializes each row as an object keyed by
        /// column alias (id, nombre_largo, precio1 and so on) and reads those keys back as
        /// properties. Because GetPluAsync logs database errors and returns its table, a failed
        /// query gives an empty list here; null comes back only when the mapping itself throws.
        /// </summary>
        public async Task<List<PLUVista>> ReadPlusAsync
        (
            string plu, int queryType, string categoria, string importe, string mod = "0"
        )
        {
            // Read before the try so the catch block has them for the log entry; every querying
            // method opens the same way.
            string path = _contextService.Path;
            string guid = _contextService.Guid;
            string ip = _contextService.Ip;

            try
            {
                // mod is passed through unchanged; a value of "1" makes GetPluAsync ignore
                // queryType.
                return JsonConvert.DeserializeObject<List<PLUVista>>( JsonConvert.SerializeObject(
                    await this.GetPluAsync(
                        plu, queryType, categoria, importe, true, mod
                    )
                ) );
            }
            catch ( Exception ex )
            {
                _logger.LogCritical( ex, "ReadPlusAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, guid, ip, path );
                return null;
            }
        }

        /// <summary>
        /// Builds one list from the PLU prefixes in the SpecialPlus configuration value. For
        /// example, "10,25" queries "10%" and then "25%" with queryType 0 and joins the rows in
        /// that order. A missing key returns null, and a key whose prefixes match nothing yields an
        /// empty list.
        /// </summary>
        public async Task<List<PLUVista>> ReadSpecialPlusAsync()
        {
            string path = _contextService.Path;
            string guid = _contextService.Guid;
            string ip = _contextService.Ip;

            try
            {
                string? specialPlus = _configuration[ "SpecialPlus" ];
                if ( specialPlus == null )
                {
                    return null;
                }
                // Entries are not trimmed, so "10, 25" searches for " 25%" with a leading space.
                string[] specialPlusArray = specialPlus.Split( ',' );

                DataTable dtPlus = new DataTable();
                bool isInitialized = false;

                foreach ( string plu in specialPlusArray )
                {
                    // Prefixes that match nothing are skipped, and so are queries that failed and
                    // came back empty.
                    DataTable dtPlu = await GetPluAsync( plu, 0, "0", "0", true );
                    if ( dtPlu != null && dtPlu.Rows.Count > 0 )
                    {
                        if ( !isInitialized )
                        {
                            // The first non-empty result supplies the column schema. Clone copies
                            // columns only, so its rows are added by the Merge below, like those
                            // of every later table.
                            dtPlus = dtPlu.Clone();
                            isInitialized = true;
                        }

                        // These tables have no primary key, so Merge appends rows instead of
                        // matching them. Overlapping prefixes such as "1" and "12" can therefore
                        // return the same item twice.
                        dtPlus.Merge( dtPlu );
                    }
                }

                // If no prefix matched, dtPlus is still the empty table created above and
                // serializes to an empty JSON array.
                return JsonConvert.DeserializeObject<List<PLUVista>>( JsonConvert.SerializeObject( dtPlus ) );
            }
            catch ( Exception ex )
            {
                _logger.LogCritical( ex, "ReadSpecialPlusAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, guid, ip, path );
                return null;
            }
        }

        /// <summary>
        /// Builds the Android layout for one tab of a board. It loads all PLUs, the board's buttons
        /// and the board header, and attaches to each button the PLU it names. It then walks the
        /// header's cuadro_config and cuadro_aspecto strings to decide which buttons are emitted
        /// and with what span. Tab 1 covers buttons 1 to 50, and any other tab value covers 51 to
        /// 100. Returns null when the board has no header row or any step throws; otherwise it
        /// returns the kept buttons in the order the button query returned them.
        /// </summary>
        public async Task<List<ItemTableroVistaAndroid>> ReadPresetsAsync(string tableroId, int tab)
        {
            string path = _contextService.Path;
            string guid = _contextService.Guid;
            string ip = _contextService.Ip;
            List<ItemTableroVistaAndroid> lstTableroWrapper = new List<ItemTableroVistaAndroid>();

            try
            {
                List<ItemTableroVista> lstItemTableroVista = new List<ItemTableroVista>();
                List<TableroVista> lstTableros = new List<TableroVista>();

                // Normalises the id to three digits, so "7" and "007" both become "007". Text that
                // is not a whole number, or is outside the Int16 range, throws into the catch and
                // the method returns null.
                tableroId = Convert.ToInt16( tableroId ).ToString().PadLeft( 3, '0' );

                // plu - item_tablero - tablero
                var taskPlu = GetPluAsync( "", 0, "", "", true );
                // The three queries open separate connections and run at the same time. The PLU
                // query gets an empty prefix, which GetPluAsync turns into "%".
                var taskItemTableros = GetItemTableros_TableroIdAsync( tableroId, true );
                var taskTableros = GetTablerosAsync( tableroId );

                await Task.WhenAll( taskPlu, taskItemTableros, taskTableros );

                // WhenAll has already completed all three tasks, so these awaits only unwrap the
                // results.
                var dtPlu = await taskPlu;
                var dtItemTableros = await taskItemTableros;
                var dtTableros = await taskTableros;

                // Index over column 0, the trimmed PLU id, used below to find each button's PLU.
                var pluIndex = SubsFuncsGeneric.BuildIndex( dtPlu, 0 );
                SubsFuncsGeneric.BuildIndex( dtItemTableros, 0 );

                // parse item tableros
                {
                    lstItemTableroVista.Clear();
                    lstTableros.Clear();

                    // Tableros
                    lstTableros.AddRange( dtTableros.Rows.Cast<DataRow>().Select( row => new TableroVista
                    {
                        id = row.Field<string>( 0 ),
                        descripcion = row.Field<string>( 1 ),
                        cuadro_config = row.Field<string>( 2 ),
                        cuadro_aspecto = row.Field<string>( 3 ),
                    } ) );

                    // Items Tablero Vista
                    foreach ( DataRow row in dtItemTableros.Rows )
                    {
                        // Starts as an empty PLUVista and is filled from the matched PLU row. It
                        // is replaced with null when the button names no PLU or names one that is
                        // not found.
                        var pluVista = new PLUVista();

                        // Columns are read by position in the button query's order; 11 and 12 are
                        // that query's NULL placeholders and are skipped. Field<int> throws on
                        // DBNull, so a null in columns 8 to 10 sends the whole call into the
                        // catch.
                        var dataItem = new ItemTableroVista
                        {
                            id = row.Field<string>( 0 ),
                            tablero_id = row.Field<string>( 1 ),
                            boton = row.Field<string>( 2 ),
                            plu_id = row.Field<string>( 3 ),
                            nombre = row.Field<string>( 4 ),
                            img = row.Field<string>( 5 ),
                            nombre_largo = row.Field<string>( 6 ),
                            nombre_corto = row.Field<string>( 7 ),
                            letra_blanca = row.Field<int>( 8 ),
                            letra_negrita = row.Field<int>( 9 ),
                            tamanio_letra = row.Field<int>( 10 ),
                            plu_vista = pluVista,
                            categoria_plu = null,
                            imagen = row.Field<bool>( 13 )
                        };

                        // plu_id is DBNull for buttons that name no PLU; those buttons end with a
                        // null plu_vista.
                        if ( row["plu_id"] is not DBNull )
                        {
                            // The key is trimmed at the end before lookup, because the index ids
                            // were already trimmed by the PLU query's LTRIM/RTRIM. A null pluIndex
                            // also leaves plu_vista null.
                            if ( pluIndex != null && pluIndex.TryGetValue( row["plu_id"].ToString()?.TrimEnd() ?? string.Empty, out var plu ) )
                            {
								// The matched entry is read by position in the PLU query's column
								// order, from 0 (id) to 19 (category). For each column, DBNull
								// maps to null for text, 0 for the prices and inv, and false for
								// category.
								if (plu?[0] is DBNull)
                                {
									pluVista.id = null;
								}
								else
								{
									pluVista.id = (string?)plu?[0];
								}							

								if (plu?[1] is DBNull)
                                {
									pluVista.nombre_largo = null;
								}
								else
                                {
									pluVista.nombre_largo = (string?)plu?[1];
								}

								if (plu?[2] is DBNull)
                                {
									pluVista.nombre_corto = null;
								}
								else
                                {
									pluVista.nombre_corto = (string?)plu?[2];
								}

								if (plu?[3] is DBNull)
                                {
									pluVista.precio1 = 0.0m;
								}
								else
                                {
									// Non-null prices are unboxed as decimal, so these columns
									// must arrive as a decimal type; any other boxed type throws
									// InvalidCastException.
									pluVista.precio1 = (decimal?)(plu?[3] ?? 0m);
								}

								if (plu?[4] is DBNull)
                                {
									pluVista.precio2 = 0.0m;
								}
								else
                                {
									pluVista.precio2 = (decimal?)(plu?[4] ?? 0m);
								}

								if (plu?[5] is DBNull)
                                {
									pluVista.precio3 = 0.0m;
								}
								else
                                {
									pluVista.precio3 = (decimal?)(plu?[5] ?? 0m);
								}

								if (plu?[6] is DBNull)
                                {
									pluVista.precio4 = 0.0m;
								}
								else
                                {
									pluVista.precio4 = (decimal?)(plu?[6] ?? 0m);
								}

								if (plu?[7] is DBNull)
                                {
									pluVista.precio5 = 0.0m;
								}
								else
                                {
									pluVista.precio5 = (decimal?)(plu?[7] ?? 0m);
								}

								if (plu?[8] is DBNull)
                                {
									pluVista.precio6 = 0.0m;
								}
								else
                                {
									pluVista.precio6 = (decimal?)(plu?[8] ?? 0m);
								}

								if (plu?[9] is DBNull)
                                {
									pluVista.precio7 = 0.0m;
								}
								else
                                {
									pluVista.precio7 = (decimal?)(plu?[9] ?? 0m);
								}

								if (plu?[10] is DBNull)
                                {
									pluVista.precio8 = 0.0m;
								}
								else
                                {
									pluVista.precio8 = (decimal?)(plu?[10] ?? 0m);
								}

								if (plu?[11] is DBNull)
                                {
									pluVista.precio9 = 0.0m;
								}
								else
                                {
									pluVista.precio9 = (decimal?)(plu?[11] ?? 0m);
								}

								if (plu?[12] is DBNull)
                                {
									pluVista.tabla_iva = null;
								}
								else
                                {
									pluVista.tabla_iva = (string?)plu?[12];
								}

								if (plu?[13] is DBNull)
                                {
									pluVista.tabla_sig = null;
								}
								else
                                {
									pluVista.tabla_sig = (string?)plu?[13];
								}

								if (plu?[14] is DBNull)
                                {
									pluVista.vec = null;
								}
								else
                                {
									pluVista.vec = (string?)plu?[14];
								}

								if (plu?[15] is DBNull)
                                {
									pluVista.mod = null;
								}
								else
                                {
									pluVista.mod = (string?)plu?[15];
								}

								if (plu?[16] is DBNull)
                                {
									pluVista.can = null;
								}
								else
                                {
									pluVista.can = (string?)plu?[16];
								}

								if (plu?[17] is DBNull)
                                {
									pluVista.txt = null;
								}
								else
                                {
									pluVista.txt = (string?)plu?[17];
								}

								if (plu?[18] is DBNull)
                                {
									pluVista.inv = 0;
								}
								else
                                {
									// A non-null inv is unboxed as int, so the column must arrive
									// as a SQL int.
									pluVista.inv = (int?)(plu?[18] ?? false);
								}

								if (plu?[19] is DBNull)
                                {
									pluVista.category = false;
								}
								else
                                {
									// Comes from the PLU query's CASE: true when LEN(aCve) is
									// under 5.
									pluVista.category = (bool?)(plu?[19] ?? false);
								}
							}
                            else
                            {
                                pluVista = null;
                            }
                        }
                        else
                        {
                            pluVista = null;
                        }

                        // Set again because pluVista may have been set to null above, after the
                        // initializer captured the original object.
                        dataItem.plu_vista = pluVista;

                        lstItemTableroVista.Add( dataItem );
                    }
                }
                // parse data for slot
                string cuadroConfig;
                string cuadroAspecto;

                if ( lstTableros.Count > 0 )
                {
                    // Only the first header row supplies the two layout strings.
                    cuadroConfig = lstTableros[ 0 ].cuadro_config;
                    cuadroAspecto = lstTableros[ 0 ].cuadro_aspecto;
                }
                else
                {
                    // No header row means the id matched no board or the header query failed; the
                    // result is then null rather than an empty list.
                    return null;
                }

                int minLimit;
                int maxLimit;

                // Any tab other than 1 selects the second half, buttons 51 to 100.
                if ( tab == 1 )
                {
                    minLimit = 0;
                    maxLimit = 50;
                }
                else
                {
                    minLimit = 50;
                    maxLimit = 100;
                }

                lstTableroWrapper.Clear();
                // Index i ties together character i of cuadro_config, character i of
                // cuadro_aspecto and the i-th button row. If the aspect string or the button list
                // is shorter than the config string, the indexer throws and the catch returns
                // null.
                for ( int i = 0; i <= cuadroConfig.Length - 1; i++ )
                {
                    char aspecto = cuadroAspecto[ i ];
                    char config = cuadroConfig[ i ];
                    // boton is stored as text. A null gives 0, which no tab accepts, and
                    // non-numeric text throws FormatException into the catch.
                    int boton = Convert.ToInt32( lstItemTableroVista[ i ].boton );

                    // Keeps only buttons in this tab's range; for example, tab 1 accepts 1 to 50
                    // and drops 0 and 51.
                    if ( boton > minLimit & boton <= maxLimit )
                    {
                        // The span rules below count the button's place within its tab, 1 to 50.
                        int posicion = boton - minLimit;
                        // cuadro_aspecto picks the span, matching tipo in CreateCuadro: '0' is a
                        // single cell, '1' two columns, '2' two rows and '3' two by two. Any other
                        // character drops the button, and a config character of 'e' drops it in
                        // every case.
                        switch ( aspecto )
                        {
                            case '3':
                                // A two-by-two cell must not start on row 9 or in column 4.
                                // Position 10, 20 and 30 fall on row 9 (CalculateRow), 40 also
                                // falls on row 9, and 41 to 50 fall in column 4 (CalculateColumn).
                                // So position 25 is emitted, while 30 and 45 are not.
                                if ( (config != 'e') & posicion != 10 & posicion != 20 & posicion != 30 & posicion < 40 )
                                {
                                    lstTableroWrapper.Add( CreateCuadro( boton, lstItemTableroVista[ i ], 3 ) );
                                }

                                break;
                            case '2':
                                // A button spanning two rows is skipped wherever it falls on row
                                // 9, which is position 10, 20, 30, 40 or 50. For example, boton 57
                                // in tab 2 has position 7 and is kept.
                                if ( (config != 'e') & posicion != 10 & posicion != 20 & posicion != 30 & posicion != 40 & posicion != 50 )
                                {
                                    lstTableroWrapper.Add( CreateCuadro( boton, lstItemTableroVista[ i ], 2 ) );
                                }

                                break;
                            case '1':
                                // A button spanning two columns is kept only outside column 4,
                                // which means position 1 to 40.
                                if ( (config != 'e') & posicion <= 40 )
                                {
                                    lstTableroWrapper.Add( CreateCuadro( boton, lstItemTableroVista[ i ], 1 ) );
                                }

                                break;
                            case '0':
                                if ( config != 'e' )
                                {
                                    // tipo defaults to 0, the single-cell layout.
                                    lstTableroWrapper.Add( CreateCuadro( boton, lstItemTableroVista[ i ] ) );
                                }

                                break;
                        }
                    }
                }
            }
            catch ( Exception ex )
            {
                _logger.LogCritical( ex, "GetPresetsAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, guid, ip, path );
                return null;
            }

            // Reached only when nothing threw. The list may be empty if no button passed the
            // filters.
            return lstTableroWrapper;
        }

        /// <summary>
        /// Returns board headers mapped by a JSON round trip. A null or empty tableroId lists every
        /// board; otherwise GetTablerosAsync pads the id to three digits. A failed query yields an
        /// empty list, since GetTablerosAsync logs and returns its table.
        /// </summary>
        public async Task<List<TableroVistaCatalogo>> ReadPresetsCatalogAsync(string tableroId)
        {
			string path = _contextService.Path;
			string guid = _contextService.Guid;
			string ip = _contextService.Ip;

			try
            {
                return JsonConvert.DeserializeObject<List<TableroVistaCatalogo>>( JsonConvert.SerializeObject(
                    await GetTablerosAsync( tableroId )
                ) );
            }
            catch ( Exception ex )
            {
                _logger.LogCritical( ex, "ReadPresetsCatalogAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, guid, ip, path );
                return null;
            }
        }

        /// <summary>
        /// Builds and runs the PLU query against vwPlu and returns the rows in a DataTable. The
        /// columns are aliased to PLUVista's property names in a fixed order, which
        /// ReadPresetsAsync reads by position. On any exception it logs and returns the same
        /// DataTable instead of throwing, so callers never receive null from it.
        /// </summary>
        private async Task<DataTable> GetPluAsync
        (
            string plu, int queryType, string categoria, string importe, bool sort = false, string mod = "0"
        )
        {
            string path = _contextService.Path;
            string guid = _contextService.Guid;
            string ip = _contextService.Ip;
            // A mod of "1" replaces the caller's queryType with 4.
            if ( mod == "1" )
            {
                queryType = 4;
            }

            DataTable dt = new DataTable();

            try
            {
                
				// Column order matters, because ReadPresetsAsync reads these columns by index 0 to
				// 19. In the category CASE, SQL Server converts the '5' literal to a number to
				// compare it with LEN.
				var query = @"
SELECT
    LTRIM( RTRIM( [aCve] ) ) AS id,
    LTRIM( RTRIM( [aNomL] ) ) AS nombre_largo,
    LTRIM( RTRIM( [aNomC] ) ) AS nombre_corto,
    [aPre1] AS precio1,
    [aPre2] AS precio2,
    [aPre3] AS precio3,
    [aPre4] AS precio4,
    [aPre5] AS precio5,
    [aPre6] AS precio6,
    [aPre7] AS precio7,
    [aPre8] AS precio8,
    [aPre9] AS precio9,
    [aTabIva] AS tabla_iva,
    [aTab] AS tabla_sig,
    [aVec] AS vec,
    [aMod] AS [mod],
    LTRIM([aCan]) AS can,
    [aTxtPlu] AS txt,
    [aInv] AS inv,
    CASE
       WHEN LEN(aCve) < '5' THEN
       cast(1 as bit) ELSE cast(0 as bit)
    END AS category
FROM
    vwPlu";

                // The prefix becomes a LIKE pattern: null or empty becomes "%", which matches
                // everything, and "12" becomes "12%". Any % or _ in the input also acts as a
                // wildcard. Only the PLU query type uses this parameter.
                if ( String.IsNullOrEmpty( plu ) )
                {
                    plu = "%";
                }
                else
                {
                    plu += "%";
                }

                var parameters = new List<SqlParameter>();

                // Deptos keeps one-character keys and Pluc keeps two- or three-character keys. A
                // queryType that matches no case adds no WHERE clause and returns every row.
                switch ( queryType )
                {
                    case (int)SqlPLUQueryType.PLU:
                        query += " WHERE aCve LIKE @plu ";
                        parameters.Add( new SqlParameter( "@plu", plu ) );
                        break;
                    case (int)SqlPLUQueryType.Pluc:
                        query += " WHERE LEN(aCve) > '1' AND LEN(aCve) <= '3' ";
                        break;
                    case (int)SqlPLUQueryType.Deptos:
                        query += " WHERE LEN(aCve) = '1' ";
                        break;
                    case (int)SqlPLUQueryType.PlusConFiltros:
                        // categoria becomes a prefix pattern in the same way as plu. importe is
                        // sent as a string, so SQL Server converts it for the comparison with
                        // aPre1; a value it cannot convert makes the query fail, which is logged
                        // and yields an empty table.
                        query += @" WHERE aCve LIKE @categoria AND LEN(aCve) > '1' AND aPre1 >= @importe AND aMod = '0' ";
                        parameters.Add( new SqlParameter( "@categoria", categoria + "%" ) );
                        parameters.Add( new SqlParameter( "@importe", importe ?? string.Empty ) );
                        break;
                    case (int)SqlPLUQueryType.Mods:
                        query += " WHERE aMod = '1' ";
                        break;
                }

                if ( sort )
                {
                    // id is the trimmed aCve alias, so this orders by key text.
                    query += " ORDER BY id";
                }

                // Conection String
                string connString = _contextService.MsSqlConn?.TrimEnd( ';' ) + ";";
                // Trailing semicolons are stripped from MsSqlConn and one is added back before
                // Database is appended. For example, "Server=s;User Id=u;;" becomes "Server=s;User
                // Id=u;Database=name". A null MsSqlConn leaves only ";Database=name".
                string databaseName = _contextService.PdvDbName;
                connString += $"Database={databaseName}";

                // Each call opens and closes its own connection, which is what lets
                // ReadPresetsAsync run its three queries at once.
                await using ( SqlConnection sqlConnection = new SqlConnection( connString ) )
                {
                    await using ( SqlCommand sqlCommand = new SqlCommand( query, sqlConnection ) )
                    {
                        sqlCommand.CommandType = CommandType.Text;
                        sqlCommand.Parameters.AddRange( parameters.ToArray() );
                        await sqlConnection.OpenAsync();
                        var rdr = await sqlCommand.ExecuteReaderAsync();
                        // Load reads every row from the reader and builds the columns from the
                        // reader's schema.
                        dt.Load( rdr );
                        await sqlConnection.CloseAsync();
                    }
                }
            }
            catch ( Exception ex )
            {
                _logger.LogCritical( ex, "GetPluAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, guid, ip, path );
            }

            return dt;
        }

        /// <summary>
        /// Loads the buttons of one board from vwTbc where aTab equals tableroId, compared as given
        /// with no padding here. Columns 11 and 12 are NULL placeholders that keep imagen at index
        /// 13, where ReadPresetsAsync reads it. imagen is true whenever aImg is not NULL. Errors
        /// are logged and the table is returned.
        /// </summary>
        private async Task<DataTable> GetItemTableros_TableroIdAsync(string tableroId, bool sort = false)
        {
			string path = _contextService.Path;
			string guid = _contextService.Guid;
			string ip = _contextService.Ip;

			DataTable dt = new DataTable();

            try
            {
				string query = @"
SELECT
    [aCve] AS id,
    [aTab] AS tablero_id,
    [aBtn] AS boton,
    [aPlu] AS plu_id,
    LTRIM( RTRIM( [aTxt] ) ) AS nombre,
    LTRIM( RTRIM( [aImg] ) ) AS img,
    LTRIM( RTRIM( [aNomL] ) ) AS nombre_largo,
    LTRIM( RTRIM( [aNomC] ) ) AS nombre_corto,
    [aNegBla] AS letra_blanca,
    [aNorNeg] AS letra_negrita,
    [aTamLet] AS tamanio_letra,
    NULL AS plu_vista,
    NULL AS categoria_plu,
    CASE
        WHEN aImg IS NULL THEN
        CAST ( 0 AS BIT ) ELSE CAST ( 1 AS BIT )
    END AS imagen
FROM
    vwTbc
WHERE
    [aTab] = @tableroId ";

                if ( sort )
                {
                    // ReadPresetsAsync pairs the i-th row in this order with the i-th layout
                    // character.
                    query += " ORDER BY boton ASC";
                }

                // Conection String
                string connString = _contextService.MsSqlConn?.TrimEnd(';') + ";";
				string databaseName = _contextService.PdvDbName;
				connString += $"Database={databaseName}";

				await using ( SqlConnection sqlConnection = new SqlConnection( connString ) )
                {
					await using (SqlCommand sqlCommand = new SqlCommand(query, sqlConnection))
                    {
                        sqlCommand.CommandType = System.Data.CommandType.Text;
                        // A null id is sent as an empty string rather than as a null parameter
                        // value.
                        sqlCommand.Parameters.AddWithValue( "@tableroId", tableroId ?? string.Empty );
                        await sqlConnection.OpenAsync();
                        var rdr = await sqlCommand.ExecuteReaderAsync();
                        dt.Load( rdr );
                        await sqlConnection.CloseAsync();
                    }
                }
            }
            catch ( Exception ex )
            {
                _logger.LogCritical( ex, "GetItemTablerosAsync_TableroId - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, guid, ip, path );
            }

            return dt;
        }

        /// <summary>
        /// Loads board headers from PdvTbt. A null or empty tableroId returns all of them;
        /// otherwise the query keeps the row whose key equals the id padded to three digits, for
        /// example "7" becomes "007". Ids of three or more characters are sent unchanged. Errors
        /// are logged and the table is returned.
        /// </summary>
        private async Task<DataTable> GetTablerosAsync(string tableroId = "")
        {
			string path = _contextService.Path;
			string guid = _contextService.Guid;
			string ip = _contextService.Ip;

			DataTable dt = new DataTable();

			try
            {
				string query = @"
SELECT [PdvTbt_Cve] as id
      ,LTRIM(RTRIM([PdvTbt_Des])) AS descripcion
      ,[PdvTbt_Exh] AS cuadro_config
      ,[PdvTbt_Cua] AS cuadro_aspecto
  FROM [dbo].[PdvTbt]";

                string? tableroIdParam = null;

                if ( !String.IsNullOrEmpty( tableroId ) )
                {
                    query += " WHERE [PdvTbt_Cve] = @tableroId";
                    tableroIdParam = tableroId.PadLeft(3, '0');
                }

                // Conection String
                string connString = _contextService.MsSqlConn?.TrimEnd( ';' ) + ";";
				string databaseName = _contextService.PdvDbName;
				connString += $"Database={databaseName}";

				await using ( SqlConnection sqlConnection = new SqlConnection( connString ) )
				{
					await using (SqlCommand sqlCommand = new SqlCommand(query, sqlConnection))
					{
						sqlCommand.CommandType = CommandType.Text;
						// The parameter is added only when the WHERE clause was appended to use
						// it.
						if ( tableroIdParam != null )
						{
							sqlCommand.Parameters.AddWithValue( "@tableroId", tableroIdParam );
						}
						await sqlConnection.OpenAsync();
						var rdr = await sqlCommand.ExecuteReaderAsync();
						dt.Load( rdr );
						await sqlConnection.CloseAsync();
					}
				}
            }
            catch ( Exception ex )
            {
                _logger.LogCritical( ex, "GetTablerosAsync - {ex} -- SessionID: {guid} ip: {ip} path: {path}", ex.Message, guid, ip, path );
            }

            return dt;
        }

        /// <summary>
        /// Wraps one button as an ItemTableroVistaAndroid. tipo sets the span and weights (0 single
        /// cell, 1 two columns, 2 two rows, 3 both, with 0.1 weight per spanned cell). boton sets
        /// the grid row and column, and img decides color_image. It also clears itemAspecto.imagen
        /// when img names a color, and GetViewType reads that flag. A tipo outside 0 to 3 returns
        /// an object with every property at its default.
        /// </summary>
        private static ItemTableroVistaAndroid CreateCuadro( int boton, ItemTableroVista itemAspecto, int tipo = 0)
        {
            ItemTableroVistaAndroid tempTableroVista = new ItemTableroVistaAndroid();
            int rowSpan, columnSpan;
            decimal columnWeight, rowWeight;

            switch (tipo)
            {

                case 0:
                    rowSpan = 1;
                    columnSpan = 1;
                    columnWeight = 0.1m;
                    rowWeight = 0.1m;
                    break;
                case 1:
                    rowSpan = 1;
                    columnSpan = 2;
                    columnWeight = 0.2m;
                    rowWeight = 0.1m;
                    break;
                case 2:
                    rowSpan = 2;
                    columnSpan = 1;
                    columnWeight = 0.1m;
                    rowWeight = 0.2m;
                    break;
                case 3:
                    rowSpan = 2;
                    columnSpan = 2;
                    columnWeight = 0.2m;
                    rowWeight = 0.2m;
                    break;
                default:
                    return tempTableroVista;
            }

            string colorImage = null;
			// img holds either a color name or a file path. GetColorByNombre returns a hex code,
			// the "SinColor" marker, or null, and null means img is treated as a path.
			if (!string.IsNullOrEmpty(itemAspecto.img))
			{
				string color = GetColorByNombre(itemAspecto.img);
				if (string.IsNullOrEmpty(color))
				{
                    colorImage = itemAspecto.img;

                    string v = colorImage;
                    // Keeps the part after the first "Pdv\" and switches to forward slashes, so
                    // "x\Pdv\menu\a.png" becomes "menu/a.png". If "Pdv\" is absent, IndexOf gives
                    // -1, num is 3, and only the first three characters are dropped.
                    int num = colorImage.IndexOf("Pdv\\", StringComparison.InvariantCultureIgnoreCase) + 4;
                    colorImage = v.Substring(num, v.Length - num);
                    colorImage = colorImage.Replace("\\", "/");
                }
				else if (string.Compare(color, "SinColor", CultureInfo.CurrentCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth) == 0)
				{
                    // "Sin color" gives no color at all: an empty color_image, with imagen
                    // cleared.
                    colorImage = "";
                    itemAspecto.imagen = false;
                }
				else
				{
                    // For a named color, color_image is its hex code and imagen is likewise
                    // cleared.
                    colorImage = color;
                    itemAspecto.imagen = false;
                }
			}

            // Row comes from the button's last digit and column from its block of ten.
            var rowButton = CalculateRow(boton.ToString());
            var columnButton = CalculateColumn( boton );
            var hasItemPlu = !string.IsNullOrEmpty(itemAspecto.plu_id);
            var tamanioLetra = itemAspecto.tamanio_letra;
            // Must run after the color branch above, since it reads the imagen flag that branch
            // may have cleared.
            var viewType = GetViewType( itemAspecto );
            // The int flags become booleans, and only the value 1 counts as true.
            var letraBlanca = itemAspecto.letra_blanca == 1;
            var letraNegrita = itemAspecto.letra_negrita == 1;


            tempTableroVista = new ItemTableroVistaAndroid
            {
                row_span = rowSpan,
                column_span = columnSpan,
                row = rowButton,
                column = columnButton,
                color_image = colorImage,
                has_item = hasItemPlu,
                column_weight = columnWeight,
                row_weight = rowWeight,
                item_aspecto = itemAspecto,
                letra_blanca = letraBlanca,
                letra_negrita = letraNegrita,
                tamanio_letra = tamanioLetra,
                view_type = viewType,
            };

            return tempTableroVista;
        }

        /// <summary>
        /// Maps a color name to a hex code, ignoring case, kana type and width under the current
        /// culture; for example "azul claro" becomes "#add8e6". "Sin color" yields the "SinColor"
        /// marker that CreateCuadro checks for. Any other text, including null or empty, yields
        /// null, which CreateCuadro treats as a file path.
        /// </summary>
        private static string GetColorByNombre(string nombre)
        {
			// null is compared as an empty string, which matches no name.
			var text = nombre ?? "";
			string text2;
			if ( string.Compare( text, "Amarillo", CultureInfo.CurrentCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth ) == 0 )
			{
				text2 = "#ffff00";
				return text2;
			}

			if ( string.Compare( text, "Amarillo claro", CultureInfo.CurrentCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth ) == 0 )
			{
				text2 = "#ffffe0";
				return text2;
			}

			if ( string.Compare( text, "Azul", CultureInfo.CurrentCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth ) == 0 )
			{
				text2 = "#0000ff";
				return text2;
			}

			if ( string.Compare( text, "Azul claro", CultureInfo.CurrentCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth ) == 0 )
			{
				text2 = "#add8e6";
				return text2;
			}

			if ( string.Compare( text, "Blanco", CultureInfo.CurrentCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth ) == 0 )
			{
				text2 = "#ffffff";
				return text2;
			}

			if ( string.Compare( text, "Café", CultureInfo.CurrentCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth ) == 0 )
			{
				text2 = "#a52a2a";
				return text2;
			}

			if ( string.Compare( text, "Café claro", CultureInfo.CurrentCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth ) == 0 )
			{
				text2 = "#d2b48c";
				return text2;
			}

			if ( string.Compare( text, "Cyan", CultureInfo.CurrentCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth ) == 0 )
			{
				text2 = "#00ffff";
				return text2;
			}

			if ( string.Compare( text, "Gris", CultureInfo.CurrentCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth ) == 0 )
			{
				text2 = "#808080";
				return text2;
			}

			if ( string.Compare( text, "Gris claro", CultureInfo.CurrentCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth ) == 0 )
			{
				text2 = "#d3d3d3";
				return text2;
			}

			if ( string.Compare( text, "Magenta", CultureInfo.CurrentCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth ) == 0 )
			{
				text2 = "#ff00ff";
				return text2;
			}

			if ( string.Compare( text, "Morado", CultureInfo.CurrentCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth ) == 0 )
			{
				text2 = "#800080";
				return text2;
			}

			if ( string.Compare( text, "Morado claro", CultureInfo.CurrentCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth ) == 0 )
			{
				text2 = "#9370db";
				return text2;
			}

			if ( string.Compare( text, "Naranja", CultureInfo.CurrentCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth ) == 0 )
			{
				text2 = "#ffa600";
				return text2;
			}

			if ( string.Compare( text, "Negro", CultureInfo.CurrentCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth ) == 0 )
			{
				text2 = "#000000";
				return text2;
			}

			if ( string.Compare( text, "Rojo", CultureInfo.CurrentCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth ) == 0 )
			{
				text2 = "#ff0000";
				return text2;
			}

			if ( string.Compare( text, "Rosa", CultureInfo.CurrentCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth ) == 0 )
			{
				text2 = "#ffc0cb";
				return text2;
			}

			if ( string.Compare( text, "Rosa claro", CultureInfo.CurrentCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth ) == 0 )
			{
				text2 = "#ffb6c1";
				return text2;
			}

			if ( string.Compare( text, "Verde", CultureInfo.CurrentCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth ) == 0 )
			{
				text2 = "#008000";
				return text2;
			}

			if ( string.Compare( text, "Verde claro", CultureInfo.CurrentCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth ) == 0 )
			{
				text2 = "#90ee90";
				return text2;
			}

			if ( string.Compare( text, "Violeta", CultureInfo.CurrentCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth ) == 0 )
			{
				text2 = "#ee82ee";
				return text2;
			}

			if ( string.Compare( text, "Sin color", CultureInfo.CurrentCulture, CompareOptions.IgnoreCase | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth ) == 0 )
			{
				text2 = "SinColor";
				return text2;
			}

			text2 = null;
			return text2;
		}

        /// <summary>
        /// Returns the 0-based row from the last digit of boton: 23 gives 3 and row 2, and 30 gives
        /// 0 and row 9, so each tab has rows 0 to 9. The text is parsed with the Visual Basic
        /// Conversions helper, which throws on non-numeric input.
        /// </summary>
        private static int CalculateRow(string boton)
        {
			var num = (int)Math.Round( Conversions.ToDouble( boton ) % 10.0 );
			if (num == 0)
			{
				return 9;
			}

			return num - 1;
		}

        /// <summary>
        /// Puts each block of ten buttons in one column and restarts at 51. So 1-10 and 51-60 are
        /// column 0, 41-50 and 91-100 are column 4, and 57 gives 0. Anything outside 1 to 100
        /// returns -1, but ReadPresetsAsync only passes buttons from 1 to 100.
        /// </summary>
        private static int CalculateColumn(int boton)
        {
            int num = boton;
            if (1 <= num && num <= 10)
            {
                return 0;
            }

            int num2 = boton;
            if (11 <= num2 && num2 <= 20)
            {
                return 1;
            }

            int num3 = boton;
            if (21 <= num3 && num3 <= 30)
            {
                return 2;
            }

            int num4 = boton;
            if (31 <= num4 && num4 <= 40)
            {
                return 3;
            }

            int num5 = boton;
            if (41 <= num5 && num5 <= 50)
            {
                return 4;
            }

            int num6 = boton;
            if (51 <= num6 && num6 <= 60)
            {
                return 0;
            }

            int num7 = boton;
            if (61 <= num7 && num7 <= 70)
            {
                return 1;
            }

            int num8 = boton;
            if (71 <= num8 && num8 <= 80)
            {
                return 2;
            }

            int num9 = boton;
            if (81 <= num9 && num9 <= 90)
            {
                return 3;
            }

            int num10 = boton;
            if (91 <= num10 && num10 <= 100)
            {
                return 4;
            }

            return -1;
        }

        /// <summary>
        /// Picks the view type from img, nombre and imagen. With no img the type is Blanco; with
        /// img and a name it is TextWithImage or Text depending on imagen; with img and no name it
        /// is Image or OnlyImage. CreateCuadro clears imagen for color names, so a color button
        /// ends up as Text or OnlyImage. A null item gives NoData.
        /// </summary>
        private static int GetViewType(ItemTableroVista itemTablero)
        {
            if (itemTablero != null)
            {
                if (!string.IsNullOrEmpty(itemTablero.img))
                {
                    if (!string.IsNullOrEmpty(itemTablero.nombre))
                    {
                        if (itemTablero.imagen) return (int)ItemTableroVistaViewType.TextWithImage;
                        else return (int)ItemTableroVistaViewType.Text;
                    }
                    else
                    {
                        if (itemTablero.imagen) return (int)ItemTableroVistaViewType.Image;
                        else return (int)ItemTableroVistaViewType.OnlyImage;
                    }
                }
                else
                {
                    return (int)ItemTableroVistaViewType.Blanco;
                }
            }
            else
            {
                return (int)ItemTableroVistaViewType.NoData;
            }
        }
    }
}
