/*
 * Backs the launcher's main window. It holds bindable state for the highlighted menu section, the
 * chosen simulator, an error banner, the window title and the background image, and it exposes
 * commands that switch sections through the injected navigator. The constructor wires the
 * commands, builds the title from the assembly version, loads a background, restores the simulator
 * saved under the SimVersion settings key, and then opens the aircraft section. Choosing a
 * simulator passes the choice to the shared AppContext and then reruns the error checks against
 * it. Those checks also raise a static event so outside listeners learn of the change. The two
 * user controls at the end only load their markup.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Path = System.IO.Path;

namespace Launcher
{
    internal sealed class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Is shared by every instance and raised from UpdateErrorState with the raising view model
        /// as sender. A static event keeps its delegates alive for the life of the process, so
        /// subscribers must leave through RemoveStaticChangeHandler.
        /// </summary>
        private static event EventHandler StaticChanged;
        
        private bool offlineMode = !AppContext.Current2.OfflineMode;
        
        public MainViewModel(IViewNavigator navigator)
        {
            Navigation = navigator;

            // Each navigation command can always run. The lambdas and the Show methods follow one
            // pattern: set exactly one of the five section flags to Visible and the rest to
            // Hidden, then navigate.
            NavigateToNotificationCommand = new RelayCommand(ShowNotifications, _ => true);
            NavigateToAircraftCommand = new RelayCommand(_ =>
            {
                ProductsActive = Visibility.Visible;
                SettingsActive = Visibility.Hidden;
                MessagesActive = Visibility.Hidden;
                LiveriesActive = Visibility.Hidden;
                AirlinesActive = Visibility.Hidden;
                Navigation.NavigateTo<ProductListViewModel>();
            }, _ => true);
            NavigateToLiveriesCommand = new RelayCommand(_ =>
            {
                ProductsActive = Visibility.Hidden;
                SettingsActive = Visibility.Hidden;
                MessagesActive = Visibility.Hidden;
                LiveriesActive = Visibility.Visible;
                AirlinesActive = Visibility.Hidden;
                Navigation.NavigateTo<LiveryBrowserViewModel>();
            }, _ => true);
            NavigateToSettingsCommand = new RelayCommand(ShowSettings, _ => true);
            // Is built without a can-execute predicate, unlike the navigation commands.
            RefreshForced = new RelayCommand(ForceRefresh);
            AppTitle = "ControlCenter_" + GetVersion();
            LoadBackgroundImage();
            NavigateToAirlinePacksCommand = new RelayCommand(ShowAirlinePacks, _ => true);
            // This list is assigned before SelectedItem is restored, because the fallback below
            // reads its first entry.
            SimulatorSelectionItems = AddonManager.AvailableSimulators;
            string simulatorToSelect = FileUtilities.ReadKeyValue("SimVersion", AddonManager.GetSettingsFilePath());
            OfflineVisibility = AppContext.Current2.OfflineMode ? Visibility.Visible : Visibility.Hidden;

            // The generic TryParse overload used here is case-sensitive, so a stored value of
            // msfs2024 fails to parse and falls through to the first available simulator.
            if (Enum.TryParse<Simulators.SimulatorKind>(simulatorToSelect, out var parsedSimulator))
            {
                // GetSimulatorForKind returns null for FSX, v6 and None, so a saved FSX choice
                // also falls back to the first list entry. If the list is empty, the fallback is
                // null, the setter ignores it, and the error checks do not run.
                SelectedItem = GetSimulatorForKind(parsedSimulator) ?? SimulatorSelectionItems.FirstOrDefault();
            }
            else
            {
                SelectedItem = SimulatorSelectionItems.FirstOrDefault();
            }

            // Opening the aircraft section here means one section flag is Visible as soon as the
            // window binds.
            NavigateToAircraftCommand.Execute(null);
            NavigateToAircraftCommand.Execute(null);
        }

        public bool OfflineMode
        {
            get => offlineMode;
            set
            {
                if (offlineMode != value)
                {
                    offlineMode = value;
                    OnPropertyChanged(nameof(OfflineMode));
                }
            }
        }

        /// <summary>
        /// Unlike the section flags, this setter and ErrorMessage raise a notification on every
        /// assignment, even when the value is unchanged.
        /// </summary>
        public Visibility ErrorVisibility
        {
            get => errorVisibility;
            set
            {
                errorVisibility = value;
                OnPropertyChanged(nameof(ErrorVisibility));
            }
        }

        public string ErrorMessage
        {
            get => errorMessage;
            set
            {
                errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }
        
        public ImageSource BackgroundImageUri
        {
            get => backgroundImage;
            set
            {
                backgroundImage = value;
                // The notification names are string literals, so renaming a property needs the
                // matching literal changed too, or bindings stop updating.
                OnPropertyChanged("BackgroundImageUri");
            }
        }

        public bool ToggleEnable
        {
            get => toggleEnable;
            set
            {
                toggleEnable = value;
                OnPropertyChanged("ToggleEnable");
            }
        }

        public string AppTitle
        {
            get => appTitle;
            set
            {
                appTitle = value;
                OnPropertyChanged("AppTitle");
            }
        }

        /// <summary>
        /// The setter raises no notification, so replacing the collection after binding leaves the
        /// view on the old list. Change the contents of the existing collection instead.
        /// </summary>
        public ObservableCollection<Simulators> SimulatorSelectionItems
        {
            get => simulatorSelectionItems;
            set => simulatorSelectionItems = value;
        }

        public IViewNavigator Navigation
        {
            get => navigation;
            set
            {
                navigation = value;
                OnPropertyChanged("Navigation");
            }
        }

        public RelayCommand NavigateToNotificationCommand
        {
            get => navigateToNotificationCommand;
            set => navigateToNotificationCommand = value;
        }
        
        public RelayCommand NavigateToAircraftCommand
        {
            get => navigateToAircraftCommand;
            set => navigateToAircraftCommand = value;
        }
        
        public RelayCommand NavigateToLiveriesCommand
        {
            get => navigateToLiveriesCommand;
            set => navigateToLiveriesCommand = value;
        }
        
        public RelayCommand NavigateToSettingsCommand
        {
            get => navigateToSettingsCommand;
            set => navigateToSettingsCommand = value;
        }
        
        public RelayCommand NavigateToAirlinePacksCommand
        {
            get => navigateToAirlinePacksCommand;
            set => navigateToAirlinePacksCommand = value;
        }

        public RelayCommand RefreshForced
        {
            get => refreshForced;
            set => refreshForced = value;
        }
        
        public Simulators SelectedItem
        {
            get => selectedItem;
            set
            {
                // A null or an unchanged value is dropped silently, so the current selection can
                // never be cleared back to null once set.
                if (selectedItem != value && value != null)
                {
                    selectedItem = value;
                    OnPropertyChanged("SelectedItem");
                    // The order matters: UpdateErrorState queries
                    // AppContext.Current2.GetSelectedSim(), so the new kind must be selected first
                    // or the checks would run against the previous simulator.
                    AppContext.Current2.SelectSimulator(SelectedItem.GetKind());
                    UpdateErrorState();
                }
            }
        }

        /// <summary>
        /// The section flags raise notifications only on a real change, so repeating a navigation
        /// command does not cause redundant binding updates.
        /// </summary>
        public Visibility MessagesActive
        {
            get => messagesActive;
            set
            {
                if (messagesActive != value)
                {
                    messagesActive = value;
                    OnPropertyChanged("MessagesActive");
                }
            }
        }
        
        public Visibility ProductsActive
        {
            get => productsActive;
            set
            {
                if (productsActive != value)
                {
                    productsActive = value;
                    OnPropertyChanged("ProductsActive");
                }
            }
        }
        
        public Visibility LiveriesActive
        {
            get => liveriesActive;
            set
            {
                if (liveriesActive != value)
                {
                    liveriesActive = value;
                    OnPropertyChanged("LiveriesActive");
                }
            }
        }
        
        public Visibility AirlinesActive
        {
            get => airlinesActive;
            set
            {
                if (airlinesActive != value)
                {
                    airlinesActive = value;
                    OnPropertyChanged("AirlinesActive");
                }
            }
        }
        
        public Visibility SettingsActive
        {
            get => settingsActive;
            set
            {
                if (settingsActive != value)
                {
                    settingsActive = value;
                    OnPropertyChanged("SettingsActive");
                }
            }
        }
        
        public Visibility OfflineVisibility
        {
            get => offlineVisibility;
            set
            {
                if (offlineVisibility != value)
                {
                    offlineVisibility = value;
                    OnPropertyChanged("OfflineVisibility");
                }
            }
        }
        
        /// <inheritdoc />
        public override void SetInstallState(AddonManager.InstallState state)
        {
        }

        private Visibility airlinesActive;
        private string appTitle;
        private ImageSource backgroundImage;
        private Visibility liveriesActive;
        private Visibility errorVisibility;
        private string errorMessage;
        private Visibility messagesActive;
        private IViewNavigator navigation;
        private Visibility productsActive;
        private Simulators selectedItem;
        private Visibility settingsActive;
        private Visibility offlineVisibility;
        private bool toggleEnable;
        private ObservableCollection<Simulators> simulatorSelectionItems;
        
        private RelayCommand navigateToNotificationCommand;
        private RelayCommand navigateToAircraftCommand;
        private RelayCommand navigateToLiveriesCommand;
        private RelayCommand navigateToSettingsCommand;
        private RelayCommand navigateToAirlinePacksCommand;
        private RelayCommand refreshForced;
        
        /// <summary>
        /// Follows the same pattern as the navigation lambdas: only the settings flag becomes
        /// Visible, then the navigator shows the settings page.
        /// </summary>
        private void ShowSettings(object parameter)
        {
            ProductsActive = Visibility.Hidden;
            SettingsActive = Visibility.Visible;
            MessagesActive = Visibility.Hidden;
            LiveriesActive = Visibility.Hidden;
            AirlinesActive = Visibility.Hidden;
            Navigation.NavigateTo<SettingsViewModel>();
        }
        
        private void ShowNotifications(object parameter)
        {
            ProductsActive = Visibility.Hidden;
            SettingsActive = Visibility.Hidden;
            MessagesActive = Visibility.Visible;
            LiveriesActive = Visibility.Hidden;
            AirlinesActive = Visibility.Hidden;
            Navigation.NavigateTo<MessageListViewModel>();
        }
        
        private void ShowAirlinePacks(object parameter)
        {
            ProductsActive = Visibility.Hidden;
            SettingsActive = Visibility.Hidden;
            MessagesActive = Visibility.Hidden;
            LiveriesActive = Visibility.Hidden;
            AirlinesActive = Visibility.Visible;
            Navigation.NavigateTo<PackageListViewModel>();
        }

        private string GetVersion()
        {
            // Reads the version of the launcher's own assembly, not of the simulator or of any
            // add-on.
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        private void LoadBackgroundImage()
        {
            // The combined path is handed to PickRandomFile, and its result is used only when it
            // is neither null nor empty. Otherwise BackgroundImageUri keeps its previous value,
            // which is null at startup.
            var file = FileUtilities.PickRandomFile(Path.Combine(AddonManager.GetDataRoot(), "Telrebex A.I", "Settings", "Background.png"));

            if (!string.IsNullOrEmpty(file))
            {
                // The single-argument Uri constructor needs an absolute path and throws
                // UriFormatException for a relative one.
                BackgroundImageUri = new BitmapImage(new Uri(file));
            }
        }

        /// <summary>
        /// Lets outside code observe simulator changes without holding a reference to a
        /// MainViewModel instance.
        /// </summary>
        public static void AddStaticChangeHandler(EventHandler handler)
        {
            StaticChanged += handler;
        }

        public static void RemoveStaticChangeHandler(EventHandler handler)
        {
            StaticChanged -= handler;
        }

        private Simulators GetSimulatorForKind(Simulators.SimulatorKind kind)
        {
            // Maps the saved kind to the matching simulator object held by AppContext. Only four
            // kinds have one, and three listed kinds map to null on purpose so the caller falls
            // back. A value outside the listed members, such as an unnamed number cast to the
            // enum, throws.
            return kind switch
            {
                Simulators.SimulatorKind.v4 => AppContext.Current2.V4Simulator,
                Simulators.SimulatorKind.v5 => AppContext.Current2.V5Simulator,
                Simulators.SimulatorKind.MSFS => AppContext.Current2.MsfsSimulator,
                Simulators.SimulatorKind.MSFS2024 => AppContext.Current2.Msfs2024Simulator,
                Simulators.SimulatorKind.FSX => null,
                Simulators.SimulatorKind.v6 => null,
                Simulators.SimulatorKind.None => null,
                _ => throw new ArgumentOutOfRangeException()
            };
        }
        
        /// <summary>
        /// Takes no action itself beyond notifying the job queue. The command parameter is ignored.
        /// </summary>
        public void ForceRefresh(object parameter)
        {
            JobQueue.NotifyChanged();
        }

        protected void UpdateErrorState()
        {
            // Listeners are notified before the checks run, so they see the new selection but not
            // the updated error text.
            StaticChanged?.Invoke(this, EventArgs.Empty);

            if (AppContext.Current2.GetSelectedSim().IsRefreshRequired())
            {
                AppContext.Current2.GetSelectedSim().SetRefreshRequired(true);
            }
            // The checks are ordered and only the first match is shown. For example, with the app
            // checker missing and TrackIR running, only the app-checker message appears.
            if (AppContext.Current2.GetSelectedSim().IsAppCheckerMissing())
            {
                ErrorMessage = "The Telrebex App Checker isn't running. Please close the Telrebex Control Center, launch the AppChecker and re-run the ACC.";
                ErrorVisibility = Visibility.Visible;
            }
            else if (AppContext.Current2.GetSelectedSim().IsTrackIrRunning())
            {
                ErrorMessage = "TrackIR has been detected. Quit TrackIR, then open the Telrebex Control Center.";
                ErrorVisibility = Visibility.Visible;
            }
            else if (AppContext.Current2.GetSelectedSim().IsXPortRunning())
            {
                ErrorMessage = "XPort has been detected. Quit XPort, then open the Telrebex Control Center.";
                ErrorVisibility = Visibility.Visible;
            }
            else if (AppContext.Current2.GetSelectedSim().RequiresFsxInstall())
            {
                ErrorMessage = "PMDG FSX must be installed to update the installation! Please go to settings and select only PMDG FSX. Then change the settings back.";
                ErrorVisibility = Visibility.Visible;
            }
            else
            {
                // Collapsed, unlike Hidden, lets the banner take no layout space while there is no
                // error.
                ErrorMessage = string.Empty;
                ErrorVisibility = Visibility.Collapsed;
            }
        }
    }

    public sealed partial class MenuPanelView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// InitializeComponent loads the paired XAML markup and must run before any element named
        /// in that markup is used.
        /// </summary>
        public MenuPanelView()
        {
            InitializeComponent();
        }
    }
    
    public sealed partial class ContentPanelView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Same as the menu panel: it only loads its XAML markup and holds no state or logic of its
        /// own.
        /// </summary>
        public ContentPanelView()
        {
            InitializeComponent();
        }
    }
}
