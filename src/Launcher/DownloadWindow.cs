using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Downloader;

namespace Launcher
{
    /// <summary>
    /// Downloads the program update named by the update check into the temp folder and starts it.
    /// </summary>
    public sealed partial class DownloadWindow : Window
    {
        private readonly string packageAddress;

        public DownloadWindow(string packageAddress)
        {
            InitializeComponent();
            this.packageAddress = packageAddress;
            statusText.Text = packageAddress;
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                string fileName = Path.Combine(AddonManager.GetTempPath(), Path.GetFileName(new Uri(packageAddress).LocalPath));
                using (DownloadService downloader = new DownloadService(new DownloadConfiguration()))
                {
                    // Progress arrives on a worker thread; the bar is updated on the window's own.
                    downloader.DownloadProgressChanged += (_, args) => Dispatcher.BeginInvoke(new Action(() => downloadProgress.Value = args.ProgressPercentage));
                    await downloader.DownloadFileTaskAsync(packageAddress, fileName);
                }
                Logger.Log(fileName);
                Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true });
                Close();
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString());
                statusText.Text = ex.Message;
            }
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
