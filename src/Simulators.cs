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
/// MSFS products live in the vendor's own package location (chosen in PathSetupWindow, kept in
/// the registry value InstallManager.CopyDataFiles reads) and are linked into Community.
/// </summary>
public sealed class Simulators
{
    private readonly SimulatorKind kind;

    private DirectoryInfo rootFolder;

    private DirectoryInfo packageLocation;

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
        if (IsPackageBased())
        {
            // A location set in this session is kept when the registry holds none; without either,
            // the default location applies, as in InstallManager.CopyDataFiles.
            packageLocation = ReadPackageLocation() ?? packageLocation ?? GetDefaultPackageLocation();
        }
    }

    /// <summary>
    /// Points the simulator at the vendor package location the user chose; the simulator's own
    /// folders stay as found.
    /// </summary>
    public void SetPackageLocation(string path)
    {
        packageLocation = string.IsNullOrWhiteSpace(path) ? null : new DirectoryInfo(path);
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
    /// True for MSFS 2020, which keeps its local cache (the settings' regeneration case beside
    /// GetPackageType).
    /// </summary>
    public bool GetCreateLocalxmlFile() => kind == SimulatorKind.MSFS;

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

    /// <summary>
    /// True for the MSFS simulators.
    /// </summary>
    public bool IsRemixEnabled() => IsPackageBased();

    // Folders. For MSFS the simulator folder (rootFolder) is the installed-packages folder holding
    // Community; products are deployed into Community (the root folder, where Utils.ini lives).
    // The install folder, the install directory, the official folder and the packages and add-on
    // folders lie in the vendor's own package location, never in the simulator's folders. For
    // the other kinds all simulator folders are the simulator root and the vendor folders are null.

    public DirectoryInfo GetRootFolder() => GetCommunityFolder();

    public DirectoryInfo GetInstallFolder() => IsPackageBased() ? packageLocation : rootFolder;

    public DirectoryInfo GetWorkingFolder() => rootFolder;

    public DirectoryInfo GetLocationName() => GetInstallDirectory();

    public bool GetLocationExists() => GetLocationName()?.Exists ?? false;

    public int GetLocationType() => locationType;

    /// <summary>
    /// The vendor's shared aircraft package in the package location (Product's default package
    /// folder name, as PackagePaths joins it there).
    /// </summary>
    public DirectoryInfo GetPackagesFolder() => IsPackageBased() && packageLocation != null ? new DirectoryInfo(Path.Combine(packageLocation.FullName, ResourceStrings.GetString(-489473100))) : null;

    /// <summary>
    /// The simulator's Community folder: InstallManager links the vendor packages into the same
    /// subfolder of the installed-packages folder.
    /// </summary>
    public DirectoryInfo GetCommunityFolder() => IsPackageBased() ? SubFolder(ResourceStrings.GetString(-489469810)) : rootFolder;

    public DirectoryInfo GetOfficialFolder() => IsPackageBased() ? packageLocation : null;

    public DirectoryInfo GetInstallDirectory() => IsPackageBased() ? packageLocation : rootFolder;

    /// <summary>
    /// The package folder holding the marker file, where InstallManager writes the same marker.
    /// </summary>
    public DirectoryInfo GetPackageFolder() => IsPackageBased() ? SubFolder(ResourceStrings.GetString(-489469087)) : null;

    /// <summary>
    /// The link folder InstallManager keeps two levels below the package location.
    /// </summary>
    public DirectoryInfo GetAddonFolder() => IsPackageBased() && packageLocation != null ? new DirectoryInfo(packageLocation.FullName + ResourceStrings.GetString(-489469244) + ResourceStrings.GetString(-489469262)) : null;

    public DirectoryInfo GetLiveryFolder() => GetCommunityFolder();

    /// <summary>
    /// The MSFS installed-packages folder.
    /// </summary>
    public DirectoryInfo GetRemixSourceFolder() => rootFolder;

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

    // The command shell: the ComSpec program, else cmd.exe in the system folder.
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

    private DirectoryInfo SubFolder(string name) => rootFolder == null ? null : new DirectoryInfo(rootFolder.FullName + name);

    private DirectoryInfo GetDefaultPackageLocation()
    {
        string folder = Environment.GetEnvironmentVariable(ResourceStrings.GetString(-489486961)) ?? ResourceStrings.GetString(-489468534);
        return new DirectoryInfo(Path.Combine(folder, ResourceStrings.GetString(kind == SimulatorKind.MSFS2024 ? -489468813 : -489487235)));
    }

    /// <summary>
    /// The package location kept in the registry for this simulator, or null when none is kept.
    /// </summary>
    private DirectoryInfo ReadPackageLocation()
    {
        try
        {
            string path = kind == SimulatorKind.MSFS2024
                ? Registry.GetValue(FolderPaths.RegistryUserRoot + ResourceStrings.GetString(-489468821), ResourceStrings.GetString(-489468893), null) as string
                : Registry.GetValue(FolderPaths.RegistryUserRoot + ResourceStrings.GetString(-489469416), ResourceStrings.GetString(-489469228), null) as string;
            return string.IsNullOrEmpty(path) ? null : new DirectoryInfo(path);
        }
        catch (Exception ex)
        {
            Logger.Log(kind + " " + ex.Message);
            return null;
        }
    }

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
