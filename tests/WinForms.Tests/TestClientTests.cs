/*
 * Drives the running main form through its controls on the shared UI thread, against a fake HTTP
 * API, and checks the requests the form sends and what it shows. The fixture writes a settings
 * file that points the form at the fake API, registers canned catalogue replies and shows the form
 * once for the whole class. Each test then drains the request queue in its constructor and closes
 * its extra forms in Dispose. Helpers click buttons and wait on control state, because handlers
 * finish later in the UI loop. The form instance is shared, so tests that change its combo or API
 * key put them back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Newtonsoft.Json;
using TestOrdersAPIv1;
using TestOrdersAPIv1.My;
using Xunit;

namespace WinForms.Tests;

/// <summary>
/// The running FrmMain of 001 (My.MyProject.Forms.FrmMain), its settings file pointing at a
/// FakeApi with canned catalogues. The settings file is put back as it was afterwards.
/// </summary>
public sealed class FrmMainFixture : IDisposable
{
    /// <summary>
    /// Encrypted into the last settings line; tests check that every request carries it and restore
    /// it after the key test replaces it.
    /// </summary>
    public const string Key = "test-key";
    public static readonly string Dat = SubsVars.mPathDocsPdv + @"\TestOrdersAPIv1.dat";
    /// <summary>
    /// The settings lines found before the run, or null when there was no file; Dispose deletes the
    /// file in the null case and rewrites it otherwise.
    /// </summary>
    private readonly string[] saved;
    public readonly FakeApi Api = new FakeApi();

    public FrmMainFixture()
    {
        Directory.CreateDirectory(SubsVars.mPathDocsPdv);
        saved = File.Exists(Dat) ? File.ReadAllLines(Dat) : null;
        // Eleven lines: the first is the fake API's base URL plus "api/v1", and the last is the
        // encrypted Key. The API key test expects this length and decrypts index 10.
        File.WriteAllLines(Dat, new[] { Api.Url + "api/v1", "1070", SubsVars.AesEncryption.Encrypt_CBC(""), "05", "", "", "", "1072", "1071", "", SubsVars.AesEncryption.Encrypt_CBC(Key) });
        // Replies are keyed by "METHOD path". The catalogues here give the counts the Iniciar test
        // expects: two sales types and two order types.
        Api.Replies["GET /api/v1/tables/salestype"] = "[{Id:1,Description:'Comedor',PriceTable:1},{Id:2,Description:'Llevar',PriceTable:2}]";
        Api.Replies["GET /api/v1/tables/ordertype"] = "[{Id:'1',Description:'ORDEN WEB ONLINE'},{Id:'2',Description:'ORDEN WEB LOCAL'}]";
        // Products 10001..10005 (10003 is a modifier, 10004 has no price), payments 91001/92001, 88001 internal.
        Api.Replies["GET /api/v1/plus"] = "[" + string.Join(",",
            "{id:'10001',nombre_largo:'Taco',precio1:10.00,tabla_iva:'1',mod:'0'}", "{id:'10002',nombre_largo:'Torta',precio1:25.50,tabla_iva:'2',mod:'0'}",
            "{id:'10003',nombre_largo:'Queso',precio1:5,tabla_iva:'1',mod:'1'}", "{id:'10004',nombre_largo:'Agua',precio1:0,tabla_iva:'1',mod:'0'}",
            "{id:'10005',nombre_largo:'Refresco',precio1:18,tabla_iva:'1',mod:'0'}", "{id:'91001',nombre_largo:'Efectivo',precio1:0,tabla_iva:'',mod:'0'}",
            "{id:'92001',nombre_largo:'Tarjeta',precio1:0,tabla_iva:'',mod:'0'}", "{id:'88001',nombre_largo:'Interno',precio1:1,tabla_iva:'',mod:'0'}") + "]";
        // The Ids match the products' tabla_iva values; the tax tests expect 16% for table 1 and
        // 8% for table 2.
        Api.Replies["GET /api/v1/tables/tax"] = "[{Id:'1',Percent:16},{Id:'2',Percent:8}]";
        // Three employees give CboAbr its three items.
        Api.Replies["GET /api/v1/employees"] = "[{Id:1070,Short_Name:'Ana'},{Id:1071,Short_Name:'Beto'},{Id:1072,Short_Name:'Caro'}]";
        Api.Replies["GET /api/v1/store"] = "{open:'08:00',close:'22:00'}";
        // Made visible through UiThread.Run, because WinForms controls must be used on the thread
        // that created them.
        UiThread.Run(() => MyProject.Forms.FrmMain.Show());
    }

    public void Dispose()
    {
        UiThread.Run(() => MyProject.Forms.FrmMain.Hide());
        Api.Dispose();
        // Puts the settings file back as it was: deleted if there was none, else rewritten from
        // the saved lines.
        if (saved == null) File.Delete(Dat); else File.WriteAllLines(Dat, saved);
    }
}

/// <summary>
/// The class fixture is shared by every test, so the form and fake API keep their state between
/// tests, while xUnit builds a new instance, and so runs this constructor and Dispose, around each
/// test.
/// </summary>
public sealed class TestClientTests : IClassFixture<FrmMainFixture>, IDisposable
{
    /// <summary>
    /// The detail reply for F-002: one line of 10 × 10.0 = 100 subtotal, 16 tax, 116 total. The
    /// ticket test expects "116.00" and the status test expects OrderData.SubTotal 100.
    /// </summary>
    private const string LocalOrder = "[{Order:'W-15',Folio:'F-002',Total:116.0,Time:'2026-01-02T10:00:00',OrderStatus:1,Server:'1071'," +
        "OrderData:{Order:'W-15',SubTotal:100.0,Tax:16.0,Plus:[{plu:'10001',Quantity:10,UnitPrice:10.0,SubTotal:100.0,Tax:16.0,TaxTable:'1'}]},Production:true}]";
    private readonly FakeApi api;
    private static FrmMain Main => MyProject.Forms.FrmMain;

    public TestClientTests(FrmMainFixture fixture)
    {
        api = fixture.Api;
        // Emptying the queue leaves only this test's requests, which matters where a test compares
        // the exact sequence of paths.
        while (api.Requests.TryDequeue(out _)) { }
    }

    /// <summary>
    /// Closes every visible form except the main one. The list is copied to an array first because
    /// closing a form changes Application.OpenForms during the loop.
    /// </summary>
    public void Dispose() => UiThread.Run(() => Array.ForEach(Open<Form>().Where(f => f != Main).ToArray(), f => f.Close()));

    /// <summary>
    /// Searches nested containers too. Single throws when the name is missing or repeated, so a
    /// renamed control fails the test at once. The form defaults to Main.
    /// </summary>
    private static T Ctl<T>(string name, Form form = null) where T : Control => (T)(form ?? Main).Controls.Find(name, true).Single();

    /// <summary>A grid click, which has no PerformClick: the form's own handler with the row selected first.</summary>
    private static void ClickRow(Form form, string grid, string handler, int row)
    {
        DataGridView dgv = Ctl<DataGridView>(grid, form);
        dgv.ClearSelection();
        dgv.Rows[row].Selected = true;
        // The handler is private, so it is found by reflection. Column index -1 makes the event a
        // row-header click on the given row.
        form.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { dgv, new DataGridViewCellEventArgs(-1, row) });
    }

    /// <summary>
    /// Reads LstResults, so it must run on the UI thread: through WaitUntil's condition or wrapped
    /// in Run.
    /// </summary>
    private static bool Logged(string text) => Ctl<ListBox>("LstResults").Items.Cast<object>().Any(i => i.ToString().Contains(text));
    /// <summary>
    /// Only visible forms count, so hidden ones left behind are ignored.
    /// </summary>
    private static T[] Open<T>() where T : Form => Application.OpenForms.OfType<T>().Where(f => f.Visible).ToArray();

    private static void Iniciar()
    {
        UiThread.Run(() => Ctl<Button>("BtnPrepData").PerformClick());
        // The catalogues load asynchronously, so the test polls until the button reads "Iniciar"
        // rather than returning after the click.
        UiThread.WaitUntil(() => Ctl<Button>("BtnPrepData").Text == "Iniciar");
    }

    /// <summary>"Iniciar", then "Genera Cuenta" with random PLUs; the order type's presets come last, as a user picks it.</summary>
    private static OrdenarNota GeneraCuenta(bool ivaInc, bool pagos, int orderType = 0)
    {
        Iniciar();
        UiThread.Run(() =>
        {
            Ctl<CheckBox>("ChkRandomPlus").Checked = true;
            Ctl<CheckBox>("ChkIvaInc").Checked = ivaInc;
            Ctl<CheckBox>("ChkPagos").Checked = pagos;
            Ctl<ComboBox>("CboOrderType").SelectedIndex = orderType;
            Ctl<Button>("BtnAdd").PerformClick();
        });
        // The form leaves the order it built as JSON in SubsVars.mStrJsonRequest; deserializing it
        // lets tests check exactly what would be sent.
        return JsonConvert.DeserializeObject<OrdenarNota>(SubsVars.mStrJsonRequest);
    }

    /// <summary>"Traer Cuentas", then a click on the row header of F-002 as the user picks it.</summary>
    private void PickLocalOrder()
    {
        // Two local orders; a detail reply exists only for F-002, the grid row at index 1.
        api.Replies["GET /api/v1/orders/localorders"] = "[{Folio:'F-001',Server:'1070',OrderStatus:0},{Folio:'F-002',Server:'1071',OrderStatus:1}]";
        api.Replies["GET /api/v1/orders/localorders/F-002"] = LocalOrder;
        Iniciar();
        UiThread.WaitUntil(() => Ctl<Button>("BtnGetLocOrd").Enabled);
        // The old DataSource is read in the same UI call as the click, so the next wait sees the
        // grid being replaced even when an earlier test already filled it.
        object before = UiThread.Run(() => { Ctl<Button>("BtnGetLocOrd").PerformClick(); return Ctl<DataGridView>("DgvLocalOrd").DataSource; });
        // Given 40 seconds instead of the default 20.
        UiThread.WaitUntil(() => Ctl<DataGridView>("DgvLocalOrd").DataSource != before, 40);
        UiThread.Run(() => ClickRow(Main, "DgvLocalOrd", "DgvLocalOrd_CellClick", 1));
    }

    [Fact]
    public void Iniciar_LoadsTheSixCataloguesWithTheSavedApiKey()
    {
        // Set before Iniciar, so the check below shows that loading does not overwrite them.
        UiThread.Run(() => { Ctl<TextBox>("TxbAbr").Text = "1071"; Ctl<TextBox>("TxbCaj").Text = "1072"; });
        Iniciar();

        // The six catalogue GETs must come in exactly this order, with nothing else between them.
        Assert.Equal(new[] { "tables/salestype", "tables/ordertype", "plus", "tables/tax", "employees", "store" }.Select(p => "/api/v1/" + p),
            api.Requests.Select(r => r.Path));
        Assert.All(api.Requests, r => Assert.Equal(("GET", FrmMainFixture.Key), (r.Method, r.ApiKey)));
        var ui = UiThread.Run(() => (Ctl<ComboBox>("CboTpoVta").Items.Count, Ctl<ComboBox>("CboOrderType").Items.Count, Ctl<ComboBox>("CboAbr").Items.Count, Ctl<Button>("BtnAdd").Enabled, Ctl<Button>("BtnGetLocOrd").Enabled, Ctl<TextBox>("TxbCta").Text));
        Assert.Equal((2, 2, 3, true, true), (ui.Item1, ui.Item2, ui.Item3, ui.Item4, ui.Item5));
        // The account number must be exactly four digits.
        Assert.Matches(@"^\d{4}$", ui.Item6);
        // The server and cashier chosen before stay for the order.
        Assert.Equal(("1071", "1072"), UiThread.Run(() => (Ctl<TextBox>("TxbAbr").Text, Ctl<TextBox>("TxbCaj").Text)));
    }

    [Fact]
    public void GeneraCuenta_BuildsARandomOrderFromTheProducts()
    {
        OrdenarNota ord = GeneraCuenta(ivaInc: true, pagos: false);

        Assert.InRange(ord.Plus.Count, 1, 10);
        // Only these three can be drawn: a modifier, a zero-price product and the payment and
        // internal PLUs are left out.
        Assert.All(ord.Plus, p => Assert.Contains(p.plu, new[] { "10001", "10002", "10005" }));
        Assert.All(ord.Plus, p => Assert.Equal(p.Quantity * p.UnitPrice, p.SubTotal));
        Assert.Equal("Cliente Prueba", ord.Client.Single().Name);
        // With order type index 0, the order is ONLINE, the sales type is "1" and the payment
        // folio has 17 characters.
        Assert.Equal(("ORDEN WEB ONLINE", "1", 17), (ord.OrderType, ord.SalesType, ord.PaymentTransactionId.Length));
        Assert.Empty(ord.Payments);
        // Credits equal the total even when no payments are added.
        Assert.Equal(ord.SubTotal + ord.Tax, ord.Credits);
        var ui = UiThread.Run(() => (Ctl<TextBox>("TxbCuenta").Text, Ctl<TextBox>("TxbSubTotal").Text, Ctl<Button>("BtnSend").Enabled));
        Assert.Equal((ord.Order, ord.SubTotal.ToString("N2"), true), ui);
        // Every product can be drawn, the last of the catalogue too.
        var drawn = new HashSet<string>();
        // Draws up to 40 orders until all three products have appeared; reaching three shows that
        // 10005, the last sellable one, is drawable.
        for (int i = 0; i < 40 && drawn.Count < 3; i++)
            drawn.UnionWith(GeneraCuenta(ivaInc: true, pagos: false).Plus.Select(p => p.plu));
        Assert.Equal(3, drawn.Count);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void GeneraCuenta_TaxesEachLineAtItsTableRateOnlyWhenPricesExcludeIva(bool ivaInc)
    {
        var rates = new Dictionary<string, decimal> { ["1"] = 16m, ["2"] = 8m };
        OrdenarNota ord = GeneraCuenta(ivaInc, pagos: false);

        foreach (PluOrden p in ord.Plus)
        {
            // With IVA included the tax must be zero; otherwise it is SubTotal × rate / 100. For
            // example, a Torta line of 25.50 on table 2 gives 25.50 × 0.08 = 2.04.
            decimal rate = ivaInc ? 0m : rates[p.TaxTable];
            Assert.Equal(p.SubTotal * (rate / 100m), p.Tax);
            Assert.All(p.SubPlus, s => Assert.Equal(s.SubTotal * (rate / 100m), s.Tax));
        }
        // Order totals include the sub-lines (SubPlus) as well as the main lines.
        Assert.Equal(ord.Plus.Sum(p => p.SubTotal + p.SubPlus.Sum(s => s.SubTotal)), ord.SubTotal);
        Assert.Equal(ord.Plus.Sum(p => p.Tax + p.SubPlus.Sum(s => s.Tax)), ord.Tax);
    }

    [Fact]
    public void GeneraCuenta_PaymentsCoverTheTotalWithPaymentPlus()
    {
        OrdenarNota ord = GeneraCuenta(ivaInc: false, pagos: true);

        Assert.InRange(ord.Payments.Count, 1, 2);
        Assert.All(ord.Payments, p => Assert.Contains(p.Plu, new[] { "91001", "92001" }));
        // The one or two payment lines must add up to subtotal plus tax, leaving no change.
        Assert.Equal(ord.SubTotal + ord.Tax, ord.Payments.Sum(p => p.UnitPrice));
        Assert.Equal((ord.SubTotal + ord.Tax, 0m), (ord.Credits, ord.Change));
    }

    [Fact]
    public void GeneraCuenta_WebLocalOrderGoesWithoutCashierCreditsOrPaymentFolio()
    {
        try
        {
            OrdenarNota ord = GeneraCuenta(ivaInc: true, pagos: true, orderType: 1);

            Assert.Equal("ORDEN WEB LOCAL", ord.OrderType);
            // A local web order's number falls between 1 and 100.
            Assert.InRange(int.Parse(ord.Order), 1, 100);
            Assert.Equal((0m, 0m, null, null), (ord.Credits, ord.Change, ord.Cashier, ord.PaymentTransactionId));
            Assert.Equal(UiThread.Run(() => Ctl<TextBox>("TxbAbr").Text), ord.Server);
            Assert.Empty(ord.Client);
        }
        finally
        {
            // Puts the combo back to ONLINE, so later tests start from the order type they expect.
            UiThread.Run(() => Ctl<ComboBox>("CboOrderType").SelectedIndex = 0);
        }
    }

    [Fact]
    public void AnadePlus_AddsThePickedPluTimesTheKeypadQuantity()
    {
        Iniciar();
        // Prices exclude IVA here, so the expected tax is not zero.
        UiThread.Run(() => { Ctl<CheckBox>("ChkIvaInc").Checked = false; Ctl<Button>("BtnCatPlus").PerformClick(); });
        // The catalogue grid fills after the click, so the test waits for rows before using the
        // form.
        UiThread.WaitUntil(() => Open<FrmDgv>().Any(f => Ctl<DataGridView>("DGVData", f).Rows.Count > 0));
        UiThread.Run(() =>
        {
            FrmDgv dgv = Open<FrmDgv>().Single();
            Ctl<Button>("Button3", dgv).PerformClick();
            // The row is found by its id cell, so the test does not depend on the grid's row
            // order.
            ClickRow(dgv, "DGVData", "DGVData_CellClick", Ctl<DataGridView>("DGVData", dgv).Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["id"].Value == "10002").Index);
            Ctl<Button>("Button12", dgv).PerformClick();
        });

        var ui = UiThread.Run(() => (Ctl<TextBox>("TxbSubTotal").Text, Ctl<TextBox>("TxbIva").Text, Ctl<TextBox>("TxbPlus").Text));
        // The expected values assume a quantity of 3 for Torta: 3 × 25.50 = 76.50 subtotal, and 8%
        // of that (table 2) is 6.12.
        Assert.Equal((76.50m.ToString("N2"), 6.12m.ToString("N2")), (ui.Item1, ui.Item2));
        Assert.Contains("10002  3", ui.Item3);
    }

    [Fact]
    public void EnviaCuenta_PostsTheOrderAndKeepsRequestZipAndReply()
    {
        api.Replies["POST /api/v1/orders"] = "{\"order\":123}";
        OrdenarNota ord = GeneraCuenta(ivaInc: false, pagos: true);
        // A fresh temp folder means the request, zip and response files checked below can only
        // come from this send.
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), cwd = Environment.CurrentDirectory;
        Directory.CreateDirectory(dir);
        Environment.CurrentDirectory = dir; // SendData keeps its files in the working folder
        try
        {
            UiThread.Run(() => Ctl<Button>("BtnSend").PerformClick());
            // The reply is handled asynchronously; the log line marks that it has been handled.
            UiThread.WaitUntil(() => Logged("POST Response:"));

            FakeApi.Request post = api.Take("POST", "/api/v1/orders").Single();
            OrdenarNota sent = JsonConvert.DeserializeObject<OrdenarNota>(post.Body);
            Assert.Equal((FrmMainFixture.Key, ord.Order, ord.SubTotal, ord.Tax, ord.Plus.Count), (post.ApiKey, sent.Order, sent.SubTotal, sent.Tax, sent.Plus.Count));
            Assert.True(UiThread.Run(() => Logged("Orden creada en")));
            // The saved JSON, the zipped copy and the reply file must all match what went over the
            // wire, byte for byte as text.
            Assert.Equal(post.Body, File.ReadAllText("OrderRequest.json"));
            using (var zip = new ZipArchive(File.OpenRead("OrderRequest.zip")))
                Assert.Equal(post.Body, new StreamReader(zip.GetEntry("OrderRequest.json").Open()).ReadToEnd());
            Assert.Equal("{\"order\":123}", File.ReadAllText("OrderResponse.json"));
        }
        finally
        {
            // The working folder is set back before the delete, so the temp folder is no longer in
            // use when it is removed.
            Environment.CurrentDirectory = cwd;
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void JsonViewers_ShowTheRequestAndTheCatalogue()
    {
        OrdenarNota ord = GeneraCuenta(ivaInc: true, pagos: false);
        UiThread.Run(() => { Ctl<Button>("BtnRequest").PerformClick(); Ctl<Button>("Button4").PerformClick(); });
        // BtnRequest and Button4 each open a JSON viewer; the wait ends when both viewers have
        // text.
        UiThread.WaitUntil(() => Open<FrmTxb>().Count(f => Ctl<RichTextBox>("RtbJSON", f).Text.Length > 0) == 2);

        string[] texts = UiThread.Run(() => Open<FrmTxb>().Select(f => Ctl<RichTextBox>("RtbJSON", f).Text).ToArray());
        // Indented JSON is expected, with a space after each colon.
        Assert.Contains(texts, t => t.Contains("\"Order\": \"" + ord.Order + "\""));
        Assert.Contains(texts, t => t.Contains("\"nombre_largo\": \"Torta\""));
        UiThread.Run(() => Ctl<Button>("BtnRequest").PerformClick());
    }

    [Fact]
    public void ApiKey_SavesTheTypedKeyEncryptedInTheSettingsFile()
    {
        try
        {
            UiThread.Run(() =>
            {
                // The key dialog is modal, so the click does not return until the dialog closes. A
                // timer ticking in the dialog's own loop fills its single text box and presses its
                // accept button.
                var timer = new Timer { Interval = 50 };
                timer.Tick += (s, e) =>
                {
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                    if (box == null) return;
                    // The timer is disposed before acting on the dialog so it cannot tick again.
                    timer.Dispose();
                    box.Controls.OfType<TextBox>().Single().Text = "nueva-key";
                    box.AcceptButton.PerformClick();
                };
                timer.Start();
                Ctl<Button>("Button8").PerformClick();
            });

            // Read after Run returns, when the dialog has closed and the form has written the
            // file.
            string[] lines = File.ReadAllLines(FrmMainFixture.Dat);
            // The file keeps its 11 lines and its URL; only the last line changes, and it decrypts
            // to the typed key.
            Assert.Equal((11, api.Url + "api/v1", "nueva-key"), (lines.Length, lines[0], SubsVars.AesEncryption.Decrypt_CBC(lines[10])));
        }
        finally
        {
            // Later tests check that requests carry Key, so the in-memory key is put back.
            SubsVars.mApiKey = FrmMainFixture.Key;
        }
    }

    [Fact]
    public void TraerCuentas_ListsTheLocalOrdersInTheGrid()
    {
        PickLocalOrder();

        Assert.Equal(FrmMainFixture.Key, api.Take("GET", "/api/v1/orders/localorders").Single().ApiKey);
        // The grid's empty new row is skipped.
        var ui = UiThread.Run(() => (Ctl<DataGridView>("DgvLocalOrd").Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => (string)r.Cells["Folio"].Value).ToArray(),
            Ctl<TextBox>("TxbUuid").Text, Ctl<TextBox>("TxbLocalSvr").Text, Ctl<Button>("BtnShowLocalOrd").Visible));
        Assert.Equal(new[] { "F-001", "F-002" }, ui.Item1);
        // Picking F-002 fills its folio and server into the fields and shows the button for
        // displaying the order.
        Assert.Equal(("F-002", "1071", true), (ui.Item2, ui.Item3, ui.Item4));
    }

    [Fact]
    public void MostrarCuenta_ShowsThePickedOrdersJsonAndTicket()
    {
        PickLocalOrder();
        UiThread.Run(() => Ctl<Button>("BtnShowLocalOrd").PerformClick());
        UiThread.WaitUntil(() => Open<FrmTicket>().Any());

        Assert.Equal(FrmMainFixture.Key, api.Take("GET", "/api/v1/orders/localorders/F-002").Single().ApiKey);
        // The ticket's first control holds the printed ticket text; the JSON viewer shows the
        // order's detail.
        var texts = UiThread.Run(() => (Open<FrmTicket>().Single().Text, Open<FrmTicket>().Single().Controls[0].Text, Ctl<RichTextBox>("RtbJSON", Open<FrmTxb>().Single()).Text));
        Assert.Equal("Cuenta Web W-15", texts.Item1);
        Assert.Contains("Total:        116.00", texts.Item2);
        Assert.Contains("\"Folio\": \"F-002\"", texts.Item3);
    }

    [Fact]
    public void CambiarEstado_PatchesTheChosenStatusServerAndOrderData()
    {
        api.Replies["PATCH /api/v1/orders/localorders/F-002/status"] = "{Status:200,Order:'W-15',Folio:'F-002',Time:'2026-01-02T10:05:00'}";
        PickLocalOrder();
        // Status index 2 and server 1072 are picked before sending.
        UiThread.Run(() => { Ctl<ComboBox>("CboLocalSta").SelectedIndex = 2; Ctl<TextBox>("TxbLocalServer").Text = "1072"; Ctl<Button>("BtnLocalSta").PerformClick(); });
        UiThread.WaitUntil(() => Logged("Se Cambio el estado"));

        FakeApi.Request patch = api.Take("PATCH", "/api/v1/orders/localorders/F-002/status").Single();
        LocalOrderStatus body = JsonConvert.DeserializeObject<LocalOrderStatus>(patch.Body);
        // The body carries the picked status and server along with the order data fetched for
        // F-002: order W-15 with a subtotal of 100.
        Assert.Equal((FrmMainFixture.Key, "1072", 2, "W-15", 100m), (patch.ApiKey, body.Server, body.OrderStatus, body.OrderData.Order, body.OrderData.SubTotal));
    }
}
