using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SyneDor.Sql;

namespace SyneDor;

/// <summary>
/// The service, update, statistics-backend, WebApi-maintenance and orders-database jobs of the form. The HTTP calls
/// leave their result in messageError as "text|code", as the callers split it.
/// </summary>
public partial class FrmMain : Form
{
    // Opens a URL or a folder with the desktop's program for it ("Abrir Api...", "Bitacoras"); outside Windows through xdg-open.
    internal static Action<string> OpenInShell = target => Process.Start(Environment.OSVersion.Platform == PlatformID.Win32NT
        ? new ProcessStartInfo { FileName = target, UseShellExecute = true }
        : new ProcessStartInfo { FileName = "xdg-open", Arguments = "\"" + target + "\"", UseShellExecute = false });

    // The WebApi's Windows service: the name the 003 updater also reads, and the WebApi's exe beside its appsettings.json.
    private static string ServiceName => Program.Configuration["ServiceName"] ?? "WebApiCloudPdv";

    // ----- statistics backend (txbStatsBackendUrl, its key in X-Api-Key); show false leaves messageError alone -----

    private async Task CallStatsApiAsync(bool show, string? url = null, string? key = null)
    {
        var answer = await SendAsync(Program.ApiRequest(HttpMethod.Get, url ?? txbStatsBackendUrl.Text.Trim(), "api/stats/status", key ?? txbStatsBackendApikey.Text.Trim()), show);
        if (show && answer != null)
            messageError = Field(answer, "Msg") + "|" + Field(answer, "Status");
    }

    // Sends this site's identity and versions (StatsResponse names); the backend answers Status and Msg.
    private async Task PostStatsApiAsync(bool show, string url, string key)
    {
        var request = Program.ApiRequest(HttpMethod.Post, url, "api/stats/ping", key);
        int.TryParse(txbClient.Text.Trim(), out var client);
        int.TryParse(txbSite.Text.Trim(), out var site);
        request.Content = Json(new { Client = client, Site = site, SiteName = txbClientName.Text.Trim(), CreationDateTimeUtc = DateTime.UtcNow,
            osVersion = Environment.OSVersion.ToString(), netVersion = Environment.Version.ToString() });
        var answer = await SendAsync(request, show);
        if (show && answer != null)
            messageError = Field(answer, "Msg") + "|" + Field(answer, "Status");
    }

    // The external URL the backend keeps for this client and site (ClientSiteUrl); refresh also puts it in txbExtUrl.
    private async Task GetUrlFromApiAsync(bool show, string statsBaseUrl, string apiKey, string clientId, string siteId, bool refresh = false)
    {
        var answer = await SendAsync(Program.ApiRequest(HttpMethod.Get, statsBaseUrl,
            "api/clientsiteurl?client=" + Uri.EscapeDataString(clientId) + "&site=" + Uri.EscapeDataString(siteId), apiKey), show);
        if (answer == null)
            return;
        remoteUrl = JsonConvert.DeserializeObject<ClientSiteUrl>(answer)?.Url;
        if (refresh)
            txbExtUrl.Text = remoteUrl;
    }

    private async Task PostConfigAsync(string statsUrl, string statsApiKey, string clientId, string siteId, string extApiUrl)
    {
        messageError = string.Empty;
        var request = Program.ApiRequest(HttpMethod.Post, statsUrl, "api/clientsiteurl", statsApiKey);
        int.TryParse(clientId, out var client);
        int.TryParse(siteId, out var site);
        request.Content = Json(new ClientSiteUrl { Client = client, Site = site, Url = extApiUrl });
        var answer = await SendAsync(request);
        if (answer != null)
        {
            remoteUrl = JsonConvert.DeserializeObject<ClientSiteUrl>(answer)?.Url;
            messageError = "Url enviada: " + remoteUrl + "|200";
        }
        ShowMessageError();
    }

    // ----- WebApi maintenance routes -----

    private async Task CallSqlUserCreationAsync(string username, string password)
    {
        var request = Program.WebApiRequest(HttpMethod.Post, "api/v2/data/users");
        request.Content = Json(new BdPdvUserInfo { UserName = username, Password = password });
        var answer = await SendAsync(request);
        if (answer != null && JsonConvert.DeserializeObject<BdPdvUserCreationResponse>(answer) is { } response)
            messageError = response.Message + "|" + response.Status;
    }

    private async Task CallDeleteBdPdvVentasDataAsync(int months, CancellationToken cancellationToken)
    {
        var answer = await SendAsync(Program.WebApiRequest(HttpMethod.Delete, "api/v2/data/cleanup?monthsToKeep=" + months), true, cancellationToken);
        if (answer != null)
            messageError = JsonConvert.DeserializeObject<string>(answer) + "|200";
    }

    // "Limpiar": BDPdv_Ventas data older than the months kept.
    private async void button3_Click(object sender, EventArgs e) => await DeleteBdPdvVentasDataAsync((int)nudPdvSalesCleanupMonthsToKeep.Value);

    // "Crear Usuario Lectura": asks the user name and password of the read-only sales-database login.
    private async void button6_Click(object sender, EventArgs e)
    {
        using var user = new InputBoxForm("Nombre del usuario de solo lectura:", "Crear Usuario Lectura");
        if (user.ShowDialog(this) != DialogResult.OK || string.IsNullOrWhiteSpace(user.InputText))
            return;
        using var password = new InputBoxForm("Contraseña del usuario " + user.InputText.Trim() + ":", "Crear Usuario Lectura");
        if (password.ShowDialog(this) != DialogResult.OK || string.IsNullOrEmpty(password.InputText))
            return;
        await CreateSqlUserAsync(user.InputText.Trim(), password.InputText);
    }

    // "Borrar Mov Ant KDS": the whole PdvCmxX history with ChkCmxXAll, else the rows before the last NumKds '0'.
    private async void btnKdsCleanup_Click(object sender, EventArgs e)
    {
        messageError = string.Empty;
        var answer = await SendAsync(Program.WebApiRequest(HttpMethod.Delete, "api/v1/kds/cleanup/" + (ChkCmxXAll.Checked ? "all" : "last")));
        if (answer != null)
            messageError = Field(answer, "Mensaje") + " Registros eliminados: " + Field(answer, "RegistrosEliminados") + "|200";
        ShowMessageError();
    }

    // Sends the request; gives the answer's body, or null with "text|code" in messageError when reported.
    private async Task<string?> SendAsync(HttpRequestMessage request, bool report = true, CancellationToken cancellationToken = default)
    {
        try
        {
            using (request)
            using (var response = await HttpClient.SendAsync(request, cancellationToken))
            {
                var body = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                    return body;
                if (report)
                    messageError = (body.Length > 0 ? body : response.ReasonPhrase) + "|" + (int)response.StatusCode;
            }
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
        {
            if (report)
                messageError = ex.Message + "|503";
        }
        return null;
    }

    private static StringContent Json(object value) => new(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json");

    private static string? Field(string json, string name) => JObject.Parse(json).GetValue(name, StringComparison.OrdinalIgnoreCase)?.ToString();

    // Shows messageError as the callers do: code 200 as information, any other as an error.
    private void ShowMessageError()
    {
        var parts = ValidateErr(messageError, messageErrorDefault).Split('|');
        MessageBox.Show(parts[0], parts[1] == "200" ? "Información" : "Error!", MessageBoxButtons.OK,
            parts[1] == "200" ? MessageBoxIcon.Information : MessageBoxIcon.Error);
    }

    // ----- dialogs -----

    // "Validar": the statistics backend connection check.
    private void button4_Click(object sender, EventArgs e) => BtnTestConection_ClickAsync(sender, e);

    // "Catalogos"
    private void button1_Click(object sender, EventArgs e)
    {
        using var frm = new FrmCat();
        frm.ShowDialog(this);
    }

    // "Revisar Bd Ventas"
    private void btnCheckBdSales_Click(object sender, EventArgs e)
    {
        using var frm = new FrmPdv(string.Empty);
        frm.ShowDialog(this);
    }

    // "Config. Auditoría"
    private void btnAuthCleanup_Click(object sender, EventArgs e)
    {
        using var frm = new FrmAuditConfig();
        frm.ShowDialog(this);
    }

    private void btnUsers_Click(object sender, EventArgs e) { }

    // "Validar Bd Orders": the orders database is attached, and the rows of each table FrmCat shows from it.
    private async void button5_Click(object sender, EventArgs e)
    {
        var database = Program.Configuration["OrdersDbName"] ?? "BDOrders_Pdv";
        if (!await IsDbAttached(database, connectionString))
        {
            MessageBox.Show($"No se encuentra {database}.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }
        var lines = new List<string>();
        foreach (var table in FrmMainSql.OrdersTables)
            lines.Add(table + ": " + (await CountRowsAsync(database, table) is { } rows ? rows.ToString("N0") + " registros" : "no existe"));
        MessageBox.Show(string.Join(Environment.NewLine, lines), database, MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    // Null when the table is missing.
    private async Task<long?> CountRowsAsync(string database, string table)
    {
        try
        {
            using var connection = new SqlConnection(connectionString!.TrimEnd(';') + ";Database=" + database);
            using var command = new SqlCommand("SELECT COUNT(*) FROM " + table, connection);
            await connection.OpenAsync();
            return await command.ExecuteScalarAsync() is { } rows and not DBNull ? Convert.ToInt64(rows) : null;
        }
        catch (SqlException)
        {
            return null;
        }
    }

    // ----- the WebApi's Windows service (003's ServiceManager over sc.exe) -----

    private void btnSvcRegister_Click(object sender, EventArgs e) =>
        ServiceJob(() => _serviceManager!.Install(ServiceName, Path.Combine(Path.GetDirectoryName(Program.AppSettingsFile)!, "SolviRo.exe")));

    private void BtnSvcDel_Click(object sender, EventArgs e) => ServiceJob(() => _serviceManager!.Remove(ServiceName));

    private void btnSvcStart_Click(object sender, EventArgs e) => ServiceJob(() =>
    {
        _serviceManager!.Stop(ServiceName);
        _serviceManager.Start(ServiceName);
    });

    private void btnSvcStop_Click(object sender, EventArgs e) => ServiceJob(() => _serviceManager!.Stop(ServiceName));

    private void btnState_Click(object sender, EventArgs e) => ServiceJob(() => { });

    // Runs the action, then shows the service's state as "sc.exe query" gives it (or its failure text).
    private void ServiceJob(Action action)
    {
        try
        {
            action();
            using var sc = Process.Start(new ProcessStartInfo("sc.exe", "query \"" + ServiceName + "\"") { UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true })!;
            var output = sc.StandardOutput.ReadToEnd().Trim();
            sc.WaitForExit();
            var state = Regex.Match(output, @"STATE\s*:\s*\d+\s+(\w+)");
            MessageBox.Show(state.Success ? $"Servicio {ServiceName}: {state.Groups[1].Value}" : output, "Servicio Windows", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error en el servicio: " + ex.Message, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    // "Bitacoras": the WebApi's log folder.
    private void btnLogs_Click(object sender, EventArgs e)
    {
        try
        {
            var logs = Path.Combine(Program.Configuration["RootDataPath"]!, "Logs");
            Directory.CreateDirectory(logs);
            OpenInShell(logs);
        }
        catch (Exception ex)
        {
            MessageBox.Show("No se pudo abrir las bitácoras: " + ex.Message, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    // "Buscar Actualizaciones"; "Descargar Siempre" installs even when the WebApi is up to date.
    private async void btnUpdate_Click(object sender, EventArgs e)
    {
        try
        {
            MessageBox.Show(await _updateApp!.CheckUpdate(chkForceUpdate.Checked), "Actualizaciones", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error al buscar actualizaciones: " + ex.Message, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
