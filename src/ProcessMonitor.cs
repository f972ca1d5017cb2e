using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

/// <summary>
/// Watches a running simulator: while its process lives, the layout file and data folder are
/// checked once per refresh period (the "DataHttpRefreshSeconds" setting) and a change is logged.
/// </summary>
public static class ProcessMonitor
{
    private static TimeSpan defaultTimeout = TimeSpan.FromSeconds(600);

    public static void SetDefaultTimeout(TimeSpan timeout)
    {
        defaultTimeout = timeout;
    }

    /// <summary>
    /// Starts the watch on a background task. With watchLayout the layout file's write time is
    /// followed, with watchData the newest write in the data folder; the task ends when the
    /// process exits.
    /// </summary>
    public static Task StartMonitor(DirectoryInfo installFolder, Process process, FileInfo layoutFile, DirectoryInfo dataFolder, bool watchLayout, bool watchData)
    {
        if (process == null)
        {
            throw new ArgumentNullException(nameof(process));
        }
        Logger.Log("Monitoring " + process.ProcessName + " in " + installFolder?.FullName);
        return Task.Run(() =>
        {
            DateTime layoutTime = LastWrite(layoutFile);
            DateTime dataTime = LastWrite(dataFolder);
            while (!process.HasExited)
            {
                process.WaitForExit((int)Math.Min(defaultTimeout.TotalMilliseconds, int.MaxValue));
                if (watchLayout && LastWrite(layoutFile) != layoutTime)
                {
                    layoutTime = LastWrite(layoutFile);
                    Logger.Log("Layout changed: " + layoutFile.FullName);
                }
                if (watchData && LastWrite(dataFolder) != dataTime)
                {
                    dataTime = LastWrite(dataFolder);
                    Logger.Log("Data changed: " + dataFolder.FullName);
                }
            }
            Logger.Log(process.ProcessName + " exited.");
        });
    }

    private static DateTime LastWrite(FileSystemInfo info)
    {
        if (info == null)
        {
            return DateTime.MinValue;
        }
        info.Refresh();
        return info.Exists ? info.LastWriteTimeUtc : DateTime.MinValue;
    }
}
