/*
 * Builds and maintains the product list shown for the active simulator, along with the
 * installed-product count and whether the bulk update and uninstall commands are enabled. The
 * constructor picks the non-hidden products whose SimType matches the active simulator and orders
 * them with three specially named products first. It then subscribes to install, product-change
 * and job-cleanup events. A product change goes through OnProductsChanged into
 * SyncProductViewModels, which reconciles the existing collection in place, and then into
 * UpdateStatus; both run through the application dispatcher. UninstallAll and UpdateAll walk the
 * same collection to act on individual products.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Text;

namespace AddonManager
{
    public sealed class ProductListViewModel : ProgressBarBase
    {
        private string productsInstalledNumber;
        private Simulator simulator;
        private Brush textColor;
        private bool uninstallAllEnabled;
        private bool offlineMode;
        private bool updateAllEnabled;
        private RelayCommand uninstallAllCommand;
        private RelayCommand updateAllCommand;
        /// <summary>
        /// Initialized up front so ProductViewModels is never null; SyncProductViewModels later
        /// edits whatever instance this field holds.
        /// </summary>
        private ObservableCollection<ConfigurationService> productViewModels = new ObservableCollection<ConfigurationService>();

        public ProductListViewModel()
        {
            UninstallAllCommand = new RelayCommand(UninstallAll);
            UpdateAllCommand = new RelayCommand(UpdateAll);

            ConfigurationService baseMsfs;
            var tempViewModels = new ObservableCollection<ConfigurationService>();
            foreach (var product in AppContext.AppContext.Products)
            {
                if (product.SimType == AppContext.AppContext.GetActiveSimulator().ddg() && product.ProdType != AddonPackage.ProductCategory.Hidden)
                {
                    tempViewModels.Add(new ConfigurationService(product));
                }
            }
            // OrderByDescending on a bool puts true first, so the product named by the first
            // StringTable string comes first, then the second, then the third, and the rest follow
            // by ProductName; for names "B", "A" and the first special name, the result is
            // special, "A", "B".
            ProductViewModels = new ObservableCollection<ConfigurationService>(tempViewModels.OrderByDescending(static item => item.ProductName == StringTable.GetString(-489438063)).ThenByDescending(static item => item.ProductName == StringTable.GetString(-489438067)).ThenByDescending(static item => item.ProductName == StringTable.GetString(-489437338)).ThenBy(static item => item.ProductName));
            // When any installed basepack or addon exists for the current sim, the product with
            // the first special name is forced visible; otherwise its visibility follows its own
            // install state.
            if (ProductViewModels.Any(static item => (item.Products.ProdType == AddonPackage.ProductCategory.Basepack || item.Products.ProdType == AddonPackage.ProductCategory.Addon) && item.Products.IsInstalledForCurrentSim()))
            {
                var vm = ProductViewModels.FirstOrDefault(static item => item.ProductName == StringTable.GetString(-489438063));
                if (vm != null)
                {
                    vm.ProductVisibility = Visibility.Visible;
                }
            }
            else
            {
                baseMsfs = ProductViewModels.FirstOrDefault(static item => item.ProductName == StringTable.GetString(-489438063));
                if (baseMsfs != null)
                {
                    baseMsfs.ProductVisibility = baseMsfs.Products.IsInstalledForCurrentSim() ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            // Fills the count and button states once before any event has fired.
            RefreshStatusOnDispatcher(null, null);

            // These subscriptions make later product changes and finished jobs re-sync the list
            // and recompute status.
            InstallEvents.eox(OnProductsChanged);
            ProductManager.AddChangedHandler(OnProductsChanged);
            JobWorker.AddCleanupHandler(RefreshStatusOnDispatcher);
        }
        public RelayCommand UninstallAllCommand { get => uninstallAllCommand; set => uninstallAllCommand = value; }
        public RelayCommand UpdateAllCommand { get => updateAllCommand; set => updateAllCommand = value; }
        /// <summary>
        /// Each of these setters raises PropertyChanged only when the value actually changes, using
        /// a property name taken from StringTable.
        /// </summary>
        public bool UninstallAllEnabled { get => uninstallAllEnabled; set { if (uninstallAllEnabled != value) { uninstallAllEnabled = value; OnPropertyChanged(StringTable.GetString(-489437358)); } } }
        public bool UpdateAllEnabled { get => updateAllEnabled; set { if (updateAllEnabled != value) { updateAllEnabled = value; OnPropertyChanged(StringTable.GetString(-489437368)); } } }
        public string ProductsInstalledNumber { get => productsInstalledNumber; set { if (productsInstalledNumber != value) { productsInstalledNumber = value; OnPropertyChanged(StringTable.GetString(-489437405)); } } }
        public bool OfflineMode { get => offlineMode; set { if (offlineMode != value) { offlineMode = value; OnPropertyChanged(StringTable.GetString(-489437435)); } } }
        private ObservableCollection<ConfigurationService> GetProductViewModels() => productViewModels;
        private void SetProductViewModels(ObservableCollection<ConfigurationService> value) => this.productViewModels = value;

        public ObservableCollection<ConfigurationService> ProductViewModels
        {
            get => this.GetProductViewModels();
            set
            {
                if (this.GetProductViewModels() != value)
                {
                    this.SetProductViewModels(value);
                    this.OnPropertyChanged(StringTable.GetString(-489437197));
                }
            }
        }

        /// <summary>
        /// Unlike the other setters, this one notifies on every assignment, even when the value is
        /// the same.
        /// </summary>
        public Brush TextColor { get => this.textColor; set { this.textColor = value; this.OnPropertyChanged(StringTable.GetString(-489437205)); } }
        /// <summary>
        /// Dispatcher.Invoke runs UpdateStatus synchronously on the UI thread, so event handlers
        /// raised on other threads can call this; the PropertyChanged that follows is raised on the
        /// caller's thread.
        /// </summary>
        public void RefreshStatusOnDispatcher(object sender, EventArgs e) { Application.Current.Dispatcher.Invoke(this.UpdateStatus); this.OnPropertyChanged(StringTable.GetString(-489437221)); }
        private void RefreshProductsOnDispatcher() { Application.Current.Dispatcher.Invoke(this.RefreshProducts); this.OnPropertyChanged(StringTable.GetString(-489437239)); }
        /// <summary>
        /// Reconciles the collection in place instead of replacing it, so bound controls keep the
        /// view model instances that are still present.
        /// </summary>
        private void SyncProductViewModels()
        {
            // Collect ordered products
            List<AddonPackage> ordered = AppContext.AppContext.Products
                .Where(static item => item.SimType == AppContext.AppContext.GetActiveSimulator().ddg() && item.ProdType != AddonPackage.ProductCategory.Hidden)
                .OrderByDescending(static item => item.UiName == StringTable.GetString(-489438063))
                .ThenByDescending(static item => item.UiName == StringTable.GetString(-489438067))
                .ThenByDescending(static item => item.UiName == StringTable.GetString(-489437338))
                .ThenBy(static item => item.UiName)
                .ToList();

            // ToDictionary throws if two view models share a StableKey.
            Dictionary<string, ConfigurationService> existingByKey = ProductViewModels.ToDictionary(static item => item.StableKey);
            // Removal checks each view model's StableKey against these BuildProductKey results, so
            // a view model is kept only when both produce the same string for its product.
            HashSet<string> orderedKeys = ordered.Select(BuildProductKey).ToHashSet();

            // First, remove ViewModels that are no longer in the product list
            for (int i = ProductViewModels.Count - 1; i >= 0; i--)
            {
                ConfigurationService vm = ProductViewModels[i];
                if (!orderedKeys.Contains(vm.StableKey))
                {
                    // Each removed view model gets fdv() before it leaves the collection.
                    vm.fdv();
                    ProductViewModels.RemoveAt(i);
                }
            }

            // Add any new ones that didn't exist before
            foreach (var product in ordered)
            {
                // existingByKey was captured before the removals, so a product is added only when
                // no view model had its key at the start.
                if (!existingByKey.ContainsKey(BuildProductKey(product)))
                {
                    ProductViewModels.Add(new ConfigurationService(product));
                }
            }

            // Uses the same ordering as the constructor, applied to the view models by
            // ProductName.
            var sortedViewModels = ProductViewModels
                .OrderByDescending(static item => item.ProductName == StringTable.GetString(-489438063))
                .ThenByDescending(static item => item.ProductName == StringTable.GetString(-489438067))
                .ThenByDescending(static item => item.ProductName == StringTable.GetString(-489437338))
                .ThenBy(static item => item.ProductName)
                .ToList();

            // After step i, positions 0 to i match sortedViewModels; for [C, A, B], i=0 moves A
            // from 1 to 0 giving [A, C, B], and i=1 moves B from 2 to 1 giving [A, B, C]. Move
            // raises move notifications rather than a reset.
            for (int i = 0; i < sortedViewModels.Count; i++)
            {
                var vm = sortedViewModels[i];
                var currentIndex = ProductViewModels.IndexOf(vm);
                if (currentIndex != i && currentIndex >= 0)
                {
                    ProductViewModels.Move(currentIndex, i);
                }
            }
        }

        /// <summary>
        /// The list is re-synced before status is recomputed, so UpdateStatus loops over the
        /// current view models.
        /// </summary>
        private void OnProductsChanged(object sender, EventArgs e) { RefreshProductsOnDispatcher(); RefreshStatusOnDispatcher(null, null); OnPropertyChanged(StringTable.GetString(-489437277)); }

        private void UpdateAll(object parameter)
        {
            ConfigurationService vm = default;
            Version installedVersion = default;
            _ = AppContext.AppContext.GetActiveSimulator().hba;

            foreach (var pvm in ProductViewModels)
            {
                vm = pvm;
                // The installed version is looked up per product for the active simulator's ddg()
                // type.
                installedVersion = vm.Products.GetSimVersion(AppContext.AppContext.GetActiveSimulator().ddg());

                // Install whenever the server version differs from the installed one
                if (vm.Products.LatestServerVersion.CompareTo(installedVersion) != 0)
                {
                    vm.fdp();
                }
            }
        }

        private void Refresh(object parameter) => RefreshStatusOnDispatcher(null, null);

        private void UninstallAll(object parameter)
        {
            // Each product in hba has BulkIsInstalled set from IsInstalledForCurrentSim before the
            // list is handed to the dialog.
            foreach (var product in AppContext.AppContext.GetActiveSimulator().hba)
                product.BulkIsInstalled = product.IsInstalledForCurrentSim();
            UninstallDialog windowBulkUninstall = new(AppContext.AppContext.GetActiveSimulator().hba);
            // Centers the dialog over the main window; with Left 100, Width 1000 and a dialog
            // width of 400, leftPos is 100 + 300 = 400.
            var leftPos = Application.Current.MainWindow.Left + ((Application.Current.MainWindow.Width - windowBulkUninstall.Width) / 2);
            var topPos = Application.Current.MainWindow.Top + ((Application.Current.MainWindow.Height - windowBulkUninstall.Height) / 2);
            windowBulkUninstall.Left = leftPos;
            windowBulkUninstall.Top = topPos;
            // ShowDialog blocks until the dialog closes, so fau() and the option flags read below
            // reflect the user's choices.
            windowBulkUninstall.ShowDialog();

            if (windowBulkUninstall.fau())
            {
                // These three options are read once and applied to every selected package.
                bool removeLiveries = windowBulkUninstall.RemoveAllLiveries, removeRegistries = windowBulkUninstall.RemoveAllRegistry, removeContent = windowBulkUninstall.RemoveAllFiles;
                foreach (AddonPackage package in windowBulkUninstall.Products)
                {
                    ProductManager.AircraftType aircraft = package.Aircraft; bool bulkUninstall = package.BulkUninstall;
                    foreach (ConfigurationService pvm in ProductViewModels)
                    {
                        // Matching is by Aircraft, so every view model sharing the package's
                        // aircraft is passed to fdt when the package has BulkUninstall set.
                        if (aircraft == pvm.Products.Aircraft && bulkUninstall)
                            pvm.fdt(null, true, removeLiveries, removeRegistries, removeContent);
                    }
                }
            }
        }

        /// <summary>
        /// Update-state messages have no effect on this list.
        /// </summary>
        public override void HandleMessage(ProductManager.UpdateState state) { }

        private void UpdateStatus()
        {
            // dfj() is called before the installed count is read from deq().
            AppContext.AppContext.GetActiveSimulator().dfj();

            int number = AppContext.AppContext.GetActiveSimulator().deq();

            // Update the UI
            ProductsInstalledNumber = StringTable.GetString(-489437300) + number;

            // Online, uninstall is enabled only for a positive count and update is reset to false
            // before the loop below; offline, both are disabled.
            if (AppContext.AppContext.OfflineMode == false)
            {
                if (number > 0)
                    UninstallAllEnabled = true;
                else
                    UninstallAllEnabled = false;

                UpdateAllEnabled = false;
            }
            else
            {
                UninstallAllEnabled = false;
                UpdateAllEnabled = false;
            }

            // Online, any view model showing its update button turns UpdateAllEnabled on, and
            // nothing later in the loop turns it back off; offline, it stays false.
            foreach (var pvm in ProductViewModels)
            {
                if (pvm.UpdateButtonVisibility == Visibility.Visible && AppContext.AppContext.OfflineMode == false)
                    UpdateAllEnabled = true;
                else if (AppContext.AppContext.OfflineMode == true)
                    UpdateAllEnabled = false;
            }

            // Raised explicitly because the setters stay silent when a value is unchanged; this
            // makes bindings re-read all three properties anyway.
            OnPropertyChanged(StringTable.GetString(-489437368)); OnPropertyChanged(StringTable.GetString(-489437405)); OnPropertyChanged(StringTable.GetString(-489437358));
        }

        private void RefreshProducts()
        {
            SyncProductViewModels();
        }

        /// <summary>
        /// The key is SimType, Aircraft and RegistryName joined by the same StringTable separator,
        /// so two products collide only when all three match.
        /// </summary>
        internal static string BuildProductKey(AddonPackage product) => $"{product.SimType}{StringTable.GetString(-489467817)}{product.Aircraft}{StringTable.GetString(-489467817)}{product.RegistryName}";
    }
}
