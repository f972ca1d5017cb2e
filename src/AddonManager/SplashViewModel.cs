/*
 * Runs the splash screen. On construction it picks a random background image and, from that file's
 * name, a logo and logo position. It then runs a fixed startup sequence: load the product catalog,
 * choose an active simulator, load settings, check for an app update, merge server license data
 * into products, scan add-ons, run cleanup and start simulator monitoring. RunUpdateAsync moves
 * the sequence onto a thread-pool thread, so every UI action goes through the dispatcher given to
 * the constructor. Progress is a running sum of fixed increments, shown as a clamped percentage.
 * Most results are written to the shared AppContext.AppContext object, whose later steps depend on
 * earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace AddonManager
{

    internal sealed partial class SplashViewModel : ProgressBarBase
    {

        public static bool IsStartupDone;


        private string backgroundImageUri = null!;


        /// <summary>
        /// Running sum of every ReportProgress increment. It is never reset, so each step adds to
        /// the bar rather than setting it.
        /// </summary>
        private int progressTotal;

        /// <summary>
        /// Message from the most recent ReportProgress call. UpdateProgress joins it with the
        /// percentage to build ProgressText.
        /// </summary>
        private string progressMessage = null!;


        private Thickness imageMargin;


        private ImageSource logo = null!;

        private double progress;

        private string progressText = null!;


        /// <summary>
        /// UI dispatcher used for thread checks and for marshalling progress updates and message
        /// boxes off the startup thread.
        /// </summary>
        private readonly Dispatcher dispatcher;

        /// <summary>
        /// Loads the splash image at once, so the bound properties already have values before
        /// startup begins.
        /// </summary>
        public SplashViewModel(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
            LoadSplashImage();
        }

        /// <summary>
        /// Unlike Progress and ProgressText, this setter raises the change notification even when
        /// the value is unchanged.
        /// </summary>
        public string BackgroundImageUri
        {
            get { return backgroundImageUri; }
            set
            {
                backgroundImageUri = value;
                OnPropertyChanged(StringTable.GetString(-489432589));
            }
        }

        public Dispatcher Dispatcher => dispatcher;

        public double Progress
        {
            get { return progress; }
            set
            {
                // Skips the notification when the value is unchanged. This happens, for example,
                // once the clamped percentage sits at 100 while further increments arrive.
                if (progress == value)
                    return;
                progress = value;
                OnPropertyChanged(StringTable.GetString(-489430685));
            }
        }

        public string ProgressText
        {
            get { return progressText; }
            set
            {
                if (progressText == value)
                    return;
                progressText = value;
                OnPropertyChanged(StringTable.GetString(-489430702));
            }
        }

        public Thickness ImageMargin
        {
            get { return imageMargin; }
            set
            {
                imageMargin = value;
                OnPropertyChanged(StringTable.GetString(-489430719));
            }
        }

        public ImageSource Logo
        {
            get { return logo; }
            set
            {
                logo = value;
                OnPropertyChanged(StringTable.GetString(-489430721));
            }
        }

        /// <summary>
        /// Runs the startup sequence on a thread-pool thread, which is why ReportProgress and the
        /// message boxes marshal through Dispatcher.
        /// </summary>
        public Task RunUpdateAsync() => Task.Run(RunStartupAsync);

        private void LoadSplashImage()
        {
            try
            {
                // Picks one file at random from a folder under the data folder. A null or
                // whitespace result is handled below as "no image".
                string imagePath = FileUtilities.PickRandomFile(Path.Combine(ProductManager.GetDataFolder(), StringTable.GetString(-489462281), StringTable.GetString(-489462275), StringTable.GetString(-489430750)));
                string? selectedImage = imagePath;
                this.BackgroundImageUri = string.IsNullOrWhiteSpace(selectedImage) ? string.Empty : selectedImage;
                // When no image was found the file name is empty, so neither name check below
                // matches. The default logo and the upper position are used.
                string fileName = string.IsNullOrWhiteSpace(selectedImage) ? string.Empty : Path.GetFileName(selectedImage ?? string.Empty);
                // Markers in the chosen image's file name, compared without regard to case, pick
                // the logo variant and its vertical position.
                bool useAlternateLogo = fileName.Contains(StringTable.GetString(-489430754), StringComparison.OrdinalIgnoreCase);
                bool placeLogoLow = fileName.Contains(StringTable.GetString(-489430780), StringComparison.OrdinalIgnoreCase);
                string logoUri;
                if (useAlternateLogo)
                {
                    logoUri = StringTable.GetString(-489465379) + ProductManager.AppName + StringTable.GetString(-489430561);
                }
                else
                {
                    logoUri = StringTable.GetString(-489465379) + ProductManager.AppName + StringTable.GetString(-489430774);
                }

                // The logo URI is a fixed prefix, the application name and one of two suffixes. It
                // must form an absolute URI, or the constructor throws and the catch below handles
                // it.
                this.Logo = new BitmapImage(new Uri(logoUri, UriKind.Absolute));
                // The left offset stays at 387 in both cases; only the top changes. A file name
                // with the low-placement marker gets a top of 525, any other gets 65.
                this.ImageMargin = placeLogoLow ? new Thickness(387, 525, 0, 0) : new Thickness(387, 65, 0, 0);
            }
            catch (Exception exception)
            {
                // A failure here is only logged. Properties not yet assigned keep their previous
                // values; if the logo fails to load, ImageMargin stays at its default.
                FileLogger.Log(StringTable.GetString(-489430621));
                FileLogger.LogMessage(exception.ToString(), AppContext.AppContext?.GetStoreLayoutEnabled() ?? false, false);
            }
        }

        /// <summary>
        /// Each step depends on earlier AppContext state: products before simulators, the active
        /// simulator before its settings, and the catalog before license data is merged into it.
        /// </summary>
        public async Task RunStartupAsync()
        {
            // The total starts at 0, and these first two increments bring it to 10.
            ReportProgress(5, StringTable.GetString(-489427859));
            ReportProgress(5, StringTable.GetString(-489427878));
            AppContext.AppContext.Products = ProductCatalog.LoadProducts();
            // Startup cannot go on without products. An error box is shown synchronously on the UI
            // thread, then the exception ends the task.
            if (AppContext.AppContext.Products == null || AppContext.AppContext.Products.Count == 0)
            {
                FileLogger.Log(StringTable.GetString(-489427908));
                Dispatcher.Invoke(delegate
                {
                    MessageBox.Show(StringTable.GetString(-489428382), StringTable.GetString(-489428311), MessageBoxButton.OK, MessageBoxImage.Hand);
                });
                throw new InvalidOperationException(StringTable.GetString(-489427955));
            }

            // Session refresh and channel selection need the server, so they are skipped in
            // offline mode.
            if (!AppContext.AppContext.OfflineMode)
            {
                ActivationService.RefreshSession();
                AppContext.AppContext.SetAllowedChannels(SimulatorHelpers.GetChannelSelection());
            }

            ProductManager.IsDebugMode = true;
            ReportProgress(5, StringTable.GetString(-489427776));
            AppContext.AppContext.RefreshSimulators();
            AppContext.AppContext.EnsureActiveSimulator();
            ReportProgress(5, StringTable.GetString(-489427776));
            AppContext.AppContext.DetectServerRegion();
            ReportProgress(5, StringTable.GetString(-489427782));
            // When no simulator is already active, the first installed one wins, checked in the
            // order SimV4, SimV5, SimMsfs, SimMsfs2024. If none is installed, startup stops with
            // an error.
            if (AppContext.AppContext.GetActiveSimulator() == null)
            {
                if (AppContext.AppContext.SimV4.IsInstalled())
                {
                    AppContext.AppContext.SetActiveSimulator(AppContext.AppContext.SimV4);
                }
                else if (AppContext.AppContext.SimV5.IsInstalled())
                {
                    AppContext.AppContext.SetActiveSimulator(AppContext.AppContext.SimV5);
                }
                else if (AppContext.AppContext.SimMsfs.IsInstalled())
                {
                    AppContext.AppContext.SetActiveSimulator(AppContext.AppContext.SimMsfs);
                }
                else if (AppContext.AppContext.SimMsfs2024.IsInstalled())
                {
                    AppContext.AppContext.SetActiveSimulator(AppContext.AppContext.SimMsfs2024);
                }
                else
                {
                    FileLogger.Log(StringTable.GetString(-489427812));
                    Dispatcher.Invoke(delegate
                    {
                        MessageBox.Show(StringTable.GetString(-489427596), StringTable.GetString(-489428311), MessageBoxButton.OK, MessageBoxImage.Hand);
                    });
                    throw new InvalidOperationException(StringTable.GetString(-489427119));
                }
            }

            // From here on GetActiveSimulator() is assumed non-null, because the block above
            // either set one or threw.
            AppContext.AppContext.GetActiveSimulator().LoadSettings();
            ReportProgress(5, StringTable.GetString(-489427197));
            AppContext.AppContext.SimV4.LoadSettings();
            ReportProgress(5, StringTable.GetString(-489426965));
            AppContext.AppContext.SimV5.LoadSettings();
            ReportProgress(5, StringTable.GetString(-489426965));
            // The version check and update offer run only when online. Their failures are caught
            // inside CheckForAppUpdate, so startup continues.
            if (!AppContext.AppContext.OfflineMode)
            {
                AppContext.AppContext.ValidateVersionAndNotify();
                CheckForAppUpdate();
            }

            if (!AppContext.AppContext.OfflineMode)
            {
                AppContext.AppContext.GetDownloadQueue().Resume();
            }

            if (!AppContext.AppContext.OfflineMode)
            {
                // Reloads the catalog after the online steps above and applies the same
                // empty-catalog rule as the first load.
                AppContext.AppContext.Products = ProductCatalog.LoadProducts();
                if (AppContext.AppContext.Products == null || AppContext.AppContext.Products.Count == 0)
                {
                    FileLogger.Log(StringTable.GetString(-489427007));
                    Dispatcher.Invoke(delegate
                    {
                        MessageBox.Show(StringTable.GetString(-489428382), StringTable.GetString(-489428311), MessageBoxButton.OK, MessageBoxImage.Hand);
                    });
                    throw new InvalidOperationException(StringTable.GetString(-489427955));
                }
            }

            // A null result leaves any existing Tools list in place rather than clearing it.
            List<AddonInstaller>? tools = LiveryRepository.GetAllLiveries();
            if (tools != null)
            {
                AppContext.AppContext.Tools = tools;
            }

            ReportProgress(5, StringTable.GetString(-489426965));
            List<AirlinePackInstaller>? notifications = LiveryRepository.GetAircraftLiveries();
            if (notifications != null)
            {
                AppContext.AppContext.Notifications = notifications;
            }

            ReportProgress(5, StringTable.GetString(-489427339));
            ReportProgress(5, StringTable.GetString(-489427356));
            ReportProgress(5, StringTable.GetString(-489427349));
            // A null result becomes an empty list, so ApplyEntrySelection always gets a list.
            AppContext.AppContext.Entries = LiveryRepository.GetListItems() ?? new List<ConfigEntry>();
            AppContext.AppContext.ApplyEntrySelection();
            // The config source is loaded only if at least one of SimMsfs and SimMsfs2024 is
            // installed.
            if (AppContext.AppContext.SimMsfs.IsInstalled() || AppContext.AppContext.SimMsfs2024.IsInstalled())
            {
                AppContext.AppContext.LoadConfigSource();
            }

            ReportProgress(5, StringTable.GetString(-489427384));
            if (!AppContext.AppContext.OfflineMode)
            {
                AppContext.AppContext.GetCurrentChannel();
                ProductManager.ReleaseChannel channel = AppContext.AppContext.GetCurrentChannel();
                // License data is requested for the current release channel by its enum name. A
                // null result is logged, and the products keep their current server fields.
                List<ServerInfo>? serverInfos = ActivationService.LoadLicenses(channel.ToString());
                if (serverInfos != null)
                {
                    foreach (ServerInfo currentProductInfo in serverInfos)
                    {
                        // Each server entry adds 2 to the total before matching, so the bar
                        // advances even when no product matches.
                        ReportProgress(2, StringTable.GetString(-489427438));
                        // Every product whose ProductNumber equals the entry's GetMaxConnections()
                        // value gets that entry's server version and enabled flag. Later entries
                        // overwrite earlier ones for the same product.
                        foreach (AddonPackage item in AppContext.AppContext.Products.Where((AddonPackage product) => product.ProductNumber == currentProductInfo.GetMaxConnections()))
                        {
                            item.LatestServerVersion = currentProductInfo.ServerVersion;
                            item.IsAvailable = currentProductInfo.GetIsEnabled();
                        }
                    }
                }
                else
                {
                    FileLogger.Log(StringTable.GetString(-489427441));
                }
            }

            ReportProgress(1, StringTable.GetString(-489427233));
            if (AppContext.AppContext.SimMsfs.IsInstalled())
            {
                // Installed SimMsfs and SimMsfs2024 always get an add-on scan. The active
                // simulator is scanned only when NeedsScan() says so.
                AppContext.AppContext.SimMsfs.ScanAddons(false);
            }

            if (AppContext.AppContext.SimMsfs2024.IsInstalled())
            {
                AppContext.AppContext.SimMsfs2024.ScanAddons(false);
            }

            if (AppContext.AppContext.GetActiveSimulator().NeedsScan())
            {
                AppContext.AppContext.GetActiveSimulator().ScanAddons(false);
            }

            PrepareSimulator(AppContext.AppContext.SimMsfs);
            PrepareSimulator(AppContext.AppContext.SimMsfs2024);
            AppContext.AppContext.GetCurrentChannel();
            FileLogger.Log($"{StringTable.GetString(-489427249)}{AppContext.AppContext.GetCurrentChannel()}");
            ReportProgress(1, StringTable.GetString(-489427233));
            // The stored update status is recomputed only when the active simulator reports an
            // available update or a needed repair.
            if (AppContext.AppContext.GetActiveSimulator().IsUpdateAvailable() || AppContext.AppContext.GetActiveSimulator().IsRepairNeeded())
            {
                AppContext.AppContext.SetLatestUpdateStatus(AppContext.AppContext.ComputeLatestUpdateStatus());
            }

            try
            {
                string processName = StringTable.GetString(-489440680);
                string otherProcessName = StringTable.GetString(-489487268);
                Process[] processesByName = Process.GetProcessesByName(processName);
                Process[] processesByName2 = Process.GetProcessesByName(otherProcessName);
                // Cleanup runs only if at least one of the two simulators requires it and neither
                // named process is running.
                if ((AppContext.AppContext.SimMsfs.RequiresCleanup() || AppContext.AppContext.SimMsfs2024.RequiresCleanup()) && processesByName.Length == 0 && processesByName2.Length == 0)
                {
                    // A failure to apply the aircraft config is logged, and the cleanup below
                    // still runs.
                    try
                    {
                        SimulatorHelpers.ApplyAircraftConfig(AppContext.AppContext.GetShowAdvancedOptions());
                    }
                    catch (Exception configException)
                    {
                        FileLogger.Log(StringTable.GetString(-489428986));
                        FileLogger.LogMessage(StringTable.GetString(-489428758) + configException, AppContext.AppContext.GetStoreLayoutEnabled(), false);
                    }

                    if (AppContext.AppContext.SimMsfs.RequiresCleanup())
                    {
                        // The install source picks the cleanup path: Single gets a full cleanup,
                        // Store a secondary-install cleanup, and Subscription a primary-install
                        // cleanup. Any other source value does nothing.
                        if (AppContext.AppContext.GetMsfsSource() == ProductManager.StoreKind.Single)
                        {
                            InstallManager.RunFullCleanup(InstallManager.GameEdition.Msfs2020, AppContext.AppContext.GetShowAdvancedOptions());
                        }
                        else
                        {
                            if (AppContext.AppContext.GetMsfsSource() == ProductManager.StoreKind.Store)
                            {
                                InstallManager.CleanSecondaryInstall(InstallManager.GameEdition.Msfs2020, AppContext.AppContext.GetShowAdvancedOptions());
                            }

                            if (AppContext.AppContext.GetMsfsSource() == ProductManager.StoreKind.Subscription)
                            {
                                InstallManager.CleanPrimaryInstall(InstallManager.GameEdition.Msfs2020, AppContext.AppContext.GetShowAdvancedOptions());
                            }
                        }
                    }

                    if (AppContext.AppContext.SimMsfs2024.RequiresCleanup())
                    {
                        if (AppContext.AppContext.GetMsfs2024Source() == ProductManager.StoreKind.Single)
                        {
                            InstallManager.RunFullCleanup(InstallManager.GameEdition.Msfs2024, AppContext.AppContext.GetShowAdvancedOptions());
                        }
                        else
                        {
                            if (AppContext.AppContext.GetMsfs2024Source() == ProductManager.StoreKind.Store)
                            {
                                InstallManager.CleanSecondaryInstall(InstallManager.GameEdition.Msfs2024, AppContext.AppContext.GetShowAdvancedOptions());
                            }

                            if (AppContext.AppContext.GetMsfs2024Source() == ProductManager.StoreKind.Subscription)
                            {
                                InstallManager.CleanPrimaryInstall(InstallManager.GameEdition.Msfs2024, AppContext.AppContext.GetShowAdvancedOptions());
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failure in the cleanup stage is logged and does not stop startup, so
                // monitoring still starts.
                FileLogger.Log(StringTable.GetString(-489427294));
                FileLogger.LogMessage(e.ToString(), AppContext.AppContext.GetStoreLayoutEnabled(), false);
            }

            // The final increment of 10 closes the sequence. With no server entries and no earlier
            // exit the total is 77; each server entry adds 2.
            SimMonitor.StartWatching();
            ReportProgress(10, StringTable.GetString(-489430660));
        }

        /// <summary>
        /// May be called from any thread. The fields are written on the caller's thread, and
        /// Dispatcher.Invoke is synchronous, so UpdateProgress reads the new values before this
        /// method returns.
        /// </summary>
        private void ReportProgress(int increment, string? message)
        {
            progressTotal += increment;
            progressMessage = message ?? string.Empty;
            // CheckAccess avoids a needless dispatch when the caller is already on the UI thread.
            if (Dispatcher.CheckAccess())
            {
                UpdateProgress();
            }
            else
            {
                Dispatcher.Invoke(UpdateProgress);
            }
        }

        private void UpdateProgress()
        {
            // The total maps one to one onto a percentage, for example a total of 35 becomes 35.0.
            // It is capped at 100 once enough server entries push the sum past 100.
            double percent = (double)progressTotal / (double)100 * 100.0;
            if (percent > 100.0)
            {
                percent = 100.0;
            }

            Progress = percent;
            // The shown number is the truncated integer of Progress, placed between the current
            // message and two fixed text parts.
            ProgressText = $"{progressMessage}{StringTable.GetString(-489430923)}{(int)Progress}{StringTable.GetString(-489430917)}";
        }

        /// <summary>
        /// Compares the server's advertised version for the current channel with the installed
        /// version and offers an update when the installed one is older. Any exception, including a
        /// bad version string from Version.Parse, is logged and swallowed.
        /// </summary>
        private void CheckForAppUpdate()
        {
            string[]? parts = default(string[]);
            string channelName = default(string)!;
            ProductManager.ReleaseChannel channel = default(ProductManager.ReleaseChannel);
            try
            {
                channel = AppContext.AppContext.GetCurrentChannel();
                channelName = channel.ToString();
                channel = AppContext.AppContext.GetCurrentChannel();
                // Channels with an underlying value above 2 are stored back as Public and synced.
                // The query then uses a fixed channel name instead of the enum name.
                if ((int)channel > 2)
                {
                    channelName = StringTable.GetString(-489455835);
                    AppContext.AppContext.SetCurrentChannel(ProductManager.ReleaseChannel.Public);
                    AppContext.AppContext.SyncCurrentChannel();
                    FileLogger.Log(StringTable.GetString(-489430941));
                }

                parts = ActivationService.ListProducts(channelName);
                // A single returned string containing the marker is treated as a comma-separated
                // record and split into fields.
                if (parts != null && parts.Length == 1 && parts[0].Contains(StringTable.GetString(-489479361)))
                {
                    parts = parts[0].Split(',');
                }

                // At least three fields are needed: target, update type and version text. Fewer
                // fields, or an empty target, means no update data, and the method returns.
                if (parts == null || parts.Length < 3 || string.IsNullOrWhiteSpace(parts[0]))
                {
                    FileLogger.Log(StringTable.GetString(-489430968));
                    return;
                }

                // A target containing any of three marker strings, compared without regard to
                // case, is treated the same as missing data.
                if (parts[0].Contains(StringTable.GetString(-489450571), StringComparison.OrdinalIgnoreCase) || parts[0].Contains(StringTable.GetString(-489431030), StringComparison.OrdinalIgnoreCase) || parts[0].Contains(StringTable.GetString(-489463889), StringComparison.OrdinalIgnoreCase))
                {
                    FileLogger.Log(StringTable.GetString(-489430968));
                    return;
                }

                string target = parts[0];
                string updateType = parts[1];
                string versionText = parts[2];
                Version serverVersion = Version.Parse(versionText);
                Version? appVersion = AppContext.AppContext?.GetAppVersion();
                string? registryVersion = RegistryHelper.GetRegistryString(ProductManager.GetProfileFolder() + StringTable.GetString(-489457340), StringTable.GetString(-489479982));
                Version? installedVersion = appVersion;
                // The lower of the app version and the registry version counts as installed. For
                // example, app 2.1.0 and registry 2.0.5 give 2.0.5, so a server version of 2.1.0
                // still triggers an update. An unparsable registry value is ignored.
                if (!string.IsNullOrWhiteSpace(registryVersion) && Version.TryParse(registryVersion, out var registeredVersion) && (installedVersion == (Version?)null || registeredVersion.CompareTo(installedVersion) < 0))
                {
                    installedVersion = registeredVersion;
                }

                // Without any installed version there is nothing to compare, so the check ends
                // after logging.
                if (installedVersion == (Version?)null)
                {
                    FileLogger.Log(StringTable.GetString(-489430800));
                    return;
                }

                // When the registry value is empty, a fixed placeholder is logged instead.
                FileLogger.Log($"{StringTable.GetString(-489430895)}{serverVersion}{StringTable.GetString(-489452553)}{channelName}{StringTable.GetString(-489480228)}{StringTable.GetString(-489430152)}{appVersion}{StringTable.GetString(-489430167)}{(((string.IsNullOrWhiteSpace(registryVersion)) ? StringTable.GetString(-489430201) : registryVersion) ?? string.Empty)}{StringTable.GetString(-489430195)}{installedVersion}{StringTable.GetString(-489485256)}");
                // An update is offered only when the installed version is strictly older. An equal
                // or newer version ends the check silently after the log line above.
                if (installedVersion.CompareTo(serverVersion) < 0)
                {
                    FileLogger.Log($"{StringTable.GetString(-489430216)}{installedVersion}{StringTable.GetString(-489430225)}{serverVersion}");
                    HandleUpdate(target, versionText, channelName, updateType);
                }
            }
            catch (Exception exception)
            {
                FileLogger.Log($"{StringTable.GetString(-489430258)}{exception}");
            }
        }

        /// <summary>
        /// Two update types are recognised; any other value does nothing. The first type asks the
        /// user, the second informs them and opens the prompt window without asking.
        /// </summary>
        private void HandleUpdate(string target, string version, string channel, string updateType)
        {
            if (updateType == StringTable.GetString(-489459709))
            {
                // When running as administrator, only a toast is shown and no prompt window opens.
                if (AppContext.AppContext.GetLaunchAsAdmin())
                {
                    ToastNotifier.ShowToast(StringTable.GetString(-489430033), StringTable.GetString(-489430073), false);
                }
                else
                {
                    Dispatcher.Invoke(delegate
                    {
                        // Yes/No box that defaults to Yes. Only a Yes answer opens the prompt
                        // window.
                        if (MessageBox.Show(StringTable.GetString(-489427647), StringTable.GetString(-489427462), MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                        {
                            ShowPromptWindow(target);
                        }
                    });
                }
            }
            else if (updateType == StringTable.GetString(-489487386))
            {
                // The message box and the prompt window run inside one synchronous Invoke, so the
                // startup thread waits until both are closed.
                Dispatcher.Invoke(delegate
                {
                    MessageBox.Show(StringTable.GetString(-489427499), StringTable.GetString(-489427854), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    ShowPromptWindow(target);
                });
            }
        }

        private void ShowPromptWindow(string target)
        {
            // Runs on the application's dispatcher. When called from inside the Dispatcher.Invoke
            // calls above, it is already on the UI thread, and the delegate runs directly.
            Application.Current.Dispatcher.Invoke(delegate
            {
                PromptWindow promptWindow = new PromptWindow(target);
                Window? mainWindow = Application.Current.MainWindow;
                if (mainWindow != null)
                {
                    // Centres the prompt over the main window. For example, Left 100, Width 1000
                    // and a prompt Width of 400 give 100 + (1000 - 400) / 2 = 400. With no main
                    // window the prompt keeps its own position.
                    double left = mainWindow.Left + (mainWindow.Width - promptWindow.Width) / 2.0;
                    double top = mainWindow.Top + (mainWindow.Height - promptWindow.Height) / 2.0;
                    promptWindow.Left = left;
                    promptWindow.Top = top;
                }

                // ShowDialog blocks until the prompt closes, and startup, waiting on the outer
                // Invoke, is held until then.
                promptWindow.ShowDialog();
            });
        }

        public override void HandleMessage(ProductManager.UpdateState state)
        {
        }

    }
}
