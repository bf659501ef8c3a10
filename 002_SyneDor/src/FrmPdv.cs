/*
 * Loads the sales database into a grid and reads its starting folio. On form load it copies
 * settings from Program.Configuration and checks through the master database that the configured
 * sales database exists. If it does, it fills the grid from either the data table or the
 * salestotals table, chosen by _sales. It then reads the lowest positive folio from pdvcta into
 * the start-folio box and date label. Every query builds its connection string the same way:
 * trailing semicolons are trimmed from the configured string, then one semicolon and a Database
 * key are added. Fields set here, above all _dbName, are used by the handlers in the helper
 * partial.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using SyneDor.Classes;

namespace SyneDor;
public partial class FrmPdv : Form
{
   /// <summary>
   /// Settings are copied from configuration by LoadData, and again by each query method in the
   /// helper partial.
   /// </summary>
   private bool _maintenanceMode;
   private bool _debugMode;
   private string? _connectionString;
   private string? _apiKey;
   private string? _dbName;
   /// <summary>
   /// Holds the Ventas checkbox value, copied when a load button is pressed. ReadDataFromBdAsync
   /// reads it to choose salestotals over data, and ReadTicketsFromDbAsync reads it to add the
   /// amount columns.
   /// </summary>
   private bool _sales;
   /// <summary>
   /// Counts the pdvcta rows that ValidateCalcs has updated. It is reset to zero at the start of
   /// each run and shown in the completion message.
   /// </summary>
   private int _pbValue;
   /// <summary>
   /// Starts as the constructor text. ValidateCalcs overwrites it with the current row's account,
   /// pointer and date, and the progress callback appends it to label1.
   /// </summary>
   private string? _msgLabel;
   /// <summary>
   /// Holds the lowest folio above zero in pdvcta. It stays 0 until one is found.
   /// </summary>
   private long minFol;
   /// <summary>
   /// Holds the start folio that the Faltantes handler parses from txbMinFol. ReadMissingFolAsync
   /// places it into its query.
   /// </summary>
   private long minFolDb;
   /// <summary>
   /// DateTime.MinValue means no date was read; the label then shows "No hay fecha".
   /// </summary>
   private DateTime minFolDate = DateTime.MinValue;

   public FrmPdv(string msgLabel)
   {
      _msgLabel = msgLabel;
      InitializeComponent();
   }

   /// <summary>
   /// Any exception that escapes LoadData during form load is discarded here.
   /// </summary>
   private async void FrmPdv_Load(object sender, EventArgs e)
   {
      try
      {
         await LoadData();
      }
      catch
      {
      }
   }

   /// <summary>
   /// Carga de datos de configuración necesarios para yna base de datos
   /// y ubica si existe la base PdvVentas
   /// </summary>
   /// <returns></returns>
   private async Task LoadData()
   {
      // Convert.ToBoolean returns false for a missing key (null).
      _maintenanceMode = Convert.ToBoolean(Program.Configuration["MaintenanceMode"]);
      _debugMode = Convert.ToBoolean(Program.Configuration["DebugMode"]);
      _connectionString = Program.Configuration["ConnectionStrings:MSSqlConnection"];
      _apiKey = Program.Configuration["Authentication:ApiKey"];
      // The configured name is used when the key exists; BdPdv_Ventas is used only when it is
      // absent. The button handlers later pass this _dbName to their queries.
      _dbName = Program.Configuration["PdvSalesDbName"] ?? "BdPdv_Ventas"; // Default DB

      // Lee la BD seleccionada
      if (await CheckDatabaseExists(_dbName) is true)
      {
         await ReadDataFromBdAsync(_dbName);

         // Runs after the grid load; its lblCount write shows the grid's row count again.
         await Read1stFolFromBdAsync(_dbName);
      }
      else
      {
         // CheckDatabaseExists also returns false when the server can't be reached, so a
         // connection failure shows this same message.
         _ = MessageBox.Show($"No se encuentra {_dbName}.",
                           "Error",
                           MessageBoxButtons.OK,
                           MessageBoxIcon.Error);
      }

      // Esconde botón de eliminar duplicados
      btnDelDups.Visible = false;
   }

   /// <summary>
   /// Determina si existe la BD en el servidor local
   /// </summary>
   /// <param name="database"></param>
   /// <returns></returns>
   public async Task<bool> CheckDatabaseExists(string database)
   {
      // Returns true only when master's sysdatabases has a row with the given name. Any exception,
      // including a failed connection, gives false.
      bool bRet = false;

      try
      {
         // Get a new connection string
         string connectionString = Program.Configuration["ConnectionStrings:MSSqlConnection"]?.TrimEnd(';') + ";";
         // Connects to master because the target database may not exist. For example, "Server=x;;"
         // becomes "Server=x;Database=master". If the setting is absent, the result is just
         // ";Database=master".
         connectionString += "Database=master";

         using SqlConnection connection = new SqlConnection(connectionString);
         connection.Open();

         string sqlCommand = "SELECT * FROM master.dbo.sysdatabases WHERE name=@database";

         // Prepare query
         using SqlCommand command = new SqlCommand(sqlCommand, connection);
         command.Parameters.AddWithValue("@database", database);

         // Execute query
         using SqlDataReader reader = await command.ExecuteReaderAsync();
         // The row contents are not read; having at least one matching row is enough.
         bRet = reader.HasRows;

         connection.Close();
      }
      catch (Exception)
      {
         bRet = false;
      }
      return bRet;
   }

   /// <summary>
   /// Lee datos de la tabla Data
   /// </summary>
   /// <param name="database"></param>
   /// <returns></returns>
   public async Task<bool> ReadDataFromBdAsync(string database)
   {
      bool bRet = false;
      // Created outside the try so that lblCount can still show 0 when the query fails.
      DataTable dt = new DataTable();

      try
      {
         string connectionString = Program.Configuration["ConnectionStrings:MSSqlConnection"]?.TrimEnd(';') + ";";
         connectionString += $"Database={database}";
         // The default query renames the data columns to id, fechaventa, creado and actualizado,
         // with the oldest sale first.
         string sqlCommand = "SELECT data_id AS id, data_salesdate AS fechaventa, data_createdon AS creado, data_lastupdatedon AS actualizado FROM data ORDER BY data_salesdate ASC;";

         if (_sales is true) // Lee la tabla de salestotals
            sqlCommand = "SELECT * FROM salestotals ORDER BY salestotals_fechaventa ASC;";

         using SqlConnection connection = new SqlConnection(connectionString);

         using SqlCommand? command = new SqlCommand(sqlCommand, connection);
         command.CommandType = CommandType.Text;

         using SqlDataAdapter da = new SqlDataAdapter(command);
         // SqlDataAdapter.Fill opens and closes a closed connection itself, so no Open call is
         // needed.
         da.Fill(dt);

         // Limpia imagen y encabezados de columnas del datagridview
         dataGridView1.DataSource = null;

         // Formatea datgridview
         DgvFormat(dataGridView1);

         // Asigna datatable al datagridview
         dataGridView1.DataSource = dt;

         // Formatea datagridview
         DgvFormat(dataGridView1);
      }
      catch (Exception ex)
      {
         _ = MessageBox.Show("Error en cargar datos - " + ex.Message,
                        "Error",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
      }

      // Formats with N0, so 12345 rows show as 12,345 in the current culture.
      lblCount.Text = dt.Rows.Count.ToString("N0");
      return bRet;
   }

   /// <summary>
   /// Lee el primer folio
   /// </summary>
   /// <param name="database"></param>
   /// <returns></returns>
   public async Task<bool> Read1stFolFromBdAsync(string database)
   {
      bool bRet = false;
      DataTable dt = new DataTable();

      try
      {
         // Get a new connection string
         string connectionString = Program.Configuration["ConnectionStrings:MSSqlConnection"]?.TrimEnd(';') + ";";
         // Picks the row that holds the smallest positive folio. TOP 1 keeps a single row when
         // that folio appears more than once.
         connectionString += $"Database={database}";

         // Prepare query
         string sqlCommand = """
            SELECT TOP 1 pdvcta_fol, pdvcta_fechaventa
            FROM pdvcta
            WHERE pdvcta_fol = (SELECT MIN(pdvcta_fol) FROM pdvcta WHERE pdvcta_fol > 0);
         """;

         using SqlConnection connection = new SqlConnection(connectionString);

         using SqlCommand command = new SqlCommand(sqlCommand, connection);
         connection.Open();

         using SqlDataReader reader = await command.ExecuteReaderAsync();
         // When pdvcta has no positive folio, the subquery yields NULL and no row matches. minFol
         // and minFolDate then keep their earlier values: 0 and MinValue on the first load.
         if (reader.Read())
         {
            // GetInt64 expects pdvcta_fol to be a bigint column.
            minFol = reader.IsDBNull(0) ? 0L : reader.GetInt64(0);
            minFolDate = reader.IsDBNull(1) ? DateTime.MinValue : reader.GetDateTime(1);
         }
      }
      catch (Exception ex)
      {
         _ = MessageBox.Show("Error en cargar datos - " + ex.Message,
                        "Error",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
      }

      txbMinFol.Text = minFol.ToString();
      // Uses month-first order, so a sale on 7 March shows as 03/07/yyyy.
      lblMinFol.Text = minFolDate == DateTime.MinValue ? "No hay fecha" : minFolDate.ToString("MM/dd/yyyy");
      lblCount.Text = dataGridView1.Rows.Count.ToString("N0");
      return bRet;
   }

   /// <summary>
   /// Botón cargar datos de la tabla Data
   /// o de la tabla SalesTotals seleccionando el checkbox
   /// </summary>
   /// <param name="sender"></param>
   /// <param name="e"></param>
   private async void btnLoad_Click(object sender, EventArgs e)
   {
      try
      {
         label1.Text = string.Empty;
         btnDelDups.Visible = false;
         // The checkbox is read once here, so changing it has no effect until the next click.
         _sales = chkSales.Checked;
         // Controls stay disabled while loading so a second query can't start from this form.
         btnLoad.Enabled = false;
         btnFol.Enabled = false;
         btnValFol.Enabled = false;
         btnCalc.Enabled = false;
         txbMinFol.Enabled = false;
         chkSales.Enabled = false;

         // LoadData checks again that the database exists, rereads the first folio and hides
         // btnDelDups.
         await LoadData();

         btnLoad.Enabled = true;
         btnFol.Enabled = true;
         btnValFol.Enabled = true;
         btnCalc.Enabled = true;
         txbMinFol.Enabled = true;
         chkSales.Enabled = true;
      }
      catch (Exception ex)
      {
         _ = MessageBox.Show("Error en cargar datos - " + ex.Message,
                        "Error",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
      }
   }

   /// <summary>
   /// Formatea el datagridview
   /// </summary>
   /// <param name="dgv"></param>
   /// <param name="values"></param>
   public static void DgvFormat(DataGridView dgv, bool values = false)
   {
      // Any exception raised while formatting is swallowed so that it never interrupts a load.
      try
      {
         // Formatea datagridview

         dgv.ReadOnly = true;
         dgv.AllowUserToAddRows = false;
         dgv.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
         dgv.MultiSelect = false;
         dgv.AllowUserToResizeColumns = true;
         dgv.AllowUserToResizeRows = false;
         dgv.AdvancedCellBorderStyle.Left = DataGridViewAdvancedCellBorderStyle.Single;
         dgv.AdvancedCellBorderStyle.Right = DataGridViewAdvancedCellBorderStyle.Single;
         dgv.AdvancedCellBorderStyle.Bottom = DataGridViewAdvancedCellBorderStyle.None;
         dgv.AdvancedCellBorderStyle.Top = DataGridViewAdvancedCellBorderStyle.None;

         // Para renglones de datos
         dgv.RowTemplate.ReadOnly = false;
         dgv.RowTemplate.Height = DpiHelper.Scale(20, dgv);
         dgv.RowTemplate.Resizable = DataGridViewTriState.False;
         dgv.RowsDefaultCellStyle.Font = new Font("Consolas", 8.0F, FontStyle.Regular);

         // Para encabebezado izquierdo
         dgv.RowHeadersDefaultCellStyle.Font = new Font("Consolas", 8.0F, FontStyle.Regular);
         dgv.RowHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
         // The row headers are hidden; the font, alignment and width below apply only if they are
         // shown again.
         dgv.RowHeadersVisible = false;
         dgv.RowHeadersWidth = DpiHelper.Scale(55, dgv);

         // Para renglón de encabezados
         dgv.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
         dgv.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
         dgv.ColumnHeadersVisible = true;

         var dataGridView_CellStyle1 = new DataGridViewCellStyle
         {
            BackColor = Color.GreenYellow
         };
         // Every other row gets a GreenYellow background.
         dgv.AlternatingRowsDefaultCellStyle = dataGridView_CellStyle1;

         foreach (DataGridViewColumn column in dgv.Columns)
         {
            // Resets the display order to match the DataTable's column order.
            column.DisplayIndex = column.Index;
            column.HeaderText = column.Name.Replace("data_", "");
            // The final header is the column name without the salestotals_ prefix; for example,
            // salestotals_fechaventa shows as fechaventa.
            column.HeaderText = column.Name.Replace("salestotals_", "");
         }

         // Clears the selection so that no row appears selected after binding.
         dgv.ClearSelection();
         dgv.Refresh();
      }
      catch { }
   }

}
