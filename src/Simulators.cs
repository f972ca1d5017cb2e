using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;

/// <summary>
/// One supported simulator: its kind, the folders found for it on this machine and its state.
/// v4/v5 folders come from the registry, the MSFS ones from the install file that InstallManager
/// reads; a simulator whose folder is not found (or where the lookup fails) stays not installed.
/// </summary>
public sealed class Simulators
{
    private readonly SimulatorKind kind;

    private DirectoryInfo rootFolder;

    private int locationType;

    private bool enabled = true;

    private bool refreshRequired;

    public Simulators(SimulatorKind kind)
    {
        this.kind = kind;
        Initialize();
    }

    public string SimName => kind.ToString();

    /// <summary>
    /// The context's products made for this simulator.
    /// </summary>
    public ObservableCollection<Product> Products
    {
        get
        {
            var products = AppContext.Current2?.Products;
            return products == null ? new ObservableCollection<Product>() : new ObservableCollection<Product>(products.Where(p => p.SimType == kind));
        }
    }

    /// <summary>
    /// Looks the simulator folder up again. Location type: 0 not found, 1 registry, 2 the AppData
    /// install file, 3 the LocalAppData install file.
    /// </summary>
    public void Initialize()
    {
        rootFolder = null;
        locationType = 0;
        try
        {
            if (IsPackageBased())
            {
                InstallManager.InstallChannel channel = GetPackagesInfo();
                rootFolder = InstallManager.ResolvePrimaryDirectory(channel);
                locationType = 2;
                if (rootFolder == null)
                {
                    rootFolder = InstallManager.ResolveSecondaryDirectory(channel);
                    locationType = 3;
                }
            }
            else if (kind != SimulatorKind.None)
            {
                rootFolder = RegistryFolders.GetRegistryFolder(kind.ToString());
                locationType = 1;
            }
        }
        catch (Exception ex)
        {
            rootFolder = null;
            Logger.Log(kind + " " + ex.Message);
        }
        if (rootFolder == null)
        {
            locationType = 0;
        }
    }

    /// <summary>
    /// Points the simulator at the package folder the user chose.
    /// </summary>
    public void SetPackageLocation(string path)
    {
        rootFolder = string.IsNullOrWhiteSpace(path) ? null : new DirectoryInfo(path);
    }

    public SimulatorKind GetKind() => kind;

    public SimulatorKind GetSimulatorKind() => kind;

    public SimulatorKind GetSimType() => kind;

    public bool IsPackageBased() => kind == SimulatorKind.MSFS || kind == SimulatorKind.MSFS2024;

    /// <summary>
    /// True for MSFS 2024, whose packages and livery entries use the newer layout.
    /// </summary>
    public bool GetPackageType() => kind == SimulatorKind.MSFS2024;

    public bool IsVersioned() => kind == SimulatorKind.MSFS2024;

    /// <summary>
    /// Simulators that take a local add-on XML file (v4, v5, v6).
    /// </summary>
    public bool GetCreateLocalxmlFile() => kind == SimulatorKind.v4 || kind == SimulatorKind.v5 || kind == SimulatorKind.v6;

    public InstallManager.InstallChannel GetPackagesInfo() => kind == SimulatorKind.MSFS2024 ? InstallManager.InstallChannel.Msfs2024 : InstallManager.InstallChannel.Msfs2020;

    public InstallManager.InstallChannel GetCachePath() => GetPackagesInfo();

    public bool IsInstalled() => rootFolder != null && rootFolder.Exists;

    public bool IsEnabled() => enabled;

    public void SetEnabled(bool enable)
    {
        enabled = enable;
    }

    public bool IsRefreshRequired() => refreshRequired;

    public void SetRefreshRequired(bool required)
    {
        refreshRequired = required;
    }

    public bool IsAutoSyncEnabled() => IsPackageBased() && IsInstalled();

    /// <summary>
    /// The library-source option exists only for installed MSFS simulators.
    /// </summary>
    public bool FindClickExe() => IsPackageBased() && IsInstalled();

    public bool RequiresFsxInstall() => kind == SimulatorKind.FSX && !IsInstalled();

    public bool IsAppCheckerMissing() => !IsProcessRunning("AppChecker");

    public bool IsTrackIrRunning() => IsProcessRunning("TrackIR5");

    public bool IsXPortRunning() => IsProcessRunning("XPort");

    public bool IsRemixEnabled() => GetRootFolder() != null && Directory.Exists(Path.Combine(GetRootFolder().FullName, "rtx-remix"));

    // Folders. For MSFS the install folder is the installed-packages folder, holding Community and
    // Official; the root folder, where products are deployed and Utils.ini lives, is Community.

    public DirectoryInfo GetRootFolder() => GetCommunityFolder();

    public DirectoryInfo GetInstallFolder() => rootFolder;

    public DirectoryInfo GetWorkingFolder() => rootFolder;

    public DirectoryInfo GetLocationName() => GetInstallDirectory();

    public bool GetLocationExists() => GetLocationName()?.Exists ?? false;

    public int GetLocationType() => locationType;

    public DirectoryInfo GetPackagesFolder() => IsPackageBased() ? rootFolder : null;

    public DirectoryInfo GetCommunityFolder() => IsPackageBased() ? SubFolder("Community") : rootFolder;

    public DirectoryInfo GetOfficialFolder() => IsPackageBased() ? SubFolder("Official") : rootFolder;

    public DirectoryInfo GetInstallDirectory() => GetCommunityFolder();

    public DirectoryInfo GetPackageFolder() => GetCommunityFolder();

    public DirectoryInfo GetAddonFolder() => GetCommunityFolder();

    public DirectoryInfo GetLiveryFolder() => GetCommunityFolder();

    public DirectoryInfo GetRemixSourceFolder() => GetRootFolder() == null ? null : new DirectoryInfo(Path.Combine(GetRootFolder().FullName, "rtx-remix"));

    public DirectoryInfo GetRemixConfigFolder() => rootFolder;

    public DirectoryInfo GetDocumentsFolder() => new DirectoryInfo(FolderPaths.DocumentsDirectory);

    /// <summary>
    /// Folder of the active OpenXR runtime, or null when none is registered.
    /// </summary>
    public DirectoryInfo GetOpenXrFolder()
    {
        try
        {
            string runtime = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Khronos\OpenXR\1", "ActiveRuntime", null) as string;
            string folder = string.IsNullOrEmpty(runtime) ? null : Path.GetDirectoryName(runtime);
            return string.IsNullOrEmpty(folder) ? null : new DirectoryInfo(folder);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// The simulator's executable when it is known and present; MSFS installs do not name theirs.
    /// </summary>
    public FileInfo GetExecutable()
    {
        if (IsPackageBased() || rootFolder == null)
        {
            return null;
        }
        FileInfo file = new FileInfo(Path.Combine(rootFolder.FullName, "Prepar3D.exe"));
        return file.Exists ? file : null;
    }

    public FileInfo GetShellExecutable() => new FileInfo(Environment.GetEnvironmentVariable("ComSpec") ?? Path.Combine(Environment.SystemDirectory, "cmd.exe"));

    public int CountInstalledProducts() => Products.Count(p => p.IsInstalledFor(kind));

    /// <summary>
    /// Reads the installed versions of this simulator's products once, ahead of the list refresh.
    /// </summary>
    public void ImproveProductInstalledRegistryReadTime()
    {
        foreach (Product product in Products)
        {
            product.ReadVersions();
        }
    }

    public bool NeedsUpdate() => Products.Any(p => p.IsInstalledFor(kind) && p.State == Launcher.AddonManager.InstallState.UpdateRequired);

    public bool NeedsRepair() => Products.Any(p => p.IsInstalledFor(kind) && !p.IsRegisteredInRegistry(kind));

    private DirectoryInfo SubFolder(string name) => rootFolder == null ? null : new DirectoryInfo(Path.Combine(rootFolder.FullName, name));

    private static bool IsProcessRunning(string name)
    {
        Process[] processes = Process.GetProcessesByName(name);
        bool running = processes.Length > 0;
        foreach (Process process in processes)
        {
            process.Dispose();
        }
        return running;
    }

    public enum SimulatorKind
    {
        FSX,
        v4,
        v5,
        v6,
        MSFS,
        MSFS2024,
        None
    }
}
