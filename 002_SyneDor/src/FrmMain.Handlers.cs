using System.Security.Cryptography;

namespace SyneDor;

/// <summary>
/// The Designer's handlers of the settings tabs: client and site entry, the enable rules that LoadTextBoxes also
/// applies, the API key, and opening the WebApi.
/// </summary>
public partial class FrmMain : Form
{
    // Most combos are narrower than their "key - description" rows: each list opens as wide as its longest row.
    private void ScaleComboBoxes()
    {
        foreach (var combo in Descendants(this).OfType<ComboBox>())
            combo.DropDown += (s, e) => combo.DropDownWidth = Math.Max(combo.Width, combo.Items.Cast<object>()
                .Select(i => TextRenderer.MeasureText(combo.GetItemText(i), combo.Font).Width + SystemInformation.VerticalScrollBarWidth)
                .DefaultIfEmpty(0).Max());
    }

    private static IEnumerable<Control> Descendants(Control parent) =>
        parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));

    // chkAssist sits on the form (FrmMain_Load moves it there, over grpAssist's caption, so disabling the group
    // does not disable it), so it is shown only on the tab that holds grpAssist.
    private void TabControl1_SelectedIndexChanged(object? sender, EventArgs e)
    {
        chkAssist.Visible = tabControl1.SelectedTab == tabPage2;
    }

    private void txbClient_KeyPress(object sender, KeyPressEventArgs e)
    {
        e.Handled = !char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar);
    }

    private void txbSite_KeyPress(object sender, KeyPressEventArgs e)
    {
        e.Handled = !char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar);
    }

    // Zero padding as SetAll does: client to 6 digits, site to 3.
    private void txbClient_Leave(object sender, EventArgs e)
    {
        if (txbClient.Text.Trim().Length > 0)
            txbClient.Text = txbClient.Text.Trim().PadLeft(6, '0');
    }

    private void txbSite_Leave(object sender, EventArgs e)
    {
        if (txbSite.Text.Trim().Length > 0)
            txbSite.Text = txbSite.Text.Trim().PadLeft(3, '0');
    }

    private void chkRegisterPayment_CheckedChanged(object sender, EventArgs e)
    {
        chkPaymentsId.Enabled = chkRegisterPayment.Checked;
        if (!chkRegisterPayment.Checked)
            chkPaymentsId.Checked = false;
    }

    private void chkKdsEnabled_CheckedChanged(object sender, EventArgs e)
    {
        chkKdsSendOnlyChangedOrders.Enabled = chkKdsEnabled.Checked;
        btnKdsCleanup.Enabled = chkKdsEnabled.Checked;
        ChkCmxXAll.Enabled = chkKdsEnabled.Checked;
    }

    private void chkPdvSalesCleanup_CheckedChanged(object sender, EventArgs e)
    {
        nudPdvSalesCleanupMonthsToKeep.Enabled = chkPdvSalesCleanup.Checked;
    }

    private void chkAssist_CheckedChanged(object sender, EventArgs e)
    {
        grpAssist.Enabled = chkAssist.Checked;
    }

    // The API key boxes hide their text: a double-click on the label shows the key, a click hides it again.
    private void label15_Click(object sender, EventArgs e) => txbApiKey.UseSystemPasswordChar = true;

    private void label15_DoubleClick(object sender, EventArgs e) => txbApiKey.UseSystemPasswordChar = false;

    private void label8_Click(object sender, EventArgs e) => txbStatsBackendApikey.UseSystemPasswordChar = true;

    private void label8_DoubleClick(object sender, EventArgs e) => txbStatsBackendApikey.UseSystemPasswordChar = false;

    // A new random WebApi key of keyLength hex characters; it is kept once "Guardar Datos" writes it.
    private void btnGenApiKey_Click(object sender, EventArgs e)
    {
        var bytes = new byte[keyLength / 2];
        using (var rng = RandomNumberGenerator.Create())
            rng.GetBytes(bytes);
        txbApiKey.Text = string.Concat(bytes.Select(b => b.ToString("x2")));
    }

    // "Abrir Api...": the WebApi's start page on its HTTP port, in the default browser.
    private void button2_Click(object sender, EventArgs e)
    {
        try
        {
            OpenInShell("http://localhost:" + txbHttp.Text.Trim());
        }
        catch (Exception ex)
        {
            MessageBox.Show("No se pudo abrir la Api: " + ex.Message, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    // Designer-wired; nothing in the code gives these a job.
    private void tabPage1_Click(object sender, EventArgs e) { }

    private void groupBox1_Enter(object sender, EventArgs e) { }

    private void cmbRouting_SelectedIndexChanged(object sender, EventArgs e) { }

    private void cmbSalesType_SelectedIndexChanged(object sender, EventArgs e) { }

    private void cboLocalOrderStatus_SelectedIndexChanged(object sender, EventArgs e) { }
}
