/*
 * Drives the program's host pages and its catalogue, employee, KDS, backend-proxy, sales-data and
 * authentication routes through the shared web fixture. Send clears the SQL log, sends the request
 * and returns status, body and the log read with the given fragments, so each test checks both the
 * reply and the SQL that reached the database. The authentication tests send through a client to
 * which only the test's own signing step adds credentials. GetWith sets configuration values on
 * the running host and puts them back afterwards, for the gates that read settings per request.
 */
using System.IdentityModel.Tokens.Jwt;
using System.IO.Compression;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Xunit;

namespace Enterprise.Tests;

/// <summary>006 routes through the real Program, the SQL Server stand-in and the PDV backend stand-in.</summary>
[Collection("web")]
public class WebApiTests(WebApi web)
{
    private async Task<(HttpStatusCode Status, string Body, string Sql)> Send(HttpRequestMessage request, params string[] sqlWaitFor)
    {
        web.Sql.ClearLog();
        var response = await web.Api().SendAsync(request);
        // The log is read after the body, with the fragments the test expects passed along.
        return (response.StatusCode, await response.Content.ReadAsStringAsync(), web.Sql.Log(sqlWaitFor));
    }

    private Task<(HttpStatusCode Status, string Body, string Sql)> Get(string path, params string[] sqlWaitFor) =>
        Send(new HttpRequestMessage(HttpMethod.Get, path), sqlWaitFor);

    /// <summary>
    /// The running host's configuration, read for the JWT settings and changed by GetWith.
    /// </summary>
    private IConfiguration Config => web.Services.GetRequiredService<IConfiguration>();

    // ---------- host routes ----------

    [Fact]
    public async Task Health_reports_healthy()
    {
        var (status, body, _) = await Get("/health");
        Assert.Equal(HttpStatusCode.OK, status);
        // The health body is the bare word, not JSON.
        Assert.Equal("Healthy", body);
    }

    [Fact]
    public async Task OpenApi_document_lists_the_routes()
    {
        var (status, body, _) = await Get("/openapi/v1.json");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Contains("/api/v1/employees/{id}/orders", body);
    }

    [Fact]
    public async Task Scalar_serves_the_reference_page()
    {
        // This client sends the key only in the X-Api-Key header.
        var client = web.CreateClient();
        client.DefaultRequestHeaders.Add("X-Api-Key", WebApi.Key);
        var response = await client.GetAsync("/scalar");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("Sistemas Jalsanix WebAPI (v1)", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Ui_serves_the_health_checks_page()
    {
        var (status, body, _) = await Get("/ui");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Contains("<title>Health Checks status</title>", body);
    }

    [Fact]
    public async Task MonitoringTask_serves_the_hangfire_dashboard()
    {
        var (status, body, _) = await Get("/MonitoringTask");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Contains("Sistemas SolviRo - Hangfire Dashboard", body);
    }

    [Fact]
    public async Task Root_redirects_to_scalar()
    {
        var response = await web.Api().GetAsync("/");
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        // OriginalString keeps the relative location as it was sent.
        Assert.Equal("/scalar", response.Headers.Location?.OriginalString);
    }

    [Fact]
    public async Task Intro_redirects_to_the_signalr_page()
    {
        var response = await web.Api().GetAsync("/api/v1/intro");
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        Assert.Equal("/test-signalr.html", response.Headers.Location?.OriginalString);
    }

    // ---------- PLU categories ----------

    [Fact]
    public async Task Categories_lists_the_top_level()
    {
        var (status, body, sql) = await Get("/api/v1/plus/categories", "vwPlu");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Contains("\"nombre_largo\":\"ALIMENTOS\"", body);
        Assert.DoesNotContain("TACOS", body);
        // Top level means a one-character aCve.
        Assert.Contains("FROM vwPlu WHERE LEN(aCve) = '1'", sql);
    }

    [Fact]
    public async Task SubCategories_lists_the_mid_level()
    {
        var (status, body, sql) = await Get("/api/v1/plus/sub-categories", "vwPlu");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Contains("\"nombre_largo\":\"TACOS DE RES\"", body);
        Assert.DoesNotContain("ALIMENTOS", body);
        // Mid level means an aCve of two or three characters, so the top level is left out.
        Assert.Contains("LEN(aCve) > '1' AND LEN(aCve) <= '3'", sql);
    }

    [Fact]
    public async Task Category_lists_its_plus_from_the_amount_up()
    {
        var (status, body, sql) = await Get("/api/v1/plus/categories/111/25", "vwPlu");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Contains("TACO DE BISTEC", body);
        Assert.DoesNotContain("TACO AL PASTOR", body);
        // The route's category becomes a prefix pattern, and its amount becomes a text parameter.
        Assert.Contains("@categoria = '111%'", sql);
        Assert.Contains("@importe = '25'", sql);
    }

    // ---------- employees ----------

    [Fact]
    public async Task Employees_lists_the_seeded_employees()
    {
        var (status, body, sql) = await Get("/api/v1/employees", "vwEmp");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Contains("JUAN PEREZ", body);
        // With no id given, the employee filter is the match-everything pattern.
        Assert.Contains("@emp = '%'", sql);
    }

    [Fact]
    public async Task Employee_orders_lists_the_accepted_local_orders_of_the_server()
    {
        var (status, body, sql) = await Get("/api/v1/employees/1070/orders", "localorders");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Contains("W-100", body);
        Assert.DoesNotContain("W-101", body);
        Assert.Contains("@server = '1070'", sql);
        // Only orders in the listed status for server 1070 come back, so W-101 is left out.
        Assert.Contains("FROM localorders WHERE orderstatus = @orderstatus AND server = @server", sql);
    }

    // ---------- KDS ----------

    [Fact]
    public async Task Kds_displays_lists_the_kitchen_printers()
    {
        var (status, body, sql) = await Get("/api/v1/kds/displays", "PdvImp");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Contains("\"description\":\"COCINA\"", body);
        Assert.Contains("campana.wav", body);
        Assert.DoesNotContain("CAJA", body);
        // With no display id in the route, NULL is sent, and only printers of type 1 count as
        // displays.
        Assert.Contains("@displayId = NULL", sql);
        Assert.Contains("PdvImp_TipImp = 1", sql);
    }

    [Fact]
    public async Task Kds_orders_lists_the_pending_orders_with_their_plus()
    {
        await using var pdv = new SqlConnection(web.Sql.ConnectionString("BDPdv"));
        await pdv.OpenAsync();
        // An order whose sound file is a bare name, without a folder.
        await new SqlCommand("INSERT INTO PdvCmc (PdvCmc_Cve, PdvCmc_Cta, PdvCmc_Pos, PdvCmc_Imp, PdvCmc_Fec, PdvCmc_Sta, PdvCmc_Hor, PdvCmc_Tip, PdvCmc_Son1, " +
            "PdvCmc_Arc1, PdvCmc_Emp, PdvCmc_NomC) VALUES (90, '41', '01', '1', GETDATE(), 0, '14:00', 1, 1, 'timbre.wav', '1070', 'JUAN')", pdv).ExecuteNonQueryAsync();

        // A second parameter row: the orders keep the sales date of row '0001', once each.
        await new SqlCommand("INSERT INTO PdvPrm (PdvPrm_Cve, PdvPrm_FecVta) VALUES ('0002', '2020-01-01')", pdv).ExecuteNonQueryAsync();
        var (status, body, sql) = await Get("/api/v1/kds/orders?displayId=1", "FROM PdvCmc");
        // The extra PdvPrm row is deleted right after the request, before any assertion can fail
        // and leave it behind.
        await new SqlCommand("DELETE FROM PdvPrm WHERE PdvPrm_Cve = '0002'", pdv).ExecuteNonQueryAsync();

        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Contains("\"orderId\":1,", body);
        // Exactly one TACO DE BISTEC line appears, so the second parameter row did not repeat the
        // order's plus.
        Assert.Single(Regex.Matches(body, "TACO DE BISTEC"));
        Assert.DoesNotContain("2020-01-01", body);
        // A bare file name is returned unchanged, with no folder added.
        Assert.Contains("\"soundFile\":\"timbre.wav\"", body);
        Assert.Contains("@DisplayId = '1'", sql);
        Assert.Contains("@Status = '0'", sql);
    }

    [Fact]
    public async Task Kds_order_status_patch_updates_the_order_and_its_plus()
    {
        var request = new HttpRequestMessage(HttpMethod.Patch, "/api/v1/kds/orders/2") { Content = JsonContent.Create(new { status = 1 }) };
        var (status, body, sql) = await Send(request, "UPDATE PdvCmc", "PdvCmxX_Sta");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Contains("\"status\":1,", body);
        // [^}]* keeps pluId and pluStatus inside the same JSON object.
        Assert.Matches("\"pluId\":21,[^}]*\"pluStatus\":1,", body);
        Assert.Contains("@status = 1 (int)", sql);
        Assert.Contains("UPDATE PdvCmc SET PdvCmc_Sta = @status, PdvCmc_FecBor = @bumpDateTime WHERE PdvCmc_Cve = @orderid", sql);
        // Patching the order also merges the new status into its plu 21.
        Assert.Contains("MERGE INTO PdvCmxX AS target USING (VALUES (21, @sta,", sql);
    }

    [Fact]
    public async Task Kds_plu_status_put_upserts_the_plu_status()
    {
        var request = new HttpRequestMessage(HttpMethod.Put, "/api/v1/kds/orders/1/plu/12") { Content = JsonContent.Create(new { status = 2 }) };
        var (status, body, sql) = await Send(request, "MERGE INTO PdvCmxX");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Matches("\"pluId\":12,[^}]*\"pluStatus\":2,", body);
        Assert.Contains("@sta = 2 (int)", sql);
        Assert.Contains("MERGE INTO PdvCmxX AS target USING (VALUES (12, @sta,", sql);
    }

    [Fact]
    public async Task Kds_cleanup_all_empties_the_plu_statuses()
    {
        var (status, body, sql) = await Send(new HttpRequestMessage(HttpMethod.Delete, "/api/v1/kds/cleanup/all"), "DELETE FROM PdvCmxX");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Contains("Tabla PdvCmxX inicializada.", body);
        // The newline right after the table name shows that the delete has no WHERE clause.
        Assert.Contains("BDPdv> DELETE FROM PdvCmxX\n", sql);
    }

    [Fact]
    public async Task Kds_cleanup_last_keeps_from_the_last_round()
    {
        var (status, body, sql) = await Send(new HttpRequestMessage(HttpMethod.Delete, "/api/v1/kds/cleanup/last"), "PdvCmxX_NumKds = '0'");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Contains("registrosEliminados", body);
        Assert.Contains("PdvCmxX_NumKds = '0'", sql);
    }

    // ---------- PDV backend proxy ----------

    [Fact]
    public async Task Notification_send_forwards_to_the_backend_and_accounts_by_table_read_it_back()
    {
        var response = await web.Api().PostAsJsonAsync("/api/notification/send", new { mesa = "T77", mensaje = "cuenta" });
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("\"status\":\"received\"", await response.Content.ReadAsStringAsync());

        // The table id given to send is read back through the account route, which answers exactly
        // the message posted.
        response = await web.Api().GetAsync("/api/cuenta/getAllCuentaByMesa/T77");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("[{\"mesa\":\"T77\",\"mensaje\":\"cuenta\"}]", await response.Content.ReadAsStringAsync());
    }

    // ---------- PDV sales data (v2) ----------

    [Fact]
    public async Task Data_upload_stores_the_compressed_sales_tables()
    {
        // The PDV's upload: the gzip+base64 JSON of a StatsResponse.
        Task<(HttpStatusCode Status, string Body, string Sql)> Upload(string salesDate, string json)
        {
            using var packed = new MemoryStream();
            // The using block closes the gzip stream before ToArray, so the gzip trailer is in the
            // bytes sent.
            using (var gzip = new GZipStream(packed, CompressionLevel.Fastest)) gzip.Write(Encoding.UTF8.GetBytes(json));
            var request = new HttpRequestMessage(HttpMethod.Post, "/api/v2/data")
            {
                Content = JsonContent.Create(new { status = "200", salesDate, data = Convert.ToBase64String(packed.ToArray()) })
            };
            // Waits for the datahashes insert, the last statement for a stored table.
            return Send(request, "INSERT INTO datahashes");
        }

        var (status, body, sql) = await Upload("2026-01-12",
            """{"Client":7,"Site":3,"SalesDate":"2026-01-12T00:00:00","Now":0,"Data":{"salestotals":[{"subtotal":100.5,"tax":16.08,"totalsales":116.58}]}}""");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Contains("Procesados - 2026-01-12", body);
        Assert.Contains("'2026-01-12 00:00:00.000', 1, 0, 1, 100.5, 16.08, 116.58", sql);
        Assert.Contains("-> 1 row(s) inserted into [salestotals]", sql);
        // The hash row is keyed by the normalized table name.
        Assert.Contains("@tablename = 'salestotals'", sql);

        // Columns that already carry the table prefix, the status among them.
        (status, body, sql) = await Upload("2026-01-13",
            """{"Client":7,"Site":3,"SalesDate":"2026-01-13T00:00:00","Now":0,"Data":{"salestotals":[{"salestotals_subtotal":50.0,"salestotals_status":1}]}}""");
        // Prefixed columns are taken bare and prefixed again, so the sent status column does not
        // clash with an added one, and the row is stored.
        Assert.Contains("Procesados - 2026-01-13", body);
        Assert.Contains("-> 1 row(s) inserted into [salestotals]", sql);
    }

    [Fact]
    public async Task Data_get_reads_the_uploaded_sales()
    {
        var (status, body, sql) = await Get("/api/v2/data?sales=true", "FROM dbo.salestotals");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Contains("\"salesDate\":\"2026-01-10T00:00:00\"", body);
        Assert.Contains("\"subTotal\":1500.0", body);
        Assert.Contains("salestotals.salestotals_subtotal AS subtotal", sql);
    }

    [Fact]
    public async Task Data_orders_reads_the_uploaded_orders_a_page_at_a_time()
    {
        var (status, body, sql) = await Get("/api/v2/data/orders?pageNumber=2&pageSize=1", "FROM dbo.pdvcta");
        Assert.Equal(HttpStatusCode.OK, status);
        // The total counts every stored order, not just this page.
        Assert.Contains("\"totalCount\":4,", body);
        Assert.Contains("\"order\":\"12\"", body);
        Assert.DoesNotContain("\"order\":\"11\"", body);
        // Page 2 of size 1 skips (2 - 1) × 1 = 1 row, hence @offset = 1, and returns the second
        // order.
        Assert.Contains("@offset = 1 (int)", sql);
    }

    // ---------- authentication ----------

    private async Task<HttpStatusCode> StatusSigned(Action<HttpRequestMessage> sign, string path = "/api/v1/employees/1072")
    {
        var request = new HttpRequestMessage(HttpMethod.Get, path);
        sign(request);
        // CreateClient sends only what sign adds, so the status shows whether those credentials
        // alone pass.
        return (await web.CreateClient().SendAsync(request)).StatusCode;
    }

    private string Jwt()
    {
        // Issuer, audience and key come from the host's configuration. The key is hex-decoded and
        // signs with HMAC-SHA256, and the token expires in five minutes.
        var token = new JwtSecurityToken(Config["Jwt:Issuer"], Config["Jwt:Audience"], [new Claim(ClaimTypes.Name, "tester")],
            expires: DateTime.UtcNow.AddMinutes(5),
            signingCredentials: new SigningCredentials(new SymmetricSecurityKey(Convert.FromHexString(Config["Jwt:Key"]!)), SecurityAlgorithms.HmacSha256));
        return new JwtSecurityTokenHandler().WriteToken(token);
    }

    [Fact]
    public async Task Api_key_is_accepted_as_a_non_jwt_bearer_token()
    {
        // The key itself in a Bearer header is not a JWT, and it is accepted as the key.
        Assert.Equal(HttpStatusCode.OK, await StatusSigned(r => r.Headers.Authorization = new AuthenticationHeaderValue("Bearer", WebApi.Key)));
    }

    [Fact]
    public async Task Api_key_is_accepted_as_access_token_query()
    {
        Assert.Equal(HttpStatusCode.OK, await StatusSigned(_ => { }, "/api/v1/employees/1072?access_token=" + WebApi.Key));
    }

    [Fact]
    public async Task Jwt_signed_with_the_configured_key_is_accepted()
    {
        Assert.Equal(HttpStatusCode.OK, await StatusSigned(r => r.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Jwt())));
    }

    [Fact]
    public async Task Jwt_is_refused_on_the_api_key_only_data_routes()
    {
        // A valid JWT still gets 401 on the data routes, which take only the key.
        Assert.Equal(HttpStatusCode.Unauthorized, await StatusSigned(r => r.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Jwt()), "/api/v2/data"));
    }

    [Fact]
    public async Task Requests_without_a_valid_key_are_refused()
    {
        Assert.Equal(HttpStatusCode.Unauthorized, await StatusSigned(_ => { }));
        // Neither missing credentials nor a wrong X-Api-Key passes.
        Assert.Equal(HttpStatusCode.Unauthorized, await StatusSigned(r => r.Headers.Add("X-Api-Key", "wrong-key")));
    }

    // ---------- gates (settings read per request, set on the running host and put back) ----------

    private async Task<(HttpStatusCode Status, string Body, string Sql)> GetWith(string path, params (string Key, string Value)[] settings)
    {
        // Old values are captured first, null for unset keys, and written back in finally even
        // when the request throws.
        var old = settings.Select(s => (s.Key, Value: Config[s.Key])).ToList();
        foreach (var (key, value) in settings) Config[key] = value;
        try { return await Get(path); }
        finally { foreach (var (key, value) in old) Config[key] = value; }
    }

    [Fact]
    public async Task Maintenance_mode_answers_503()
    {
        var (status, body, _) = await GetWith("/api/v1/employees", ("MaintenanceMode", "true"));
        Assert.Equal(HttpStatusCode.ServiceUnavailable, status);
        // The maintenance gate answers in plain text, not JSON.
        Assert.Equal("Service is undergoing maintenance. Please try again later.", body);
    }

    [Fact]
    public async Task Store_hours_close_the_store_open_routes()
    {
        // With the hours gate on and CloseHours at 00:00, a store-open route answers 503 with a
        // JSON message.
        var (status, body, _) = await GetWith("/api/v1/plus/categories", ("UseOpenCloseDaysHours", "true"), ("CloseHours", "00:00"));
        Assert.Equal(HttpStatusCode.ServiceUnavailable, status);
        Assert.Contains("\"message\":\"The store is currently closed.\"", body);
    }

    [Fact]
    public async Task Store_hours_leave_the_other_routes_open()
    {
        // The intro route is outside the store-hours gate, so it still redirects.
        var (status, _, _) = await GetWith("/api/v1/intro", ("UseOpenCloseDaysHours", "true"), ("CloseHours", "00:00"));
        Assert.Equal(HttpStatusCode.Redirect, status);
    }

    [Fact]
    public async Task Kds_routes_are_forbidden_while_the_module_is_off()
    {
        // Turning Kds:Enabled off makes the KDS routes answer 403.
        var (status, _, _) = await GetWith("/api/v1/kds/orders", ("Kds:Enabled", "false"));
        Assert.Equal(HttpStatusCode.Forbidden, status);
    }
}
