/*
 * Runs as a one-shot updater that parses slash-prefixed arguments, reads RootDataPath and
 * ServiceName from appsettings.json in the parent of the working directory, and sets up Serilog
 * before anything is logged. If any service flag is set, exactly one ServiceManager action runs
 * and control jumps to the closing log lines. Otherwise it tries to kill each process with the
 * given name and starts the given file, waiting for it to exit. The version and date from
 * BuildVersion appear in the opening and closing banners, and the log is flushed last.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Events;
using Serilog.Exceptions;
using Serilog.Expressions;
using Serilog.Sinks.Async;
using Serilog.Templates.Themes;
using SerilogTracing.Expressions;
using System.Diagnostics;

namespace Sierra_Cloud_Pdv_Updater;

#pragma warning disable CS8600, CS8603, CS8604, CA1416 // Dereference of a possibly null reference.
internal class Program
{
    private static async Task Main(string[] args)
    {
        //evaluate args
        string filePath = string.Empty;
        string arguments = string.Empty;
        string process = string.Empty;

        //Service options
        string serviceName = string.Empty;

        bool installService = false;
        bool startService = false;
        bool stopService = false;
        bool removeService = false;

        if (args.Length > 0)
        {
            // Each argument is matched by prefix, so a later /i:, /a: or /p: overwrites an earlier
            // one, "/installer" would also set installService, and unknown arguments are ignored.
            foreach (string arg in args)
            {
                if (arg.StartsWith("/i:"))
                {
                    filePath = arg.Replace("/i:", "");
                }
                else if (arg.StartsWith("/a:"))
                {
                    arguments = arg.Replace("/a:", "");
                }
                else if (arg.StartsWith("/p:"))
                {
                    process = arg.Replace("/p:", "");
                }
                else if (arg.StartsWith("/install"))
                {
                    installService = true;
                }
                else if (arg.StartsWith("/start"))
                {
                    startService = true;
                }
                else if (arg.StartsWith("/stop"))
                {
                    stopService = true;
                }
                else if (arg.StartsWith("/remove"))
                {
                    removeService = true;
                }
            }
        }

        // Always yields two '|'-separated parts, so the [0] and [1] lookups in both banners stay
        // in range.
        string versionData = new BuildVersion().GetBuildVersionData();

        //loads initial configurations and prepare logger.
        string rootDocsPath = @"C:\SierraDocs\WebApi_Cloud_Pdv";

        string currentDirectory = Directory.GetCurrentDirectory();

        // The configuration file and SolviRo.exe are both looked for one folder above the working
        // directory, not the executable's folder, so the result depends on where the updater is
        // launched from.
        string path = Path.Combine(currentDirectory!, "..");
        string configPath = Path.Combine(path, "appsettings.json");
        configPath = Path.GetFullPath(configPath);

        try
        {
            // optional: true lets a missing file fall through to the defaults, but a malformed
            // file throws and the app exits with code 1 before any logger is set up, so that
            // failure leaves no log.
            var config = new ConfigurationBuilder()
            .SetBasePath(Directory.GetCurrentDirectory())
            .AddJsonFile(configPath, optional: true, reloadOnChange: true)
            .Build();

            // Missing keys fall back to these defaults; the log folder below is built from
            // RootDataPath.
            rootDocsPath = config["RootDataPath"] ?? @"C:\SierraDocs\WebApi_Cloud_Pdv\";
            serviceName = config["ServiceName"] ?? "WebApiCloudPdv";
        }
        catch
        {
            Environment.Exit(1); // Exit the application with a non-zero exit code
        }

        // Verbose is the global floor, with framework namespaces raised to Warning or Error. Three
        // sinks receive events: the console, updater_error_ for Warning and above, and updater_
        // for everything. Both files roll daily or at 10 MB, keep at most 28 files and 14 days,
        // allow shared writes across processes, and buffer up to 100 events asynchronously.
        Log.Logger = new LoggerConfiguration()
        .MinimumLevel.Verbose()
        .MinimumLevel.Override("Microsoft.AspNetCore", LogEventLevel.Warning)
        .MinimumLevel.Override("Microsoft.Hosting.Lifetime", LogEventLevel.Warning)
        .MinimumLevel.Override("Microsoft.Extensions.Hosting", LogEventLevel.Warning)
        .MinimumLevel.Override("Quartz", LogEventLevel.Warning)
        .MinimumLevel.Override("Quartz.Core.QuartzSchedulerThread", LogEventLevel.Warning)
        .MinimumLevel.Override("Quartz.Core.JobRunShell", LogEventLevel.Warning)
        .MinimumLevel.Override("Microsoft.Extensions.Diagnostics", LogEventLevel.Warning)
        .MinimumLevel.Override("Hangfire", LogEventLevel.Warning)
        .MinimumLevel.Override("Microsoft.EntityFrameworkCore", LogEventLevel.Error)
        .MinimumLevel.Override("HealthChecks.UI", LogEventLevel.Warning)
        .MinimumLevel.Override("System.Net.Http.HttpClient.health-checks", LogEventLevel.Warning)
        .MinimumLevel.Override("Microsoft.Extensions.Http.DefaultHttpClientFactory", LogEventLevel.Warning)
        .Enrich.FromLogContext()
        .Enrich.WithExceptionDetails()
        .Enrich.WithProperty("Application", typeof(Program).Assembly.GetName().Name /* current project name */)
        .WriteTo.Logger(l => l.WriteTo.Console(Formatters.CreateConsoleTextFormatter(TemplateTheme.Code)))
        .WriteTo.Logger(l => l.WriteTo.Async(a => a.File(Path.Combine(rootDocsPath, "Logs", "updater_error_.log"), shared: true, restrictedToMinimumLevel: LogEventLevel.Warning, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}", fileSizeLimitBytes: 10_000_000, rollingInterval: RollingInterval.Day, rollOnFileSizeLimit: true, retainedFileCountLimit: 28, retainedFileTimeLimit: TimeSpan.FromDays(14))
        , bufferSize: 100))
        .WriteTo.Logger(l => l.WriteTo.Async(a => a.File(Path.Combine(rootDocsPath, "Logs", "updater_.log"), shared: true, restrictedToMinimumLevel: LogEventLevel.Verbose, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}", fileSizeLimitBytes: 10_000_000, rollingInterval: RollingInterval.Day, rollOnFileSizeLimit: true, retainedFileCountLimit: 28, retainedFileTimeLimit: TimeSpan.FromDays(14))
        , bufferSize: 100))
        .CreateLogger();

        // AddSerilog without an argument routes to the static Log.Logger, so that logger must be
        // assigned above before anything is logged through this factory.
        using var factory = LoggerFactory.Create(logging =>
            logging.AddSerilog());

        var logger = factory.CreateLogger<Program>();
        string appName = System.IO.Path.GetFileNameWithoutExtension(Environment.ProcessPath);

        // starting app
        logger.LogInformation("////===-===-=== Starting {AppName} v{Version} {BuildDate} ===-===-===\\\\\\\\", appName, versionData.Split('|')[0], versionData.Split('|')[1]);

        logger.LogInformation("Application Updater App has started.");

        logger.LogInformation("Runtime Arguments: {args}", string.Join(" ", args));

        // Used only as the binpath when installing the service.
        string filePathWebApp = Path.Combine(Directory.GetCurrentDirectory(), "..", "SolviRo.exe");
        filePathWebApp = Path.GetFullPath(filePathWebApp);

        // The service branches below are checked in the order install, start, stop, remove, and
        // each ends with goto Termino, so only the first flag set runs; "/stop /start" runs start
        // and skips the stop as well as the kill and launch steps.
        ServiceManager sm = new ServiceManager(factory.CreateLogger<ServiceManager>());

        //
        // Service Options
        //
        #region Service
        if (installService)
        {
            try
            {
                logger.LogInformation("Installing service {servicename}.", serviceName);
                // Install throws when sc.exe reports a failure, so Start then does not run.
                sm.Install(serviceName, filePathWebApp, false);

                logger.LogInformation("Starting service {servicename}.", serviceName);
                sm.Start(serviceName, false);
            }
            catch (Exception ex)
            {
                // Any failure is logged here and the updater still reaches the closing lines, so
                // the exit code stays 0.
                logger.LogError(ex, "Error on Service Install {serviceName} - {exMessage}", serviceName, ex.Message);
            }
            goto Termino;
        }
        if (startService)
        {
            try
            {
                logger.LogInformation("Starting service {servicename}.", serviceName);
                sm.Start(serviceName, false);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error on Service Start {serviceName} - {exMessage}", serviceName, ex.Message);
            }
            goto Termino;
        }
        if (stopService)
        {
            try
            {
                logger.LogInformation("Stopping service {servicename}.", serviceName);
                // Stop does not throw on a failure code, so this catch only sees exceptions raised
                // while running sc.exe, such as a failure to launch it.
                sm.Stop(serviceName, false);
            }
            catch (Exception ex)
            {

                logger.LogError(ex, "Error on Service Stop {serviceName} - {exMessage}", serviceName, ex.Message);
            }
            goto Termino;
        }
        if (removeService)
        {
            try
            {
                logger.LogInformation("Removing service {servicename}.", serviceName);
                sm.Remove(serviceName, false);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error on Service Remove {serviceName} - {exMessage}", serviceName, ex.Message);
            }
            goto Termino;
        }
        #endregion

        // Joins only the non-empty parts: /i:C:\App\x.exe /p:x gives "filePath: C:\App\x.exe,
        // process: x", and with none of the three the text is empty and nothing is logged.
        string message = string.Join(", ", new[] {
            !string.IsNullOrWhiteSpace(filePath) ? $"filePath: {filePath}" : string.Empty,
            !string.IsNullOrWhiteSpace(arguments) ? $"arguments: {arguments}" : string.Empty,
            !string.IsNullOrWhiteSpace(process) ? $"process: {process}" : string.Empty }
            .Where(msg => !string.IsNullOrWhiteSpace(msg)));

        if (!string.IsNullOrWhiteSpace(message))
        {
            logger.LogInformation("Extracted variables from arguments:");
            logger.LogInformation(message);
        }

        logger.LogInformation("500ms Delay...");
        await Task.Delay(500);
        logger.LogInformation("Continue execution...");

        //Process execution.
        var startInfo = new ProcessStartInfo
        {
            FileName = filePath,
            WorkingDirectory = Path.GetDirectoryName(filePath),
            Arguments = arguments,
            UseShellExecute = true,
            Verb = OperatingSystem.IsWindows() ? "runas" : string.Empty,
            WindowStyle = ProcessWindowStyle.Minimized
        };

        //Kill Process
        if (!string.IsNullOrWhiteSpace(process))
        {
            // GetProcessesByName matches the process name without its .exe extension, so
            // /p:SolviRo matches SolviRo.exe; when nothing matches, the loop ends without a log
            // line.
            var processes = Process.GetProcessesByName(process);

            foreach (var instance in processes)
            {
                try
                {
                    logger.LogInformation("Killing {process}", instance.ProcessName);

                    // Each kill waits up to 2 seconds for the exit; a failure on one instance is
                    // logged and the loop moves on, so the launch below still runs even if an old
                    // instance survives.
                    instance.Kill();
                    instance.WaitForExit(2000);
                }
                catch (Exception ex)
                {

                    logger.LogError(ex, "Error Killing {instance} - {exMessage}", instance.ProcessName, ex.Message);
                }
            }
        }
        else
        {
            logger.LogInformation("No Process to kill in process");
        }

        //Start App
        if (!string.IsNullOrWhiteSpace(filePath))
        {
            try
            {
                // UseShellExecute with "runas" asks for elevation on Windows (other systems have no
                // such verb and start it as is), and a declined prompt throws and is logged. Start can return null, which skips the wait. Otherwise the
                // updater blocks until the launched program exits, and only then logs "Started".
                logger.LogInformation("Starting {startApp} with arguments: {arguments} on working dir: {workingDir}, verb: {verb}", startInfo.FileName, startInfo.Arguments, startInfo.WorkingDirectory, startInfo.Verb);
                (Process.Start(startInfo))?.WaitForExit();

                logger.LogInformation("Started {startApp}", startInfo.FileName);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error Starting {startInfo} - {exMessage}", startInfo.FileName, ex.Message);
            }
        }
        else
        {
            logger.LogInformation("No Starting App in filePath");
        }

        // Every service branch jumps here, past the kill and launch steps; the closing banner
        // repeats the version and date from the start.
        Termino:
        logger.LogInformation("Closing Updater App.");
        logger.LogInformation("////===-===-=== Closing {AppName} v{Version} {BuildDate} ===-===-===\\\\\\\\", appName, versionData.Split('|')[0], versionData.Split('|')[1]);
        // Flushing is needed because both file sinks buffer asynchronously; events still queued
        // would otherwise be lost when the process ends.
        await Log.CloseAndFlushAsync();
    }

}
#pragma warning restore CS8600, CS8603, CS8604, CA1416 // Dereference of a possibly null reference.
