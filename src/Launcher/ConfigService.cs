/*
 * Drives one add-on row in the launcher: it loads the product's header images, works out the
 * installed and server version texts and which of the install, update, repair, uninstall, read-me
 * and configure buttons show, and turns each button press into a PackageInfo wrapped in an
 * InstallJob that it hands to JobQueue. Installing walks the user through modal dialogs (package
 * source, activation, path setup) before anything is queued, while update, repair and uninstall
 * queue with few or no dialogs. Whenever JobQueue changes, the row reloads its product and
 * recomputes its bound properties through the UI dispatcher, and whenever its product raises
 * Refreshed it runs the install flow again. Shared state lives in the AppContext.Current2
 * singleton (selected simulator, channel, product list), and every queued job is handed this row
 * as its last argument.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Xaml.Behaviors;

namespace Launcher
{
    /// <summary>
    /// View model for one add-on row. It tracks the product's install state, versions, images and
    /// button visibility, and turns each button into an InstallJob queued on JobQueue. It
    /// subscribes to JobQueue changes and to the product's Refreshed event, so
    /// ClearProductListFullViewModel must be called when the row is dropped.
    /// </summary>
    public sealed class ConfigService : ViewModelBase
    {
        private Visibility installButtonVisibility;

        /// <summary>
        /// The row's product, also exposed as Products. The constructor subscribes to its Refreshed
        /// event, and ClearProductListFullViewModel unsubscribes through this field.
        /// </summary>
        private Product product;


        private Visibility readMeButtonVisibility;

        private Visibility repairButtonVisibility;

        private Visibility uninstallButtonVisibility;

        private Visibility updateButtonVisibility;

        private Visibility productVisibility;

        private Visibility imageTwoVisibility;

        private Visibility configureButtonVisibility;

        private string updateText;

        private string currentVersion;

        private string serverVersion;

        /// <summary>
        /// Backs OfflineMode. The constructor sets it to the opposite of the app-wide
        /// AppContext.Current2.OfflineMode flag and may then force it to false.
        /// </summary>
        private bool offlineMode;

        private System.Windows.Media.ImageSource imageSource;

        private RelayCommand installCommand;

        private RelayCommand updateCommand;

        private RelayCommand uninstallCommand;

        private RelayCommand repairCommand;

        private RelayCommand readMeCommand;

        private RelayCommand configureCommand;

        /// <summary>
        /// Outer spacing of the row. The constructor sets 5 units above and below and none at the
        /// sides.
        /// </summary>
        private Thickness margin;

        private System.Windows.Media.ImageSource image1;

        private System.Windows.Media.ImageSource image2;

        public ConfigService(Product package)
        {
            // Registered here and removed only in ClearProductListFullViewModel. Until then,
            // JobQueue and the product keep this instance alive and it keeps reacting.
            JobQueue.AddChangedHandler(OnCleanupRequested);
            product = package;
            product.Refreshed += OnProductRefreshed;
            // Update and Repair share one handler. UpdateOrRepair decides between the two actions
            // from the version comparison, not from which button was pressed.
            InstallCommand = new RelayCommand(InstallProduct);
            ReadMeCommand = new RelayCommand(OpenReadMe);
            UpdateCommand = new RelayCommand(UpdateOrRepair);
            RepairCommand = new RelayCommand(UpdateOrRepair);
            UninstallCommand = new RelayCommand(UninstallProduct);
            ConfigureCommand = new RelayCommand(ConfigureProduct);
            // The row's flag is the negation of the app-wide flag. With the app online it starts
            // true, and it may be cleared again below.
            OfflineMode = !AppContext.Current2.OfflineMode;
            // UpdateStatus runs before UpdateText is read, so the text copied into the row is the
            // freshly computed one.
            product.UpdateStatus();
            UpdateText = product.UpdateText;
            Image1 = LoadImage(product.HeaderImage1);
            Image2 = LoadImage(product.HeaderImage2);
            // Fills the button visibilities and version texts. It goes through
            // Application.Current.Dispatcher, so the row has to be built while a WPF application
            // is running.
            RefreshState();
            Margin = new Thickness(0.0, 5.0, 0.0, 5.0);
            // Clears the flag only when the app is online, the product is not available and it is
            // not installed for the current simulator. An installed product keeps its row flag
            // even when it is unavailable.
            if (!package.IsAvailable && !AppContext.Current2.OfflineMode)
            {
                if (!package.IsInstalledForCurrentSim())
                {
                    OfflineMode = false;
                }
            }
        }

        /// <summary>
        /// Runs after each queued job: resets the progress bar and logs that the update report is
        /// skipped.
        /// </summary>
        public override void OnTaskFinished()
        {
            ProgressBarVisibility = Visibility.Hidden;
            ProgressBarValue = 0.0;
            ProgressBarText = string.Empty;
            Logger.Log("Skipping UpdateReport for " + product.UiName + " - Non Flight Sim Products", AppContext.Current2.IsSteamInstall(), false);
        }

        /// <summary>
        /// Public entry that does what the Update and Repair buttons do, passing no command
        /// parameter.
        /// </summary>
        public void StartUpdate() { UpdateOrRepair(null); }

        /// <summary>
        /// Builds the update or repair job for the current simulator. The action comes from
        /// comparing the simulator's installed version with the latest server version, and the job
        /// is queued with no check for other pending jobs.
        /// </summary>
        private void UpdateOrRepair(object parameter)
        {
            // Only an installed product can be updated or repaired. Otherwise the call returns
            // without queuing and without any message.
            if (!Products.IsInstalledForCurrentSim())
            {
                return;
            }
            // Update and repair jobs carry the server version, the app's channel and the product
            // name. The Active and Loaded slots are on, and every other option is off or null.
            var updateCommandModel = new PackageInfo();
            updateCommandModel.SetName(null);
            updateCommandModel.SetActive(true);
            updateCommandModel.SetPinned(false);
            updateCommandModel.SetLoaded(true);
            updateCommandModel.SetVersion(product.LatestServerVersion);
            updateCommandModel.SetKind(AppContext.Current2.GetChannel());
            updateCommandModel.SetFileName(product.Name);
            updateCommandModel.SetPrimary(false);
            updateCommandModel.SetOptional(false);
            updateCommandModel.SetHidden(false);
            updateCommandModel.SetReadOnly(false);
            updateCommandModel.SetFullPath(null);
            try
            {
                if (product.GetSimVersion(AppContext.Current2.GetSelectedSim().GetKind()).CompareTo(product.LatestServerVersion) > 0)
                {
                    product.ActionType = Product.ActionKind.Repair;
                }
                else if (product.GetSimVersion(AppContext.Current2.GetSelectedSim().GetKind()).CompareTo(product.LatestServerVersion) == 0)
                {
                    product.ActionType = Product.ActionKind.Repair;
                }
                else
                {
                    product.ActionType = Product.ActionKind.Update;
                }
            }
            catch (Exception ex)
            {
                // If the comparison throws, for instance because GetSimVersion returned null and
                // CompareTo was called on it, the action falls back to Repair and both the message
                // and the full exception are logged.
                product.ActionType = Product.ActionKind.Repair;
                Logger.Log($"{product.UiName} - {product.SimType} - {ex.Message}");
                Logger.Log(ex.ToString(), AppContext.Current2.IsSteamInstall(), false);
            }
            if (product.ActionType == Product.ActionKind.Update)
            {
                // Only updates raise the progress bar maximum to 2000. A repair keeps whatever
                // maximum the row already had.
                ProgressBarMaxValue = 2000.0;
            }
            JobQueue.Enqueue(new InstallJob(product, AppContext.Current2.GetSelectedSim(), updateCommandModel, this));
        }

        /// <summary>
        /// The Uninstall button shows no options dialog and passes false for keep-settings,
        /// keep-liveries and the last flag.
        /// </summary>
        public void UninstallProduct(object parameter) { StartUninstall(null, showOptions: false, false, false, false); }

        public void ConfigureProduct(object parameter)
        {
            // Opens the cabin settings dialog modally with a new CabinSettingsViewModel. Nothing
            // is queued, so the settings are handled entirely by that dialog and its view model.
            var noticeWindow = new CabinUpdatePolicyDialog();
            noticeWindow.DataContext = new CabinSettingsViewModel();
            // Centres the dialog over the main window. For a main window at Left 100 and Width
            // 1200, a 400-wide dialog gets Left = 100 + (1200 - 400) / 2 = 500. The same formula
            // places every dialog in this class.
            noticeWindow.Left = Application.Current.MainWindow.Left + (Application.Current.MainWindow.Width - noticeWindow.Width) / 2.0;
            noticeWindow.Top = Application.Current.MainWindow.Top + (Application.Current.MainWindow.Height - noticeWindow.Height) / 2.0;
            noticeWindow.ShowDialog();
        }

        /// <summary>
        /// Builds and queues an uninstall job. In an uninstall job, the PackageInfo Primary slot
        /// carries keep-settings and the Optional slot carries keep-liveries. With showOptions true
        /// these come from a dialog, and otherwise from the arguments.
        /// </summary>
        public void StartUninstall(object parameter, bool showOptions, bool keepSettings, bool keepLiveries, bool cancelPending)
        {
            var updateInfo = new PackageInfo();
            if (showOptions)
            {
                // Utility products never show the options dialog. They uninstall with both keep
                // flags off.
                if (product.ProdType == Product.ProductType.Utility)
                {
                    updateInfo.SetPrimary(false);
                    updateInfo.SetOptional(false);
                }
                else
                {
                    var optionsWindow = new UninstallOptionsWindow(product);
                    optionsWindow.Left = Application.Current.MainWindow.Left + (Application.Current.MainWindow.Width - optionsWindow.Width) / 2.0;
                    optionsWindow.Top = Application.Current.MainWindow.Top + (Application.Current.MainWindow.Height - optionsWindow.Height) / 2.0;
                    optionsWindow.ShowDialog();
                    // Cancelling the options dialog returns before ActionType is changed and
                    // before anything is queued.
                    if (optionsWindow.GetConfirmed())
                    {
                        updateInfo.SetPrimary(optionsWindow.GetKeepSettings());
                        updateInfo.SetOptional(optionsWindow.GetKeepLiveries());
                    }
                    else
                    {
                        return;
                    }
                }
            }
            else
            {
                updateInfo.SetPrimary(keepSettings);
                updateInfo.SetOptional(keepLiveries);
                updateInfo.SetReadOnly(cancelPending);
            }
            updateInfo.SetKind(AppContext.Current2.GetChannel());
            updateInfo.SetFileName(product.Name);
            updateInfo.SetHidden(false);
            updateInfo.SetReadOnly(false);
            // ActionType is set on the shared product just before queuing, so the job sees
            // Uninstall.
            product.ActionType = Product.ActionKind.Uninstall;
            JobQueue.Enqueue(new InstallJob(product, AppContext.Current2.GetSelectedSim(), updateInfo, this));
        }

        /// <summary>
        /// The row's key. The product list matches rows to products by it, so it is built exactly as
        /// ProductListViewModel.BuildProductKey builds a product's key.
        /// </summary>
        public string StableKey => ProductListViewModel.BuildProductKey(Products);

        /// <summary>
        /// Runs the whole install flow for the row, either from the Install button or when the
        /// product raises Refreshed. Non-utility products go through the dialogs and the
        /// CanStartInstall check, while utility products are queued at once.
        /// </summary>
        private void InstallProduct(object parameter)
        {
            PackageSourceWindow? sourceWindow = null;
            ActivationWindow? activationWindow = null;
            Task? task = null;
            try
            {
                if (product.ProdType != Product.ProductType.Utility)
                {
                    // The package-source step applies only to MSFS and MSFS2024, and only when
                    // both the roaming config file and the packaged config file exist.
                    if (AppContext.Current2.GetSelectedSim().GetKind() == Simulators.SimulatorKind.MSFS || AppContext.Current2.GetSelectedSim().GetKind() == Simulators.SimulatorKind.MSFS2024)
                    {
                        var roamingConfig = ConfigStore.GetAppDataConfigFile();
                        var packageSource = ConfigStore.GetPackagedConfigFile();
                        if (roamingConfig != null && packageSource != null)
                        {
                            sourceWindow = new PackageSourceWindow();
                            sourceWindow.Left = Application.Current.MainWindow.Left + (Application.Current.MainWindow.Width - sourceWindow.Width) / 2.0;
                            sourceWindow.Top = Application.Current.MainWindow.Top + (Application.Current.MainWindow.Height - sourceWindow.Height) / 2.0;
                            sourceWindow.ShowDialog();

                            // The chosen source is saved only when the user confirmed. It goes to
                            // the primary source for MSFS and to the store source for MSFS2024.
                            if (sourceWindow.GetConfirmed() && AppContext.Current2.GetSelectedSim().GetKind() == Simulators.SimulatorKind.MSFS)
                            {
                                AppContext.Current2.SavePrimarySource(sourceWindow.GetSelectedSource());
                            }

                            if (sourceWindow.GetConfirmed() && AppContext.Current2.GetSelectedSim().GetKind() == Simulators.SimulatorKind.MSFS2024)
                            {
                                AppContext.Current2.SaveStoreSource(sourceWindow.GetSelectedSource());
                            }

                            // The simulators are re-initialized even when the source dialog was
                            // cancelled, so any saved source takes effect before activation. The
                            // selected simulator is initialized first, then the MSFS or MSFS2024
                            // simulator object.
                            AppContext.Current2.GetSelectedSim().Initialize();
                            if (AppContext.Current2.GetSelectedSim().GetKind() == Simulators.SimulatorKind.MSFS)
                            {
                                AppContext.Current2.MsfsSimulator.Initialize();
                            }
                            else if (AppContext.Current2.GetSelectedSim().GetKind() == Simulators.SimulatorKind.MSFS2024)
                            {
                                AppContext.Current2.Msfs2024Simulator.Initialize();
                            }
                        }
                    }
                    activationWindow = new ActivationWindow(product, product.Aircraft, AppContext.Current2.GetSelectedSim().GetKind());
                    activationWindow.Left = Application.Current.MainWindow.Left + (Application.Current.MainWindow.Width - activationWindow.Width) / 2.0;
                    activationWindow.Top = Application.Current.MainWindow.Top + (Application.Current.MainWindow.Height - activationWindow.Height) / 2.0;
                    activationWindow.ShowDialog();
                    task = null;
                    // Closing the activation dialog without activating ends the install. Nothing
                    // is queued and no message is shown.
                    if (!activationWindow.IsActivated())
                    {
                        return;
                    }

                    var orderDetails = activationWindow.GetRequest();
                    product.OrderDetails = orderDetails;
                    // The re-login runs in the background while the path dialog is open. It is
                    // awaited later for at most 60 seconds.
                    task = Task.Run(() => { LicenseClient.ReLogin(); });
                    AppContext.Current2.GetSelectedSim().Initialize();
                    string installDirectory = string.Empty;
                    // A simulator with no install directory passes an empty string to the path
                    // dialog.
                    if (AppContext.Current2.GetSelectedSim().GetInstallDirectory() != null)
                    {
                        installDirectory = AppContext.Current2.GetSelectedSim().GetInstallDirectory().FullName;
                    }

                    var pathWindow = new PathSetupWindow(product.Name, product.Aircraft, AppContext.Current2.GetSelectedSim().GetKind(), AppContext.Current2.GetSelectedSim().IsInstalled(), installDirectory);
                    pathWindow.Left = Application.Current.MainWindow.Left + (Application.Current.MainWindow.Width - pathWindow.Width) / 2.0;
                    pathWindow.Top = Application.Current.MainWindow.Top + (Application.Current.MainWindow.Height - pathWindow.Height) / 2.0;
                    pathWindow.ShowDialog();
                    // Leaving the path dialog without saving ends the install. The re-login task
                    // is left to finish on its own.
                    if (!pathWindow.GetIsSaving())
                    {
                        return;
                    }

                    try
                    {
                        // Waits up to 60 seconds. A timeout returns false, and a failed re-login
                        // surfaces as an exception that the empty catch swallows, so in both cases
                        // the install goes on.
                        task?.Wait(TimeSpan.FromSeconds(60.0));
                    }
                    catch
                    {
                    }

                    // For a full install, the path dialog's choices go into the Active (start-menu
                    // shortcut), Pinned (offline copy) and Loaded (desktop shortcut) slots, and
                    // its pending target goes into Label.
                    var updateCommandModel = new PackageInfo();
                    updateCommandModel.SetName(null);
                    updateCommandModel.SetActive(pathWindow.GetStartMenuShortcut());
                    updateCommandModel.SetPinned(pathWindow.GetOfflineCopy());
                    updateCommandModel.SetLoaded(pathWindow.GetDesktopShortcut());
                    updateCommandModel.SetVersion(product.LatestServerVersion);
                    updateCommandModel.SetLabel(pathWindow.GetPendingTargetValue());
                    updateCommandModel.SetKind(AppContext.Current2.GetChannel());
                    updateCommandModel.SetFileName(product.Name);
                    updateCommandModel.SetPrimary(false);
                    updateCommandModel.SetOptional(false);
                    updateCommandModel.SetHidden(false);
                    updateCommandModel.SetReadOnly(false);
                    updateCommandModel.SetFullPath(null);
                    if (AppContext.Current2.GetSelectedSim().GetKind() == Simulators.SimulatorKind.MSFS || AppContext.Current2.GetSelectedSim().GetKind() == Simulators.SimulatorKind.MSFS2024)
                    {
                        // For MSFS simulators the chosen package location is carried in the
                        // Checksum slot. When it is non-null it is also written to both simulator
                        // objects and to the registry.
                        updateCommandModel.SetChecksum(pathWindow.GetPendingLocationValue());
                        if (updateCommandModel.GetChecksum() != null)
                        {
                            AppContext.Current2.MsfsSimulator.SetPackageLocation(pathWindow.GetPendingLocationValue());
                            AppContext.Current2.GetSelectedSim().SetPackageLocation(pathWindow.GetPendingLocationValue());
                            try
                            {
                                if (AppContext.Current2.GetSelectedSim().GetKind() == Simulators.SimulatorKind.MSFS)
                                {
                                    // The registry value name differs by simulator. A failed
                                    // registry write is only logged, and the install still goes
                                    // ahead.
                                    RegistryHelper.SetRegistryValueAtPath(AddonManager.GetProfileFolder() + "\\KwikInstaller", "EnabledUserAddOns.msfs", ResourceStrings.GetString(-489434866), ResourceStrings.GetString(-489469228), updateCommandModel.GetChecksum());
                                }
                                else if (AppContext.Current2.GetSelectedSim().GetKind() == Simulators.SimulatorKind.MSFS2024)
                                {
                                    var profileFolder = AddonManager.GetProfileFolder();
                                    RegistryHelper.SetRegistryValueAtPath(profileFolder + "\\KwikInstaller", "EnabledUserAddOns.msfs2024", ResourceStrings.GetString(-489434866), ResourceStrings.GetString(-489468893), updateCommandModel.GetChecksum());
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Log("TroubleShootingControl.InstallProduct() - " + ex.Message, AppContext.Current2.IsSteamInstall(), false);
                            }
                        }
                    }

                    // Set before the job is built, so the queued job sees the Install action.
                    Products.ActionType = Product.ActionKind.Install;
                    ProgressBarVisibility = Visibility.Hidden;
                    ProgressBarMaxValue = 1000.0;
                    InstallJob installJob = new InstallJob(product, AppContext.Current2.GetSelectedSim(), updateCommandModel, this);
                    // Looks up the Libs product for the selected simulator. If it is not
                    // installed, raising its Refreshed event makes any row subscribed to it run
                    // its own InstallProduct, which starts the Libs install flow alongside this
                    // one.
                    Product? libsProduct = AppContext.Current2.Products
            .FirstOrDefault(p => p.SimType == AppContext.Current2.GetSelectedSim().GetKind() && p.Aircraft == AddonManager.AircraftType.Libs);
                    if (libsProduct != null && !libsProduct.IsInstalledForCurrentSim())
                    {
                        libsProduct.RaiseRefreshed();
                    }

                    // Queues only when CanStartInstall allows it. Otherwise the job built above is
                    // not queued here, and the user gets a log entry and a toast saying it waits
                    // for a previous install.
                    if (CanStartInstall())
                    {
                        JobQueue.Enqueue(installJob);
                        return;
                    }

                    ProgressBarVisibility = Visibility.Hidden;
                    Logger.Log($"{product.UiName} - {AppContext.Current2.GetSelectedSim().SimName}" + " has not finished installing. Waiting for previous install to finish.");
                    ToastNotifier.ShowToast("Waiting for install to finish",
                        $"{product.UiName} - {AppContext.Current2.GetSelectedSim().SimName}" + " has not finished installing. Waiting for previous install to finish.", false);
                }
                else
                {
                    // Utility branch: the row is made visible, and the install is queued straight
                    // away with no dialogs and no CanStartInstall check.
                    if (ProductVisibility != Visibility.Visible)
                    {
                        ProductVisibility = Visibility.Visible;
                    }

                    // Utility installs carry no shortcuts, no offline copy and an empty label.
                    // Only the server version, channel and product name are filled in.
                    var updateCommandModel = new PackageInfo();
                    updateCommandModel.SetName(null);
                    updateCommandModel.SetActive(false);
                    updateCommandModel.SetPinned(false);
                    updateCommandModel.SetLoaded(false);
                    updateCommandModel.SetVersion(product.LatestServerVersion);
                    updateCommandModel.SetLabel(string.Empty);
                    updateCommandModel.SetKind(AppContext.Current2.GetChannel());
                    updateCommandModel.SetFileName(product.Name);
                    updateCommandModel.SetPrimary(false);
                    updateCommandModel.SetOptional(false);
                    updateCommandModel.SetHidden(false);
                    updateCommandModel.SetReadOnly(false);
                    updateCommandModel.SetFullPath(null);
                    Products.ActionType = Product.ActionKind.Install;
                    ProgressBarVisibility = Visibility.Hidden;
                    ProgressBarMaxValue = 1000.0;
                    JobQueue.Enqueue(new InstallJob(product, AppContext.Current2.GetSelectedSim(), updateCommandModel, this));
                }
            }
            catch (Exception ex)
            {
                // Any exception in the flow, including from a dialog, is logged with its full
                // text. It is not rethrown, so the command handler never fails.
                Logger.Log("TroubleShootingControl.InstallProduct() - Install Killed", AppContext.Current2.IsSteamInstall(), false);
                Logger.Log(ex.ToString(), AppContext.Current2.IsSteamInstall(), false);
            }
        }

        /// <summary>
        /// Undoes both subscriptions made in the constructor. After this the row no longer reacts
        /// to JobQueue changes or to its product's Refreshed event.
        /// </summary>
        public void ClearProductListFullViewModel()
        {
            JobQueue.RemoveChangedHandler(OnCleanupRequested);
            if (product != null)
            {
                product.Refreshed -= OnProductRefreshed;
            }
        }

        private void OpenReadMe(object parameter) { Products.OpenReadme(); }

        /// <summary>
        /// Decides whether an install may be queued now. Non-addon products are blocked only by a
        /// pending job with the same UiName. Addon products pass when a matching Libs product is
        /// installed (non-MSFS simulators only), when a pending job's product name matches a fixed
        /// resource name, or, on MSFS/MSFS2024, when a Libs product exists for the product's
        /// simulator. Every other case returns false.
        /// </summary>
        private bool CanStartInstall()
        {
            if (product.ProdType != Product.ProductType.Addon)
            {
                return !JobQueue.GetPendingJobs().Any(IsJobForProduct);
            }

            var simType = product.SimType;
            if (AppContext.Current2.GetSelectedSim().GetKind() != Simulators.SimulatorKind.MSFS && AppContext.Current2.GetSelectedSim().GetKind() != Simulators.SimulatorKind.MSFS2024)
            {
                // On non-MSFS simulators the Libs product is found by its UI name and must be
                // installed for the current simulator.
                var libsProduct = AppContext.Current2.GetProductsForSim(simType).FirstOrDefault(p => p.UiName == "KwikInstaller Libs" && p.IsInstalledForCurrentSim());
                if (libsProduct != null && libsProduct.IsInstalledForCurrentSim())
                {
                    return true;
                }
            }

            var pendingJobs = JobQueue.GetPendingJobs();
            // A null pending-job list skips the remaining checks, so an addon with no installed
            // Libs product is refused.
            if (pendingJobs != null)
            {
                if (pendingJobs.Any(job => job.GetProductName() == ResourceStrings.GetString(-489438063)))
                {
                    return true;
                }

                var selectedKind = AppContext.Current2.GetSelectedSim().GetKind();
                // For MSFS simulators, HasLibsProduct is checked against the product's own
                // SimType, while the simulator kind comes from the selected simulator.
                if ((selectedKind == Simulators.SimulatorKind.MSFS || selectedKind == Simulators.SimulatorKind.MSFS2024) && AppContext.Current2.HasLibsProduct(simType))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Applies a state pushed from outside and mirrors the product's status icon and update
        /// text. Button visibilities are not recomputed here; that happens on the next
        /// RefreshState.
        /// </summary>
        public override void SetInstallState(AddonManager.InstallState state)
        {
            Products.ApplyState(state);
            ImageSource = Products.StatusIcon;
            UpdateText = Products.UpdateText;
        }

        /// <summary>
        /// Reloads the product and recomputes every bound property. It runs from the constructor,
        /// from the Products setter and on each JobQueue change.
        /// </summary>
        private void RefreshState()
        {
            ProgressBarVisibility = Visibility.Hidden;
            // The configure button is hidden on every refresh because UpdateButtonStates only ever
            // shows it, for an installed Concorde. Without this reset it would stay visible after
            // an uninstall.
            ConfigureButtonVisibility = Visibility.Hidden;
            Products.Reload();
            Products.UpdateStatus();
            string installedText = "Not Installed";
            var installed = product.GetSimVersion(Products.SimType);
            if (installed == null || installed == new Version("0.0.0.0"))
            {
                installedText = "Not Installed";
            }
            else
            {
                installedText = installed.ToString();
            }

            // RefreshState is also reached from JobQueue's change callback, so the bound
            // properties are set through the UI dispatcher. Invoke runs synchronously.
            Application.Current.Dispatcher.Invoke(() => UpdateButtonStates(installedText));
        }

        /// <summary>
        /// JobQueue change handler. Any change in the queue refreshes this row, whatever product
        /// the change concerns.
        /// </summary>
        private void OnCleanupRequested(object? sender, EventArgs e) { RefreshState(); }

        /// <summary>
        /// Each Refreshed event on the product starts InstallProduct again, dialogs included.
        /// </summary>
        private void OnProductRefreshed(object? sender, EventArgs e) { InstallProduct(null); }

        /// <summary>
        /// Always returns an image. A blank path, a path that FileUtilities.FindExecutable cannot
        /// resolve to an existing file, or any exception while loading gives the fallback image,
        /// and the last two cases are logged.
        /// </summary>
        private static BitmapImage LoadImage(string path)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(path))
                {
                    var fallbackImage = GetFallbackImage();
                    return fallbackImage;
                }

                var text = FileUtilities.FindExecutable(path);
                if (string.IsNullOrWhiteSpace(text) || !File.Exists(text))
                {
                    Logger.Log("Uri not found: " + path);
                    return GetFallbackImage();
                }

                // The resolved path is loaded as an absolute file URI.
                return new BitmapImage(new Uri(text, UriKind.Absolute));
            }
            catch (Exception ex)
            {
                Logger.Log("Uri not found: " + path + " - " + ex.Message);
                return GetFallbackImage();
            }
        }

        private static BitmapImage GetFallbackImage()
        {
            // The fallback is an application resource given by a relative URI. A new BitmapImage
            // is built on each call.
            return new BitmapImage(new Uri("/Images/dummy_product_image_offline.png", UriKind.Relative));
        }

        /// <summary>
        /// The six command properties below are assigned once in the constructor and raise no
        /// change notification, so a later replacement would not reach bindings that already read
        /// them.
        /// </summary>
        public RelayCommand InstallCommand
        {
            get => installCommand;
            set => installCommand = value;
        }

        public RelayCommand UpdateCommand
        {
            get => updateCommand;
            set => updateCommand = value;
        }

        public RelayCommand UninstallCommand
        {
            get => uninstallCommand;
            set => uninstallCommand = value;
        }

        public RelayCommand RepairCommand
        {
            get => repairCommand;
            set => repairCommand = value;
        }

        public RelayCommand ReadMeCommand
        {
            get => readMeCommand;
            set => readMeCommand = value;
        }

        public RelayCommand ConfigureCommand
        {
            get => configureCommand;
            set => configureCommand = value;
        }

        /// <summary>
        /// Exposes the product field. Assigning a different product reloads state before notifying.
        /// The Refreshed subscription made in the constructor is not touched by this setter.
        /// </summary>
        public Product Products
        {
            get => product;
            set
            {
                if (product != value)
                {
                    product = value;
                    RefreshState();
                    OnPropertyChanged("Products");
                }
            }
        }

        /// <summary>
        /// Reads and writes the product's UiName directly. Renaming also changes how
        /// IsJobForProduct matches pending jobs.
        /// </summary>
        public string ProductName
        {
            get => product.UiName;
            set
            {
                if (product.UiName != value)
                {
                    product.UiName = value;
                    OnPropertyChanged("ProductName");
                }
            }
        }

        /// <summary>
        /// The only setter here that raises PropertyChanged even when the value is unchanged.
        /// </summary>
        public Thickness Margin
        {
            get => margin;
            set
            {
                margin = value;
                OnPropertyChanged("Margin");
            }
        }

        /// <summary>
        /// Like the other setters below, raises PropertyChanged only when the value actually
        /// changes, so repeated refreshes do not cause needless binding updates.
        /// </summary>
        public string UpdateText
        {
            get => updateText;
            set
            {
                if (updateText != value)
                {
                    updateText = value;
                    OnPropertyChanged("UpdateText");
                }
            }
        }

        public System.Windows.Media.ImageSource ImageSource
        {
            get => imageSource;
            set
            {
                if (imageSource != value)
                {
                    imageSource = value;
                    OnPropertyChanged("ImageSource");
                }
            }
        }

        public Visibility InstallButtonVisibility
        {
            get => installButtonVisibility;
            set
            {
                if (installButtonVisibility != value)
                {
                    installButtonVisibility = value;
                    OnPropertyChanged("InstallButtonVisibility");
                }
            }
        }

        public Visibility ProductVisibility
        {
            get => productVisibility;
            set
            {
                if (productVisibility != value)
                {
                    productVisibility = value;
                    OnPropertyChanged("ProductVisibility");
                }
            }
        }

        public Visibility RepairButtonVisibility
        {
            get => repairButtonVisibility;
            set
            {
                if (repairButtonVisibility != value)
                {
                    repairButtonVisibility = value;
                    OnPropertyChanged("RepairButtonVisibility");
                }
            }
        }

        public Visibility ConfigureButtonVisibility
        {
            get => configureButtonVisibility;
            set
            {
                if (configureButtonVisibility != value)
                {
                    configureButtonVisibility = value;
                    OnPropertyChanged("ConfigureButtonVisibility");
                }
            }
        }

        public Visibility ImageTwoVisibility
        {
            get => imageTwoVisibility;
            set
            {
                if (imageTwoVisibility != value)
                {
                    imageTwoVisibility = value;
                    OnPropertyChanged("ImageTwoVisibility");
                }
            }
        }

        public Visibility UpdateButtonVisibility
        {
            get => updateButtonVisibility;
            set
            {
                if (updateButtonVisibility != value)
                {
                    updateButtonVisibility = value;
                    OnPropertyChanged("UpdateButtonVisibility");
                }
            }
        }

        public Visibility UninstallButtonVisibility
        {
            get => uninstallButtonVisibility;
            set
            {
                if (uninstallButtonVisibility != value)
                {
                    uninstallButtonVisibility = value;
                    OnPropertyChanged("UninstallButtonVisibility");
                }
            }
        }

        public Visibility ReadMeButtonVisibility
        {
            get => readMeButtonVisibility;
            set
            {
                if (readMeButtonVisibility != value)
                {
                    readMeButtonVisibility = value;
                    OnPropertyChanged("ReadMeButtonVisibility");
                }
            }
        }

        public string CurrentVersion
        {
            get => currentVersion;
            set
            {
                if (currentVersion != value)
                {
                    currentVersion = value;
                    OnPropertyChanged("CurrentVersion");
                }
            }
        }

        public string ServerVersion
        {
            get => serverVersion;
            set
            {
                if (serverVersion != value)
                {
                    serverVersion = value;
                    OnPropertyChanged("ServerVersion");
                }
            }
        }

        /// <summary>
        /// Writes straight through to the product's Blurb, so other views of the same product see
        /// the change.
        /// </summary>
        public string Blurb
        {
            get => product.Blurb;
            set
            {
                if (product.Blurb != value)
                {
                    product.Blurb = value;
                    OnPropertyChanged("Blurb");
                }
            }
        }

        public System.Windows.Media.ImageSource Image1
        {
            get => image1;
            set
            {
                if (image1 != value)
                {
                    image1 = value;
                    OnPropertyChanged("Image1");
                }
            }
        }

        public System.Windows.Media.ImageSource Image2
        {
            get => image2;
            set
            {
                if (image2 != value)
                {
                    image2 = value;
                    OnPropertyChanged("Image2");
                }
            }
        }

        /// <summary>
        /// True means the row treats the product as reachable, the opposite sense of the app-wide
        /// offline flag it is derived from.
        /// </summary>
        public bool OfflineMode
        {
            get => offlineMode;
            set
            {
                if (offlineMode != value)
                {
                    offlineMode = value;
                    OnPropertyChanged("OfflineMode");
                }
            }
        }

        /// <summary>
        /// Matches by display name, so a pending job for any product with the same UiName counts as
        /// this product's job.
        /// </summary>
        private bool IsJobForProduct(InstallerBase job) { return job.GetProductName() == product.UiName; }

        /// <summary>
        /// Runs on the UI thread through RefreshState. It sets the button visibilities from whether
        /// the product is installed for the selected simulator and from its install state, then
        /// copies the status icon, texts and version lines.
        /// </summary>
        private void UpdateButtonStates(string installedText)
        {
            if (product.IsSimInstalled(AppContext.Current2.GetSelectedSim().GetKind()))
            {
                InstallButtonVisibility = Visibility.Hidden;
                UninstallButtonVisibility = Visibility.Visible;
                ReadMeButtonVisibility = Visibility.Visible;
                // Only Concorde shows the configure button, and only while installed. RefreshState
                // hides it again at the start of each refresh.
                if (product.Aircraft == AddonManager.AircraftType.Concorde)
                {
                    ConfigureButtonVisibility = Visibility.Visible;
                }

                // Update and rollback states show Update instead of Repair, and up-to-date shows
                // Repair. Any other state leaves both buttons as they were.
                switch (product.State)
                {
                    case AddonManager.InstallState.UpdateRequired:
                    case AddonManager.InstallState.RollbackAvailable:
                        RepairButtonVisibility = Visibility.Hidden;
                        UpdateButtonVisibility = Visibility.Visible;
                        break;
                    case AddonManager.InstallState.UptoDate:
                        RepairButtonVisibility = Visibility.Visible;
                        UpdateButtonVisibility = Visibility.Hidden;
                        break;
                }
            }
            else
            {
                // Not installed: only Install shows. Uninstall, Repair, Update and Read-me are all
                // hidden.
                InstallButtonVisibility = Visibility.Visible;
                UninstallButtonVisibility = Visibility.Hidden;
                RepairButtonVisibility = Visibility.Hidden;
                UpdateButtonVisibility = Visibility.Hidden;
                ReadMeButtonVisibility = Visibility.Hidden;
            }

            // The second header image is collapsed, taking no layout space, once the product is
            // installed for the current simulator.
            ImageTwoVisibility = Products.IsInstalledForCurrentSim() ? Visibility.Collapsed : Visibility.Visible;
            ImageSource = Products.StatusIcon;
            UpdateText = Products.UpdateText;
            CurrentVersion = "Installed: " + installedText;
            ServerVersion = $"Server: {Products.LatestServerVersion}";
            // The Libs product never shows a read-me button, even when installed. This runs last
            // so that it overrides the installed branch above.
            if (Products.Aircraft == AddonManager.AircraftType.Libs)
            {
                ReadMeButtonVisibility = Visibility.Hidden;
            }
        }
    }
}
