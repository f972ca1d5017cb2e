using System.Windows;

namespace Launcher
{
    /// <summary>
    /// Asks what goes with a product's uninstall: the first box removes its liveries, the second its
    /// registry entries, as ProductRemover reads the two flags. Closing without confirming leaves
    /// GetConfirmed false.
    /// </summary>
    public sealed partial class UninstallOptionsWindow : Window
    {
        private bool confirmed;

        public UninstallOptionsWindow(Product product)
        {
            InitializeComponent();
            DataContext = product;
        }

        public bool GetConfirmed()
        {
            return confirmed;
        }

        public bool GetKeepSettings()
        {
            return KeepSettingsCheckBox.IsChecked == true;
        }

        public bool GetKeepLiveries()
        {
            return KeepLiveriesCheckBox.IsChecked == true;
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnConfirmClick(object sender, RoutedEventArgs e)
        {
            confirmed = true;
            Close();
        }
    }
}
