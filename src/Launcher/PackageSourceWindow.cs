using System.Windows;

namespace Launcher
{
    /// <summary>
    /// Asks whether the simulator's packages come from the Steam or the Store installation.
    /// </summary>
    public sealed partial class PackageSourceWindow : Window
    {
        private bool confirmed;

        public PackageSourceWindow()
        {
            InitializeComponent();
        }

        public bool GetConfirmed()
        {
            return confirmed;
        }

        public AddonManager.InstallSource GetSelectedSource()
        {
            return SteamRadioButton.IsChecked == true ? AddonManager.InstallSource.Steam : AddonManager.InstallSource.Store;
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
