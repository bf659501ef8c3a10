/*
 * Reads the running executable's file version and last write time. GetBuildVersionText builds a
 * banner ending with the installation kind and environment. GetBuildVersionData returns
 * "version|date", which Program splits on '|' for its start and close log lines. Both compute the
 * date the same way, in the Pacific Standard Time zone, and swallow every exception.
 */
using System.Diagnostics;

namespace Sierra_Cloud_Pdv_Updater;

#pragma warning disable CS8600, CS8601, CS8602, CS8603, CS8604 // Dereference of a possibly null reference.

public class BuildVersion
{
    public string GetBuildVersionText(bool inDocker, string environment)
    {
        string VersionString = string.Empty;

        try
        {
            if (Environment.ProcessPath != null)
            {
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(Environment.ProcessPath);
                string version = info.FileVersion;
                string vFile = Environment.ProcessPath;

                string buildYear = info.FileBuildPart.ToString();
                // Substring(2, 3) needs a build part of at least five digits; a build part of 123
                // throws, and the catch then returns an empty string without even the System line.
                int Revision = Convert.ToInt32(buildYear.Substring(2, 3));
                int Year = Convert.ToInt32(buildYear.Substring(0, 2));
                DateTime fileDate = Convert.ToDateTime("1/1/" + Year.ToString());

                string time = File.GetLastWriteTime(vFile).ToLongTimeString();
                string day = File.GetLastWriteTime(vFile).ToShortDateString();
                DateTime dateTime = DateTime.Parse(time);
                DateTime dUniversal = dateTime.ToUniversalTime();
                day = File.GetLastWriteTimeUtc(vFile).ToShortDateString();
                // Joins the UTC write date with the UTC time of day, whose milliseconds are lost
                // in the long time string, then converts to the Pacific zone: 17:30:12 UTC becomes
                // 09:30:12 while that zone is eight hours behind. The zone is looked up by its
                // Windows id, and a failed lookup throws into the catch.
                day = TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime(day) + new TimeSpan(0, dUniversal.Hour, dUniversal.Minute, dUniversal.Second, dUniversal.Millisecond), TimeZoneInfo.FindSystemTimeZoneById("Pacific Standard Time")).ToString("yyyy/MM/dd HH:mm:ss");

                VersionString = Environment.NewLine + Environment.NewLine + "Api version: " + version + "     Build Date: " + day;
            }

            string additional_info = Environment.NewLine + Environment.NewLine + "System: Native installation, ";
            if (inDocker)
            {
                additional_info = Environment.NewLine + Environment.NewLine + "System: Composed installation, ";
            }

            // Appended even when ProcessPath is null, giving for example "System: Native
            // installation,  Production environment." with two spaces after the comma.
            VersionString = VersionString + additional_info + " " + environment + " environment.";

        }
        catch
        {
            //ignore
        }

        return VersionString;
    }
    public string GetBuildVersionData()
    {
        string VersionString = string.Empty;

        try
        {
            if (Environment.ProcessPath != null)
            {
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(Environment.ProcessPath);
                string version = info.FileVersion;
                string vFile = Environment.ProcessPath;

                string buildYear = info.FileBuildPart.ToString();
                int Revision = Convert.ToInt32(buildYear.Substring(2, 3));
                int Year = Convert.ToInt32(buildYear.Substring(0, 2));
                DateTime fileDate = Convert.ToDateTime("1/1/" + Year.ToString());

                string time = File.GetLastWriteTime(vFile).ToLongTimeString();
                string day = File.GetLastWriteTime(vFile).ToShortDateString();
                DateTime dateTime = DateTime.Parse(time);
                DateTime dUniversal = dateTime.ToUniversalTime();
                day = File.GetLastWriteTimeUtc(vFile).ToShortDateString();
                string date = TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime(day) + new TimeSpan(0, dUniversal.Hour, dUniversal.Minute, dUniversal.Second, dUniversal.Millisecond), TimeZoneInfo.FindSystemTimeZoneById("Pacific Standard Time")).ToString("yyyy/MM/dd HH:mm:ss");

                return version + "|" + date;
            }
        }
        catch
        {
            //ignore
        }

        // Reached when ProcessPath is null or a step throws; the lone separator keeps index 1
        // valid when Program splits the result.
        return string.Empty + "|" + string.Empty;
    }
}
#pragma warning restore CS8600, CS8601, CS8602, CS8603, CS8604
