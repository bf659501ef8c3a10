/*
 * Starts everything 002 talks to and answers its dialogs. The constructor puts the sc script
 * folder first on this process's PATH and writes the sample seed plus extra rows to a temp seed
 * file. It then starts the SQL server dll on a free port and waits until it prints that it is
 * listening; every stdout and stderr line goes to sqlLog. A WinForms timer created on the UI
 * thread then polls the open forms every 50 ms. WriteSettings writes the settings file and
 * rebuilds Program.Configuration, so it must run before code that reads that configuration.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using SyneDor;

namespace WinForms.Tests;

/// <summary>
/// What 002 reaches, on this machine: the SQL Server stand-in (free port, temp data folder, the sample seed plus the
/// rows below), one HTTP listener standing for both the WebApi and the statistics backend, and the sc.exe stand-in
/// (on PATH, its registry in the temp folder). A watcher on the UI thread answers every message box with Yes/OK,
/// keeping its text in Messages, and every input box with the next of Inputs.
/// </summary>
public sealed class SyneDorFixture : IDisposable
{
    // Appended to the sample seed; the tables the tests count are made here.
    private const string Seed = @"
-- database: BdSeg
DROP TABLE IF EXISTS SegAnos;
CREATE TABLE SegAnos (SegAnos_Clave VARCHAR(4), SegAnos_VectorAnos VARCHAR(100));
INSERT INTO SegAnos VALUES ('0001', '2018201920202021202220232024202520262027202820292030203120322033');
-- database: BDPdv_Ventas
DROP TABLE IF EXISTS data;
DROP TABLE IF EXISTS pdvcta;
DROP VIEW IF EXISTS vwCdxFecVta;
DELETE FROM salestotals;
CREATE TABLE data (data_id INT, data_salesdate DATETIME, data_createdon DATETIME, data_lastupdatedon DATETIME);
INSERT INTO data VALUES (1, '2026-01-10', '2026-01-11 02:00:00', '2026-01-11 02:00:00'), (2, '2026-01-11', '2026-01-12 02:00:00', '2026-01-12 02:00:00');
INSERT INTO salestotals (salestotals_fechaventa, salestotals_status, salestotals_subtotal) VALUES ('2026-01-10', 1, 100);
CREATE TABLE pdvcta (pdvcta_fol BIGINT, pdvcta_fechaventa DATETIME, pdvcta_con INT, pdvcta_cta INT, pdvcta_loc VARCHAR(2), pdvcta_pos VARCHAR(2),
    pdvcta_abr VARCHAR(10), pdvcta_caj VARCHAR(10), pdvcta_tip INT, pdvcta_cli VARCHAR(10), pdvcta_p93 DECIMAL(18,4), pdvcta_uploaddate DATETIME,
    pdvcta_subcalc DECIMAL(18,4), pdvcta_ivacalc DECIMAL(18,4), pdvcta_iepscalc DECIMAL(18,4), pdvcta_dsccalc DECIMAL(18,4));
INSERT INTO pdvcta (pdvcta_fol, pdvcta_fechaventa, pdvcta_con, pdvcta_cta, pdvcta_pos, pdvcta_tip, pdvcta_p93) VALUES
    (5, '2026-01-10', 1, 101, '01', 1, 0), (6, '2026-01-10', 2, 102, '01', 1, 0), (6, '2026-01-11', 3, 103, '01', 2, 0), (8, '2026-01-11', 4, 104, '02', 1, 0);
-- The numbers table the web API's start-up fills (1..n).
DROP TABLE IF EXISTS Numeros;
CREATE TABLE Numeros (Numero BIGINT PRIMARY KEY);
WITH RECURSIVE n(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM n WHERE x < 100) INSERT INTO Numeros SELECT x FROM n;
CREATE TABLE vwCdxFecVta (aPtr INT, aVod CHAR(1), aFecVta DATETIME, aSubCalc DECIMAL(18,4), aIvaCalc DECIMAL(18,4), aIepsCalc DECIMAL(18,4), adscCalc DECIMAL(18,4));
INSERT INTO vwCdxFecVta VALUES (1, ' ', '2026-01-10', 50, 8, 0, 0), (1, ' ', '2026-01-10', 25, 4, 0, 0), (1, 'V', '2026-01-10', 99, 9, 0, 0);
";
    /// <summary>
    /// Found once per process by walking up from the base directory to the folder that holds
    /// Enterprise.sln.
    /// </summary>
    public static readonly string Root = FindRoot();
    /// <summary>
    /// A unique temp folder for each fixture. It holds the settings, the data root, the seed, the
    /// SQL data and the sc registry.
    /// </summary>
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "synedor-" + Guid.NewGuid().ToString("N"));
    public readonly int SqlPort = FreePort();
    public readonly FakeApi Web = new FakeApi();
    public readonly List<string> Messages = new List<string>();
    /// <summary>
    /// Each visible input box consumes one queued entry, in order. While the queue is empty, input
    /// boxes are left open.
    /// </summary>
    public readonly Queue<string> Inputs = new Queue<string>();
    private readonly List<string> sqlLog = new List<string>();
    private readonly Process sql;
    private readonly System.Windows.Forms.Timer watcher;

    public string SettingsFile => Path.Combine(Dir, "webapi", "appsettings.json");
    public string DataPath => Path.Combine(Dir, "root");
    public string ServerConnectionString => $"Server=127.0.0.1,{SqlPort};uid=sa;pwd=x;Encrypt=False;TrustServerCertificate=True;";

    public SyneDorFixture()
    {
        Directory.CreateDirectory(Path.Combine(DataPath, "data"));
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
        // Set on this process, so child processes it starts inherit the sc folder at the front of
        // PATH and the registry location.
        Environment.SetEnvironmentVariable("PATH", Path.Combine(Root, "stubs", "sc") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        Environment.SetEnvironmentVariable("SC_REGISTRY", Path.Combine(Dir, "sc-services"));

        string seed = Path.Combine(Dir, "seed.sql");
        // The extra rows run after the sample seed, so their DROP and DELETE statements reset
        // tables the sample already created.
        File.WriteAllText(seed, File.ReadAllText(Path.Combine(Root, "stubs", "SqlServerStandIn", "seed.sql")) + Seed);
        // Uses the SQL server project's build output directly, at the path Output gives.
        string standIn = Path.Combine(Output(Path.Combine(Root, "stubs", "SqlServerStandIn")), "SqlServerStandIn.dll");
        sql = Process.Start(new ProcessStartInfo("dotnet", $"\"{standIn}\" 127.0.0.1 {SqlPort} \"{Path.Combine(Dir, "sqldata")}\" \"{seed}\"")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
        sql.OutputDataReceived += (s, e) => { if (e.Data != null) lock (sqlLog) sqlLog.Add(e.Data); };
        sql.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (sqlLog) sqlLog.Add(e.Data); };
        sql.BeginOutputReadLine();
        sql.BeginErrorReadLine();
        // Waits up to 60 s for "listening on". On timeout, the exception carries everything
        // printed so far, read with a zero wait.
        if (SqlLog(60, "listening on") == null)
            throw new InvalidOperationException("SQL Server stand-in did not start:\n" + SqlLog(0));

        // The timer is created on the UI thread, where a WinForms timer fires its Tick through
        // that thread's message loop.
        watcher = UiThread.Run(() =>
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) => Answer();
            timer.Start();
            return timer;
        });
    }

    // The output folder of a net10.0 project, as the solution's build leaves it.
    public static string Output(string project) => Path.Combine(project, "bin", "Debug", "net10.0");

    private void Answer()
    {
        // Copied to an array because answering a form closes it and changes OpenForms during the
        // loop.
        foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToArray())
        {
            if (form is InputBoxForm && Inputs.Count > 0)
            {
                // The input box's only TextBox gets the next queued text, and the box closes with
                // OK.
                form.Controls.OfType<TextBox>().Single().Text = Inputs.Dequeue();
                form.DialogResult = DialogResult.OK;
            }
            else if (form.GetType().Name == "MessageBoxForm")
            {
                // The message box type is matched by name and its text is read by reflection from
                // the private field msgbox_text. Caption and text are recorded before the box is
                // closed with Yes.
                Messages.Add(form.Text + ": " + form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form));
                form.DialogResult = DialogResult.Yes;
            }
        }
    }

    /// <summary>The web API's settings as a copy of 006's appsettings.json pointing at the stand-ins; Program reads it.</summary>
    public JObject WriteSettings(Action<JObject> edit = null)
    {
        // Starts from 006's real appsettings.json, so settings not overwritten here keep their
        // values.
        JObject settings = JObject.Parse(File.ReadAllText(Path.Combine(Root, "006_SolviRo", "appsettings.json")));
        settings["ConnectionStrings"] = new JObject { ["MSSqlConnection"] = ServerConnectionString, ["MSSqlOpeConnection"] = ServerConnectionString };
        settings["Authentication"] = new JObject { ["ApiKey"] = "api-key" };
        settings["Ope"] = new JObject { ["OpeLic"] = "0007" };
        settings["Kds"] = new JObject { ["Enabled"] = true };
        settings["RootDataPath"] = DataPath;
        // The same FakeApi serves both as the web API on HttpPort and as the stats backend at
        // StatsBackendUrl.
        settings["HttpPort"] = Web.Port;
        settings["StatsBackendUrl"] = Web.Url;
        settings["StatsBackendApiKey"] = "stats-key";
        settings["ServiceName"] = "SolviRoTest";
        settings["ClientName"] = "Tacos Prueba";
        settings["Client"] = "000042";
        settings["Site"] = "003";
        settings["OrderSalesType"] = "2";
        // The edit runs after the defaults, so a test can override any of them.
        edit?.Invoke(settings);
        File.WriteAllText(SettingsFile, settings.ToString());
        Program.AppSettingsFile = SettingsFile;
        // Rebuilt so that later reads of Program.Configuration see the file just written.
        Program.Configuration = Program.BuildConfiguration();
        return settings;
    }

    /// <summary>What the SQL stand-in printed, once every fragment is there (null after the wait).</summary>
    public string SqlLog(int seconds, params string[] waitFor)
    {
        DateTime end = DateTime.UtcNow.AddSeconds(seconds);
        while (true)
        {
            string text;
            lock (sqlLog) text = string.Join("\n", sqlLog);
            // Returns as soon as every fragment is present; with no fragments, that is at once.
            if (waitFor.All(text.Contains)) return text;
            // After the wait it returns null, except with seconds set to 0, where it returns the
            // text as it stands for error messages.
            if (DateTime.UtcNow > end) return seconds == 0 ? text : null;
            Thread.Sleep(20);
        }
    }

    public void ClearSqlLog() { lock (sqlLog) sqlLog.Clear(); }

    public static int FreePort()
    {
        // Port 0 lets the OS choose a port. The listener is then stopped so the port can be handed
        // to another process.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private static string FindRoot()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "Enterprise.sln"))) dir = Path.GetDirectoryName(dir);
        return dir;
    }

    public void Dispose()
    {
        // The timer is disposed on the UI thread that created it.
        UiThread.Run(() => watcher.Dispose());
        Web.Dispose();
        // Kill without the tree flag ends only the dotnet process it started.
        try { sql.Kill(); sql.WaitForExit(5000); } catch (InvalidOperationException) { }
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}
