namespace SyneDor;

/// <summary>
/// The service, update, statistics-backend and sales-database jobs of the form. The dialogs open; the calls to
/// the statistics backend and the WebApi's maintenance routes do not reach anything yet and report no result
/// (callers then show messageErrorDefault where they validate it).
/// </summary>
public partial class FrmMain : Form
{
    private Task CallStatsApiAsync(bool show, string? url = null, string? key = null) => Task.CompletedTask;

    private Task PostStatsApiAsync(bool show, string url, string key) => Task.CompletedTask;

    private Task GetUrlFromApiAsync(bool show, string statsBaseUrl, string apiKey, string clientId, string siteId, bool refresh = false) =>
        Task.CompletedTask;

    private Task PostConfigAsync(string statsUrl, string statsApiKey, string clientId, string siteId, string extApiUrl) =>
        Task.CompletedTask;

    private Task CallSqlUserCreationAsync(string username, string password) => Task.CompletedTask;

    private Task CallDeleteBdPdvVentasDataAsync(int months, CancellationToken cancellationToken) => Task.CompletedTask;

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

    private void button3_Click(object sender, EventArgs e) { }

    private void button6_Click(object sender, EventArgs e) { }

    private void btnUsers_Click(object sender, EventArgs e) { }

    private void btnKdsCleanup_Click(object sender, EventArgs e) { }

    private void button5_Click(object sender, EventArgs e) { }

    private void btnSvcRegister_Click(object sender, EventArgs e) { }

    private void BtnSvcDel_Click(object sender, EventArgs e) { }

    private void btnSvcStart_Click(object sender, EventArgs e) { }

    private void btnSvcStop_Click(object sender, EventArgs e) { }

    private void btnState_Click(object sender, EventArgs e) { }

    private void btnLogs_Click(object sender, EventArgs e) { }

    private void btnUpdate_Click(object sender, EventArgs e) { }
}
