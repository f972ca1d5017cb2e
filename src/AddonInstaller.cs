/*
 * Runs install, update, rollback, repair and uninstall actions against a chosen simulator, for
 * catalog products and for component add-ons. Progress goes into a view model, and failures go to
 * toasts and the log. Each public entry point validates its arguments, returns early with a notice
 * if the simulator's process is found running, and then dispatches on the action kind. An install
 * has two ordered steps: a prepare method writes the download address, version and local path into
 * the shared PackageInfo and awaits the download, and only then does InstallAddon unpack the
 * package. Every installer and downloader created here reports progress through UpdateProgress.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Launcher;

internal static class AddonInstaller
{
    /// <summary>
    /// Null checks run before the running-simulator check, so a null argument throws even while the
    /// simulator is open. A running simulator returns a completed task after the notice, so callers
    /// cannot tell from the task alone that nothing was done.
    /// </summary>
    public static async Task RunOperationAsync(Product product, Simulators sim, PackageInfo packageInfo, Product.ActionKind action, ViewModelBase viewModel)
    {
        if (product == null)
        {
            throw new ArgumentNullException(ResourceStrings.GetString(-489453213));
        }
        if (sim == null)
        {
            throw new ArgumentNullException(ResourceStrings.GetString(-489453227));
        }
        if (packageInfo == null)
        {
            throw new ArgumentNullException(ResourceStrings.GetString(-489487965));
        }
        if (viewModel == null)
        {
            throw new ArgumentNullException(ResourceStrings.GetString(-489453197));
        }
        if (IsSimulatorRunning(sim))
        {
            NotifySimulatorRunning(sim.SimName, action, product.UiName);
            return;
        }
        // Update, Rollback and Repair share one path through PackageInstaller, which receives the
        // current channel. It does not receive packageInfo.
        switch (action)
        {
            case Product.ActionKind.Update:
            case Product.ActionKind.Rollback:
            case Product.ActionKind.Repair:
                {
                    PackageInstaller installer = new PackageInstaller();
                    // The maximum is set to 100 only on this branch, so progress values from
                    // PackageInstaller are read on a 0 to 100 scale. The other branches leave the
                    // maximum as it was.
                    viewModel.ProgressBarMaxValue = 100.0;
                    installer.AddProgressListener((value, text) => UpdateProgress(viewModel, value, text));
                    // The default token means this install cannot be cancelled.
                    // ConfigureAwait(false) lets the code after the await run off the UI thread,
                    // which is why UpdateProgress checks dispatcher access.
                    await installer.InstallAsync(AppContext.Current2.GetChannel(), product, sim, default(CancellationToken)).ConfigureAwait(false);
                    break;
                }
            case Product.ActionKind.Install:
                try
                {
                    // PrepareInstallAsync must finish first, because InstallAddon reads the
                    // address, version and local path it stored and expects the downloaded file to
                    // exist.
                    await PrepareInstallAsync(product, packageInfo, viewModel, sim).ConfigureAwait(false);
                    InstallAddon(product, packageInfo, viewModel, sim);
                }
                catch (Exception ex)
                {
                    string title = ResourceStrings.GetString(-489521716) + product.UiName;
                    ShowFailureToast(title, $"{ResourceStrings.GetString(-489521756)}{product.UiName}{ResourceStrings.GetString(-489452553)}{sim.SimName}{ResourceStrings.GetString(-489478327)}{ex.Message}");
                    Logger.Log($"{ResourceStrings.GetString(-489521764)}{product.UiName}{ResourceStrings.GetString(-489452553)}{sim.SimName}{ResourceStrings.GetString(-489478327)}{ex.Message}");
                    // With no current context the null-coalescing yields true for the first flag.
                    Logger.Log($"{ResourceStrings.GetString(-489521764)}{product.UiName}{ResourceStrings.GetString(-489452553)}{sim.SimName}{ResourceStrings.GetString(-489478327)}{ex}", AppContext.Current2?.IsSteamInstall() ?? true, false);
                    throw;
                }
                break;
            // Uninstall runs synchronously inside the async method, so the returned task completes
            // only after removal ends.
            case Product.ActionKind.Uninstall:
                try
                {
                    ProductRemover remover = new ProductRemover();
                    remover.AddProgressHandler((value, text) => UpdateProgress(viewModel, value, text));
                    remover.UninstallProduct(sim, product, packageInfo);
                }
                catch (Exception ex)
                {
                    string title = ResourceStrings.GetString(-489522051) + product.UiName;
                    ShowFailureToast(title, $"{ResourceStrings.GetString(-489522051)}{product.UiName}{ResourceStrings.GetString(-489452553)}{sim.SimName}{ResourceStrings.GetString(-489478327)}{ex.Message}");
                    // Unlike install, this branch writes only one log entry, and it carries the
                    // full exception.
                    Logger.Log($"{ResourceStrings.GetString(-489522093)}{product.UiName}{ResourceStrings.GetString(-489452553)}{sim.SimName}{ResourceStrings.GetString(-489478327)}{ex}");
                    throw;
                }
                break;
            default:
                // An action value outside the enum's handled cases throws, with the argument name
                // taken from ResourceStrings.
                throw new ArgumentOutOfRangeException(ResourceStrings.GetString(-489522114), action, null);
        }
    }

    /// <summary>
    /// viewModel is not null-checked here. A null view model still works for progress because
    /// UpdateProgress returns early on null.
    /// </summary>
    public static async Task RunOperationAsync(ComponentInstaller addon, Simulators sim, PackageInfo packageInfo, Product.ActionKind action, ViewModelBase viewModel)
    {
        if (addon == null)
        {
            throw new ArgumentNullException(ResourceStrings.GetString(-489522409));
        }
        if (sim == null)
        {
            throw new ArgumentNullException(ResourceStrings.GetString(-489453227));
        }
        if (packageInfo == null)
        {
            throw new ArgumentNullException(ResourceStrings.GetString(-489487965));
        }
        if (IsSimulatorRunning(sim))
        {
            NotifySimulatorRunning(sim.SimName, action, addon.GetProductName());
            return;
        }
        switch (action)
        {
            case Product.ActionKind.Install:
                try
                {
                    await PrepareUpdateAsync(addon, packageInfo, sim, viewModel).ConfigureAwait(false);
                    InstallAddon(addon, packageInfo, sim, viewModel);
                }
                catch (Exception ex)
                {
                    string title = ResourceStrings.GetString(-489521716) + addon.GetProductName();
                    ShowFailureToast(title, $"{ResourceStrings.GetString(-489521756)}{addon.GetProductName()}{ResourceStrings.GetString(-489452553)}{sim.SimName}{ResourceStrings.GetString(-489478327)}{ex.Message}");
                    Logger.Log($"{ResourceStrings.GetString(-489522143)}{addon.GetProductName()}{ResourceStrings.GetString(-489452553)}{sim.SimName}{ResourceStrings.GetString(-489478327)}{ex.Message}");
                    Logger.Log($"{ResourceStrings.GetString(-489522143)}{addon.GetProductName()}{ResourceStrings.GetString(-489452553)}{sim.SimName}{ResourceStrings.GetString(-489478327)}{ex}", AppContext.Current2?.IsSteamInstall() ?? true, false);
                    throw;
                }
                break;
            // Component uninstall goes through LiveryInstaller.HandleStateChange with no progress
            // handler and no catch, so its exceptions propagate without a toast or log entry.
            case Product.ActionKind.Uninstall:
                LiveryInstaller liveryInstaller = new LiveryInstaller();
                liveryInstaller.HandleStateChange(addon, sim);
                break;
            case Product.ActionKind.Update:
            case Product.ActionKind.Rollback:
            // These three actions are accepted with no work, and the task completes successfully.
            case Product.ActionKind.Repair:
                break;
            default:
                throw new ArgumentOutOfRangeException(ResourceStrings.GetString(-489522114), action, null);
        }
    }

    private static void ShowFailureToast(string title, string message)
    {
        ToastNotifier.ShowToast(title, message, true);
    }

    /// <summary>
    /// A null simulator counts as not running. The three older kinds share one process name. An
    /// unknown kind gets an empty array, so Any returns false and the action proceeds.
    /// </summary>
    private static bool IsSimulatorRunning(Simulators sim)
    {
        if (sim == null)
        {
            return false;
        }
        Simulators.SimulatorKind kind = sim.GetKind();
        string[] processNames;
        switch (kind)
        {
            case Simulators.SimulatorKind.v4:
            case Simulators.SimulatorKind.v5:
            case Simulators.SimulatorKind.v6:
                processNames = new string[] { ResourceStrings.GetString(-489522162) };
                break;
            case Simulators.SimulatorKind.MSFS:
                processNames = new string[] { ResourceStrings.GetString(-489440680) };
                break;
            case Simulators.SimulatorKind.MSFS2024:
                processNames = new string[] { ResourceStrings.GetString(-489487268) };
                break;
            default:
                processNames = Array.Empty<string>();
                break;
        }
        // Any stops at the first name whose process is found.
        return processNames.Any(IsProcessRunning);
    }

    /// <summary>
    /// Any exception from the process lookup is logged and treated as "not running", so a failed
    /// lookup lets the operation go ahead instead of blocking it.
    /// </summary>
    private static bool IsProcessRunning(string processName)
    {
        try
        {
            return ArrayHelpers.HasElements<Process>(Process.GetProcessesByName(processName));
        }
        catch (Exception ex)
        {
            string text = ResourceStrings.GetString(-489522377) + processName + ResourceStrings.GetString(-489462531) + ex.Message;
            Logger.Log(text, AppContext.Current2?.IsSteamInstall() ?? true, false);
        }
        return false;
    }

    private static void NotifySimulatorRunning(string simName, Product.ActionKind action, string productName)
    {
        // The enum action is written by its name through interpolation. The same text goes to the
        // log and to the toast.
        string text = $"{simName}{ResourceStrings.GetString(-489521935)}{action}{ResourceStrings.GetString(-489452553)}{productName}{ResourceStrings.GetString(-489521965)}";
        Logger.Log(text);
        ToastNotifier.ShowToast(ResourceStrings.GetString(-489521969), text, true);
    }

    /// <summary>
    /// This runs from installer and downloader callbacks that may fire on worker threads. With no
    /// application dispatcher, or when already on the UI thread, it writes directly. Otherwise
    /// Invoke blocks the worker until the UI thread has applied both values, so the updates stay in
    /// order and the value always matches its text.
    /// </summary>
    private static void UpdateProgress(ViewModelBase viewModel, int value, string text)
    {
        if (viewModel == null)
        {
            return;
        }
        Dispatcher dispatcher = Application.Current?.Dispatcher;
        if (dispatcher == null || dispatcher.CheckAccess())
        {
            viewModel.ProgressBarValue = value;
            viewModel.ProgressBarText = text;
            return;
        }
        dispatcher.Invoke(delegate ()
        {
            viewModel.ProgressBarValue = value;
            viewModel.ProgressBarText = text;
        });
    }

    private static async Task PrepareInstallAsync(Product product, PackageInfo packageInfo, ViewModelBase viewModel, Simulators sim)
    {
        if (product == null)
        {
            // Before throwing, it logs the channel and the selected simulator's kind; a missing
            // selection prints as empty.
            Logger.Log($"{ResourceStrings.GetString(-489522639)}{AppContext.Current2.GetChannel()}{ResourceStrings.GetString(-489522433)}{AppContext.Current2.GetSelectedSim()?.GetKind()}");
            throw new ArgumentNullException(ResourceStrings.GetString(-489453213));
        }
        if (packageInfo == null)
        {
            Logger.Log($"{ResourceStrings.GetString(-489522463)}{AppContext.Current2.GetChannel()}{ResourceStrings.GetString(-489522433)}{AppContext.Current2.GetSelectedSim()?.GetKind()}");
            throw new ArgumentNullException(ResourceStrings.GetString(-489487965));
        }
        // The list is fetched by product name and package kind and must hold at least three
        // entries. Index 1 is read as the download address and index 2 as the version; index 0 is
        // not used here. A two-entry list throws InvalidOperationException.
        string[] array = LicenseClient.FetchLicenseList(product.Name, packageInfo.GetKind().ToString());
        if (array == null || array.Length < 3)
        {
            throw new InvalidOperationException($"{ResourceStrings.GetString(-489522518)}{product.Name}{ResourceStrings.GetString(-489480075)}{packageInfo.GetKind()}{ResourceStrings.GetString(-489452553)}{product.SimType}");
        }
        // The address is stored before it is validated, so the log and exception can show the
        // rejected value. Blank, relative or malformed addresses are all refused.
        packageInfo.SetName(array[1]);
        if (string.IsNullOrWhiteSpace(packageInfo.GetName()) || !Uri.IsWellFormedUriString(packageInfo.GetName(), UriKind.Absolute))
        {
            Logger.Log(ResourceStrings.GetString(-489521807) + product.Name + ResourceStrings.GetString(-489478327) + packageInfo.GetName());
            throw new UriFormatException(ResourceStrings.GetString(-489521839) + packageInfo.GetName());
        }
        Version version;
        // Version.TryParse needs two to four numeric parts: "1.2.3" parses, but "1" fails and
        // throws FormatException.
        if (!Version.TryParse(array[2], out version))
        {
            Logger.Log(ResourceStrings.GetString(-489521861) + product.Name + ResourceStrings.GetString(-489478327) + array[2]);
            throw new FormatException(ResourceStrings.GetString(-489521895) + array[2]);
        }
        packageInfo.SetVersion(version);
        // The local path is the file name of the download address, which the installers combine
        // with the add-on folder. An empty result means the address names no file, so the method
        // stops.
        packageInfo.SetFullPath(CacheCleaner.GetLocalPathForUrl(packageInfo.GetName()));
        if (string.IsNullOrWhiteSpace(packageInfo.GetFullPath()))
        {
            Logger.Log(ResourceStrings.GetString(-489521672) + packageInfo.GetName());
            throw new InvalidOperationException(ResourceStrings.GetString(-489522580) + packageInfo.GetName());
        }
        // A new downloader is made per call, and its handler is attached before the download
        // starts so that early progress reaches the view model.
        DownloadManager downloadManager = new DownloadManager();
        downloadManager.ProgressUpdated += (value, text) => UpdateProgress(viewModel, value, text);
        await downloadManager.StartProductDownloadAsync(viewModel, product, packageInfo, sim, default(CancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// This is public, so it can be called directly, but it expects packageInfo to be already
    /// filled and downloaded by PrepareInstallAsync. A null viewModel is allowed; progress is then
    /// dropped.
    /// </summary>
    public static void InstallAddon(Product product, PackageInfo packageInfo, ViewModelBase viewModel, Simulators sim)
    {
        if (product == null)
        {
            throw new ArgumentNullException(ResourceStrings.GetString(-489522026));
        }
        if (packageInfo == null)
        {
            throw new ArgumentNullException(ResourceStrings.GetString(-489522019));
        }
        if (sim == null)
        {
            throw new ArgumentNullException(ResourceStrings.GetString(-489522048));
        }
        AircraftInstaller installer = new AircraftInstaller();
        installer.AddProgressListener((value, text) => UpdateProgress(viewModel, value, text));
        // Aircraft other than Spots go through InstallPackage with a fixed 0 argument and the view
        // model. Spots goes through InstallFromArchive, which gets only the simulator and package
        // info.
        if (product.Aircraft != AddonManager.AircraftType.Spots)
        {
            installer.InstallPackage(sim, product, 0, packageInfo, viewModel);
            return;
        }
        installer.InstallFromArchive(sim, packageInfo);
    }

    private static async Task PrepareUpdateAsync(ComponentInstaller addon, PackageInfo packageInfo, Simulators sim, ViewModelBase viewModel)
    {
        if (addon == null)
        {
            throw new ArgumentNullException(ResourceStrings.GetString(-489522409));
        }
        if (packageInfo == null)
        {
            throw new ArgumentNullException(ResourceStrings.GetString(-489487965));
        }
        if (sim == null)
        {
            throw new ArgumentNullException(ResourceStrings.GetString(-489453227));
        }
        string text;
        int productId;
        // The address source depends on pack type. Livery queries the order field and AirlinePack
        // queries the owner field, both keyed by the revision number as a decimal string. Any
        // other type throws before anything is downloaded.
        switch (addon.GetProductContext().GetPackType())
        {
            case AddonManager.ContentKind.Livery:
                productId = addon.GetProductContext().GetRevision();
                text = LicenseClient.QueryOrderField(productId.ToString());
                break;
            case AddonManager.ContentKind.AirlinePack:
                productId = addon.GetProductContext().GetRevision();
                text = LicenseClient.QueryOwnerField(productId.ToString());
                break;
            default:
                throw new InvalidOperationException($"{ResourceStrings.GetString(-489522407)}{addon.GetProductContext().GetPackType()}");
        }
        packageInfo.SetName(text);
        if (string.IsNullOrWhiteSpace(packageInfo.GetName()) || !Uri.IsWellFormedUriString(packageInfo.GetName(), UriKind.Absolute))
        {
            Logger.Log(ResourceStrings.GetString(-489522202) + addon.GetProductName() + ResourceStrings.GetString(-489478327) + packageInfo.GetName());
            throw new UriFormatException(ResourceStrings.GetString(-489522226) + packageInfo.GetName());
        }
        // The version comes from the product context's LatestVersion, not from the server, so
        // there is no parsing step as in PrepareInstallAsync.
        packageInfo.SetVersion(addon.GetProductContext().LatestVersion);
        // Here the local path is derived and checked for emptiness the same way as for products.
        packageInfo.SetFullPath(CacheCleaner.GetLocalPathForUrl(packageInfo.GetName()));
        if (string.IsNullOrWhiteSpace(packageInfo.GetFullPath()))
        {
            Logger.Log(ResourceStrings.GetString(-489522288) + packageInfo.GetName());
            throw new InvalidOperationException(ResourceStrings.GetString(-489522580) + packageInfo.GetName());
        }
        DownloadManager downloadManager = new DownloadManager();
        downloadManager.ProgressUpdated += (value, progressText) => UpdateProgress(viewModel, value, progressText);
        // StartPackageDownloadAsync takes the component rather than a product, and it also cannot
        // be cancelled.
        await downloadManager.StartPackageDownloadAsync(viewModel, addon, packageInfo, sim, default(CancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// This is the public second step for components and expects PrepareUpdateAsync to have filled
    /// packageInfo. viewModel is not checked, and progress from LiveryInstaller2 goes through
    /// UpdateProgress.
    /// </summary>
    public static void InstallAddon(ComponentInstaller addon, PackageInfo packageInfo, Simulators sim, ViewModelBase viewModel)
    {
        if (addon == null)
        {
            throw new ArgumentNullException(ResourceStrings.GetString(-489521289));
        }
        if (packageInfo == null)
        {
            throw new ArgumentNullException(ResourceStrings.GetString(-489521286));
        }
        if (sim == null)
        {
            throw new ArgumentNullException(ResourceStrings.GetString(-489521311));
        }
        LiveryInstaller2 installer = new LiveryInstaller2();
        installer.AddProgressHandler((value, text) => UpdateProgress(viewModel, value, text));
        installer.Install(addon, sim, packageInfo);
    }
}
