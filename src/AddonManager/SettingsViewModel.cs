#nullable disable
#pragma warning disable CS0172
#pragma warning disable CS8073

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Forms = System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;

namespace AddonManager
{
    /// <summary>
    /// View model for the settings screen. Values are copied from AppContext into bindable
    /// properties on construction and on refresh, edited in memory, and written back by Save only
    /// where they differ from the stored value. The exception is SelectedChannelType, whose setter
    /// applies a new channel immediately.
    /// </summary>
    public sealed class SettingsViewModel : ProgressBarBase
    {
        private ProductManager.UpdateStatus ccDisabledExe;
        private List<ProductManager.ReleaseChannel> channelList;
        private bool click;
        private bool downloadCaching;
        private bool channelChanged;
        private string downloadCachingLocation;
        private string forumPassword;
        private bool forumRemember;
        private string forumUsername;
        private bool hardwarePanel;
        private string hoppieCode;
        private string sayIntentionsCode;
        private bool resetRegistryAvail;
        private bool minimise;
        private string pushoverDevice;
        private string pushoverToken;
        private string pushoverUsername;
        private ProductManager.ReleaseChannel selectedChannelType;
        private string simbriefUsername;
        private string simSelectAddonText;
        private string crewCode;
        private bool clickActive;
        private RelayCommand getHoppieCommand;
        private RelayCommand loginCommand;
        private RelayCommand saveCommand;
        private RelayCommand enabledCommand;
        private RelayCommand regenJson;
        private RelayCommand resetRegistry;
        private RelayCommand browseDownloadLocationCommand;
        private readonly ICommand refreshDataCommand;

        public RelayCommand GetHoppieCommand
        {
            get => getHoppieCommand;
            set => getHoppieCommand = value;
        }

        public RelayCommand LoginCommand
        {
            get => loginCommand;
            set => loginCommand = value;
        }

        public RelayCommand SaveCommand
        {
            get => saveCommand;
            set => saveCommand = value;
        }

        public RelayCommand EnabledCommand
        {
            get => enabledCommand;
            set => enabledCommand = value;
        }

        public RelayCommand RegenJson
        {
            get => regenJson;
            set => regenJson = value;
        }

        public RelayCommand ResetRegistry
        {
            get => resetRegistry;
            set => resetRegistry = value;
        }

        public RelayCommand BrowseDownloadLocationCommand
        {
            get => browseDownloadLocationCommand;
            set => browseDownloadLocationCommand = value;
        }

        public ICommand RefreshDataCommand => refreshDataCommand;

        private bool liteCabin;

        /// <summary>
        /// Repeats the constructor's load sequence, so a new setting has to be added to both. There
        /// is no await inside, so it finishes synchronously.
        /// </summary>
        public async Task RefreshDataAsync()
        {
            HoppieCode = AppContext.AppContext.InstallDirectory;
            SimbriefUsername = AppContext.AppContext.CrewFolder;
            Minimise = AppContext.AppContext.GetAutoUpdateEnabled();
            HardwarePanel = AppContext.AppContext.HardwarePanel;
            ChannelList = AppContext.AppContext.GetAllowedChannels();
            ForumUsername = AppContext.AppContext.ForumUsername;
            ForumPassword = SecureStringCodec.Unprotect(AppContext.AppContext.ForumPassword);
            ForumRemember = AppContext.AppContext.ForumRemember;
            PushoverUsername = AppContext.AppContext.GetExteriorPath();
            PushoverDevice = AppContext.AppContext.GetInteriorPath();
            PushoverToken = AppContext.AppContext.GetCockpitPath();
            SelectedChannelType = AppContext.AppContext.GetCurrentChannel();
            DownloadCaching = AppContext.AppContext.DownloadCaching;
            // Falls back to "Not Selected" when there is no active simulator or when it has no
            // selected addon.
            SimSelectAddonText = AppContext.AppContext.GetActiveSimulator()?.GetSelectedAddon()?.FullName ?? "Not Selected";
            CrewCode = AppContext.AppContext.CrewCode;
            SayIntentionsCode = AppContext.AppContext.LiveryFolder;
            LiteCabin = AppContext.AppContext.GetShowAdvancedOptions();
            bool resetRegAvailable = false;
            // Cleared first so that ClickActive is false whenever the active simulator does not
            // support a config source.
            ClickActive = false;
            foreach (Simulator fsVersion in ProductManager.AvailableSimulators)
            {
                // The flag check stops reassignment but does not end the loop, so every available
                // simulator is still queried.
                if (fsVersion.IsInstalled() && (fsVersion.GetInstallCount() != 0) && (!resetRegAvailable))
                    resetRegAvailable = true;
            }

            // ResetRegistryAvail is true only when no listed simulator is both installed and has a
            // nonzero install count. A single such simulator makes it false.
            ResetRegistryAvail = !resetRegAvailable;

            // A null or empty cache path becomes String.Empty, so this line never leaves the
            // property null.
            DownloadCachingLocation = String.IsNullOrEmpty(AppContext.AppContext.GetCachePath()) || AppContext.AppContext.GetCachePath() == @"" ? String.Empty : AppContext.AppContext.GetCachePath();

            // Unlike the addon text above, this calls the active simulator without a null check,
            // so refreshing expects one to be set.
            ClickActive = AppContext.AppContext.GetActiveSimulator().SupportsConfigSource();

            // Click is reloaded only when a config source is supported; otherwise it keeps its
            // previous value.
            if (ClickActive)
            {
                Click = AppContext.AppContext.GetConfigSource() == ProductManager.ConfigSource.Primary;
            }
        }

        public List<ProductManager.ReleaseChannel> ChannelList
        {
            get => channelList;
            set
            {
                if (value == channelList) return;
                channelList = value;
                OnPropertyChanged(nameof(ChannelList));
            }
        }

        #region Properties

        public SettingsViewModel()
        {
            LoginCommand = new RelayCommand(Login, null);
            SaveCommand = new RelayCommand(Save, null);
            // Acts on the latest update status. EMB enables and DEF disables every addon whose
            // token matches the string-table entry, and each one is saved through ModStore. None
            // changes nothing. Any other status throws ArgumentOutOfRangeException out of the
            // command.
            EnabledCommand = new RelayCommand(_ =>
            {
                switch (AppContext.AppContext.GetLatestUpdateStatus())
                {
                    case ProductManager.UpdateStatus.EMB:
                        foreach (SessionData addon in AppContext.AppContext.Addons.Where(zimulator => zimulator.GetToken() == StringTable.GetString(-489464979)))
                        {
                            addon.SetIsEnabled(true);
                            ModStore.SaveModState(addon);
                        }
                        break;
                    case ProductManager.UpdateStatus.DEF:
                        foreach (SessionData addon in AppContext.AppContext.Addons.Where(zimulator => zimulator.GetToken() == StringTable.GetString(-489464979)))
                        {
                            addon.SetIsEnabled(false);
                            ModStore.SaveModState(addon);
                        }
                        break;
                    case ProductManager.UpdateStatus.None:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // Reloaded from ModStore after the switch, including for None, so the in-memory
                // list matches what was saved.
                AppContext.AppContext.Addons = ModStore.LoadMods();
            }, null);
            GetHoppieCommand = new RelayCommand(GetHoppieCode, null);
            // Regeneration is offered only while no simulator process is detected. RegenerateJson
            // checks again before patching.
            RegenJson = new RelayCommand(RegenerateJson, _ => !IsSimulatorRunning());
            // Deletes every subkey under simconnect\manualPorts except "8500", matched
            // case-insensitively. The key is created if it is missing, so an absent key leaves an
            // empty one behind.
            ResetRegistry = new RelayCommand(_ =>
            {
                try
                {
                    using RegistryKey key = OpenOrCreateRegistryKey(ProductManager.GetProfileFolder() + @"\simconnect\manualPorts");

                    // OpenOrCreateRegistryKey returns null for a blank path, and CreateSubKey
                    // returns null when creation fails.
                    if (key is null)
                    {
                        FileLogger.Log("No SimConnect Registry Key Exists!");
                        return;
                    }

                    // GetSubKeyNames returns an array, so deleting subkeys inside the loop does
                    // not disturb the iteration.
                    foreach (var name in key.GetSubKeyNames())
                    {
                        if (!name.Equals("8500", StringComparison.OrdinalIgnoreCase))
                        {
                            // Each deletion has its own try block, so one subkey that cannot be
                            // removed does not stop the rest.
                            try
                            {
                                // throwOnMissingSubKey false keeps a subkey that vanished after
                                // the listing from counting as a failure.
                                key.DeleteSubKeyTree(name, throwOnMissingSubKey: false);
                                FileLogger.Log($"Deleted SimConnect subkey: {name}");
                            }
                            catch (Exception exs)
                            {
                                FileLogger.Log($"Failed to delete subkey {name}: {exs.Message}");
                                FileLogger.LogMessage(exs.ToString(), AppContext.AppContext.GetStoreLayoutEnabled(), false);
                            }
                        }
                    }

                    // Shown even when individual deletions failed; those failures reach only the
                    // log.
                    ToastNotifier.ShowToast(StringTable.GetString(-489433374), StringTable.GetString(-489433389), false);

                    FileLogger.Log("Reset Registry!");
                }
                catch (Exception ex)
                {
                    FileLogger.Log($"Error Resetting Simulator Registry: {ex.Message}");
                    FileLogger.LogMessage(ex.ToString(), AppContext.AppContext.GetStoreLayoutEnabled(), false);
                }
            }, null);
            BrowseDownloadLocationCommand = new RelayCommand(BrowseDownloadLocation, null);
            refreshDataCommand = new RelayCommand(async _ => await RefreshDataAsync(), null);
            // Same load sequence as RefreshDataAsync; keep the two identical.
            HoppieCode = AppContext.AppContext.InstallDirectory;
            SimbriefUsername = AppContext.AppContext.CrewFolder;
            Minimise = AppContext.AppContext.GetAutoUpdateEnabled();
            HardwarePanel = AppContext.AppContext.HardwarePanel;
            ChannelList = AppContext.AppContext.GetAllowedChannels();
            ForumUsername = AppContext.AppContext.ForumUsername;
            ForumPassword = SecureStringCodec.Unprotect(AppContext.AppContext.ForumPassword);
            ForumRemember = AppContext.AppContext.ForumRemember;
            PushoverUsername = AppContext.AppContext.GetExteriorPath();
            PushoverDevice = AppContext.AppContext.GetInteriorPath();
            PushoverToken = AppContext.AppContext.GetCockpitPath();
            SelectedChannelType = AppContext.AppContext.GetCurrentChannel();
            DownloadCaching = AppContext.AppContext.DownloadCaching;
            SimSelectAddonText = AppContext.AppContext.GetActiveSimulator()?.GetSelectedAddon()?.FullName ?? "Not Selected";
            CrewCode = AppContext.AppContext.CrewCode;
            SayIntentionsCode = AppContext.AppContext.LiveryFolder;
            LiteCabin = AppContext.AppContext.GetShowAdvancedOptions();
            var resetAvailable = false;
            ClickActive = false;
            foreach (Simulator fsVersion in ProductManager.AvailableSimulators)
            {
                if (fsVersion.IsInstalled() && (fsVersion.GetInstallCount() != 0) && (!resetAvailable))
                    resetAvailable = true;
            }

            ResetRegistryAvail = !resetAvailable;

            DownloadCachingLocation = String.IsNullOrEmpty(AppContext.AppContext.GetCachePath()) || AppContext.AppContext.GetCachePath() == @"" ? String.Empty : AppContext.AppContext.GetCachePath();

            ClickActive = AppContext.AppContext.GetActiveSimulator().SupportsConfigSource();

            if (ClickActive)
            {
                Click = AppContext.AppContext.GetConfigSource() == ProductManager.ConfigSource.Primary;
            }
        }

        /// <summary>
        /// Loaded from GetAutoUpdateEnabled and saved through ApplyAutoUpdate.
        /// </summary>
        public bool Minimise
        {
            get => minimise;
            set
            {
                // Like the other setters here, an unchanged value raises no PropertyChanged.
                if (value == minimise) return;
                minimise = value;
                OnPropertyChanged(nameof(Minimise));
            }
        }

        public bool ResetRegistryAvail
        {
            get => resetRegistryAvail;
            set
            {
                if (value == resetRegistryAvail) return;
                resetRegistryAvail = value;
                OnPropertyChanged(nameof(ResetRegistryAvail));
            }
        }

        public ProductManager.UpdateStatus CcDisabledExe
        {
            get => ccDisabledExe;
            set
            {
                if (value == ccDisabledExe) return;
                ccDisabledExe = value;
                OnPropertyChanged(nameof(CcDisabledExe));
            }
        }

        public bool HardwarePanel
        {
            get => hardwarePanel;
            set
            {
                if (value == hardwarePanel) return;
                hardwarePanel = value;
                OnPropertyChanged(nameof(HardwarePanel));
            }
        }

        public bool LiteCabin
        {
            get => liteCabin;
            set
            {
                if (value == liteCabin) return;
                liteCabin = value;
                OnPropertyChanged(nameof(LiteCabin));
            }
        }

        public bool ClickActive
        {
            get => clickActive;
            set
            {
                if (value == clickActive) return;
                clickActive = value;
                OnPropertyChanged(nameof(ClickActive));
            }
        }
        public bool Click
        {
            get => click;
            set
            {
                if (value == click) return;
                click = value;
                OnPropertyChanged(nameof(Click));
            }
        }
        /// <summary>
        /// Loaded from InstallDirectory, filled by GetHoppieCode and saved through
        /// ApplyInstallDirectory.
        /// </summary>
        public string HoppieCode
        {
            get => hoppieCode;
            set
            {
                if (value == hoppieCode) return;
                hoppieCode = value;
                OnPropertyChanged(nameof(HoppieCode));
            }
        }
        /// <summary>
        /// Loaded from LiveryFolder and saved through ApplyLiveryFolder.
        /// </summary>
        public string SayIntentionsCode
        {
            get => sayIntentionsCode;
            set
            {
                if (value == sayIntentionsCode) return;
                sayIntentionsCode = value;
                OnPropertyChanged(nameof(SayIntentionsCode));
            }
        }
        public string SimbriefUsername
        {
            get => simbriefUsername;
            set
            {
                if (value == simbriefUsername) return;
                simbriefUsername = value;
                OnPropertyChanged(nameof(SimbriefUsername));
            }
        }
        /// <summary>
        /// The three Pushover properties are loaded from and saved to the exterior, interior and
        /// cockpit paths, in that order.
        /// </summary>
        public string PushoverUsername
        {
            get => pushoverUsername;
            set
            {
                if (value == pushoverUsername) return;
                pushoverUsername = value;
                OnPropertyChanged(nameof(PushoverUsername));
            }
        }
        public string SimSelectAddonText
        {
            get => simSelectAddonText;
            set
            {
                if (value == simSelectAddonText) return;
                simSelectAddonText = value;
                OnPropertyChanged(nameof(SimSelectAddonText));
            }
        }
        public string PushoverToken
        {
            get => pushoverToken;
            set
            {
                if (value == pushoverToken) return;
                pushoverToken = value;
                OnPropertyChanged(nameof(PushoverToken));
            }
        }
        public string PushoverDevice
        {
            get => pushoverDevice;
            set
            {
                if (value == pushoverDevice) return;
                pushoverDevice = value;
                OnPropertyChanged(nameof(PushoverDevice));
            }
        }
        public string CrewCode
        {
            get => crewCode;
            set
            {
                if (value == crewCode) return;
                crewCode = value;
                OnPropertyChanged(nameof(CrewCode));
            }
        }
        public string ForumUsername
        {
            get => forumUsername;
            set
            {
                if (value == forumUsername) return;
                forumUsername = value;
                OnPropertyChanged(nameof(ForumUsername));
            }
        }
        /// <summary>
        /// Held as plain text in memory. The stored value goes through SecureStringCodec.Unprotect
        /// on load and again for the comparison in Save.
        /// </summary>
        public string ForumPassword
        {
            get => forumPassword;
            set
            {
                if (value == forumPassword) return;
                forumPassword = value;
                OnPropertyChanged(nameof(ForumPassword));
            }
        }
        public bool ForumRemember
        {
            get => forumRemember;
            set
            {
                if (value == forumRemember) return;
                forumRemember = value;
                OnPropertyChanged(nameof(ForumRemember));
            }
        }
        /// <summary>
        /// Picking a different channel applies it at once, before Save runs, and sets
        /// channelChanged so that Save restarts the application. Switching away and then back
        /// leaves the flag set: the second change equals the channel already applied, and nothing
        /// here clears the flag.
        /// </summary>
        public ProductManager.ReleaseChannel SelectedChannelType
        {
            get => selectedChannelType;
            set
            {
                if (value == selectedChannelType) return;
                selectedChannelType = value;
                if (value != AppContext.AppContext.GetCurrentChannel())
                {
                    AppContext.AppContext.ApplyChannel(value);
                    channelChanged = true;
                }

                OnPropertyChanged(nameof(SelectedChannelType));
            }
        }
        public bool DownloadCaching
        {
            get => downloadCaching;
            set
            {
                if (value == downloadCaching) return;
                downloadCaching = value;
                OnPropertyChanged(nameof(DownloadCaching));
            }
        }
        public string DownloadCachingLocation
        {
            get => downloadCachingLocation;
            set
            {
                if (value == downloadCachingLocation) return;
                downloadCachingLocation = value;
                OnPropertyChanged(nameof(DownloadCachingLocation));
            }
        }

        #endregion Properties

        /// <summary>
        /// The dialog opens on the current location only if that folder exists. Cancelling leaves
        /// DownloadCachingLocation unchanged.
        /// </summary>
        private void BrowseDownloadLocation(object _)
        {
            var openFileDialog = new System.Windows.Forms.FolderBrowserDialog()
            {
                Description = "Select a folder to set",
                ShowNewFolderButton = true
            };

            if (!String.IsNullOrWhiteSpace(DownloadCachingLocation))
            {
                if (Directory.Exists(DownloadCachingLocation))
                {
                    openFileDialog.SelectedPath = DownloadCachingLocation;
                }
            }

            if (openFileDialog.ShowDialog() == Forms.DialogResult.OK)
            {
                DownloadCachingLocation = openFileDialog.SelectedPath;
            }
        }

        #region HoppieCode Button

        /// <summary>
        /// Uses the credentials typed on screen, not the saved ones. The allowed channels are then
        /// re-read so the list reflects the account just applied.
        /// </summary>
        private void Login(object _)
        {
            SimulatorHelpers.ApplyProductSelection(ForumUsername, ForumPassword);
            ChannelList = AppContext.AppContext.GetAllowedChannels();
        }

        /// <summary>
        /// Non-MSFS simulators read two registry values under a path that ends in the simulator
        /// type's enum name. MSFS and MSFS2024 add a LocalCache or RemoteStorage suffix and try
        /// three base paths in turn, moving on while either value is empty.
        /// </summary>
        private void GetHoppieCode(object _)
        {
            string hoppiePath;
            string usersPath;

            if (AppContext.AppContext.GetActiveSimulator().GetSimType() != Simulator.SimType.MSFS && AppContext.AppContext.GetActiveSimulator().GetSimType() != Simulator.SimType.MSFS2024)
            {
                hoppiePath = RegistryHelper.GetRegistryString($"{ProductManager.GetProfileFolder()}{StringTable.GetString(-489433643)}{AppContext.AppContext.GetActiveSimulator().GetSimType()}", StringTable.GetString(-489435232));
                usersPath = RegistryHelper.GetRegistryString($"{ProductManager.GetProfileFolder()}{StringTable.GetString(-489433643)}{AppContext.AppContext.GetActiveSimulator().GetSimType()}", StringTable.GetString(-489462141));
            }
            else
            {
                var remoteStorage = "LocalCache";
                if (AppContext.AppContext.GetActiveSimulator().UsesRemoteStorage())
                    remoteStorage = "RemoteStorage";

                hoppiePath = RegistryHelper.GetRegistryString(ProductManager.GetProfileFolder() + StringTable.GetString(-489433667) + remoteStorage, StringTable.GetString(-489435232));
                usersPath = RegistryHelper.GetRegistryString(ProductManager.GetProfileFolder() + StringTable.GetString(-489433667) + remoteStorage, StringTable.GetString(-489462141));
                if (String.IsNullOrEmpty(hoppiePath) || String.IsNullOrEmpty(usersPath))
                {
                    hoppiePath = RegistryHelper.GetRegistryString(ProductManager.GetProfileFolder() + StringTable.GetString(-489433724) + remoteStorage, StringTable.GetString(-489435232));
                    usersPath = RegistryHelper.GetRegistryString(ProductManager.GetProfileFolder() + StringTable.GetString(-489433724) + remoteStorage, StringTable.GetString(-489462141));
                }
                if (String.IsNullOrEmpty(hoppiePath) || String.IsNullOrEmpty(usersPath))
                {
                    hoppiePath = RegistryHelper.GetRegistryString(ProductManager.GetProfileFolder() + StringTable.GetString(-489434004) + remoteStorage, StringTable.GetString(-489435232));
                    usersPath = RegistryHelper.GetRegistryString(ProductManager.GetProfileFolder() + StringTable.GetString(-489434004) + remoteStorage, StringTable.GetString(-489462141));
                }
            }

            if (hoppiePath != null & usersPath != null)
            {
                string hc = SimulatorHelpers.DownloadRemoteText(usersPath, hoppiePath);

                HoppieCode = hc.Trim();
            }
            else
            {
                ToastNotifier.ShowToast("System Error", "Hoppie code not found?", false);
            }
        }

        #endregion HoppieCode Button

        /// <summary>
        /// Null or empty passes through unchanged, so the log shows that nothing was set. Any other
        /// value becomes eight asterisks: "abc" and a 40-character code both log as "********",
        /// which hides the length.
        /// </summary>
        private static string MaskSecret(string value)
        {
            return string.IsNullOrEmpty(value) ? value : "********";
        }

        /// <summary>
        /// Each setting is compared with its stored value and written only when it differs. All
        /// writes share one try block. An exception stops the remaining writes but keeps the
        /// earlier ones, and regeneration, the toast and the restart check still run afterwards.
        /// </summary>
        private void Save(object _)
        {
            try
            {
                FileLogger.Log($"[1/2] Setting Hoppie Code to: {MaskSecret(HoppieCode)}{StringTable.GetString(-489485353)}");

                FileLogger.Log($"[2/2] Setting Say Intentions to: {MaskSecret(SayIntentionsCode)}{StringTable.GetString(-489485353)}");

                if (HoppieCode != AppContext.AppContext.InstallDirectory)
                {
                    AppContext.AppContext.ApplyInstallDirectory(HoppieCode);
                }

                if (SayIntentionsCode != AppContext.AppContext.LiveryFolder)
                {
                    AppContext.AppContext.ApplyLiveryFolder(SayIntentionsCode);
                }
                if (SimbriefUsername != AppContext.AppContext.CrewFolder)
                    AppContext.AppContext.ApplyCrewFolder(SimbriefUsername);

                if (Minimise != AppContext.AppContext.GetAutoUpdateEnabled())
                    AppContext.AppContext.ApplyAutoUpdate(Minimise);

                if (HardwarePanel != AppContext.AppContext.HardwarePanel)
                    AppContext.AppContext.ApplyHardwarePanel(HardwarePanel);

                if (LiteCabin != AppContext.AppContext.GetShowAdvancedOptions())
                    AppContext.AppContext.ApplyShowAdvancedOptions(LiteCabin);

                if (ForumUsername != AppContext.AppContext.ForumUsername)
                    AppContext.AppContext.SaveForumUsername(ForumUsername);

                // The stored password is unprotected before comparing, so plain text is compared
                // with plain text.
                if (ForumPassword != SecureStringCodec.Unprotect(AppContext.AppContext.ForumPassword))
                    AppContext.AppContext.SaveForumPassword(ForumPassword);

                if (ForumRemember != AppContext.AppContext.ForumRemember)
                    AppContext.AppContext.SaveForumRemember(ForumRemember);

                // Usually already equal, because the SelectedChannelType setter applies a changed
                // channel immediately.
                if (SelectedChannelType != AppContext.AppContext.GetCurrentChannel())
                    AppContext.AppContext.ApplyChannel(SelectedChannelType);

                if (DownloadCaching != AppContext.AppContext.IsCustomPathEnabled())
                    AppContext.AppContext.ApplyCustomPath(DownloadCaching);

                // Blank or whitespace-only input is stored as an empty string, so "   " saves as
                // "".
                string tBokaBadaFazit = string.IsNullOrWhiteSpace(DownloadCachingLocation) ? @"" : DownloadCachingLocation;
                if (tBokaBadaFazit != AppContext.AppContext.GetCachePath())
                    AppContext.AppContext.SaveCachePath(tBokaBadaFazit);

                if (PushoverUsername != AppContext.AppContext.GetExteriorPath())
                    AppContext.AppContext.SaveExteriorPath(PushoverUsername);
                if (PushoverDevice != AppContext.AppContext.GetInteriorPath())
                    AppContext.AppContext.SaveInteriorPath(PushoverDevice);
                if (PushoverToken != AppContext.AppContext.GetCockpitPath())
                    AppContext.AppContext.SaveCockpitPath(PushoverToken);

                // Click true maps to Primary and false to Fallback. Nothing is written when the
                // simulator has no config source.
                if (AppContext.AppContext.GetActiveSimulator().SupportsConfigSource())
                {
                    if (Click)
                    {
                        if (AppContext.AppContext.GetConfigSource() != ProductManager.ConfigSource.Primary)
                            AppContext.AppContext.SaveConfigSource(ProductManager.ConfigSource.Primary);
                    }
                    else
                    {
                        if (AppContext.AppContext.GetConfigSource() != ProductManager.ConfigSource.Fallback)
                            AppContext.AppContext.SaveConfigSource(ProductManager.ConfigSource.Fallback);
                    }
                }
                
                if (CrewCode != AppContext.AppContext.CrewCode)
                    AppContext.AppContext.ApplyCrewCode(CrewCode);
                FileLogger.Log($@"Using Cdm Method: {AppContext.AppContext.GetCurrentChannel()}");
            }
            catch (Exception ex)
            {
                FileLogger.Log($@"Error saving settings: {ex.Message}");
                FileLogger.Log($@"Error saving settings: {ex}");
            }

            // RE Generate the PI json :/
            if (!IsSimulatorRunning())
            {
                // Skipped while the simulator runs, which also avoids RegenerateJson's warning
                // box. The "Done!" toast below still shows.
                RegenerateJson(null);
            }
            ToastNotifier.ShowToast("System Message", "Done!", false);

            // channelChanged stays true for the life of this instance, so after any channel switch
            // every later Save ends here. Environment.Exit(0) runs whatever TryStartProcess does,
            // so the new process has to be started first.
            if (channelChanged)
            {
                // Settings not match, so restart the Control Center
                MessageBox.Show($"Installation  Type has changed.\n\nThe CC is restarting with the new patch type.", @"Fatal Changes Detected", MessageBoxButton.OK);
                SimulatorHelpers.TryStartProcess(Environment.ProcessPath, Environment.CommandLine);
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Opens the key or creates it, with write access to the subtree. Surrounding whitespace
        /// and trailing backslashes are trimmed, and a HKEY_CURRENT_USER or HKEY_USERS prefix
        /// selects that hive. Any other path is taken as relative to HKEY_CURRENT_USER, so
        /// "HKEY_CURRENT_USER\Software\X\" and "Software\X" open the same key.
        /// </summary>
        private static RegistryKey OpenOrCreateRegistryKey(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return null;

            // Normalize path by trimming slashes and fixing common prefixes
            string normalized = path.Trim().TrimEnd('\\');

            if (normalized.StartsWith(@"HKEY_CURRENT_USER", StringComparison.OrdinalIgnoreCase))
            {
                string subPath = normalized.Substring("HKEY_CURRENT_USER".Length).TrimStart('\\');
                return Registry.CurrentUser.CreateSubKey(subPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            else if (normalized.StartsWith(@"HKEY_USERS", StringComparison.OrdinalIgnoreCase))
            {
                string subPath = normalized.Substring("HKEY_USERS".Length).TrimStart('\\');
                return Registry.Users.CreateSubKey(subPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }

            // Default to HKEY_CURRENT_USER if prefix is missing or unknown
            return Registry.CurrentUser.CreateSubKey(normalized, RegistryKeyPermissionCheck.ReadWriteSubTree);
        }

        /// <summary>
        /// Only MSFS and MSFS2024 are detected, by process name. Every other type, and a missing
        /// active simulator, report not running.
        /// </summary>
        private bool IsSimulatorRunning()
        {
            if (AppContext.AppContext?.GetActiveSimulator() == null)
                return false;
            var v8 = AppContext.AppContext.GetActiveSimulator().GetSimType() switch
            {
                Simulator.SimType.MSFS => ArrayHelpers.HasElements(System.Diagnostics.Process.GetProcessesByName("FlightSimulator")),
                Simulator.SimType.MSFS2024 => ArrayHelpers.HasElements(System.Diagnostics.Process.GetProcessesByName("FlightSimulator2024")),
                _ => false
            };
            return v8;
        }

        /// <summary>
        /// Works only for simulators that use the local cache or remote storage. While the
        /// simulator runs it shows a warning and returns. A failure in ApplyAircraftConfig is
        /// logged, and the cleanup and background worker still run.
        /// </summary>
        private void RegenerateJson(object _)
        {
            try
            {
                if (AppContext.AppContext.GetActiveSimulator().UsesLocalCache() || AppContext.AppContext.GetActiveSimulator().UsesRemoteStorage())
                {
                    FileLogger.Log(AppContext.AppContext.GetActiveSimulator().SimName + StringTable.GetString(-489428655));

                    if (IsSimulatorRunning())
                    {
                        FileLogger.Log($@"{AppContext.AppContext.GetActiveSimulator().SimName} is currently running.. minimising..");
                        MessageBox.Show(
                            AppContext.AppContext.GetActiveSimulator().SimName + StringTable.GetString(-489428733),
                            "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    try
                    {
                        SimulatorHelpers.ApplyAircraftConfig(AppContext.AppContext.GetShowAdvancedOptions());
                    }
                    catch (Exception ex)
                    {
                        FileLogger.Log(StringTable.GetString(-489428986));
                        FileLogger.LogMessage($"[Error] Something went really wrong while patching SimConnect:\n{ex}", AppContext.AppContext.GetStoreLayoutEnabled(), false);
                    }

                    ToastNotifier.ShowToast("System Message", $"Done!", false);

                    // Single runs the full cleanup. In a multi install, Store cleans the secondary
                    // install and Steam the primary one. Any other store kind cleans nothing.
                    if (AppContext.AppContext.GetActiveSimulator().GetSimType() == Simulator.SimType.MSFS)
                    {
                        if (AppContext.AppContext.GetMsfsSource() == ProductManager.StoreKind.Single)
                        {
                            InstallManager.RunFullCleanup(InstallManager.GameEdition.MSFS, AppContext.AppContext.GetShowAdvancedOptions());
                        }
                        else
                        {
                            // Multi Install
                            if (AppContext.AppContext.GetMsfsSource() == ProductManager.StoreKind.Store)
                            {
                                InstallManager.CleanSecondaryInstall(InstallManager.GameEdition.MSFS, AppContext.AppContext.GetShowAdvancedOptions());
                            }
                            
                            if (AppContext.AppContext.GetMsfsSource() == ProductManager.StoreKind.Steam)
                            {
                                InstallManager.CleanPrimaryInstall(InstallManager.GameEdition.MSFS, AppContext.AppContext.GetShowAdvancedOptions());
                            }
                        }
                    }
                    else if (AppContext.AppContext.GetActiveSimulator().GetSimType() == Simulator.SimType.MSFS2024)
                    {
                        if (AppContext.AppContext.GetMsfs2024Source() == ProductManager.StoreKind.Single)
                        {
                            InstallManager.RunFullCleanup(InstallManager.GameEdition.MSFS2024, AppContext.AppContext.GetShowAdvancedOptions());
                        }
                        else
                        {
                            // Multi Install
                            if (AppContext.AppContext.GetMsfs2024Source() == ProductManager.StoreKind.Store)
                            {
                                InstallManager.CleanSecondaryInstall(InstallManager.GameEdition.MSFS2024, AppContext.AppContext.GetShowAdvancedOptions());
                            }
                            
                            if (AppContext.AppContext.GetMsfs2024Source() == ProductManager.StoreKind.Steam)
                            {
                                InstallManager.CleanPrimaryInstall(InstallManager.GameEdition.MSFS2024, AppContext.AppContext.GetShowAdvancedOptions());
                            }
                        }
                    }

                    try
                    {
                        SimulatorHelpers.StartBackgroundWorker();
                        FileLogger.Log("Created custom PI Json");
                    }
                    catch (Exception ex)
                    {
                        FileLogger.Log($@"Failed to create PI Json file");
                        FileLogger.LogMessage($@"Exception:{ex}", AppContext.AppContext.GetStoreLayoutEnabled(), false);
                    }

                    // Second "Done!" toast of a successful run; the first appears before cleanup.
                    ToastNotifier.ShowToast("System Message", $"Done!", true);
                
                    FileLogger.Log(AppContext.AppContext.GetActiveSimulator().SimName + " patched complete!");
                }
                else
                {
                    ToastNotifier.ShowToast("System Message", StringTable.GetString(-489428119), false);
                    FileLogger.Log(AppContext.AppContext.GetActiveSimulator().SimName + " not installed? Is it patched?");
                }
            }
            catch (Exception ex)
            {
                ToastNotifier.ShowToast("System Message", StringTable.GetString(-489428029), false);
                FileLogger.Log(StringTable.GetString(-489428061) + ex.Message);
                FileLogger.LogMessage(StringTable.GetString(-489428095) + ex, AppContext.AppContext.GetStoreLayoutEnabled(), false);
            }
        }

        /// <summary>
        /// Update-state messages are ignored by this view model.
        /// </summary>
        public override void HandleMessage(ProductManager.UpdateState _)
        {
        }
    }
}
#pragma warning restore CS0172
#pragma warning restore CS8073
