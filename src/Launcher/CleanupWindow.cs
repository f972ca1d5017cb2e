using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace Launcher {
    public sealed partial class CleanupWindow : System.Windows.Window {
        private System.Collections.ObjectModel.ObservableCollection<Product> products;
        private bool confirmed;
        private bool removeAllFiles;
        private bool removeAllLiveries;
        private bool removeAllRegistry;

        public CleanupWindow(System.Collections.ObjectModel.ObservableCollection<Product> products) {
            this.InitializeComponent();
            foreach (Product product in products) {
                if (product.Aircraft == AddonManager.AircraftType.Libs) {
                    product.BulkIsInstalled = false;
                }
            }
            this.Products = new System.Collections.ObjectModel.ObservableCollection<Product>(products);
            // Set last: Products raises no change, so the bindings must first read it once filled.
            this.DataContext = this;
        }

        public System.Collections.ObjectModel.ObservableCollection<Product> Products
        {
            get {
                return this.products;
            }
            set {
                this.products = value;
            }
        }

        public bool IsConfirmed()
        {
            return this.confirmed;
        }

        public void SetConfirmed(bool value)
        {
            this.confirmed = value;
        }

        public bool RemoveAllFiles
        {
            get {
                return this.removeAllFiles;
            }
            set {
                this.removeAllFiles = value;
            }
        }

        public bool RemoveAllLiveries
        {
            get {
                return this.removeAllLiveries;
            }
            set {
                this.removeAllLiveries = value;
            }
        }

        public bool RemoveAllRegistry
        {
            get {
                return this.removeAllRegistry;
            }
            set {
                this.removeAllRegistry = value;
            }
        }

        private void OnProductChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            this.UpdateBulkInstalled();
        }

        private void UpdateBulkInstalled()
        {
            System.Collections.ObjectModel.ObservableCollection<Product> current = this.Products;
            bool allInstalled = current
                .Where(p => p.ProdType == Product.ProductType.Basepack || p.ProdType == Product.ProductType.Addon)
                .All(p => p.BulkIsInstalled);
            foreach (Product libs in current.Where(p => p.Aircraft == AddonManager.AircraftType.Libs)) {
                libs.BulkIsInstalled = allInstalled;
                libs.RaisePropertyChanged(ResourceStrings.GetString(-489441885));
            }
            this.Products = current;
        }

        private void OnCancelClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnConfirmClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.SetConfirmed(true);
            this.Close();
        }
    }
}
