/*
 * Wraps the Windows sc.exe tool for the four service actions Program uses: create, start, stop and
 * delete. Each method builds the command through ArgumentList, redirects both output streams,
 * reads them to the end, waits for exit, then logs a closing line. The optional closes flag then
 * ends the whole process with exit code 0. Program always passes false, so control returns to its
 * catch and closing lines.
 */
using System;
using System.Linq;
using System.Diagnostics;
using Microsoft.Extensions.Logging;

namespace Sierra_Cloud_Pdv_Updater;

/// <summary>
/// Runs sc.exe synchronously for each service action, logs anything it writes to stderr and,
/// except for stop, throws when it exits with a failure code.
/// </summary>
public class ServiceManager
{
    private readonly ILogger<ServiceManager> _logger;

    public ServiceManager(ILogger<ServiceManager> logger)
    {
        _logger = logger;
    }

    public void Install(string name, string binpath, bool closes = false)
    {
        using (var process = new Process())
        {
            process.StartInfo.FileName = "sc.exe";

            // ArgumentList passes each element as its own token, giving sc.exe its required
            // "binpath= value" form with a space after the equals sign, and quoting binpath or the
            // display name when they contain spaces. start= delayed-auto registers the service to
            // start automatically after boot with a delay.
            foreach (string argument in new[] { "create", name, "binpath=", binpath, "start=", "delayed-auto", "DisplayName=", "Sierra Cloud Pdv Api" })
            {
                process.StartInfo.ArgumentList.Add(argument);
            }
            process.StartInfo.Verb = "runas";

            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;

            // The logged arguments are joined with plain spaces, so a binpath with spaces appears
            // unquoted in the log even though it is passed quoted.
            _logger.LogInformation("Service Create Arguments: {arguments}", string.Join(" ", process.StartInfo.ArgumentList));
            process.Start();

            // Stdout is read to its end, then stderr, and only then WaitForExit runs, so ExitCode
            // is read after sc.exe has finished.
            string output = process.StandardOutput.ReadToEnd();
            string errors = process.StandardError.ReadToEnd();

            process.WaitForExit();

            // Stderr text is logged as an error. A nonzero exit code is logged with stdout and
            // thrown, so the success message below is only logged when sc.exe succeeded.
            if (!string.IsNullOrEmpty(errors))
            {
                _logger.LogCritical($"Error: " + errors);
            }

            if (process.ExitCode != 0)
            {
                _logger.LogCritical("Error: " + output);
                throw new InvalidOperationException($"sc.exe create exited with code {process.ExitCode}.");
            }
        }

        _logger.LogInformation("Service Registered.");

        if (closes)
        {
            // Environment.Exit ends the process at once, skipping the caller's remaining code,
            // including Program's final CloseAndFlushAsync.
            Environment.Exit(0);
        }
    }

    public void Start(string name, bool closes = false)
    {
        using (var process = new Process())
        {
            process.StartInfo.FileName = "sc.exe";
            process.StartInfo.ArgumentList.Add("start");
            process.StartInfo.ArgumentList.Add(name);
            process.StartInfo.Verb = "runas";

            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;

            process.Start();

            string output = process.StandardOutput.ReadToEnd();
            string errors = process.StandardError.ReadToEnd();

            process.WaitForExit();

            if (!string.IsNullOrEmpty(errors))
            {
                _logger.LogCritical($"Error: " + errors);
            }

            // Same check as Install: a failure code is logged with stdout and thrown to Program's
            // catch, so "Service Started." is logged only after exit code 0.
            if (process.ExitCode != 0)
            {
                _logger.LogCritical("Error: " + output);
                throw new InvalidOperationException($"sc.exe start exited with code {process.ExitCode}.");
            }
        }

        _logger.LogInformation("Service Started.");

        if (closes)
        {
            Environment.Exit(0);
        }
    }

    /// <summary>
    /// Same pattern as Install, sending "stop" and the service name. A failure code is not thrown,
    /// since a restart stops a service that may not be running.
    /// </summary>
    public void Stop(string name, bool closes = false)
    {
        using (var process = new Process())
        {
            process.StartInfo.FileName = "sc.exe";
            process.StartInfo.ArgumentList.Add("stop");
            process.StartInfo.ArgumentList.Add(name);
            process.StartInfo.Verb = "runas";

            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;

            process.Start();

            string output = process.StandardOutput.ReadToEnd();
            string errors = process.StandardError.ReadToEnd();

            process.WaitForExit();

            if (!string.IsNullOrEmpty(errors))
            {
                _logger.LogCritical($"Error: " + errors);
            }
        }

        // Logged whatever the exit code, so this line also appears when sc.exe failed to stop the
        // service.
        _logger.LogInformation("Service Stopped.");

        if (closes)
        {
            Environment.Exit(0);
        }
    }

    public void Remove(string name, bool closes = false)
    {
        using (var process = new Process())
        {
            process.StartInfo.FileName = "sc.exe";
            // delete takes only the service name; as in Install, a failure code is logged with
            // stdout and thrown, so "Service Deleted." appears only after exit code 0.
            process.StartInfo.ArgumentList.Add("delete");
            process.StartInfo.ArgumentList.Add(name);
            process.StartInfo.Verb = "runas";

            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;

            process.Start();

            string output = process.StandardOutput.ReadToEnd();
            string errors = process.StandardError.ReadToEnd();

            process.WaitForExit();

            if (!string.IsNullOrEmpty(errors))
            {
                _logger.LogCritical($"Error: " + errors);
            }

            if (process.ExitCode != 0)
            {
                _logger.LogCritical("Error: " + output);
                throw new InvalidOperationException($"sc.exe delete exited with code {process.ExitCode}.");
            }
        }

        _logger.LogInformation("Service Deleted.");

        if (closes)
        {
            Environment.Exit(0);
        }
    }
}
