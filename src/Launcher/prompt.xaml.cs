/*
 * Code-behind for a custom title bar. It shows the running assembly's version and forwards drag,
 * close, maximize and minimize actions to the window that hosts the control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace Launcher
{
    #pragma warning disable IDE0060
    public sealed partial class prompt : UserControl
    {
        public prompt()
        {
            InitializeComponent();
            // If any step yields null, version is null and the interpolation below renders nothing
            // after the V.
            Version? version = System.Reflection.Assembly.GetExecutingAssembly()?.GetName()?.Version;
            VersionLabel.Content = $"PKZ PROCESS MANAGER UPDATER V{version}";
        }

        private void DragWindow(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // DragMove works only while the left button is held, which the check above
                // ensures.
                Window.GetWindow(this).DragMove();
            }
        }

        private void Close(object sender, RoutedEventArgs e) => Window.GetWindow(this).Close();

        private void Maximize(object sender, RoutedEventArgs e)
        {
            Window programWindow = Window.GetWindow(this);
            // A maximized window is restored to Normal; any other state, including Minimized,
            // becomes Maximized.
            programWindow.WindowState = programWindow.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        private void Minimize(object sender, RoutedEventArgs e) => Window.GetWindow(this).WindowState = WindowState.Minimized;
    }
    #pragma warning restore IDE0060
}
