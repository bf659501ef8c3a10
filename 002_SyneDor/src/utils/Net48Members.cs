using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

// In 003's namespace, so its linked BuildVersion.cs and ServiceManager.cs see these without a using of their own.
namespace Sierra_Cloud_Pdv_Updater;

/// <summary>
/// The members of .NET (Core) that 003's linked files use and net48 lacks: Environment.ProcessPath (here the
/// running exe, as Mono and .NET Framework start it) and ProcessStartInfo.ArgumentList (each added argument is
/// kept and Arguments rebuilt from them, quoted as sc.exe reads them).
/// </summary>
internal static class Net48Members
{
    private static readonly ConditionalWeakTable<ProcessStartInfo, List<string>> Lists = new();

    extension(Environment)
    {
        public static string? ProcessPath => Assembly.GetEntryAssembly()?.Location;
    }

    extension(ProcessStartInfo startInfo)
    {
        public Collection<string> ArgumentList => new Arguments(startInfo, Lists.GetValue(startInfo, _ => new List<string>()));
    }

    private sealed class Arguments(ProcessStartInfo startInfo, List<string> list) : Collection<string>(list)
    {
        protected override void InsertItem(int index, string item)
        {
            base.InsertItem(index, item);
            startInfo.Arguments = string.Join(" ", this.Select(Quote));
        }

        private static string Quote(string argument) =>
            argument.Length > 0 && argument.IndexOfAny([' ', '\t', '"']) < 0 ? argument : "\"" + argument.Replace("\"", "\\\"") + "\"";
    }
}
