/*
 * Keeps the WebApi settings in one field per configuration key. LoadConfiguration reloads
 * Program.Configuration and fills those fields. btnSave_Click edits the existing appsettings.json
 * as a JSON tree, overwriting only the keys the form manages, writes it back, and reloads so the
 * fields match the file. The SQL helpers open the PDV database named by PdvDbName: they check that
 * a database exists and load combo rows into DataTables, which BindSalesTypeCombo and
 * SelectOrDefault bind and select. messageError carries "text|code" between the HTTP calls and the
 * code that shows it.
 */
using System.Data;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SyneDor.Classes;
using SyneDor.Sql;
using SyneDor.utils;

namespace SyneDor;

/// <summary>
/// The WebApi settings behind the form: LoadConfiguration reads them from Program.Configuration into the
/// fields that LoadTextBoxes shows, and "Guardar Datos" writes the controls back to the WebApi's
/// appsettings.json, one key per value (the same keys LoadConfiguration reads).
/// </summary>
public partial class FrmMain : Form
{
    // Layout height of grpKiosk and Y of txbDbPath in the Designer; also the length of a generated API key.
    private const int keyLength = 64;

    /// <summary>
    /// Empty means there is nothing to report; btnLoad_Click clears it before loading and shows it
    /// afterwards.
    /// </summary>
    private string messageError = string.Empty;
    /// <summary>
    /// ValidateErr falls back to this when messageError has no '|'; its code 500 makes
    /// ShowMessageError show it as an error.
    /// </summary>
    private readonly string messageErrorDefault = "No se obtuvo respuesta del servicio.|500";

    private string SqlitePath = string.Empty;
    /// <summary>
    /// Each field holds one configuration key. The ones with a text-box fallback never come out
    /// null; the others are null when the key is absent.
    /// </summary>
    private string? clientName, client, site, segServer, remoteUrl, versionData;
    private string? orderPrefix, orderSalesType, pos, server, cashier, remotePrintersSalesType, specialPlus;
    /// <summary>
    /// Null when the key is missing; btnSave_Click writes these back as the selected combo index
    /// through SetStatus.
    /// </summary>
    private int? orderStatus, localOrderStatus, kioskOrderStatus, assistOrderStatus;
    private string? localOrderPrefix, localOrderSalesType, localOrderPos;
    private string? kioskOrderPrefix, kioskOrderSalesType, kioskOrderPos, kioskOrderServer;
    private string? assistOrderPrefix, assistOrderSalesType, assistOrderPos, assistOrderServer;
    private bool registerPayment, paymentsId, debugMode, maintenanceMode, showIpLogs, autoUpdate;
    private bool assistEnabled, kdsEnabled, kdsSendOnlyChangedOrders, enableSendVoids, pdvSalesCleanupEnabled;
    private int pdvSalesMonthsToKeep;
    private string? routingMode, apiKey, http, https, statsBackendUrl, statsBackendApikey, dbPath, dbName;
    private bool useOpenCloseDaysHours;
    /// <summary>
    /// The configured time of day added to today's date.
    /// </summary>
    private DateTime? openHours, closeHours;
    /// <summary>
    /// Null when the OpenDays section is absent.
    /// </summary>
    private List<string>? openDays;
    private string? connectionString, assistConnectionString, opeConnectionString;
    private string? serverInstance, sqlUser, sqlPassword;
    private string? serverAssistInstance, sqlAssistUser, sqlAssistPassword, sqlAssistDbName;
    private string? sqlOpeServer, sqlOpeUser, sqlOpePassword, sqlOpeLic, sqlOpeYear;
    private DataTable? dtTpo, dtPos, dtEmp, dtRouting;
    private UpdateApp? _updateApp;
    private ServiceManager? _serviceManager;

    public FrmMain()
    {
        InitializeComponent();
    }

    // A key the files lack keeps the box's current text (the Designer's value on the first load).
    private void LoadConfiguration()
    {
        // The configuration is rebuilt first so that a reload right after a save reads what was
        // just written instead of stale values.
        Program.Configuration = Program.BuildConfiguration();
        var config = Program.Configuration;

        clientName = config["ClientName"] ?? txbClientName.Text;
        client = config["Client"] ?? txbClient.Text;
        site = config["Site"] ?? txbSite.Text;
        orderPrefix = config["OrderPrefix"] ?? txbOrderPrefix.Text;
        orderSalesType = config["OrderSalesType"];
        // A value that is not a number makes GetValue throw rather than give null.
        orderStatus = config.GetValue<int?>("OrderStatus");
        pos = config["Pos"];
        server = config["Server"];
        cashier = config["Cashier"];
        remotePrintersSalesType = config["RemotePrintersSalesType"] ?? txbRemotePrintersSalesType.Text;
        specialPlus = config["SpecialPlus"] ?? txbSpecialPlus.Text;
        // Missing boolean keys read as false.
        registerPayment = config.GetValue<bool>("RegisterPayment");
        paymentsId = config.GetValue<bool>("PaymentsId");
        localOrderPrefix = config["LocalOrderPrefix"] ?? txbLocalOrderPrefix.Text;
        localOrderSalesType = config["LocalOrderSalesType"];
        localOrderStatus = config.GetValue<int?>("LocalOrderStatus");
        localOrderPos = config["LocalOrderPos"];
        kioskOrderPrefix = config["KioskOrderPrefix"] ?? txbKioskOrderPrefix.Text;
        kioskOrderSalesType = config["KioskOrderSalesType"];
        kioskOrderStatus = config.GetValue<int?>("KioskOrderStatus");
        kioskOrderPos = config["KioskOrderPos"];
        kioskOrderServer = config["KioskOrderServer"];
        assistOrderPrefix = config["AssistOrderPrefix"] ?? txbAssistOrderPrefix.Text;
        assistOrderSalesType = config["AssistOrderSalesType"];
        assistOrderStatus = config.GetValue<int?>("AssistOrderStatus");
        assistOrderPos = config["AssistOrderPos"];
        assistOrderServer = config["AssistOrderServer"];
        routingMode = config["RoutingMode"];
        apiKey = config["Authentication:ApiKey"];
        debugMode = config.GetValue<bool>("DebugMode");
        maintenanceMode = config.GetValue<bool>("MaintenanceMode");
        showIpLogs = config.GetValue<bool>("ShowIpLogs");
        // HTTP port falls back to "80", unlike HttpsPort, which stays null.
        http = config["HttpPort"] ?? "80";
        https = config["HttpsPort"];
        statsBackendUrl = config["StatsBackendUrl"] ?? txbStatsBackendUrl.Text;
        statsBackendApikey = config["StatsBackendApiKey"] ?? txbStatsBackendApikey.Text;
        connectionString = config["ConnectionStrings:MSSqlConnection"];
        assistConnectionString = config["ConnectionStrings:MSSqlAssistConnection"];
        opeConnectionString = config["ConnectionStrings:MSSqlOpeConnection"];
        sqlOpeLic = config["Ope:OpeLic"];
        assistEnabled = config.GetValue<bool>("Assist:Enabled");
        sqlAssistDbName = config["AssistDbName"];
        kdsEnabled = config.GetValue<bool>("Kds:Enabled");
        kdsSendOnlyChangedOrders = config.GetValue<bool>("Kds:SendOnlyChangedOrders");
        enableSendVoids = config.GetValue<bool>("EnableSendVoids");
        pdvSalesCleanupEnabled = config.GetValue<bool>("PdvSalesCleanupEnabled");
        // Missing PdvSalesMonthsToKeep keeps 6 months.
        pdvSalesMonthsToKeep = config.GetValue("PdvSalesMonthsToKeep", 6);
        autoUpdate = config.GetValue<bool>("AutoUpdate");
        dbPath = config["DbPath"] ?? txbDbPath.Text;
        dbName = config["PdvSalesDbName"] ?? txbSalesDbName.Text;
        useOpenCloseDaysHours = config.GetValue<bool>("UseOpenCloseDaysHours");
        // Reads the "HH:mm" text btnSave_Click writes; "22:30" becomes today at 22:30.
        openHours = config.GetValue<TimeSpan?>("OpenHours") is { } open ? DateTime.Today + open : null;
        closeHours = config.GetValue<TimeSpan?>("CloseHours") is { } close ? DateTime.Today + close : null;
        var days = config.GetSection("OpenDays");
        // A null entry becomes an empty string, so the list keeps one item per configured day.
        openDays = days.Exists() ? days.GetChildren().Select(d => d.Value ?? "").ToList() : null;
        // With RootDataPath "C:\Data" and no SqlitePath, this gives
        // "C:\Data\data\WebAPI_Pdv_Prm.db"; if both keys are missing, Path.Combine throws on the
        // null.
        SqlitePath = config["SqlitePath"] ?? Path.Combine(config["RootDataPath"]!, "data", "WebAPI_Pdv_Prm.db");
    }

    private void btnSave_Click(object sender, EventArgs e)
    {
        try
        {
            // Starting from the file's current contents keeps every key this form does not manage;
            // a missing file starts from an empty object, and invalid JSON throws into the catch
            // below.
            var root = File.Exists(Program.AppSettingsFile) ? JObject.Parse(File.ReadAllText(Program.AppSettingsFile)) : new JObject();

            root["ClientName"] = txbClientName.Text.Trim();
            root["Client"] = txbClient.Text.Trim();
            root["Site"] = txbSite.Text.Trim();
            root["OrderPrefix"] = txbOrderPrefix.Text.Trim();
            // A combo with nothing selected has a null SelectedValue, which Convert.ToString saves
            // as an empty string.
            root["OrderSalesType"] = Convert.ToString(cmbSalesType.SelectedValue);
            SetStatus(root, "OrderStatus", cboSalesStatus);
            root["Pos"] = Convert.ToString(cmbPos.SelectedValue);
            root["Server"] = Convert.ToString(cmbServer.SelectedValue);
            root["Cashier"] = Convert.ToString(cmbCashier.SelectedValue);
            root["RemotePrintersSalesType"] = txbRemotePrintersSalesType.Text.Trim();
            root["SpecialPlus"] = txbSpecialPlus.Text.Trim();
            root["RegisterPayment"] = chkRegisterPayment.Checked;
            root["PaymentsId"] = chkPaymentsId.Checked;
            root["LocalOrderPrefix"] = txbLocalOrderPrefix.Text.Trim();
            root["LocalOrderSalesType"] = Convert.ToString(cmbLocalOrderSalesType.SelectedValue);
            SetStatus(root, "LocalOrderStatus", cboLocalOrderStatus);
            root["LocalOrderPos"] = Convert.ToString(cmbLocalOrdersPos.SelectedValue);
            root["KioskOrderPrefix"] = txbKioskOrderPrefix.Text.Trim();
            root["KioskOrderSalesType"] = Convert.ToString(cmbKioskOrderSalesType.SelectedValue);
            SetStatus(root, "KioskOrderStatus", cboKioskOrderStatus);
            root["KioskOrderPos"] = Convert.ToString(cmbKioskOrdersPos.SelectedValue);
            root["KioskOrderServer"] = Convert.ToString(cmbKioskOrdersServer.SelectedValue);
            root["AssistOrderPrefix"] = txbAssistOrderPrefix.Text.Trim();
            root["AssistOrderSalesType"] = Convert.ToString(cmbAssistOrderSalesType.SelectedValue);
            SetStatus(root, "AssistOrderStatus", cboAssistOrderStatus);
            root["AssistOrderPos"] = Convert.ToString(cmbAssistOrdersPos.SelectedValue);
            root["AssistOrderServer"] = Convert.ToString(cmbAssistOrdersServer.SelectedValue);
            root["RoutingMode"] = Convert.ToString(cmbRouting.SelectedValue);
            root["DebugMode"] = chkDebugMode.Checked;
            root["MaintenanceMode"] = chkMaintenanceMode.Checked;
            root["ShowIpLogs"] = chkShowIpLogs.Checked;
            root["HttpPort"] = txbHttp.Text.Trim();
            root["HttpsPort"] = txbHttps.Text.Trim();
            root["StatsBackendUrl"] = txbStatsBackendUrl.Text.Trim();
            root["StatsBackendApiKey"] = txbStatsBackendApikey.Text.Trim();
            root["EnableSendVoids"] = chkVoidEnable.Checked;
            root["PdvSalesCleanupEnabled"] = chkPdvSalesCleanup.Checked;
            // The decimal value of the up-down control is truncated to whole months.
            root["PdvSalesMonthsToKeep"] = (int)nudPdvSalesCleanupMonthsToKeep.Value;
            root["AutoUpdate"] = chkAutoUpdate.Checked;
            root["AssistDbName"] = txbAssistDbName.Text.Trim();
            GetOrCreateObject(root, "Authentication")["ApiKey"] = txbApiKey.Text.Trim();
            GetOrCreateObject(root, "Assist")["Enabled"] = chkAssist.Checked;
            GetOrCreateObject(root, "Kds")["Enabled"] = chkKdsEnabled.Checked;
            GetOrCreateObject(root, "Kds")["SendOnlyChangedOrders"] = chkKdsSendOnlyChangedOrders.Checked;
            GetOrCreateObject(root, "Ope")["OpeLic"] = txbOpeLic.Text.Trim();

            var connectionStrings = GetOrCreateObject(root, "ConnectionStrings");
            // Each connection string is rebuilt from its boxes while keeping the parts the form
            // has no box for.
            connectionStrings["MSSqlConnection"] = WithLogin(connectionString, txbMsSqlConnection.Text, txbMsSqlUser.Text, txbMsSqlPass.Text);
            connectionStrings["MSSqlAssistConnection"] = WithLogin(assistConnectionString, txbMsSqlAssistConnection.Text, txbMsSqlAssistUser.Text, txbMsSqlAssistPass.Text);
            connectionStrings["MSSqlOpeConnection"] = WithLogin(opeConnectionString, txbMsSqlOpeConnection.Text, txbMsSqlOpeUser.Text, txbMsSqlOpePass.Text);

            root["UseOpenCloseDaysHours"] = chkUseOpenCloseDaysHours.Checked;
            // Only hours and minutes are kept, the format LoadConfiguration parses back as a
            // TimeSpan.
            root["OpenHours"] = dtpOpen.Value.ToString("HH:mm");
            root["CloseHours"] = dtpClose.Value.ToString("HH:mm");
            // Only checked days are written, by English name in Monday-to-Sunday order.
            var dayBoxes = new[] { (chkMon, "Monday"), (chkTue, "Tuesday"), (chkWed, "Wednesday"), (chkThr, "Thursday"), (chkFri, "Friday"), (chkSat, "Saturday"), (chkSun, "Sunday") };
            root["OpenDays"] = new JArray(dayBoxes.Where(d => d.Item1.Checked).Select(d => d.Item2));

            // The whole file is rewritten, indented; the reload that follows makes the fields
            // agree with it.
            File.WriteAllText(Program.AppSettingsFile, root.ToString(Formatting.Indented));
            LoadConfiguration();
            MessageBox.Show("Datos guardados en " + Program.AppSettingsFile, "Información", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            // Any failure before the write leaves the file as it was.
            MessageBox.Show("Error al guardar: " + ex.Message, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    // A status combo with nothing selected leaves the saved value as it was.
    private static void SetStatus(JObject root, string key, ComboBox combo)
    {
        // The position in the list is saved, not the combo's value: the third row saves 2.
        if (combo.SelectedIndex >= 0)
            root[key] = combo.SelectedIndex;
    }

    /// <summary>
    /// The connection string with the Server=, uid= and pwd= parts (the ones LoadTextBoxes reads) taken from the
    /// boxes, other spellings of these three dropped, and its other parts kept; ends with ';' as the callers that append "Database=" need. No server, no string.
    /// </summary>
    private static string WithLogin(string? current, string instance, string user, string password)
    {
        // An empty server saves an empty connection string, which IsDbAttached treats as no
        // connection.
        if (string.IsNullOrWhiteSpace(instance))
            return string.Empty;
        // Prefixes are compared case-insensitively, so "SERVER=" or "password=" are dropped as
        // well.
        var login = new[] { "Server=", "Data Source=", "uid=", "User Id=", "pwd=", "Password=" };
        var others = (current ?? "").Split(';')
            .Where(s => s.Trim().Length > 0 && !login.Any(k => s.StartsWith(k, StringComparison.OrdinalIgnoreCase)));
        // "Data Source=old;User Id=a;Password=b;TrustServerCertificate=True" with boxes "SRV",
        // "sa", "x" becomes "Server=SRV;uid=sa;pwd=x;TrustServerCertificate=True;". The password
        // is not trimmed.
        return string.Join(";", new[] { "Server=" + instance.Trim(), "uid=" + user.Trim(), "pwd=" + password }.Concat(others)) + ";";
    }

    private async void btnLoad_Click(object sender, EventArgs e)
    {
        messageError = string.Empty;
        // The fields must be refreshed before LoadTextBoxes copies them into the controls.
        LoadConfiguration();
        await LoadTextBoxes();
        // The raw "text|code" string is shown here, without being split.
        if (!string.IsNullOrEmpty(messageError))
            MessageBox.Show(messageError, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    /// <summary>
    /// Uses the same PdvDbName default as ReadPdvTableAsync.
    /// </summary>
    private Task<bool> IsDbPdvAttached() => IsDbAttached(Program.Configuration["PdvDbName"] ?? "BdPdv", connectionString);

    private async Task<bool> IsDbAttached(string database, string? cs)
    {
        // No connection string means no attempt to connect.
        if (string.IsNullOrWhiteSpace(cs))
            return false;
        try
        {
            // The trailing ';' is trimmed so that appending Database= does not leave an empty
            // segment.
            using var connection = new SqlConnection(cs!.TrimEnd(';') + ";Database=master");
            using var command = new SqlCommand(FrmMainSql.DatabaseExists, connection);
            command.Parameters.AddWithValue("@database", database);
            await connection.OpenAsync();
            // A null or DBNull result counts as not attached.
            return await command.ExecuteScalarAsync() is { } count and not DBNull && Convert.ToInt32(count) > 0;
        }
        catch (Exception)
        {
            // Any failure, such as an unreachable server or a rejected login, reads as not
            // attached.
            return false;
        }
    }

    private Task<DataTable> GetSalesTypeCmb() => ReadPdvTableAsync(FrmMainSql.SalesTypes);

    private Task<DataTable> GetPosCmb() => ReadPdvTableAsync(FrmMainSql.Terminals);

    private Task<DataTable> GetEmployeesCmb() => ReadPdvTableAsync(FrmMainSql.Employees);

    private async Task<DataTable> ReadPdvTableAsync(string sql)
    {
        // The connection string is used without a null check, and the database is the one
        // IsDbPdvAttached checks.
        using var connection = new SqlConnection(connectionString!.TrimEnd(';') + ";Database=" + (Program.Configuration["PdvDbName"] ?? "BdPdv"));
        using var command = new SqlCommand(sql, connection);
        await connection.OpenAsync();
        using var reader = await command.ExecuteReaderAsync();
        var table = new DataTable();
        // The table takes its columns from the reader's schema, so the column names the combos
        // bind to come from the SQL text.
        table.Load(reader);
        return table;
    }

    // Each combo gets its own copy, so choosing in one combo does not move the others bound to the same rows.
    private static void BindSalesTypeCombo(ComboBox combo, DataTable table, string display, string value)
    {
        // Unbinding first and setting the data source last binds the combo once, with both member
        // names already in place.
        combo.DataSource = null;
        combo.DisplayMember = display;
        combo.ValueMember = value;
        combo.DataSource = table.Copy();
    }

    // Selects the row whose key equals value as a number ("01" matches 1), else the first row.
    private static void SelectOrDefault(ComboBox combo, int value, string column)
    {
        // An unbound or empty combo keeps whatever it shows.
        if (combo.DataSource is not DataTable table || table.Rows.Count == 0)
            return;
        // Keys are compared as numbers, so "01" matches 1; keys that are not numbers never match.
        var row = table.Rows.Cast<DataRow>()
            .FirstOrDefault(r => int.TryParse(Convert.ToString(r[column]), out var key) && key == value);
        // With no match, the first row is selected, so the combo is never left blank.
        if (row != null)
            combo.SelectedValue = row[column];
        else
            combo.SelectedIndex = 0;
    }

    // "text|code", as the callers split it; anything else gives the default message.
    private string ValidateErr(string message, string defaultMessage) =>
        !string.IsNullOrEmpty(message) && message.Contains("|") ? message : defaultMessage;
}
