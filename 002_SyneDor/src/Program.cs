using System.Net.Http;
using Microsoft.Extensions.Configuration;

namespace SyneDor;

internal static class Program
{
    /// <summary>
    /// The WebApi's appsettings.json that this console edits. Setting "WebApiPath" of SyneDor.exe.config names the
    /// WebApi folder, relative to this exe's folder; left empty, the WebApi is this exe's own folder.
    /// </summary>
    public static string AppSettingsFile { get; set; } = Path.GetFullPath(Path.Combine(
        AppDomain.CurrentDomain.BaseDirectory, System.Configuration.ConfigurationManager.AppSettings["WebApiPath"] ?? "", "appsettings.json"));

    /// <summary>
    /// The WebApi's settings as this console reads them: its appsettings.json, then &lt;RootDataPath&gt;\data\settings.json
    /// (where FrmAuditConfig saves). FrmMain.LoadConfiguration rebuilds it.
    /// </summary>
    public static IConfiguration Configuration { get; set; } = BuildConfiguration();

    // A relative RootDataPath is taken from the WebApi's folder, and the configuration holds it that way.
    public static IConfiguration BuildConfiguration()
    {
        var rootDataPath = new ConfigurationBuilder().AddJsonFile(AppSettingsFile, optional: true).Build()["RootDataPath"]
            ?? @"C:\SybeDex\WebApi_Cloud_Pdv\";
        rootDataPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(AppSettingsFile)!, rootDataPath));
        return new ConfigurationBuilder()
            .AddJsonFile(AppSettingsFile, optional: true)
            .AddJsonFile(Path.Combine(rootDataPath, "data", "settings.json"), optional: true)
            .AddInMemoryCollection([new KeyValuePair<string, string?>("RootDataPath", rootDataPath)])
            .Build();
    }

    // A route of an HTTP service at baseUrl, carrying its API key in X-Api-Key.
    public static HttpRequestMessage ApiRequest(HttpMethod method, string baseUrl, string route, string? key)
    {
        var request = new HttpRequestMessage(method, baseUrl.TrimEnd('/') + "/" + route);
        request.Headers.Add("X-Api-Key", key ?? "");
        return request;
    }

    // A route of the WebApi on this machine, at its HttpPort and with its API key.
    public static HttpRequestMessage WebApiRequest(HttpMethod method, string route) =>
        ApiRequest(method, "http://localhost:" + (Configuration["HttpPort"] ?? "80"), route, Configuration["Authentication:ApiKey"]);

    [STAThread]
    static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new FrmMain());
    }
}
