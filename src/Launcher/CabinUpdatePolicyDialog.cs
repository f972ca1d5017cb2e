using System.Windows;

namespace Launcher
{
    /// <summary>
    /// The configure dialog of a product. Its DataContext is a CabinSettingsViewModel, whose save
    /// command closes this window.
    /// </summary>
    public sealed partial class CabinUpdatePolicyDialog : Window
    {
        public CabinUpdatePolicyDialog()
        {
            InitializeComponent();
        }
    }
}
