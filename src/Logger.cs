using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Launcher;

/// <summary>
/// Appends time-stamped lines to the program's log file in the log folder that the context names.
/// </summary>
public static class Logger
{
    private static readonly object sync = new object();

    public static void Log(string message)
    {
        Log(message, AppContext.Current2?.GetLogPath() ?? AddonManager.GetDataRoot(), false);
    }

    /// <summary>
    /// With debugOutput the line also goes to the debugger's trace; with showToast it is shown as
    /// a notification too.
    /// </summary>
    public static void Log(string message, bool debugOutput, bool showToast)
    {
        Log(message);
        if (debugOutput)
        {
            Trace.WriteLine(message);
        }
        if (showToast)
        {
            ToastNotifier.ShowToast(AddonManager.AssemblyName, message, false);
        }
    }

    public static void Log(string message, string folder, bool showToast)
    {
        string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + message + Environment.NewLine;
        try
        {
            lock (sync)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, AddonManager.GetLogFileName()), line);
            }
        }
        catch (IOException)
        {
            // A locked or missing log file never stops the caller.
        }
        catch (UnauthorizedAccessException)
        {
        }
        if (showToast)
        {
            ToastNotifier.ShowToast(AddonManager.AssemblyName, message, false);
        }
    }
}
