/*
 * Shows one database table at a time in a read-only grid, chosen from a drop-down list of fixed
 * names. Picking an entry runs a matching loader, which builds a connection string from
 * configuration, fills a DataTable on a worker thread, trims its text cells and binds it to the
 * shared grid dgvData; the handler then writes the grid's row count into label1. The Load handler
 * selects the first entry, and that selection change triggers the first load. Each loader catches
 * and reports its own errors, and DgvFormat styles the grid before and after every binding.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;
using SyneDor.Classes;

namespace SyneDor
{
    public partial class FrmCat : Form
    {
        /// <summary>
        /// The generated setup wires the Load and SelectedIndexChanged handlers; no data is read
        /// until the form is shown.
        /// </summary>
        public FrmCat()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The drop-down list starts with no selection (index -1), so setting index 0 raises
        /// SelectedIndexChanged and loads the "Plus" table as soon as the form opens.
        /// </summary>
        private async void FrmPdv_Load(object sender, EventArgs e)
        {
            comboBox1.SelectedIndex = 0;
        }
        /// <summary>
        /// Dispatches on the shown text, so every case label must match an entry in the designer's
        /// Items list exactly; text with no matching case leaves the grid as it is but still
        /// refreshes the count.
        /// </summary>
        private async void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                var select = comboBox1.Text; // Get selected item in combobox
                switch (select)
                {
                    case "Plus":
                        await GetPlus();
                        break;
                    case "Empleados":
                        await GetEmps();
                        break;
                    case "Tipos de Venta":
                        await GetSalesType();
                        break;
                    case "Bitacora de Ordenes":
                        await GetOrderLogAsync();
                        break;
                    case "Ordenes Locales":
                        await GetLocalOrdersAsync();
                        break;
                    case "Semaforo":
                        await GetDelayTrafficLightsAsync();
                        break;
                    case "Cancelaciones Enviadas":
                        await GetVoidOutbox();
                        break;
                }
                // Runs after the awaited load, so it counts the newly bound rows; DgvFormat turns
                // off AllowUserToAddRows, so no blank new-row line is counted. "N0" adds group
                // separators by the current culture, e.g. 1234 becomes "1,234" under en-US.
                label1.Text = dgvData.Rows.Count.ToString("N0");
            }
            catch (Exception ex)
            {
                // The loaders catch their own exceptions, so this mainly reports failures from the
                // dispatch or from reading the row count.
                MessageBox.Show("Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the PdvPlu table from the PDV database, ordered by PdvPlu_Cve.
        /// </summary>
        public async Task GetPlus()
        {
            try
            {
                DataTable dtPlus = new DataTable();
                var sql = "SELECT * FROM PdvPlu ORDER BY PdvPlu_Cve ASC;";

                // "Database=" is appended with no separator, so the configured string must end in
                // ";", e.g. "Server=s;Trusted_Connection=True;" plus "Database=BdPdv".
                var connStr = Program.Configuration!["ConnectionStrings:MSSqlConnection"];
                var pdvDbName = Program.Configuration!["PdvDbName"] ?? "BdPdv";

                // Get Plus from PDV database
                dgvData.DataSource = null;

                // With no configured connection string nothing is queried; the grid was just
                // unbound, so it stays empty and no message is shown.
                if (connStr != null)
                {
                    connStr = connStr + "Database=" + pdvDbName;
                    // The using declarations dispose the adapter, command and connection at method
                    // exit, in reverse order; Fill opens and closes the connection itself.
                    using var connection = new SqlConnection(connStr);
                    using var command = new SqlCommand(sql, connection);
                    command.CommandType = CommandType.Text; // optional

                    using var sda = new SqlDataAdapter(command);
                    // Fill runs on a thread-pool thread so the window stays responsive; the await
                    // resumes on the UI thread, which the grid calls below need.
                    await Task.Run(() => sda.Fill(dtPlus));

                    dtPlus = TrimDataTable(dtPlus);

                    // The first call sets the row template before binding, so rows created by the
                    // binding use its height; the second call hides and sizes the columns
                    // generated from the new table.
                    DgvFormat(dgvData);
                    dgvData.DataSource = dtPlus;
                    DgvFormat(dgvData);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Error Plus - " + e.Message);
            }
        }

        /// <summary>
        /// Same steps as GetPlus, for the PdvEmp table ordered by PdvEmp_Cve.
        /// </summary>
        public async Task GetEmps()
        {
            try
            {
                DataTable dtEmp = new DataTable();
                var sql = "SELECT * FROM PdvEmp ORDER BY PdvEmp_Cve ASC;";

                var connStr = Program.Configuration!["ConnectionStrings:MSSqlConnection"];
                var pdvDbName = Program.Configuration!["PdvDbName"] ?? "BdPdv";

                // Get employees from PDV database
                dgvData.DataSource = null;

                if (connStr != null)
                {
                    connStr = connStr + "Database=" + pdvDbName;
                    using var connection = new SqlConnection(connStr);
                    using var command = new SqlCommand(sql, connection);
                    command.CommandType = CommandType.Text; // optional

                    using var sda = new SqlDataAdapter(command);
                    await Task.Run(() => sda.Fill(dtEmp));

                    dtEmp = TrimDataTable(dtEmp);

                    DgvFormat(dgvData);
                    dgvData.DataSource = dtEmp;
                    DgvFormat(dgvData);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Error Emp - " + e.Message);
            }
        }

        /// <summary>
        /// Same steps as GetPlus, for the PdvTpo table ordered by PdvTpo_Cve.
        /// </summary>
        public async Task GetSalesType()
        {
            try
            {
                DataTable dtTpo = new DataTable();
                var sql = "SELECT * FROM PdvTpo ORDER BY PdvTpo_Cve ASC;";

                var connStr = Program.Configuration!["ConnectionStrings:MSSqlConnection"];
                var pdvDbName = Program.Configuration!["PdvDbName"] ?? "BdPdv";

                // Get sales types from PDV database
                dgvData.DataSource = null;

                if (connStr != null)
                {
                    connStr = connStr + "Database=" + pdvDbName;
                    using var connection = new SqlConnection(connStr);
                    using var command = new SqlCommand(sql, connection);
                    command.CommandType = CommandType.Text; // optional

                    using var sda = new SqlDataAdapter(command);
                    await Task.Run(() => sda.Fill(dtTpo));

                    dtTpo = TrimDataTable(dtTpo);

                    DgvFormat(dgvData);
                    dgvData.DataSource = dtTpo;
                    DgvFormat(dgvData);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Error - " + e.Message);
            }
        }

        /// <summary>
        /// Reads the whole localorders table from the orders database, in whatever order the server
        /// returns it. Unlike the PDV loaders, it does not unbind the grid first, so without a
        /// connection string the previous table stays on screen and label1 shows its count.
        /// </summary>
        public async Task GetLocalOrdersAsync()
        {
            string sql;

            try
            {
                DataTable dt = new DataTable();
                sql = $"SELECT * FROM localorders";

                var connStr = Program.Configuration!["ConnectionStrings:MSSqlConnection"];
                // The orders database name falls back to BDOrders_Pdv when the OrdersDbName key is
                // absent.
                var ordersDbName = Program.Configuration!["OrdersDbName"] ?? "BDOrders_Pdv";

                if (connStr != null)
                {
                    connStr = connStr + "Database=" + ordersDbName;
                    using var connection = new SqlConnection(connStr);
                    using var command = new SqlCommand(sql, connection);
                    command.CommandType = CommandType.Text; // optional

                    using var sda = new SqlDataAdapter(command);
                    await Task.Run(() => sda.Fill(dt));

                    dt = TrimDataTable(dt);

                    DgvFormat(dgvData);
                    dgvData.DataSource = dt;
                    DgvFormat(dgvData);
                }
            }
            catch (Exception db)
            {
                MessageBox.Show("Error - " + db.Message);
            }
        }

        /// <summary>
        /// Same steps as GetLocalOrdersAsync, for the delaytrafficlight table.
        /// </summary>
        public async Task GetDelayTrafficLightsAsync()
        {
            string sql;

            try
            {
                DataTable dt = new DataTable();
                sql = $"SELECT * FROM delaytrafficlight";

                var connStr = Program.Configuration!["ConnectionStrings:MSSqlConnection"];
                var ordersDbName = Program.Configuration!["OrdersDbName"] ?? "BDOrders_Pdv";

                if (connStr != null)
                {
                    connStr = connStr + "Database=" + ordersDbName;
                    using var connection = new SqlConnection(connStr);
                    using var command = new SqlCommand(sql, connection);
                    command.CommandType = CommandType.Text; // optional

                    using var sda = new SqlDataAdapter(command);
                    await Task.Run(() => sda.Fill(dt));

                    dt = TrimDataTable(dt);

                    DgvFormat(dgvData);
                    dgvData.DataSource = dt;
                    DgvFormat(dgvData);
                }
            }
            catch (Exception db)
            {
                MessageBox.Show("Error - " + db.Message);
            }
        }

        /// <summary>
        /// Same steps as GetLocalOrdersAsync, for the orderlog table.
        /// </summary>
        public async Task GetOrderLogAsync()
        {
            string sql;

            try
            {
                DataTable dt = new DataTable();
                sql = $"SELECT * FROM orderlog";

                var connStr = Program.Configuration!["ConnectionStrings:MSSqlConnection"];
                var ordersDbName = Program.Configuration!["OrdersDbName"] ?? "BDOrders_Pdv";

                if (connStr != null)
                {
                    connStr = connStr + "Database=" + ordersDbName;
                    using var connection = new SqlConnection(connStr);
                    using var command = new SqlCommand(sql, connection);
                    command.CommandType = CommandType.Text; // optional

                    using var sda = new SqlDataAdapter(command);
                    await Task.Run(() => sda.Fill(dt));

                    dt = TrimDataTable(dt);

                    DgvFormat(dgvData);
                    dgvData.DataSource = dt;
                    DgvFormat(dgvData);
                }
            }
            catch (Exception db)
            {
                MessageBox.Show("Error - " + db.Message);
            }
        }

        /// <summary>
        /// Same steps as GetLocalOrdersAsync, for the pdvcdxvoidoutbox table.
        /// </summary>
        public async Task GetVoidOutbox()
        {
            string sql;

            try
            {
                DataTable dt = new DataTable();
                sql = $"SELECT * FROM pdvcdxvoidoutbox";

                var connStr = Program.Configuration!["ConnectionStrings:MSSqlConnection"];
                var ordersDbName = Program.Configuration!["OrdersDbName"] ?? "BDOrders_Pdv";

                if (connStr != null)
                {
                    connStr = connStr + "Database=" + ordersDbName;
                    using var connection = new SqlConnection(connStr);
                    using var command = new SqlCommand(sql, connection);
                    command.CommandType = CommandType.Text; // optional

                    using var sda = new SqlDataAdapter(command);
                    await Task.Run(() => sda.Fill(dt));

                    dt = TrimDataTable(dt);

                    DgvFormat(dgvData);
                    dgvData.DataSource = dt;
                    DgvFormat(dgvData);
                }
            }
            catch (Exception db)
            {
                MessageBox.Show("Error - " + db.Message);
            }
        }

        /// <summary>
        /// Trims in place and returns the same instance, so callers reassigning it is the same as
        /// keeping their own reference. Only string columns are touched: "  ABC " becomes "ABC",
        /// and a null becomes an empty string, so the grid cannot show null and blank text apart.
        /// </summary>
        public DataTable TrimDataTable(DataTable dt)
        {
            // Changing values marks each row as modified; here the table is only displayed, so
            // that state is not used.
            foreach (DataRow row in dt.Rows)
            {
                foreach (DataColumn col in dt.Columns)
                {
                    if (col.DataType == typeof(string))
                    {
                        if (row.IsNull(col.ColumnName))
                            row[col.ColumnName] = string.Empty; // Replace if necessary
                        else
                            row[col.ColumnName] = row[col.ColumnName].ToString()!.Trim();
                    }
                }
            }
            return dt;
        }

        public static void DgvFormat(DataGridView dgv, bool values = false)
        {
            #region DGV Settings

            // Any exception is swallowed, so a styling failure never keeps the data from being
            // shown.
            try
            {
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

                // The template applies only to rows created after it is set, which is why callers
                // format once before binding.
                dgv.RowTemplate!.ReadOnly = false;
                dgv.RowTemplate.Height = DpiHelper.Scale(20, dgv);
                dgv.RowTemplate.Resizable = DataGridViewTriState.False;

                dgv.RowsDefaultCellStyle.Font = new Font("Consolas", 8, FontStyle.Regular);

                dgv.RowHeadersDefaultCellStyle.Font = new Font("Consolas", 8, FontStyle.Regular);
                dgv.RowHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                // Row headers are hidden, so the header font, alignment and width set above only
                // take effect if they are shown again.
                dgv.RowHeadersVisible = false;
                dgv.RowHeadersWidth = DpiHelper.Scale(55, dgv);

                dgv.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                // Replaces the AutoSize header mode set in the designer with a fixed header
                // height.
                dgv.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
                dgv.ColumnHeadersVisible = true;

                // This style becomes the alternating-row style, so every second data row gets a
                // GreenYellow background.
                var columnHeaderStyle = new DataGridViewCellStyle { BackColor = Color.GreenYellow };
                dgv.AlternatingRowsDefaultCellStyle = columnHeaderStyle;

                // Compares names ignoring case, so any "KeyHash" column is hidden. On the call
                // before binding the grid has no columns, so this takes effect on the call after
                // binding.
                foreach (DataGridViewColumn column in dgv.Columns)
                {
                    // Hides Static Columns
                    if (column.Name.ToLower() == "keyhash")
                        column.Visible = false;
                }

                // Sizes every column to its content, which means measuring the cells of the whole
                // table, so large tables take longer to show.
                dgv.AutoResizeColumns();
                // Clears the first-row selection the grid makes on binding, so no row appears
                // selected at first.
                dgv.ClearSelection();
                dgv.Refresh();
            }
            catch { /* pass */ }

            #endregion
        }
    }
}
