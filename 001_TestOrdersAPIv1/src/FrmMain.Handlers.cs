/*
 * Event handlers for the main form of a test client for an orders web API. They reset the state of
 * the order being built and keep the header fields (strNota, strAbre, strCajero, intTpoVta) in
 * step with the combos. They download the catalogs from the server over one HttpClient and list
 * local orders in a grid, remembering the selected folio. Small random helpers produce phrases and
 * amounts. Much of the state lives in form fields and in SubsVars settings, which several handlers
 * save to disk before they act.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace TestOrdersAPIv1;

public partial class FrmMain : Form
{
    /// <summary>
    /// Toggles the shared fTxb window, with isFrmTxbVisible flipped on every click. A closed form
    /// is disposed and cannot be shown again, so a fresh FrmTxb(0) replaces a disposed instance
    /// before Show.
    /// </summary>
    private void BtnRequest_Click(object sender, EventArgs e)
    {
        if (isFrmTxbVisible)
        {
            fTxb.Hide();
        }
        else
        {
            if (fTxb.IsDisposed)
            {
                fTxb = new FrmTxb(0);
            }

            fTxb.Show();
        }

        isFrmTxbVisible = !isFrmTxbVisible;
    }

    private void Button1_Click(object sender, EventArgs e)
    {
        SendData();
    }

    private void ChkIvaInc_CheckedChanged(object sender, EventArgs e)
    {
        bolIvaInc = ChkIvaInc.Checked;
    }

    /// <summary>
    /// Rebuilds the order header from the combos and text boxes; strNota is prefix plus account,
    /// e.g. "A" + "12" gives "A12". CboAbr, CboCaj and CboTpoVta run the same body, so the header
    /// is current whichever control changes. Conversions.ToInteger throws if the sale-type combo
    /// has no convertible value.
    /// </summary>
    private void TxbCta_TextChanged(object sender, EventArgs e)
    {
        TxbAbr.Text = Conversions.ToString(CboAbr.SelectedValue);
        TxbCaj.Text = Conversions.ToString(CboCaj.SelectedValue);
        strNota = TxbPref.Text + TxbCta.Text;
        strAbre = TxbAbr.Text;
        strCajero = TxbCaj.Text;
        intTpoVta = Conversions.ToInteger(CboTpoVta.SelectedValue);
    }

    /// <summary>
    /// Each of these buttons opens a new FrmTxb, or an FrmDgv for Button5_Click, with its own mode
    /// number. Unlike fTxb, each instance is created per click and never reused.
    /// </summary>
    private void Button1_Click_2(object sender, EventArgs e)
    {
        new FrmTxb(1).Show();
    }

    private void Button2_Click(object sender, EventArgs e)
    {
        new FrmTxb(2).Show();
    }

    private void Button3_Click(object sender, EventArgs e)
    {
        new FrmTxb(3).Show();
    }

    private void Button4_Click(object sender, EventArgs e)
    {
        new FrmTxb(4).Show();
    }

    private void BtnAuth_Click(object sender, EventArgs e)
    {
        new FrmTxb(5).Show();
    }

    private void Button5_Click(object sender, EventArgs e)
    {
        new FrmDgv(1, 1).Show();
    }

    private void Button5_Click_1(object sender, EventArgs e)
    {
        new FrmTxb(6).Show();
    }

    private void Button6_Click(object sender, EventArgs e)
    {
        new FrmTxb(7).Show();
    }

    private void Button7_Click_1(object sender, EventArgs e)
    {
        new FrmTxb(9).Show();
    }

    /// <summary>
    /// Resets everything about the current order. Settings are saved first, totals go to zero, and
    /// the payment, PLU and client lists are replaced with new empty lists. PrepDataTables rebuilds
    /// the tables. Request and send stay disabled here, and BtnPrepData is re-enabled as "Iniciar"
    /// so the catalogs can be downloaded again.
    /// </summary>
    private void BtnCleanPLUs_Click(object sender, EventArgs e)
    {
        SubsVars.SaveSettingsDat();
        bolIvaInc = ChkIvaInc.Checked;
        BtnRequest.Enabled = false;
        BtnSend.Enabled = false;
        SubsVars.mStrJsonResponse = string.Empty;
        decTotSub = 0m;
        decTotIva = 0m;
        decCambio = 0m;
        decCreditos = 0m;
        intCountPlus = 0;
        lstPagosOrden = new List<PagoOrden>();
        lstPlusOrden = new List<PluOrden>();
        lstCliente = new List<ClienteOrden>();
        PrepDataTables();
        strPlus = string.Empty;
        strPagos = string.Empty;
        BtnPrepData.Enabled = true;
        BtnPrepData.Text = "Iniciar";
        TxbPlus.Text = strPlus;
        TxbPagos.Text = strPagos;
        // "N2" shows two decimals with group separators in the current culture, e.g. 0m as "0.00".
        TxbSubTotal.Text = decTotSub.ToString("N2");
        TxbIva.Text = decTotIva.ToString("N2");
        TxbCambio.Text = decCambio.ToString("N2");
        TxbCreditos.Text = decCreditos.ToString("N2");
        SubsVars.mStrPluAdd = string.Empty;
    }

    /// <summary>
    /// Selects the first combo row whose ValueMember column text equals the typed text exactly,
    /// case-sensitive because TextCompare is false. With no match the selection is left as it was.
    /// When the combo handler writes the same text back, TextChanged does not fire again, so the
    /// two handlers do not loop.
    /// </summary>
    private void TxbAbr_TextChanged(object sender, EventArgs e)
    {
        // With an empty combo, ub is -1 and the loop body never runs.
        int ub = checked(CboAbr.Items.Count - 1);
        for (int i = 0; i <= ub; i = checked(i + 1))
        {
            if (CboAbr.Items[i] is DataRowView dataRowView && Operators.CompareString(RuntimeHelpers.GetObjectValue(dataRowView[CboAbr.ValueMember]).ToString(), TxbAbr.Text, TextCompare: false) == 0)
            {
                CboAbr.SelectedIndex = i;
                break;
            }
        }
    }

    private void TxbCaj_TextChanged(object sender, EventArgs e)
    {
        int ub = checked(CboCaj.Items.Count - 1);
        for (int i = 0; i <= ub; i = checked(i + 1))
        {
            if (CboCaj.Items[i] is DataRowView dataRowView && Operators.CompareString(RuntimeHelpers.GetObjectValue(dataRowView[CboCaj.ValueMember]).ToString(), TxbCaj.Text, TextCompare: false) == 0)
            {
                CboCaj.SelectedIndex = i;
                break;
            }
        }
    }

    /// <summary>
    /// Enables or disables every text box, combo and check box inside the client panel, nested ones
    /// included, through the recursive TxbSta.
    /// </summary>
    private void ChkClients_CheckedChanged(object sender, EventArgs e)
    {
        TxbSta(PnlClients.Controls, ChkClients.Checked);
    }

    private void CboAbr_SelectedIndexChanged(object sender, EventArgs e)
    {
        TxbAbr.Text = Conversions.ToString(CboAbr.SelectedValue);
        TxbCaj.Text = Conversions.ToString(CboCaj.SelectedValue);
        strNota = TxbPref.Text + TxbCta.Text;
        strAbre = TxbAbr.Text;
        strCajero = TxbCaj.Text;
        intTpoVta = Conversions.ToInteger(CboTpoVta.SelectedValue);
    }

    /// <summary>
    /// Sets the order options from the exact order-type text. Local, on-site and assist orders
    /// clear and lock payments and lock the sale type. Only a local order checks ChkMes. An online
    /// order unlocks them but checks nothing except ChkClients. Any other text changes nothing.
    /// </summary>
    private void ComboBox1_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (Operators.CompareString(CboOrderType.Text, "ORDEN WEB LOCAL", TextCompare: false) == 0)
        {
            ChkPagos.Checked = false;
            ChkStaAbi.Checked = false;
            ChkPagos.Enabled = false;
            CboTpoVta.Enabled = false;
            ChkClients.Checked = false;
            ChkMes.Checked = true;
            return;
        }
        if (Operators.CompareString(CboOrderType.Text, "ORDEN WEB ONLINE", TextCompare: false) == 0)
        {
            ChkPagos.Enabled = true;
            ChkStaAbi.Enabled = true;
            CboTpoVta.Enabled = true;
            ChkClients.Checked = true;
            ChkMes.Checked = false;
            return;
        }
        if (Operators.CompareString(CboOrderType.Text, "ORDEN WEB EN SITIO", TextCompare: false) == 0)
        {
            ChkPagos.Checked = false;
            ChkStaAbi.Checked = false;
            ChkPagos.Enabled = false;
            CboTpoVta.Enabled = false;
            ChkClients.Checked = false;
            ChkMes.Checked = false;
            return;
        }
        if (Operators.CompareString(CboOrderType.Text, "ORDEN ASSIST", TextCompare: false) == 0)
        {
            ChkPagos.Checked = false;
            ChkStaAbi.Checked = false;
            ChkPagos.Enabled = false;
            CboTpoVta.Enabled = false;
            ChkClients.Checked = false;
            ChkMes.Checked = false;
        }
    }

    private void CboCaj_SelectedIndexChanged(object sender, EventArgs e)
    {
        TxbAbr.Text = Conversions.ToString(CboAbr.SelectedValue);
        TxbCaj.Text = Conversions.ToString(CboCaj.SelectedValue);
        strNota = TxbPref.Text + TxbCta.Text;
        strAbre = TxbAbr.Text;
        strCajero = TxbCaj.Text;
        intTpoVta = Conversions.ToInteger(CboTpoVta.SelectedValue);
    }

    private void CboTpoVta_SelectedIndexChanged(object sender, EventArgs e)
    {
        TxbAbr.Text = Conversions.ToString(CboAbr.SelectedValue);
        TxbCaj.Text = Conversions.ToString(CboCaj.SelectedValue);
        strNota = TxbPref.Text + TxbCta.Text;
        strAbre = TxbAbr.Text;
        strCajero = TxbCaj.Text;
        intTpoVta = Conversions.ToInteger(CboTpoVta.SelectedValue);
    }

    private void LstResults_DoubleClick(object sender, EventArgs e)
    {
        Interaction.MsgBox(LstResults.SelectedItem);
    }

    /// <summary>
    /// Downloads the six catalogs one after another, each awaited before the next. Abbreviation and
    /// cashier are saved first, and the four catalog tables are replaced with empty ones so stale
    /// rows do not survive. Each callback increments count before handing the JSON to the catalog
    /// handler. The single try means the first exception skips all remaining requests and only logs
    /// the message to the list.
    /// </summary>
    private async void Button1_Click_1(object sender, EventArgs e)
    {
        BtnPrepData.Enabled = false;
        BtnPrepData.Text = "Cancelar";
        SubsVars.mStrAbr = TxbAbr.Text;
        SubsVars.mStrCaj = TxbCaj.Text;
        SubsVars.SaveSettingsDat();
        LstResults.Items.Clear();
        dtPlusCat = new DataTable();
        dtTpoVta = new DataTable();
        dtIVA = new DataTable();
        dtPagosCat = new DataTable();
        int count = 0;
        CatalogResponseHandler catalogs = new CatalogResponseHandler { Owner = this };
        Uri uri = new Uri(SubsVars.mStrWebApiSvr);
        string strWebApiSvr = uri.AbsolutePath;
        using (HttpClient apiClient = new HttpClient())
        {
            apiClient.BaseAddress = new Uri(SubsVars.mStrWebApiSvr);
            apiClient.DefaultRequestHeaders.Accept.Clear();
            apiClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            apiClient.DefaultRequestHeaders.Add("x-api-key", SubsVars.mApiKey);
            // Each request may take up to 160 seconds before HttpClient cancels it.
            apiClient.Timeout = TimeSpan.FromSeconds(160.0);

            // If validation fails the button is restored and nothing is downloaded; in the shown
            // code GetValidationTokens always returns true.
            bool success = GetValidationTokens();
            if (!success) { BtnPrepData.Enabled = true; BtnPrepData.Text = "Iniciar"; return; }

            try
            {
                await FetchData(apiClient, strWebApiSvr + "/tables/salestype", delegate (string x)
                {
                    count = checked(count + 1);
                    catalogs.OnSalesTypesReceived(x);
                });
                await FetchData(apiClient, strWebApiSvr + "/tables/ordertype", delegate (string x)
                {
                    count = checked(count + 1);
                    catalogs.OnOrderTypesReceived(x);
                });
                await FetchData(apiClient, strWebApiSvr + "/plus", delegate (string x)
                {
                    count = checked(count + 1);
                    catalogs.OnPluCatalogReceived(x);
                });
                await FetchData(apiClient, strWebApiSvr + "/tables/tax", delegate (string x)
                {
                    count = checked(count + 1);
                    catalogs.OnTaxRatesReceived(x);
                });
                await FetchData(apiClient, strWebApiSvr + "/employees", delegate (string x)
                {
                    count = checked(count + 1);
                    catalogs.OnEmployeesReceived(x);
                });
                await FetchData(apiClient, strWebApiSvr + "/store", delegate (string x)
                {
                    count = checked(count + 1);
                    catalogs.OnStoreHoursReceived(x);
                });
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                LstAddText(string.Format("Error general: {0}", ex.Message));
                ProjectData.ClearProjectError();
            }
        }

        // Finalizing needs at least four of the six callbacks to have run, so a partial download
        // can still finish preparation.
        if (count >= 4)
        {
            FinalizePreparation();
        }
        // The button is restored on every path past validation, including after a logged error.
        BtnPrepData.Enabled = true;
        BtnPrepData.Text = "Iniciar";
    }

    private void Button7_Click(object sender, EventArgs e)
    {
        LoadLocalOrdersAsync();
    }

    public bool GetValidationTokens()
    {
        bool success = true;
        return success;
    }

    /// <summary>
    /// Recurses into any control that is not a text box, combo or check box, such as panels and
    /// group boxes. Inputs nested at any depth get the same Enabled value.
    /// </summary>
    public void TxbSta(Control.ControlCollection ctlcol, bool bol)
    {
        foreach (Control item in ctlcol)
        {
            if (item is TextBox textBox)
            {
                textBox.Enabled = bol;
            }
            else if (item is ComboBox comboBox)
            {
                comboBox.Enabled = bol;
            }
            else if (item is CheckBox checkBox)
            {
                checkBox.Enabled = bol;
            }
            else if (item.Controls != null || item.Controls.Count != 0)
            {
                TxbSta(item.Controls, bol);
            }
        }
    }

    /// <summary>
    /// Reads the local orders as JSON and shows Folio, Server and OrderStatus in the grid. When the
    /// list is null or empty the table gets no columns, so the grid is blanked and the width step
    /// is skipped. Any exception, including bad JSON, is shown in a message box instead of escaping
    /// the async void method.
    /// </summary>
    private async void LoadLocalOrdersAsync()
    {
        try
        {
            string success = await GetLocalOrdersAsync();
            List<Json3Array> list = JsonConvert.DeserializeObject<List<Json3Array>>(success);
            DataTable dataTable = new DataTable();
            if (list != null && list.Count > 0)
            {
                dataTable.Columns.Add("Folio");
                dataTable.Columns.Add("Server");
                dataTable.Columns.Add("OrderStatus");
                foreach (Json3Array jsonArray in list)
                {
                    dataTable.Rows.Add(jsonArray.Folio, jsonArray.Server, jsonArray.OrderStatus);
                }
            }

            DgvLocalOrd.DataSource = dataTable;
            if (DgvLocalOrd.Columns.Count >= 3)
            {
                DgvLocalOrd.Columns[0].Width = 228;
                DgvLocalOrd.Columns[1].Width = 120;
                DgvLocalOrd.Columns[2].Width = 100;
            }
            // After a refresh, the row whose Folio matches the previously selected uniqueId is
            // selected again, so the choice survives reloading. Only the first match is used.
            if (uniqueId.Trim().Length > 0)
            {
                DataGridViewRowCollection rows = DgvLocalOrd.Rows;
                int ub = checked(rows.Count - 1);
                for (int i = 0; i <= ub; i = checked(i + 1))
                {
                    if (Operators.CompareString(Conversions.ToString(DgvLocalOrd.Rows[i].Cells["Folio"].Value), uniqueId, TextCompare: false) == 0)
                    {
                        DataGridViewRow dataGridViewRow = rows[i];
                        DgvLocalOrd.ClearSelection();
                        dataGridViewRow.Selected = true;
                        break;
                    }
                }
            }
        }
        catch (Exception ex3)
        {
            ProjectData.SetProjectError(ex3);
            Interaction.MsgBox("Error - Orders: " + ex3.Message);
            ProjectData.ClearProjectError();
        }
    }

    /// <summary>
    /// Joins one random adjective and one random noun with a space, e.g. "rojo" and "gato" give
    /// "rojo gato". An empty array makes RandomNumber divide by zero and throw
    /// DivideByZeroException.
    /// </summary>
    public string GenerarFraseRandom(string[] sustantivos, string[] adjetivos, string[] verbos)
    {
        List<string> list = new List<string>();
        list.Add(adjetivos[RandomNumber(adjetivos.Length)]);
        list.Add(sustantivos[RandomNumber(sustantivos.Length)]);
        return string.Join(" ", list);
    }

    /// <summary>
    /// Returns a value from 0 to max-1 using rejection sampling. The mask clears the sign bit,
    /// giving 0 to int.MaxValue. Values at or above the largest multiple of max are redrawn so
    /// every remainder is equally likely. For max 10 the limit is 2147483640, so the top eight
    /// values are redrawn.
    /// </summary>
    public int RandomNumber(int max)
    {
        int result;
        using (RandomNumberGenerator randomNumberGenerator = RandomNumberGenerator.Create())
        {
            byte[] array = new byte[4];
            int randomValue;
            do
            {
                randomNumberGenerator.GetBytes(array);
                randomValue = BitConverter.ToInt32(array, 0) & int.MaxValue;
            }
            while (randomValue >= checked(max * (int.MaxValue / max)));

            result = randomValue % max;
        }

        return result;
    }

    public int RandomNumberSimple(int max)
    {
        return rng.Next(max);
    }

    /// <summary>
    /// Works in hundredths, e.g. min 1.50 and max 2.25 give 150 to 225 inclusive. The +1 is needed
    /// because Random.Next excludes its upper bound. Convert.ToInt32 rounds extra decimals to the
    /// nearest even hundredth, and rng is the form's shared Random.
    /// </summary>
    public decimal RandomDecimal(decimal min, decimal max)
    {
        int num = Convert.ToInt32(min * 100m);
        int num2 = Convert.ToInt32(max * 100m);
        int value = rng.Next(num, checked(num2 + 1));
        return new decimal(value) / 100m;
    }

    /// <summary>
    /// Draws one 31-bit value and reduces it modulo the range size in hundredths. For min 1 and max
    /// 2 the range is 100 to 200, size 101, and the result is (100 + r % 101) / 100.
    /// </summary>
    public decimal RandomDecimalSecure(decimal min, decimal max)
    {
        decimal result;
        using (RandomNumberGenerator randomNumberGenerator = RandomNumberGenerator.Create())
        {
            byte[] array = new byte[4];
            randomNumberGenerator.GetBytes(array);
            int randomValue = BitConverter.ToInt32(array, 0) & int.MaxValue;
            int num = Convert.ToInt32(min * 100m);
            int num2 = Convert.ToInt32(max * 100m);
            int amountMoneyMinors = checked(num + randomValue % (num2 - num + 1));
            result = new decimal(amountMoneyMinors) / 100m;
        }

        return result;
    }

    /// <summary>
    /// Copies the selected order's folio, server and status into the form fields and boxes. DBNull
    /// becomes an empty string so Conversions.ToString yields "". The cell names must match the
    /// columns created in LoadLocalOrdersAsync. With no selected row the fields are cleared and the
    /// show button is hidden.
    /// </summary>
    private void DgvLocalOrd_CellClick(object sender, DataGridViewCellEventArgs e)
    {
        if (DgvLocalOrd.SelectedRows.Count > 0 && DgvLocalOrd.CurrentCell.RowIndex >= 0)
        {
            uniqueId = Conversions.ToString(DgvLocalOrd.SelectedRows[0].Cells["Folio"].Value);
            TxbUuid.Text = uniqueId;
            server = DgvLocalOrd.SelectedRows[0].Cells["Server"].Value;
            sta = DgvLocalOrd.SelectedRows[0].Cells["OrderStatus"].Value;
            if (server == DBNull.Value)
            {
                server = string.Empty;
            }

            if (sta == DBNull.Value)
            {
                sta = string.Empty;
            }

            TxbLocalSvr.Text = Conversions.ToString(server);
            TxbLocalServer.Text = Conversions.ToString(server);
            TxbLocalSta.Text = Conversions.ToString(sta);
            BtnShowLocalOrd.Visible = true;
        }
        else
        {
            uniqueId = string.Empty;
            TxbUuid.Clear();
            TxbLocalSvr.Clear();
            TxbLocalSta.Clear();
            BtnShowLocalOrd.Visible = false;
        }
    }

    /// <summary>
    /// Same as the click handler, but it uses the entered row's index, so keyboard navigation also
    /// updates the selection. An index outside the rows clears the fields.
    /// </summary>
    private void DgvLocalOrd_RowEnter(object sender, DataGridViewCellEventArgs e)
    {
        if (e.RowIndex >= 0 && e.RowIndex < DgvLocalOrd.Rows.Count)
        {
            uniqueId = Conversions.ToString(DgvLocalOrd.Rows[e.RowIndex].Cells["Folio"].Value);
            TxbUuid.Text = uniqueId;
            server = DgvLocalOrd.Rows[e.RowIndex].Cells["Server"].Value;
            sta = DgvLocalOrd.Rows[e.RowIndex].Cells["OrderStatus"].Value;
            if (server == DBNull.Value)
            {
                server = string.Empty;
            }

            if (sta == DBNull.Value)
            {
                sta = string.Empty;
            }

            TxbLocalSvr.Text = Conversions.ToString(server);
            TxbLocalServer.Text = Conversions.ToString(server);
            TxbLocalSta.Text = Conversions.ToString(sta);
            BtnShowLocalOrd.Visible = true;
        }
        else
        {
            uniqueId = string.Empty;
            TxbUuid.Clear();
            TxbLocalSvr.Clear();
            TxbLocalSta.Clear();
            BtnShowLocalOrd.Visible = false;
        }
    }

    /// <summary>
    /// Fetches the order by the trimmed UUID. CompareString returns 0 for an empty result, so an
    /// empty reply only shows an empty message box and stops. Any other text is parsed as
    /// Json3Send, and its details open in a ticket window.
    /// </summary>
    private async void BtnShowOrd_Click(object sender, EventArgs e)
    {
        Uri uri = new Uri(SubsVars.mStrWebApiSvr);
        uri.AbsolutePath.ToString();
        string result = await ShowLocalOrderAsync(TxbUuid.Text.Trim());
        if (!Conversions.ToBoolean(Operators.CompareString(result.Trim(), string.Empty, TextCompare: false)))
        {
            Interaction.MsgBox(result);
            return;
        }

        Json3Send json3Send = JsonConvert.DeserializeObject<Json3Send>(result);
        new FrmTicket(json3Send.Details, webOrder: true, SelectedOrder: true, IvaInc: false).Show();
    }

    /// <summary>
    /// Writing the selected server into the text box makes TxbLocalServer_TextChanged reselect the
    /// matching row in CboLocalServer.
    /// </summary>
    private void CboMesLocal_SelectedIndexChanged(object sender, EventArgs e)
    {
        TxbLocalServer.Text = Conversions.ToString(CboLocalServer.SelectedValue);
    }

    private void TxbLocalServer_TextChanged(object sender, EventArgs e)
    {
        int ub = checked(CboLocalServer.Items.Count - 1);
        for (int i = 0; i <= ub; i = checked(i + 1))
        {
            if (CboLocalServer.Items[i] is DataRowView dataRowView && Operators.CompareString(RuntimeHelpers.GetObjectValue(dataRowView[CboLocalServer.ValueMember]).ToString(), TxbLocalServer.Text, TextCompare: false) == 0)
            {
                CboLocalServer.SelectedIndex = i;
                break;
            }
        }
    }

    /// <summary>
    /// Sends the combo's position as the new status, which is -1 when nothing is selected, for the
    /// order remembered in uniqueId.
    /// </summary>
    private void BtnLocalSta_Click(object sender, EventArgs e)
    {
        ChangeLocalOrderStatus(uniqueId, TxbLocalServer.Text.Trim(), CboLocalSta.SelectedIndex);
    }

    /// <summary>
    /// InputBox offers the current key as its default and returns an empty string on Cancel, which
    /// is then saved as the key.
    /// </summary>
    private void Button8_Click(object sender, EventArgs e)
    {
        SubsVars.mApiKey = Interaction.InputBox("Introduce ApiKey", "Nuevo ApiKey", SubsVars.mApiKey);
        SubsVars.SaveSettingsDat();
    }
}
