/*
 * Fills the settings form's controls from the values already held in the form's fields.
 * Sales-type, terminal and employee lists come from BDPdv when it is attached. Any that come back
 * null or empty are replaced with built-in rows, and a fixed routing list is used alongside them.
 * These tables are bound to the combo boxes and the saved selections are applied. Text boxes,
 * checkboxes and pickers are then filled, and each stored connection string is split into server,
 * user and password fields. Last come the SQLite-stored values, the Ope year read from BdSeg, and
 * a URL fetch that uses the filled stats text boxes.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SyneDor;

public partial class FrmMain : Form
{
    /// <summary>
    /// Runs in a fixed order: the lookup tables must be built before binding, and binding must
    /// happen before the saved values are selected.
    /// </summary>
    private async Task LoadTextBoxes()
    {
        // Any exception in loading, binding or selecting is swallowed. Combos after the failing
        // step stay unbound or unselected, while the rest of the method still runs.
        try
        {
            // Queries for the three lists run only when BDPdv is attached. Otherwise the fields
            // keep whatever they held, which may be null.
            var dbPdvExists = await IsDbPdvAttached();
            if (dbPdvExists)
            {
                dtTpo = await GetSalesTypeCmb();
                dtPos = await GetPosCmb();
                dtEmp = await GetEmployeesCmb();
            }
            
            // The null-coalescing assignment makes the Rows.Count check safe. A null or empty
            // result is then replaced by a table with the same column names that the binding calls
            // below expect.
            dtTpo ??= new DataTable();
            if (dtTpo.Rows.Count <= 0)
            {
                dtTpo = new DataTable();
                dtTpo.Columns.Add("PdvTpo_Cve", typeof(int));
                dtTpo.Columns.Add("Cve_Des", typeof(string));
                dtTpo.Rows.Add(1, "1 - Comedor");
                dtTpo.Rows.Add(2, "2 - Para llevar");
                dtTpo.Rows.Add(3, "3 - Mostrador");
                dtTpo.Rows.Add(4, "4 - A Domicilio");
                dtTpo.Rows.Add(5, "5 - En Auto");
                dtTpo.Rows.Add(6, "6 - Uber Eats");
                dtTpo.Rows.Add(7, "7 - Sin Delantal");
                dtTpo.Rows.Add(8, "8 - Rappi");
                dtTpo.Rows.Add(9, "9 - Didi Food");
            }

            // Terminal keys are two-digit strings, so the column type here is string, not int.
            dtPos ??= new DataTable();
            if (dtPos.Rows.Count <= 0)
            {
                dtPos = new DataTable();
                dtPos.Columns.Add("PdvPos_Cve", typeof(string));
                dtPos.Columns.Add("Cve_Des", typeof(string));
                dtPos.Rows.Add("01", "01 - Terminal 01");
                dtPos.Rows.Add("02", "02 - Terminal 02");
                dtPos.Rows.Add("03", "03 - Terminal 03");
                dtPos.Rows.Add("04", "04 - Terminal 04");
                dtPos.Rows.Add("05", "05 - Terminal 05");
            }

            dtEmp ??= new DataTable();
            if (dtEmp.Rows.Count <= 0)
            {
                dtEmp = new DataTable();
                dtEmp.Columns.Add("PdvEmp_Cve", typeof(string));
                dtEmp.Columns.Add("Cve_Des", typeof(string));
                dtEmp.Rows.Add("1070", "1070 - Gerente - 9");
                dtEmp.Rows.Add("1071", "1071 - Cajero - 5");
                dtEmp.Rows.Add("1072", "1072 - Mesero - 8");
            }

            // The routing table is built only once. On later calls an existing non-empty table is
            // kept as it is.
            if (dtRouting == null || dtRouting.Rows.Count <= 0)
            {
                dtRouting = new DataTable();
                dtRouting.Columns.Add("cve", typeof(string));
                dtRouting.Columns.Add("des", typeof(string));
                dtRouting.Rows.Add("Client", "Cliente - Cliente decide.");
                dtRouting.Rows.Add("On", "Siempre - Se imprimen comandas.");
                dtRouting.Rows.Add("Off", "Nunca   - No se imprimen comandas.");
            }

            // Each lookup table is shared by several combos: sales type by four, terminals by four
            // and employees by four. Each call names the display column and the value column.
            BindSalesTypeCombo(cmbSalesType, dtTpo, "Cve_Des", "PdvTpo_Cve");
            BindSalesTypeCombo(cmbLocalOrderSalesType, dtTpo, "Cve_Des", "PdvTpo_Cve");
            BindSalesTypeCombo(cmbKioskOrderSalesType, dtTpo, "Cve_Des", "PdvTpo_Cve");
            BindSalesTypeCombo(cmbAssistOrderSalesType, dtTpo, "Cve_Des", "PdvTpo_Cve");
            BindSalesTypeCombo(cmbPos, dtPos, "Cve_Des", "PdvPos_Cve");
            BindSalesTypeCombo(cmbLocalOrdersPos, dtPos, "Cve_Des", "PdvPos_Cve");
            BindSalesTypeCombo(cmbKioskOrdersPos, dtPos, "Cve_Des", "PdvPos_Cve");
            BindSalesTypeCombo(cmbAssistOrdersPos, dtPos, "Cve_Des", "PdvPos_Cve");
            BindSalesTypeCombo(cmbServer, dtEmp, "Cve_Des", "PdvEmp_Cve");
            BindSalesTypeCombo(cmbCashier, dtEmp, "Cve_Des", "PdvEmp_Cve");
            BindSalesTypeCombo(cmbKioskOrdersServer, dtEmp, "Cve_Des", "PdvEmp_Cve");
            BindSalesTypeCombo(cmbAssistOrdersServer, dtEmp, "Cve_Des", "PdvEmp_Cve");
            BindSalesTypeCombo(cmbRouting, dtRouting, "des", "cve");

            // Each stored setting is converted to an int before being passed along with the name
            // of the key column to look it up in.
            SelectOrDefault(cmbSalesType, Convert.ToInt32(orderSalesType), "PdvTpo_Cve");
            SelectOrDefault(cmbLocalOrderSalesType, Convert.ToInt32(localOrderSalesType), "PdvTpo_Cve");
            SelectOrDefault(cmbKioskOrderSalesType, Convert.ToInt32(kioskOrderSalesType), "PdvTpo_Cve");
            SelectOrDefault(cmbAssistOrderSalesType, Convert.ToInt32(assistOrderSalesType), "PdvTpo_Cve");
            SelectOrDefault(cmbPos, Convert.ToInt32(pos), "PdvPos_Cve");
            SelectOrDefault(cmbLocalOrdersPos, Convert.ToInt32(localOrderPos), "PdvPos_Cve");
            SelectOrDefault(cmbKioskOrdersPos, Convert.ToInt32(kioskOrderPos), "PdvPos_Cve");
            SelectOrDefault(cmbAssistOrdersPos, Convert.ToInt32(assistOrderPos), "PdvPos_Cve");
            SelectOrDefault(cmbServer, Convert.ToInt32(server), "PdvEmp_Cve");
            SelectOrDefault(cmbCashier, Convert.ToInt32(cashier), "PdvEmp_Cve");
            SelectOrDefault(cmbKioskOrdersServer, Convert.ToInt32(kioskOrderServer), "PdvEmp_Cve");
            SelectOrDefault(cmbAssistOrdersServer, Convert.ToInt32(assistOrderServer), "PdvEmp_Cve");
            // The routing value is matched against the "cve" column (Client, On or Off). With no
            // saved mode, index 0 picks the "Client" row.
            if (routingMode != null) cmbRouting.SelectedValue = routingMode;
            else cmbRouting.SelectedIndex = 0;
        }
        catch (SqlException)
        {
            // Falta BDPdv o tablas maestras — los combos quedan vacios.
        }
        catch (Exception)
        {
            // Cualquier otro error — no bloqueamos el resto del form.
        }

        // All day boxes are cleared first, so that after the openDays loop only the days listed
        // there stay checked.
        chkMon.Checked = false;
        chkTue.Checked = false;
        chkWed.Checked = false;
        chkThr.Checked = false;
        chkFri.Checked = false;
        chkSat.Checked = false;
        chkSun.Checked = false;

        txbClientName.Text = clientName;
        txbClient.Text = client;
        txbSite.Text = site;
        txbOrderPrefix.Text = orderPrefix;
        txbRemotePrintersSalesType.Text = remotePrintersSalesType;
        txbSpecialPlus.Text = specialPlus;

        txbApiKey.Text = apiKey;
        txbLocalOrderPrefix.Text = localOrderPrefix;

        // Each nullable status is used directly as a position in its combo. A null status leaves
        // the current selection unchanged.
        if (localOrderStatus != null) cboLocalOrderStatus.SelectedIndex = (int)localOrderStatus;
        if (orderStatus != null) cboSalesStatus.SelectedIndex = (int)orderStatus;
        if (kioskOrderStatus != null) cboKioskOrderStatus.SelectedIndex = (int)kioskOrderStatus;
        if (assistOrderStatus != null) cboAssistOrderStatus.SelectedIndex = (int)assistOrderStatus;
        txbKioskOrderPrefix.Text = kioskOrderPrefix;
        txbAssistOrderPrefix.Text = assistOrderPrefix;

        txbStatsBackendUrl.Text = statsBackendUrl;
        txbStatsBackendApikey.Text = statsBackendApikey;

        txbDbPath.Text = dbPath;
        txbSalesDbName.Text = dbName;
        // The path and database name are shown for reference only and cannot be edited here.
        txbSalesDbName.Enabled = false;
        txbDbPath.Enabled = false;

        txbHttp.Text = http;
        txbHttps.Text = https;

        // The payments-id box is editable, and restored from its setting, only when payment
        // registration is on. Otherwise it is forced unchecked and disabled whatever paymentsId
        // holds.
        chkRegisterPayment.Checked = registerPayment;
        if (chkRegisterPayment.Checked)
        {
            chkPaymentsId.Enabled = chkRegisterPayment.Checked;
            chkPaymentsId.Checked = paymentsId;
        }
        else
        {
            chkPaymentsId.Checked = false;
            chkPaymentsId.Enabled = false;
        }

        chkDebugMode.Checked = debugMode;
        chkMaintenanceMode.Checked = maintenanceMode;
        chkUseOpenCloseDaysHours.Checked = useOpenCloseDaysHours;
        // The pickers keep their current value when the stored hours are null.
        if (openHours != null) dtpOpen.Value = (DateTime)openHours;
        if (closeHours != null) dtpClose.Value = (DateTime)closeHours;

        // Day names are lowercased before matching, so "Monday" and "MONDAY" both tick chkMon.
        // Names that match no case are ignored.
        if (openDays != null)
            foreach (var item in openDays)
                switch (item.ToLower())
                {
                    case "monday":
                        chkMon.Checked = true;
                        break;
                    case "tuesday":
                        chkTue.Checked = true;
                        break;
                    case "wednesday":
                        chkWed.Checked = true;
                        break;
                    case "thursday":
                        chkThr.Checked = true;
                        break;
                    case "friday":
                        chkFri.Checked = true;
                        break;
                    case "saturday":
                        chkSat.Checked = true;
                        break;
                    case "sunday":
                        chkSun.Checked = true;
                        break;
                }


        if (connectionString != null)
        {
            // Each key is found by splitting on ';' and taking the first segment that starts with
            // the key, ignoring case. For example "Server=HOST\SQL;uid=sa;pwd=x" gives
            // serverInstance "HOST\SQL", sqlUser "sa" and sqlPassword "x". A missing key yields
            // null.
            serverInstance =
                connectionString.Split(';').FirstOrDefault(s => s.StartsWith("Server=", StringComparison.OrdinalIgnoreCase))
                    ?.Substring("Server=".Length);
            sqlUser =
                connectionString.Split(';').FirstOrDefault(s => s.StartsWith("uid=", StringComparison.OrdinalIgnoreCase))
                    ?.Substring("uid=".Length);
            sqlPassword =
                connectionString.Split(';').FirstOrDefault(s => s.StartsWith("pwd=", StringComparison.OrdinalIgnoreCase))
                    ?.Substring("pwd=".Length);
        }
        else
        {
            // Without a stored connection string the main connection falls back to an empty server
            // and preset credentials. The assist and Ope connections fall back to empty strings
            // instead.
            serverInstance = string.Empty;
            sqlUser = "sa";
            sqlPassword = "<sql-password>";
        }

        txbMsSqlConnection.Text = serverInstance;
        txbMsSqlUser.Text = sqlUser;
        txbMsSqlPass.Text = sqlPassword;

        chkAssist.Checked = assistEnabled;
        // The assist group box is enabled only when assist is turned on.
        grpAssist.Enabled = assistEnabled;
        if (assistConnectionString != null)
        {
            // Parsed with the same first-match rule as the main connection string.
            serverAssistInstance =
                assistConnectionString.Split(';').FirstOrDefault(s => s.StartsWith("Server=", StringComparison.OrdinalIgnoreCase))
                    ?.Substring("Server=".Length);
            sqlAssistUser =
                assistConnectionString.Split(';').FirstOrDefault(s => s.StartsWith("uid=", StringComparison.OrdinalIgnoreCase))
                    ?.Substring("uid=".Length);
            sqlAssistPassword =
                assistConnectionString.Split(';').FirstOrDefault(s => s.StartsWith("pwd=", StringComparison.OrdinalIgnoreCase))
                    ?.Substring("pwd=".Length);
        }
        else
        {
            serverAssistInstance = string.Empty;
            sqlAssistUser = string.Empty;
            sqlAssistPassword = string.Empty;
        }

        txbMsSqlAssistConnection.Text = serverAssistInstance;
        txbMsSqlAssistUser.Text = sqlAssistUser;
        txbMsSqlAssistPass.Text = sqlAssistPassword;
        txbAssistDbName.Text = sqlAssistDbName;

        // In both branches the send-only-changed box keeps its saved Checked value. Only the
        // enabled state of it, the cleanup button and ChkCmxXAll follows kdsEnabled.
        chkKdsSendOnlyChangedOrders.Enabled = false;
        chkKdsEnabled.Checked = kdsEnabled;
        if (kdsEnabled)
        {
            chkKdsSendOnlyChangedOrders.Enabled = true;
            chkKdsSendOnlyChangedOrders.Checked = kdsSendOnlyChangedOrders;
            btnKdsCleanup.Enabled = true;
            ChkCmxXAll.Enabled = true;
        }
        else
        {
            chkKdsSendOnlyChangedOrders.Enabled = false;
            chkKdsSendOnlyChangedOrders.Checked = kdsSendOnlyChangedOrders;
            btnKdsCleanup.Enabled = false;
            ChkCmxXAll.Enabled = false;
        }

        chkShowIpLogs.Checked = showIpLogs;
        chkAutoUpdate.Checked = autoUpdate;

        // Limpieza automatica de PdvSales
        nudPdvSalesCleanupMonthsToKeep.Value = pdvSalesMonthsToKeep;
        // The months-to-keep value is always filled in, but the control can only be edited while
        // cleanup is enabled.
        nudPdvSalesCleanupMonthsToKeep.Enabled = pdvSalesCleanupEnabled;
        chkPdvSalesCleanup.Checked = pdvSalesCleanupEnabled;

        chkVoidEnable.Checked = enableSendVoids;
        // ----- BdOpe -----
        if (opeConnectionString != null)
        {
            // Parsed with the same first-match rule as the other connection strings, into the Ope
            // server, user and password fields.
            sqlOpeServer =
                opeConnectionString.Split(';').FirstOrDefault(s => s.StartsWith("Server=", StringComparison.OrdinalIgnoreCase))
                    ?.Substring("Server=".Length);
            sqlOpeUser =
                opeConnectionString.Split(';').FirstOrDefault(s => s.StartsWith("uid=", StringComparison.OrdinalIgnoreCase))
                    ?.Substring("uid=".Length);
            sqlOpePassword =
                opeConnectionString.Split(';').FirstOrDefault(s => s.StartsWith("pwd=", StringComparison.OrdinalIgnoreCase))
                    ?.Substring("pwd=".Length);
        }
        else
        {
            sqlOpeServer = string.Empty;
            sqlOpeUser = string.Empty;
            sqlOpePassword = string.Empty;
        }

        txbMsSqlOpeConnection.Text = sqlOpeServer;
        txbMsSqlOpeUser.Text = sqlOpeUser;
        txbMsSqlOpePass.Text = sqlOpePassword;
        txbOpeLic.Text = sqlOpeLic;

        // This call is made without await, so the method goes on to the SQLite read right after it
        // returns.
        CallStatsApiAsync(false);
        // The SQLite values are applied through SetAll only when TryLoadFromSQLite reports
        // success. Otherwise the controls keep the values set above.
        if (TryLoadFromSQLite(out var _dbPort, out var _dbSiteId, out var _dbUsername, out var _dbPassword,
                out var _dbSiteName, out var _dbUrl))
        {
            SetAll(_dbPort, _dbSiteId, _dbUsername, _dbPassword, _dbSiteName, _dbUrl);
        }

        // Intenta leer el anio de Ope
        var opeBdSegExists = await IsDbAttached("BdSeg", opeConnectionString);
        if (opeBdSegExists)
        {
            sqlOpeYear = await GetOpeYear();
        }
        else
        {
            sqlOpeYear = DateTime.Now.Year.ToString();
        }

        txbOpeYear.Text = sqlOpeYear;
        // The database name is composed from license and year. For example, license "7" gives
        // "BDOpe_7_" followed by the year shown in txbOpeYear.
        txbOpeDbName.Text = $"BDOpe_{sqlOpeLic}_{sqlOpeYear}";
        // Uses the trimmed text box contents rather than the fields, so it sees whatever values
        // were placed in those boxes above.
        await GetUrlFromApiAsync(false, txbStatsBackendUrl.Text.Trim(), txbStatsBackendApikey.Text.Trim(),
            txbClient.Text.Trim(), txbSite.Text.Trim());
    }
}
