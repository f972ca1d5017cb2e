/*
 * Keeps the launcher's product list in step with the selected simulator: it builds one
 * ConfigService per visible product, keeps them in a fixed order, and recomputes the installed
 * count and the enabled state of the bulk Update and Uninstall commands. The constructor builds
 * the list, runs a first Refresh and subscribes to the simulator-reload, add-on state and
 * job-queue events. Product reloads go through SmartInstallProductListRefresh, which edits the
 * existing collection in place instead of replacing it. Both the rebuild and Refresh run through
 * the UI dispatcher. The two commands act on the view models currently in ProductViewModels.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Launcher
{
    public sealed class ProductListViewModel : ViewModelBase
    {
        private string _productsInstalledNumber;
        private bool _updateAllEnabled = false;
        private bool _uninstallAllEnabled = false;
        private bool _offlineMode;
        /// <summary>
        /// Bound list of per-product view models; after construction it is mutated in place by
        /// SmartInstallProductListRefresh rather than reassigned.
        /// </summary>
        private ObservableCollection<ConfigService> _productViewModels = new ObservableCollection<ConfigService>();

        public ProductListViewModel()
        {
            UninstallAllCommand = new RelayCommand(UninstallAllBtn_Click, null);
            UpdateAllCommand = new RelayCommand(UpdateAllBtn_Click, null);

            // Only products for the selected simulator's kind that are not Hidden get a view
            // model.
            var temp = new ObservableCollection<ConfigService>();
            foreach (var product in AppContext.Current2.Products)
            {
                if (product.SimType == AppContext.Current2.GetSelectedSim().GetSimulatorKind() && product.ProdType != Product.ProductType.Hidden)
                {
                    temp.Add(new ConfigService(product));
                }
            }
            
            // OrderByDescending on a bool puts true first, so the three products named by these
            // resource strings lead in that order and all others follow alphabetically by
            // ProductName.
            ProductViewModels = new ObservableCollection<ConfigService>(
                temp.OrderByDescending(a => a.ProductName == ResourceStrings.GetString(-489438063))
                .ThenByDescending(a => a.ProductName == ResourceStrings.GetString(-489438067))
                .ThenByDescending(a => a.ProductName == ResourceStrings.GetString(-489437338))
                .ThenBy(a => a.ProductName));

            // If any Basepack or Addon is installed for the current simulator, the first-priority
            // product is forced visible; otherwise it shows only when it is itself installed.
            if (ProductViewModels.Any(a => (a.Products.ProdType == Product.ProductType.Basepack || a.Products.ProdType == Product.ProductType.Addon) && a.Products.IsInstalledForCurrentSim()))
            {
                var productViewModel = ProductViewModels.FirstOrDefault(a => a.ProductName == ResourceStrings.GetString(-489438063));
                if (productViewModel != null)
                {
                    productViewModel.ProductVisibility = Visibility.Visible;
                }
            }
            else
            {
                var productViewModel = ProductViewModels.FirstOrDefault(a => a.ProductName == ResourceStrings.GetString(-489438063));
                if (productViewModel != null)
                {
                    productViewModel.ProductVisibility = productViewModel.Products.IsInstalledForCurrentSim() ? Visibility.Visible : Visibility.Hidden;
                }
            }

            // The first Refresh runs before the handlers are attached, so counts and button states
            // are set before any event arrives.
            OnRefreshRequested(null, null);
            MainViewModel.AddStaticChangeHandler(OnSimProductsReloaded);
            AddonManager.AddStateChangedHandler(OnSimProductsReloaded);
            JobQueue.AddChangedHandler(OnRefreshRequested);
        }

        public RelayCommand UninstallAllCommand { get; set; }
        public RelayCommand UpdateAllCommand { get; set; }

        public bool UninstallAllEnabled
        {
            get => _uninstallAllEnabled;
            set
            {
                if (_uninstallAllEnabled != value)
                {
                    _uninstallAllEnabled = value;
                    OnPropertyChanged(nameof(UninstallAllEnabled));
                }
            }
        }

        public bool UpdateAllEnabled
        {
            get => _updateAllEnabled;
            set
            {
                if (_updateAllEnabled != value)
                {
                    _updateAllEnabled = value;
                    OnPropertyChanged(nameof(UpdateAllEnabled));
                }
            }
        }

        public string ProductsInstalledNumber
        {
            get => _productsInstalledNumber;

            set
            {
                if (_productsInstalledNumber != value)
                {
                    _productsInstalledNumber = value;
                    OnPropertyChanged(nameof(ProductsInstalledNumber));
                }
            }
        }

        public bool OfflineMode
        {
            get => _offlineMode;
            set
            {
                if (_offlineMode != value)
                {
                    _offlineMode = value;
                    OnPropertyChanged(nameof(OfflineMode));
                }
            }
        }

        public ObservableCollection<ConfigService> ProductViewModels
        {
            get => _productViewModels;
            set
            {
                if (_productViewModels != value)
                {
                    _productViewModels = value;
                    OnPropertyChanged(nameof(ProductViewModels));
                }
            }
        }

        /// <summary>
        /// Unlike the other properties, TextColor raises PropertyChanged on every set, even when
        /// the value is unchanged.
        /// </summary>
        private Brush _textColor = null;

        public Brush TextColor
        {
            get => _textColor;
            set
            {
                _textColor = value;
                OnPropertyChanged(nameof(TextColor));
            }
        }

        public void OnRefreshRequested(object sender, EventArgs e)
        {
            // Dispatcher.Invoke blocks the caller until Refresh has finished on the UI thread, so
            // this handler can be called from any thread before the change notification is raised.
            System.Windows.Application.Current.Dispatcher.Invoke(() => Refresh());
            OnPropertyChanged(ResourceStrings.GetString(-489437221)); // force a UI refresh
        }

        private void RebuildProductList()
        {
            // Runs the in-place list rebuild synchronously on the UI thread, because
            // ObservableCollection changes feed bound controls.
            System.Windows.Application.Current.Dispatcher.Invoke(() => SmartInstallProductListRefresh());
            OnPropertyChanged(ResourceStrings.GetString(-489437239)); // force a UI refresh
        }

        private void SmartInstallProductListRefresh()
        {
            // Uses the same filter and priority ordering as the constructor, but sorts Product
            // objects by UiName rather than view models by ProductName.
            var newProductsList = AppContext.Current2.Products.Where(a => a.SimType == AppContext.Current2.GetSelectedSim().GetSimulatorKind() && a.ProdType != Product.ProductType.Hidden)
                    .OrderByDescending(a => a.UiName == ResourceStrings.GetString(-489438063))
                    .ThenByDescending(a => a.UiName == ResourceStrings.GetString(-489438067))
                    .ThenByDescending(a => a.UiName == ResourceStrings.GetString(-489437338))
                    .ThenBy(a => a.UiName)
                    .ToList();

            // ToDictionary throws if two view models share a StableKey, so keys must be unique
            // within the list.
            var existingDict = ProductViewModels.ToDictionary(vm => vm.StableKey);
            // Keys built by BuildProductKey are compared against each view model's StableKey, so
            // both must use the same format or every entry would be dropped and recreated.
            var newProductKeys = newProductsList.Select(BuildProductKey).ToHashSet();

            // Walks backwards so RemoveAt does not shift the indexes still to be visited; each
            // removed view model is cleared before it leaves the list.
            for (var i = ProductViewModels.Count - 1; i >= 0; i--)
            {
                var existingVm = ProductViewModels[i];

                if (!newProductKeys.Contains(existingVm.StableKey))
                {
                    existingVm.ClearProductListFullViewModel();
                    ProductViewModels.RemoveAt(i);
                }
            }

            // existingDict was taken before the removals, but removed keys are never in
            // newProductsList, so the check adds exactly the products that had no view model.
            foreach (var newProduct in newProductsList)
            {
                var key = BuildProductKey(newProduct);
                if (!existingDict.ContainsKey(key))
                {
                    ProductViewModels.Add(new ConfigService(newProduct));
                }
            }

            // New items were appended at the end, so the list is sorted again and put in order
            // with Move, which keeps existing items and their bindings in place.
            var sortedList = ProductViewModels.OrderByDescending(a => a.ProductName == ResourceStrings.GetString(-489438063))
                .ThenByDescending(a => a.ProductName == ResourceStrings.GetString(-489438067))
                .ThenByDescending(a => a.ProductName == ResourceStrings.GetString(-489437338))
                .ThenBy(a => a.ProductName)
                .ToList();

            // Example: with the collection [A, B, C] and the sorted target [C, A, B], index 0
            // finds C at 2 and calls Move(2, 0), giving [C, A, B]; indexes 1 and 2 already match
            // and nothing else moves.
            for (var newIndex = 0; newIndex < sortedList.Count; newIndex++)
            {
                var productViewModel = sortedList[newIndex];
                
                var currentIndex = ProductViewModels.IndexOf(productViewModel);
                
                if (currentIndex != newIndex && currentIndex >= 0)
                {
                    ProductViewModels.Move(currentIndex, newIndex);
                }
            }
        }

        /// <summary>
        /// Rebuilds the list before refreshing, so the installed count and the Update All state are
        /// computed over the new set of view models.
        /// </summary>
        private void OnSimProductsReloaded(object sender, EventArgs e)
        {
            RebuildProductList();
            OnRefreshRequested(null, null);
            OnPropertyChanged(ResourceStrings.GetString(-489437277)); // force a UI refresh
        }

        /// <summary>
        /// Starts an update for every listed product whose latest server version differs from the
        /// installed version in either direction, without checking its UpdateButtonVisibility.
        /// </summary>
        private void UpdateAllBtn_Click(object obj)
        {
            foreach (var productViewModel in ProductViewModels)
            {
                var installedVersion = productViewModel.Products.GetSimVersion(AppContext.Current2.GetSelectedSim().GetSimulatorKind());

                if (productViewModel.Products.LatestServerVersion.CompareTo(installedVersion) != 0)
                {
                    productViewModel.StartUpdate();
                }
            }
        }

        private void UninstallAllBtn_Click(object obj)
        {
            // Takes a snapshot of each product's installed state in BulkIsInstalled before the
            // cleanup window reads the products.
            foreach (var product in AppContext.Current2.GetSelectedSim().Products)
            {
                product.BulkIsInstalled = product.IsInstalledForCurrentSim();
            }

            var uninstallDetailsProvider = new CleanupWindow(AppContext.Current2.GetSelectedSim().Products);

            // Centres the dialog over the main window: with Left 100, Width 1000 and a dialog
            // Width 400, left = 100 + (1000 - 400) / 2 = 400.
            var left = System.Windows.Application.Current.MainWindow.Left + (System.Windows.Application.Current.MainWindow.Width - uninstallDetailsProvider.Width) / 2;
            var top = System.Windows.Application.Current.MainWindow.Top + (System.Windows.Application.Current.MainWindow.Height - uninstallDetailsProvider.Height) / 2;

            uninstallDetailsProvider.Left = left;
            uninstallDetailsProvider.Top = top;

            // ShowDialog blocks until the window closes, so the confirmation and options are read
            // only after the user has finished.
            uninstallDetailsProvider.ShowDialog();

            if (uninstallDetailsProvider.IsConfirmed())
            {
                var removeAllLiveries = uninstallDetailsProvider.RemoveAllLiveries;
                var removeAllRegistry = uninstallDetailsProvider.RemoveAllRegistry;
                var removeAllFiles = uninstallDetailsProvider.RemoveAllFiles;

                // The three removal options from the window apply to every uninstall started here;
                // each product marked BulkUninstall starts an uninstall on every view model with
                // the same Aircraft, which can be more than one.
                foreach (var productInWindow in uninstallDetailsProvider.Products)
                {
                    var aircraft = productInWindow.Aircraft;
                    var bulkUninstall = productInWindow.BulkUninstall;

                    foreach (var productViewModel in ProductViewModels)
                    {
                        if (aircraft == productViewModel.Products.Aircraft && bulkUninstall)
                        {
                            productViewModel.StartUninstall(null, true, removeAllLiveries, removeAllRegistry, removeAllFiles);
                        }
                    }
                }
            }
        }

        public override void SetInstallState(AddonManager.InstallState state)
        {
        }

        private void Refresh()
        {
            AppContext.Current2.GetSelectedSim().ImproveProductInstalledRegistryReadTime();

            // The installed count drives both the label and the Uninstall All state.
            var installedRegistries = AppContext.Current2.GetSelectedSim().CountInstalledProducts();

            // The label is a resource-string prefix directly followed by the count, for example
            // the prefix then 3.
            ProductsInstalledNumber = $"{ResourceStrings.GetString(-489437300)}{installedRegistries}";

            // Offline mode disables both bulk commands. Online, Uninstall All is enabled only when
            // at least one product is installed, and Update All starts disabled until the loop
            // below finds a view model with a visible update button.
            if (!AppContext.Current2.OfflineMode)
            {
                if (installedRegistries > 0)
                {
                    UninstallAllEnabled = true;
                }
                else
                {
                    UninstallAllEnabled = false;
                }
                UpdateAllEnabled = false;
            }
            else
            {
                UninstallAllEnabled = false;
                UpdateAllEnabled = false;
            }

            foreach (var productViewModel in ProductViewModels)
            {
                if (productViewModel.UpdateButtonVisibility == Visibility.Visible)
                {
                    if (!AppContext.Current2.OfflineMode)
                    {
                        UpdateAllEnabled = true;
                    }
                    else
                    {
                        UpdateAllEnabled = false;
                    }
                }
            }

            // The setters only notify on a change, so these calls raise notifications for all
            // three properties on every refresh.
            OnPropertyChanged(nameof(UpdateAllEnabled));
            OnPropertyChanged(nameof(ProductsInstalledNumber));
            OnPropertyChanged(nameof(UninstallAllEnabled));
        }

        /// <summary>
        /// Joins SimType, Aircraft and RegistryName with a resource-string separator, so the same
        /// aircraft and registry name under different simulator kinds gives different keys.
        /// </summary>
        internal static string BuildProductKey(Product product)
        {
            var separator = ResourceStrings.GetString(-489467817);
            return $"{product.SimType}{separator}{product.Aircraft}{separator}{product.RegistryName}";
        }
    }
}
