using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using System.Windows.Shapes;
using System.Windows.Shell;


namespace Launcher {
    public sealed partial class SplashWindow : System.Windows.Window {
        
        public SplashWindow() {
            this.InitializeComponent();
        }
    }
}

namespace Launcher {
    
    
    public sealed partial class PathSetupWindow : System.Windows.Window {
        
        private bool isSaving;
        
        private bool desktopShortcut;
        
        private bool startMenuShortcut;
        
        private bool offlineCopy;
        
        private string pendingSourceValue;
        
        private string pendingTargetValue;
        
        private string pendingLocationValue;
        
        private string otherSimulatorPath = string.Empty;
        
        private Simulators.SimulatorKind simType = Simulators.SimulatorKind.None;
        
        public PathSetupWindow(string text, AddonManager.AircraftType aircraftType, Simulators.SimulatorKind simType, bool isInstalled, string currentPath) {
            this.InitializeComponent();
            this.startMenuCheck.Visibility = System.Windows.Visibility.Hidden;
            this.offlineCheck.Visibility = System.Windows.Visibility.Hidden;
            this.sourceTextBox.Text = AppContext.Current2.CrewFilePath;
            this.targetTextBox.Text = AppContext.Current2.PendingSettingsPath;
            this.simType = simType;
            if ((simType == Simulators.SimulatorKind.v4)) {
                this.offlineCheck.Visibility = System.Windows.Visibility.Visible;
            }
            if (((simType == Simulators.SimulatorKind.v4) 
                        && (aircraftType == AddonManager.AircraftType.A320SL))) {
                this.startMenuCheck.Visibility = System.Windows.Visibility.Visible;
            }
            if (((simType == Simulators.SimulatorKind.MSFS) 
                        || (simType == Simulators.SimulatorKind.MSFS2024))) {
                this.startMenuCheck.Visibility = System.Windows.Visibility.Visible;
                this.pathLabel.Visibility = System.Windows.Visibility.Visible;
                this.pathTextBox.Visibility = System.Windows.Visibility.Visible;
                this.browseButton.Visibility = System.Windows.Visibility.Visible;
                this.browseButton.IsEnabled = true;
                this.pathTextBox.IsEnabled = true;
                Simulators.SimulatorKind otherSim = Simulators.SimulatorKind.MSFS2024;
                if (((simType == Simulators.SimulatorKind.MSFS2024) 
                            || (simType == Simulators.SimulatorKind.MSFS))) {
                    if ((simType == Simulators.SimulatorKind.MSFS)) {
                        otherSim = Simulators.SimulatorKind.MSFS2024;
                    }
                    else {
                        if ((simType == Simulators.SimulatorKind.MSFS2024)) {
                            otherSim = Simulators.SimulatorKind.MSFS;
                        }
                    }
                    this.otherSimulatorPath = RegistryHelper.ReadRegistryString((AddonManager.GetProfileFolder() 
                                    + (ResourceStrings.GetString(-489462257) 
                                    + (otherSim + ResourceStrings.GetString(-489487349)))), (ResourceStrings.GetString(-489487133) + otherSim));
                }
                if (!isInstalled) {
                    string baseFolder = System.Environment.GetEnvironmentVariable(ResourceStrings.GetString(-489486961));
                    System.Char separator = System.IO.Path.DirectorySeparatorChar;
                    string defaultPath = (baseFolder + ((separator).ToString() + ResourceStrings.GetString(-489487235)));
                    if ((simType == Simulators.SimulatorKind.MSFS2024)) {
                        defaultPath = (defaultPath + ResourceStrings.GetString(-489487323));
                    }
                    string excludedFolder = System.Environment.GetEnvironmentVariable(ResourceStrings.GetString(-489442057));
                    if (((string.IsNullOrEmpty(excludedFolder) == false) 
                                && defaultPath.StartsWith(excludedFolder, System.StringComparison.OrdinalIgnoreCase))) {
                        string fallbackFolder = System.Environment.GetEnvironmentVariable(ResourceStrings.GetString(-489486961));
                        System.Char fallbackSeparator = System.IO.Path.DirectorySeparatorChar;
                        defaultPath = (fallbackFolder + ((fallbackSeparator).ToString() + ResourceStrings.GetString(-489487235)));
                    }
                    string programFiles = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
                    string programFilesX86 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86);
                    if ((defaultPath.StartsWith(programFiles, System.StringComparison.OrdinalIgnoreCase) 
                                || defaultPath.StartsWith(programFilesX86, System.StringComparison.OrdinalIgnoreCase))) {
                        defaultPath = string.Empty;
                    }
                    Logger.Log((ResourceStrings.GetString(-489442074) + defaultPath));
                    this.pathTextBox.Text = defaultPath;
                }
                else if ((isInstalled 
                            && (AppContext.Current2.GetSelectedSim().Products.Count == 0))) {
                    this.browseButton.IsEnabled = true;
                    this.pathTextBox.IsEnabled = true;
                    this.pathTextBox.Text = currentPath;
                }
                else {
                    this.browseButton.IsEnabled = false;
                    this.pathTextBox.IsEnabled = false;
                    this.pathTextBox.Text = currentPath;
                }
            }
            else {
                this.pathLabel.Visibility = System.Windows.Visibility.Hidden;
                this.pathTextBox.Visibility = System.Windows.Visibility.Hidden;
                this.browseButton.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        
        public bool GetIsSaving() {
            return this.isSaving;
        }
        
        private void SetIsSaving(bool value) {
            this.isSaving = value;
        }
        
        public bool GetDesktopShortcut() {
            return this.desktopShortcut;
        }
        
        private void SetDesktopShortcut(bool value) {
            this.desktopShortcut = value;
        }
        
        public bool GetStartMenuShortcut() {
            return this.startMenuShortcut;
        }
        
        private void SetStartMenuShortcut(bool value) {
            this.startMenuShortcut = value;
        }
        
        public bool GetOfflineCopy() {
            return this.offlineCopy;
        }
        
        private void SetOfflineCopy(bool value) {
            this.offlineCopy = value;
        }
        
        public string GetPendingSourceValue() {
            return this.pendingSourceValue;
        }
        
        private void SetPendingSourceValue(string value) {
            this.pendingSourceValue = value;
        }
        
        public string GetPendingTargetValue() {
            return this.pendingTargetValue;
        }
        
        private void SetPendingTargetValue(string value) {
            this.pendingTargetValue = value;
        }
        
        public string GetPendingLocationValue() {
            return this.pendingLocationValue;
        }
        
        private void SetPendingLocationValue(string value) {
            this.pendingLocationValue = value;
        }
        
        private void OnBrowseClick(object sender, System.Windows.RoutedEventArgs e) {
            string selectedPath;
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog() {
                    Description = ResourceStrings.GetString(-489442143),
                    ShowNewFolderButton = true,
                };
            if ((dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)) {
                return;
            }
            selectedPath = dialog.SelectedPath;
            string excludedFolder = System.Environment.GetEnvironmentVariable(ResourceStrings.GetString(-489442057));
            string programFiles = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
            string programFilesX86 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86);
            if (((string.IsNullOrEmpty(excludedFolder) == false) 
                        && selectedPath.StartsWith(excludedFolder, System.StringComparison.OrdinalIgnoreCase))) {
                System.Windows.MessageBox.Show(ResourceStrings.GetString(-489442163));
                Logger.Log((ResourceStrings.GetString(-489441458) + selectedPath));
                return;
            }
            if ((selectedPath.StartsWith(programFiles, System.StringComparison.OrdinalIgnoreCase) 
                        || selectedPath.StartsWith(programFilesX86, System.StringComparison.OrdinalIgnoreCase))) {
                System.Windows.MessageBox.Show(ResourceStrings.GetString(-489441507));
                Logger.Log((ResourceStrings.GetString(-489441325) + selectedPath));
                return;
            }
            Logger.Log((ResourceStrings.GetString(-489441365) + this.simType.ToString()));
            if ((string.IsNullOrEmpty(this.otherSimulatorPath) == false)) {
                bool conflicts;
                conflicts = selectedPath.StartsWith(this.otherSimulatorPath, System.StringComparison.OrdinalIgnoreCase);
                if (conflicts) {
                    Simulators.SimulatorKind currentSim = this.simType;
                    conflicts = ((currentSim == Simulators.SimulatorKind.MSFS) 
                                || (currentSim == Simulators.SimulatorKind.MSFS2024));
                }
                if (conflicts) {
                    System.Windows.MessageBox.Show(ResourceStrings.GetString(-489441666));
                    Logger.Log((ResourceStrings.GetString(-489441747) + selectedPath));
                    return;
                }
            }
            Logger.Log((ResourceStrings.GetString(-489441612) + selectedPath));
            this.pathTextBox.Text = selectedPath;
        }
        
        private void OnCancelClick(object sender, System.Windows.RoutedEventArgs e) {
            this.Close();
        }
        
        public void OnSaveClick(object sender, System.Windows.RoutedEventArgs e) {
            System.Nullable<bool> desktopChecked = this.desktopShortcutCheck.IsChecked;
            this.SetDesktopShortcut(desktopChecked.GetValueOrDefault());
            System.Nullable<bool> startMenuChecked = this.startMenuCheck.IsChecked;
            this.SetStartMenuShortcut(startMenuChecked.GetValueOrDefault());
            System.Nullable<bool> offlineChecked = this.offlineCheck.IsChecked;
            this.SetOfflineCopy(offlineChecked.GetValueOrDefault());
            this.SetPendingSourceValue(this.sourceTextBox.Text);
            this.SetPendingTargetValue(this.targetTextBox.Text);
            this.SetPendingLocationValue(this.pathTextBox.Text);
            bool needsLocation = string.IsNullOrEmpty(this.GetPendingLocationValue());
            if (needsLocation) {
                Simulators.SimulatorKind currentSim = this.simType;
                needsLocation = ((currentSim == Simulators.SimulatorKind.MSFS) 
                            || (currentSim == Simulators.SimulatorKind.MSFS2024));
            }
            if (needsLocation) {
                this.pathLabel.Visibility = System.Windows.Visibility.Visible;
                this.pathTextBox.Visibility = System.Windows.Visibility.Visible;
                this.browseButton.Visibility = System.Windows.Visibility.Visible;
                this.browseButton.IsEnabled = true;
                this.pathTextBox.IsEnabled = true;
                string defaultPath = System.IO.Path.Combine(AddonManager.GetDocumentsPath(), ResourceStrings.GetString(-489436831));
                string excludedFolder = System.Environment.GetEnvironmentVariable(ResourceStrings.GetString(-489442057));
                if (((string.IsNullOrEmpty(excludedFolder) == false) 
                            && defaultPath.StartsWith(excludedFolder, System.StringComparison.OrdinalIgnoreCase))) {
                    defaultPath = string.Empty;
                }
                string programFiles = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
                string programFilesX86 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86);
                if ((defaultPath.StartsWith(programFiles, System.StringComparison.OrdinalIgnoreCase) 
                            || defaultPath.StartsWith(programFilesX86, System.StringComparison.OrdinalIgnoreCase))) {
                    defaultPath = string.Empty;
                }
                this.pathTextBox.Text = defaultPath;
            }
            else {
                this.SetIsSaving(true);
                try {
                    string xmlFilePath = (AddonManager.GetProfileFolder() + ResourceStrings.GetString(-489462467));
                    if ((AppContext.Current2.CrewFilePath != this.GetPendingSourceValue())) {
                        RegistryHelper.WriteRegistryValueWithLog((xmlFilePath + ResourceStrings.GetString(-489436838)), true, ResourceStrings.GetString(-489457368), (this.GetPendingSourceValue() ?? string.Empty));
                        AppContext.Current2.CrewFilePath = this.sourceTextBox.Text;
                    }
                    if ((AppContext.Current2.PendingSettingsPath != this.GetPendingTargetValue())) {
                        RegistryHelper.WriteRegistryValueWithLog((xmlFilePath + ResourceStrings.GetString(-489436838)), true, ResourceStrings.GetString(-489457448), (this.GetPendingTargetValue() ?? string.Empty));
                        AppContext.Current2.PendingSettingsPath = this.GetPendingTargetValue();
                    }
                }
                catch (System.Exception exception) {
                    Logger.Log((ResourceStrings.GetString(-489436873) + exception.Message));
                    Logger.Log(exception.ToString());
                }
                this.Close();
            }
        }
    }
}

namespace Launcher {
    
    
    public sealed partial class StatusPanel : System.Windows.Controls.UserControl {
        
        public StatusPanel() {
            this.InitializeComponent();
        }
    }
}

namespace Launcher {
    
    
    public sealed partial class NoticeWindow : System.Windows.Window {
        
        public NoticeWindow() {
            this.InitializeComponent();
        }
    }
}

namespace Launcher {
    
    
    public sealed partial class GripControl : System.Windows.Controls.UserControl {
        
        public GripControl() {
            this.InitializeComponent();
        }
    }
}
