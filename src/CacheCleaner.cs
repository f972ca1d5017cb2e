using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using Launcher;
using Microsoft.Win32;

/// <summary>
/// Housekeeping for the program and the simulators: caches and temporary files, drive checks,
/// the forum login and Hoppie code, the desktop context menu, and the per-simulator marker files.
/// </summary>
public static class CacheCleaner
{
    private static readonly HttpClient httpClient = new HttpClient();

    private const string ContextMenuRoot = @"Software\Classes\DesktopBackground\Shell\";

    private const string SystemContextMenuRoot = @"SOFTWARE\Classes\DesktopBackground\Shell\";

    /// <summary>Deletes the program's Temp folder contents except the log folder.</summary>
    public static void CleanCache()
    {
        DirectoryInfo temp = new DirectoryInfo(Path.Combine(AddonManager.GetDataRoot(), "Temp"));
        if (!temp.Exists)
        {
            return;
        }
        string logPath = Path.TrimEndingDirectorySeparator(AppContext.Current2?.GetLogPath() ?? string.Empty);
        foreach (DirectoryInfo directory in temp.EnumerateDirectories())
        {
            if (!string.Equals(directory.FullName, logPath, StringComparison.OrdinalIgnoreCase))
            {
                TryDelete(directory);
            }
        }
    }

    /// <summary>Deletes the program's own work folders under the system temp folder.</summary>
    public static void CleanTempFiles()
    {
        DirectoryInfo temp = new DirectoryInfo(AddonManager.GetTempPath());
        if (!temp.Exists)
        {
            return;
        }
        foreach (DirectoryInfo directory in temp.EnumerateDirectories(AddonManager.AssemblyName + "*"))
        {
            TryDelete(directory);
        }
    }

    /// <summary>Deletes leftover partial download files (*.pms) from the addon folder.</summary>
    public static void CleanPmsFiles()
    {
        string addonPath = AppContext.Current2.GetAddonPath();
        if (string.IsNullOrWhiteSpace(addonPath) || !Directory.Exists(addonPath))
        {
            return;
        }
        foreach (string file in Directory.EnumerateFiles(addonPath, "*.pms", SearchOption.AllDirectories))
        {
            File.Delete(file);
        }
    }

    /// <summary>Local download path for a package address: its file name in the addon folder.</summary>
    public static string GetLocalPathForUrl(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return string.Empty;
        }
        string name = Uri.TryCreate(url, UriKind.Absolute, out Uri uri) ? Path.GetFileName(uri.LocalPath) : Path.GetFileName(url);
        string root = AppContext.Current2.IsCustomPathEnabled() ? AppContext.Current2.GetAddonPath() : AppContext.Current2.GetDefaultAddonPath();
        if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(root))
        {
            return string.Empty;
        }
        return FileUtilities.NormalizePath(Path.Combine(root, name));
    }

    /// <summary>True when the file is already present in the given folder with the same size.</summary>
    public static bool IsAlreadyPresent(string filePath, string folder)
    {
        if (string.IsNullOrWhiteSpace(filePath) || string.IsNullOrWhiteSpace(folder))
        {
            return false;
        }
        FileInfo source = new FileInfo(filePath);
        FileInfo present = new FileInfo(Path.Combine(folder, source.Name));
        return present.Exists && (!source.Exists || source.Length == present.Length);
    }

    /// <summary>The root of the drive that holds the folder, e.g. "C:\".</summary>
    public static string GetDriveName(DirectoryInfo folder)
    {
        return folder == null ? string.Empty : Path.GetPathRoot(folder.FullName);
    }

    public static bool HasFreeSpace(string drive, long requiredBytes)
    {
        return new DriveInfo(drive).AvailableFreeSpace >= requiredBytes;
    }

    /// <summary>Logs in with the forum account and refreshes the channels it allows.</summary>
    public static bool CheckForumLogin(string username, string password)
    {
        bool loggedIn = LicenseClient.TryLogin(username, password);
        AppContext.Current2.SetAllowedChannels(GetAllowedChannels());
        return loggedIn;
    }

    /// <summary>The saved forum account, the password unprotected; false when none is saved.</summary>
    public static bool TryGetSavedCredentials(out string username, out string password)
    {
        username = AppContext.Current2?.ForumUsername;
        password = null;
        if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(AppContext.Current2.ForumPassword))
        {
            return false;
        }
        password = SecretProtector.UnprotectString(AppContext.Current2.ForumPassword);
        return !string.IsNullOrEmpty(password);
    }

    /// <summary>Public always; Beta and Experimental when the logged-in account is a tester.</summary>
    public static List<AddonManager.ReleaseChannel> GetAllowedChannels()
    {
        List<AddonManager.ReleaseChannel> channels = new List<AddonManager.ReleaseChannel> { AddonManager.ReleaseChannel.Public };
        if (TryGetSavedCredentials(out string username, out string password) && LicenseClient.TryLogin(username, password))
        {
            channels.Add(AddonManager.ReleaseChannel.Beta);
            channels.Add(AddonManager.ReleaseChannel.Experimental);
        }
        return channels;
    }

    /// <summary>Fetches the Hoppie logon code from the address: base address plus path; empty on failure.</summary>
    public static string GetHoppieCodeFromOnlineRequest(string address, string path)
    {
        try
        {
            return httpClient.GetStringAsync(address + path).GetAwaiter().GetResult() ?? string.Empty;
        }
        catch (Exception ex)
        {
            Logger.Log(ex.ToString(), AppContext.Current2?.IsSteamInstall() ?? false, false);
            return string.Empty;
        }
    }

    /// <summary>Starts the program again with its command line.</summary>
    public static void RunApplication(string path, string commandLine)
    {
        string arguments = string.Join(" ", Environment.GetCommandLineArgs().Skip(1).Select(a => a.Contains(' ') ? "\"" + a + "\"" : a));
        Process.Start(new ProcessStartInfo(path, arguments) { UseShellExecute = true });
    }

    public static bool IsDesktopAccessible()
    {
        return Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
    }

    public static bool ContextMenuExists(string name)
    {
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ContextMenuRoot + name, false))
        {
            return key != null;
        }
    }

    public static void AddDesktopContextMenu(string name, string processPath)
    {
        WriteContextMenu(Registry.CurrentUser, ContextMenuRoot + name, processPath);
    }

    public static bool HasSystemWideContextMenu()
    {
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SystemContextMenuRoot + "Control Center", false))
        {
            return key != null;
        }
    }

    public static bool IsSystemWideContextMenuCurrent(string processPath)
    {
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SystemContextMenuRoot + @"Control Center\command", false))
        {
            return string.Equals(key?.GetValue(string.Empty) as string, "\"" + processPath + "\"", StringComparison.OrdinalIgnoreCase);
        }
    }

    public static bool UpdateSystemWideContextMenu(string processPath)
    {
        try
        {
            WriteContextMenu(Registry.LocalMachine, SystemContextMenuRoot + "Control Center", processPath);
            return true;
        }
        catch (Exception ex)
        {
            Logger.Log(ex.ToString(), AppContext.Current2?.IsSteamInstall() ?? false, false);
            return false;
        }
    }

    private static void WriteContextMenu(RegistryKey root, string keyPath, string processPath)
    {
        using (RegistryKey key = root.CreateSubKey(keyPath, true))
        {
            key.SetValue("Icon", processPath);
            using (RegistryKey command = key.CreateSubKey("command", true))
            {
                command.SetValue(string.Empty, "\"" + processPath + "\"");
            }
        }
    }

    private static void TryDelete(DirectoryInfo directory)
    {
        try
        {
            directory.Delete(recursive: true);
        }
        catch (Exception ex)
        {
            Logger.Log(ex.ToString(), AppContext.Current2?.IsSteamInstall() ?? false, false);
        }
    }
}
