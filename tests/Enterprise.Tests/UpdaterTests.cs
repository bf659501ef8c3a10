/*
 * Runs the updater dll as a separate process for each scenario. It checks the process output, an
 * exit code of 0, and the service registry file kept by the sc script on PATH. The constructor
 * lays out a temp root with an empty updater folder as the working directory and an
 * appsettings.json above it. Run launches the process there. Service reads the registry's single
 * line as tab-separated fields. xUnit creates a new instance for each test, so every test starts
 * without a registry file.
 */
using System.Diagnostics;
using Xunit;

namespace Enterprise.Tests;

/// <summary>
/// 003 updater jobs, run as a user runs it: from a folder one level below the web API folder,
/// with the sc.exe stand-in on PATH and its own service registry file.
/// </summary>
public class UpdaterTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("updater").FullName;
    private string Registry => Path.Combine(_root, "services");

    public UpdaterTests()
    {
        Directory.CreateDirectory(Path.Combine(_root, "updater"));
        // ServiceName supplies TestSvc, the name every registry check expects. RootDataPath/data
        // is where the updater's log file is looked for.
        File.WriteAllText(Path.Combine(_root, "appsettings.json"),
            $$"""{ "RootDataPath": "{{Path.Combine(_root, "data")}}", "ServiceName": "TestSvc" }""");
    }

    public void Dispose() => Directory.Delete(_root, true);

    internal static string RepoRoot()
    {
        // Walks up from the build output to the folder that holds Enterprise.sln.
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "Enterprise.sln"))) dir = dir.Parent!;
        return dir.FullName;
    }

    private string Run(params string[] args)
    {
        var psi = new ProcessStartInfo("dotnet") { WorkingDirectory = Path.Combine(_root, "updater"), RedirectStandardOutput = true };
        psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "SierraCloudPdvUpdater.dll"));
        foreach (var a in args) psi.ArgumentList.Add(a);
        // The sc script folder goes first on PATH so it is found before any other sc. SC_REGISTRY
        // names the file that script keeps.
        psi.Environment["PATH"] = Path.Combine(RepoRoot(), "stubs", "sc") + ":" + Environment.GetEnvironmentVariable("PATH");
        psi.Environment["SC_REGISTRY"] = Registry;
        using var p = Process.Start(psi)!;
        // Output is read to the end before WaitForExit so that a full pipe cannot block the child
        // process.
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        Assert.Equal(0, p.ExitCode);
        return output;
    }

    /// <summary>
    /// The registry holds one line whose fields are name, state, start type, display name and
    /// executable path, in the order the install test reads them.
    /// </summary>
    private string[] Service() => File.ReadAllText(Registry).TrimEnd('\n').Split('\t');

    [Fact]
    public void Install_registers_the_web_api_and_starts_it_and_logs_to_file()
    {
        string output = Run("/install");

        Assert.Contains("Service Registered.", output);
        // The registered executable sits beside appsettings.json, one folder above the updater's
        // working directory.
        Assert.Equal(["TestSvc", "RUNNING", "delayed-auto", "Sierra Cloud Pdv Api", Path.Combine(_root, "SolviRo.exe")], Service());
        // Single requires exactly one updater log under data/Logs.
        string log = Directory.GetFiles(Path.Combine(_root, "data", "Logs"), "updater_2*.log").Single();
        Assert.Contains("Closing Updater App.", File.ReadAllText(log));
    }

    [Fact]
    public void Install_of_a_registered_service_fails_and_does_not_start_it()
    {
        // The service is registered and then stopped, so the failed second install is seen to
        // leave it STOPPED.
        Run("/install");
        Run("/stop");

        string output = Run("/install");

        Assert.Contains("Error on Service Install TestSvc", output);
        Assert.DoesNotContain("Service Registered.", output);
        Assert.Equal("STOPPED", Service()[1]);
    }

    [Fact]
    public void Stop_start_and_remove_act_on_the_registered_service()
    {
        Run("/install");

        Run("/stop");
        Assert.Equal("STOPPED", Service()[1]);
        Run("/start");
        Assert.Equal("RUNNING", Service()[1]);
        Run("/remove");
        Assert.Equal("", File.ReadAllText(Registry));
    }

    [Fact]
    public void Only_the_first_service_action_runs_and_kill_is_skipped()
    {
        string output = Run("/remove", "/start", "/p:nothing");

        Assert.Contains("Starting service TestSvc.", output);
        Assert.DoesNotContain("Removing service", output);
        Assert.DoesNotContain("No Process to kill", output);
    }

    [Fact]
    public void Kill_ends_every_process_of_that_name()
    {
        // Copying sleep under a unique name means killing by that name reaches only this process.
        // The 60-second sleep keeps it alive while the updater runs.
        string sleeper = Path.Combine(_root, "a003sleeper");
        File.Copy("/bin/sleep", sleeper);
        File.SetUnixFileMode(sleeper, UnixFileMode.UserRead | UnixFileMode.UserExecute);
        using var p = Process.Start(sleeper, "60");

        string output = Run("/p:a003sleeper");

        Assert.Contains("Killing a003sleeper", output);
        // The kill shows as the copy exiting well before its 60 seconds.
        Assert.True(p.WaitForExit(5000));
    }

    [Fact]
    public void Launch_starts_the_program_with_its_arguments_and_waits()
    {
        string script = Path.Combine(_root, "setup.sh");
        // The script writes its arguments to launched.txt in its own working directory. The file
        // is found in the temp root, next to the script.
        File.WriteAllText(script, "#!/bin/sh\necho \"$@\" > launched.txt\n");
        File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

        string output = Run($"/i:{script}", "/a:--silent now");

        Assert.Contains($"Started {script}", output);
        Assert.Equal("--silent now\n", File.ReadAllText(Path.Combine(_root, "launched.txt")));
    }
}
