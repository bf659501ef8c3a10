/*
 * Exercises the order, catalogue and maintenance routes that 001 and 002 call, over HTTP through
 * the shared web fixture. Send clears the SQL log, sends the request and parses the reply as JSON.
 * Reached then asserts that each given SQL fragment, parameter values included, appears in the log
 * for that request. Order001 builds one order payload in which only the order number, order type
 * and payment plu vary, so each test picks its path: a known payment plu registers a sale, an
 * unknown one is refused, and a local order type is queued. The test that changes the tax flag
 * writes the parameter row directly and restores it in a finally block.
 */
using System.Net;
using System.Text;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Enterprise.Tests;

/// <summary>
/// The routes 001 (test client) and 002 (console) call, through the real Program and the SQL Server
/// stand-in: status, the reply as the callers read it, and the SQL with parameters that reached it.
/// </summary>
[Collection("web")]
public class OnlineOrdersRoutesTests(WebApi web)
{
    /// <summary>An order as 001 serializes its OrdenarNota (Newtonsoft, nulls included).</summary>
    private static string Order001(string order, string orderType, string paymentPlu) => $$"""
        {
          "Order": "{{order}}", "Terminal": null, "Server": "1070", "Cashier": "1071", "SubTotal": 44.0, "Tax": 7.04, "Credits": 51.04,
          "Change": 0.0, "SalesType": "1", "OrderType": "{{orderType}}", "OpenStatus": "1", "Production": true, "RouteProducts": false,
          "PaymentTransactionId": "ABCDEFGHIJKLMNOPQ", "OrderComments": null,
          "Client": [{ "ClientId": "5551234", "Name": "Ana", "Address": null, "Address2": null, "City": null, "ZipCode": null, "Email": null,
                       "Telephone": "5551234", "MobilPhone": null, "Memo1": null, "Memo2": null, "Memo3": null, "Memo4": null }],
          "Plus": [{ "plu": "21101", "Description": null, "Quantity": 2.0, "UnitPrice": 18.0, "SubTotal": 36.0, "Tax": 5.76, "TaxTable": "1",
                     "Comments": null, "SubPlus": [{ "Description": "EXTRA QUESO", "SubTotal": 8.0, "Tax": 1.28, "TaxTable": "1" }] }],
          "Payments": [{ "Plu": "{{paymentPlu}}", "UnitPrice": 51.04 }]
        }
        """;

    /// <summary>
    /// Clearing the log first means Reached and the DoesNotContain checks see only the statements
    /// this request caused.
    /// </summary>
    private async Task<(HttpStatusCode, JToken)> Send(HttpMethod method, string path, string? json = null)
    {
        web.Sql.ClearLog();
        var request = new HttpRequestMessage(method, path);
        // Content is set only when JSON is given, so GET and DELETE requests carry no body.
        if (json != null) request.Content = new StringContent(json, Encoding.UTF8, "application/json");
        var response = await web.Api().SendAsync(request);
        // The reply is parsed whatever the status, so refusals are read through the same JToken; a
        // non-JSON reply fails the test here.
        return (response.StatusCode, JToken.Parse(await response.Content.ReadAsStringAsync()));
    }

    private void Reached(params string[] fragments)
    {
        var log = web.Sql.Log(fragments);
        // Each fragment is a separate substring check, so their order in the log does not matter.
        foreach (var f in fragments) Assert.Contains(f, log);
    }

    // 001's "Iniciar": each catalogue with the fields 001 reads (its classes TiposDeVenta, OrderType, PluV2, Iva).
    [Theory]
    [InlineData("tables/salestype", "COMEDOR", "description,id,priceTable", "BDPdv> SELECT PdvTpo_Cve AS id")]
    [InlineData("tables/ordertype", "ORDEN WEB LOCAL", "description,id", "BDOrders_Pdv> SELECT id AS id, LTRIM(RTRIM(description)) AS description FROM ordertype")]
    [InlineData("tables/tax", "16", "id,percent", "BDPdv> SELECT PdvIva_Cve AS id, PdvIva_Porc as 'percent' FROM PdvIva")]
    [InlineData("plus", "REFRESCO COLA 355ML", "id,mod,nombre_largo,precio1,tabla_iva", "FROM vwPlu WHERE aCve LIKE @plu", "@plu = '%'")]
    public async Task Catalogues_answer_the_fields_001_reads(string route, string value, string fields, params string[] sql)
    {
        // Each InlineData row gives the route, one value that must appear in some row, the
        // comma-separated fields of the first row and the SQL fragments. The plus row adds its
        // parameter value as a second fragment.
        var (status, body) = await Send(HttpMethod.Get, "/api/v1/" + route);

        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Contains(body, row => row.Values().Any(v => v.ToString() == value));
        // Only the first row is checked. A property present with a JSON null value still passes,
        // since the indexer returns a null-typed token rather than null.
        Assert.All(fields.Split(','), f => Assert.NotNull(body[0]![f]));
        Reached(sql);
    }

    [Fact]
    public async Task Store_answers_the_configured_hours()
    {
        var (status, body) = await Send(HttpMethod.Get, "/api/v1/store");

        Assert.Equal(HttpStatusCode.OK, status);
        // Compared as one tuple; openDays[6] is the seventh entry of the day list.
        Assert.Equal((false, "23:59:00", "Sunday"), ((bool)body["useOpenCloseDaysHours"]!, (string?)body["closeHours"], (string?)body["openDays"]![6]));
    }

    [Fact]
    public async Task Order_from_001_is_registered_as_a_sale()
    {
        // Payment plu 91001 is one the route accepts; the refusal test below uses 93001.
        var (status, body) = await Send(HttpMethod.Post, "/api/v1/orders", Order001("W-9001", "ORDEN WEB ONLINE", "91001"));

        Assert.Equal(HttpStatusCode.OK, status);
        // 001's SendData reads "order" from the reply.
        Assert.Equal(("W-9001", "Cuenta registrada correctamente", 200), ((string?)body["order"], (string?)body["msg"], (int)body["status"]!));
        Assert.True((int)body["con"]! > 0); // the PdvCta identity
        // Digits with optional leading zeros but not all zeros: "000123" passes, "0000" fails.
        Assert.Matches("^0*[1-9][0-9]*$", (string?)body["folio"]); // from sp_FolioSat
        // The payment adds up in PdvCta_91; PdvVersion (46) asks for the IEPS column.
        Reached("BDPdv> MERGE PdvCli", "@Cve = '5551234     '", "EXEC dbo.sp_FolioSat", "SELECT PdvVersion_Vector FROM PdvVersion", "INSERT INTO PdvCta",
            "@PdvCta_Abr = '1070'", "@PdvCta_Caj = '1071'", "@PdvCta_91 = 51.04", "@PdvCdx_IepsCalc", "INSERT INTO PdvCdx", "@PdvCdx_Plu = '21101'",
            "@PdvCdx_NomL = '   EXTRA QUESO'", "INSERT INTO PdvPag", "@PdvPag_Plu = '91001'");
    }

    [Fact]
    public async Task Order_priced_without_tax_splits_each_line_at_the_rate()
    {
        await using var pdv = new SqlConnection(web.Sql.ConnectionString("BDPdv"));
        await pdv.OpenAsync();
        // The current vector is read first so that the finally block can put it back.
        var vector = (string)(await new SqlCommand("SELECT PdvPrm_VecPdv FROM PdvPrm WHERE PdvPrm_Cve = '0001'", pdv).ExecuteScalarAsync())!;
        async Task SetVector(string value)
        {
            await using var update = new SqlCommand("UPDATE PdvPrm SET PdvPrm_VecPdv = @vector WHERE PdvPrm_Cve = '0001'", pdv);
            update.Parameters.AddWithValue("@vector", value);
            await update.ExecuteNonQueryAsync();
        }
        // Flag 38 of the parameter vector: prices do not include the tax.
        await SetVector(vector[..37] + "1" + vector[38..]);
        // The slice replaces only the character at index 37, the 38th, and keeps the vector's
        // length. The finally block restores the vector even when an assertion fails, so later
        // tests see the original flag.
        try
        {
            var (status, _) = await Send(HttpMethod.Post, "/api/v1/orders", Order001("W-9005", "ORDEN WEB ONLINE", "91001"));

            Assert.Equal(HttpStatusCode.OK, status);
            // 36 + 5.76 at 16 %: 36 net and 5.76 tax.
            Reached("@PdvCdx_Plu = '21101'", "@PdvCdx_SubCalc = 36 (decimal)", "@PdvCdx_IvaCalc = 5.76 (decimal)");
        }
        finally
        {
            await SetVector(vector);
        }
    }

    [Fact]
    public async Task Order_with_an_unknown_payment_plu_is_refused()
    {
        // 93001 is not a payment plu the route knows, so the order is refused with 400 and a
        // message naming it.
        var (status, body) = await Send(HttpMethod.Post, "/api/v1/orders", Order001("W-9002", "ORDEN WEB ONLINE", "93001"));

        Assert.Equal(HttpStatusCode.BadRequest, status);
        Assert.Equal("Plu Pago 93001 no se encuentra", (string?)body["msg"]);
        // The refusal comes before the account insert: the log holds no INSERT INTO PdvCta.
        Assert.DoesNotContain("INSERT INTO PdvCta", web.Sql.Log("SELECT * FROM PdvPrm"));
    }

    // A local (web) order as 001 sends it, then its list, the order itself and a rejection, as 001's buttons do.
    [Fact]
    public async Task Local_order_is_queued_listed_shown_and_rejected()
    {
        // A local order type is queued in localorders instead of being registered as a sale.
        var (status, body) = await Send(HttpMethod.Post, "/api/v1/orders", Order001("W-9003", "ORDEN WEB LOCAL", "90001"));
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal("Cuenta local registrada correctamente", (string?)body["msg"]);
        Reached("BDOrders_Pdv> INSERT INTO [localorders]", "@order = 'W-9003'", "@server = '1070'");
        // The folio in the reply is the queued row's id, used by the later calls of this test.
        long id = long.Parse((string)body["folio"]!);

        (status, body) = await Send(HttpMethod.Get, "/api/v1/orders/localorders");
        Assert.Equal(HttpStatusCode.OK, status);
        // Exactly one listed row must carry this order number.
        var row = Assert.Single(body, o => (string?)o["order"] == "W-9003");
        // A newly queued order has orderStatus 0.
        Assert.Equal((id.ToString(), "1070", 0), ((string?)row["folio"], (string?)row["server"], (int)row["orderStatus"]!));
        Reached("FROM localorders ORDER BY requestdate ASC");

        (status, body) = await Send(HttpMethod.Get, $"/api/v1/orders/localorders/{id}");
        Assert.Equal(HttpStatusCode.OK, status);
        // The stored request body comes back as orderData, so the order number and first plu
        // survive the round trip.
        Assert.Equal(("W-9003", "21101"), ((string?)body[0]!["orderData"]!["order"], (string?)body[0]!["orderData"]!["plus"]![0]!["plu"]));
        Reached("COALESCE(requestbody, '') AS requestbody FROM localorders WHERE id = @uniqueid", $"@uniqueid = {id}");

        // 001's ChangeLocalOrderStatus: server, status and the order it read back.
        var patch = $$"""{ "Server": "1071", "OrderStatus": 2, "OrderData": {{body[0]!["orderData"]}} }""";
        (status, body) = await Send(HttpMethod.Patch, $"/api/v1/orders/localorders/{id}/status", patch);
        Assert.Equal(HttpStatusCode.OK, status);
        // OrderStatus 2 is reported in the message as Rechazada, together with the new server.
        Assert.Equal(("Cuenta asignada a 1071, con estado Rechazada", "W-9003"), ((string?)body["msg"], (string?)body["order"]));
        Reached("UPDATE localorders SET orderstatus = @orderstatus, [server] = @server", "@orderstatus = 2", "@server = '1071'", $"@uniqueid = {id}");
    }

    [Fact]
    public async Task Status_change_of_an_unknown_local_order_is_refused()
    {
        // Folio 999999 is expected not to exist; OrderData may be null in a status change.
        var (status, body) = await Send(HttpMethod.Patch, "/api/v1/orders/localorders/999999/status", """{ "Server": "1070", "OrderStatus": 1, "OrderData": null }""");

        Assert.Equal(HttpStatusCode.BadRequest, status);
        Assert.Equal("Orden con folio 999999 no se encuentra", (string?)body["msg"]);
        // The lookup ran, but no update followed it.
        Assert.DoesNotContain("UPDATE localorders", web.Sql.Log("@uniqueid = 999999"));
    }

    // 002's "Crear Usuario Lectura".
    [Fact]
    public async Task Sales_db_user_is_created_by_the_login_script()
    {
        var (status, body) = await Send(HttpMethod.Post, "/api/v2/data/users", """{ "UserName": "lectura", "Password": "secreto" }""");

        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal((true, "User created successfully."), ((bool)body["success"]!, (string?)body["message"]));
        // The user name goes into the CREATE LOGIN statement, and the script then switches to the
        // sales database.
        Reached("CREATE LOGIN [lectura]", "WITH PASSWORD = N'secreto'", "USE [BDPdv_Ventas]");
    }

    // 002's "Limpiar": a JSON string message.
    [Fact]
    public async Task Sales_data_cleanup_keeps_the_months_asked()
    {
        var (status, body) = await Send(HttpMethod.Delete, "/api/v2/data/cleanup?monthsToKeep=3");

        Assert.Equal(HttpStatusCode.OK, status);
        // The reply is a bare JSON string, not an object.
        Assert.Equal(JTokenType.String, body.Type);
        // monthsToKeep=3 reaches SQL as @month = -3, so DATEADD counts back three months from now
        // to find the cutoff.
        Reached("BDPdv_Ventas> DECLARE @cutoffDate DATETIME = DATEADD(MONTH, @month, GETDATE())", "@month = -3");
    }

    // 002's "Limpiar AuditLogs".
    [Fact]
    public async Task Audit_cleanup_keeps_the_days_asked()
    {
        var (status, _) = await Send(HttpMethod.Post, "/api/v1/maintenance/audit/cleanup?daysToKeep=7");

        Assert.Equal(HttpStatusCode.OK, status);
        // The day count is passed as a parameter of sp_executesql on the auth database.
        Reached("BDAuth_Pdv> RPC sp_executesql", "@DaysToKeep = 7");
    }
}
