using System.Diagnostics;

namespace SyneDor.utils;

/// <summary>
/// Update check of the WebApi ("Buscar Actualizaciones"): the newest installer (*.exe) in &lt;RootDataPath&gt;/Updates,
/// when it is newer than the WebApi's program file or when forced, is installed by the 003 updater, which stops the
/// running WebApi (/p:SolviRo) and runs the installer (/i:).
/// </summary>
public class UpdateApp
{
    // The program files of the WebApi and of the 003 updater: .exe on Windows, no extension elsewhere.
    private static readonly string Exe = Environment.OSVersion.Platform == PlatformID.Win32NT ? ".exe" : "";

    public Task<string> CheckUpdate(bool force = false, bool startup = false)
    {
        var webApiFolder = Path.GetDirectoryName(Program.AppSettingsFile)!;
        var updates = new DirectoryInfo(Path.Combine(Program.Configuration["RootDataPath"]!, "Updates"));
        var installer = updates.Exists ? updates.GetFiles("*.exe").OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault() : null;
        var webApi = new FileInfo(Path.Combine(webApiFolder, "SolviRo" + Exe));
        if (installer == null || !force && webApi.Exists && installer.LastWriteTimeUtc <= webApi.LastWriteTimeUtc)
            return Task.FromResult("La WebApi está actualizada.");

        // The build places the 003 updater there; it reads ../appsettings.json from its own folder.
        var updater = Path.Combine(webApiFolder, "Updater", "SierraCloudPdvUpdater" + Exe);
        Process.Start(new ProcessStartInfo(updater, $"/p:SolviRo \"/i:{installer.FullName}\"") { WorkingDirectory = Path.GetDirectoryName(updater), UseShellExecute = false });
        return Task.FromResult($"Instalando {installer.Name} con el actualizador.");
    }
}
