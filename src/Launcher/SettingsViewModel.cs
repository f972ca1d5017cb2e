/*
 * Backs a settings screen: the constructor and RefreshDataAsync copy values out of
 * AppContext.Current2 into change-notifying properties, and SaveCommandAction writes each edited
 * value back only where it differs from what is stored. Commands handle the other actions: a forum
 * login check, reading two registry values to request a Hoppie code, toggling matching license
 * entries, deleting registry subkeys, browsing for a download folder, and regenerating simulator
 * files through CallRegenAction. Changing SelectedChannelType applies the channel at once and sets
 * a flag that the next save acts on by relaunching the process and exiting. SimReadyCheck, a
 * lookup by process name, keeps regeneration from running while the selected simulator is up.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;

namespace Launcher
{
    /// <summary>
    /// Derives from ViewModelBase; every property setter below stores the new value and then calls
    /// its OnPropertyChanged, skipping both when the value is unchanged.
    /// </summary>
    public sealed class SettingsViewModel : ViewModelBase
    {
        private AddonManager.AvailabilityState ccDisabledExe;
        private List<AddonManager.ReleaseChannel> channelList;
        private bool click;
        private string hoppieCode;
        private string forumUsername;
        private string forumPassword;
        private bool forumRemember;
        private bool downloadCaching;
        private string downloadCachingLocation;
        private bool minimise;
        private AddonManager.ReleaseChannel selectedChannelType;
        private string simbriefUsername;
        private string pushoverUsername;
        private string simSelectAddonText;
        private string pushoverToken;
        private string pushoverDevice;
        private string sayIntentionsCode;
        private string crewCode;
        private bool resetRegistryAvail;
        private bool hardwarePanel;
        private bool clickActive;
        private bool liteCabin;
        /// <summary>
        /// Set only by the SelectedChannelType setter when it applies a channel different from the
        /// active one; SaveCommandAction reads it to decide whether to relaunch and exit.
        /// </summary>
        private bool forceRestart;

        public RelayCommand GetHoppieCommand { get; set; }
        public RelayCommand LoginCommand { get; set; }
        public RelayCommand SaveCommand { get; set; }
        public RelayCommand EnabledCommand { get; set; }
        public RelayCommand RegenJson { get; set; }
        public RelayCommand ResetRegistry { get; set; }
        public RelayCommand BrowseDownloadLocationCommand { get; set; }

        public ICommand RefreshDataCommand { get; }

        /// <summary>
        /// Creates all commands first, then fills the properties using the same sequence as
        /// RefreshDataAsync, so a setting added to one of the two must also be added to the other.
        /// </summary>
        public SettingsViewModel() {
            LoginCommand = new RelayCommand(LoginCommandAction, null);
            SaveCommand = new RelayCommand(SaveCommandAction, null);
            // Works as a toggle over every license whose agent name matches one resource string:
            // Disabled turns them all on, Enabled turns them all off, Mixed changes nothing, and
            // any other state throws ArgumentOutOfRangeException out of the command.
            EnabledCommand = new RelayCommand(_ =>
            {
                switch (AppContext.Current2.GetAvailabilityState())
                {
                    case AddonManager.AvailabilityState.Disabled:
                        foreach (var ccConf in AppContext.Current2.Licenses.Where(a => a.GetAgentName() == ResourceStrings.GetString(-489464979)))
                        {
                            ccConf.SetIsEnabled(true);
                            // Each entry is written to ConfigStore as soon as its flag changes, so
                            // an exception partway through leaves the earlier entries already
                            // stored.
                            ConfigStore.UpdateEntryState(ccConf);
                        }
                        break;
                    case AddonManager.AvailabilityState.Enabled:
                        foreach (var ccConf in AppContext.Current2.Licenses.Where(a => a.GetAgentName() == ResourceStrings.GetString(-489464979)))
                        {
                            ccConf.SetIsEnabled(false);
                            ConfigStore.UpdateEntryState(ccConf);
                        }
                        break;
                    case AddonManager.AvailabilityState.Mixed:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                // Reloads Licenses from ConfigStore after the writes, so the in-memory list
                // matches the stored entries; this also happens in the Mixed case, where nothing
                // was written.
                AppContext.Current2.Licenses = ConfigStore.LoadEntries();
            }, null);
            GetHoppieCommand = new RelayCommand(GetHoppieCommandAction, null);
            // CanExecute is the negation of SimReadyCheck, so the command is disabled while a
            // process for the selected MSFS kind is found and enabled for any other simulator kind
            // or when no simulator is selected.
            RegenJson = new RelayCommand(CallRegenAction, _ => !SimReadyCheck());
            // Deletes every subkey under the key built from the profile folder and a resource
            // string, except a subkey named CaptainSim.
            ResetRegistry = new RelayCommand(_ =>
            {
                RegistryKey reg = null;
                var regPath = AddonManager.GetProfileFolder() + ResourceStrings.GetString(-489433193);

                try
                {
                    // GetRegistryKeyFromPath opens the key writable and creates it if it is
                    // missing, so a first run yields an empty key with nothing to delete.
                    reg = GetRegistryKeyFromPath(regPath);

                    // Null here comes from a blank path; the command then only logs and returns,
                    // and the finally block still runs.
                    if (reg == null)
                    {
                        var noKeyMessage = ResourceStrings.GetString(-489433207);
                        Logger.Log(noKeyMessage);
                        return;
                    }

                    var subKeys = reg.GetSubKeyNames();
                    foreach (var subKey in subKeys)
                    {
                        // The comparison ignores case, so "captainsim" or "CAPTAINSIM" is kept as
                        // well.
                        if (!subKey.Equals(@"CaptainSim", StringComparison.OrdinalIgnoreCase))
                        {
                            // Each deletion has its own try, so one subkey that fails to delete is
                            // logged and the loop goes on with the rest; passing false to
                            // DeleteSubKeyTree means a subkey that has already vanished does not
                            // throw.
                            try
                            {
                                reg.DeleteSubKeyTree(subKey, false);
                                Logger.Log(ResourceStrings.GetString(-489433527) + subKey);
                            }
                            catch (Exception ex)
                            {
                                Logger.Log(ResourceStrings.GetString(-489433581) + subKey + ResourceStrings.GetString(-489478327) + ex.Message);
                                Logger.Log(ex.ToString(), AppContext.Current2.IsSteamInstall(), false);
                            }
                        }
                    }


                    // The success toast and log are reached even when some deletions failed,
                    // because those failures were handled inside the loop.
                    ToastNotifier.ShowToast(ResourceStrings.GetString(-489433374), ResourceStrings.GetString(-489433389), false);
                    Logger.Log(ResourceStrings.GetString(-489433413));
                }
                catch (Exception ex)
                {
                    Logger.Log(ResourceStrings.GetString(-489433446) + ex.Message);
                    Logger.Log(ex.ToString(), AppContext.Current2.IsSteamInstall(), false);
                }
                finally
                {
                    // The key is disposed on every exit path: the early return, success, and the
                    // outer catch.
                    reg?.Dispose();
                }
            }, null);
            BrowseDownloadLocationCommand = new RelayCommand(BrowseDownloadLocationCommandAction, null);

            // The async lambda awaits RefreshDataAsync, but that method contains no await, so the
            // refresh runs synchronously on the thread that executes the command.
            RefreshDataCommand = new RelayCommand(async _ => await RefreshDataAsync(), null);

            HoppieCode = AppContext.Current2.CrewFilePath;
            SimbriefUsername = AppContext.Current2.PendingSettingsPath;
            Minimise = AppContext.Current2.IsAutoUpdate();
            HardwarePanel = AppContext.Current2.HardwarePanel;
            ChannelList = AppContext.Current2.GetAllowedChannels();

            ForumUsername = AppContext.Current2.ForumUsername;
            // The stored password is kept protected in AppContext and shown here unprotected;
            // SaveCommandAction compares against the unprotected form as well.
            ForumPassword = SecretProtector.UnprotectString(AppContext.Current2.ForumPassword);
            ForumRemember = AppContext.Current2.ForumRemember;
            PushoverUsername = AppContext.Current2.GetStoreFolder();
            PushoverDevice = AppContext.Current2.GetSingleFolder();
            PushoverToken = AppContext.Current2.GetSteamFolder();
            SelectedChannelType = AppContext.Current2.GetChannel();
            DownloadCaching = AppContext.Current2.DownloadCaching;

            // Falls back to a resource string when there is no selected simulator or its location
            // name is null.
            SimSelectAddonText = AppContext.Current2.GetSelectedSim()?.GetLocationName()?.FullName ?? ResourceStrings.GetString(-489434224);

            CrewCode = AppContext.Current2.CrewCode;
            SayIntentionsCode = AppContext.Current2.ActiveSettingsPath;
            LiteCabin = AppContext.Current2.IsRefreshing();

            // inPath becomes true when any available simulator location exists and has a location
            // type other than 0; the loop does not stop early, and the !inPath test only avoids
            // assigning true twice.
            var inPath = false;
            ClickActive = false;

            foreach (var simLocation in AddonManager.AvailableSimulators)
            {
                if (simLocation.GetLocationExists() && simLocation.GetLocationType() != 0 && !inPath)
                {
                    inPath = true;
                }
            }

            // The registry reset is offered only when no simulator location matched that test, for
            // example when all locations are missing or every existing one has type 0.
            ResetRegistryAvail = !inPath;

            // An empty addon path and a path equal to one resource string both show as an empty
            // box; SaveCommandAction turns a blank box back into that same resource string, so the
            // two directions match.
            DownloadCachingLocation = string.IsNullOrEmpty(AppContext.Current2.GetAddonPath()) || AppContext.Current2.GetAddonPath() == ResourceStrings.GetString(-489462670) ? string.Empty : AppContext.Current2.GetAddonPath();

            // ClickActive is false when no simulator is selected; Click is only read from the
            // library source when ClickActive is true, otherwise it keeps its previous value,
            // which is false on construction.
            ClickActive = AppContext.Current2.GetSelectedSim()?.FindClickExe() ?? false;
            if (ClickActive)
            {
                Click = AppContext.Current2.GetLibrarySource() == AddonManager.LibraryKind.EVDERIA;
            }
        }

        /// <summary>
        /// Lets the user pick a folder for DownloadCachingLocation; nothing is persisted here,
        /// because the path is only written when SaveCommandAction runs.
        /// </summary>
        private void BrowseDownloadLocationCommandAction(object obj)
        {
            // Create a new folder browser dialog 
            var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = ResourceStrings.GetString(-489433614),
                ShowNewFolderButton = true
            };

            // The dialog starts in the current location only if the box is not blank and the
            // directory still exists; otherwise it opens at its default location.
            if (!string.IsNullOrWhiteSpace(DownloadCachingLocation))
            {
                if (Directory.Exists(DownloadCachingLocation))
                {
                    folderBrowserDialog.SelectedPath = DownloadCachingLocation;
                }
            }

            // Show the dialog and get the selected folder
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Cancelling leaves DownloadCachingLocation unchanged.
                DownloadCachingLocation = folderBrowserDialog.SelectedPath;
            }
        }

        /// <summary>
        /// This method is used to log in to the forum
        /// </summary>
        /// <param name="obj"></param>
        private void LoginCommandAction(object obj)
        {
            // Uses the username and password as currently typed, not the saved ones, so a login
            // can be tested before saving.
            CacheCleaner.CheckForumLogin(ForumUsername, ForumPassword);
            // Re-reads the allowed channels after the check; the setter compares lists by
            // reference, so the bound list is replaced whenever a new list instance comes back.
            ChannelList = AppContext.Current2.GetAllowedChannels();
        }

        /// <summary>
        /// This method is used to get the Hoppie code
        /// </summary>
        /// <param name="obj"></param>
        private void GetHoppieCommandAction(object obj)
        {
            string hoppiePath, usersPath;

            // Simulator kinds other than MSFS and MSFS2024 read both values from a single key
            // whose last segment is the kind's enum name, built from the profile folder and a
            // resource string.
            if (AppContext.Current2.GetSelectedSim().GetSimType() != Simulators.SimulatorKind.MSFS && AppContext.Current2.GetSelectedSim().GetSimType() != Simulators.SimulatorKind.MSFS2024)
            {
                // hoppiePath and usersPath are two named values read from the same key; only the
                // value name passed as the second argument differs.
                hoppiePath = RegistryHelper.ReadRegistryString($"{AddonManager.GetProfileFolder()}{ResourceStrings.GetString(-489433643)}{AppContext.Current2.GetSelectedSim().GetSimType()}", ResourceStrings.GetString(-489435232));
                usersPath = RegistryHelper.ReadRegistryString($"{AddonManager.GetProfileFolder()}{ResourceStrings.GetString(-489433643)}{AppContext.Current2.GetSelectedSim().GetSimType()}", ResourceStrings.GetString(-489462141));
            }
            else
            {
                // The key suffix for MSFS kinds depends on GetPackageType: one resource string
                // when it is false and another when it is true.
                var sim = ResourceStrings.GetString(-489487255);
                if (AppContext.Current2.GetSelectedSim().GetPackageType())
                {
                    sim = ResourceStrings.GetString(-489487310);
                }
                hoppiePath = RegistryHelper.ReadRegistryString(AddonManager.GetProfileFolder() + ResourceStrings.GetString(-489433667) + sim, ResourceStrings.GetString(-489435232));
                usersPath = RegistryHelper.ReadRegistryString(AddonManager.GetProfileFolder() + ResourceStrings.GetString(-489433667) + sim, ResourceStrings.GetString(-489462141));

                // Falls back to a second key prefix when either value from the first is null or
                // empty; both values are replaced together, so a pair never mixes values from two
                // keys.
                if (string.IsNullOrEmpty(hoppiePath) || string.IsNullOrEmpty(usersPath))
                {
                    hoppiePath = RegistryHelper.ReadRegistryString(AddonManager.GetProfileFolder() + ResourceStrings.GetString(-489433724) + sim, ResourceStrings.GetString(-489435232));
                    usersPath = RegistryHelper.ReadRegistryString(AddonManager.GetProfileFolder() + ResourceStrings.GetString(-489433724) + sim, ResourceStrings.GetString(-489462141));
                }
                // A third prefix is tried under the same rule, so the lookup order is first,
                // second, then third prefix, stopping at the first key that yields both values.
                if (string.IsNullOrEmpty(hoppiePath) || string.IsNullOrEmpty(usersPath))
                {
                    hoppiePath = RegistryHelper.ReadRegistryString(AddonManager.GetProfileFolder() + ResourceStrings.GetString(-489434004) + sim, ResourceStrings.GetString(-489435232));
                    usersPath = RegistryHelper.ReadRegistryString(AddonManager.GetProfileFolder() + ResourceStrings.GetString(-489434004) + sim, ResourceStrings.GetString(-489462141));
                }
            }
            // Only null values lead to the toast; both values must be non-null for the online
            // request to be made.
            if (hoppiePath != null && usersPath != null)
            {
                var hoppieCode = CacheCleaner.GetHoppieCodeFromOnlineRequest(usersPath, hoppiePath);
                // The returned code is trimmed before it is shown, so surrounding whitespace or
                // line breaks from the response do not end up in the box.
                HoppieCode = hoppieCode.Trim();
            }
            else
            {
                ToastNotifier.ShowToast(ResourceStrings.GetString(-489434040), ResourceStrings.GetString(-489434072), false);
            }
        }

        /// <summary>
        /// This method is used to save the user's settings
        /// </summary>
        /// <param name="obj"></param>
        private void SaveCommandAction(object obj)
        {
            try
            {
                // These log lines place a literal "***" between two resource strings, so no forum
                // or Hoppie value is written to the log.
                var forumEncryptCode = ResourceStrings.GetString(-489433912) + "***" + ResourceStrings.GetString(-489485353);
                var hoppieEncryptCode = ResourceStrings.GetString(-489433968) + "***" + ResourceStrings.GetString(-489485353);
                Logger.Log(forumEncryptCode);
                Logger.Log(hoppieEncryptCode);

                // Each setting is written only when it differs from the value AppContext currently
                // reports, so unchanged settings cause no setter calls; all writes share one try,
                // and an exception stops the remaining writes while keeping the ones already made.
                if (HoppieCode != AppContext.Current2.CrewFilePath)
                {
                    AppContext.Current2.SetCrewFilePath(HoppieCode);
                }
                if (SayIntentionsCode != AppContext.Current2.ActiveSettingsPath)
                {
                    AppContext.Current2.SetActiveSettingsPath(SayIntentionsCode);
                }
                if (SimbriefUsername != AppContext.Current2.PendingSettingsPath)
                {
                    AppContext.Current2.SetPendingSettingsPath(SimbriefUsername);
                }
                if (Minimise != AppContext.Current2.IsAutoUpdate())
                {
                    AppContext.Current2.SetAutoUpdateFlag(Minimise);
                }

                if (HardwarePanel != AppContext.Current2.HardwarePanel)
                {
                    AppContext.Current2.SetHardwarePanel(HardwarePanel);
                }
                if (LiteCabin != AppContext.Current2.IsRefreshing())
                {
                    AppContext.Current2.SetRefreshingState(LiteCabin);
                }
                if (ForumUsername != AppContext.Current2.ForumUsername)
                {
                    AppContext.Current2.SetForumUsername(ForumUsername);
                }
                // The unprotected stored password is compared with the typed text, and the typed
                // plain text is passed to SetForumPassword.
                if (ForumPassword != SecretProtector.UnprotectString(AppContext.Current2.ForumPassword))
                {
                    AppContext.Current2.SetForumPassword(ForumPassword);
                }
                if (ForumRemember != AppContext.Current2.ForumRemember)
                {
                    AppContext.Current2.SetForumRemember(ForumRemember);
                }
                // The SelectedChannelType setter normally applies a new channel already, so this
                // branch only runs if the two still differ at save time.
                if (SelectedChannelType != AppContext.Current2.GetChannel())
                {
                    AppContext.Current2.ApplyReleaseChannel(SelectedChannelType);
                }

                if (DownloadCaching != AppContext.Current2.IsCustomPathEnabled())
                {
                    AppContext.Current2.ApplyCustomPathSetting(DownloadCaching);
                }

                // A blank or whitespace-only location is saved as the resource string that the
                // load path treats as empty, so a cleared box round-trips as empty.
                var location = string.IsNullOrWhiteSpace(DownloadCachingLocation) ? ResourceStrings.GetString(-489462670) : DownloadCachingLocation;
                if (location != AppContext.Current2.GetAddonPath())
                {
                    AppContext.Current2.SetAddonFolder(location);
                }

                if (PushoverUsername != AppContext.Current2.GetStoreFolder())
                {
                    AppContext.Current2.SaveSteamFolder(PushoverUsername);
                }
                if (PushoverDevice != AppContext.Current2.GetSingleFolder())
                {
                    AppContext.Current2.SaveStoreFolder(PushoverDevice);
                }
                if (PushoverToken != AppContext.Current2.GetSteamFolder())
                {
                    AppContext.Current2.SaveSingleFolder(PushoverToken);
                }
                // The library kind is only touched when the selected simulator has the click
                // executable; Click true maps to EVDERIA and false maps to Default, and each is
                // written only if it differs from the current source.
                if (AppContext.Current2.GetSelectedSim().FindClickExe())
                {
                    if (Click)
                    {
                        if (AppContext.Current2.GetLibrarySource() != AddonManager.LibraryKind.EVDERIA)
                        {
                            AppContext.Current2.SaveLibraryKind(AddonManager.LibraryKind.EVDERIA);
                        }
                    }
                    else
                    {
                        if (AppContext.Current2.GetLibrarySource() != AddonManager.LibraryKind.Default)
                        {
                            AppContext.Current2.SaveLibraryKind(AddonManager.LibraryKind.Default);
                        }
                    }
                }
                if (CrewCode != AppContext.Current2.CrewCode)
                {
                    AppContext.Current2.SaveCrewCode(CrewCode);
                }

                // Logs the channel as AppContext reports it after the writes.
                Logger.Log($"{ResourceStrings.GetString(-489433245)}{AppContext.Current2.GetChannel()}");
            }
            catch (Exception ex)
            {
                // The first line logs only the message and the second the full exception text,
                // both with the same resource-string prefix.
                Logger.Log(ResourceStrings.GetString(-489433265) + ex.Message);
                Logger.Log(ResourceStrings.GetString(-489433265) + ex.ToString());
            }        

            // Runs after the save try block whether or not it failed, and only when no process for
            // the selected MSFS kind is found, so regeneration sees the settings that were just
            // written.
            if (!SimReadyCheck()) // if the simulator is not running
            {
                CallRegenAction(null);
            }
            // This success toast is shown even if the save block logged an exception.
            ToastNotifier.ShowToast(ResourceStrings.GetString(-489433311), ResourceStrings.GetString(-489433328), false);
            // When a channel change was applied, the user is told, the same executable is started
            // again with the current command line, and this process exits with code 0; any code
            // after Save is not reached.
            if (forceRestart)
            {
                MessageBox.Show(ResourceStrings.GetString(-489433331), ResourceStrings.GetString(-489433151), MessageBoxButton.OK);
                CacheCleaner.RunApplication(Environment.ProcessPath, Environment.CommandLine);

                Environment.Exit(0);
            }
        }

        public List<AddonManager.ReleaseChannel> ChannelList
        {
            get => channelList;
            set
            {
                // Compares list references, not contents, so assigning a new list with the same
                // items still raises a change.
                if (value == channelList) return;
                channelList = value;
                OnPropertyChanged(nameof(ChannelList));
            }
        }

        public bool Minimise
        {
            get => minimise;
            set
            {
                // Minimise is loaded from IsAutoUpdate and saved through SetAutoUpdateFlag.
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
                // Set from the simulator location scan in the constructor and RefreshDataAsync and
                // bound for display; the ResetRegistry command itself does not check it.
                if (value == resetRegistryAvail) return;
                resetRegistryAvail = value;
                OnPropertyChanged(nameof(ResetRegistryAvail));
            }
        }

        /// <summary>
        /// This is the disabled state for the ccDisabledExe.
        /// </summary>
        public AddonManager.AvailabilityState CcDisabledExe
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
                // Controls whether Click is meaningful; it is refreshed from FindClickExe on the
                // selected simulator each time the view model loads its data.
                if (value == clickActive) return;
                clickActive = value;
                OnPropertyChanged(nameof(ClickActive));
            }
        }

        /// <summary>
        /// This is the click state for the Click button.
        /// </summary>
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
        /// This is the hoppie code for the Hoppie login.
        /// </summary>
        public string HoppieCode
        {
            get => hoppieCode;
            set
            {
                // Loaded from CrewFilePath, written back through SetCrewFilePath, and also set by
                // GetHoppieCommandAction from the online result.
                if (value == hoppieCode) return;
                hoppieCode = value;
                OnPropertyChanged(nameof(HoppieCode));
            }
        }

        /// <summary>
        /// This is the say intentions code for the Say Intentions login.
        /// </summary>
        public string SayIntentionsCode
        {
            get => sayIntentionsCode;
            set
            {
                // Loaded from ActiveSettingsPath and saved through SetActiveSettingsPath when it
                // differs.
                if (value == sayIntentionsCode) return;
                sayIntentionsCode = value;
                OnPropertyChanged(nameof(SayIntentionsCode));
            }
        }

        /// <summary>
        /// This is the SimbriefUsername for the Simbrief data.
        /// </summary>
        public string SimbriefUsername
        {
            get => simbriefUsername;
            set
            {
                // Loaded from PendingSettingsPath and saved through SetPendingSettingsPath when it
                // differs.
                if (value == simbriefUsername) return;
                simbriefUsername = value;
                OnPropertyChanged(nameof(SimbriefUsername));
            }
        }

        /// <summary>
        /// This is the PushoverUsername for the Pushover data.
        /// </summary>
        public string PushoverUsername
        {
            get => pushoverUsername;
            set
            {
                // Loaded from GetStoreFolder; SaveCommandAction compares it with GetStoreFolder
                // and writes it through SaveSteamFolder.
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

        /// <summary>
        /// This is the PushoverToken for the Pushover data.
        /// </summary>
        public string PushoverToken
        {
            get => pushoverToken;
            set
            {
                // Loaded from GetSteamFolder; SaveCommandAction compares it with GetSteamFolder
                // and writes it through SaveSingleFolder.
                if (value == pushoverToken) return;
                pushoverToken = value;
                OnPropertyChanged(nameof(PushoverToken));
            }
        }

        /// <summary>
        /// This is the PushoverDevice for the Pushover data.
        /// </summary>
        public string PushoverDevice
        {
            get => pushoverDevice;
            set
            {
                // Loaded from GetSingleFolder; SaveCommandAction compares it with GetSingleFolder
                // and writes it through SaveStoreFolder.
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

        /// <summary>
        /// This is the forumUsername.
        /// </summary>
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
        /// This is the forumPassword.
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

        /// <summary>
        /// This is the forumRemember.
        /// </summary>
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
        /// This is the selectedChannelType.
        /// </summary>
        public AddonManager.ReleaseChannel SelectedChannelType
        {
            get => selectedChannelType;
            set
            {
                // Setting the same channel again does nothing, so loading the current channel in
                // the constructor or RefreshDataAsync neither applies it nor flags a restart.
                if (value == selectedChannelType) return;
                selectedChannelType = value;
                // A different channel is applied to AppContext right away, before any save, and
                // forceRestart is set so the next SaveCommandAction relaunches the process;
                // nothing in this class sets the flag back to false.
                if (value != AppContext.Current2.GetChannel())
                {
                    AppContext.Current2.ApplyReleaseChannel(value);
                    forceRestart = true;
                }

                OnPropertyChanged(nameof(SelectedChannelType));
            }
        }

        /// <summary>
        /// This is the downloadCaching.
        /// </summary>
        public bool DownloadCaching
        {
            get => downloadCaching;
            set
            {
                // Loaded from AppContext's DownloadCaching property, while SaveCommandAction
                // compares it with IsCustomPathEnabled before calling ApplyCustomPathSetting.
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
                // Shown empty when the stored path is empty or equal to the resource string used
                // for a blank location; changed by the browse command or by typing.
                downloadCachingLocation = value;
                OnPropertyChanged(nameof(DownloadCachingLocation));
            }
        }

        /// <summary>
        /// Re-reads every value the constructor loads, in the same order, so reopening the screen
        /// discards unsaved edits; setters that see an unchanged value raise no change events.
        /// </summary>
        public async Task RefreshDataAsync()
        {
            HoppieCode = AppContext.Current2.CrewFilePath;
            SimbriefUsername = AppContext.Current2.PendingSettingsPath;
            Minimise = AppContext.Current2.IsAutoUpdate();
            HardwarePanel = AppContext.Current2.HardwarePanel;
            ChannelList = AppContext.Current2.GetAllowedChannels();

            ForumUsername = AppContext.Current2.ForumUsername;
            ForumPassword = SecretProtector.UnprotectString(AppContext.Current2.ForumPassword);
            ForumRemember = AppContext.Current2.ForumRemember;
            PushoverUsername = AppContext.Current2.GetStoreFolder();
            PushoverDevice = AppContext.Current2.GetSingleFolder();
            PushoverToken = AppContext.Current2.GetSteamFolder();
            SelectedChannelType = AppContext.Current2.GetChannel();
            DownloadCaching = AppContext.Current2.DownloadCaching;

            SimSelectAddonText = AppContext.Current2.GetSelectedSim()?.GetLocationName()?.FullName ?? ResourceStrings.GetString(-489434224);

            CrewCode = AppContext.Current2.CrewCode;
            SayIntentionsCode = AppContext.Current2.ActiveSettingsPath;
            LiteCabin = AppContext.Current2.IsRefreshing();

            var inPath = false;
            // ClickActive is set to false first and then to its real value, so two change events
            // can fire when it ends up true.
            ClickActive = false;

            foreach (var simLocation in AddonManager.AvailableSimulators)
            {
                if (simLocation.GetLocationExists() && simLocation.GetLocationType() != 0 && !inPath)
                {
                    inPath = true;
                }
            }

            ResetRegistryAvail = !inPath;


            DownloadCachingLocation = string.IsNullOrEmpty(AppContext.Current2.GetAddonPath()) || AppContext.Current2.GetAddonPath() == ResourceStrings.GetString(-489462670) ? string.Empty : AppContext.Current2.GetAddonPath();

            ClickActive = AppContext.Current2.GetSelectedSim()?.FindClickExe() ?? false;
            if (ClickActive)
            {
                // When the click executable is absent, Click keeps whatever value it had before
                // the refresh.
                Click = AppContext.Current2.GetLibrarySource() == AddonManager.LibraryKind.EVDERIA;
            }
        }

        /// <summary>Opens a registry key from a given path.</summary>
        /// <param name="path">The path to the registry key.</param>
        /// <returns>The opened registry key or null if the path is invalid.</returns>
        private static RegistryKey GetRegistryKeyFromPath(string path)
        {
            // Null, empty or whitespace-only paths return null without touching the registry.
            if (string.IsNullOrWhiteSpace(path))
                return null;

            // Trims spaces and trailing backslashes; for example "HKEY_CURRENT_USER\Software\X\"
            // becomes "HKEY_CURRENT_USER\Software\X", and the hive prefix and the leading
            // backslash are then removed to leave "Software\X".
            var trimmed = path.Trim().TrimEnd('\\');

            if (trimmed.StartsWith(@"HKEY_CURRENT_USER", StringComparison.OrdinalIgnoreCase))
            {
                var sub = trimmed.Substring(@"HKEY_CURRENT_USER".Length).TrimStart('\\');
                // CreateSubKey opens the key if it exists and creates it if not, with write access
                // to the whole subtree, which the subkey deletions in ResetRegistry need.
                return Registry.CurrentUser.CreateSubKey(sub, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }

            // The prefix test ignores case; for example "hkey_users\S-1\App" opens "S-1\App" under
            // Registry.Users.
            if (trimmed.StartsWith(@"HKEY_USERS", StringComparison.OrdinalIgnoreCase))
            {
                var sub = trimmed.Substring(@"HKEY_USERS".Length).TrimStart('\\');
                return Registry.Users.CreateSubKey(sub, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }

            //If not valid, assume it's a subkey of HKEY_CURRENT_USER
            return Registry.CurrentUser.CreateSubKey(trimmed, RegistryKeyPermissionCheck.ReadWriteSubTree);
        }

        //Check for the simulator running
        private bool SimReadyCheck()
        {
            // No selected simulator counts as not running, which also keeps the RegenJson command
            // enabled.
            if (AppContext.Current2?.GetSelectedSim() == null)
            {
                return false;
            }
            // Only MSFS and MSFS2024 are checked, each by one process name from a resource string;
            // any process with that name counts, and every other kind reports false.
            switch (AppContext.Current2.GetSelectedSim().GetSimType())
            {
                case Simulators.SimulatorKind.MSFS:
                    return Process.GetProcessesByName(ResourceStrings.GetString(-489440680)).Any();
                case Simulators.SimulatorKind.MSFS2024:
                    return Process.GetProcessesByName(ResourceStrings.GetString(-489487268)).Any();
                default:
                    return false;
            }
        }

        /// <summary>
        /// Called by the RegenJson command and by SaveCommandAction; it checks SimReadyCheck again
        /// itself, so a simulator started after a caller's check still blocks the rewrite.
        /// </summary>
        private void CallRegenAction(object obj)
        {
            try
            {
                // Regeneration applies only to MSFS 2020 (local cache) and MSFS 2024 (package
                // flag). Others get a toast and a log line.
                if (AppContext.Current2.GetSelectedSim().GetCreateLocalxmlFile() || AppContext.Current2.GetSelectedSim().GetPackageType())
                {
                    // This line is logged for every eligible simulator, before it is known whether
                    // regeneration will go ahead.
                    var errorMessage = AppContext.Current2.GetSelectedSim().SimName + ResourceStrings.GetString(-489428655);
                    Logger.Log(errorMessage);
                    // A running simulator gets a warning box and a log line only; no files are
                    // written and no sync runs.
                    if (SimReadyCheck())
                    {
                        var message = AppContext.Current2.GetSelectedSim().SimName + ResourceStrings.GetString(-489428673);
                        Logger.Log(message);
                        MessageBox.Show(AppContext.Current2.GetSelectedSim().SimName + ResourceStrings.GetString(-489428733), ResourceStrings.GetString(-489428881), MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else
                    {
                        try
                        {
                            // The local XML write uses the current IsRefreshing value and has its
                            // own try, so a failure there is logged and the sync and schema update
                            // still run.
                            var localXmlSwitch = AppContext.Current2.IsRefreshing();
                            CacheCleaner.WriteLocalSimXmlFile(localXmlSwitch);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(ResourceStrings.GetString(-489428986));
                            Logger.Log(ResourceStrings.GetString(-489428758) + ex, AppContext.Current2.IsSteamInstall(), false);
                        }

                        // This first toast is shown before the sync; a second toast follows once
                        // the schema update has been attempted.
                        ToastNotifier.ShowToast(ResourceStrings.GetString(-489428797), ResourceStrings.GetString(-489428825), false);

                        switch (AppContext.Current2.GetSelectedSim().GetSimType())
                        {
                            // Each simulator kind has two cases, split on whether its source is
                            // Single. For a non-Single source, Store syncs the secondary files,
                            // Steam syncs the primary files, and any other source syncs nothing.
                            // Simulator kinds other than these two match no case.
                            case Simulators.SimulatorKind.MSFS when AppContext.Current2.GetPrimarySource() != AddonManager.InstallSource.Single:
                            {
                                if (AppContext.Current2.GetPrimarySource() == AddonManager.InstallSource.Store)
                                {
                                    InstallManager.SyncSecondaryFiles(InstallManager.InstallChannel.Msfs2020, AppContext.Current2.IsRefreshing());
                                }

                                if (AppContext.Current2.GetPrimarySource() == AddonManager.InstallSource.Steam)
                                {
                                    InstallManager.SyncPrimaryFiles(InstallManager.InstallChannel.Msfs2020, AppContext.Current2.IsRefreshing());
                                }

                                break;
                            }
                            case Simulators.SimulatorKind.MSFS when AppContext.Current2.GetPrimarySource() == AddonManager.InstallSource.Single:
                                InstallManager.RunSyncAll(InstallManager.InstallChannel.Msfs2020, AppContext.Current2.IsRefreshing());
                                break;
                            case Simulators.SimulatorKind.MSFS2024 when AppContext.Current2.GetStoreSource() != AddonManager.InstallSource.Single:
                            {
                                if (AppContext.Current2.GetStoreSource() == AddonManager.InstallSource.Store)
                                {
                                    InstallManager.SyncSecondaryFiles(InstallManager.InstallChannel.Msfs2024, AppContext.Current2.IsRefreshing());
                                }

                                if (AppContext.Current2.GetStoreSource() == AddonManager.InstallSource.Steam)
                                {
                                    InstallManager.SyncPrimaryFiles(InstallManager.InstallChannel.Msfs2024, AppContext.Current2.IsRefreshing());
                                }

                                break;
                            }
                            case Simulators.SimulatorKind.MSFS2024 when AppContext.Current2.GetStoreSource() == AddonManager.InstallSource.Single:
                                InstallManager.RunSyncAll(InstallManager.InstallChannel.Msfs2024, AppContext.Current2.IsRefreshing());
                                break;
                        }

                        // The schema update also has its own try, so its failure is logged and the
                        // final toast and log still appear.
                        try
                        {
                            CacheCleaner.UpdateSchema();
                            Logger.Log(ResourceStrings.GetString(-489471750));
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(ResourceStrings.GetString(-489471778));
                            Logger.Log(ResourceStrings.GetString(-489446377) + ex, AppContext.Current2.IsSteamInstall(), false);
                        }

                        // Unlike the other toasts here, this one passes true as the third
                        // argument.
                        ToastNotifier.ShowToast(ResourceStrings.GetString(-489428797), ResourceStrings.GetString(-489428842), true);
                        Logger.Log(AppContext.Current2.GetSelectedSim().SimName + ResourceStrings.GetString(-489428853));
                    }
                }
                else
                {
                    // Simulators with neither the local XML flag nor the package type get a toast
                    // and a log line, and nothing is regenerated.
                    ToastNotifier.ShowToast(ResourceStrings.GetString(-489428797), ResourceStrings.GetString(-489428119), false);
                    Logger.Log(AppContext.Current2.GetSelectedSim().SimName + ResourceStrings.GetString(-489428193));
                }
            }
            catch (Exception ex)
            {
                // Catches anything not handled by the inner tries, such as GetSelectedSim()
                // returning null, and reports it with a toast, the message, and then the full
                // exception text.
                ToastNotifier.ShowToast(ResourceStrings.GetString(-489428797), ResourceStrings.GetString(-489428029), false);
                Logger.Log(ResourceStrings.GetString(-489428061) + ex.Message);
                Logger.Log(ResourceStrings.GetString(-489428095) + ex.ToString(), AppContext.Current2.IsSteamInstall(), false);
            }
        }

        /// <summary>
        /// Install state notifications are accepted and ignored; this view model keeps no install
        /// state.
        /// </summary>
        public override void SetInstallState(AddonManager.InstallState state)
        {
        }
    }
}
