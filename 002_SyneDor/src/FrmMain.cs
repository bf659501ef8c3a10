/*
 * Loads site identity and connection settings from a local SQLite table into this form's fields
 * and text boxes, and reads a year value from a SQL Server database. TryLoadFromSQLite only reads
 * the values; SetAll then validates them, pads them, and copies them into the form's fields and
 * boxes. Some setters feed others: SetAll can write txbOpeLic, whose TextChanged handler rebuilds
 * the database name from the stored year. Button handlers pass the current text box values to
 * async helpers that call a stats backend.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Data.SQLite;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SyneDor
{
    public partial class FrmMain : Form
    {
        /// <summary>
        /// Returns true only when a row exists and all six values are usable. On any false result
        /// the out values may be partly filled, so callers should not use them.
        /// </summary>
        private bool TryLoadFromSQLite(out int clientT, out int siteT, out string clientNameT, out string opeServerT, out string opeLicT, out string segServerT)
        {
            clientT = 0;
            siteT = 0;
            clientNameT = "";
            opeServerT = "";
            opeLicT = "";
            segServerT = "";

            try
            {
                // A missing file is a normal case and gives false without a message.
                if (!System.IO.File.Exists(SqlitePath))
                {
                    // Si no existe, NO mostramos error: simplemente no hay fuente SQLite
                    return false;
                }

                string cs = $"Data Source={SqlitePath};";

                using (var cn = new SQLiteConnection(cs))
                {
                    cn.Open();

                    // LIMIT 1 means only the first row is read, even if the table holds more.
                    const string sql =
                        "SELECT NombreFiscal, numClienteSierra, sucursal, opeServer, opeLic, segServer FROM WebAPI_Pdv_Prm LIMIT 1;";

                    using (var cmd = new SQLiteCommand(sql, cn))
                    using (var rd = cmd.ExecuteReader())
                    {
                        if (!rd.Read())
                            return false;

                        clientNameT = rd["NombreFiscal"]?.ToString() ?? "";
                        var clientStr = rd["numClienteSierra"]?.ToString();
                        var siteStr = rd["sucursal"]?.ToString();

                        opeServerT = rd["opeServer"]?.ToString() ?? "";
                        opeLicT = rd["opeLic"]?.ToString() ?? "";

                        segServerT = rd["segServer"]?.ToString() ?? "";

                        // The checks run in order and stop at the first failure. If the client
                        // number does not parse, siteT stays 0.
                        return int.TryParse(clientStr, out clientT)
                            && int.TryParse(siteStr, out siteT)
                            && !string.IsNullOrWhiteSpace(clientNameT)
                            && !string.IsNullOrWhiteSpace(opeServerT)
                            && !string.IsNullOrWhiteSpace(opeLicT)
                            && !string.IsNullOrWhiteSpace(segServerT);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any open, query or read failure is shown to the user and treated as having no
                // data.
                MessageBox.Show(this, $"Error leyendo SQLite: {ex.Message}", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Nothing is changed unless every value passes, so a failed call leaves the form as it
        /// was.
        /// </summary>
        private bool SetAll(int clientT, int siteT, string nameT, string opeServerT, string opeLicT, string segServerT)
        {
            // Validaciones mínimas
            if (clientT <= 0 || siteT <= 0 || string.IsNullOrWhiteSpace(nameT) || string.IsNullOrWhiteSpace(opeServerT) || string.IsNullOrWhiteSpace(opeLicT) || string.IsNullOrWhiteSpace(segServerT))
                return false;

            // Padding: cliente 6, sitio 3
            client = clientT.ToString().PadLeft(6, '0');
            // For example, clientT 42 becomes "000042" and siteT 7 becomes "007". Longer numbers
            // are not cut.
            site = siteT.ToString().PadLeft(3, '0');
            clientName = nameT;

            segServer = segServerT;

            txbClient.Text = client;
            txbSite.Text = site;
            txbClientName.Text = clientName;

            //Rellenar el controlbox sqlSeg (opeConnection) a partir de siteType data
            if (string.IsNullOrWhiteSpace(txbMsSqlOpeConnection.Text))
            {
                sqlOpeServer = opeServerT;
                txbMsSqlOpeConnection.Text = sqlOpeServer; 
            }

            if (string.IsNullOrWhiteSpace(txbOpeLic.Text))
            {
                sqlOpeLic = opeLicT;
                // Setting the text fires txbOpeLic_TextChanged, which rebuilds the database name.
                txbOpeLic.Text = sqlOpeLic;
            }

            return true;
        }


        private async void btnSendExtUrl_Click(object sender, EventArgs e)
        {
            try
            {
                await PostConfigAsync(
                    statsUrl: txbStatsBackendUrl.Text.Trim(),
                    statsApiKey: txbStatsBackendApikey.Text.Trim(),
                    clientId: txbClient.Text.Trim(),
                    siteId: txbSite.Text.Trim(),
                    extApiUrl: txbExtUrl.Text.Trim()
                );
                
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Returns the trimmed text when the query succeeds, an empty string when no connection
        /// string is set or the result is null, and null after an error.
        /// </summary>
        private async Task<string> GetOpeYear()
        {
            string opeYear = String.Empty;
            try
            {
                // Connection string
                string cs = this.opeConnectionString;

                string targetBd = "BdSeg";
                int posicion = 14;

                // With posicion 14 the start is (14 - 1) * 4 + 1 = 53, so the query takes 4
                // characters from position 53 of the vector.
                string sqlOpe =
                    "SELECT SUBSTRING(SegAnos_VectorAnos, ((@posicion - 1) * 4) + 1, 4)\r\n" +
                    "FROM SegAnos\r\n" +
                    "WHERE SegAnos_Clave = '0001'";

                if (!string.IsNullOrWhiteSpace(cs))
                {
                    // The database name is added directly to the end of the stored connection
                    // string.
                    cs += "Database=" + targetBd;

                    using var connection = new SqlConnection(cs);

                    using var command = new SqlCommand(sqlOpe, connection);
                    command.CommandType = System.Data.CommandType.Text;
                    command.Parameters.Add("@posicion", System.Data.SqlDbType.Int).Value = posicion;

                    await connection.OpenAsync();

                    object? result = await command.ExecuteScalarAsync();
                    opeYear = result?.ToString()?.Trim() ?? string.Empty;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Error leyendo Año Operativo: " + ex.Message, "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }

            return opeYear;
        }

        private void txbOpeLic_TextChanged(object sender, EventArgs e)
        {
            // The name is built from the license text and the current sqlOpeYear. If the year
            // changes later, this box is not updated until the license text changes again.
            txbOpeDbName.Text = "BDOpe_" + txbOpeLic.Text + "_" + sqlOpeYear;
        }

        private void label39_DoubleClick(object sender, EventArgs e)
        {
            // A double-click on the label resets the URL box to the value held in remoteUrl.
            txbExtUrl.Text = remoteUrl;
        }

        private async void button1_Click_1(object sender, EventArgs e)
        {
            try
            {

                await GetUrlFromApiAsync(
                    false,
                    statsBaseUrl: txbStatsBackendUrl.Text.Trim(),
                    apiKey: txbStatsBackendApikey.Text.Trim(),
                    clientId: txbClient.Text.Trim(),
                    siteId: txbSite.Text.Trim(),
                    true
                ); 
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// This follows the standard form dispose pattern. Designer components are released only
        /// when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
