using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;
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
        string logPath = Path.TrimEndingDirectorySeparator(Path.Combine(temp.FullName, ResourceStrings.GetString(-489462349)));
        foreach (DirectoryInfo directory in temp.EnumerateDirectories())
        {
            if (!string.Equals(directory.FullName, logPath, StringComparison.OrdinalIgnoreCase))
            {
                TryDelete(directory);
            }
        }
    }

    /// <summary>Deletes leftover partial download files (*.pms) from the addon folder.</summary>
    public static void DeletePartialDownloads()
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

    /// <summary>
    /// Local download path for a package address, relative to the add-on folder the installers
    /// join it to: the address's file name.
    /// </summary>
    public static string GetLocalPathForUrl(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return string.Empty;
        }
        return Uri.TryCreate(url, UriKind.Absolute, out Uri uri) ? Path.GetFileName(uri.LocalPath) : Path.GetFileName(url);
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
        AppContext.Current2.SetAllowedChannels(ChannelsFor(loggedIn));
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

    /// <summary>The channels the saved forum account allows.</summary>
    public static List<AddonManager.ReleaseChannel> GetAllowedChannels()
    {
        return ChannelsFor(TryGetSavedCredentials(out string username, out string password) && LicenseClient.TryLogin(username, password));
    }

    /// <summary>
    /// Experimental and Public for everyone, as the settings load sets them without a login; Beta
    /// only for a logged-in forum account.
    /// </summary>
    private static List<AddonManager.ReleaseChannel> ChannelsFor(bool loggedIn)
    {
        List<AddonManager.ReleaseChannel> channels = new List<AddonManager.ReleaseChannel> { AddonManager.ReleaseChannel.Experimental, AddonManager.ReleaseChannel.Public };
        if (loggedIn)
        {
            channels.Insert(0, AddonManager.ReleaseChannel.Beta);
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
        return Directory.Exists(AddonManager.GetDesktopPath());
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

    /// <summary>
    /// Writes the local SimConnect XML file of each installed MSFS simulator, in the simulator's
    /// local folder (where InstallManager keeps its launcher XML), with a server entry for each
    /// port the profile's manual-ports key lists as a subkey. An existing file is rewritten only
    /// when refreshing. Write errors (e.g. a read-only file) reach the caller, which logs them.
    /// </summary>
    public static void WriteLocalSimXmlFile(bool isRefreshing)
    {
        string portsKey = (AddonManager.GetProfileFolder() + ResourceStrings.GetString(-489433193)).Trim().TrimEnd('\\');
        if (portsKey.StartsWith("HKEY_CURRENT_USER", StringComparison.OrdinalIgnoreCase))
        {
            portsKey = portsKey.Substring("HKEY_CURRENT_USER".Length).TrimStart('\\');
        }
        List<string> ports;
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(portsKey, false))
        {
            ports = (key?.GetSubKeyNames() ?? new string[0]).Where(n => ushort.TryParse(n, out ushort port) && port > 0).ToList();
        }
        foreach (Simulators simulator in AddonManager.GetSimulators())
        {
            if (simulator == null || !simulator.IsPackageBased() || !simulator.IsInstalled())
            {
                continue;
            }
            bool msfs2024 = simulator.GetKind() == Simulators.SimulatorKind.MSFS2024;
            string localFolder = simulator.GetLocationType() == 3
                ? FolderPaths.LocalAppDataDirectory + ResourceStrings.GetString(msfs2024 ? -489469535 : -489469470)
                : FolderPaths.AppDataDirectory + ResourceStrings.GetString(msfs2024 ? -489474797 : -489474763);
            FileInfo xmlFile = new FileInfo(Path.Combine(localFolder, "SimConnect.xml"));
            if (!xmlFile.Directory.Exists || (xmlFile.Exists && !isRefreshing))
            {
                continue;
            }
            XElement root = new XElement("SimBase.Document", new XAttribute("Type", "SimConnect"), new XAttribute("version", "1,0"),
                new XElement("Descr", "SimConnect Server Configuration"), new XElement("Filename", "SimConnect.xml"));
            foreach (string port in ports)
            {
                root.Add(new XElement("SimConnect.Comm", new XElement("Descr", "Static IP4 port"), new XElement("Protocol", "IPv4"),
                    new XElement("Scope", "local"), new XElement("Port", port), new XElement("MaxClients", 64), new XElement("MaxRecvSize", 41088)));
            }
            if (xmlFile.Exists)
            {
                xmlFile.IsReadOnly = false;
            }
            new XDocument(new XDeclaration("1.0", "utf-8", null), root).Save(xmlFile.FullName);
        }
    }

    /// <summary>
    /// Regenerates the package JSON: the layout of every package in each installed MSFS
    /// simulator's package location is written again, so the simulator sees the files as they are
    /// after an install, a sync or a regeneration.
    /// </summary>
    public static void UpdateSchema()
    {
        foreach (Simulators simulator in AddonManager.GetSimulators())
        {
            DirectoryInfo location = simulator != null && simulator.IsPackageBased() ? simulator.GetInstallDirectory() : null;
            if (location == null || !location.Exists)
            {
                continue;
            }
            foreach (DirectoryInfo package in location.EnumerateDirectories().Where(d => File.Exists(Path.Combine(d.FullName, "layout.json"))))
            {
                FileSystemHelper.RefreshLayout(package);
            }
        }
    }

    /// <summary>Deletes the simulator's shader cache so it is rebuilt with the new add-on (Prepar3D v4-v6).</summary>
    public static void ClearCache(Simulators simulator)
    {
        if (simulator == null || simulator.IsPackageBased() || simulator.GetKind() == Simulators.SimulatorKind.None || simulator.GetKind() == Simulators.SimulatorKind.FSX)
        {
            return;
        }
        DirectoryInfo shaders = new DirectoryInfo(Path.Combine(AddonManager.GetLocalAppDataPath(), "Lockheed Martin", "Prepar3D " + simulator.GetKind(), "Shaders"));
        if (shaders.Exists)
        {
            TryDelete(shaders);
        }
    }

    /// <summary>Creates the marker file in the simulator's package folder, where the installers look for it, when it is missing.</summary>
    public static void CreateChangeLog(InstallManager.InstallChannel channel)
    {
        WriteMarkerFile(GetSimulator(channel)?.GetPackageFolder());
    }

    /// <summary>Creates the marker file in the simulator's community folder when it is missing.</summary>
    public static void CreateCommunityChangeLog(InstallManager.InstallChannel channel)
    {
        WriteMarkerFile(GetSimulator(channel)?.GetCommunityFolder());
    }

    /// <summary>
    /// Records (register true) or clears the Remix registration of the aircraft for the simulator
    /// in the program's profile key.
    /// </summary>
    public static void RegisterRemixAircraft(bool register, AddonManager.AircraftType aircraft, Simulators simulator)
    {
        RegistryHelper.WriteRegistryDword($"{AddonManager.GetProfileFolder()}{ResourceStrings.GetString(-489539449)}{aircraft}\\{simulator.GetKind()}", "Remix Registered", register ? 1 : 0);
    }

    /// <summary>
    /// Deletes the product's livery file (its livery name with the ".cfg" extension) from the
    /// simulator's livery folder, if there.
    /// </summary>
    public static void DeleteLiveryFile(Product product, Simulators simulator)
    {
        DirectoryInfo liveryFolder = simulator?.GetLiveryFolder();
        if (product == null || liveryFolder == null || string.IsNullOrEmpty(product.LiveryName))
        {
            return;
        }
        string file = Path.Combine(liveryFolder.FullName, product.LiveryName + ".cfg");
        if (File.Exists(file))
        {
            File.Delete(file);
        }
    }

    /// <summary>
    /// Full path of a product file entry (relative to the simulator folder, or absolute). Null
    /// when the entry is empty or points outside the simulator folder, so callers never delete
    /// anything else.
    /// </summary>
    public static string ResolveFilePath(string entry, Simulators simulator, string simulatorFolderPath, string simulatorName, string registryName)
    {
        string root = string.IsNullOrWhiteSpace(simulatorFolderPath) ? simulator?.GetRootFolder()?.FullName : simulatorFolderPath;
        if (string.IsNullOrWhiteSpace(entry) || string.IsNullOrWhiteSpace(root))
        {
            return null;
        }
        string fullRoot = Path.TrimEndingDirectorySeparator(Path.GetFullPath(root));
        string fullPath = Path.GetFullPath(Path.Combine(fullRoot, entry.Trim().TrimStart('\\', '/')));
        if (!fullPath.StartsWith(fullRoot + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
        {
            Logger.Log(simulatorName + " " + registryName + ": " + entry);
            return null;
        }
        return fullPath;
    }

    /// <summary>The client description sent with the server ranking: program name, version and OS.</summary>
    public static string GetClientInfo()
    {
        return $"{AddonManager.AssemblyName} {AppContext.Current2?.GetAppVersion()} ({Environment.OSVersion})";
    }

    /// <summary>The data servers ranked by latency at start.</summary>
    public static List<string> GetServerUrls()
    {
        return new List<string>
        {
            "https://simbrief.com/",
            "https://mirror-one.example/",
            "https://mirror-two.example/",
            "https://mirror-three.example/",
            "https://mirror-four.example/",
            "https://mirror-five.example/",
            "https://mirror-six.example/"
        };
    }

    private static Simulators GetSimulator(InstallManager.InstallChannel channel)
    {
        return channel == InstallManager.InstallChannel.Msfs2024 ? AppContext.Current2?.Msfs2024Simulator : AppContext.Current2?.MsfsSimulator;
    }

    private static void WriteMarkerFile(DirectoryInfo folder)
    {
        if (folder == null)
        {
            return;
        }
        Directory.CreateDirectory(folder.FullName);
        string marker = Path.Combine(folder.FullName, ResourceStrings.GetString(-489479001));
        if (!File.Exists(marker))
        {
            File.WriteAllText(marker, ResourceStrings.GetString(-489469118));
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
