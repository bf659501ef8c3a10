/*
 * Builds the 004 data services the way the web API does and runs each one against the shared SQL
 * Server process with its sample seed. Each test checks both the objects returned and the
 * statements logged. The constructor fills an in-memory configuration and PublicVariables with the
 * same database names and root folder, and puts a ContextService into manual mode with them. It
 * registers these as singletons and then clears the log. New<T> builds any service from that
 * provider. Reached waits for log fragments and asserts them.
 */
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
    /// <summary>
    /// A fresh temporary folder for each test instance, because xUnit builds a new class instance
    /// for every test. The folder is both RootDataPath and the folder Dispose deletes.
    /// </summary>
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
        // No request is running, so SetManualContext hands over the connection string and database
        // names directly. Services then resolve them without an HttpContext.
        var context = new ContextService(new HttpContextAccessor(), NullLogger<ContextService>.Instance, config, publicVariables);
        context.SetManualContext(config["ConnectionStrings:MSSqlConnection"]!, config["PdvDbName"]!, config["OrdersDbName"]!,
            config["PdvSalesDbName"]!, config["AssistDbName"]!, config["AuthDbName"]!, null!, "");
        // ILogger<> is mapped to NullLogger<> as an open generic, so any service asking for
        // ILogger<T> gets a no-op logger. IDbOrdersOperations is registered with its real
        // implementation.
        _services = new ServiceCollection()
            .AddSingleton<IConfiguration>(config).AddSingleton(publicVariables).AddSingleton<IContextService>(context)
            .AddSingleton<GalsaTo.Interfaces.IDbOrdersOperations, DbOrdersOperations>()
            .AddSingleton(typeof(ILogger<>), typeof(NullLogger<>)).BuildServiceProvider();
        // The SqlStandIn fixture is shared by the whole "sql" collection, so without this clear
        // the statements from earlier tests and from setup would still be in the log.
        sql.ClearLog();
    }

    public void Dispose()
    {
        _services.Dispose();
        // The recursive delete also removes anything the services wrote under RootDataPath during
        // the test.
        Directory.Delete(_root, true);
    }

    /// <summary>
    /// ActivatorUtilities fills constructor parameters from the provider, so the service types
    /// themselves need no registration.
    /// </summary>
    private T New<T>() => ActivatorUtilities.CreateInstance<T>(_services);

    /// <summary>Asserts that every fragment was printed by the stand-in.</summary>
    private void Reached(params string[] fragments)
    {
        // Log waits up to five seconds for all fragments and then returns the text anyway, so a
        // missing fragment fails in the assertion below instead of hanging.
        var log = _sql.Log(fragments);
        foreach (var f in fragments) Assert.Contains(f, log);
    }

    [Fact]
    public async Task Categories_build_the_tree_by_code_length_without_9_codes()
    {
        // The empty argument reaches the query as the LIKE pattern '%', which matches every code.
        var tree = await New<Categories>().ReadCategoriesAsync("");

        // Top level holds one-character codes, the next level two-character codes under them, and
        // subcategories three-character codes. Codes starting with 9 are left out by the NOT LIKE
        // '9%' filters checked below.
        Assert.Equal(["1", "2"], tree!.Select(s => s.SuperCategory));
        var tacos = Assert.Single(tree![0].Categories);
        Assert.Equal(("11", "TACOS"), (tacos.Category, tacos.LongName));
        Assert.Equal("111", Assert.Single(tacos.SubCategories).SubCategory);
        Assert.Equal("211", Assert.Single(Assert.Single(tree[1].Categories).SubCategories).SubCategory);
        // The top-level query filters on length 1 with the parameter. The subcategory query
        // filters on length 3 without it.
        Reached("@plu = '%'", "WHERE PdvPlu_Cve Like @plu AND PdvPlu_Cve NOT LIKE '9%' AND LEN(PdvPlu_Cve) = 1",
            "WHERE PdvPlu_Cve NOT LIKE '9%' AND LEN(PdvPlu_Cve) = 3");
    }

    [Fact]
    public async Task Plus_list_prices_tax_and_modifier_flag()
    {
        // "111" becomes the prefix pattern '111%', so the list holds that code and its longer
        // descendants in code order.
        var plus = (await New<PlusOnlineOrders>().ReadPlusAsync("111"))!;

        Assert.Equal(["111", "11101", "11102", "11103"], plus.Select(p => p.plu));
        // The second entry carries both prices, the tax rate joined from PdvIva, and 0 as its
        // modifier flag. The fourth entry is the one flagged as a modifier.
        Assert.Equal((25.50m, 27.00m, 16m, 0), (plus[1].price1, plus[1].price2, plus[1].salestax, plus[1].ismodifier));
        Assert.Equal(1, plus[3].ismodifier);
        Reached("@plu = '111%'", "FROM dbo.PdvPlu LEFT JOIN dbo.PdvIva ON PdvPlu.PdvPlu_TabIva = PdvIva.PdvIva_Cve");
    }

    [Fact]
    public async Task Local_order_status_maps_to_its_description()
    {
        var orders = (await New<Orders>().ReadLocalOrderAsync())!;

        // The stored status of each order comes back as its description text. The order follows
        // requestdate ascending, as the logged statement shows.
        Assert.Equal(["W-100:Asignada", "W-101:Pendiente", "W-102:Rechazada"], orders.Select(o => o.Order + ":" + o.OrderStatusDescription));
        Reached("FROM localorders ORDER BY requestdate ASC");
    }

    /// <summary>An upload as the PDV sends it: the gzip+base64 JSON of a StatsResponse holding salestotals.</summary>
    private static UploadDatav2 Upload(DateTime salesDate, decimal total)
    {
        // An anonymous object serialized with Newtonsoft into the shape the upload expects.
        // Subtotal is the total minus a fixed tax of 16, so 116 gives 100 and 232 gives 216.
        var stats = new
        {
            Client = 7, Site = 3, SalesDate = salesDate, Now = 1,
            Data = new { salestotals = new[] { new { subtotal = total - 16m, tax = 16m, totalsales = total, ieps = 0m, pluscount = 4m, personscount = 2,
                firstorder = salesDate.AddHours(9), lastorder = salesDate.AddHours(21) } } },
        };
        var zipped = new MemoryStream();
        // The GZipStream must be disposed before ToArray is called, so that its final block is
        // flushed into the MemoryStream.
        using (var gzip = new GZipStream(zipped, CompressionLevel.Fastest))
            gzip.Write(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(stats)));
        return new UploadDatav2 { Status = "200", SalesDate = salesDate, Data = Convert.ToBase64String(zipped.ToArray()) };
    }

    [Fact]
    public async Task Upload_skips_an_unchanged_table_and_rewrites_a_changed_one()
    {
        // One service instance handles all three uploads. The first upload stores the table and
        // its hash.
        var service = New<UploadDataService>();
        var date = new DateTime(2026, 1, 6);
        await service.SaveUploadDataAsync(Upload(date, 116m));

        _sql.ClearLog();
        // An identical upload only reads the stored hash and commits. The absence of any bulk load
        // or DELETE shows the table was skipped.
        await service.SaveUploadDataAsync(Upload(date, 116m));
        var log = _sql.Log("SELECT [hash] FROM datahashes", "commit transaction");
        Assert.DoesNotContain("bulk load", log);
        Assert.DoesNotContain("DELETE", log);

        _sql.ClearLog();
        // A different total changes the hash. The day's rows are deleted by sales date, the single
        // row is bulk loaded, and the stored hash is updated.
        await service.SaveUploadDataAsync(Upload(date, 232m));
        Reached("DELETE FROM [salestotals] WHERE [salestotals_fechaventa] = @salesdate", "@salesdate = '2026-01-06 00:00:00.000'",
            "bulk load rows: 1", "UPDATE datahashes SET [hash] = @hash");
        // Reading back with sales: true returns the rewritten day with a total of 232, not 116.
        var day = Assert.Single((await service.ReadUploadedSalesAsync(sales: true)).Data, d => d.SalesDate == date);
        Assert.Equal(232m, day.Total);
    }
}
