using System.Windows;

namespace Launcher
{
    /// <summary>
    /// The main window: the menu on the left, the current page beside it, and the error and
    /// offline banners above. Its DataContext is the MainViewModel singleton.
    /// </summary>
    public sealed partial class MainWindow2 : Window
    {
        public MainWindow2()
        {
            InitializeComponent();
        }
    }
}
