using System.Diagnostics;
using ElraTo;
using SolviRo.Interfaces;

namespace SolviRo.Services;

/// <summary>
/// Update check of the WebApi (the "UpdateApp" recurring job, and SyneDor's "Buscar Actualizaciones" does the same):
/// the newest installer (*.exe) in &lt;RootDataPath&gt;/Updates, when it is newer than the WebApi's program file or when forced, is
/// installed by the 003 updater, which stops the running WebApi (/p:SolviRo) and runs the installer (/i:).
/// </summary>
public class UpdateApp(PublicVariables publicVariables, ILogger<UpdateApp> logger) : IUpdateApp
{
    /// <summary>
    /// The 003 updater. It reads ../appsettings.json from its own folder, so it sits in a folder of the WebApi's;
    /// null: &lt;WebApi folder&gt;/Updater/SierraCloudPdvUpdater, where the build places it.
    /// </summary>
    public static string? UpdaterFile { get; set; }

    // The program files of the WebApi and of the updater: .exe on Windows, no extension elsewhere.
    private static readonly string Exe = OperatingSystem.IsWindows() ? ".exe" : "";

    public Task<string> CheckUpdate(bool force = false, bool startup = false)
    {
        var updates = new DirectoryInfo(Path.Combine(publicVariables.RootDataPath ?? AppContext.BaseDirectory, "Updates"));
        var installer = updates.Exists ? updates.GetFiles("*.exe").OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault() : null;
        var webApi = new FileInfo(Path.Combine(AppContext.BaseDirectory, "SolviRo" + Exe));
        if (installer == null || !force && webApi.Exists && installer.LastWriteTimeUtc <= webApi.LastWriteTimeUtc)
            return Task.FromResult("La WebApi está actualizada.");

        var updater = UpdaterFile ?? Path.Combine(AppContext.BaseDirectory, "Updater", "SierraCloudPdvUpdater" + Exe);
        logger.LogInformation("UpdateApp - installing {Installer} with {Updater}", installer.FullName, updater);
        Process.Start(new ProcessStartInfo(updater, $"/p:SolviRo \"/i:{installer.FullName}\"") { WorkingDirectory = Path.GetDirectoryName(updater), UseShellExecute = false });
        return Task.FromResult($"Instalando {installer.Name} con el actualizador.");
    }
}
