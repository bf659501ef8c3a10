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

    [STAThread]
    static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new FrmMain());
    }
}
