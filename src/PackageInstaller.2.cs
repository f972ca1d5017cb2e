using AddonManager;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

/// <summary>
/// Entry points that install, update, repair or uninstall add-on packages and sync jobs for one
/// simulator. Progress goes to a shared progress bar, and install failures are shown as a toast and
/// logged before being rethrown.
/// </summary>
internal static class PackageInstaller
{
    /// <summary>
    /// All four arguments must be non-null. When the simulator is running, nothing is changed and
    /// the call returns normally, so the caller cannot tell a refusal from a success.
    /// </summary>
    public static async Task ApplyAsync(AddonPackage package, Simulator sim, UpdateInfo2 target, AddonPackage.ActionKind operationType, ProgressBarBase progress)
    {
        if (package == null)
        {
            throw new ArgumentNullException(StringTable.GetString(-489453213));
        }
        if (sim == null)
        {
            throw new ArgumentNullException(StringTable.GetString(-489453227));
        }
        if (target == null)
        {
            throw new ArgumentNullException(StringTable.GetString(-489487965));
        }
        if (progress == null)
        {
            throw new ArgumentNullException(StringTable.GetString(-489453197));
        }
        // This check runs before any work, so files are never touched while the simulator process
        // is running.
        if (IsSimulatorRunning(sim))
        {
            NotifySimulatorRunning(sim.SimName, operationType, package.UiName);
            return;
        }
        switch (operationType)
        {
            case AddonPackage.ActionKind.Update:
            case AddonPackage.ActionKind.Rollback:
            case AddonPackage.ActionKind.Repair:
            {
                LiveryInstaller3 updateInstaller = new LiveryInstaller3();
                // Only this path sets the maximum. The other paths rely on whatever maximum the
                // bar already has.
                progress.ProgressBarMaxValue = 100d;
                updateInstaller.AddProgressListener((value, text) => ReportProgress(progress, value, text));
                // ConfigureAwait(false) lets the rest of this method run off the UI thread, which
                // is why every progress callback goes through ReportProgress.
                await updateInstaller.InstallAsync(AppContext.AppContext.GetCurrentChannel(), package, sim, default(CancellationToken)).ConfigureAwait(false);
                break;
            }
            case AddonPackage.ActionKind.Install:
                try
                {
                    await DownloadPackageAsync(package, target, progress, sim).ConfigureAwait(false);
                    ExecuteInstall(package, target, progress, sim);
                }
                catch (Exception ex)
                {
                    string title = StringTable.GetString(-489521716) + package.UiName;
                    ToastNotifier.ShowToast(title, $"{StringTable.GetString(-489521756)}{package.UiName}{StringTable.GetString(-489452553)}{sim.SimName}{StringTable.GetString(-489478327)}{ex.Message}", true);
                    FileLogger.Log($"{StringTable.GetString(-489521764)}{package.UiName}{StringTable.GetString(-489452553)}{sim.SimName}{StringTable.GetString(-489478327)}{ex.Message}");
                    // When no application context exists, the store-layout flag defaults to true.
                    FileLogger.LogMessage($"{StringTable.GetString(-489521764)}{package.UiName}{StringTable.GetString(-489452553)}{sim.SimName}{StringTable.GetString(-489478327)}{ex}", AppContext.AppContext?.GetStoreLayoutEnabled() ?? true, false);
                    // The exception is rethrown after the toast and log, so the caller still sees
                    // the failure with its original stack.
                    throw;
                }
                break;
            case AddonPackage.ActionKind.Uninstall:
                try
                {
                    LiveryInstaller4 uninstaller = new LiveryInstaller4();
                    uninstaller.AddProgressHandler((value, text) => ReportProgress(progress, value, text));
                    uninstaller.InstallProduct(sim, package, target);
                }
                catch (Exception ex)
                {
                    string title = StringTable.GetString(-489522051) + package.UiName;
                    ToastNotifier.ShowToast(title, $"{StringTable.GetString(-489522051)}{package.UiName}{StringTable.GetString(-489452553)}{sim.SimName}{StringTable.GetString(-489478327)}{ex.Message}", true);
                    FileLogger.Log($"{StringTable.GetString(-489522093)}{package.UiName}{StringTable.GetString(-489452553)}{sim.SimName}{StringTable.GetString(-489478327)}{ex}");
                    throw;
                }
                break;
            default:
                throw new ArgumentOutOfRangeException(StringTable.GetString(-489522114), operationType, null);
        }
    }

    /// <summary>
    /// The progress bar is not checked here. ReportProgress skips a null bar.
    /// </summary>
    public static async Task ApplyAsync(SyncJob job, Simulator sim, UpdateInfo2 target, AddonPackage.ActionKind operationType, ProgressBarBase progress)
    {
        if (job == null)
        {
            throw new ArgumentNullException(StringTable.GetString(-489522409));
        }
        if (sim == null)
        {
            throw new ArgumentNullException(StringTable.GetString(-489453227));
        }
        if (target == null)
        {
            throw new ArgumentNullException(StringTable.GetString(-489487965));
        }
        if (IsSimulatorRunning(sim))
        {
            NotifySimulatorRunning(sim.SimName, operationType, job.GetLabel());
            return;
        }
        switch (operationType)
        {
            case AddonPackage.ActionKind.Update:
            case AddonPackage.ActionKind.Rollback:
            case AddonPackage.ActionKind.Repair:
                break;
            case AddonPackage.ActionKind.Install:
                try
                {
                    await PrepareContentAsync(job, target, sim, progress).ConfigureAwait(false);
                    ExecuteInstall(job, target, sim, progress);
                }
                catch (Exception ex)
                {
                    string title = StringTable.GetString(-489521716) + job.GetLabel();
                    ToastNotifier.ShowToast(title, $"{StringTable.GetString(-489521756)}{job.GetLabel()}{StringTable.GetString(-489452553)}{sim.SimName}{StringTable.GetString(-489478327)}{ex.Message}", true);
                    FileLogger.Log($"{StringTable.GetString(-489522143)}{job.GetLabel()}{StringTable.GetString(-489452553)}{sim.SimName}{StringTable.GetString(-489478327)}{ex.Message}");
                    FileLogger.LogMessage($"{StringTable.GetString(-489522143)}{job.GetLabel()}{StringTable.GetString(-489452553)}{sim.SimName}{StringTable.GetString(-489478327)}{ex}", AppContext.AppContext?.GetStoreLayoutEnabled() ?? true, false);
                    throw;
                }
                break;
            case AddonPackage.ActionKind.Uninstall:
            {
                // Unlike the package overload, this uninstall is not wrapped, so its failures are
                // not toasted or logged here.
                LiveryInstaller uninstaller = new LiveryInstaller();
                uninstaller.HandleInstallRequest(job, sim);
                break;
            }
            default:
                throw new ArgumentOutOfRangeException(StringTable.GetString(-489522114), operationType, null);
        }
    }

    /// <summary>
    /// Returns false for a null simulator or an unknown simulator type. A failed process lookup is
    /// logged and counted as not running, so a lookup error never blocks the operation.
    /// </summary>
    private static bool IsSimulatorRunning(Simulator sim)
    {
        if (sim == null)
        {
            return false;
        }
        string[] processNames;
        switch (sim.GetSimType())
        {
            case Simulator.SimType.v4:
            case Simulator.SimType.v5:
            case Simulator.SimType.v6:
                processNames = new string[] { StringTable.GetString(-489522162) };
                break;
            case Simulator.SimType.MSFS:
                processNames = new string[] { StringTable.GetString(-489440680) };
                break;
            case Simulator.SimType.MSFS2024:
                processNames = new string[] { StringTable.GetString(-489487268) };
                break;
            default:
                processNames = Array.Empty<string>();
                break;
        }
        // Any stops at the first name that has a live process.
        return processNames.Any(name =>
        {
            try
            {
                return ArrayHelpers.HasElements(Process.GetProcessesByName(name));
            }
            catch (Exception ex)
            {
                FileLogger.LogMessage(StringTable.GetString(-489522377) + name + StringTable.GetString(-489462531) + ex.Message, AppContext.AppContext?.GetStoreLayoutEnabled() ?? true, false);
                return false;
            }
        });
    }

    private static void NotifySimulatorRunning(string simName, AddonPackage.ActionKind operationType, string label)
    {
        string message = $"{simName}{StringTable.GetString(-489521935)}{operationType}{StringTable.GetString(-489452553)}{label}{StringTable.GetString(-489521965)}";
        FileLogger.Log(message);
        ToastNotifier.ShowToast(StringTable.GetString(-489521969), message, true);
    }

    /// <summary>
    /// Callers may be on a worker thread. Without a WPF application (no dispatcher) or on the UI
    /// thread, the bar is set directly. Otherwise the update is marshalled synchronously, so the
    /// calling thread waits until the UI has applied it.
    /// </summary>
    private static void ReportProgress(ProgressBarBase progress, int value, string text)
    {
        if (progress == null)
        {
            return;
        }
        Dispatcher dispatcher = Application.Current?.Dispatcher;
        if (dispatcher == null || dispatcher.CheckAccess())
        {
            ApplyProgress();
            return;
        }
        dispatcher.Invoke(ApplyProgress);

        void ApplyProgress()
        {
            progress.ProgressBarValue = value;
            progress.ProgressBarText = text;
        }
    }

    /// <summary>
    /// The null checks repeat those in ApplyAsync, but here they also log the current channel and
    /// active simulator type for diagnosis.
    /// </summary>
    private static async Task DownloadPackageAsync(AddonPackage package, UpdateInfo2 target, ProgressBarBase progress, Simulator sim)
    {
        if (package == null)
        {
            FileLogger.Log($"{StringTable.GetString(-489522639)}{AppContext.AppContext.GetCurrentChannel()}{StringTable.GetString(-489522433)}{AppContext.AppContext.GetActiveSimulator()?.GetSimType()}");
            throw new ArgumentNullException(StringTable.GetString(-489453213));
        }
        if (target == null)
        {
            FileLogger.Log($"{StringTable.GetString(-489522463)}{AppContext.AppContext.GetCurrentChannel()}{StringTable.GetString(-489522433)}{AppContext.AppContext.GetActiveSimulator()?.GetSimType()}");
            throw new ArgumentNullException(StringTable.GetString(-489487965));
        }
        // The licensing service must return at least three keys. Index 1 is the manifest URL and
        // index 2 the version string. Index 0 is not used here.
        string[] keys = ActivationService.LookupComputerKeys(package.Name, target.GetCurrentRelease().ToString());
        if (keys == null || keys.Length < 3)
        {
            throw new InvalidOperationException($"{StringTable.GetString(-489522518)}{package.Name}{StringTable.GetString(-489480075)}{target.GetCurrentRelease()}{StringTable.GetString(-489452553)}{package.SimType}");
        }
        target.SetManifest(keys[1]);
        // The manifest must be an absolute URI before a local path is derived from it. A relative
        // or blank value stops the install before any download.
        if (string.IsNullOrWhiteSpace(target.GetManifest()) || !Uri.IsWellFormedUriString(target.GetManifest(), UriKind.Absolute))
        {
            FileLogger.Log(StringTable.GetString(-489521807) + package.Name + StringTable.GetString(-489478327) + target.GetManifest());
            throw new UriFormatException(StringTable.GetString(-489521839) + target.GetManifest());
        }
        // Version.TryParse needs at least major.minor. For example, "2.1.0" gives 2.1.0, while "2"
        // fails and throws here.
        if (!Version.TryParse(keys[2], out Version version))
        {
            FileLogger.Log(StringTable.GetString(-489521861) + package.Name + StringTable.GetString(-489478327) + keys[2]);
            throw new FormatException(StringTable.GetString(-489521895) + keys[2]);
        }
        target.SetVersion(version);
        // The local target path comes from the manifest URL. An empty result aborts the install
        // before downloading.
        target.SetLocalPath(SimulatorHelpers.ExtractTargetPath(target.GetManifest()));
        if (string.IsNullOrWhiteSpace(target.GetLocalPath()))
        {
            FileLogger.Log(StringTable.GetString(-489521672) + target.GetManifest());
            throw new InvalidOperationException(StringTable.GetString(-489522580) + target.GetManifest());
        }
        DownloadManager downloader = new DownloadManager();
        downloader.TextProgressChanged += (value, text) => ReportProgress(progress, value, text);
        // With the default token, this download cannot be cancelled from here.
        await downloader.DownloadProduct(progress, package, target, sim, default(CancellationToken)).ConfigureAwait(false);
    }

    public static void ExecuteInstall(AddonPackage package, UpdateInfo2 target, ProgressBarBase progress, Simulator sim)
    {
        if (package == null)
        {
            throw new ArgumentNullException(StringTable.GetString(-489522026));
        }
        if (target == null)
        {
            throw new ArgumentNullException(StringTable.GetString(-489522019));
        }
        if (sim == null)
        {
            throw new ArgumentNullException(StringTable.GetString(-489522048));
        }
        AircraftInstaller installer = new AircraftInstaller();
        installer.AddProgressHandler((value, text) => ReportProgress(progress, value, text));
        // Spots aircraft install from the downloaded archive. Every other aircraft type goes
        // through InstallPackage.
        if (package.Aircraft != ProductManager.AircraftType.Spots)
        {
            installer.InstallPackage(sim, package, 0, target, progress);
            return;
        }
        installer.InstallFromArchive(sim, target);
    }

    private static async Task PrepareContentAsync(SyncJob job, UpdateInfo2 target, Simulator sim, ProgressBarBase progress)
    {
        if (job == null)
        {
            throw new ArgumentNullException(StringTable.GetString(-489522409));
        }
        if (target == null)
        {
            throw new ArgumentNullException(StringTable.GetString(-489487965));
        }
        if (sim == null)
        {
            throw new ArgumentNullException(StringTable.GetString(-489453227));
        }
        string manifest;
        // Only Livery and AirlinePack jobs have a manifest source. Any other type throws, and the
        // Install branch of ApplyAsync turns that into a toast and a log entry.
        switch (job.Context().GetPackType())
        {
            case ProductManager.PackType.Livery:
                manifest = ActivationService.FetchEdition(job.Context().GetId().ToString());
                break;
            case ProductManager.PackType.AirlinePack:
                manifest = ActivationService.FetchUpgradeOptions(job.Context().GetId().ToString());
                break;
            default:
                throw new InvalidOperationException($"{StringTable.GetString(-489522407)}{job.Context().GetPackType()}");
        }
        target.SetManifest(manifest);
        if (string.IsNullOrWhiteSpace(target.GetManifest()) || !Uri.IsWellFormedUriString(target.GetManifest(), UriKind.Absolute))
        {
            FileLogger.Log(StringTable.GetString(-489522202) + job.GetLabel() + StringTable.GetString(-489478327) + target.GetManifest());
            throw new UriFormatException(StringTable.GetString(-489522226) + target.GetManifest());
        }
        // Unlike the package path, the version comes from the job context rather than from the
        // licensing service.
        target.SetVersion(job.Context().GetVersion());
        target.SetLocalPath(SimulatorHelpers.ExtractTargetPath(target.GetManifest()));
        if (string.IsNullOrWhiteSpace(target.GetLocalPath()))
        {
            FileLogger.Log(StringTable.GetString(-489522288) + target.GetManifest());
            throw new InvalidOperationException(StringTable.GetString(-489522580) + target.GetManifest());
        }
        DownloadManager downloader = new DownloadManager();
        downloader.TextProgressChanged += (value, text) => ReportProgress(progress, value, text);
        await downloader.DownloadProductInfo(progress, job, target, sim, default(CancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// The job, target and simulator must be non-null. Progress is passed through to
    /// ReportProgress, which tolerates null.
    /// </summary>
    public static void ExecuteInstall(SyncJob job, UpdateInfo2 target, Simulator sim, ProgressBarBase progress)
    {
        if (job == null)
        {
            throw new ArgumentNullException(StringTable.GetString(-489521289));
        }
        if (target == null)
        {
            throw new ArgumentNullException(StringTable.GetString(-489521286));
        }
        if (sim == null)
        {
            throw new ArgumentNullException(StringTable.GetString(-489521311));
        }
        LiveryInstaller2 installer = new LiveryInstaller2();
        installer.AddProgressHandler((value, text) => ReportProgress(progress, value, text));
        installer.Install(job, sim, target);
    }
}
