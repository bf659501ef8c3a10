/*
 * Drives SyneDor's FrmMain and the dialogs it opens from xUnit tests, with UI reads and writes
 * sent through UiThread. The constructor gives each test a freshly written settings file and a
 * new, fully loaded form. It also empties the message list, the web request queue and the SQL log,
 * so assertions see only what the test itself caused. Presses are posted with BeginInvoke so that
 * a modal dialog or message box does not block the test. Results are read back through Next,
 * Dialog, the settings file, direct SQL Server queries in Scalar, and the requests recorded by
 * fx.Web. Dispose closes leftover dialogs before the main form and puts back the static
 * OpenInShell delegate.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using SyneDor;
using SyneDor.utils;
using Xunit;

namespace WinForms.Tests;

/// <summary>
/// 002's FrmMain opened on a fresh copy of the web API's settings for each test, its buttons pressed as the Designer
/// wires them, and the dialogs they open.
/// </summary>
public sealed class SyneDorTests : IClassFixture<SyneDorFixture>, IDisposable
{
    /// <summary>
    /// Shared by every test in the class through IClassFixture, so its state (messages, queued
    /// inputs, web replies and requests) is reset in the constructor rather than rebuilt.
    /// </summary>
    private readonly SyneDorFixture fx;
    /// <summary>
    /// Created per test on the UI thread by the constructor and closed in Dispose.
    /// </summary>
    private readonly FrmMain main;
    /// <summary>
    /// OpenInShell is static on FrmMain, so a replacement set by one test would outlive it; this
    /// copy lets Dispose restore the delegate captured when the test began.
    /// </summary>
    private readonly Action<string> openInShell = FrmMain.OpenInShell;
    /// <summary>
    /// Index into fx.Messages of the next message Next will return; it starts at 0 because the
    /// constructor clears the list, and each Next advances it by one, so messages are consumed in
    /// the order they were shown.
    /// </summary>
    private int seen;

    public SyneDorTests(SyneDorFixture fixture)
    {
        fx = fixture;
        // Written before the form exists, so the form loads the default values rather than
        // whatever a previous test saved.
        fx.WriteSettings();
        // A parameters database left by SqliteParameters_FillClientSiteNameAndTheEmptyOpeBoxes
        // must not feed its values into this test's form load.
        File.Delete(Path.Combine(fx.DataPath, "data", "WebAPI_Pdv_Prm.db"));
        // Built and shown inside UiThread.Run because WinForms controls belong to the thread that
        // creates them; every later access goes back through that thread.
        main = UiThread.Run(() => { var form = new FrmMain(); form.Show(); return form; });
        // The title is the signal the constructor waits for before it discards startup side
        // effects; clearing them earlier could let late startup messages or requests leak into the
        // test.
        UiThread.WaitUntil(() => main.Text.StartsWith("Configuracion Ordenes"));
        // Messages shown during startup are dropped so that seen = 0 lines up with the first
        // message the test causes.
        UiThread.Run(() => fx.Messages.Clear());
        // Drains startup requests so fx.Web.Single finds only the requests made by the test.
        while (fx.Web.Requests.TryDequeue(out _)) { }
        fx.ClearSqlLog();
    }

    public void Dispose()
    {
        FrmMain.OpenInShell = openInShell;
        // The predicate closes whatever dialogs it finds and is retried until a pass finds none
        // open, so a dialog that is still closing, or one opened late by a queued click, is caught
        // on a later pass.
        UiThread.WaitUntil(() =>
        {
            // Copied to an array because closing a form changes Application.OpenForms, which
            // cannot change while it is being enumerated.
            Form[] dialogs = Application.OpenForms.Cast<Form>().Where(f => f is FrmCat or FrmPdv or FrmAuditConfig).ToArray();
            foreach (Form dialog in dialogs) dialog.Close();
            return dialogs.Length == 0;
        });
        // The main form is closed only after its dialogs are gone.
        UiThread.Run(() => main.Close());
    }

    /// <summary>
    /// Find with searchAllChildren true looks inside nested containers such as group boxes; Single
    /// throws when the name is missing or shared, and the cast throws on a wrong control type. form
    /// defaults to main.
    /// </summary>
    private T Ctl<T>(string name, Form form = null) where T : Control => UiThread.Run(() => (T)(form ?? main).Controls.Find(name, true).Single());

    /// <summary>
    /// Works for any control: for a ComboBox it gives the displayed item text, for a Label its
    /// caption.
    /// </summary>
    private string Text(string name, Form form = null) => UiThread.Run(() => Ctl<Control>(name, form).Text);

    /// <summary>
    /// Property changes made here raise their events, such as CheckedChanged, synchronously on the
    /// UI thread before Set returns.
    /// </summary>
    private void Set(Action action) => UiThread.Run(action);

    // A click as the Designer wires it (the Click event), queued so that a dialog it opens does not hold the test.
    private void Press(string name, Form form = null)
    {
        Control button = Ctl<Control>(name, form);
        // BeginInvoke only posts the click, so UiThread.Run returns at once; the handler runs
        // later from the message loop, and a ShowDialog or message box inside it does not keep
        // Press from returning.
        UiThread.Run(() => button.BeginInvoke(new Action(() => Raise(button, "OnClick", EventArgs.Empty))));
    }

    /// <summary>
    /// Calls a protected OnX method of Control by reflection so that handlers wired to the event
    /// run as a real click or key would run them; exceptions from a handler come back wrapped in
    /// TargetInvocationException.
    /// </summary>
    private static void Raise(Control control, string method, EventArgs e) =>
        typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });

    // The next message box shown.
    private string Next()
    {
        // Blocks until a message beyond the last one consumed exists, then returns it and advances
        // seen.
        UiThread.WaitUntil(() => fx.Messages.Count > seen);
        return UiThread.Run(() => fx.Messages[seen++]);
    }

    private T Dialog<T>() where T : Form
    {
        // Waits for a visible instance, then Single demands exactly one open form of that type; a
        // dialog left open by an earlier test would make it throw, which is why Dispose closes
        // them.
        UiThread.WaitUntil(() => Application.OpenForms.OfType<T>().Any(f => f.Visible));
        return UiThread.Run(() => Application.OpenForms.OfType<T>().Single());
    }

    // Rows of "Database.table" as the stand-in holds them (0 when the table is missing).
    private long Count(string table) => Convert.ToInt64(Scalar(table.Split('.')[0], "SELECT COUNT(*) FROM " + table.Split('.')[1]) ?? 0L);

    /// <summary>
    /// Opens a new connection per call. ExecuteScalar returns null when there is no result set,
    /// which Count turns into 0 and ValidarBdOrders turns into "no existe". The EliminarDuplicados
    /// test also uses it to run an INSERT, whose result is discarded.
    /// </summary>
    private object Scalar(string database, string sql)
    {
        // Database= is appended directly, so fx.ServerConnectionString must end with a separator.
        using (var connection = new System.Data.SqlClient.SqlConnection(fx.ServerConnectionString + "Database=" + database))
        using (var command = new System.Data.SqlClient.SqlCommand(sql, connection))
        {
            connection.Open();
            return command.ExecuteScalar();
        }
    }

    // ----- start and settings -----

    [Fact]
    public void Opens_WithTheWebApiSettingsTheBdPdvCataloguesAndTheOpeYear()
    {
        // Compared as one tuple so a failure shows all seven values at once; the SQL box shows
        // only server and port, and the user appears in its own box.
        Assert.Equal(("Tacos Prueba", "000042", "003", fx.Web.Port.ToString(), "api-key", "127.0.0.1," + fx.SqlPort, "sa"),
            (Text("txbClientName"), Text("txbClient"), Text("txbSite"), Text("txbHttp"), Text("txbApiKey"), Text("txbMsSqlConnection"), Text("txbMsSqlUser")));
        // The sales type combo shows the code, " - ", and the description; the description is read
        // from BDPdv so the test does not fix its text.
        Assert.Equal(("2 - " + Scalar("BDPdv", "SELECT PdvTpo_Des FROM PdvTpo WHERE PdvTpo_Cve = 2"), true, "2031", "BDOpe_0007_2031"),
            (Text("cmbSalesType"), UiThread.Run(() => Ctl<CheckBox>("chkKdsEnabled").Checked), Text("txbOpeYear"), Text("txbOpeDbName")));
    }

    [Fact]
    public void GuardarDatos_WritesEachEditedValueToItsKey()
    {
        Set(() =>
        {
            Ctl<TextBox>("txbClientName").Text = "Nuevo Nombre";
            Ctl<TextBox>("txbHttp").Text = "6100";
            Ctl<CheckBox>("chkDebugMode").Checked = true;
            // Chosen by value here and by index on the next line; the assertion shows
            // OrderSalesType saved as the string "3" and OrderStatus as the number 6.
            Ctl<ComboBox>("cmbSalesType").SelectedValue = 3;
            Ctl<ComboBox>("cboSalesStatus").SelectedIndex = 6;
            Ctl<CheckBox>("chkTue").Checked = false;
            Ctl<NumericUpDown>("nudPdvSalesCleanupMonthsToKeep").Value = 9;
            // The user name is not saved as its own key; the assertion on MSSqlConnection shows it
            // rebuilt into the connection string, with server and password kept.
            Ctl<TextBox>("txbMsSqlUser").Text = "lector";
            Ctl<TextBox>("txbOpeLic").Text = "0099";
        });
        Press("btnSave");

        // Waiting for the confirmation first ensures the file has been written before it is read.
        Assert.StartsWith("Información: Datos guardados", Next());
        JObject saved = JObject.Parse(File.ReadAllText(fx.SettingsFile));
        Assert.Equal(("Nuevo Nombre", "6100", true, "3", 6, 9, "0099"), ((string)saved["ClientName"], (string)saved["HttpPort"], (bool)saved["DebugMode"],
            (string)saved["OrderSalesType"], (int)saved["OrderStatus"], (int)saved["PdvSalesMonthsToKeep"], (string)saved["Ope"]["OpeLic"]));
        Assert.Equal($"Server=127.0.0.1,{fx.SqlPort};uid=lector;pwd=x;Encrypt=False;TrustServerCertificate=True;", (string)saved["ConnectionStrings"]["MSSqlConnection"]);
        // Unchecking chkTue removes "Tuesday" from the OpenDays array.
        Assert.DoesNotContain("Tuesday", saved["OpenDays"].Values<string>());
    }

    [Fact]
    public void LeerDatos_ReloadsTheSettingsFile()
    {
        // The delegate edits the default settings before they are written.
        fx.WriteSettings(s => { s["ClientName"] = "Desde Archivo"; s["Kds"]["Enabled"] = false; s["OrderStatus"] = 3; });
        Press("btnLoad");
        // The name change is the sign the reload finished; the checkbox, the dependent button and
        // the status combo are read only after it.
        UiThread.WaitUntil(() => Text("txbClientName") == "Desde Archivo");

        Assert.Equal((false, false, 3), UiThread.Run(() => (Ctl<CheckBox>("chkKdsEnabled").Checked, Ctl<Button>("btnKdsCleanup").Enabled, Ctl<ComboBox>("cboSalesStatus").SelectedIndex)));
    }

    [Fact]
    public void Settings_RoundTripThroughGuardarAndLeer()
    {
        // Each descendant gives "Name=value", with times kept to minutes and controls of other
        // types giving only their name, so equal arrays mean the same value in each control in the
        // same order.
        Func<string[]> snapshot = () => UiThread.Run(() => Descendants(main).Select(c => c.Name + "=" + (c switch
        {
            CheckBox b => b.Checked.ToString(), ComboBox b => b.SelectedIndex.ToString(), NumericUpDown n => n.Value.ToString(),
            DateTimePicker d => d.Value.ToString("HH:mm"), TextBox t => t.Text, _ => ""
        })).ToArray());
        string[] before = snapshot();
        Press("btnSave");
        // Consumes the save confirmation, which also waits until saving is done.
        Next();
        // Blanking the year lets the wait below tell that the load has run; without it the load's
        // result could not be told apart from the unchanged form.
        Set(() => Ctl<TextBox>("txbOpeYear").Text = "");
        Press("btnLoad");
        UiThread.WaitUntil(() => Text("txbOpeYear") == "2031");

        Assert.Equal(before, snapshot());
    }

    /// <summary>
    /// Pre-order depth-first walk: each control comes before its own children, then its next
    /// sibling.
    /// </summary>
    private static IEnumerable<Control> Descendants(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));

    [Fact]
    public void G_GeneratesANewApiKeyOf64HexDigits()
    {
        Press("btnGenApiKey");
        // Waits for any change from the seeded key "api-key" before checking the new key's format.
        UiThread.WaitUntil(() => Text("txbApiKey") != "api-key");

        Assert.Matches("^[0-9a-f]{64}$", Text("txbApiKey"));
    }

    [Fact]
    public void AbrirApi_OpensTheWebApiOnItsPort()
    {
        // The desktop's opener, as xdg-open on PATH: it keeps what it is given.
        string bin = Path.Combine(fx.Dir, "bin"), opened = Path.Combine(fx.Dir, "opened.txt");
        // A bin folder placed first on PATH makes this script the opener that is found.
        Directory.CreateDirectory(bin);
        File.WriteAllText(Path.Combine(bin, "xdg-open"), $"#!/bin/sh\necho \"$1\" > '{opened}'\n");
        // The script needs the execute bit to be run as a program.
        Process.Start("chmod", $"+x \"{Path.Combine(bin, "xdg-open")}\"").WaitForExit();
        string path = Environment.GetEnvironmentVariable("PATH");
        // PATH is process-wide, so it is restored in the finally block even when the wait fails.
        Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
        try
        {
            Set(() => Ctl<TextBox>("txbHttp").Text = "6010");
            Press("button2");
            // The file can exist but still be empty after the shell truncates it and before echo
            // writes, hence the length check.
            UiThread.WaitUntil(() => File.Exists(opened) && File.ReadAllText(opened).Length > 0);
        }
        finally { Environment.SetEnvironmentVariable("PATH", path); }

        // The port expected is the one just typed into txbHttp, not the saved one; Trim drops
        // echo's trailing newline.
        Assert.Equal("http://localhost:6010", File.ReadAllText(opened).Trim());
    }

    [Fact]
    public void ClientAndSite_TakeDigitsAndPad_OptionsFollowTheirSwitches()
    {
        var keys = UiThread.Run(() =>
        {
            // KeyPress handlers reject a character by setting Handled, so a letter should come
            // back true and a digit false.
            var letter = new KeyPressEventArgs('a');
            var digit = new KeyPressEventArgs('7');
            Raise(Ctl<TextBox>("txbClient"), "OnKeyPress", letter);
            Raise(Ctl<TextBox>("txbSite"), "OnKeyPress", digit);
            // "42" and "7" are padded on Leave to six and three digits: "000042" and "007".
            Ctl<TextBox>("txbClient").Text = "42";
            Ctl<TextBox>("txbSite").Text = "7";
            Raise(Ctl<TextBox>("txbClient"), "OnLeave", EventArgs.Empty);
            Raise(Ctl<TextBox>("txbSite"), "OnLeave", EventArgs.Empty);
            // Checking chkRegisterPayment enables chkPaymentsId; checking that and then clearing
            // chkRegisterPayment should leave chkPaymentsId both disabled and unchecked.
            Ctl<CheckBox>("chkRegisterPayment").Checked = true;
            Ctl<CheckBox>("chkPaymentsId").Checked = true;
            Ctl<CheckBox>("chkRegisterPayment").Checked = false;
            // Turning KDS off disables its dependent option and the cleanup button; the cleanup
            // and assist switches enable the months box and the assist group.
            Ctl<CheckBox>("chkKdsEnabled").Checked = false;
            Ctl<CheckBox>("chkPdvSalesCleanup").Checked = true;
            Ctl<CheckBox>("chkAssist").Checked = true;
            // Read in the same UI call that raised the events and returned as a tuple.
            return (letter.Handled, digit.Handled);
        });

        Assert.Equal((true, false, "000042", "007"), (keys.Item1, keys.Item2, Text("txbClient"), Text("txbSite")));
        Assert.Equal((false, false, false, false, true, true), UiThread.Run(() => (Ctl<CheckBox>("chkPaymentsId").Enabled, Ctl<CheckBox>("chkPaymentsId").Checked,
            Ctl<CheckBox>("chkKdsSendOnlyChangedOrders").Enabled, Ctl<Button>("btnKdsCleanup").Enabled, Ctl<NumericUpDown>("nudPdvSalesCleanupMonthsToKeep").Enabled,
            Ctl<GroupBox>("grpAssist").Enabled)));
    }

    [Fact]
    public void SqliteParameters_FillClientSiteNameAndTheEmptyOpeBoxes()
    {
        // Creates the parameters database at the path the constructor deleted, with one row of
        // client, site and Ope values.
        using (var cn = new SQLiteConnection("Data Source=" + Path.Combine(fx.DataPath, "data", "WebAPI_Pdv_Prm.db")))
        {
            cn.Open();
            new SQLiteCommand("CREATE TABLE WebAPI_Pdv_Prm (NombreFiscal TEXT, numClienteSierra INT, sucursal INT, opeServer TEXT, opeLic TEXT, segServer TEXT);" +
                "INSERT INTO WebAPI_Pdv_Prm VALUES ('Fiscal SA', 77, 5, 'OPESRV', '0123', 'SEGSRV');", cn).ExecuteNonQuery();
        }
        // An empty Ope section leaves the Ope boxes blank, so only the SQLite row can fill them.
        fx.WriteSettings(s => s["Ope"] = new JObject());
        Press("btnLoad");
        // Client 77 padded to six digits shows that the reload read the SQLite row.
        UiThread.WaitUntil(() => Text("txbClient") == "000077");

        // Site 5 becomes "005". The Ope connection box is expected to hold the fixture's server
        // address, not the opeServer column, while opeLic fills txbOpeLic.
        Assert.Equal(("Fiscal SA", "005", "127.0.0.1," + fx.SqlPort, "0123"), (Text("txbClientName"), Text("txbSite"), Text("txbMsSqlOpeConnection"), Text("txbOpeLic")));
    }

    // ----- SQL Server -----

    [Fact]
    public void Catalogos_ShowsEachViewFromItsDatabase()
    {
        Press("btnCatalogs");
        FrmCat cat = Dialog<FrmCat>();
        var counts = new List<string>();
        // The first view loads when the dialog opens, so only later views need a selection change.
        for (int i = 0; i < 7; i++)
        {
            int index = i;
            // The label is cleared before the selection changes, so the wait that follows can tell
            // the new count from the previous one.
            if (i > 0) Set(() => { Ctl<Label>("label1", cat).Text = ""; Ctl<ComboBox>("comboBox1", cat).SelectedIndex = index; });
            UiThread.WaitUntil(() => Text("label1", cat) != "");
            counts.Add(Text("label1", cat));
        }

        string[] tables = { "BDPdv.PdvPlu", "BDPdv.PdvEmp", "BDPdv.PdvTpo", "BDOrders_Pdv.orderlog", "BDOrders_Pdv.localorders", "BDOrders_Pdv.delaytrafficlight", "BDOrders_Pdv.pdvcdxvoidoutbox" };
        // Counts shown with N0 (thousands grouping of the current culture) are compared, in combo
        // order, with counts taken directly from each table.
        Assert.Equal(tables.Select(t => Count(t).ToString("N0")), counts);
        Assert.Contains("BDPdv> SELECT * FROM PdvPlu ORDER BY PdvPlu_Cve ASC", fx.SqlLog(5, "pdvcdxvoidoutbox"));
        Assert.Contains("BDOrders_Pdv> SELECT * FROM delaytrafficlight", fx.SqlLog(0));
        // Browsing the catalogues shows no message box.
        Assert.Empty(fx.Messages);
    }

    private FrmPdv OpenPdv()
    {
        Press("btnCheckBdSales");
        FrmPdv pdv = Dialog<FrmPdv>();
        // The start-folio box reaching 5, the lowest seeded folio, is the sign the dialog finished
        // loading.
        UiThread.WaitUntil(() => Text("txbMinFol", pdv) == "5");
        return pdv;
    }

    [Fact]
    public void RevisarBdVentas_LoadsDataThenSalesTotalsAndTheFirstFolio()
    {
        FrmPdv pdv = OpenPdv();
        // Two rows, the first sales date and a count of 2 on opening.
        Assert.Equal((2, "01/10/2026", "2"), UiThread.Run(() => (Ctl<DataGridView>("dataGridView1", pdv).Rows.Count, Text("lblMinFol", pdv), Text("lblCount", pdv))));

        Set(() => Ctl<CheckBox>("chkSales", pdv).Checked = true);
        Press("btnLoad", pdv);
        // The subtotal column appears only when sales totals are loaded, so it marks the reload as
        // finished.
        UiThread.WaitUntil(() => Ctl<DataGridView>("dataGridView1", pdv).Columns.Contains("salestotals_subtotal"));

        Assert.Equal(1, UiThread.Run(() => Ctl<DataGridView>("dataGridView1", pdv).Rows.Count));
    }

    [Fact]
    public void Folios_ListsTheTicketsByFolio()
    {
        FrmPdv pdv = OpenPdv();
        Press("btnFol", pdv);
        UiThread.WaitUntil(() => Ctl<DataGridView>("dataGridView1", pdv).Columns.Contains("folio"));

        // Folios come back ascending and the duplicate 6 is listed twice, giving four rows.
        Assert.Equal(new object[] { 5L, 6L, 6L, 8L }, UiThread.Run(() => Ctl<DataGridView>("dataGridView1", pdv).Rows.Cast<DataGridViewRow>().Select(r => r.Cells["folio"].Value).ToArray()));
        Assert.Equal("4", Text("lblCount", pdv));
    }

    [Fact]
    public void Faltantes_NeedsAPositiveStartFolio_ThenAsksFromIt()
    {
        FrmPdv pdv = OpenPdv();
        Set(() => Ctl<TextBox>("txbMinFol", pdv).Text = "0");
        Press("btnValFol", pdv);
        Assert.Equal("Error: El folio mínimo debe ser mayor que cero.", Next());
        // A start folio of 0 is rejected before any query is sent.
        Assert.DoesNotContain("@folio_inicial", fx.SqlLog(0));

        Set(() => Ctl<TextBox>("txbMinFol", pdv).Text = "5");
        Press("btnValFol", pdv);
        // The query starts from the folio typed into the box.
        Assert.Contains("BDPdv_Ventas> DECLARE @folio_inicial BIGINT = 5", fx.SqlLog(10, "@folio_inicial BIGINT = 5"));
        // Folio 7 is missing between 6 and 8.
        UiThread.WaitUntil(() => Ctl<DataGridView>("dataGridView1", pdv).Columns.Contains("FolioFaltante"));
        Assert.Equal((7L, 6L, 8L), UiThread.Run(() => Ctl<DataGridView>("dataGridView1", pdv).Rows.Cast<DataGridViewRow>().Select(r =>
            ((long)r.Cells["FolioFaltante"].Value, (long)r.Cells["FolioAnterior"].Value, (long)r.Cells["FolioSiguiente"].Value)).Single()));
    }

    [Fact]
    public void Duplicados_ListsTheRepeatedFolioAndOffersItsDeletion()
    {
        FrmPdv pdv = OpenPdv();
        // The delete button stays hidden until duplicates have been listed.
        Assert.False(UiThread.Run(() => Ctl<Button>("btnDelDups", pdv).Visible));
        Press("btnDups", pdv);
        UiThread.WaitUntil(() => Ctl<Button>("btnDelDups", pdv).Visible);

        // One row for the repeated folio 6, with pdvcta_con read as 3.
        Assert.Equal((6L, 3), UiThread.Run(() => ((long)Ctl<DataGridView>("dataGridView1", pdv).Rows.Cast<DataGridViewRow>().Single().Cells[0].Value,
            (int)Ctl<DataGridView>("dataGridView1", pdv).Rows[0].Cells["pdvcta_con"].Value)));
    }

    [Fact]
    public void EliminarDuplicados_SendsTheCleanupAfterConfirming()
    {
        FrmPdv pdv = OpenPdv();
        Press("btnDups", pdv);
        UiThread.WaitUntil(() => Ctl<Button>("btnDelDups", pdv).Visible);
        // Folio 5 captured twice with the same pointer and date: one of the two stays.
        Scalar("BDPdv_Ventas", "INSERT INTO pdvcta (pdvcta_fol, pdvcta_fechaventa, pdvcta_con, pdvcta_cta, pdvcta_pos, pdvcta_tip, pdvcta_p93) VALUES (5, '2026-01-10', 1, 101, '01', 1, 0)");
        Press("btnDelDups", pdv);

        // The confirmation and the result arrive as two successive messages.
        Assert.Equal("Eliminar Duplicados: Se van a eliminar 1 registros, ¿desea continuar?", Next());
        Assert.StartsWith("Información: Se eliminaron", Next());
        Assert.Contains("BDPdv_Ventas> DELETE c FROM dbo.pdvcta c INNER JOIN #ToCleanup t", fx.SqlLog(0));
        // Count splits on the first dot only, so "BDPdv_Ventas.pdvcta WHERE pdvcta_fol = 5"
        // becomes database BDPdv_Ventas and "pdvcta WHERE pdvcta_fol = 5" after FROM; a further
        // dot in the condition would be cut off.
        Assert.Equal((1L, 1L), (Count("BDPdv_Ventas.pdvcta WHERE pdvcta_fol = 5"), Count("BDPdv_Ventas.pdvcta WHERE pdvcta_fol = 6")));
    }

    [Fact]
    public void ValidarCalcs_WritesEachTicketsTotalsFromItsLines()
    {
        FrmPdv pdv = OpenPdv();
        Press("btnCalc", pdv);

        Assert.EndsWith("Validación finalizada, 4 registros revisados.", Next());
        // Ticket 1 gets subtotal 75 and tax 12 computed from its lines, while ticket 2 ends with a
        // subtotal of 0.
        Assert.Equal((75m, 12m, 0m), (Convert.ToDecimal(Scalar("BDPdv_Ventas", "SELECT pdvcta_subcalc FROM pdvcta WHERE pdvcta_con = 1")),
            Convert.ToDecimal(Scalar("BDPdv_Ventas", "SELECT pdvcta_ivacalc FROM pdvcta WHERE pdvcta_con = 1")),
            Convert.ToDecimal(Scalar("BDPdv_Ventas", "SELECT pdvcta_subcalc FROM pdvcta WHERE pdvcta_con = 2"))));
    }

    [Fact]
    public void ValidarBdOrders_CountsEachOrdersTable()
    {
        Press("button5");

        // The expected text is built from the same counts, with a null count shown as "no existe";
        // platform newlines are normalised before comparing.
        Assert.Equal("BDOrders_Pdv: " + string.Join("\n", new[] { "localorders", "orderlog", "delaytrafficlight", "pdvcdxvoidoutbox" }
            .Select(t => t + ": " + (Scalar("BDOrders_Pdv", "SELECT COUNT(*) FROM " + t) is { } n ? Convert.ToInt64(n).ToString("N0") + " registros" : "no existe"))),
            Next().Replace(Environment.NewLine, "\n"));
    }

    // ----- the WebApi -----

    [Fact]
    public void CrearUsuarioLectura_PostsTheTypedUserAndShowsTheAnswer()
    {
        // Replies are keyed by "METHOD path", as the requests are later looked up.
        fx.Web.Replies["POST /api/v2/data/users"] = "{success:true,status:200,message:'Usuario lector creado.'}";
        // Queued in the order the prompts ask: user name, then password.
        Set(() => { fx.Inputs.Enqueue("lector"); fx.Inputs.Enqueue("Secreta1"); });
        Press("button6");

        Assert.Equal("Información: Usuario lector creado.", Next());
        // Single fails unless exactly one such request was made.
        FakeApi.Request post = fx.Web.Single("POST", "/api/v2/data/users");
        Assert.Equal(("api-key", "lector", "Secreta1"), (post.ApiKey, (string)JObject.Parse(post.Body)["UserName"], (string)JObject.Parse(post.Body)["Password"]));
    }

    [Fact]
    public void Limpiar_DeletesTheSalesDataOlderThanTheMonths()
    {
        // The reply is a JSON string; the message shows its content without quotes.
        fx.Web.Replies["DELETE /api/v2/data/cleanup"] = "\"Se eliminaron 10 registros.\"";
        Set(() => Ctl<NumericUpDown>("nudPdvSalesCleanupMonthsToKeep").Value = 4);
        Press("btnCleanSales");

        Assert.Equal("Información: Se eliminaron 10 registros.", Next());
        // The months come from the numeric box as the monthsToKeep query value, and the saved API
        // key travels with the request.
        Assert.Equal(("?monthsToKeep=4", "api-key"), (fx.Web.Single("DELETE", "/api/v2/data/cleanup").Query, fx.Web.Single("DELETE", "/api/v2/data/cleanup").ApiKey));
    }

    [Fact]
    public void BorrarMovKds_CleansAllOrUpToTheLastReset()
    {
        fx.Web.Replies["DELETE /api/v1/kds/cleanup/all"] = "{mensaje:'Tabla PdvCmxX inicializada.',registrosEliminados:5}";
        fx.Web.Replies["DELETE /api/v1/kds/cleanup/last"] = "{mensaje:'Tabla PdvCmxX inicializada.',registrosEliminados:2}";
        // ChkCmxXAll picks the path: checked sends to cleanup/all, unchecked to cleanup/last; the
        // message combines the reply's text with its deleted count.
        Set(() => Ctl<CheckBox>("ChkCmxXAll").Checked = true);
        Press("btnKdsCleanup");
        Assert.Equal("Información: Tabla PdvCmxX inicializada. Registros eliminados: 5", Next());
        Set(() => Ctl<CheckBox>("ChkCmxXAll").Checked = false);
        Press("btnKdsCleanup");
        Assert.EndsWith("Registros eliminados: 2", Next());

        Assert.Equal("api-key", fx.Web.Single("DELETE", "/api/v1/kds/cleanup/last").ApiKey);
    }

    [Fact]
    public void LimpiarAuditLogs_PostsTheDaysToKeep()
    {
        fx.Web.Replies["POST /api/v1/maintenance/audit/cleanup"] = "{auditLogDeleted:4,payloadDeleted:2,totalRowsDeleted:6}";
        Press("btnAuthCleanup");
        FrmAuditConfig audit = Dialog<FrmAuditConfig>();
        Set(() => Ctl<NumericUpDown>("nudDaysToKeep", audit).Value = 5);
        Press("btnCleanup", audit);

        // A confirmation naming the days comes first, then the totals from the reply.
        Assert.StartsWith("Limpiar AuditLogs: Se van a eliminar los AuditLogs con más de 5 día(s)", Next());
        Assert.Equal("Limpieza de AuditLogs: AuditLogs eliminados: 4, payloads eliminados: 2, total de registros: 6.", Next());
        Assert.Equal(("?daysToKeep=5", "api-key"), (fx.Web.Single("POST", "/api/v1/maintenance/audit/cleanup").Query, fx.Web.Single("POST", "/api/v1/maintenance/audit/cleanup").ApiKey));
    }

    [Fact]
    public void ConfigAuditoria_SavesTheAuditSectionToSettingsJson()
    {
        Press("btnAuthCleanup");
        FrmAuditConfig audit = Dialog<FrmAuditConfig>();
        // btnAddPath runs before saving; the saved IgnorePaths are expected as "/health,/".
        Set(() => { Ctl<NumericUpDown>("nudDaysToKeep", audit).Value = 9; Ctl<CheckBox>("chkIgnoreHead", audit).Checked = false; });
        Press("btnAddPath", audit);
        Press("btnSave", audit);

        Assert.StartsWith("Éxito: Configuración de auditoría guardada", Next());
        JToken saved = JObject.Parse(File.ReadAllText(Path.Combine(fx.DataPath, "data", "settings.json")))["Audit"];
        Assert.Equal(("/health,/", "9", false), (string.Join(",", saved["IgnorePaths"].Values<string>()), (string)saved["DaysToKeep"], (bool)saved["IgnoreHead"]));
    }

    // ----- the WebApi's Windows service, logs and updates -----

    [Fact]
    public void Service_RegisterRestartStopStateAndDelete_GoThroughSc()
    {
        // After registration this file holds one tab-separated line with name, state, start type,
        // display name and executable path; after deletion it is empty.
        string registry = Path.Combine(fx.Dir, "sc-services");
        Press("btnSvcRegister");
        // Each service button reports the resulting state in a message.
        Assert.Equal("Servicio Windows: Servicio SolviRoTest: STOPPED", Next());
        Assert.Equal("SolviRoTest\tSTOPPED\tdelayed-auto\tSierra Cloud Pdv Api\t" + Path.Combine(fx.Dir, "webapi", "SolviRo.exe"), File.ReadAllText(registry).Trim());

        Press("btnSvcStart");
        Assert.EndsWith("SolviRoTest: RUNNING", Next());
        Press("btnSvcStop");
        Assert.EndsWith("SolviRoTest: STOPPED", Next());
        Press("btnState");
        Assert.EndsWith("SolviRoTest: STOPPED", Next());
        Press("BtnSvcDel");
        Assert.Contains("does not exist as an installed service", Next());
        Assert.Equal("", File.ReadAllText(registry));
    }

    [Fact]
    public void Bitacoras_OpensTheLogsFolder()
    {
        string opened = null;
        // Captures the target instead of launching a program; Dispose puts the original delegate
        // back.
        FrmMain.OpenInShell = target => opened = target;
        Press("btnLogs");
        UiThread.WaitUntil(() => opened != null);

        Assert.Equal(Path.Combine(fx.DataPath, "Logs"), opened);
        // The logs folder exists by the time it is opened.
        Assert.True(Directory.Exists(opened));
    }

    [Fact]
    public void BuscarActualizaciones_InstallsTheNewerInstallerThroughTheUpdater()
    {
        string updater = Path.Combine(fx.Dir, "webapi", "Updater"), updates = Path.Combine(fx.DataPath, "Updates");
        Directory.CreateDirectory(updater);
        // The updater as the build placed it beside the web API.
        foreach (string file in Directory.GetFiles(Path.Combine(SyneDorFixture.Output(Path.Combine(SyneDorFixture.Root, "006_SolviRo")), "Updater")))
            File.Copy(file, Path.Combine(updater, Path.GetFileName(file)), true);
        Directory.CreateDirectory(updates);
        // The installer is a script that writes its working directory to installed.txt, so that
        // file appearing in Updates shows the installer ran there.
        File.WriteAllText(Path.Combine(updates, "setup.exe"), "#!/bin/sh\necho \"$PWD\" > installed.txt\n");
        Process.Start("chmod", $"+x \"{Path.Combine(updates, "setup.exe")}\"").WaitForExit();
        // An empty SolviRo file is placed beside the web API and removed in finally.
        File.WriteAllText(Path.Combine(fx.Dir, "webapi", "SolviRo"), "");
        try
        {
            Press("btnUpdate");
            // Without forcing, the first press reports the web API as up to date.
            Assert.Equal("Actualizaciones: La WebApi está actualizada.", Next());

            Set(() => Ctl<CheckBox>("chkForceUpdate").Checked = true);
            Press("btnUpdate");
            Assert.Equal("Actualizaciones: Instalando setup.exe con el actualizador.", Next());
            // The installer runs asynchronously, so this waits longer than the default before
            // reading the updater's log.
            UiThread.WaitUntil(() => File.Exists(Path.Combine(updates, "installed.txt")), 60);
            Assert.Contains("Runtime Arguments: /p:SolviRo /i:" + Path.Combine(updates, "setup.exe"),
                File.ReadAllText(Directory.GetFiles(Path.Combine(fx.DataPath, "Logs"), "updater_2*.log").Single()));
        }
        finally
        {
            File.Delete(Path.Combine(fx.Dir, "webapi", "SolviRo"));
        }
    }

    // ----- the statistics backend -----

    [Fact]
    public void Validar_AndSend_ReachTheStatsBackendWithItsKey()
    {
        fx.Web.Replies["GET /api/stats/status"] = "{status:200,msg:'En linea'}";
        fx.Web.Replies["POST /api/stats/ping"] = "{status:200,msg:'Datos recibidos'}";
        Press("button4");
        Assert.Equal("Información: En linea", Next());
        // BtnPingUrl_ClickAsync is invoked by name through reflection, posted with BeginInvoke
        // like a press, with a null sender; its result is not kept and the test waits on the
        // message instead.
        UiThread.Run(() => main.BeginInvoke(new Action(() =>
            typeof(FrmMain).GetMethod("BtnPingUrl_ClickAsync", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(main, new object[] { null, EventArgs.Empty }))));
        Assert.Equal("Información: Datos recibidos", Next());

        FakeApi.Request ping = fx.Web.Single("POST", "/api/stats/ping");
        // Both stats requests carry "stats-key", not the web API key, and the ping body sends
        // client and site as numbers.
        Assert.Equal(("stats-key", "stats-key", 42, 3, "Tacos Prueba"), (fx.Web.Single("GET", "/api/stats/status").ApiKey, ping.ApiKey,
            (int)JObject.Parse(ping.Body)["Client"], (int)JObject.Parse(ping.Body)["Site"], (string)JObject.Parse(ping.Body)["SiteName"]));
    }

    [Fact]
    public void R_AndEnviar_GetAndPostTheClientSiteUrl()
    {
        fx.Web.Replies["GET /api/clientsiteurl"] = "{id:1,client:42,site:3,url:'https://tacos.example'}";
        Press("button1");
        // The URL box filling is the sign the reply was applied.
        UiThread.WaitUntil(() => Text("txbExtUrl") == "https://tacos.example");
        // The GET query sends client and site as padded text.
        Assert.Equal(("?client=000042&site=003", "stats-key"), (fx.Web.Single("GET", "/api/clientsiteurl").Query, fx.Web.Single("GET", "/api/clientsiteurl").ApiKey));

        fx.Web.Replies["POST /api/clientsiteurl"] = "{id:1,client:42,site:3,url:'https://nuevo.example'}";
        Set(() => Ctl<TextBox>("txbExtUrl").Text = "https://nuevo.example");
        Press("btnSendExtUrl");
        Assert.Equal("Información: Url enviada: https://nuevo.example", Next());
        JObject body = JObject.Parse(fx.Web.Single("POST", "/api/clientsiteurl").Body);
        // The POST body sends them as numbers together with the typed URL.
        Assert.Equal((42, 3, "https://nuevo.example"), ((int)body["Client"], (int)body["Site"], (string)body["Url"]));
    }
}
