/*
 * Maintenance tasks on the pdvcta ticket table. They recompute each ticket's totals from
 * vwCdxFecVta with progress reporting, list tickets, list missing folios from a start folio up to
 * the highest one, and list or delete duplicate folios. Each button handler disables the controls,
 * awaits one async method, then enables them again. The query methods show errors in message boxes
 * instead of throwing them. Deleting depends on the grid holding the duplicate list: btnDelDups
 * becomes visible only after ReadDuplicateFolAsync finds rows, and the grid's row count is the
 * number shown in the confirmation.
 */
using System.Data;
using Microsoft.Data.SqlClient;

namespace SyneDor;

partial class FrmPdv
{
   /// <summary>
   /// Calcula los totales desde vwCdxFecVta y los actualiza en cada registro
   /// </summary>
   /// <param name="progress"></param>
   /// <returns></returns>
   public async Task<bool> ValidateCalcs(IProgress<int> progress)
   {
      bool bRet = false;
      try
      {
         // Determina el nombre de la BD
         _dbName = Program.Configuration["PdvSalesDbName"] ?? "BdPdv_Ventas"; // Default DB      

         // Get a new connection string
         string connectionString = Program.Configuration["ConnectionStrings:MSSqlConnection"]?.TrimEnd(';') + ";";
         // The database name is re-read from configuration here instead of taken from LoadData's
         // value.
         connectionString += $"Database={_dbName}";

         DataTable dt = new DataTable();

         using SqlConnection connection = new SqlConnection(connectionString);
         // The connection is opened once and used by the fill and by both commands run for each
         // row.
         await connection.OpenAsync();

         // Processes tickets by sale date, then by pointer; this is the order shown in the
         // progress label.
         string sqlCommand = "SELECT * FROM pdvcta ORDER BY pdvcta_fechaventa ASC, pdvcta_con ASC;";
         using SqlCommand command = new SqlCommand(sqlCommand, connection);
         using SqlDataAdapter da = new SqlDataAdapter(command);
         da.Fill(dt);

         // This is the divisor for the percentage. The loop runs only when there is at least one
         // row, so it is never zero when used.
         int totalSteps = dt.Rows.Count;
         _pbValue = 0;

         foreach (DataRow row in dt.Rows)
         {
            // A failing row is skipped before _pbValue is increased, so the final count includes
            // only rows whose update ran.
            try
            {
               // ToString on a DBNull value gives an empty string, so a null account or pointer
               // shows as blank padding.
               string cta = row["PdvCta_Cta"].ToString()!;
               string ptr = row["PdvCta_Con"].ToString()!;
               // A null sale date makes Convert.ToDateTime throw, so the row is skipped.
               DateTime salesDate = Convert.ToDateTime(row["PdvCta_FechaVenta"]);

               // The totals stay 0 when the view has no matching lines.
               decimal subCalc = 0;
               decimal ivaCalc = 0;
               decimal iepsCalc = 0;
               decimal dscCalc = 0;

               // Obtiene totales calculados desde el cdxfecvta
               const string sumSql =
               """
                     SELECT
                        SUM(aSubCalc) AS SubCalc,
                        SUM(aIvaCalc) AS IvaCalc,
                        SUM(aIepsCalc) AS IepsCalc,
                        SUM(adscCalc) AS DscCalc
                     FROM vwCdxFecVta
                     WHERE aPtr = @ptr AND NOT aVod = 'V' AND aFecVta = @salesdate
                  """;

               using SqlCommand sumCommand = new SqlCommand(sumSql, connection);
               // The row's pointer value is passed with its type inferred.
               _ = sumCommand.Parameters.AddWithValue("@ptr", row["PdvCta_Con"]);
               // Typed as DateTime2 so the full sale timestamp is compared with aFecVta.
               _ = sumCommand.Parameters.Add("@salesdate", SqlDbType.DateTime2).Value = salesDate;

               // The reader is disposed before the UPDATE because the same connection can't run
               // another command while a reader is open, unless multiple active result sets are
               // enabled.
               using (SqlDataReader reader = await sumCommand.ExecuteReaderAsync())
               {
                  // SUM with no matching lines still returns one row, made of NULLs, which the
                  // checks below turn into 0. Lines whose aVod is NULL are also left out, because
                  // NOT applied to an unknown comparison stays unknown.
                  if (await reader.ReadAsync())
                  {
                     subCalc = reader["SubCalc"] == DBNull.Value ? 0 : Convert.ToDecimal(reader["SubCalc"]);
                     ivaCalc = reader["IvaCalc"] == DBNull.Value ? 0 : Convert.ToDecimal(reader["IvaCalc"]);
                     iepsCalc = reader["IepsCalc"] == DBNull.Value ? 0 : Convert.ToDecimal(reader["IepsCalc"]);
                     dscCalc = reader["DscCalc"] == DBNull.Value ? 0 : Convert.ToDecimal(reader["DscCalc"]);
                  }
               }

               // Actualiza los calculados en la BD

               const string updateCalcSql =
               """
                  UPDATE PdvCta
                  SET PdvCta_SubCalc = @subCalc,
                     PdvCta_IvaCalc = @ivaCalc,
                     PdvCta_IepsCalc = @iepsCalc,
                     PdvCta_DscCalc = @dscCalc
                  WHERE PdvCta_Con = @pdvCtaCon
                        AND PdvCta_FechaVenta = @salesdate
               """;

               using SqlCommand sumCommand2 = new SqlCommand(updateCalcSql, connection);
               // Writes the totals to every pdvcta row with this pointer and sale date, so rows
               // that share both get the same values.
               _ = sumCommand2.Parameters.Add("@subCalc", SqlDbType.Decimal).Value = subCalc;
               _ = sumCommand2.Parameters.Add("@ivaCalc", SqlDbType.Decimal).Value = ivaCalc;
               _ = sumCommand2.Parameters.Add("@iepsCalc", SqlDbType.Decimal).Value = iepsCalc;
               _ = sumCommand2.Parameters.Add("@dscCalc", SqlDbType.Decimal).Value = dscCalc;
               _ = sumCommand2.Parameters.Add("@salesdate", SqlDbType.DateTime2).Value = salesDate;
               sumCommand2.Parameters.AddWithValue("@pdvCtaCon", row["PdvCta_Con"]);
               _ = await sumCommand2.ExecuteNonQueryAsync();

               _pbValue++;
               // Integer division rounds down. With 250 rows, the 5th row gives 5*100/250 = 2. 100
               // is reached only if no row was skipped.
               int percentage = (_pbValue * 100) / totalSteps;
               // Pads the account and pointer to six characters so the values line up in label1.
               _msgLabel = $"Cuenta: {cta.PadLeft(6, ' ')} - Pointer: {ptr.PadLeft(6, ' ')} - Venta: {salesDate:dd/MM/yyyy}";
               // Report is skipped when no progress object is passed.
               progress?.Report(percentage);
            }
            catch (Exception) { continue; }
         }
         // Set once the loop finishes, even if some rows were skipped.
         bRet = true;
      }
      catch (Exception ex)
      {
         _ = MessageBox.Show("Error al validar calcs - " + ex.Message,
                           "Error",
                           MessageBoxButtons.OK,
                           MessageBoxIcon.Error);
      }
      return bRet;
   }

   /// <summary>
   /// Handler for the Validar Calcs button. It reports progress as a percentage, then shows how
   /// many rows were updated.
   /// </summary>
   private async void button1_Click(object sender, EventArgs e)
   {
      try
      {
         label1.Text = string.Empty;
         btnDelDups.Visible = false;
         btnLoad.Enabled = false;
         btnFol.Enabled = false;
         btnValFol.Enabled = false;
         btnCalc.Enabled = false;
         txbMinFol.Enabled = false;
         chkSales.Enabled = false;
         // The 0–100 range matches the percentage that ValidateCalcs computes.
         progressBar1.Minimum = 0;
         progressBar1.Maximum = 100;
         // Progress<int> is created on the UI thread, so this callback runs there and can update
         // the controls. It reads _msgLabel when it runs, which may already hold a later row's
         // text.
         var progress = new Progress<int>(percentage =>
         {
            progressBar1.Value = percentage;
            label1.Text = percentage.ToString() + " de 100%, " + _msgLabel + ", por favor espere...";
         });
         // _pbValue is read after the await, so it holds the final count.
         _ = MessageBox.Show(await ValidateCalcs(progress) is true ? "Validación finalizada, " + _pbValue.ToString() + " registros revisados." : "Hubo un error en la validación.");
         btnLoad.Enabled = true;
         btnFol.Enabled = true;
         btnValFol.Enabled = true;
         btnCalc.Enabled = true;
         txbMinFol.Enabled = true;
         chkSales.Enabled = true;
      }
      catch
      {
      }
   }

   /// <summary>
   /// Lee datos de la tabla tickets
   /// </summary>
   /// <param name="database"></param>
   /// <returns></returns>
   public async Task<bool> ReadTicketsFromDbAsync(string database)
   {
      // Read settings from appsettings.json
      _maintenanceMode = Convert.ToBoolean(Program.Configuration["MaintenanceMode"]);
      _debugMode = Convert.ToBoolean(Program.Configuration["DebugMode"]);
      _connectionString = Program.Configuration["ConnectionStrings:MSSqlConnection"];
      _apiKey = Program.Configuration["Authentication:ApiKey"];
      _dbName = Program.Configuration["PdvSalesDbName"] ?? "BdPdv_Ventas"; // Default DB

      bool bRet = false;
      DataTable dt = new DataTable();

      try
      {
         // Query string
         string connectionString = Program.Configuration["ConnectionStrings:MSSqlConnection"]?.TrimEnd(';') + ";";
         // Uses the database passed in, not the _dbName just read.
         connectionString += $"Database={database}";
         string salesText = string.Empty;

         // Adds the amount columns only in Ventas mode. The block ends with a comma so the next
         // column can follow.
         if (_sales is true)
         {
            salesText = """
                  pdvcta.pdvcta_sub AS subtotal,
                  pdvcta.pdvcta_iva AS iva,
                  pdvcta.pdvcta_sub + pdvcta.pdvcta_iva AS total,
                  pdvcta.pdvcta_p91 + pdvcta.pdvcta_p92 + pdvcta.pdvcta_p93 + pdvcta.pdvcta_p94 + pdvcta.pdvcta_p95 + pdvcta.pdvcta_p96 + pdvcta.pdvcta_p97 + pdvcta.pdvcta_p98 + pdvcta.pdvcta_p99 AS pagos,
                  pdvcta.pdvcta_cam AS cambio,
                  pdvcta.pdvcta_pro AS propina,
               """;
         }

         // Lists tickets with a nonzero folio, in folio order. fecha drops the time of day. pagos
         // adds payment columns p91 through p99. credito is 1 when pdvcta_p93 is above zero.
         string sqlCommand = $"""
            SELECT
               pdvcta.pdvcta_fol AS folio,
               CAST (pdvcta.pdvcta_fechaventa AS DATE) AS fecha,
               pdvcta.pdvcta_con AS ptr,
               pdvcta.pdvcta_cta AS cuenta,
               pdvcta.pdvcta_loc AS loc,
               pdvcta.pdvcta_pos AS pos,
               pdvcta.pdvcta_abr AS abre,
               pdvcta.pdvcta_caj AS cajero,
               {salesText}
               pdvcta.pdvcta_tip AS tipovta,
               pdvcta.pdvcta_cli AS cliente,
               CASE
                  WHEN pdvcta.pdvcta_p93 > 0 THEN 1
                  ELSE 0
               END AS credito,
               pdvcta.pdvcta_uploaddate AS upload
            FROM
               dbo.pdvcta
            WHERE
               pdvcta.pdvcta_fol IS NOT NULL AND pdvcta.pdvcta_fol <> 0
            ORDER BY
               pdvcta.pdvcta_fol ASC;
         """;

         using SqlConnection connection = new SqlConnection(connectionString);

         using SqlCommand? command = new SqlCommand(sqlCommand, connection);
         command.CommandType = CommandType.Text;

         using SqlDataAdapter da = new SqlDataAdapter(command);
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

      // Shows 0 when the query failed, because dt was created before the try.
      lblCount.Text = dt.Rows.Count.ToString("N0");

      return bRet;
   }

   /// <summary>
   /// Lee los folios faltantes a partir del folio inicial
   /// </summary>
   /// <param name="database"></param>
   /// <returns></returns>
   public async Task<bool> ReadMissingFolAsync(string database)
   {
      bool bRet = false;

      // Read settings from appsettings.json
      _maintenanceMode = Convert.ToBoolean(Program.Configuration["MaintenanceMode"]);
      _debugMode = Convert.ToBoolean(Program.Configuration["DebugMode"]);
      _connectionString = Program.Configuration["ConnectionStrings:MSSqlConnection"];
      _apiKey = Program.Configuration["Authentication:ApiKey"];
      _dbName = Program.Configuration["PdvSalesDbName"] ?? "BdPdv_Ventas"; // Default DB

      DataTable dt = new DataTable();

      try
      {
         // Query string
         string connectionString = Program.Configuration["ConnectionStrings:MSSqlConnection"]?.TrimEnd(';') + ";";
         // minFolDb is a long above zero, checked by the Faltantes handler, so only its digits go
         // into the SQL text.
         connectionString += $"Database={database}";
         // Takes numbers from dbo.Numeros between the start folio and the highest positive folio,
         // and keeps those missing from pdvcta. For each gap it adds the nearest existing folio
         // below and above, with their dates. OUTER APPLY keeps a gap even when there is no
         // neighbor, leaving NULLs. For example, folios 10, 11 and 14 with start 10 list 12 and
         // 13, each with anterior 11 and siguiente 14. Gaps outside the numbers held in
         // dbo.Numeros are not reported.
         string sqlCommand = $"""
            DECLARE @folio_inicial BIGINT = {minFolDb};
            DECLARE @folio_final   BIGINT;

            SELECT @folio_final = MAX(pdvcta_fol) FROM pdvcta WHERE pdvcta_fol > 0;

            -- CTE para los folios faltantes
            WITH FoliosFaltantes AS (
                SELECT Numero AS FolioFaltante
                FROM dbo.Numeros
                WHERE Numero BETWEEN @folio_inicial AND @folio_final
                  AND Numero NOT IN (SELECT pdvcta_fol FROM pdvcta WHERE pdvcta_fol > 0)
            )

            -- Selecciona folio anterior y siguiente, con sus fechas
            SELECT
                ff.FolioFaltante,
                pf.pdvcta_fol        AS FolioAnterior,
                pf.pdvcta_fechaventa AS FechaAnterior,
                ps.pdvcta_fol        AS FolioSiguiente,
                ps.pdvcta_fechaventa AS FechaSiguiente
            FROM FoliosFaltantes ff
            OUTER APPLY (
                SELECT TOP 1 pdvcta_fol, pdvcta_fechaventa
                FROM pdvcta
                WHERE pdvcta_fol < ff.FolioFaltante AND pdvcta_fol > 0
                ORDER BY pdvcta_fol DESC
            ) pf
            OUTER APPLY (
                SELECT TOP 1 pdvcta_fol, pdvcta_fechaventa
                FROM pdvcta
                WHERE pdvcta_fol > ff.FolioFaltante AND pdvcta_fol > 0
                ORDER BY pdvcta_fol ASC
            ) ps
            ORDER BY ff.FolioFaltante;

            """;

         using SqlConnection connection = new SqlConnection(connectionString);

         using SqlCommand command = new SqlCommand(sqlCommand, connection);
         command.CommandType = CommandType.Text;

         // Opened beforehand, so Fill keeps it open; it is closed after binding.
         await connection.OpenAsync();

         command.CommandText = sqlCommand;
         command.CommandType = CommandType.Text;

         using SqlDataAdapter da = new SqlDataAdapter(command);
         da.Fill(dt);

         // Limpia imagen y encabezados de columnas del datagridview
         dataGridView1.DataSource = null;

         // Formatea datgridview
         DgvFormat(dataGridView1);

         // Asigna datatable al datagridview
         dataGridView1.DataSource = dt;

         // Formatea datagridview
         DgvFormat(dataGridView1);

         connection.Close();
      }
      catch (Exception ex)
      {
         _ = MessageBox.Show("Error en cargar datos - " + ex.Message,
                        "Error",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
      }


      // An empty grid means no folio is missing from the start folio up to the highest one.
      lblCount.Text = dt.Rows.Count.ToString("N0");

      return bRet;
   }

   /// <summary>
   /// Consulta duplicados por folio
   /// </summary>
   /// <param name="database"></param>
   /// <returns></returns>
   public async Task<bool> ReadDuplicateFolAsync(string database)
   {
      bool bRet = false;

      // Read settings from appsettings.json
      _maintenanceMode = Convert.ToBoolean(Program.Configuration["MaintenanceMode"]);
      _debugMode = Convert.ToBoolean(Program.Configuration["DebugMode"]);
      _connectionString = Program.Configuration["ConnectionStrings:MSSqlConnection"];
      _apiKey = Program.Configuration["Authentication:ApiKey"];
      _dbName = Program.Configuration["PdvSalesDbName"] ?? "BdPdv_Ventas"; // Default DB

      DataTable dt = new DataTable();

      try
      {
         // Get a new connection string
         string connectionString = Program.Configuration["ConnectionStrings:MSSqlConnection"]?.TrimEnd(';') + ";";
         // Lists every later copy of a folio, ordered by folio and date.
         connectionString += $"Database={database}";

         // Prepare query
         string sqlCommand = """
            WITH Duplicados AS (
                SELECT
                    pdvcta_fol,
                    pdvcta_fechaventa,
                    pdvcta_con,
                    ROW_NUMBER() OVER (
                        PARTITION BY pdvcta_fol
                        ORDER BY pdvcta_fechaventa ASC
                    ) AS rn
                FROM dbo.pdvcta
                WHERE pdvcta_fol IS NOT NULL
                  AND pdvcta_fol <> 0
            )
            SELECT c.pdvcta_fol, *
            FROM dbo.pdvcta AS c
            INNER JOIN Duplicados d
                ON c.pdvcta_fol = d.pdvcta_fol
               AND c.pdvcta_fechaventa = d.pdvcta_fechaventa
               AND c.pdvcta_con = d.pdvcta_con
            WHERE d.rn > 1
            ORDER BY c.pdvcta_fol, c.pdvcta_fechaventa;
         """;

         using SqlConnection connection = new SqlConnection(connectionString);

         using SqlCommand command = new SqlCommand(sqlCommand, connection);
         command.CommandType = CommandType.Text;

         await connection.OpenAsync();

         using SqlDataAdapter da = new SqlDataAdapter(command);
         da.Fill(dt);

         // Limpia imagen y encabezados de columnas del datagridview
         dataGridView1.DataSource = null;

         // Formatea datgridview
         DgvFormat(dataGridView1);

         // Asigna datatable al datagridview
         dataGridView1.DataSource = dt;

         // Formatea datagridview
         DgvFormat(dataGridView1);

         connection.Close();

         // Deleting is offered only while duplicates are listed, because RemoveDuplicateFolAsync
         // counts and confirms from the grid's rows.
         if (dt.Rows.Count > 0)
            btnDelDups.Visible = true;
         else
            btnDelDups.Visible = false;
      }
      catch (Exception ex)
      {
         _ = MessageBox.Show("Error en cargar datos - " + ex.Message,
                        "Error",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
      }


      lblCount.Text = dt.Rows.Count.ToString("N0");

      return bRet;
   }

   /// <summary>
   /// Botón cargar tickets de pdvcta
   /// </summary>
   /// <param name="sender"></param>
   /// <param name="e"></param>
   private async void button2_Click(object sender, EventArgs e)
   {
      try
      {
         label1.Text = string.Empty;
         btnDelDups.Visible = false;
         // The checkbox is read here, so the amount columns follow its state at the moment of the
         // click.
         _sales = chkSales.Checked;
         btnLoad.Enabled = false;
         btnFol.Enabled = false;
         btnValFol.Enabled = false;
         btnCalc.Enabled = false;
         txbMinFol.Enabled = false;
         chkSales.Enabled = false;

         // Uses the _dbName that LoadData set when the form loaded.
         await ReadTicketsFromDbAsync(_dbName);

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

   private void chkSales_CheckedChanged(object sender, EventArgs e)
   {

   }

   /// <summary>
   /// Consulta los folios faltante en PdvCta
   /// </summary>
   /// <param name="sender"></param>
   /// <param name="e"></param>
   private async void button3_Click(object sender, EventArgs e)
   {
      try
      {
         label1.Text = string.Empty;
         btnDelDups.Visible = false;
         // Reset on every click so that an empty box gives 0 and is rejected below.
         minFolDb = 0L;

         // El Min Folio debe ser mayor que cero
         if (!string.IsNullOrWhiteSpace(txbMinFol.Text))
            minFolDb = Convert.ToInt64(txbMinFol.Text.Trim());

         // Text that is not a number makes Convert.ToInt64 throw, and the catch below reports it.
         if (minFolDb <= 0L)
         {
            _ = MessageBox.Show("El folio mínimo debe ser mayor que cero.", "Error",
                              MessageBoxButtons.OK,
                              MessageBoxIcon.Error);
            // Returns before any control is disabled, so nothing needs enabling again.
            return;
         }

         btnLoad.Enabled = false;
         btnFol.Enabled = false;
         btnValFol.Enabled = false;
         btnCalc.Enabled = false;
         txbMinFol.Enabled = false;
         chkSales.Enabled = false;

         // ReadMissingFolAsync places minFolDb, set above, into its query.
         await ReadMissingFolAsync(_dbName);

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
   /// Botón duplicados
   /// </summary>
   /// <param name="sender"></param>
   /// <param name="e"></param>
   private async void button1_Click_1(object sender, EventArgs e)
   {
      try
      {
         label1.Text = string.Empty;
         btnDelDups.Visible = false;
         btnLoad.Enabled = false;
         btnFol.Enabled = false;
         btnValFol.Enabled = false;
         btnCalc.Enabled = false;
         txbMinFol.Enabled = false;
         chkSales.Enabled = false;

         // If duplicates are found, ReadDuplicateFolAsync shows btnDelDups.
         await ReadDuplicateFolAsync(_dbName);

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
   /// Borra tickets duplicados por folio
   /// </summary>
   /// <param name="database"></param>
   /// <returns></returns>
   public async Task<bool> RemoveDuplicateFolAsync(string database)
   {
      bool bRet = false;

      _maintenanceMode = Convert.ToBoolean(Program.Configuration["MaintenanceMode"]);
      _debugMode = Convert.ToBoolean(Program.Configuration["DebugMode"]);
      _connectionString = Program.Configuration["ConnectionStrings:MSSqlConnection"];
      _apiKey = Program.Configuration["Authentication:ApiKey"];
      _dbName = Program.Configuration["PdvSalesDbName"] ?? "BdPdv_Ventas";

      try
      {
         string connectionString = Program.Configuration["ConnectionStrings:MSSqlConnection"]?.TrimEnd(';') + ";";
         connectionString += $"Database={database}";

         // Confirma la eliminación de duplicados
         if (dataGridView1.Rows.Count > 0)
         {
            // The confirmed number is the grid's row count, which is the duplicate list loaded
            // earlier.
            int count = dataGridView1.Rows.Count;
            string strCount = count.ToString("N0");
            DialogResult response = MessageBox.Show(
               $"Se van a eliminar {strCount} registros, ¿desea continuar?",
               "Eliminar Duplicados",
               MessageBoxButtons.OKCancel,
               MessageBoxIcon.Warning);

            // Cancelling returns before the duplicate list is reloaded at the end.
            if (response == DialogResult.Cancel)
               return false;

            // Query string
            string sqlCommand = """
               WITH Duplicados AS (
                   SELECT
                       pdvcta_fol,
                       pdvcta_fechaventa,
                       pdvcta_con,
                       ROW_NUMBER() OVER (
                           PARTITION BY pdvcta_fol
                           ORDER BY pdvcta_fechaventa ASC
                       ) AS rn
                   FROM dbo.pdvcta
                   WHERE pdvcta_fol IS NOT NULL
                     AND pdvcta_fol <> 0
               )
               SELECT pdvcta_fechaventa, pdvcta_con
               INTO #ToCleanup
               FROM Duplicados d
               WHERE d.rn > 1
                 AND NOT EXISTS (SELECT 1 FROM Duplicados k WHERE k.rn = 1 AND k.pdvcta_con = d.pdvcta_con AND k.pdvcta_fechaventa = d.pdvcta_fechaventa);

               -- Borrar de tablas dependientes
               DELETE x
               FROM dbo.pdvcdx x
               INNER JOIN #ToCleanup t ON x.pdvcdx_ptr = t.pdvcta_con AND x.pdvcdx_fechaventa = t.pdvcta_fechaventa;

               DELETE p
               FROM dbo.pdvpag p
               INNER JOIN #ToCleanup t ON p.pdvpag_ptr = t.pdvcta_con AND p.pdvpag_fechaventa = t.pdvcta_fechaventa;

               -- Borrar hashes de los días afectados para permitir re-captura
               DELETE h
               FROM dbo.datahashes h
               WHERE CAST(h.salesdate AS DATE) IN (SELECT DISTINCT CAST(pdvcta_fechaventa AS DATE) FROM #ToCleanup);

               -- Borrar de la tabla principal
               DELETE c
               FROM dbo.pdvcta c
               INNER JOIN #ToCleanup t ON c.pdvcta_con = t.pdvcta_con AND c.pdvcta_fechaventa = t.pdvcta_fechaventa;

               -- Borrar copias idénticas (mismo folio, pointer y fecha), conservando una
               WITH Copias AS (
                   SELECT
                       ROW_NUMBER() OVER (
                           PARTITION BY pdvcta_fol, pdvcta_con, pdvcta_fechaventa
                           ORDER BY pdvcta_fechaventa ASC
                       ) AS rn
                   FROM dbo.pdvcta
                   WHERE pdvcta_fol IS NOT NULL
                     AND pdvcta_fol <> 0
               )
               DELETE FROM Copias
               WHERE rn > 1;

               DROP TABLE #ToCleanup;
            """;

            using SqlConnection connection = new SqlConnection(connectionString);

            using SqlCommand command = new SqlCommand(sqlCommand, connection);
            command.CommandType = CommandType.Text;

            // The temporary table belongs to this session, so the whole batch runs in one command
            // on this connection.
            await connection.OpenAsync();
            // The count includes rows deleted from pdvcdx, pdvpag and datahashes, so it can be
            // larger than the number confirmed above.
            int rows = await command.ExecuteNonQueryAsync();

            connection.Close();

            _ = MessageBox.Show($"Se eliminaron {rows.ToString("N0")} registros duplicados.",
                           "Información",
                           MessageBoxButtons.OK,
                           MessageBoxIcon.Information);

            bRet = true;
         }
         else
         {
            // Reached when the grid is empty, for example after an earlier delete left no
            // duplicates.
            _ = MessageBox.Show("No se encontraron registros duplicados para eliminar.",
                           "Información",
                           MessageBoxButtons.OK,
                           MessageBoxIcon.Information);
         }
      }
      catch (Exception ex)
      {
         _ = MessageBox.Show($"Error al accesar datos - {ex.Message}",
                        "Error",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
         // The reload below still runs after an error, so the grid shows the rows that remain.
         bRet = false;
      }

      // Vuelve a cargar los duplicados
      await ReadDuplicateFolAsync(_dbName);
      lblCount.Text = dataGridView1.Rows.Count.ToString("N0");

      return bRet;
   }

   /// <summary>
   /// Botón eliminar tickes duplocados
   /// </summary>
   /// <param name="sender"></param>
   /// <param name="e"></param>
   private async void btnDelDups_Click(object sender, EventArgs e)
   {
      try
      {
         label1.Text = string.Empty;
         btnLoad.Enabled = false;
         // Disabled so that no second delete can start while this one runs. After the run,
         // ReadDuplicateFolAsync decides whether the button stays visible.
         btnDelDups.Enabled = false;
         btnFol.Enabled = false;
         btnValFol.Enabled = false;
         btnCalc.Enabled = false;
         txbMinFol.Enabled = false;
         chkSales.Enabled = false;

         // RemoveDuplicateFolAsync asks for confirmation, then reloads the duplicate list whether
         // it succeeds or fails.
         await RemoveDuplicateFolAsync(_dbName);

         btnLoad.Enabled = true;
         btnDelDups.Enabled = true;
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
}
