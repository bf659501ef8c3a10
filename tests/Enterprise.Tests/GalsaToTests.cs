using System.IO.Compression;
using System.Text;
using ElraTo;
using ElraTo.Interfaces;
using ElraTo.Services;
using GalsaTo.Models;
using GalsaTo.Services;
using GalsaTo.Services.OnlineOrders;
using GalsaTo.Services.PdvData;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Xunit;

namespace Enterprise.Tests;

/// <summary>
/// 004 data services as the web API gives them (configuration, PublicVariables, a context filled by
/// SetManualContext), against the SQL Server stand-in with the sample seed. Each test checks the
/// result and the statement, with its parameters, that reached the stand-in.
/// </summary>
[Collection("sql")]
public class GalsaToTests : IDisposable
{
    private readonly SqlStandIn _sql;
    private readonly string _root = Directory.CreateTempSubdirectory("galsato").FullName;
    private readonly ServiceProvider _services;

    public GalsaToTests(SqlStandIn sql)
    {
        _sql = sql;
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ConnectionStrings:MSSqlConnection"] = sql.ServerConnectionString,
            ["PdvDbName"] = "BDPdv", ["OrdersDbName"] = "BDOrders_Pdv", ["PdvSalesDbName"] = "BDPdv_Ventas",
            ["AuthDbName"] = "BDAuth_Pdv", ["AssistDbName"] = "BDAssist_Pdv", ["RootDataPath"] = _root,
        }).Build();
        var publicVariables = new PublicVariables { RootDataPath = _root, PdvDbName = "BDPdv", OrdersDbName = "BDOrders_Pdv", PdvSalesDbName = "BDPdv_Ventas" };
        var context = new ContextService(new HttpContextAccessor(), NullLogger<ContextService>.Instance, config, publicVariables);
        context.SetManualContext(config["ConnectionStrings:MSSqlConnection"]!, config["PdvDbName"]!, config["OrdersDbName"]!,
            config["PdvSalesDbName"]!, config["AssistDbName"]!, config["AuthDbName"]!, null!, "");
        _services = new ServiceCollection()
            .AddSingleton<IConfiguration>(config).AddSingleton(publicVariables).AddSingleton<IContextService>(context)
            .AddSingleton(typeof(ILogger<>), typeof(NullLogger<>)).BuildServiceProvider();
        sql.ClearLog();
    }

    public void Dispose()
    {
        _services.Dispose();
        Directory.Delete(_root, true);
    }

    private T New<T>() => ActivatorUtilities.CreateInstance<T>(_services);

    /// <summary>Asserts that every fragment was printed by the stand-in.</summary>
    private void Reached(params string[] fragments)
    {
        var log = _sql.Log(fragments);
        foreach (var f in fragments) Assert.Contains(f, log);
    }

    [Fact]
    public async Task Categories_build_the_tree_by_code_length_without_9_codes()
    {
        var tree = await New<Categories>().ReadCategoriesAsync("");

        Assert.Equal(["1", "2"], tree!.Select(s => s.SuperCategory));
        var tacos = Assert.Single(tree![0].Categories);
        Assert.Equal(("11", "TACOS"), (tacos.Category, tacos.LongName));
        Assert.Equal("111", Assert.Single(tacos.SubCategories).SubCategory);
        Assert.Equal("211", Assert.Single(Assert.Single(tree[1].Categories).SubCategories).SubCategory);
        Reached("@plu = '%'", "WHERE PdvPlu_Cve Like @plu AND PdvPlu_Cve NOT LIKE '9%' AND LEN(PdvPlu_Cve) = 1",
            "WHERE PdvPlu_Cve NOT LIKE '9%' AND LEN(PdvPlu_Cve) = 3");
    }

    // The /plus routes: categories (2), sub-categories (1), PLUs of a category from an amount (3).
    [Theory]
    [InlineData(2, "", "", "1,2", "FROM vwPlu WHERE LEN(aCve) = '1' ORDER BY id")]
    [InlineData(1, "", "", "11,111,21,211", "WHERE LEN(aCve) > '1' AND LEN(aCve) <= '3'")]
    [InlineData(3, "11", "23", "11101", "@categoria = '11%'", "@importe = '23'", "aPre1 >= @importe AND aMod = '0'")]
    public async Task Backend_reads_plu_view_by_level(int queryType, string category, string amount, string ids, params string[] sql)
    {
        var plus = await New<BackendPdvOnlineOrders>().ReadPlusAsync("", queryType, category, amount, "0");

        Assert.Equal(ids, string.Join(",", plus.Select(p => p.id)));
        Assert.Equal(queryType != 3, plus[0].category);
        Reached(sql);
    }

    [Fact]
    public async Task Employees_list_all_and_one()
    {
        var employees = New<EmployeesOnlineOrders>();

        Assert.Equal(3, (await employees.ReadEmployeesAsync("%")).Count);
        var maria = Assert.Single(await employees.ReadEmployeesAsync("1071"));
        Assert.Equal((1071, "MARIA LOPEZ", "2", 1, 10), (maria.Id, maria.Long_Name, maria.Authorization, maria.Status, maria.Max_Orders));
        Assert.NotNull(maria.Vec_Pmp_Pos);
        Reached("FROM [BDPdv].[dbo].[vwEmp] WHERE [aCve] LIKE @emp", "@emp = '%'", "@emp = '1071'");
    }

    [Fact]
    public async Task Plus_list_prices_tax_and_modifier_flag()
    {
        var plus = (await New<PlusOnlineOrders>().ReadPlusAsync("111"))!;

        Assert.Equal(["111", "11101", "11102", "11103"], plus.Select(p => p.plu));
        Assert.Equal((25.50m, 27.00m, 16m, 0), (plus[1].price1, plus[1].price2, plus[1].salestax, plus[1].ismodifier));
        Assert.Equal(1, plus[3].ismodifier);
        Reached("@plu = '111%'", "FROM dbo.PdvPlu LEFT JOIN dbo.PdvIva ON PdvPlu.PdvPlu_TabIva = PdvIva.PdvIva_Cve");
    }

    [Fact]
    public async Task Tables_read_tax_sales_types_and_order_types()
    {
        var tables = New<TablesOnlineOrders>();

        Assert.Equal([16m, 8m, 0m], (await tables.ReadTaxAsync()).Select(t => t.Percent));
        // A sales type without price table takes table 1.
        Assert.Equal([1, 2, 1], (await tables.ReadSalesTypeAsync()).Select(t => t.PriceTable));
        Assert.Equal("ORDEN WEB LOCAL", (await tables.ReadOrderTypeAsync())[1].Description);
        Reached("BDPdv> SELECT PdvIva_Cve AS id, PdvIva_Porc as 'percent' FROM PdvIva",
            "BDPdv> SELECT PdvTpo_Cve AS id, LTRIM(RTRIM(PdvTpo_Des)) as description, COALESCE(PdvTpo_Tab, 1) as priceTable",
            "BDOrders_Pdv> SELECT id AS id, LTRIM(RTRIM(description)) AS description FROM ordertype");
    }

    [Fact]
    public async Task Employee_local_orders_are_the_accepted_ones_of_that_server()
    {
        // As the /employees/{id}/orders route asks.
        var order = Assert.Single((await New<Orders>().ReadLocalOrderAsync("", "1", "1070"))!);

        Assert.Equal(("W-100", 1, "Asignada", 51.00m), (order.Order, order.OrderStatus, order.OrderStatusDescription, order.Total));
        Reached("BDOrders_Pdv> SELECT id AS folio", "FROM localorders WHERE orderstatus = @orderstatus AND server = @server",
            "@orderstatus = 1", "@server = '1070'");
    }

    [Fact]
    public async Task Local_order_status_maps_to_its_description()
    {
        var orders = (await New<Orders>().ReadLocalOrderAsync())!;

        Assert.Equal(["W-100:Asignada", "W-101:Pendiente", "W-102:Rechazada"], orders.Select(o => o.Order + ":" + o.OrderStatusDescription));
        Reached("FROM localorders ORDER BY requestdate ASC");
    }

    /// <summary>An upload as the PDV sends it: the gzip+base64 JSON of a StatsResponse holding salestotals.</summary>
    private static UploadDatav2 Upload(DateTime salesDate, decimal total)
    {
        var stats = new
        {
            Client = 7, Site = 3, SalesDate = salesDate, Now = 1,
            Data = new { salestotals = new[] { new { subtotal = total - 16m, tax = 16m, totalsales = total, ieps = 0m, pluscount = 4m, personscount = 2,
                firstorder = salesDate.AddHours(9), lastorder = salesDate.AddHours(21) } } },
        };
        var zipped = new MemoryStream();
        using (var gzip = new GZipStream(zipped, CompressionLevel.Fastest))
            gzip.Write(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(stats)));
        return new UploadDatav2 { Status = "200", SalesDate = salesDate, Data = Convert.ToBase64String(zipped.ToArray()) };
    }

    [Fact]
    public async Task Upload_saves_sales_totals_then_reads_them()
    {
        var service = New<UploadDataService>();
        var date = new DateTime(2026, 1, 5);

        var saved = await service.SaveUploadDataAsync(Upload(date, 116m));
        var read = await service.ReadUploadedSalesAsync(sales: true);

        Assert.Equal(("200", true, "20260105"), (saved.Status, saved.Sucess, saved.SalesDate));
        var day = Assert.Single(read.Data, d => d.SalesDate == date);
        Assert.Equal((100m, 116m, 1, (int)DayOfWeek.Monday), (day.SubTotal, day.Total, day.Now, day.DayOfWeek));
        Assert.True(File.Exists(Path.Combine(_root, "data", "uploads", $"20260105_{saved.Guid}.json")));
        Reached("BDPdv_Ventas> bulk load rows: 1", "salestotals_totalsales", "INSERT INTO datahashes", "@tablename = 'salestotals'",
            "BDPdv_Ventas> commit transaction", "FROM dbo.salestotals ORDER BY salestotals.salestotals_fechaventa ASC OFFSET @offset ROWS",
            "@pageSize = 100");
    }

    [Fact]
    public async Task Upload_skips_an_unchanged_table_and_rewrites_a_changed_one()
    {
        var service = New<UploadDataService>();
        var date = new DateTime(2026, 1, 6);
        await service.SaveUploadDataAsync(Upload(date, 116m));

        _sql.ClearLog();
        await service.SaveUploadDataAsync(Upload(date, 116m));
        var log = _sql.Log("SELECT [hash] FROM datahashes", "commit transaction");
        Assert.DoesNotContain("bulk load", log);
        Assert.DoesNotContain("DELETE", log);

        _sql.ClearLog();
        await service.SaveUploadDataAsync(Upload(date, 232m));
        Reached("DELETE FROM [salestotals] WHERE [salestotals_fechaventa] = @salesdate", "@salesdate = '2026-01-06 00:00:00.000'",
            "bulk load rows: 1", "UPDATE datahashes SET [hash] = @hash");
        var day = Assert.Single((await service.ReadUploadedSalesAsync(sales: true)).Data, d => d.SalesDate == date);
        Assert.Equal(232m, day.Total);
    }
}
