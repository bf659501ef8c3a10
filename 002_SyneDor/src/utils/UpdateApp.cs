using System.Diagnostics;

namespace SyneDor.utils;

/// <summary>
/// Update check of the WebApi ("Buscar Actualizaciones"): the newest installer (*.exe) in &lt;RootDataPath&gt;/Updates,
/// when it is newer than the WebApi's SolviRo.exe or when forced, is installed by the 003 updater, which stops the
/// running WebApi (/p:SolviRo) and runs the installer (/i:).
/// </summary>
public class UpdateApp
{
    /// <summary>
    /// The 003 updater. It reads ../appsettings.json from its own folder, so it sits in a folder of the WebApi's;
    /// null: &lt;WebApi folder&gt;/Updater/SierraCloudPdvUpdater.exe.
    /// </summary>
    public static string? UpdaterFile { get; set; }

    public Task<string> CheckUpdate(bool force = false, bool startup = false)
    {
        var webApiFolder = Path.GetDirectoryName(Program.AppSettingsFile)!;
        var updates = new DirectoryInfo(Path.Combine(Program.Configuration["RootDataPath"]!, "Updates"));
        var installer = updates.Exists ? updates.GetFiles("*.exe").OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault() : null;
        var webApi = new FileInfo(Path.Combine(webApiFolder, "SolviRo.exe"));
        if (installer == null || !force && webApi.Exists && installer.LastWriteTimeUtc <= webApi.LastWriteTimeUtc)
            return Task.FromResult("La WebApi está actualizada.");

        var updater = UpdaterFile ?? Path.Combine(webApiFolder, "Updater", "SierraCloudPdvUpdater.exe");
        Process.Start(new ProcessStartInfo(updater, $"/p:SolviRo \"/i:{installer.FullName}\"") { WorkingDirectory = Path.GetDirectoryName(updater), UseShellExecute = false });
        return Task.FromResult($"Instalando {installer.Name} con el actualizador.");
    }
}
