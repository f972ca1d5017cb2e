using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Launcher;
using Newtonsoft.Json.Linq;
using Win32Interop.WinHandles;
using IOPath = System.IO.Path;

internal sealed partial class SimLauncher
{
    private static FileSystemWatcher watcher;
    private static SimVersion currentVersion;
    private static InstallManager.InstallChannel currentEdition;
    private static Task currentRun = Task.CompletedTask;

    /// <summary>
    /// Runs the whole startup chain. Every run writes the shared static fields currentVersion and
    /// currentEdition, so OnWatcherEvent starts no run while one is going.
    /// </summary>
    public static async Task HandleFileChangedAsync(object sender, FileSystemEventArgs e)
    {
        Process process = null;
        try
        {
            LogSearchStart();
            Logger.Log(ResourceStrings.GetString(-489446086));
            // MSFS2020 is probed first, so if both simulators are running, the 2020 edition is
            // always chosen.
            process = FindSimProcess(SimVersion.MSFS2020);
            if (process != null)
            {
                currentVersion = SimVersion.MSFS2020;
                currentEdition = InstallManager.InstallChannel.Msfs2020;
                Logger.Log(ResourceStrings.GetString(-489445948));
            }
            else
            {
                Logger.Log(ResourceStrings.GetString(-489446101));
                process = FindSimProcess(SimVersion.MSFS2024);
                if (process == null)
                {
                    Logger.Log(ResourceStrings.GetString(-489446130));
                    LogSimNotRunning();
                    return;
                }

                currentVersion = SimVersion.MSFS2024;
                currentEdition = InstallManager.InstallChannel.Msfs2024;
                Logger.Log(ResourceStrings.GetString(-489445915));
            }
        }
        catch (Exception ex)
        {
            Logger.Log(ResourceStrings.GetString(-489445977) + ex.Message);
            Logger.Log(ResourceStrings.GetString(-489446003) + ex.ToString(), AppContext.Current2.IsSteamInstall(), false);
            // After an exception, only the 2020 probe is retried. This path never selects a 2024
            // process.
            process = FindSimProcess(SimVersion.MSFS2020);
            if (process != null)
            {
                currentVersion = SimVersion.MSFS2020;
                currentEdition = InstallManager.InstallChannel.Msfs2020;
            }
            else
            {
                Logger.Log(ResourceStrings.GetString(-489446293) + ex.Message);
                Logger.Log(ResourceStrings.GetString(-489446338));
                return;
            }
        }

        try
        {
            // A failed background-worker start is logged and does not stop the run.
            CacheCleaner.UpdateSchema();
            Logger.Log(ResourceStrings.GetString(-489471750));
        }
        catch (Exception ex)
        {
            Logger.Log(ResourceStrings.GetString(-489471778));
            Logger.Log(ResourceStrings.GetString(-489446377) + ex.ToString(), AppContext.Current2.IsSteamInstall(), false);
        }

        FileInfo layoutFile;
        DirectoryInfo dataFolder;
        DirectoryInfo installFolder;
        try
        {
            // The raw version can contain commas. It is logged as read and only normalized further
            // down.
            string version = GetSimVersion(process);
            Logger.Log(ResourceStrings.GetString(-489446390) + version + ResourceStrings.GetString(-489446174) + process.ProcessName);
            LogDetectedVersion(version);
            installFolder = InstallManager.FindInstallForProcess(process, currentEdition);
            Logger.Log(ResourceStrings.GetString(-489446178) + installFolder.FullName);
            if (AppContext.Current2 == null)
            {
                Logger.Log(ResourceStrings.GetString(-489446217));
            }

            string communityPath = AppContext.Current2?.MsfsSimulator?.GetCommunityFolder()?.FullName;
            if (currentEdition == InstallManager.InstallChannel.Msfs2020)
            {
                try
                {
                    Logger.Log(ResourceStrings.GetString(-489446227) + (AppContext.Current2?.MsfsSimulator?.GetCommunityFolder()?.FullName ?? ResourceStrings.GetString(-489446263)));
                }
                catch (Exception)
                {
                    Logger.Log(ResourceStrings.GetString(-489445567));
                }

                // Polls once a second and throws on the 11th miss, so the wait is about 11 seconds
                // at most. If the folder is already known, there is no delay.
                int misses = 0;
                while (AppContext.Current2?.MsfsSimulator?.GetCommunityFolder() == null)
                {
                    await Task.Delay(1000);
                    misses++;
                    Logger.Log(ResourceStrings.GetString(-489445619), true, false);
                    if (misses > 10)
                    {
                        throw new Exception(ResourceStrings.GetString(-489445432));
                    }
                }

                try
                {
                    Logger.Log(ResourceStrings.GetString(-489445804) + (AppContext.Current2?.MsfsSimulator?.GetCommunityFolder()?.FullName ?? ResourceStrings.GetString(-489445832)));
                    // GetCommunityFolder is called again on every access, so a folder lost after
                    // the loop is caught here. The rethrow sends it to the outer handler.
                    if (AppContext.Current2?.MsfsSimulator?.GetCommunityFolder()?.FullName == null)
                    {
                        throw new Exception(ResourceStrings.GetString(-489445832));
                    }

                    communityPath = AppContext.Current2?.MsfsSimulator?.GetCommunityFolder()?.FullName;
                }
                catch (Exception)
                {
                    Logger.Log(ResourceStrings.GetString(-489445635));
                    throw;
                }
            }
            else if (currentEdition == InstallManager.InstallChannel.Msfs2024)
            {
                try
                {
                    Logger.Log(ResourceStrings.GetString(-489445726) + (AppContext.Current2?.Msfs2024Simulator?.GetCommunityFolder()?.FullName ?? ResourceStrings.GetString(-489446263)));
                }
                catch (Exception)
                {
                    Logger.Log(ResourceStrings.GetString(-489445750));
                }

                int misses = 0;
                while (AppContext.Current2?.Msfs2024Simulator?.GetCommunityFolder() == null)
                {
                    await Task.Delay(1000);
                    misses++;
                    Logger.Log(ResourceStrings.GetString(-489440974), true, false);
                    if (misses > 10)
                    {
                        throw new Exception(ResourceStrings.GetString(-489445432));
                    }
                }

                try
                {
                    Logger.Log(ResourceStrings.GetString(-489440771) + (AppContext.Current2?.Msfs2024Simulator?.GetCommunityFolder()?.FullName ?? ResourceStrings.GetString(-489440817)));
                    if (AppContext.Current2?.Msfs2024Simulator?.GetCommunityFolder()?.FullName == null)
                    {
                        throw new Exception(ResourceStrings.GetString(-489440817));
                    }

                    communityPath = AppContext.Current2?.Msfs2024Simulator?.GetCommunityFolder()?.FullName;
                }
                catch (Exception)
                {
                    Logger.Log(ResourceStrings.GetString(-489440882));
                    throw;
                }
            }

            // Covers editions other than the two handled above, where communityPath keeps the
            // value read before the branches.
            if (string.IsNullOrEmpty(communityPath))
            {
                throw new Exception(ResourceStrings.GetString(-489441229));
            }

            // Plain concatenation is used, so the suffix must carry its own leading separator.
            layoutFile = new FileInfo(communityPath + ResourceStrings.GetString(-489441037));
            dataFolder = new DirectoryInfo(communityPath + ResourceStrings.GetString(-489441062));
            version = NormalizeVersion(version);
            LogNormalizedVersion(version);
            string simPathInfo = ResourceStrings.GetString(-489441098) + version + ResourceStrings.GetString(-489477975) + (int)currentVersion + ResourceStrings.GetString(-489477975) + AppContext.Current2.GetChannel().ToString();
            Logger.Log(simPathInfo, AppContext.Current2.IsSteamInstall(), false);
            // The endpoint is picked once, before the wait, and reused for the fetch.
            string endpoint = LicenseClient.PickRandomServer();
            LogLine(version);
            Logger.Log(ResourceStrings.GetString(-489441118));
            // Waits in 100 ms steps with no timeout. If CatalogReady never becomes true, this run
            // never finishes.
            while (!AddonManager.CatalogReady)
            {
                await Task.Delay(100);
            }

            Logger.Log(ResourceStrings.GetString(-489441139));
            // The first installed, unlicensed, non-utility MSFS product ends the run. No
            // activation fetch, monitoring or cleanup happens, and later products are not
            // reported.
            foreach (Product item in AppContext.Current2.Products)
            {
                if (item != null && (item.SimType == Simulators.SimulatorKind.MSFS || item.SimType == Simulators.SimulatorKind.MSFS2024) && item.ProdType != Product.ProductType.Utility && (item.InstalledMsfs || item.InstalledMsfs2024) && !item.ValidLicence)
                {
                    Logger.Log(ResourceStrings.GetString(-489440416) + item.Aircraft + ResourceStrings.GetString(-489470136) + item.VersionMsfs);
                    Logger.Log(ResourceStrings.GetString(-489440472) + item.Aircraft + ResourceStrings.GetString(-489470136) + item.VersionMsfs + ResourceStrings.GetString(-489440505), AppContext.Current2.IsSteamInstall(), false);
                    ToastNotifier.ShowToast(ResourceStrings.GetString(-489450571), ResourceStrings.GetString(-489440280), false);
                    return;
                }
            }

            string versionText = version;
            SimVersion simVersion = currentVersion;
            string channel = AppContext.Current2.GetChannel().ToString();
            // A null result means the fetch gave up. An empty last message selects the
            // "unavailable" notice, and any other message selects the "failed" notice.
            JObject json = LicenseClient.FetchJsonWithRetry(versionText, (int)simVersion, channel, endpoint);
            if (json == null)
            {
                if (string.IsNullOrEmpty(LicenseClient.GetServerNote()))
                {
                    NotifyActivationUnavailable();
                    return;
                }

                NotifyActivationFailed();
                return;
            }

            ReportProcess(process, json);
            LogSeparator();
        }
        catch (Exception exception)
        {
            NotifyStartupError(exception);
            Logger.Log(exception.ToString(), AppContext.Current2.IsSteamInstall(), false);
            ToastNotifier.ShowToast(ResourceStrings.GetString(-489450571), ResourceStrings.GetString(-489440280), true);
            return;
        }

        // This call sits outside every try block. An exception here faults the returned task, and
        // OnWatcherEvent reads that task only to see that the run has ended.
        LogLayoutPath(process);
        try
        {
            Logger.Log(ResourceStrings.GetString(-489440312));
            ProcessMonitor.StartMonitor(installFolder, process, layoutFile, dataFolder, true, false);
        }
        catch (Exception exception2)
        {
            LogMonitorError(exception2);
            Logger.Log(exception2.ToString(), AppContext.Current2.IsSteamInstall(), false);
            ToastNotifier.ShowToast(ResourceStrings.GetString(-489450571), ResourceStrings.GetString(-489440280), true);
            return;
        }

        if (AppContext.Current2 == null)
        {
            return;
        }

        if (currentEdition == InstallManager.InstallChannel.Msfs2020)
        {
            try
            {
                // Store cleans the secondary install, Steam cleans the primary, and Single runs the
                // full cleanup. Any other source value cleans nothing but still restarts the
                // worker.
                if (AppContext.Current2.GetPrimarySource() != AddonManager.InstallSource.Single)
                {
                    if (AppContext.Current2.GetPrimarySource() == AddonManager.InstallSource.Store)
                    {
                        InstallManager.SyncSecondaryFiles(InstallManager.InstallChannel.Msfs2020, AppContext.Current2.IsRefreshing());
                    }

                    if (AppContext.Current2.GetPrimarySource() == AddonManager.InstallSource.Steam)
                    {
                        InstallManager.SyncPrimaryFiles(InstallManager.InstallChannel.Msfs2020, AppContext.Current2.IsRefreshing());
                    }
                }
                else
                {
                    InstallManager.RunSyncAll(InstallManager.InstallChannel.Msfs2020, AppContext.Current2.IsRefreshing());
                }

                try
                {
                    // The worker is started a second time, after cleanup. A failure is logged
                    // without undoing the cleanup.
                    CacheCleaner.UpdateSchema();
                    Logger.Log(ResourceStrings.GetString(-489471750));
                }
                catch (Exception e2)
                {
                    Logger.Log(ResourceStrings.GetString(-489471778));
                    Logger.Log(ResourceStrings.GetString(-489446377) + e2.ToString(), AppContext.Current2.IsSteamInstall(), false);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ResourceStrings.GetString(-489440337) + ex);
            }
        }
        else if (currentEdition == InstallManager.InstallChannel.Msfs2024)
        {
            try
            {
                // Same source mapping as the 2020 branch, read from the 2024 source setting.
                if (AppContext.Current2.GetStoreSource() != AddonManager.InstallSource.Single)
                {
                    if (AppContext.Current2.GetStoreSource() == AddonManager.InstallSource.Store)
                    {
                        InstallManager.SyncSecondaryFiles(InstallManager.InstallChannel.Msfs2024, AppContext.Current2.IsRefreshing());
                    }

                    if (AppContext.Current2.GetStoreSource() == AddonManager.InstallSource.Steam)
                    {
                        InstallManager.SyncPrimaryFiles(InstallManager.InstallChannel.Msfs2024, AppContext.Current2.IsRefreshing());
                    }
                }
                else
                {
                    InstallManager.RunSyncAll(InstallManager.InstallChannel.Msfs2024, AppContext.Current2.IsRefreshing());
                }

                try
                {
                    CacheCleaner.UpdateSchema();
                    Logger.Log(ResourceStrings.GetString(-489471750));
                }
                catch (Exception e2)
                {
                    Logger.Log(ResourceStrings.GetString(-489471778));
                    Logger.Log(ResourceStrings.GetString(-489446377) + e2.ToString(), AppContext.Current2.IsSteamInstall(), false);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ResourceStrings.GetString(-489440337) + ex);
            }
        }
    }

    private static void LogSearchStart()
    {
        Logger.Log($"{ResourceStrings.GetString(-489471205)}{Process.GetCurrentProcess().Id}{ResourceStrings.GetString(-489440650)}");
        Logger.Log(ResourceStrings.GetString(-489440662));
    }

    /// <summary>
    /// Reads the version from the executable's file version. If that is empty, it falls back to the
    /// text after the last '-' in the main window title, so a title ending in "- 1.2.3" gives
    /// "1.2.3". A title with no '-' is returned whole, trimmed. The install-detection result is
    /// discarded. MainModule can throw for processes that cannot be inspected, and the caller's
    /// handler catches that.
    /// </summary>
    private static string GetSimVersion(Process process)
    {
        InstallManager.FindInstallForProcess(process, currentEdition);
        string text = FileVersionInfo.GetVersionInfo(process.MainModule.FileName)?.FileVersion;
        if (string.IsNullOrEmpty(text))
        {
            WindowHandle windowHandle = TopLevelWindowUtils.FindWindow((WindowHandle handle) => handle.IsMainWindow() && handle.GetClassName() == ResourceStrings.GetString(-489468279));
            text = windowHandle.GetWindowText().Split('-').Last()
                .Trim();
        }

        return text;
    }

    /// <summary>
    /// The first running process of the edition's executable, or null when none runs.
    /// </summary>
    private static Process FindSimProcess(SimVersion version)
    {
        string processName = version == SimVersion.MSFS2024 ? ResourceStrings.GetString(-489487268) : ResourceStrings.GetString(-489440680);
        return Process.GetProcessesByName(processName).FirstOrDefault();
    }

    private static string NormalizeVersion(string input)
    {
        return input.Replace(',', '.');
    }

    private static void LogDetectedVersion(string version)
    {
        Logger.Log($"{ResourceStrings.GetString(-489440718)}{currentVersion}{ResourceStrings.GetString(-489480228)}{version}");
    }

    private static void LogNormalizedVersion(string version)
    {
        Logger.Log($"{ResourceStrings.GetString(-489440749)}{currentVersion}{ResourceStrings.GetString(-489480228)}{version}");
    }

    private static void LogLine(string source)
    {
        Logger.Log(source);
    }

    private static void ReportProcess(Process target, JObject json)
    {
        ProcessHelper.ReportProcessJson(target, json);
    }

    private static void LogSeparator()
    {
        Logger.Log(ResourceStrings.GetString(-489440759));
    }

    private static void NotifyActivationFailed()
    {
        ToastNotifier.ShowToast(ResourceStrings.GetString(-489440544), ResourceStrings.GetString(-489440572), false);
        Logger.Log(ResourceStrings.GetString(-489440572));
    }

    private static void NotifyActivationUnavailable()
    {
        ToastNotifier.ShowToast(ResourceStrings.GetString(-489440544), ResourceStrings.GetString(-489440640), false);
        Logger.Log(ResourceStrings.GetString(-489439759));
    }

    private static void NotifyStartupError(Exception exception)
    {
        ToastNotifier.ShowToast(ResourceStrings.GetString(-489440544), ResourceStrings.GetString(-489440572), false);
        Logger.Log(ResourceStrings.GetString(-489440018), AppContext.Current2.IsSteamInstall(), false);
    }

    private static void LogSimNotRunning()
    {
        Logger.Log(ResourceStrings.GetString(-489440064));
    }

    /// <summary>
    /// Any edition other than 2024 takes the 2020 community folder. AppContext and the folder are
    /// dereferenced without null checks.
    /// </summary>
    private static void LogLayoutPath(Process target)
    {
        FileInfo fileInfo = null;
        InstallManager.FindInstallForProcess(target, currentEdition);
        if (currentEdition == InstallManager.InstallChannel.Msfs2024)
        {
            fileInfo = new FileInfo(AppContext.Current2.Msfs2024Simulator.GetCommunityFolder().FullName + ResourceStrings.GetString(-489441037));
        }
        else
        {
            fileInfo = new FileInfo(AppContext.Current2.MsfsSimulator.GetCommunityFolder().FullName + ResourceStrings.GetString(-489441037));
        }

        Logger.Log(ResourceStrings.GetString(-489440072) + fileInfo.FullName);
    }

    private static void LogMonitorError(Exception exception)
    {
        Logger.Log(ResourceStrings.GetString(-489439362) + exception.Message);
        Logger.Log($"{ResourceStrings.GetString(-489439362)}{exception}", AppContext.Current2.IsSteamInstall(), false);
    }

    /// <summary>
    /// Watches a single file name inside the data folder. An exception from building the path or
    /// from the watcher is logged and swallowed, which leaves watching off.
    /// </summary>
    public static void StartWatchingConfig()
    {
        string watchedFile = null;
        try
        {
            watchedFile = IOPath.Combine(AddonManager.GetDataRoot(), ResourceStrings.GetString(-489471858));
            Logger.Log(ResourceStrings.GetString(-489439406), AppContext.Current2.IsSteamInstall(), false);
            // The watcher is created before the empty-path check, so on that early return it
            // exists but never raises events.
            watcher = new FileSystemWatcher();
            if (string.IsNullOrEmpty(watchedFile))
            {
                Logger.Log(ResourceStrings.GetString(-489439436));
                return;
            }

            watcher.Path = IOPath.GetDirectoryName(watchedFile);
            watcher.Filter = IOPath.GetFileName(watchedFile);
            // Events are enabled before the handlers are attached, so a change in that gap is not
            // handled.
            watcher.EnableRaisingEvents = true;
            watcher.Changed += OnWatcherEvent;
            watcher.Created += OnWatcherEvent;
            watcher.Deleted += OnWatcherEvent;
            watcher.Renamed += OnWatcherEvent;
        }
        catch (Exception ex)
        {
            Logger.Log(ResourceStrings.GetString(-489439246) + ex.ToString());
        }
    }

    /// <summary>
    /// Fire-and-forget: a change, create, delete or rename starts a full run unless one is still
    /// going, so a burst of events starts one run.
    /// </summary>
    private static void OnWatcherEvent(object sender, FileSystemEventArgs e)
    {
        Logger.Log(ResourceStrings.GetString(-489439275));
        lock (watcher)
        {
            if (currentRun.IsCompleted)
            {
                currentRun = HandleFileChangedAsync(sender, e);
            }
        }
    }

    /// <summary>
    /// The numeric values are sent to the activation fetch and written to the log as integers, so
    /// changing them changes what is sent.
    /// </summary>
    private enum SimVersion
    {
        Null = 0,
        MSFS2020 = 11,
        MSFS2024 = 12
    }
}
